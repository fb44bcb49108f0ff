/*
 * Runs as a Windows service that samples the machine once on start and then every minute on a
 * thread-pool timer. OnStart creates one PerformanceMonitor that every tick shares. Each tick
 * refreshes it, then writes totals, per-process usage, fan and temperature readings, battery
 * figures and firmware versions through cfunction, all under one timestamp. A fresh key ties the
 * ResourceUsage row to the per-process rows of the same tick, and each write goes through Step so
 * that one failure is only logged.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using SCM_Service.Controls.PerfMon;
using SCM_Service.function;
using SCM_Service.Libraries;

namespace SCM_Service
{
    /// <summary>
    /// Records a sample of the readings into the database and the battery CSV log at start and
    /// then every minute.
    /// </summary>
    public class SCMService : ServiceBase
    {
        private const int SAMPLE_INTERVAL_MS = 60 * 1000;

        private PerformanceMonitor m_PerformanceMonitor;
        private Timer m_Timer;

        public SCMService()
        {
            ServiceName = "SCM_Service";
        }

        protected override void OnStart(string[] args)
        {
            m_PerformanceMonitor = new PerformanceMonitor();
            // A due time of 0 runs the first sample at once on a pool thread, then the callback
            // repeats every SAMPLE_INTERVAL_MS.
            m_Timer = new Timer(RecordSample, null, 0, SAMPLE_INTERVAL_MS);
        }

        protected override void OnStop()
        {
            if (m_Timer != null)
            {
                // Disposing stops further ticks, but a sample that is already running still
                // finishes.
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        /// <summary>
        /// Each step that fails is logged and the rest of the sample still goes in: an exception
        /// on the timer thread would end the process.
        /// </summary>
        private void RecordSample(object state)
        {
            // Copied to a local so that every lambda below reads the same monitor object.
            PerformanceMonitor pm = m_PerformanceMonitor;
            // One timestamp for every row of this sample, for example 2026/03/07 09:00:00; the '/'
            // in the format is the current culture's date separator.
            string DATETIME = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            // Format "N" gives 32 hex digits with no hyphens; the same key marks the totals row
            // and the CPU, GPU, memory and IO rows below.
            string PrimaryKey = Guid.NewGuid().ToString("N");

            // The database is created first so that the inserts below find their tables.
            Step(() => cfunction.CreateAccessDB());
            // If UpdateAll throws, the inserts below still run with whatever the monitor's
            // properties hold.
            Step(() => pm.UpdateAll());
            // The network column is Ethernet traffic plus Wi-Fi traffic.
            Step(() => cfunction.InsertToDB(cfunction.DBNAME.ResourceUsage, PrimaryKey, pm.CpuUsage.ToString(), pm.GpuUsage.ToString(),
                pm.DiskLoading.ToString(), pm.MemoryUsage.ToString(), (pm.EthernetTraffic + pm.WifiTraffic).ToString(), DATETIME));
            Step(() =>
            {
                // The whole loop is one step, so a failing insert skips the remaining processes of
                // this sample.
                foreach (Usage usage in pm.GetProcessUsage())
                {
                    cfunction.InsertToDB(cfunction.DBNAME.CPU, PrimaryKey, usage.ProcessName, usage.CPU_Usage.ToString(), DATETIME);
                    cfunction.InsertToDB(cfunction.DBNAME.GPU, PrimaryKey, usage.ProcessName, usage.GPU_Usage.ToString(), DATETIME);
                    cfunction.InsertToDB(cfunction.DBNAME.MEMORY, PrimaryKey, usage.ProcessName, usage.Memory_Usage.ToString(), DATETIME);
                    cfunction.InsertToDB(cfunction.DBNAME.IO, PrimaryKey, usage.ProcessName, usage.IO_Usage.ToString(), DATETIME);
                }
            });
            Step(() => cfunction.InsertFan_temp(pm.CpuTemperature_int.ToString(), pm.GpuTemperature_int.ToString(), pm.CpuFanSpeed, pm.GpuFanSpeed, DATETIME));

            BatteryInfoList battery = BatteryInfo.GetBatteryInfo();
            string designed = battery.DesignedCapacity.ToString();
            string full = battery.FullChargedCapacity.ToString();
            string health = battery.HealthDegree.ToString();
            string lifePercent = pm.BatteryLifePercent.ToString();
            // The same battery figures go to the database here and to the CSV log on the next
            // line.
            Step(() => cfunction.InsertBatteryInfoToDB(cfunction.DBNAME.Battery, battery.ID, designed, full, health, battery.PowerLineStatus, DATETIME));
            Step(() => cfunction.InsertBatteryInfoToCSVFile(DATETIME, designed, full, battery.PowerLineStatus, lifePercent));

            // These start empty so that a failed read still leaves InsertRawData a string to
            // store.
            string bios = "", ec = "", powerSchmem = "";
            Step(() => bios = cfunction.GetBiosVersion());
            Step(() => ec = cfunction.GetECVersion());
            Step(() => powerSchmem = cfunction.GetPowerSchmem());
            // The eleven empty strings fill the columns between the life percent and the
            // timestamp.
            Step(() => cfunction.InsertRawData(bios, ec, powerSchmem, battery.ID, designed, full, health, battery.PowerLineStatus, lifePercent,
                "", "", "", "", "", "", "", "", "", "", "", DATETIME));
        }

        /// <summary>
        /// Only the exception message is logged, without the stack or the step that failed.
        /// </summary>
        private static void Step(Action step)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                Helpers.Log(ex.Message);
            }
        }
    }
}
