/*
 * Decides whether the machine is a supported notebook, and estimates the processor generation that
 * decision rests on, mostly from values read under HKEY_LOCAL_MACHINE. IsSupport runs Parse once
 * per instance and caches the answer. Parse checks enclosure type, baseboard manufacturer and
 * processor name, then calls GetIntelProcessorGeneration, and falls back to a product list file
 * and hard-coded model codes. GetIntelProcessorGeneration reads model numbers from the processor
 * name and, for BIOS dates after 2018, may defer to GetCpuGenByMarketingName, which parses the
 * system product name through RegexMatched_Int. Failed registry and file reads are caught rather
 * than thrown.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Setup
{
    class C_NB_Features
    {
        /// <summary>
        /// Parse accepts a baseboard manufacturer containing any one of these entries, compared
        /// case-insensitively as a substring.
        /// </summary>
        private static string[] MANUFACTURER_LIST = new string[] { "SyvaNo International", "PELRAVEL", "SYVANO" };
        /// <summary>
        /// Full key paths including the hive, as Registry.GetValue expects them; a missing key
        /// makes GetValue return null, so the following ToString throws and the surrounding catch
        /// applies.
        /// </summary>
        private const string REG_ForcePassCPU = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\One Dragon Center\NB";
        private const string REG_BIOS = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
        private const string REG_CPU = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string REG_HardwareConfig = @"HKEY_LOCAL_MACHINE\SYSTEM\HardwareConfig\Current";


        /// <summary>
        /// Returns an estimated generation number, or -1 when none is found. Empty arguments are
        /// filled from the registry: MarketingName from the BIOS product name, ProcessorName from
        /// the processor name string, and ModelName from the baseboard product, which only the
        /// second vendor branch uses.
        /// </summary>
        internal static int GetIntelProcessorGeneration(string ProcessorName = "", string ModelName = "", string MarketingName = "")
        {
            if (string.IsNullOrEmpty(MarketingName))
            {
                try
                {
                    MarketingName = Registry.GetValue(REG_BIOS, "SystemProductName", "").ToString();
                }
                catch (Exception)
                {
                    MarketingName = "";
                }
            }
            try
            {
                string rawForcePassCPU = Registry.GetValue(REG_ForcePassCPU, "Force_Pass_CPU", "").ToString();
                int forcePassCPU;
                // A positive integer in Force_Pass_CPU skips all detection and adds 9: a value of
                // 1 returns 10, 3 returns 12. Zero, negative or non-numeric values fall through to
                // normal detection.
                if (!string.IsNullOrEmpty(rawForcePassCPU) && int.TryParse(rawForcePassCPU, out forcePassCPU) && forcePassCPU > 0) // test for results
                {
                    return forcePassCPU + 9;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // may be read/write exception
            }

            int gen = -1;
            int deviceType = -1;

            try
            {
                // Fallback date when the BIOS release date is missing or unusable; its year is not
                // above 2018, so every after-2018 rule below stays off.
                var BIOSDate = new DateTime(2012, 8, 1);
                try
                {
                    // Parts are read as month, day and year in that order. Anything other than
                    // three numeric parts keeps the fallback, and an impossible date makes the
                    // DateTime constructor throw into the empty catch, which also keeps it.
                    string[] releaseDateArray = Registry.GetValue(REG_BIOS, "BIOSReleaseDate", "").ToString().SplitRemoveEmptyEntries('/');
                    int month, day, year;
                    if (releaseDateArray.Length == 3 && int.TryParse(releaseDateArray[0], out month)
                        && int.TryParse(releaseDateArray[1], out day)
                        && int.TryParse(releaseDateArray[2], out year))
                        BIOSDate = new DateTime(year, month, day);
                }
                catch { }

                // An explicit ProcessorName skips the registry read.
                string inputProcessorString = string.IsNullOrEmpty(ProcessorName) ? Registry.GetValue(REG_CPU, "ProcessorNameString", "").ToString() : ProcessorName;
                if (!string.IsNullOrEmpty(inputProcessorString))
                {
                    if (inputProcessorString.IgnoreCaseContains(new string[] { "Intel" }))
                    {
                        // Both "CPU" and "0000" must appear, since the array overload requires
                        // every term. Such names hold no model number, so the answer comes from
                        // the registry Identifier, even when ProcessorName was passed in: 11 when
                        // it contains "Model 140", otherwise 10.
                        if (inputProcessorString.IgnoreCaseContains(new string[] { "CPU", "0000" }))
                        {
                            string inputIdentifier = Registry.GetValue(REG_CPU, "Identifier", "").ToString();

                            if (!string.IsNullOrEmpty(inputIdentifier) && inputIdentifier.IgnoreCaseContains(new string[] { "Model 140" }))
                                return 11;
                            else
                                return 10;

                        }
                        else
                        {
                            string[] inputProcessorStringSplit = inputProcessorString.SplitRemoveEmptyEntries(' ', '-', '.');
                            foreach (var v in inputProcessorStringSplit)
                            {
                                // Five-digit tokens, or four digits followed by a letter and a
                                // digit, carry a two-digit generation: "10750H" gives gen 10 and
                                // deviceType 7, and "1065G7" gives gen 10 and deviceType 6. Only
                                // the first matching token is used.
                                if (Regex.IsMatch(v, @"^\d{5}") || Regex.IsMatch(v, @"^\d{4}[a-zA-Z]\d{1}"))
                                {
                                    try
                                    {
                                        gen = Convert.ToInt32(v.Substring(0, 2));
                                        deviceType = Convert.ToInt32(v.Substring(2, 1));
                                        // When the name also contains this extra token and the
                                        // BIOS year is after 2018, the generation comes from the
                                        // product name instead, which may give -1.
                                        if (inputProcessorString.IgnoreCaseContains(new string[] { "Xeon" }) && BIOSDate.Year > 2018)
                                        {
                                            gen = GetCpuGenByMarketingName(!string.IsNullOrEmpty(MarketingName) ? MarketingName : "");
                                        }
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }

                                }
                                else if (Regex.IsMatch(v, @"^\d{4}"))
                                {

                                    // Four-digit tokens carry a one-digit generation: "8750H"
                                    // gives gen 8 and deviceType 7. For names with the same extra
                                    // token the two digits are summed with 5, so "E-2276M", split
                                    // into "E" and "2276M", gives 2 + 2 + 5 = 9.
                                    try
                                    {
                                        gen = Convert.ToInt32(v.Substring(0, 1));
                                        deviceType = Convert.ToInt32(v.Substring(1, 1));
                                        if (inputProcessorString.IgnoreCaseContains(new string[] { "Xeon" }))
                                        {
                                            gen = gen + deviceType + 5;
                                        }
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Generations 1 to 7 on a machine whose BIOS is newer than 2018 and whose
                        // name lacks the extra token are replaced by the product-name generation,
                        // which is -1 if that name cannot be parsed.
                        if (gen > 0 && BIOSDate.Year > 2018 && gen < 8 && !inputProcessorString.IgnoreCaseContains(new string[] { "Xeon" }))//Fixed Kernel send wrong CPU
                        {
                            gen = GetCpuGenByMarketingName(!string.IsNullOrEmpty(MarketingName) ? MarketingName : "");
                        }
                    }
                    else if (BIOSDate.Year > 2018 && inputProcessorString.IgnoreCaseContains(new string[] { "AMD" }))
                    {
                        // This branch is taken only when the BIOS year is after 2018. The base
                        // answer is 10 and becomes 11 when the first digit of the first four-digit
                        // token is 3, 4 or 5; a token "4800H" gives 4 and so 11.
                        gen = 10;
                        int inputPPKU = 0;
                        string[] inputProcessorStringSplit = inputProcessorString.SplitRemoveEmptyEntries(' ', '-', '.');
                        foreach (var v in inputProcessorStringSplit)
                        {
                            if (Regex.IsMatch(v, @"^\d{4}"))
                            {
                                int.TryParse(v.Substring(0, 1), out inputPPKU);
                                break;
                            }
                        }
                        string inputBaseBoardProduct = string.IsNullOrEmpty(ModelName) ? Registry.GetValue(REG_BIOS, "BaseBoardProduct", "").ToString() : ModelName;
                        if (!string.IsNullOrEmpty(inputBaseBoardProduct))
                        {
                            // A baseboard containing "14DK" on a marketing name that begins with
                            // "Modern" keeps 10 whatever the digit. An empty baseboard string also
                            // keeps 10.
                            if (inputBaseBoardProduct.IgnoreCaseContains(new string[] { "14DK" }) && MarketingName.IndexOf("Modern") == 0)
                            {

                            }
                            else if (inputPPKU == 3 || inputPPKU == 4 || inputPPKU == 5)
                            {
                                gen = 11;
                            }
                        }
                    }
                }
            }
            catch { }

            // Processor strings taken by neither branch, and exceptions thrown mid-detection,
            // return gen as it stood, which is -1 unless a branch had already set it.
            return gen;
        }

        /// <summary>
        /// Reads the generation from the product-name tokens. For names starting with P, M or C
        /// that have three or more tokens, the first character of the third token is dropped. For
        /// example "Modern 14 B10MW" gives 10. For non-Intel, 7 is added.
        /// </summary>
        internal static int GetCpuGenByMarketingName(string MktName, bool isIntel = true)
        {
            int gen = -1;
            try
            {
                if (string.IsNullOrEmpty(MktName))
                {
                    try
                    {
                        MktName = Registry.GetValue(REG_BIOS, "SystemProductName", "").ToString();
                    }
                    catch (Exception)
                    {
                        MktName = "";
                    }
                }

                // A name with fewer than two tokens matches nothing and ends with -1 through gen.
                var MarketingNameSplitArray = MktName.SplitRemoveEmptyEntries(' ', '-', '.');
                if (MarketingNameSplitArray != null && MarketingNameSplitArray.Length >= 2)
                {
                    // StartsWith is case-sensitive here, so a lowercase first letter skips this
                    // branch. With three or more tokens this branch always returns: a
                    // single-character third token leaves an empty string, giving -1, or 6 when
                    // isIntel is false.
                    if (MarketingNameSplitArray[0].StartsWith("P") || MarketingNameSplitArray[0].StartsWith("M") || MarketingNameSplitArray[0].StartsWith("C"))
                    {
                        if (MarketingNameSplitArray.Length >= 3)
                        {
                            if (isIntel)
                            {
                                return RegexMatched_Int(MarketingNameSplitArray[2].Remove(0, 1));
                            }
                            else
                            {
                                return RegexMatched_Int(MarketingNameSplitArray[2].Remove(0, 1)) + 7;
                            }
                        }
                    }
                    // Reached by other names, and by P, M or C names with only two tokens. With
                    // two tokens the second must start with a digit, so "Name 12abc" gives 12;
                    // with exactly three the third must. Four or more tokens give -1.
                    if (MarketingNameSplitArray.Length == 2 && Regex.IsMatch(MarketingNameSplitArray[1], @"^\d+"))
                    {
                        return RegexMatched_Int(MarketingNameSplitArray[1]);
                    }
                    else if (MarketingNameSplitArray.Length == 3 && Regex.IsMatch(MarketingNameSplitArray[2], @"^\d+"))
                    {
                        return RegexMatched_Int(MarketingNameSplitArray[2]);
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            catch
            {
            }
            return gen;
        }
        /// <summary>
        /// Returns the leading decimal digits as an int: "10MW" gives 10, while "MW" or "" gives
        /// -1. A digit run too long for int also gives -1, because TryParse fails.
        /// </summary>
        internal static int RegexMatched_Int(string input)
        {
            string pattern = @"^\d+";
            Match match = Regex.Match(input, pattern, RegexOptions.IgnoreCase);
            int result;
            if (match.Success && int.TryParse(match.Value, out result))
                return result;
            else
                return -1;
        }

        internal void Release()
        {
        }

        /// <summary>
        /// Caches the result of Parse: 0 means not run yet, 1 supported, 2 unsupported. The
        /// registry and file checks therefore run at most once per instance.
        /// </summary>
        private int _Parse = 0;
        internal bool IsSupport()
        {
            if (_Parse == 0)
            {
                _Parse = Parse() ? 1 : 2;
            }
            return _Parse == 1;
        }
        private bool Parse()
        {
            byte EnclosureType = 0;
            try
            {
                // A missing or non-byte value leaves EnclosureType at 0, which fails the test;
                // only the two listed values go on.
                Byte.TryParse(Registry.GetValue(REG_HardwareConfig, "EnclosureType", "").ToString(), out EnclosureType);
                if (EnclosureType != 10 && EnclosureType != 0x1F)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            //check manufacturer
            string raw_manufacturer = "";
            try
            {
                raw_manufacturer = Registry.GetValue(REG_HardwareConfig, "BaseBoardManufacturer", "").ToString();
                // Any receives the method group, which binds to the single-string
                // IgnoreCaseContains overload, so a substring match against one list entry is
                // enough.
                if (!MANUFACTURER_LIST.Any(raw_manufacturer.IgnoreCaseContains))
                    return false;
            }
            catch
            {
                return false;
            }

            string inputProcessorString = "";
            try
            {
                inputProcessorString = Registry.GetValue(REG_CPU, "ProcessorNameString", "").ToString();
                // Both tokens of either pair must be present; these two processors are accepted
                // before any generation check.
                if (inputProcessorString.IgnoreCaseContains(new string[] { "Xeon", "E-2276M" }) || inputProcessorString.IgnoreCaseContains(new string[] { "Xeon", "E-2286M" }))
                    return true;
            }
            catch
            {
                return false;
            }

            string product = "";
            try
            {
                product = Registry.GetValue(REG_BIOS, "SystemProductName", "").ToString();
            }
            catch
            {
                return false;
            }

            // Called without arguments, GetIntelProcessorGeneration reads the processor and
            // product names from the registry again. A result of 10 or more is accepted whatever
            // the product name.
            var ProcessorGen = GetIntelProcessorGeneration();
            if (ProcessorGen >= 10)
            {
                return true;
            }
            else
            {
                // Below 10, product names starting with an uppercase W or V need generation 9 or
                // more and none of the six excluded model strings. Names starting with P need 8 or
                // more and none of three excluded strings. Every other case goes on to the file
                // and list checks.
                if (product.StartsWith("W") || product.StartsWith("V"))
                {
                    if (ProcessorGen >= 9)
                    {
                        if (!product.Contains("Vortex W25 9SM") && !product.Contains("Vortex W25 9SL") && !product.Contains("Vortex W25 9SK")
                            && !product.Contains("WT75 9SM") && !product.Contains("WT75 9SL") && !product.Contains("WT75 9SK"))
                        {
                            return true;
                        }
                    }
                }
                else if (product.StartsWith("P"))
                {
                    if (ProcessorGen >= 8 && !product.Contains("PS42 8RB") && !product.Contains("PS42 8M") && !product.Contains("PS42 Modern 8RC"))
                    {
                        return true;
                    }
                }
            }
            // The file under the 32-bit Program Files folder is read as one product name per line.
            // Lines that are blank or contain "//" are skipped, and the others are compared,
            // ignoring case and without trimming, to the whole product name. A read failure is
            // only written to the console, and the checks continue.
            var NBDatFullPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\MSI\One Dragon Center\Data\NB.dat";
            if (File.Exists(NBDatFullPath))
            {
                try
                {
                    string[] NB_Products = CS_CommonAPI.C_File.GetFileContent(NBDatFullPath).Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var nbProduct in NB_Products)
                    {
                        if (!string.IsNullOrEmpty(nbProduct.Trim()) && nbProduct.Trim().IndexOf("//") < 0 && product.IgnoreCaseEquals(nbProduct))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            {
                // Last fallback: each hard-coded family is identified by a pair of tokens that
                // must both appear in the product name, and it is accepted when the name also
                // contains one of that family's suffix codes. Codes match as substrings, so a
                // shorter code also accepts any longer code that contains it. Only the first
                // family whose pair matches is checked.
                if (product.IgnoreCaseContains(new string[] { "GL65", "Leopard" }))
                {
                    if (product.IgnoreCaseContains(new string[] { "9SCSK" }) || product.IgnoreCaseContains(new string[] { "9SCSR" })
                        || product.IgnoreCaseContains(new string[] { "9SCXK" }) || product.IgnoreCaseContains(new string[] { "9SCXR" })
                        || product.IgnoreCaseContains(new string[] { "9SDK" }) || product.IgnoreCaseContains(new string[] { "9SEK" })
                        || product.IgnoreCaseContains(new string[] { "9SFK" }) || product.IgnoreCaseContains(new string[] { "9SFSK" }) || product.IgnoreCaseContains(new string[] { "9SFSR" })
                        || product.IgnoreCaseContains(new string[] { "9SFR" }) || product.IgnoreCaseContains(new string[] { "9SER" })
                        || product.IgnoreCaseContains(new string[] { "9SDR" }))
                    {
                        return true;
                    }
                }
                else if (product.IgnoreCaseContains(new string[] { "GP65", "Leopard" }))
                {
                    if (product.IgnoreCaseContains(new string[] { "9SCSK" }) || product.IgnoreCaseContains(new string[] { "9SCSR" })
                        || product.IgnoreCaseContains(new string[] { "9SCXK" }) || product.IgnoreCaseContains(new string[] { "9SCXR" })
                        || product.IgnoreCaseContains(new string[] { "9SDK" }) || product.IgnoreCaseContains(new string[] { "9SEK" })
                        || product.IgnoreCaseContains(new string[] { "9SFK" }) || product.IgnoreCaseContains(new string[] { "9SFSK" }) || product.IgnoreCaseContains(new string[] { "9SFS" })
                        || product.IgnoreCaseContains(new string[] { "9SFSR" }) || product.IgnoreCaseContains(new string[] { "9SF" }) || product.IgnoreCaseContains(new string[] { "9SFR" })
                        || product.IgnoreCaseContains(new string[] { "9SE" }) || product.IgnoreCaseContains(new string[] { "9SER" }) || product.IgnoreCaseContains(new string[] { "9SD" })
                        || product.IgnoreCaseContains(new string[] { "9SDR" }))
                    {
                        return true;
                    }
                }
                else if (product.IgnoreCaseContains(new string[] { "GL75", "Leopard" }))
                {
                    if (product.IgnoreCaseContains(new string[] { "9SCSK" }) || product.IgnoreCaseContains(new string[] { "9SCSR" })
                        || product.IgnoreCaseContains(new string[] { "9SCXK" }) || product.IgnoreCaseContains(new string[] { "9SCXR" })
                        || product.IgnoreCaseContains(new string[] { "9SDK" }) || product.IgnoreCaseContains(new string[] { "9SEK" })
                        || product.IgnoreCaseContains(new string[] { "9SFK" }) || product.IgnoreCaseContains(new string[] { "9SFSK" }) || product.IgnoreCaseContains(new string[] { "9SFSR" })
                        || product.IgnoreCaseContains(new string[] { "9SFR" }) || product.IgnoreCaseContains(new string[] { "9SER" })
                        || product.IgnoreCaseContains(new string[] { "9SDR" }))
                    {
                        return true;
                    }
                }
                else if (product.IgnoreCaseContains(new string[] { "GP75", "Leopard" }))
                {
                    if (product.IgnoreCaseContains(new string[] { "9SCSK" }) || product.IgnoreCaseContains(new string[] { "9SCSR" })
                        || product.IgnoreCaseContains(new string[] { "9SCXK" }) || product.IgnoreCaseContains(new string[] { "9SCXR" })
                        || product.IgnoreCaseContains(new string[] { "9SDK" }) || product.IgnoreCaseContains(new string[] { "9SEK" })
                        || product.IgnoreCaseContains(new string[] { "9SFK" }) || product.IgnoreCaseContains(new string[] { "9SFSK" }) || product.IgnoreCaseContains(new string[] { "9SFSR" })
                        || product.IgnoreCaseContains(new string[] { "9SFR" }) || product.IgnoreCaseContains(new string[] { "9SER" })
                        || product.IgnoreCaseContains(new string[] { "9SDR" }))
                    {
                        return true;
                    }
                }
                else if (product.IgnoreCaseContains(new string[] { "GF63", "Thin" }))
                {
                    if (product.IgnoreCaseContains(new string[] { "9SCS" }) || product.IgnoreCaseContains(new string[] { "9SCSR" })
                        || product.IgnoreCaseContains(new string[] { "9SCX" }) || product.IgnoreCaseContains(new string[] { "9SCXR" }))
                    {
                        return true;
                    }
                }
                else if (product.IgnoreCaseContains(new string[] { "GF75", "Thin" }))
                {
                    if (product.IgnoreCaseContains(new string[] { "9SCS" }) || product.IgnoreCaseContains(new string[] { "9SCSR" }) || product.IgnoreCaseContains(new string[] { "9SCSK" })
                        || product.IgnoreCaseContains(new string[] { "9SCX" }) || product.IgnoreCaseContains(new string[] { "9SCXR" }) || product.IgnoreCaseContains(new string[] { "9SCXK" }))
                    {
                        return true;
                    }
                }
                else if (product.IgnoreCaseContains(new string[] { "GF65", "Thin" }))
                {
                    if (product.IgnoreCaseContains(new string[] { "9SEX" }) || product.IgnoreCaseContains(new string[] { "9SEXR" }))
                    {
                        return true;
                    }
                }
            }

            // Any machine not accepted above is reported as unsupported.
            return false;
        }

    }
}
