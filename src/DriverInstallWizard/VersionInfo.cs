namespace DriverInstallWizard
{
    /// <summary>
    /// The versions shown on the Welcome page, read from the package's VersionInfo.json.
    /// </summary>
    public class VersionInfo
    {
        public string driver { get; set; }
        public string media { get; set; }
        public string utilities { get; set; }
    }
}
