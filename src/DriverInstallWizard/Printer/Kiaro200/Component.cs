namespace DriverInstallWizard.Printer.Kiaro200
{
	/// <summary>
	/// The name the Kiaro 200 components give Printer.Component.
	/// </summary>
	internal interface Component : DriverInstallWizard.Printer.Component
	{
	}
}
