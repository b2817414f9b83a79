using System.Windows.Forms;
using Solid.State;

namespace DriverInstallWizard.InstallUI
{
    /// <summary>
    /// A wizard page is both the control shown and the state of the wizard's machine. DoInit runs
    /// once, before the first DoEntering.
    /// </summary>
    public abstract class BasePage : UserControl, ISolidState
    {
        private bool _initialized;

        public void Entering(object context)
        {
            if (!_initialized)
            {
                _initialized = true;
                DoInit((InstallerDataSet)context);
            }
            DoEntering((InstallerDataSet)context);
        }

        public void Exiting(object context)
        {
            DoExiting((InstallerDataSet)context);
        }

        protected abstract void DoInit(InstallerDataSet context);

        protected abstract void DoEntering(InstallerDataSet context);

        protected abstract void DoExiting(InstallerDataSet context);
    }
}
