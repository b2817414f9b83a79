namespace DriverInstallWizard.InstallUI
{
    /// <summary>
    /// Triggers of the wizard's state machine: Next and Cancel come from the buttons, AutoNext
    /// from the end of the install, Finish from the last page.
    /// </summary>
    public enum WizardTrigger
    {
        Next,
        Cancel,
        AutoNext,
        Finish
    }
}
