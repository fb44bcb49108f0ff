/*
 * Appends timestamped lines to a log file in the common application data folder, opening and
 * closing the file on each WriteLine so nothing stays open between calls. The constructor prepares
 * the folder, builds a caller tag from the assembly name and deletes the file once it reaches
 * 20000 lines. GlobalInstance creates one shared writer on first use and returns it afterwards.
 * The two-argument WriteLine also changes the target path for every later write.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Setup
{
    internal class LogWriter : TextWriter
    {
        private readonly String mFilename;
        private readonly String mPath;
        private String mFullPath;
        private readonly string mCallerName;
        private readonly CultureInfo mFormatProvider;

        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }

        public LogWriter()
        {
            var thisAssem = Assembly.GetExecutingAssembly().GetName();
            mFormatProvider = new CultureInfo("en-us");
            mFilename = "NBFoundationServiceSetup.log";
            mPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MSI\NoteBook\PELRAVEL NBFoundation Service\";
            try
            {
                if (!Directory.Exists(mPath))
                {
                    Directory.CreateDirectory(mPath);
                }
            }
            catch { }

            mFullPath = Path.Combine(mPath, mFilename);
            // The caller tag is the assembly's simple name with its leading vendor prefix removed.
            mCallerName = thisAssem.Name.Replace("PELRAVEL ", "");

            try
            {
                // The caller tag gets the SeltaDor.exe file version when that file sits next to
                // this assembly; if it is absent, the tag is left unchanged.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SeltaDor.exe"));
                mCallerName += "_MCP_" + fvi.FileVersion;
            }
            catch (Exception)
            {

            }

            try
            {
                if (File.Exists(mFullPath))
                {
                    // Counting lines reads the whole file; at 20000 or more the file is deleted,
                    // so the next write starts a new one. Errors here are ignored.
                    if (File.ReadLines(mFullPath).Count() >= 20000)
                    {
                        File.Delete(mFullPath);
                    }
                }
            }
            catch { }
        }
        public void SetFullPath(string fullPath)
        {
            mFullPath = fullPath;
        }

        public void WriteLine(string logContent, string fullPath)
        {
            // The new path stays in effect for all later WriteLine calls on this instance.
            SetFullPath(fullPath);
            WriteLine(logContent);
        }
        public override void WriteLine(string logContent)
        {
            try
            {
                using (StreamWriter sw = File.AppendText(mFullPath))
                {
                    // The fixed en-us culture and pattern keep the timestamp format independent of
                    // the machine's locale. Each line is the timestamp, the bracketed tag, a colon
                    // and the content.
                    var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", mFormatProvider);
                    timestamp = timestamp + " [" + mCallerName + "] : " + logContent;
                    sw.WriteLine(timestamp);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures go to the console only, so callers never see an exception from writing.
                Console.WriteLine(ex.Message);
            }
        }
        private static LogWriter __globalInstance;
        public static LogWriter GlobalInstance
        {
            get
            {
                if (__globalInstance == null)
                {
                    __globalInstance = new LogWriter();
                }
                return __globalInstance;
            }
        }
    }
}
