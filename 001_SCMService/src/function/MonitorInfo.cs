/*
 * Holds one display's readings, all as text, in the same order as RawData's Display_ columns.
 */
namespace SCM_Service.function
{
    public class MonitorInfo
    {
        public string DeviceName { get; set; }
        public string Resolution { get; set; }
        public string RefreshRate { get; set; }
        public string DPI { get; set; }
        public string Brightness { get; set; }
        public string Gamma { get; set; }
    }
}
