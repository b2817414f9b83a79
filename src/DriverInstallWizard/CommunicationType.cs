namespace DriverInstallWizard
{
    /// <summary>
    /// How the printer is connected.
    /// </summary>
    public enum CommunicationType
    {
        Ethernet,
        USB,
        Parallel
    }
}
