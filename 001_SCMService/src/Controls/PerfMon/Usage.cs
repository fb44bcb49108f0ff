namespace SCM_Service.Controls.PerfMon
{
    /// <summary>
    /// One process's share of CPU and GPU (%), its private memory (KB) and its IO (bytes/s).
    /// </summary>
    public class Usage
    {
        public string ProcessName { get; set; }
        public double CPU_Usage { get; set; }
        public double GPU_Usage { get; set; }
        public double Memory_Usage { get; set; }
        public double IO_Usage { get; set; }
    }
}
