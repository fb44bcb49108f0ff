/*
 * Checks PerformanceMonitor, BatteryInfo and cfunction readings against WMI repositories and
 * sensor files written by the Fixtures helpers. Each test writes the classes it needs, builds or
 * calls the reader, and compares the formatted strings and numbers. Later UseWmi calls swap the
 * repository under an existing monitor, so the same object is read again with new data. The
 * environment variables these helpers set are process-wide, which is why the assembly runs tests
 * one at a time.
 */
using System.Reflection;
using Monitor.Hardware;
using SCM_Service.Controls.PerfMon;
using SCM_Service.function;
using Xunit;
using static Tests.Fixtures;

namespace Tests
{
    public class ReadingsTests
    {
        /// <summary>
        /// One GPU with core and memory clocks and a core load; the expected readings show the
        /// clock 1282.5 as "1282" and the load 23.4 as 24.
        /// </summary>
        private const string Gpu = "<hardware type=\"GpuNvidia\"><sensor type=\"Clock\" name=\"GPU Core\" value=\"1282.5\"/>"
            + "<sensor type=\"Clock\" name=\"GPU Memory\" value=\"6000\"/><sensor type=\"Load\" name=\"GPU Core\" value=\"23.4\"/></hardware>";

        /// <summary>
        /// Only the plan named by active gets IsActive True, so the test can tell which plan the
        /// monitor picks.
        /// </summary>
        private static string PowerPlans(string active)
        {
            return Class(@"root\CIMV2\power", "Win32_PowerPlan",
                "ElementName=\"High performance\" IsActive=\"" + (active == "High performance") + "\"",
                "ElementName=\"Balanced\" IsActive=\"" + (active == "Balanced") + "\"");
        }

        private static string Machine()
        {
            return Class(@"root\CIMV2", "Win32_OperatingSystem", "TotalVisibleMemorySize=\"16384000\"")
                + Class(@"root\CIMV2", "Win32_DisplayConfiguration", "Caption=\"Intel(R) UHD Graphics\"");
        }

        [Fact]
        public void UpdateAll_reads_fans_temperatures_plan_gpu_and_power()
        {
            UseSensors(Gpu);
            // Rows makes one instance per value, so PELRAVEL_Master_Battery here has eleven
            // instances; the fan, temperature and power readings below come from these positions.
            UseWmi(Machine(), PowerPlans("Balanced"),
                Rows("PELRAVEL_CPU", 0, 65), Rows("PELRAVEL_VGA", 0, 0xff),
                Rows("PELRAVEL_AP", 0, 0, 160, 0, 0, 0, 0, 0),
                Rows("PELRAVEL_Power", 0), Rows("PELRAVEL_Master_Battery", 0, 0, 0, 0, 0, 0, 0, 0, 15200, 0, 3200));

            PerformanceMonitor monitor = new PerformanceMonitor();

            Assert.Equal("3000", monitor.CpuFanSpeed);
            Assert.Equal("0", monitor.GpuFanSpeed);
            Assert.Equal("65", monitor.CpuTemperature);
            Assert.Equal(65, monitor.CpuTemperature_int);
            Assert.Equal("0", monitor.GpuTemperature);
            Assert.Equal("Balanced", monitor.PowerPlanName);
            Assert.Equal(24, monitor.GpuUsage);
            Assert.Equal("1282", monitor.GPU_Core);
            Assert.Equal("6000", monitor.GPU_VRAM);
            Assert.Equal("45 W", monitor.PowerConsumption);

            // This repository has no power or battery rows, which the monitor reports as "N/A".
            UseWmi(Machine(), PowerPlans("High performance"), Rows("PELRAVEL_CPU", 0, 65), Rows("PELRAVEL_VGA", 0, 0));
            monitor.IsUsingCelsiusDegree = false;
            // The private hardware monitor is captured before UpdateAll so the test can check
            // afterwards that the replaced one was closed.
            Computer opened = (Computer)typeof(PerformanceMonitor).GetField("m_computer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(monitor);
            monitor.UpdateAll();

            // The pass closed the hardware monitor that it replaced.
            Assert.Empty(opened.Hardware);

            // With Celsius turned off, 65 °C is shown as 65 × 9 / 5 + 32 = 149 ℉.
            Assert.Equal("149 ℉", monitor.CpuTemperature);
            Assert.Equal("0", monitor.GpuTemperature);
            Assert.Equal(0, monitor.GpuTemperature_int);
            Assert.Equal("High performance", monitor.PowerPlanName);
            Assert.Equal("N/A", monitor.PowerConsumption);
        }

        [Fact]
        public void GetProcessUsage_leaves_out_a_process_whose_counters_cannot_be_read()
        {
            UseWmi(Machine());
            PerformanceMonitor monitor = new PerformanceMonitor();

            // Mono's Process counters have no "ID Process", so each lookup fails as it does for a
            // process that has exited since the instances were listed.
            Assert.Empty(monitor.GetProcessUsage());
        }

        [Fact]
        public void GetSystemPowerConsumption_reads_battery_or_adapter_rows()
        {
            // Each call reads the repository anew: under a power row of 2 the battery rows give
            // "45 W", and under a power row of 1 the PELRAVEL_AP rows give either a wattage or
            // "AC".
            UseWmi(Machine(), Rows("PELRAVEL_Power", 2), Rows("PELRAVEL_Master_Battery", 0, 0, 0, 0, 0, 0, 0, 0, 15200, 0, -3200));
            PerformanceMonitor monitor = new PerformanceMonitor();
            Assert.Equal("45 W", monitor.GetSystemPowerConsumption());

            UseWmi(Rows("PELRAVEL_Power", 1), Rows("PELRAVEL_AP", 0, 0, 0, 0, 0, 0, 75, 1));
            Assert.Equal("221 W", monitor.GetSystemPowerConsumption());

            UseWmi(Rows("PELRAVEL_Power", 1), Rows("PELRAVEL_AP", 0, 0, 0, 0, 0, 0, 0, 3));
            Assert.Equal("AC", monitor.GetSystemPowerConsumption());
        }

        [Fact]
        public void GetBatteryInfo_computes_health_from_the_two_capacities()
        {
            UseWmi(Class(@"root\WMI", "BatteryStaticData", "UniqueID=\"BAT0\" DesignedCapacity=\"53500\""),
                Class(@"root\WMI", "BatteryFullChargedCapacity", "FullChargedCapacity=\"50290\""));
            // BatteryStaticData supplies the ID and design capacity, and
            // BatteryFullChargedCapacity the current full charge.
            BatteryInfoList battery = BatteryInfo.GetBatteryInfo();
            Assert.Equal("BAT0", battery.ID);
            Assert.Equal(50290, battery.FullChargedCapacity);
            // 50290 / 53500 is about 0.94, so health reads 94 percent.
            Assert.Equal(94, battery.HealthDegree);

            UseWmi(Class(@"root\WMI", "BatteryStaticData", "UniqueID=\"BAT0\" DesignedCapacity=\"53500\""),
                Class(@"root\WMI", "BatteryFullChargedCapacity", "FullChargedCapacity=\"0\""));
            // A zero full charge yields health 0.
            Assert.Equal(0, BatteryInfo.GetBatteryInfo().HealthDegree);
        }

        [Fact]
        public void Identity_readings_come_from_bios_ec_product_and_power_scheme()
        {
            // Index i holds the value of the ith PELRAVEL_Software instance; indexes 6 to 33 carry
            // the 28 characters of the version text.
            int[] software = new int[36];
            for (int i = 0; i < 28; i++)
            {
                software[6 + i] = "16V5EMS1.108 11/03/2026 1200"[i];
            }
            // A character past that span, which the expected EC version does not include.
            software[34] = 'X';
            // Two product instances are listed; the expected name and number are those of the
            // first.
            UseWmi(Class(@"root\CIMV2", "Win32_BIOS", "SMBIOSBIOSVersion=\"E16V5IMS.108\""),
                Class(@"root\CIMV2", "Win32_ComputerSystemProduct", "Name=\"Notebook 15\" IdentifyingNumber=\"K2211N\"", "Name=\"Second\" IdentifyingNumber=\"2\""),
                Class(@"root\CIMV2\power", "Win32_PowerPlan", "ElementName=\"Balanced\" InstanceID=\"Microsoft:PowerPlan\\{381b4222-f694-41f0-9685-ff5bb260df2e}\" IsActive=\"True\""),
                Rows("PELRAVEL_Software", software));

            Assert.Equal("16V5EMS1.108 11/03/2026 1200", cfunction.GetECVersion());
            Assert.Equal("E16V5IMS.108", cfunction.GetBiosVersion());
            Assert.Equal("Notebook 15", cfunction.GetMarketingName());
            Assert.Equal("K2211N", cfunction.GetProductInfo());
            Assert.Equal("(Balanced)", cfunction.GetPowerSchmem().Trim());

            // An empty product class with no BIOS or software rows gives the fallback strings
            // "FFFFFFFF" and "N/A".
            UseWmi(Class(@"root\CIMV2", "Win32_ComputerSystemProduct"));
            Assert.Equal("FFFFFFFF", cfunction.GetProductInfo());
            Assert.Equal("N/A", cfunction.GetECVersion());
            Assert.Equal("N/A", cfunction.GetBiosVersion());
        }
    }
}
