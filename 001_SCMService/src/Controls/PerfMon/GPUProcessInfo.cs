using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SCM_Service.Controls.PerfMon
{
    /// <summary>
    /// The GPU Engine counter instances of one process, by process id.
    /// </summary>
    public class GPUProcessInfo
    {
        public GPUProcessInfo(string processName, string id)
        {
            ProcessName = processName;
            ID = id;
        }

        public string ProcessName { get; }
        public string ID { get; }
        public List<string> InstancesNames { get; } = new List<string>();
        public List<PerformanceCounter> PerfCounters { get; } = new List<PerformanceCounter>();

        /// <summary>
        /// The process's usage over all its engines.
        /// </summary>
        public double GetNextValue()
        {
            return PerfCounters.Sum(counter => (double)counter.NextValue());
        }
    }
}
