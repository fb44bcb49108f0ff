/*
 * Reads system health figures and publishes each one through a property whose setter raises
 * PropertyChanged: CPU, memory, disk and GPU load, battery, power plan and draw, fan speeds,
 * temperatures and network traffic. It can also build a per-process usage list. The constructor
 * runs DoInit and then one UpdateAll pass. DoInit builds the WMI searchers, the Windows
 * performance counters, the network adapter lists and a Monitor.Hardware Computer. Each UpdateAll
 * pass calls one getter per reading; those getters catch their own exceptions and return a
 * fallback such as 0, "0" or "N/A". Several getters share the scratch fields nItem, nValue, value
 * and tmpValue, and the adapter lists are also rebuilt by network-change handlers on other threads
 * under m_NicLock.
 */
using Monitor.Hardware;
using SCM_Service.Libraries;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace SCM_Service.Controls.PerfMon
{
    public class PerformanceMonitor : INotifyPropertyChanged
    {

        #region WMI

        /// <summary>
        /// Built once in DoInit and re-run with Get on every read, so each reading queries WMI
        /// afresh. The PELRAVEL classes are read by row position: a getter counts rows with nItem
        /// and takes the value at a fixed index.
        /// </summary>
        private ManagementObjectSearcher SearcherCPU, SearcherVGA, SearcherAP, SearcherBattery, SearcherPower, SearcherPowerPlan,
                                                    SearcherDisplayConfig;

        /// <summary>
        /// Holds the Caption of the last Win32_DisplayConfiguration row, trimmed in DoInit. It
        /// stays "N/A" when that query fails or returns no rows.
        /// </summary>
        private string m_sBuiltInGraphicDisplay = "N/A";
        #endregion

        #region CPU Performance

        //The help about performance counter : https://technet.microsoft.com/en-us/library/aa389422

        public const string CategoryName_Process = "Process";
        private const string CategoryName_CPU = "Processor"; // The category name is localized string, so this name is not sure to other language.
        public const string CounterName_CPU = "% Processor Time";
        /// <summary>
        /// The aggregate instance. DoInit also passes it to the LogicalDisk counter, and
        /// GetProcessUsage passes it to the Process counter.
        /// </summary>
        private const string InstanceName_CPU = "_Total";
        private PerformanceCounter cpuPerformanceCounter;

        #endregion

        #region Memory Performance

        //The Helpers : https://technet.microsoft.com/en-us/library/aa394271.aspx , https://technet.microsoft.com/en-us/library/aa394372(v=vs.85).aspx

        private const string CategoryName_Memory = "Memory";
        private const string CounterName_Memory = "Available MBytes";

        //Available Mbytes is the amount of physical memory, in Megabytes, immediately available for allocation to a process or for system use.
        public const string CounterName_Process_Memory = "Working Set - Private";
        /// <summary>
        /// Read by GetMemoryUsage and set against m_iTotalMemoryInMB to turn free megabytes into a
        /// used percentage.
        /// </summary>
        private PerformanceCounter MemoryPerformanceCounter;

        /// <summary>
        /// Total visible physical memory in MB, filled by DoInit from Win32_OperatingSystem; it is
        /// the divisor in GetMemoryUsage.
        /// </summary>
        private int m_iTotalMemoryInMB; //MB

        #endregion

        #region Network Performance

        private const string CategoryName_Network = "Network Interface";
        private const string CounterName_Network_Total = "Bytes Total/sec"; //Counter List : https://technet.microsoft.com/en-us/library/aa394091.aspx
        public const string CounterName_Process_IO = "IO Data Bytes/sec";

        /// <summary>
        /// GetAllNIC uses this only to list which "Network Interface" instance names exist before
        /// it builds a counter for an adapter.
        /// </summary>
        private PerformanceCounterCategory m_PerformanceCounterCategory;

        #endregion

        #region GPU

        /// <summary>
        /// Each GPU Engine instance belongs to one engine of one process; GetProcessUsage groups
        /// the instances by the process id inside each name.
        /// </summary>
        private const string CategoryName_GPU = "GPU Engine";
        private const string CounterName_GPU = "Utilization Percentage";

        #endregion

        #region Disk Loading

        private const string CategoryName_LogicalDisk = "LogicalDisk";

        #endregion

        #region LogicalDisk Performance

        private PerformanceCounter LogicalDiskPerformanceCounter;

        #endregion

        /// <summary>
        /// Scale factor used only by the non-Vortex formula in GetSystemPowerConsumption.
        /// </summary>
        private const double ADAPTER_WATT = 19.5;

        /// <summary>
        /// Scratch values shared by several getters. Each getter assigns a field before it reads
        /// it, and resets nItem before counting WMI rows, so nothing carries from one call to the
        /// next.
        /// </summary>
        private double value;
        private double tmpValue;
        private int nValue;
        private int nItem;

        /// <summary>
        /// Backing fields for the integer readings. Every setter below raises PropertyChanged on
        /// each assignment, even when the value has not changed.
        /// </summary>
        private int _cpuUsage;
        private int _gpuUsage;
        private int _diskLoading;
        private int _memoryUsage;
        private int _batteryLifePercent;
        private int _cpuTemperature_int;
        private int _gpuTemperature_int;
        private int _ethernetTraffic;
        private int _wifiTraffic;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied into a local so that a handler removed on another thread between
        /// the null check and the call cannot leave it null.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// UpdateAll passes this to the temperature getters. A change takes effect on the next
        /// pass; the temperature strings already stored keep their old unit.
        /// </summary>
        public bool IsUsingCelsiusDegree
        {
            get
            {
                return _isUsingCelsiusDegree;
            }
            set
            {
                _isUsingCelsiusDegree = value;
                OnPropertyChanged("IsUsingCelsiusDegree");
            }
        }

        public int CpuUsage
        {
            get
            {
                return _cpuUsage;
            }
            set
            {
                _cpuUsage = value;
                OnPropertyChanged("CpuUsage");
            }
        }

        public int GpuUsage
        {
            get
            {
                return _gpuUsage;
            }
            set
            {
                _gpuUsage = value;
                OnPropertyChanged("GpuUsage");
            }
        }

        public int DiskLoading
        {
            get
            {
                return _diskLoading;
            }
            set
            {
                _diskLoading = value;
                OnPropertyChanged("DiskLoading");
            }
        }

        public int MemoryUsage
        {
            get
            {
                return _memoryUsage;
            }
            set
            {
                _memoryUsage = value;
                OnPropertyChanged("MemoryUsage");
            }
        }

        public int BatteryLifePercent
        {
            get
            {
                return _batteryLifePercent;
            }
            set
            {
                _batteryLifePercent = value;
                OnPropertyChanged("BatteryLifePercent");
            }
        }

        public string PowerPlanName
        {
            get
            {
                return _powerPlanName;
            }
            set
            {
                _powerPlanName = value;
                OnPropertyChanged("PowerPlanName");
            }
        }

        public string PowerConsumption
        {
            get
            {
                return _powerConsumption;
            }
            set
            {
                _powerConsumption = value;
                OnPropertyChanged("PowerConsumption");
            }
        }

        public string CpuFanSpeed
        {
            get
            {
                return _cpuFanSpeed;
            }
            set
            {
                _cpuFanSpeed = value;
                OnPropertyChanged("CpuFanSpeed");
            }
        }

        public string GpuFanSpeed
        {
            get
            {
                return _gpuFanSpeed;
            }
            set
            {
                _gpuFanSpeed = value;
                OnPropertyChanged("GpuFanSpeed");
            }
        }

        /// <summary>
        /// Set as a side effect of GetCpuTemperature. It holds the Celsius reading, or 0 when the
        /// row is 0, 0xff, absent or unreadable.
        /// </summary>
        public int CpuTemperature_int
        {
            get
            {
                return _cpuTemperature_int;
            }
            set
            {
                _cpuTemperature_int = value;
                OnPropertyChanged("CpuTemperature_int");
            }
        }

        /// <summary>
        /// Set as a side effect of GetGpuTemperature, with the same 0 fallback as
        /// CpuTemperature_int.
        /// </summary>
        public int GpuTemperature_int
        {
            get
            {
                return _gpuTemperature_int;
            }
            set
            {
                _gpuTemperature_int = value;
                OnPropertyChanged("GpuTemperature_int");
            }
        }

        /// <summary>
        /// Text from GetCpuTemperature: a bare number in Celsius, or a value followed by " ℉" in
        /// Fahrenheit; "0" when there is no reading.
        /// </summary>
        public string CpuTemperature
        {
            get
            {
                return _cpuTemperature;
            }
            set
            {
                _cpuTemperature = value;
                OnPropertyChanged("CpuTemperature");
            }
        }

        public string GpuTemperature
        {
            get
            {
                return _gpuTemperature;
            }
            set
            {
                _gpuTemperature = value;
                OnPropertyChanged("GpuTemperature");
            }
        }

        /// <summary>
        /// Sum of Bytes Total/sec over the ethernet adapters that are Up, each truncated to an int
        /// before adding.
        /// </summary>
        public int EthernetTraffic
        {
            get
            {
                return _ethernetTraffic;
            }
            set
            {
                _ethernetTraffic = value;
                OnPropertyChanged("EthernetTraffic");
            }
        }

        public int WifiTraffic
        {
            get
            {
                return _wifiTraffic;
            }
            set
            {
                _wifiTraffic = value;
                OnPropertyChanged("WifiTraffic");
            }
        }
        public string CpuClock
        {
            get
            {
                return _cpuClock;
            }
            set
            {
                _cpuClock = value;
                OnPropertyChanged("CpuClock");
            }
        }

        public string CpuVClock
        {
            get
            {
                return _cpuVClock;
            }
            set
            {
                _cpuVClock = value;
                OnPropertyChanged("CpuVClock");
            }
        }

        /// <summary>
        /// Index-aligned with ListNicEthernet and ListNicWireless: counter i belongs to adapter i
        /// of the matching list, because GetAllNIC adds the two entries together.
        /// </summary>
        private List<PerformanceCounter> ListNetTotalPerformanceCounter_LAN = new List<PerformanceCounter>();
        private List<PerformanceCounter> ListNetTotalPerformanceCounter_WIFI = new List<PerformanceCounter>();

        /// <summary>
        /// Adapters seen at construction. The network-change handlers replace this array before
        /// each rebuild of the lists.
        /// </summary>
        private System.Net.NetworkInformation.NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();
        private List<NetworkInterface> ListNicEthernet = new List<NetworkInterface>();
        private List<NetworkInterface> ListNicWireless = new List<NetworkInterface>();
        // Held while the network-change events rescan, on a pool thread, and while UpdateAll
        // reads the traffic, so that neither sees the lists half filled.
        private readonly object m_NicLock = new object();

        /// <summary>
        /// Selects the formula in GetSystemPowerConsumption. It starts true, so the Vortex formula
        /// runs unless it is set to false.
        /// </summary>
        private bool isVortex = true;
        private bool _isUsingCelsiusDegree = true;

        // GUI
        private string _powerPlanName = "N/A";

        private string _powerConsumption = "N/A";

        private string _cpuFanSpeed = "N/A";

        private string _gpuFanSpeed = "N/A";

        private string _cpuTemperature = "N/A";

        private string _gpuTemperature = "N/A";

        private string _cpuClock = "N/A";
        private string _cpuVClock = "N/A";

        /// <summary>
        /// Filled by GetGpuUsage through its ref parameters on each UpdateAll: the GPU core clock
        /// and memory clock as whole numbers, or "N/A" when a sensor has no value.
        /// </summary>
        public string GPU_Core = "N/A";
        public string GPU_VRAM = "N/A";

        /// <summary>
        /// Returns only after a full, blocking UpdateAll pass, which takes at least the one-second
        /// CPU sample, so the properties already hold readings.
        /// </summary>
        public PerformanceMonitor()
        {
            DoInit();

            UpdateAll();
        }

        /// <summary>
        /// The order here matters. The network category must exist before GetAllNIC reads its
        /// instance names, and m_computer must be open before the first UpdateAll calls
        /// GetGpuUsage.
        /// </summary>
        public void DoInit()
        {
            #region WMI
            // Each PELRAVEL query selects a single column. The getters then pick values out of it
            // by row index rather than by key.
            SearcherCPU = new ManagementObjectSearcher(@"root\WMI", "SELECT CPU FROM PELRAVEL_CPU");
            SearcherVGA = new ManagementObjectSearcher(@"root\WMI", "SELECT VGA FROM PELRAVEL_VGA");
            SearcherAP = new ManagementObjectSearcher(@"root\WMI", "SELECT AP FROM PELRAVEL_AP");
            SearcherBattery = new ManagementObjectSearcher(@"root\WMI", "SELECT Master_Battery FROM PELRAVEL_Master_Battery");
            SearcherPower = new ManagementObjectSearcher(@"root\WMI", "SELECT Power FROM PELRAVEL_Power");
            SearcherPowerPlan = new ManagementObjectSearcher(@"root\CIMV2\power", "SELECT * FROM Win32_PowerPlan");
            SearcherDisplayConfig = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DisplayConfiguration");

            // Display \ Config
            try
            {
                // Each row overwrites the field, so the last display configuration wins.
                foreach (ManagementObject Obj in SearcherDisplayConfig.Get())
                {
                    m_sBuiltInGraphicDisplay = Obj["Caption"].ToString();
                }
            }
            catch (ManagementException err)
            {
                Helpers.Log(err.Message);
            }
            // Example: "Xyz Graphics 100" splits into words whose last is "100", not "Graphics",
            // so every "Graphics" is removed, leaving "Xyz  100". "Xyz Graphics" keeps its text,
            // because "Graphics" is its last word.
            if (!m_sBuiltInGraphicDisplay.Equals("N/A"))
            {
                m_sBuiltInGraphicDisplay = m_sBuiltInGraphicDisplay.Replace("Intel(R)", "");
                string[] sInfo = m_sBuiltInGraphicDisplay.Split(' ');
                if (sInfo != null && sInfo.Length > 0 && !sInfo[sInfo.Length - 1].Equals("Graphics", StringComparison.OrdinalIgnoreCase))
                {
                    m_sBuiltInGraphicDisplay = m_sBuiltInGraphicDisplay.Replace("Graphics", "");
                }
            }
            #endregion

            try
            {
                // If a constructor here throws, that counter and all those after it stay null. The
                // getters that read them then catch the resulting exception and return their
                // fallback, and GetAllNIC logs and leaves the adapter lists empty.
                cpuPerformanceCounter = new PerformanceCounter(CategoryName_CPU, CounterName_CPU, InstanceName_CPU);
                MemoryPerformanceCounter = new PerformanceCounter(CategoryName_Memory, CounterName_Memory);

                m_PerformanceCounterCategory = new PerformanceCounterCategory(CategoryName_Network);

                // "% Disk Time" on the _Total instance gives one load figure across all logical
                // disks.
                LogicalDiskPerformanceCounter = new PerformanceCounter(CategoryName_LogicalDisk, "% Disk Time", InstanceName_CPU);
            }
            catch (Exception err)
            {
                // After the rebuild nothing creates the counters again in this call, so the ones
                // that failed remain null until DoInit runs again.
                rebuildPerformanceCounter();

                Helpers.Log(err.Message);
            }

            // The lists are built once here; the two handlers subscribed next rebuild them
            // whenever addresses or availability change.
            GetAllNIC();
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            ManagementObjectSearcher ManagementObjSearcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem"));
            foreach (ManagementObject obj in ManagementObjSearcher.Get())
            {
                // TotalVisibleMemorySize is reported in kilobytes, so dividing by 1024 gives MB:
                // 16,777,216 KB becomes 16,384 MB. With several rows, the last one wins.
                m_iTotalMemoryInMB = Convert.ToInt32(obj["TotalVisibleMemorySize"].ToString()) / 1024;
            }

            // This is the hardware monitor that GetGpuUsage enumerates. UpdateAll replaces it
            // after each pass, and the finalizer closes whichever one is current.
            m_computer = new Computer { GPUEnabled = true };
            m_computer.Open();
        }

        /// <summary>
        /// The finalizer closes the Computer current at the time it runs.
        /// </summary>
        ~PerformanceMonitor()
        {

            if (m_computer != null)
            {
                m_computer.Close();
            }
        }

        /// <summary>
        ///  Removing Corrupt Performance Counters
        /// </summary>
        private void rebuildPerformanceCounter()
        {
            //  lodctr /R
            Process cmd = new Process();
            // Runs lodctr /R, which rebuilds the performance counter settings, by typing the
            // commands into a hidden cmd.exe. The call blocks until cmd exits.
            ProcessStartInfo cmdStartInfo = new ProcessStartInfo();
            cmdStartInfo.FileName = "cmd.exe";
            // Redirecting standard input lets the commands be written to cmd. Redirection requires
            // UseShellExecute to be false.
            cmdStartInfo.RedirectStandardInput = true;
            cmdStartInfo.UseShellExecute = false;
            cmdStartInfo.CreateNoWindow = true;

            cmd.StartInfo = cmdStartInfo;
            cmd.Start();

            System.IO.StreamWriter cmdWrite = cmd.StandardInput;

            if (cmdWrite.BaseStream.CanWrite)
            {
                cmdWrite.WriteLine(@"cd\windows\system32");
                cmdWrite.WriteLine(@"lodctr /R");
            }
            // Closing standard input ends cmd's input, so cmd exits and WaitForExit can return.
            cmdWrite.Close();
            cmd.WaitForExit();

            cmd.Close();
        }

        #region Performance Monitor Methods

        /// <summary>
        /// Takes one reading of each kind in a fixed order and stores each through its setter, so
        /// PropertyChanged fires on the calling thread. GetCpuUsage sleeps one second, so a pass
        /// lasts at least that long.
        /// </summary>
        public void UpdateAll()
        {
            CpuUsage = GetCpuUsage();
            // The GPU clocks are written into the public fields GPU_Core and GPU_VRAM through the
            // ref parameters.
            GpuUsage = GetGpuUsage(ref GPU_Core, ref GPU_VRAM);
            MemoryUsage = GetMemoryUsage();
            DiskLoading = GetDiskIoLoading();
            BatteryLifePercent = GetBatteryLifePercent();
            PowerPlanName = GetPowerPlanName();
            PowerConsumption = GetSystemPowerConsumption();
            // GetFanSpeed returns two values joined by ';' on both its success and catch paths, so
            // indexes 0 and 1 both exist.
            string[] sFans = GetFanSpeed().Split(';');

            CpuFanSpeed = sFans[0];
            GpuFanSpeed = sFans[1];

            // These getters also set CpuTemperature_int and GpuTemperature_int as they run.
            GpuTemperature = GetGpuTemperature(IsUsingCelsiusDegree);
            CpuTemperature = GetCpuTemperature(IsUsingCelsiusDegree);

            // The lock stops a network-change rebuild from clearing or refilling the adapter and
            // counter lists while the traffic getters index into them.
            lock (m_NicLock)
            {
                EthernetTraffic = GetEthernetTraffic();
                WifiTraffic = GetWireless80211Traffic();
            }

            // The monitor opened before this pass is closed before it is replaced.
            m_computer.Close();
            // The next pass's GetGpuUsage enumerates this new instance.
            m_computer = new Computer { GPUEnabled = true };
            m_computer.Open();
        }

        /// <summary>
        /// Limits a value to a specified range.
        /// </summary>
        /// <param name="value">The value to limit to the range.</param>
        /// <param name="inclusiveMinimum">The inclusive minimum of the range acceptable for the value.</param>
        /// <param name="inclusiveMaximum">The inclusive maximum of the range acceptable for the value.</param>
        /// <returns>The limited value. If the value was below the minimum, returns the inclusive minimum. If the value was above the maximum, returns the inclusive maximum. Otherwise returns the value provided.</returns>
        public static int LimitToRange(int value, int inclusiveMinimum, int inclusiveMaximum)
        {
            // This assumes the minimum is not above the maximum. The minimum test runs first, so
            // with a reversed range a low value comes back as the minimum.
            if (value < inclusiveMinimum) { return inclusiveMinimum; }
            if (value > inclusiveMaximum) { return inclusiveMaximum; }
            return value;
        }

        /// <summary>
        /// Limits a value to a specified range.
        /// </summary>
        /// <param name="value">The value to limit to the range.</param>
        /// <param name="inclusiveMinimum">The inclusive minimum of the range acceptable for the value.</param>
        /// <param name="inclusiveMaximum">The inclusive maximum of the range acceptable for the value.</param>
        /// <returns>The limited value. If the value was below the minimum, returns the inclusive minimum. If the value was above the maximum, returns the inclusive maximum. Otherwise returns the value provided.</returns>
        public static double LimitToRange(double value, double inclusiveMinimum, double inclusiveMaximum)
        {
            // A NaN fails both comparisons and comes back unchanged.
            if (value < inclusiveMinimum) { return inclusiveMinimum; }
            if (value > inclusiveMaximum) { return inclusiveMaximum; }
            return value;
        }

        /// <summary>
        /// CPU Usage (%)
        /// </summary>
        /// <returns></returns>
        public int GetCpuUsage()
        {
            try
            {
                // The first read marks the start of the interval and is discarded. After the
                // one-second sleep, the second read returns the average load over that second.
                double firstValue = LimitToRange(cpuPerformanceCounter.NextValue(), 0, 100);

                System.Threading.Thread.Sleep(1000);

                // Ceiling rounds up (12.1 becomes 13), so any load above 0 shows as at least 1.
                return (int)Math.Ceiling(LimitToRange(cpuPerformanceCounter.NextValue(), 0, 100));
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 for a null entry, meaning a process with no GPU Engine instances, or when the
        /// read throws. Otherwise it returns the entry's next value limited to 0–100.
        /// </summary>
        public double GetProcessGpuUsage(GPUProcessInfo gpuProcess)
        {
            try
            {
                if (gpuProcess != null)
                    return LimitToRange(gpuProcess.GetNextValue(), 0, 100);
            }
            catch
            {
            }
            return 0;

        }
        /// <summary>
        /// Gets the GPU Usage (%)
        /// </summary>
        /// <returns></returns>
        public int GetGpuUsage(ref string GPU_Core, ref string GPU_Memory)
        {
            // Scans GpuNvidia and GpuAti devices and refreshes their sensors and subhardware
            // first. It returns at the first "GPU Core" load sensor, so later devices are never
            // read. Clock sensors listed after that sensor are skipped in that pass and keep their
            // previous text.
            try
            {
                foreach (var hardware in m_computer.Hardware)
                {
                    if (hardware.HardwareType == HardwareType.GpuNvidia || hardware.HardwareType == HardwareType.GpuAti)
                    {
                        hardware.Update();
                        foreach (var subHardware in hardware.SubHardware) subHardware.Update();


                        foreach (var sensor in hardware.Sensors)
                        {
                            if (sensor.SensorType == SensorType.Clock)
                            {
                                if (sensor.Name.Equals("GPU Core"))
                                {
                                    if (sensor.Value.HasValue)
                                        GPU_Core = ((int)sensor.Value.Value).ToString();
                                    else
                                        GPU_Core = "N/A";
                                }
                                if (sensor.Name.Equals("GPU Memory"))
                                {
                                    if (sensor.Value.HasValue)
                                        GPU_Memory = ((int)sensor.Value.Value).ToString();
                                    else
                                        GPU_Memory = "N/A";
                                }
                            }
                            if (sensor.SensorType == SensorType.Load)
                            {
                                if (sensor.Name.Equals("GPU Core"))
                                {
                                    // Example: a load of 37.2 is clamped, then raised by Ceiling
                                    // to 38. A sensor with no value gives -600, which Ceiling
                                    // keeps, so GpuUsage becomes -600 rather than 0.
                                    if (sensor.Value.HasValue)
                                        tmpValue = LimitToRange(sensor.Value.Value, 0, 100);
                                    else
                                        tmpValue = -600;
                                    return (int)Math.Ceiling(tmpValue);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);
            }

            // Reached when no matching device or load sensor exists, or after an exception.
            return 0;
        }

        /// <summary>
        /// Memory Usage (%)
        /// </summary>
        /// <returns></returns>
        public int GetMemoryUsage()
        {
            try
            {
                tmpValue = MemoryPerformanceCounter.NextValue();
                if (tmpValue < 0)
                    tmpValue = 0;

                // Example: 4,096 MB free of 16,384 gives 100 − 25 = 75, and a fractional result
                // such as 74.2 rounds up to 75. A negative counter value is first raised to 0,
                // which gives 100.
                return (int)Math.Ceiling(100 - (tmpValue * 100 / m_iTotalMemoryInMB));
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);
            }
            return 0;
        }
        public int GetDiskIoLoading()
        {
            try
            {
                // The clamp keeps the value within 0–100 before Ceiling rounds it up.
                return (int)Math.Ceiling(LimitToRange(LogicalDiskPerformanceCounter.NextValue(), 0, 100));
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);
            }
            return 0;
        }

        /// <summary>
        /// GetBatteryLifePercent
        /// </summary>
        /// <returns></returns>
        public int GetBatteryLifePercent()
        {
            try
            {
                // PowerStatus.BatteryLifePercent is a fraction between 0 and 1. The cast
                // truncates, so 0.5 becomes 50.
                return (int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);
            }
            return 0;
        }

        /// <summary>
        /// GetPowerPlan
        /// </summary>
        /// <returns></returns>
        public string GetPowerPlanName()
        {
            try
            {
                // Returns the ElementName of the first plan whose IsActive is true; it falls
                // through to "N/A" when none is active or the query fails.
                foreach (ManagementObject Obj in SearcherPowerPlan.Get())
                {
                    if (Convert.ToBoolean(Obj["IsActive"].ToString()) == true)
                        return Obj["ElementName"].ToString();
                }
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);
            }

            return "N/A";
        }

        /// <summary>
        /// AP - Power
        /// </summary>
        public string GetSystemPowerConsumption()
        {
            // Only the power bit of the first PELRAVEL_Power row chooses the source: the battery
            // rows, or the AP rows scaled by one of two formulas. The result is text: a whole
            // number followed by " W", "AC" at or above a limit, or "N/A".
            nValue = 0;
            nItem = 0;

            try
            {
                nItem = 0;

                int power = 0;

                foreach (ManagementObject Obj in SearcherPower.Get())
                {
                    // Only bit 0 of the first PELRAVEL_Power row picks the branch. A 0 reads the
                    // battery rows; anything else reads the AP rows.
                    power = Convert.ToInt32(Obj["Power"].ToString()) & 1;
                    break;
                }
                // On this branch, battery row 8 gives the voltage (its bitwise complement divided
                // by 1000) and row 10 the current (divided by 1000). If there are fewer rows, the
                // missing value stays 0 and the result is "0 W".
                if (power == 0) //power opened
                {
                    int current = 0, voltage = 0;

                    foreach (ManagementObject Obj in SearcherBattery.Get())
                    {
                        if (nItem == 8)
                            voltage = ~Convert.ToInt32(Obj["Master_Battery"].ToString()) / 1000;
                        if (nItem == 10)
                        {
                            current = Convert.ToInt32(Obj["Master_Battery"].ToString()) / 1000;
                            break;
                        }
                        nItem++;
                    }
                    // All of this is integer arithmetic, so each factor loses its fraction before
                    // the multiply. Math.Abs makes the sign of the product irrelevant.
                    return Math.Abs(voltage * current)  + " W";
                }
                else
                {
                    int peak = 0;

                    nItem = 0;
                    int charge = 0;

                    // Only AP rows 6 and 7 are used, combined below as unit = charge × 256 + peak.
                    // A row value outside the Int16 range throws, and the method returns "N/A".
                    foreach (ManagementObject Obj in SearcherAP.Get())
                    {
                        nValue = Convert.ToInt16(Obj["AP"].ToString());
                        if (nItem == 6)
                            peak = Convert.ToInt32(Obj["AP"].ToString());
                        if (nItem == 7)
                        {
                            charge = Convert.ToInt32(Obj["AP"].ToString());
                            break;
                        }
                        nItem++;
                    }

                    // The watt branches run only when bit 7 of charge (bit 15 after the shift) is
                    // clear; otherwise the method falls through to "N/A".
                    if(( (charge << 8) & 0x8000) == 0)
                    {
                        int unit = (charge << 8) + peak;

                        if (isVortex == false)
                        {
                            // Example: charge 1 and peak 44 give unit 300. Then 300 / 331 × 10 ×
                            // 19.5 ≈ 176.7, returned as "176 W". A value of 250 or more returns
                            // "AC".
                            value = (((double)unit) / 331) * 10 * ADAPTER_WATT;

                            if (value < 250)
                                return (int)value + " W";
                            return "AC";
                        }
                        // Vortex
                        else
                        {
                            // Example: unit 300 gives 300 × 0.00322265625 ≈ 0.9668. Dividing by
                            // 0.057666666 gives ≈ 16.77, and times 12 gives ≈ 201.2, returned as
                            // "201 W". A value of 450 or more returns "AC".
                            value = 12.0 * ((unit * 0.00322265625) / 0.057666666);

                            if (value < 450)
                                return (int)value + " W";
                            return "AC";
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);

            }

            return "N/A";
        }


        /// <summary>
        /// Reads AP rows 2 to 5 as two pairs: rows 2 and 3 for the CPU fan, rows 4 and 5 for the
        /// GPU fan. Each pair's count is the later row × 256 plus the earlier row. It returns
        /// "cpu;gpu", with "0" for a fan whose rows are absent, zero or give a negative result.
        /// </summary>
        public string GetFanSpeed()
        {
            nValue = 0;
            nItem = 0;

            string sValueCPU = "0", sValueGPU = "0";
            try
            {
                nItem = 0;

                int high = 0, low = 0;
                int cpu = 0, gpu = 0;

                foreach (ManagementObject Obj in SearcherAP.Get())
                {
                    nValue = Convert.ToInt16(Obj["AP"].ToString());
                    if (nItem == 2)
                        high = nValue;
                    if (nItem == 3)
                    {
                        low = nValue;
                        // Example: row 2 = 0 and row 3 = 1 give a count of 256, and 60,000,000 /
                        // (256 × 2 × 62.5) = 60,000,000 / 32,000 = 1875. A larger count gives a
                        // lower speed, and a zero pair skips the division, leaving 0.
                        if (low != 0 || high != 0)
                            cpu = (int)(1000000 * 60 / (((low << 8) + high) * 2 * 62.5));
                        if (cpu < 0)
                           sValueCPU = "0";
                        else
                            sValueCPU = cpu.ToString();
                    }

                    if (nItem == 4)
                        high = nValue;
                    if (nItem == 5)
                    {
                        low = nValue;
                        // If an exception stops the loop after the CPU pair, the catch still
                        // returns the CPU value with "0" for the GPU.
                        if (low != 0 || high != 0)
                            gpu = (int)(1000000 * 60 / (((low << 8) + high) * 2 * 62.5));

                        if (gpu < 0)
                        {
                            sValueGPU = "0";
                            break;
                        }
                        sValueGPU = gpu.ToString();
                        // Reading stops after the GPU pair; later rows are not read.
                        break;
                    }
                    nItem++;
                }

                return sValueCPU + ";" + sValueGPU;
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);

            }

            return sValueCPU + ";" + sValueGPU;
        }
        /// <summary>
        /// Celsius comes back as a bare integer string, and Fahrenheit as a double followed by "
        /// ℉".
        /// </summary>
        private string ConvertToCurrentTemperatureUnit(int temperatureInCelsius, bool inCelsiusDegree)
        {

            if (inCelsiusDegree)
            {
                return temperatureInCelsius.ToString();
            }
            else
            {

                // Example: 40 gives 40 / 5 × 9 + 32 = 104, so "104 ℉". 37 gives 98.6, so "98.6 ℉".
                return ((temperatureInCelsius / 5.0) * 9 + 32) + " ℉";
            }

        }

        /// <summary>
        /// Reads the second PELRAVEL_VGA row (index 1). Values 0 and 0xff count as no reading and
        /// return "0" with no unit, as do a missing row or an error; each of these also sets
        /// GpuTemperature_int to 0.
        /// </summary>
        public string GetGpuTemperature(bool inCelsiusDegree)
        {
            nItem = 0;

            try
            {
                nItem = 0;

                foreach (ManagementObject Obj in SearcherVGA.Get())
                {
                    if (nItem == 1)
                    {
                        int nTemp = Convert.ToInt16(Obj["VGA"].ToString());
                        if (nTemp == 0)
                        {
                            GpuTemperature_int = 0;
                            return "0";
                        }

                        if (nTemp == 0xff)
                        {
                            GpuTemperature_int = 0;
                            return "0";
                        }

                        GpuTemperature_int = nTemp;

                        return ConvertToCurrentTemperatureUnit(nTemp, inCelsiusDegree);
                    }
                    nItem++;
                }
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);

            }
            GpuTemperature_int = 0;
            return "0";
        }

        /// <summary>
        /// Reads the second PELRAVEL_CPU row (index 1). A value of 0 or 0xff, a missing row or an
        /// error returns "0" and sets CpuTemperature_int to 0.
        /// </summary>
        public string GetCpuTemperature(bool inCelsiusDegree)
        {
            nItem = 0;

            try
            {
                nItem = 0;

                foreach (ManagementObject Obj in SearcherCPU.Get())
                {
                    if (nItem == 1)
                    {
                        int nTemp = Convert.ToInt16(Obj["CPU"].ToString());
                        if (nTemp == 0xff || nTemp == 0)
                        {
                            CpuTemperature_int = 0;
                            return "0";
                        }
                        CpuTemperature_int = nTemp;

                        return ConvertToCurrentTemperatureUnit(nTemp, inCelsiusDegree);
                    }
                    nItem++;
                }
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);

            }
            CpuTemperature_int = 0;
            return "0";
        }

        /// <summary>
        /// Closed and replaced at the end of every UpdateAll pass, and closed by the finalizer.
        /// </summary>
        private Computer m_computer;

        /// <summary>
        /// Scans signed PnP drivers for a DISPLAY or MONITOR device whose lower-cased DeviceName
        /// contains the searched string, stopping at the first match. It disposes its searcher
        /// before returning.
        /// </summary>
        private bool isNvidia_Card()
        {
            bool bNVIDIA = false;

            ManagementObjectSearcher mosGraphicsCard = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver");
            foreach (ManagementObject mo in mosGraphicsCard.Get())
            {
                string DeviceClass = (string)mo.GetPropertyValue("DeviceClass");
                if (DeviceClass == "DISPLAY" || DeviceClass == "MONITOR")
                {
                    string DeviceName = mo.GetPropertyValue("DeviceName").ToString().ToLower();
                    string DeviceID = mo.GetPropertyValue("HardWareID").ToString();

                    if (DeviceName.Length > 0)
                    {
                        if (DeviceName.Contains("nvidia"))
                        {
                            bNVIDIA = true;
                            break;
                        }
                    }
                }
            }
            mosGraphicsCard.Dispose();

            return bNVIDIA;
        }

        /// <summary>
        /// Disposes the old counters, then gives each adapter in NICs whose converted description
        /// is a live instance a Bytes Total/sec counter, filed as wireless or ethernet by type.
        /// Adapters of other types, or with no matching instance, are left out. An exception part
        /// way leaves the lists partly filled but still paired.
        /// </summary>
        private void GetAllNIC()
        {
            try
            {
                string sInstanceName = "";

                ListNetTotalPerformanceCounter_WIFI.ForEach(counter => counter.Dispose());
                ListNetTotalPerformanceCounter_WIFI.Clear();
                ListNicWireless.Clear();
                ListNetTotalPerformanceCounter_LAN.ForEach(counter => counter.Dispose());
                ListNetTotalPerformanceCounter_LAN.Clear();
                ListNicEthernet.Clear();

                List<string> sNicList = new List<string>(m_PerformanceCounterCategory.GetInstanceNames());
                foreach (var nic in NICs)
                {
                    // Example: the description "Adapter (2) #1" becomes "Adapter [2] _1", the form
                    // the counter instance names use.
                    sInstanceName = ConvertToPerformanceCounterInstanceName(nic.Description);

                    // Both lists get their entry in the same step, which keeps counter i matched
                    // to adapter i.
                    if (sNicList.Contains(sInstanceName))
                    {
                        // wireless
                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            ListNetTotalPerformanceCounter_WIFI.Add(new PerformanceCounter(CategoryName_Network, CounterName_Network_Total, sInstanceName));
                            ListNicWireless.Add(nic);
                        }
                        // ethernet
                        else if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            ListNetTotalPerformanceCounter_LAN.Add(new PerformanceCounter(CategoryName_Network, CounterName_Network_Total, sInstanceName));
                            ListNicEthernet.Add(nic);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Helpers.Log(err.Message);
            }
        }

        /// <summary>
        /// The network-change events arrive on a pool thread. The lock makes the array swap and the
        /// rebuild one step as seen by UpdateAll's traffic reads.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            lock (m_NicLock)
            {
                NICs = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                GetAllNIC();
            }
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (m_NicLock)
            {
                NICs = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                GetAllNIC();
            }
        }

        /// <summary>
        /// Integer division happens before formatting, so the fraction is lost: 1,572,864 gives 1,
        /// shown as "1.00 MB/s". The tests are strict, so exactly 1,048,576 shows as "1024.00 KB/s"
        /// and exactly 1,024 as "1024 Bytes/s".
        /// </summary>
        private string ConvertToProperUnit(int networkTraffic)
        {
            if (networkTraffic > 1048576)//MB
            {
                return (networkTraffic / 1048576).ToString("0.00") + " MB/s";
            }
            else if (networkTraffic > 1024)//KB
            {
                return (networkTraffic / 1024).ToString("0.00") + " KB/s";
            }

            return networkTraffic + " Bytes/s";
        }

        /// <summary>
        /// Sums Bytes Total/sec over the wireless adapters that are Up, indexing both lists with
        /// the same i. A counter built by a rebuild reads 0 on its first NextValue. An exception
        /// keeps the partial sum and is passed to ShowDebug rather than logged.
        /// </summary>
        public int GetWireless80211Traffic()
        {
            int totalTraffic = 0;

            try
            {
                for (var i = 0; i < ListNicWireless.Count; i++)
                {
                    if (ListNicWireless[i].OperationalStatus == OperationalStatus.Up)
                    {
                        totalTraffic += (int)ListNetTotalPerformanceCounter_WIFI[i].NextValue();
                    }
                }
            }
            catch (Exception ee)
            {
                Helpers.ShowDebug(ee.Message, false);
            }
            return totalTraffic;
        }

        /// <summary>
        /// Same as GetWireless80211Traffic, but over the ethernet adapter and counter lists.
        /// </summary>
        public int GetEthernetTraffic()
        {
            int totalTraffic = 0;

            try
            {
                for (var i = 0; i < ListNicEthernet.Count; i++)
                {
                    if (ListNicEthernet[i].OperationalStatus == OperationalStatus.Up)
                    {
                        totalTraffic += (int)ListNetTotalPerformanceCounter_LAN[i].NextValue();
                    }
                }
            }
            catch (Exception ee)
            {
                Helpers.ShowDebug(ee.Message, false);
            }
            return totalTraffic;
        }

        /// <summary>
        /// http://stackoverflow.com/questions/12036078/not-able-to-get-performance-counter-for-network-utilization pac.NextValue: PerformanceCounter.InstanceName cannot contain any of the following characters:
        /// Microsoft.VisualBasic.Chr(40) [(]
        //Microsoft.VisualBasic.Chr(41) [)]
        //Microsoft.VisualBasic.Chr(35) [#]
        //Microsoft.VisualBasic.Chr(92) [\]
        //Microsoft.VisualBasic.Chr(47) [/]
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string ConvertToPerformanceCounterInstanceName(string input)
        {
            // Brackets and underscores replace the characters listed above, matching how counter
            // instance names show an adapter's description.
            input = input.Replace('(', '[');
            input = input.Replace(')', ']');

            input = input.Replace('#', '_');
            input = input.Replace('\\', '_');
            input = input.Replace('/', '_');

            return input;
        }
        #endregion

        /// <summary>
        /// List the performance counters
        /// </summary>
        /// <returns></returns>
        public List<Usage> GetProcessUsage()
        {
            // Returns one Usage per process, skipping Idle and the current process. Each row holds
            // CPU as a share of the whole machine over about one second, GPU from that process's
            // engine counters, private working set in KB and the raw IO counter value. The call
            // blocks for about one second.
            List<Usage> lstUsage = new List<Usage>();
            // One read-only counter serves every process by switching its InstanceName. Its first
            // read, on _Total, is discarded.
            var process = new PerformanceCounter(CategoryName_Process, CounterName_CPU, InstanceName_CPU, true);

            double value = process.NextValue();
            // First throws InvalidOperationException when no category is named "Process", and
            // nothing here catches it.
            var category = new[] { PerformanceCounterCategory.GetCategories().First(c => c.CategoryName == CategoryName_Process) };

            #region GPU 
            List<GPUProcessInfo> lstGpuProcess = new List<GPUProcessInfo>();
            // An engine of a process that has exited is skipped. Any other failure here stops the
            // GPU scan, and processes not yet grouped then report a GPU usage of 0.
            try
            {
                var GPUcategory =
                    new PerformanceCounterCategory(CategoryName_GPU);

                foreach (string instanceName in GPUcategory.GetInstanceNames())
                {
                    
                    // Example: a name of the form "pid_1234_luid_..._engtype_3D" splits on '_' to
                    // put "1234" at index 1, the process id used to group engines.
                    string[] instanceStrings = instanceName.Split('_');

                    GPUProcessInfo gpuProcess = lstGpuProcess.FirstOrDefault(x => x.ID.Equals(instanceStrings[1]));

                    
                    if (gpuProcess == null)
                    {
                        try
                        {
                            // GetProcessById throws ArgumentException when no running process has
                            // that id.
                            gpuProcess = new GPUProcessInfo(Process.GetProcessById(Convert.ToInt32(instanceStrings[1])).ProcessName, instanceStrings[1]);
                        }
                        catch (ArgumentException)
                        {
                            continue;
                        }
                        lstGpuProcess.Add(gpuProcess);
                    }

                    // Every engine instance of the same process id is added to that process's
                    // single entry, together with its own counter.
                    gpuProcess.InstancesNames.Add(instanceName);

                    gpuProcess.PerfCounters.Add(new PerformanceCounter(CategoryName_GPU, CounterName_GPU, instanceName));
                }
                foreach (var gpuProcess in lstGpuProcess)
                {
                    // Each entry is read once before the sleep, so the read in GetProcessGpuUsage
                    // comes about a second after this one.
                    gpuProcess.GetNextValue();
                }
            }
            catch
            {

            }
            #endregion
            // The first CPU sample of each process, so that the read after the one-second sleep
            // covers that interval.
            Dictionary<string, CounterSample> firstSamples = new Dictionary<string, CounterSample>();
            // Processes that share a name have instance names with "#n" suffixes, so each becomes
            // its own key.
            foreach (var p in category[0].GetInstanceNames())
            {
                try
                {
                    process.InstanceName = p;
                    firstSamples[p] = process.NextSample();
                }
                catch
                {
                    // Exited since it was listed.
                }
            }
            // The sleep sets the measuring window for both the CPU samples and the GPU counters
            // read after it.
            System.Threading.Thread.Sleep(1000);
            if (category.Length > 0)
            {
                // The processes sampled before the sleep; one started since then has no first sample.
                var processes = firstSamples.Keys.ToArray();
                if (processes.Length > 0)
                {
                    
                    int currentId = Process.GetCurrentProcess().Id;
                    foreach (var p in processes)
                    {
                        PerformanceCounter[] counters = new PerformanceCounter[0];
                        // A process that exited after its first sample is left out.
                        try
                        {
                            counters = category[0].GetCounters(p);
                            // The instance name is mapped to a process id through the "ID Process"
                            // counter, and then to the process's current name.
                            int id = (int)counters.First(cnt => cnt.CounterName == "ID Process").RawValue;
                            string sProcess_Name = System.Diagnostics.Process.GetProcessById(id).ProcessName;

                            // Leaves out the Idle process and the process running this code.
                            if (sProcess_Name != "Idle"  && id != currentId)
                            {
                                process.InstanceName = p;

                                // The RawValue is a long in bytes; integer division by 1024 gives
                                // whole KB, so 5,000,000 becomes 4882.
                                double mem = counters.First(cnt => cnt.CounterName == CounterName_Process_Memory).RawValue / 1024;
                                // This is the raw counter value taken from a single read, not a
                                // rate computed between two samples.
                                double IO = counters.First(cnt => cnt.CounterName == CounterName_Process_IO).RawValue;


                                double gpuUsage = 0;
                                try
                                {
                                    // Find returns null for a process that has no GPU engine
                                    // instance, and GetProcessGpuUsage turns that into 0.
                                    gpuUsage = Math.Round(GetProcessGpuUsage(lstGpuProcess.Find(x => x.ID == id.ToString())), 1);
                                }
                                catch
                                {
                                }
                                // Calculate turns the two samples into a percentage of one logical
                                // processor. Dividing by ProcessorCount gives the share of the
                                // whole machine: 200 on 8 logical processors gives 25.0.
                                value = Math.Round((CounterSample.Calculate(firstSamples[p], process.NextSample()) / Environment.ProcessorCount), 1);
                                lstUsage.Add(new Usage { ProcessName = sProcess_Name, CPU_Usage = value, GPU_Usage = gpuUsage, Memory_Usage = mem, IO_Usage = IO });
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // The counters from GetCounters are disposed for every instance,
                            // whether it was added, skipped or failed.
                            foreach (var counter in counters) counter.Dispose();
                        }
                    }
                }
            }
            process.Dispose();
            // The GPU counters are kept until every process has been read, because
            // GetProcessGpuUsage uses them inside the loop.
            lstGpuProcess.ForEach(gpuProcess => gpuProcess.PerfCounters.ForEach(counter => counter.Dispose()));
            return lstUsage;
        }


    }
}
