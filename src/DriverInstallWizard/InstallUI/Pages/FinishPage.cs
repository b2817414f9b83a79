/*
 * A wizard page with no controls of its own. Its DoInit, DoEntering and DoExiting hooks are empty,
 * so it never reads or writes the InstallerDataSet; only its component container is created and
 * then disposed.
 */
using System.Windows.Forms;

namespace DriverInstallWizard.InstallUI.Pages
{
    public class FinishPage : BasePage
    {
        private System.ComponentModel.IContainer components;

        public FinishPage()
        {
            InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        protected override void DoEntering(InstallerDataSet context)
        {
        }

        protected override void DoExiting(InstallerDataSet context)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // components stays null unless InitializeComponent assigned it, and disposing is false
            // on the finalizer path, where managed objects must not be touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
