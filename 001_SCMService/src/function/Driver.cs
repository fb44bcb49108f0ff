namespace SCM_Service.function
{
    /// <summary>
    /// One installed driver as its uninstall entry names it.
    /// </summary>
    public class Driver
    {
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string InstallDate { get; set; }
    }
}
