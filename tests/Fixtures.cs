using System;
using System.IO;
using System.Linq;
using SCM_Service.Libraries;
using Xunit;

// The tests share the database file, the registry and environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Repository and sensor files for the stand-ins, and the service's files.
    /// </summary>
    static class Fixtures
    {
        public static readonly string Stubs = FindStubs();

        public static readonly string DatabaseFile = Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Constants.__DB_NAME;

        private static string FindStubs()
        {
            DirectoryInfo directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "stubs");
        }

        /// <summary>
        /// Points the WMI stand-in, and powercfg.exe, at a repository of the given classes.
        /// </summary>
        public static void UseWmi(params string[] classes)
        {
            string file = Path.Combine(Path.GetTempPath(), "tests-wmi.xml");
            File.WriteAllText(file, "<repository>" + string.Concat(classes) + "</repository>");
            UseWmiRepository(file);
        }

        public static void UseSensors(string hardware)
        {
            string file = Path.Combine(Path.GetTempPath(), "tests-sensors.xml");
            File.WriteAllText(file, "<computer>" + hardware + "</computer>");
            Environment.SetEnvironmentVariable("HARDWARE_SENSORS", file);
        }

        /// <summary>
        /// The sample files of the README's start command.
        /// </summary>
        public static void UseSampleNotebook()
        {
            UseWmiRepository(Path.Combine(Stubs, "wmi.xml"));
            Environment.SetEnvironmentVariable("HARDWARE_SENSORS", Path.Combine(Stubs, "sensors.xml"));
        }

        private static void UseWmiRepository(string file)
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", file);
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(Stubs + Path.PathSeparator))
            {
                Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + path);
            }
        }

        public static string Class(string scope, string name, params string[] instances)
        {
            return "<namespace name=\"" + scope + "\"><class name=\"" + name + "\">" + string.Concat(instances.Select(i => "\n<instance " + i + "/>")) + "\n</class></namespace>\n";
        }

        /// <summary>
        /// A class of one property, an instance a value.
        /// </summary>
        public static string Rows(string name, params int[] values)
        {
            string property = name.Replace("PELRAVEL_", "");
            return Class(@"root\WMI", name, values.Select(v => property + "=\"" + v + "\"").ToArray());
        }

        /// <summary>
        /// This month's battery CSV log, deleted so that the test starts it.
        /// </summary>
        public static string NewBatteryLog()
        {
            string file = Constants.__FOLDER_PATH_AI_BATTERY__ + "\\" + DateTime.Now.Year + DateTime.Now.Month + "_log.csv";
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            return file;
        }

        public static void DeleteDatabase()
        {
            if (File.Exists(DatabaseFile))
            {
                File.Delete(DatabaseFile);
            }
        }
    }
}
