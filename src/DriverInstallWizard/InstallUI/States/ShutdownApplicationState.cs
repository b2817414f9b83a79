using System.Windows.Forms;
using Solid.State;

namespace DriverInstallWizard.InstallUI.States
{
    /// <summary>
    /// Entering this state ends the program.
    /// </summary>
    public class ShutdownApplicationState : ISolidState
    {
        public void Entering(object context)
        {
            Application.Exit();
        }

        public void Exiting(object context)
        {
        }
    }
}
