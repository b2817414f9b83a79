namespace DriverInstallWizard.Printer
{
    /// <summary>
    /// One installed part of a model: its detection and removal, and how it counts towards a full,
    /// partial or legacy install.
    /// </summary>
    public interface Component
    {
        string Name { get; }

        bool IsInstalled();

        /// <summary>
        /// True when the component is still installed afterwards.
        /// </summary>
        bool Uninstall();

        bool NeededForFullInstall();

        bool CountsTowardsPartialInstall();

        bool CountsTowardsLegacyInstall();
    }
}
