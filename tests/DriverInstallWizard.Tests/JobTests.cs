using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.InstallUI.Pages;
using Xunit;

namespace DriverInstallWizard.Tests
{
    /// <summary>
    /// One test a job, through the classes as Program and MainForm join them.
    /// </summary>
    public class JobTests
    {
        public JobTests()
        {
            Host.NewMachine();
        }

        /// <summary>
        /// What Program.LaunchInstaller creates for a package.
        /// </summary>
        internal static Printer.Installer Installer(string model, out Printer.Info info)
        {
            string exePath = Host.LayOut(model);
            switch (model)
            {
                case "Kiaro50": info = new Printer.Kiaro50.Info(); return new Printer.Kiaro50.Installer(exePath);
                case "Kiaro200": info = new Printer.Kiaro200.Info(); return new Printer.Kiaro200.Installer(exePath);
                case "QL111": info = new Printer.QL111.Info(); return new Printer.QL111.Installer(exePath);
                case "Kiaro": info = new Printer.Kiaro.Info(); return new Printer.Kiaro.Installer(exePath);
                case "VivoTouch": info = new Printer.VivoTouch.Info(); return new Printer.VivoTouch.Installer(exePath);
                case "4100Xe": info = new Printer._4100Xe.Info(); return new Printer._4100Xe.Installer(exePath);
                default: info = new Printer._8100Xe.Info(); return new Printer._8100Xe.Installer(exePath);
            }
        }

        [Theory]
        [InlineData("Kiaro50", "FenmeNo Kiaro 50", true)]
        [InlineData("Kiaro200", "FenmeNo Kiaro 200", false)]
        [InlineData("QL111", "FenmeNo QL-111", true)]
        [InlineData("Kiaro", "FenmeNo Kiaro", true)]
        [InlineData("VivoTouch", "FenmeNo Vivo Touch", true)]
        [InlineData("4100Xe", "RENMEVAN-4100 Xe", true)]
        [InlineData("8100Xe", "RENMEVAN-8100 Xe", false)]
        public void UsbInstall(string model, string modelName, bool full)
        {
            Printer.Info info;
            Printer.Installer installer = Installer(model, out info);
            using (var wizard = new Wizard(installer, false))
            {
                Assert.IsType<WelcomePage>(wizard.Page);
                wizard.Next<BasePage>();
                wizard.Check("usbRadio");
                wizard.Next<FinishPage>();
            }

            Assert.Equal(modelName, installer.ModelName);
            Assert.Single(Host.Staged());
            Assert.Contains(modelName, File.ReadAllText(Host.Staged()[0]));
            Assert.Equal(full, info.IsFullInstall());
            Assert.True(installer.IsInstalledDriverThisVersion());
        }
    }
}
