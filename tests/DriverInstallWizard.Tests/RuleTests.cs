using System;
using System.IO;
using System.Linq;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.InstallUI.Pages;
using DriverInstallWizard.Interop;
using Microsoft.Win32;
using Xunit;

namespace DriverInstallWizard.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        public RuleTests()
        {
            Host.NewMachine();
        }

        private static string Package(string path)
        {
            return Path.Combine(Host.Root, "packages", path);
        }

        private static void Spool(params string[] lines)
        {
            File.AppendAllLines(Path.Combine(Host.Machine, "spooler.txt"), lines);
        }

        private static void SetValue(string model, string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenmeNo Systems\\" + model))
                key.SetValue(name, value);
        }

        [Fact]
        public void MissingFilesComeFromNeededFilesAndTheInfsSourceDisksFiles()
        {
            var installer = new Printer.Kiaro50.Installer(Host.LayOut("Kiaro50"));
            File.Delete(Package("Kiaro50/64-bit/kiaro50ui.dll"));
            File.Delete(Package("Kiaro50/32-bit/kiaro50ui.dll"));
            File.Delete(Package("Kiaro50/shared/kiaro50.gpd"));
            File.Delete(Package("Kiaro50/64-bit/VersionInfo.json"));

            Assert.Equal(new[] { "VersionInfo.json", @"..\64-bit\kiaro50ui.dll", @"..\32-bit\kiaro50ui.dll", @"..\shared\kiaro50.gpd" },
                installer.GetMissingFiles());
        }

        [Fact]
        public void VersionIsTheInfsDriverVerOrZeroWithoutTheInf()
        {
            var installer = new Printer._4100Xe.Installer(Host.LayOut("4100Xe"));
            Assert.Equal("4.1.0.3", installer.Version);

            File.Delete(Package("4100Xe/64-bit/4100Xe-64-bit.inf"));
            Assert.Equal("0.0", installer.Version);
        }

        [Fact]
        public void InstalledDriverVersionIsTheOneRecorded()
        {
            var installer = new Printer.Kiaro200.Installer(Host.LayOut("Kiaro200"));
            Assert.False(installer.IsInstalledDriverThisVersion());

            SetValue("FenmeNo Kiaro 200", "Version", "2.0.0.0");
            Assert.False(installer.IsInstalledDriverThisVersion());

            SetValue("FenmeNo Kiaro 200", "Version", "2.1.0.0");
            Assert.True(installer.IsInstalledDriverThisVersion());
        }

        [Fact]
        public void QL111DriverVersionIsInstalledOrStaged()
        {
            var installer = new Printer.QL111.Installer(Host.LayOut("QL111"));
            Spool("driver|FenmeNo QL-111D|Windows x64|1.2.0.0");
            Assert.False(installer.IsInstalledDriverThisVersion());

            Spool("driver|FenmeNo QL-111|Windows x64|1.3.0.0");
            Assert.True(installer.IsInstalledDriverThisVersion());

            File.WriteAllText(Path.Combine(Host.Machine, "spooler.txt"), "service|Running\n");
            InteropWrapper.DriverPackagePreinstall(Package("QL111/QuickLabel-QL-111.inf"), 0);
            Assert.True(installer.IsInstalledDriverThisVersion());
        }

        [Fact]
        public void FullAndPartialInstalls()
        {
            Host.LayOut("Kiaro50");
            var info = new Printer.Kiaro50.Info();
            Assert.False(info.IsFullInstall() || info.IsPartialInstall());

            // Media alone does not count towards a partial install; printers do.
            SetValue("FenmeNo Media", "Version", "2.3.0");
            Assert.False(info.IsPartialInstall());
            // WMI names the driver "name,version,environment"; with no INF path recorded it is
            // still found.
            Spool("driver|FenmeNo Kiaro 50D|Windows x64|1.5.0.0", "printer|Desk|FenmeNo Kiaro 50D|LPT1:");
            Assert.True(info.IsPartialInstall());
            Assert.Equal(new[] { "FenmeNo Kiaro! 50 Driver", "FenmeNo Kiaro! 50 Printers", "FenmeNo Media" }, info.InstalledComponentNames());

            SetValue("FenmeNo Kiaro 50", "INFPath", "x.inf");
            SetValue("FenmeNo Kiaro 50", "KUI 50 Version", "1.5.0");
            Assert.True(info.IsFullInstall());
            Assert.False(info.IsPartialInstall());

            Host.LayOut("Kiaro200");
            Spool("driver|FenmeNo Kiaro 200|Windows x64|2.1.0.0");
            Assert.Contains("FenmeNo Kiaro! 200 Driver", new Printer.Kiaro200.Info().InstalledComponentNames());
        }

        [Fact]
        public void UninstallFailsWhileAComponentRemains()
        {
            Host.LayOut("VivoTouch");
            var info = new Printer.VivoTouch.Info();
            Spool("driver|FenmeNo Vivo Touch|Windows x64|1.2.0.0", "printer|Desk|FenmeNo Vivo Touch|LPT1:",
                "driver|FenmeNo Vivo Touch Plus|Windows x64|1.0.0.0");

            Assert.False(info.Uninstall());
            Assert.Equal(new[] { "FenmeNo Vivo! Touch Driver" }, info.InstalledComponentNames());
            Assert.Equal(new[] { "service|Running", "driver|FenmeNo Vivo Touch Plus|Windows x64|1.0.0.0" },
                Host.Lines("spooler.txt").Where(l => !l.StartsWith("port|")));
        }

        private static CftNetworkDiscovery Discovered(string model)
        {
            var discovery = new CftNetworkDiscovery();
            discovery.arrDiscoveredKiaroPrinters = InteropWrapper.Scan(model, null, null);
            var di = discovery.arrDiscoveredKiaroPrinters[0].di;
            discovery.lanParams = new InteropWrapper.LANPARAM { dwDHCP = di.dwDHCP, dwIPAddress = di.dwIPAddress, dwNetmask = di.dwNetmask, dwDefaultGW = di.dwDefaultGW };
            return discovery;
        }

        [Fact]
        public void LanSettingsAreSentOnlyWhenChanged()
        {
            CftNetworkDiscovery discovery = Discovered("FenmeNo QL-111");
            // The printer has moved since discovery: an unchanged setting sends nothing.
            string line = Host.Lines("network.txt").Single(l => l.Contains("QL-111"));
            File.WriteAllText(Path.Combine(Host.Machine, "network.txt"), line.Replace("192.0.2.52", "192.0.2.99") + "\n");
            discovery.AdjustEthernetSettings(false);
            Assert.Contains("|1|192.0.2.99|", Host.Lines("network.txt").Single());

            discovery.lanParams.dwDHCP = 0;
            discovery.lanParams.dwIPAddress = InteropWrapper.ConvertIPAddressToInt("192.0.2.70");
            discovery.AdjustEthernetSettings(false);
            Assert.Contains("|0|192.0.2.70|255.255.255.0|192.0.2.1", Host.Lines("network.txt").Single());
            Assert.Equal("192.0.2.70", InteropWrapper.GetIPAddressFromDiscoveryInfo(discovery.arrDiscoveredKiaroPrinters[0].di));
        }

        [Fact]
        public void ScanKeepsTheModelAndItsDVariantAndPairsSerialsByTheLastThreeMacBytes()
        {
            File.WriteAllLines(Path.Combine(Host.Machine, "network.txt"), new[]
            {
                "00:80:92:AA:BB:CC|FenmeNo Kiaro|1.0|S1|1|192.0.2.10|255.255.255.0|192.0.2.1",
                "00:11:22:AA:BB:CC|FenmeNo Kiaro D|1.0|S2|1|192.0.2.11|255.255.255.0|192.0.2.1",
                "00:80:92:00:00:01|FenmeNo KiaroD|1.0|S3|1|192.0.2.12|255.255.255.0|192.0.2.1",
                "00:80:92:00:00:02|FenmeNo Kiaro 50|1.0|S4|1|192.0.2.13|255.255.255.0|192.0.2.1",
            });

            var found = InteropWrapper.Scan("FenmeNo Kiaro", null, null);
            Assert.Equal(new[] { "192.0.2.10", "192.0.2.11" }, found.Select(p => InteropWrapper.GetIPAddressFromDiscoveryInfo(p.di)));
            Assert.All(found, p => Assert.Equal("S2", p.sSerial.TrimEnd('\0')));
            Assert.Equal(new[] { "S4" }, InteropWrapper.Scan("FenmeNo Kiaro 50", null, null).Select(p => p.sSerial.TrimEnd('\0')));
        }

        /// <summary>
        /// An address is kept with its last octet in the top byte, so a last octet over 127 makes
        /// the number negative.
        /// </summary>
        [Fact]
        public void AnAddressWithALastOctetOver127ConvertsBothWays()
        {
            var di = new InteropWrapper.DISCOVERY_INFO { dwIPAddress = InteropWrapper.ConvertIPAddressToInt("192.0.2.200") };
            Assert.Equal("192.0.2.200", InteropWrapper.GetIPAddressFromDiscoveryInfo(di));
        }

        [Fact]
        public void InfLocationLongerThanTheFirstBufferIsRecordedWhole()
        {
            Host.NewMachine(Path.Combine(Host.Root, new string('m', 120), new string('n', 120)));
            var installer = new Printer.VivoTouch.Installer(Host.LayOut("VivoTouch"));
            installer.Install(new InstallerDataSet { Installer = installer, CommType = CommunicationType.USB });

            string infPath = Utility.GetInfPath("SOFTWARE\\\\FenmeNo Systems\\\\FenmeNo Vivo Touch");
            Assert.True(infPath.Length > 255);
            Assert.True(File.Exists(infPath));
        }

        [Fact]
        public void InstallFailsWhenTheDriverCannotBeStaged()
        {
            var installer = new Printer.Kiaro50.Installer(Host.LayOut("Kiaro50"));
            File.Delete(Package("Kiaro50/64-bit/Kiaro50-64-bit.inf"));

            Exception error = Assert.ThrowsAny<Exception>(() =>
                installer.Install(new InstallerDataSet { Installer = installer, CommType = CommunicationType.USB }));
            Assert.Equal("The driver failed to install. Please verify that the information is correct and try again.", error.Message);
            Assert.Null(Host.Value("FenmeNo Kiaro 50", "INFPath"));
        }

        [Fact]
        public void WizardShowsThePrinterErrorAndEndsWhenThePortIsGoneOrThereIsNone()
        {
            Printer.Info info;
            Printer.Installer installer = JobTests.Installer("8100Xe", out info);
            using (var wizard = new Wizard(installer, false))
            {
                wizard.Next<CommEthUsbLptPage>();
                wizard.Check("lptRadio");
                wizard.Next<SetupLptPage>();
                wizard.Set("printerNameBox", "Back Office");
                File.WriteAllLines(Path.Combine(Host.Machine, "spooler.txt"), Host.Lines("spooler.txt").Where(l => !l.StartsWith("port|LPT1:")));

                ((System.Windows.Forms.Button)wizard.Form.Controls["nextButton"]).PerformClick();
                Host.Until(() => wizard.Form.IsDisposed || !wizard.Form.Visible, "the wizard to end");
                Assert.Equal(new[] { "Printer creation failed.  Please verify that the printer information is correct and try again." }, wizard.Messages);
            }
            Assert.DoesNotContain(Host.Lines("spooler.txt"), l => l.StartsWith("printer|"));

            // With no parallel port at all, the page shows an empty list and Next ends the same way.
            File.WriteAllLines(Path.Combine(Host.Machine, "spooler.txt"), Host.Lines("spooler.txt").Where(l => !l.StartsWith("port|LPT")));
            using (var wizard = new Wizard(installer, false))
            {
                wizard.Next<CommEthUsbLptPage>();
                wizard.Check("lptRadio");
                wizard.Next<SetupLptPage>();
                Assert.Empty(wizard.Get<System.Windows.Forms.ListBox>("portList").Items);
                wizard.Set("printerNameBox", "Back Office");
                wizard.Click("nextButton");
                Host.Until(() => wizard.Form.IsDisposed || !wizard.Form.Visible, "the wizard to end");
                Assert.Equal(new[] { "Printer creation failed.  Please verify that the printer information is correct and try again." }, wizard.Messages);
            }
        }
    }
}
