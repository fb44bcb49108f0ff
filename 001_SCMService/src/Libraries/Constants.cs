using System;

namespace SCM_Service.Libraries
{
    /// <summary>
    /// Paths are built with '\' as on Windows; callers append "\\" and a file name.
    /// </summary>
    public class Constants
    {
        // The same folder that Setup's LogWriter writes its log to.
        public static readonly string __FOLDER_PATH_TO_APPLICATION_SETTINGS__ = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MSI\NoteBook\PELRAVEL NBFoundation Service";

        public const string __DB_NAME = "SCM_Service.mdb";

        public static readonly string __FOLDER_PATH_AI_BATTERY__ = __FOLDER_PATH_TO_APPLICATION_SETTINGS__ + @"\AI_Battery";
    }
}
