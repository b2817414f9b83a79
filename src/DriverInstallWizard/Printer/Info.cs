namespace DriverInstallWizard.Printer
{
    /// <summary>
    /// What a model has installed, judged from its components, and its removal.
    /// </summary>
    public interface Info
    {
        bool IsFullInstall();

        bool IsPartialInstall();

        bool AreLegacyComponentsInstalled();

        string[] InstalledComponentNames();

        /// <summary>
        /// True when neither a full nor a partial install remains.
        /// </summary>
        bool Uninstall();
    }
}
