/*
 * Tests the setup program's hardware checks in C_NB_Features, its LogWriter and a string
 * extension, with registry values in place of a real machine's. The constructor writes default
 * CPU, BIOS and override values, each test adds what it needs through Set, and Dispose deletes
 * every value Set recorded, so no value carries into the next test. xUnit builds a fresh instance
 * per test, so this pairing runs around each one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using SCM_Service.Libraries;
using Setup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Mono's registry stands for the notebook's: each test sets the values it needs and deletes
    /// them after.
    /// </summary>
    public class SetupTests : IDisposable
    {
        /// <summary>
        /// Registry.SetValue takes these full names with the hive prefix.
        /// </summary>
        private const string HardwareConfig = @"HKEY_LOCAL_MACHINE\SYSTEM\HardwareConfig\Current";
        private const string Bios = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
        private const string Cpu = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string ForcePass = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\One Dragon Center\NB";

        private const string Gen10 = "Intel(R) Core(TM) i7-10750H CPU @ 2.60GHz";
        private const string Gen9 = "Intel(R) Core(TM) i7-9750H CPU @ 2.60GHz";
        private const string Gen8 = "Intel(R) Core(TM) i7-8550U CPU @ 1.80GHz";

        /// <summary>
        /// Key and value name of every Set call, in order, for Dispose; a name set twice appears
        /// twice.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Defaults every test sees: an empty override, a CPU identifier, a 2018 BIOS date and a
        /// board name.
        /// </summary>
        public SetupTests()
        {
            Set(ForcePass, "Force_Pass_CPU", "");
            Set(Cpu, "Identifier", "Intel64 Family 6 Model 165 Stepping 2");
            Set(Bios, "BIOSReleaseDate", "01/15/2018");
            Set(Bios, "BaseBoardProduct", "MS-16W1");
        }

        private void Set(string key, string name, string value)
        {
            Registry.SetValue(key, name, value);
            values.Add(new KeyValuePair<string, string>(key, name));
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, string> value in values)
            {
                // OpenSubKey takes a path below the hive, so the HKEY_LOCAL_MACHINE\ prefix that
                // SetValue needs is cut off.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(value.Key.Substring(@"HKEY_LOCAL_MACHINE\".Length), true))
                {
                    // Passing false makes a repeated or already removed name a no-op, and ?. skips
                    // a key that cannot be opened.
                    key?.DeleteValue(value.Value, false);
                }
            }
        }

        [Fact]
        public void Setup_exe_holds_the_main_window_page_where_App_xaml_StartupUri_points()
        {
            // Compiled XAML pages are stored in the assembly's g.resources resource under
            // lower-case names.
            using (Stream stream = typeof(C_NB_Features).Assembly.GetManifestResourceStream("Setup.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                Assert.Contains("mainwindow.baml", reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
            }
        }

        /// <summary>
        /// Each failing row changes one input of a passing case: enclosure type, board maker, CPU
        /// model or product name.
        /// </summary>
        [Theory]
        [InlineData("10", "PELRAVEL", Gen10, "GF65 Thin 10UE", true)]
        [InlineData("31", "SyvaNo International Co., Ltd.", Gen10, "GF65 Thin 10UE", true)]
        [InlineData("9", "PELRAVEL", Gen10, "GF65 Thin 10UE", false)]
        [InlineData("10", "Other Corp", Gen10, "GF65 Thin 10UE", false)]
        [InlineData("10", "PELRAVEL", "Intel(R) Xeon(R) E-2276M CPU @ 2.80GHz", "Unknown 1", true)]
        [InlineData("10", "PELRAVEL", "Intel(R) Xeon(R) E-2286M CPU @ 2.40GHz", "Unknown 1", true)]
        [InlineData("10", "PELRAVEL", "Intel(R) Xeon(R) E-2176M CPU @ 2.70GHz", "Unknown 1", false)]
        [InlineData("10", "PELRAVEL", Gen9, "WS65 9TM", true)]
        [InlineData("10", "PELRAVEL", Gen9, "WT75 9SM", false)]
        [InlineData("10", "PELRAVEL", Gen8, "PS63 Modern 8RC", true)]
        [InlineData("10", "PELRAVEL", Gen8, "PS42 8RB", false)]
        [InlineData("10", "PELRAVEL", Gen9, "GF63 Thin 9SCX", true)]
        [InlineData("10", "PELRAVEL", Gen9, "GF63 Thin 9SEX", false)]
        public void IsSupport_applies_enclosure_maker_xeon_generation_and_model_rules(string enclosure, string maker, string cpu, string product, bool expected)
        {
            Set(HardwareConfig, "EnclosureType", enclosure);
            Set(HardwareConfig, "BaseBoardManufacturer", maker);
            Set(Cpu, "ProcessorNameString", cpu);
            Set(Bios, "SystemProductName", product);

            C_NB_Features features = new C_NB_Features();
            Assert.Equal(expected, features.IsSupport());
            features.Release();
        }

        /// <summary>
        /// The BIOS date changes some answers: the same 4800H name gives 11 with a 2020 date but -1
        /// with a 2018 one, while i7-10750H reads as 10 from its model number.
        /// </summary>
        [Theory]
        [InlineData("Intel(R) Core(TM) i7-10750H CPU @ 2.60GHz", "01/15/2018", 10)]
        [InlineData("11th Gen Intel(R) Core(TM) i7-1165G7 @ 2.80GHz", "01/15/2018", 11)]
        [InlineData("Intel(R) Core(TM) i7-8750H CPU @ 2.20GHz", "01/15/2018", 8)]
        [InlineData("Intel(R) Xeon(R) E-2276M CPU @ 2.80GHz", "01/15/2018", 9)]
        [InlineData("Intel(R) Core(TM) i7-7700HQ CPU @ 2.80GHz", "05/01/2020", 9)]
        [InlineData("AMD Ryzen 7 4800H with Radeon Graphics", "05/01/2020", 11)]
        [InlineData("AMD Ryzen 7 2700X Eight-Core Processor", "05/01/2020", 10)]
        [InlineData("AMD Ryzen 7 4800H with Radeon Graphics", "01/15/2018", -1)]
        public void GetIntelProcessorGeneration_reads_the_model_number(string cpu, string biosDate, int expected)
        {
            Set(Bios, "BIOSReleaseDate", biosDate);

            Assert.Equal(expected, C_NB_Features.GetIntelProcessorGeneration(cpu, "MS-16W1", "GL65 9SD"));
        }

        [Fact]
        public void GetIntelProcessorGeneration_follows_the_identifier_the_override_and_the_14DK_board()
        {
            // When the name has no model number, the Identifier's Model field decides: 140 gives
            // 11 and 126 gives 10.
            Set(Cpu, "Identifier", "Intel64 Family 6 Model 140 Stepping 1");
            Assert.Equal(11, C_NB_Features.GetIntelProcessorGeneration("Intel(R) 0000 CPU @ 2.00GHz"));
            Set(Cpu, "Identifier", "Intel64 Family 6 Model 126 Stepping 5");
            Assert.Equal(10, C_NB_Features.GetIntelProcessorGeneration("Intel(R) 0000 CPU @ 2.00GHz"));

            // With the newer BIOS date, the MS-14DK board yields 10 for this name.
            Set(Bios, "BIOSReleaseDate", "05/01/2020");
            Assert.Equal(10, C_NB_Features.GetIntelProcessorGeneration("AMD Ryzen 5 4500U", "MS-14DK", "Modern 14 B4MW"));

            // Setting Force_Pass_CPU to "2" turns the 8750H name's 8 into 11; Dispose removes the
            // value afterwards.
            Set(ForcePass, "Force_Pass_CPU", "2");
            Assert.Equal(11, C_NB_Features.GetIntelProcessorGeneration("Intel(R) Core(TM) i7-8750H CPU @ 2.20GHz"));
        }

        /// <summary>
        /// The isIntel flag changes how the same token is read: B10MW gives 10 or 17, and names
        /// without a readable token give -1.
        /// </summary>
        [Theory]
        [InlineData("Modern 14 B10MW", true, 10)]
        [InlineData("Modern 14 B10MW", false, 17)]
        [InlineData("GF63 Thin 9SCX", true, 9)]
        [InlineData("GL65 9SD", true, 9)]
        [InlineData("GE66 Raider 10SF Dragon", true, -1)]
        [InlineData("Notebook", true, -1)]
        public void GetCpuGenByMarketingName_reads_the_name_tokens(string name, bool isIntel, int expected)
        {
            Assert.Equal(expected, C_NB_Features.GetCpuGenByMarketingName(name, isIntel));
        }

        /// <summary>
        /// A number too large for int, such as 99999999999, gives -1 like a string with no digits.
        /// </summary>
        [Theory]
        [InlineData("123abc", 123)]
        [InlineData("abc", -1)]
        [InlineData("99999999999", -1)]
        public void RegexMatched_Int_takes_the_leading_digits(string input, int expected)
        {
            Assert.Equal(expected, C_NB_Features.RegexMatched_Int(input));
        }

        [Fact]
        public void LogWriter_writes_timestamped_tagged_lines_and_starts_a_full_log_anew()
        {
            string shared = Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + @"\NBFoundationServiceSetup.log";
            new LogWriter();
            // WriteAllLines with null entries writes 19999 empty lines, one below the size at
            // which the constructor deletes the log.
            File.WriteAllLines(shared, new string[19999]);
            new LogWriter();
            Assert.True(File.Exists(shared));
            // One more line break brings the file to 20000 lines, which the next LogWriter treats
            // as full and deletes.
            File.AppendAllText(shared, Environment.NewLine);
            new LogWriter();
            Assert.False(File.Exists(shared));

            string file = Path.Combine(Path.GetTempPath(), "tests-setup.log");
            // File.Delete does not throw when the file is absent, so the first run needs no check.
            File.Delete(file);
            LogWriter writer = new LogWriter();
            // Each line carries a yyyy-MM-dd HH:mm:ss timestamp and the [Setup] tag before the
            // message.
            writer.WriteLine("IsSupport : True", file);
            Assert.Matches(new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} \[Setup\] : IsSupport : True$"), File.ReadAllText(file).TrimEnd());
        }

        [Fact]
        public void WordCount_tells_null_from_empty()
        {
            // Null and empty differ: -1 against 0.
            Assert.Equal(-1, ((string)null).WordCount());
            Assert.Equal(0, "".WordCount());
        }
    }
}
