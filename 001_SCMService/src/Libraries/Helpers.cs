using System;
using System.Diagnostics;
using System.IO;

namespace SCM_Service.Libraries
{
    public class Helpers
    {
        private const string LOG_NAME = "SCM_Service.log";

        /// <summary>
        /// Appends a timestamped line to the service's log in the settings folder. A failed write
        /// is ignored, so logging never ends the caller.
        /// </summary>
        public static void Log(string message)
        {
            try
            {
                FileProcess.CreateFolder(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__);
                File.AppendAllText(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + LOG_NAME, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " : " + message + Environment.NewLine);
            }
            catch
            {
            }
        }

        public static void ShowDebug(string message, bool alsoLog)
        {
            Debug.WriteLine(message);
            if (alsoLog)
            {
                Log(message);
            }
        }
    }
}
