namespace SCM_Service.Libraries
{
    /// <summary>
    /// The broker's folder helpers, with the service's own folders.
    /// </summary>
    public class FileProcess : OmApSvcBroker.CS.FileProcess
    {
        /// <summary>
        /// Makes the settings folder and, when asked, the battery log folder inside it.
        /// </summary>
        public static bool CreateAppDataFolders(bool includeBatteryFolder)
        {
            bool blnResult = CreateFolder(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__);
            if (blnResult && includeBatteryFolder)
            {
                blnResult = CreateFolder(Constants.__FOLDER_PATH_AI_BATTERY__);
            }
            return blnResult;
        }
    }
}
