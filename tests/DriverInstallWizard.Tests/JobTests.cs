/*
 * Runs the install, uninstall and add-printer jobs end to end against a machine folder that Host
 * lays out. Each test lays out a package, builds the model's Installer and Info as Installer()
 * pairs them, and then either drives a Wizard through its pages with Next, Check, Set and Click,
 * or calls the installer, UninstallDialog or Program directly. Results are checked in the
 * machine's spooler.txt and network.txt lines, in Host.Staged and in the Info's install state.
 * Program's non-public static methods are reached by reflection through Call.
 */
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
        /// <summary>
        /// xUnit builds a new JobTests instance for every test case, so Host.NewMachine runs once
        /// before each case, not once for the whole class.
        /// </summary>
        public JobTests()
        {
            Host.NewMachine();
        }

        /// <summary>
        /// What Program.LaunchInstaller creates for a package.
        /// </summary>
        internal static Printer.Installer Installer(string model, out Printer.Info info)
        {
            // Host.LayOut gives the exe path each Installer is built from. Models whose names
            // begin with a digit map to Printer._4100Xe and Printer._8100Xe because a C#
            // identifier cannot start with a digit. Any model string not listed, a typo included,
            // falls to the 8100Xe default rather than failing.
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

        /// <summary>
        /// The connection page is the LPT-offering CommEthUsbLptPage only for 4100Xe and 8100Xe.
        /// full pins what IsFullInstall reports after a USB install: false for Kiaro200 and 8100Xe,
        /// true for the rest, while all seven must have this version's driver installed.
        /// </summary>
        [Theory]
        [InlineData("Kiaro50", "FenmeNo Kiaro 50", typeof(CommEthUsbPage), true)]
        [InlineData("Kiaro200", "FenmeNo Kiaro 200", typeof(CommEthUsbPage), false)]
        [InlineData("QL111", "FenmeNo QL-111", typeof(CommEthUsbPage), true)]
        [InlineData("Kiaro", "FenmeNo Kiaro", typeof(CommEthUsbPage), true)]
        [InlineData("VivoTouch", "FenmeNo Vivo Touch", typeof(CommEthUsbPage), true)]
        [InlineData("4100Xe", "RENMEVAN-4100 Xe", typeof(CommEthUsbLptPage), true)]
        [InlineData("8100Xe", "RENMEVAN-8100 Xe", typeof(CommEthUsbLptPage), false)]
        public void UsbInstall(string model, string modelName, Type connectionPage, bool full)
        {
            Printer.Info info;
            Printer.Installer installer = Installer(model, out info);
            // With false the wizard opens on WelcomePage, as asserted next; AddPrinter and
            // DiscoveryPage pass true and open past it. The using ends the wizard before the
            // machine is inspected.
            using (var wizard = new Wizard(installer, false))
            {
                Assert.IsType<WelcomePage>(wizard.Page);
                wizard.Next(connectionPage);
                wizard.Check("usbRadio");
                wizard.Next<FinishPage>();
            }

            Assert.Equal(modelName, installer.ModelName);
            // Exactly one file is staged, and its text must contain the model name.
            Assert.Single(Host.Staged());
            Assert.Contains(modelName, File.ReadAllText(Host.Staged()[0]));
            Assert.Equal(full, info.IsFullInstall());
            Assert.True(installer.IsInstalledDriverThisVersion());
        }

        /// <summary>
        /// GetMethod finds a non-public static Program method by name. A misspelt name gives null
        /// and a NullReferenceException, and an overloaded one gives an AmbiguousMatchException.
        /// Anything the method throws arrives wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(string method, params object[] args)
        {
            return typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// The result is compared through ToString, so package 4100Xe must come back named _4100Xe.
        /// </summary>
        [Theory]
        [InlineData("Kiaro50", "Kiaro50")]
        [InlineData("Kiaro200", "Kiaro200")]
        [InlineData("QL111", "QL111")]
        [InlineData("Kiaro", "Kiaro")]
        [InlineData("VivoTouch", "VivoTouch")]
        [InlineData("4100Xe", "_4100Xe")]
        [InlineData("8100Xe", "_8100Xe")]
        public void ModelDetection(string package, string printerType)
        {
            Assert.Equal(printerType, Call("GetPrinterType", Host.LayOut(package)).ToString());
        }

        [Fact]
        public void StartChecks()
        {
            Printer.Info info;
            Printer.Installer installer = Installer("Kiaro200", out info);
            // On the machine as Host.NewMachine leaves it, the spooler reads as running and
            // Kiaro200's package lacks no file.
            Assert.True((bool)Call("IsSpoolerRunning"));
            Assert.Empty(installer.GetMissingFiles());

            // This one line is all ServiceController's Status needs, since it parses the text
            // after service|; ReadAllLines drops the trailing newline.
            File.WriteAllText(Path.Combine(Host.Machine, "spooler.txt"), "service|Stopped\n");
            Assert.False((bool)Call("IsSpoolerRunning"));

            // A package folder whose INF is not one the wizard knows.
            string exePath = Host.LayOut("Kiaro200");
            File.Delete(Path.Combine(Host.Root, "packages", "Kiaro200", "64-bit", "Kiaro200-64-bit.inf"));
            // Without its 64-bit INF, GetPrinterType answers None rather than throwing.
            Assert.Equal("None", Call("GetPrinterType", exePath).ToString());
        }

        /// <summary>
        /// reported is the name the printer gives on the network, which for Kiaro200 and Kiaro adds
        /// a D to the model name; it becomes the printer's driver name in spooler.txt. The expected
        /// ports join a model prefix to the MAC's last three bytes: 00:80:92:01:02:00 gives
        /// Kiaro200_010200.
        /// </summary>
        [Theory]
        [InlineData("Kiaro50", "00:80:92:01:00:50", "FenmeNo Kiaro 50", "Kiaro50_010050")]
        [InlineData("Kiaro200", "00:80:92:01:02:00", "FenmeNo Kiaro 200D", "Kiaro200_010200")]
        [InlineData("QL111", "00:80:92:01:01:11", "FenmeNo QL-111", "QL-111_010111")]
        [InlineData("Kiaro", "00:80:92:01:00:01", "FenmeNo Kiaro D", "Kiaro_010001")]
        public void NetworkInstallWithDiscovery(string model, string mac, string reported, string port)
        {
            Printer.Info info;
            using (var wizard = new Wizard(Installer(model, out info), false))
            {
                wizard.Next<CommEthUsbPage>();
                wizard.Check("ethernetRadio");
                wizard.Next<CftDiscoveryPage>();
                // The page must have selected a row by itself, or SelectedItems[0] throws; the MAC
                // sits in the third column.
                Assert.Equal(mac, wizard.Get<System.Windows.Forms.ListView>("printerList").SelectedItems[0].SubItems[2].Text);
                wizard.Next<CftSetupPage>();
                // Static addressing is what makes lblDHCP read Off and the flag field in
                // network.txt turn 0.
                wizard.Check("radStatic");
                wizard.Set("kiaroIPAddressBox", "192.0.2.77");
                wizard.Next<CftConfirmPage>();
                Assert.Equal(mac, wizard.Get<System.Windows.Forms.Label>("lblMACAddress").Text);
                Assert.Equal("Off", wizard.Get<System.Windows.Forms.Label>("lblDHCP").Text);
                Assert.Equal("192.0.2.77", wizard.Get<System.Windows.Forms.Label>("lblStaticIP").Text);
                wizard.Set("printerNameBoxKiaro", "Front Desk");
                wizard.Check("defaultPrinterChkBoxKiaro");
                wizard.Next<FinishPage>();
            }

            // The line is matched only by its two ends, so the firmware and serial fields between
            // them may hold anything.
            Assert.Contains(Host.Lines("network.txt"), l => l.StartsWith(mac + "|" + reported) && l.EndsWith("|0|192.0.2.77|255.255.255.0|192.0.2.1"));
            // These ports carry the vendor's own port type, not Standard TCP/IP Port, so the
            // Win32_TCPIPPrinterPort search in Management.cs would not list them.
            Assert.True(Host.Has("spooler.txt", "port|" + port + "|FenmeNo Kiaro (RENMEVAN) Network Port|192.0.2.77"));
            Assert.True(Host.Has("spooler.txt", "printer|Front Desk|" + reported + "|" + port));
            Assert.True(Host.Has("spooler.txt", "default|Front Desk"));
            // The port monitor DLL must land in the machine folder's Windows\System32.
            Assert.True(File.Exists(Path.Combine(Host.Machine, "Windows", "System32", "cftnwmon_ql.dll")));
            Assert.True(info.IsFullInstall());
        }

        [Theory]
        [InlineData("VivoTouch", "FenmeNo Vivo Touch", typeof(CommEthUsbPage), "VivoTouch_192_0_2_60")]
        [InlineData("4100Xe", "RENMEVAN-4100 Xe", typeof(CommEthUsbLptPage), "RENMEVAN4100Xe_192_0_2_60")]
        [InlineData("8100Xe", "RENMEVAN-8100 Xe", typeof(CommEthUsbLptPage), "RENMEVAN8100Xe_192_0_2_60")]
        public void NetworkInstall(string model, string modelName, Type connectionPage, string port)
        {
            Printer.Info info;
            using (var wizard = new Wizard(Installer(model, out info), false))
            {
                wizard.Next(connectionPage);
                wizard.Check("ethernetRadio");
                wizard.Next<SetupEthPage>();
                wizard.Set("ipAddressBox", "192.0.2.60");
                wizard.Set("printerNameBox", "Lab");
                wizard.Check("defaultPrinterCheckBox");
                wizard.Next<FinishPage>();
            }

            Assert.True(Host.Has("spooler.txt", "port|" + port + "|Standard TCP/IP Port|192.0.2.60"));
            Assert.True(Host.Has("spooler.txt", "printer|Lab|" + modelName + "|" + port));
            Assert.True(Host.Has("spooler.txt", "default|Lab"));
            Assert.True(info.IsFullInstall());
        }

        /// <summary>
        /// Only 4100Xe and 8100Xe offer a parallel port.
        /// </summary>
        [Theory]
        [InlineData("4100Xe", "RENMEVAN-4100 Xe")]
        [InlineData("8100Xe", "RENMEVAN-8100 Xe")]
        public void ParallelInstall(string model, string modelName)
        {
            Printer.Info info;
            using (var wizard = new Wizard(Installer(model, out info), false))
            {
                wizard.Next<CommEthUsbLptPage>();
                wizard.Check("lptRadio");
                wizard.Next<SetupLptPage>();
                // LPT2: is set straight on the list box's SelectedItem, so the text must match the
                // list's entry exactly, colon included.
                wizard.Get<System.Windows.Forms.ListBox>("portList").SelectedItem = "LPT2:";
                wizard.Set("printerNameBox", "Back Office");
                wizard.Next<FinishPage>();
            }

            Assert.True(Host.Has("spooler.txt", "printer|Back Office|" + modelName + "|LPT2:"));
            Assert.True(info.IsFullInstall());
        }

        [Fact]
        public void AddPrinter()
        {
            Printer.Info info;
            Printer.Installer installer = Installer("4100Xe", out info);
            // The install runs directly, without the wizard.
            installer.Install(new InstallerDataSet { Installer = installer, CommType = CommunicationType.USB });
            Assert.True(info.IsFullInstall() && installer.IsInstalledDriverThisVersion());

            using (var wizard = new Wizard(installer, true))
            {
                // With true and the completed install above, the wizard starts at CommEthLptPage,
                // a connection page with no USB choice.
                Assert.IsType<CommEthLptPage>(wizard.Page);
                wizard.Check("lptRadio");
                wizard.Next<SetupLptPage>();
                wizard.Set("printerNameBox", "Second");
                wizard.Next<FinishPage>();
            }

            // No port was chosen on SetupLptPage, so the printer lands on LPT1:. It is the only
            // printer line, so the USB install above left none.
            Assert.Single(Host.Lines("spooler.txt"), l => l.StartsWith("printer|"));
            Assert.True(Host.Has("spooler.txt", "printer|Second|RENMEVAN-4100 Xe|LPT1:"));
        }

        [Theory]
        [InlineData("Kiaro50")]
        [InlineData("Kiaro200")]
        [InlineData("QL111")]
        [InlineData("Kiaro")]
        [InlineData("VivoTouch")]
        [InlineData("4100Xe")]
        [InlineData("8100Xe")]
        public void Uninstall(string model)
        {
            Printer.Info info;
            Printer.Installer installer = Installer(model, out info);
            // NotEmpty makes sure the dialog has something to remove, so the test cannot pass on
            // an empty machine.
            installer.Install(new InstallerDataSet { Installer = installer, CommType = CommunicationType.USB });
            Assert.NotEmpty(info.InstalledComponentNames());

            UninstallDialog dialog = new UninstallDialog(info);
            // Application.Run blocks in the dialog's message loop and returns only when the dialog
            // closes on its own.
            System.Windows.Forms.Application.Run(dialog);

            Assert.True(dialog.success);
            Assert.Empty(info.InstalledComponentNames());
            Assert.Empty(Host.Staged());
            // No INFPath entry may remain under the model name.
            Assert.Null(Host.Value(installer.ModelName, "INFPath"));
        }

        [Fact]
        public void CancelEndsTheWizardAndInstallsNothing()
        {
            Printer.Info info;
            using (var wizard = new Wizard(Installer("Kiaro50", out info), false))
            {
                wizard.Next<CommEthUsbPage>();
                wizard.Click("cancelButton");
                // The checks after the using are taken only once the form has hidden, that is,
                // once the wizard has ended.
                Host.Until(() => !wizard.Form.Visible, "the wizard to end");
            }
            // Application.Exit left a quit message for this thread's next message loop.
            System.Windows.Forms.Application.DoEvents();

            // Cancelling from the connection page must leave nothing installed or staged.
            Assert.Empty(info.InstalledComponentNames());
            Assert.Empty(Host.Staged());
        }

        /// <summary>
        /// Program after an install that the package no longer matches: it offers the uninstall,
        /// the user answers Yes, and the UninstallDialog it opens removes everything.
        /// </summary>
        [Theory]
        [InlineData("another version")]
        [InlineData("partial install")]
        public void ProgramUninstalls(string state)
        {
            Printer.Info info;
            Printer.Installer installer = Installer("Kiaro50", out info);
            // Both cases start from a complete USB install of Kiaro50 and then break it in one
            // way.
            installer.Install(new InstallerDataSet { Installer = installer, CommType = CommunicationType.USB });
            string offer;
            if (state == "another version")
            {
                string inf = Path.Combine(Host.Root, "packages", "Kiaro50", "64-bit", "Kiaro50-64-bit.inf");
                File.WriteAllText(inf, File.ReadAllText(inf).Replace(",1.5.0.0", ",1.6.0.0"));
                Assert.True(info.IsFullInstall());
                Assert.False(installer.IsInstalledDriverThisVersion());
                offer = Messages.DifferentVersion;
            }
            else
            {
                // OpenSubKey returns null for a missing key, so this relies on the install above
                // having created it. Deleting its Version value makes the install partial.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\FenmeNo Systems\\FenmeNo Media", true))
                    key.DeleteValue("Version");
                Assert.True(info.IsPartialInstall());
                // The expected offer lists the components still installed, one per line after a
                // blank line. The component whose Version was deleted must not be among them.
                offer = Messages.PartialInstall + "\n\n" + string.Join("\n", info.InstalledComponentNames());
                Assert.DoesNotContain("FenmeNo Media", offer);
            }

            // The Watcher answers each message box Yes and records its text. Exactly the offer and
            // then SuccessfulUninstall must appear, in that order.
            using (var watcher = new Watcher { Answer = System.Windows.Forms.DialogResult.Yes })
            {
                Call("LaunchInstaller");
                Assert.Equal(new[] { offer, Messages.SuccessfulUninstall }, watcher.Messages);
            }
            Assert.Empty(info.InstalledComponentNames());
            Assert.Empty(Host.Staged());
        }

        /// <summary>
        /// Refresh scans again; Find Printer with an address lists only that printer, and the LAN
        /// settings then go to it by that address; with no printer of the model the list stays
        /// empty after the NoPrinters message, and Next does not leave the page.
        /// </summary>
        [Fact]
        public void DiscoveryPage()
        {
            string network = Path.Combine(Host.Machine, "network.txt");
            // The laid-out network.txt must hold exactly one line with this name, or Single
            // throws.
            string first = Host.Lines("network.txt").Single(l => l.Contains("Kiaro 200D"));
            // The second printer answers with the same MAC, so only its address tells them apart.
            string second = "00:80:92:01:02:00|FenmeNo Kiaro 200|2.10|K200-0009|1|192.0.2.90|255.255.255.0|192.0.2.1";
            Printer.Info info;
            using (var wizard = new Wizard(Installer("Kiaro200", out info), false))
            {
                wizard.Next<CommEthUsbPage>();
                wizard.Check("ethernetRadio");
                wizard.Next<CftDiscoveryPage>();
                var list = wizard.Get<System.Windows.Forms.ListView>("printerList");
                // Each row's text is the printer's address and its second column the serial;
                // TrimEnd drops NUL characters trailing the serial.
                Assert.Equal(new[] { "192.0.2.51" }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text));
                Assert.Equal("K200-0002", list.Items[0].SubItems[1].Text.TrimEnd('\0'));

                File.AppendAllText(network, second + "\n");
                // Refresh must pick up the line appended to network.txt after the page's first
                // scan.
                wizard.Click("refreshButton");
                Assert.Equal(2, list.Items.Count);

                // Handle runs for the forms the wizard shows. It fills the FindKiaroPrinter
                // dialog's address and presses OK, so the search does not wait for a user.
                wizard.Watcher.Handle = form =>
                {
                    if (form is InstallUI.Dialogs.FindKiaroPrinter)
                    {
                        form.Controls["ipAddressBox"].Text = "192.0.2.90";
                        ((System.Windows.Forms.Button)form.Controls["okButton"]).PerformClick();
                    }
                };
                wizard.Click("findSpecificPrinterButton");
                Assert.Equal(new[] { "192.0.2.90" }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text));

                wizard.Next<CftSetupPage>();
                wizard.Check("radStatic");
                wizard.Set("kiaroIPAddressBox", "192.0.2.91");
                wizard.Next<CftConfirmPage>();
                wizard.Next<FinishPage>();
            }
            Assert.Equal(new[] { first, second.Replace("|1|192.0.2.90|", "|0|192.0.2.91|") }, Host.Lines("network.txt").Where(l => l.Contains("Kiaro 200")));

            // With network.txt emptied no printer answers. The wizard opened with true starts on
            // CftDiscoveryPage and shows NoPrinters exactly once.
            File.WriteAllText(network, "");
            using (var wizard = new Wizard(Installer("Kiaro200", out info), true))
            {
                Assert.IsType<CftDiscoveryPage>(wizard.Page);
                Assert.Equal(new[] { Messages.NoPrinters }, wizard.Messages);
                Assert.Empty(wizard.Get<System.Windows.Forms.ListView>("printerList").Items);

                // With no printer to choose, Next keeps the page.
                wizard.Click("nextButton");
                Assert.IsType<CftDiscoveryPage>(wizard.Page);
            }
        }

        /// <summary>
        /// The pages that adding a printer goes through, as MainForm builds and runs the
        /// installer's machine; the radio button checked on the connection page decides between
        /// the Next transitions.
        /// </summary>
        [Theory]
        [InlineData("QL111", null, "CftDiscoveryPage CftSetupPage CftConfirmPage InstallingPage FinishPage")]
        [InlineData("8100Xe", "ethernetRadio", "CommEthLptPage SetupEthPage InstallingPage FinishPage")]
        [InlineData("VivoTouch", null, "SetupEthPage InstallingPage FinishPage")]
        public void AddingPageFlow(string model, string radio, string pages)
        {
            Printer.Info info;
            Printer.Installer installer = Installer(model, out info);
            // No Wizard is used here: the state machine from GetInstallWizardStateMachine is
            // driven directly with its own triggers.
            var ids = new InstallerDataSet { Installer = installer, AddingNewPrinter = true, CommType = installer.DefaultCommunication };
            Solid.State.SolidMachine<WizardTrigger> machine = installer.GetInstallWizardStateMachine(ids);
            var seen = new System.Collections.Generic.List<string>();
            // The target name of each transition is recorded, and the sequence is compared with
            // pages as one space-joined string.
            machine.Transitioned += (sender, e) => seen.Add(e.TargetState.Name);
            machine.Start();

            while (!(machine.CurrentState is FinishPage))
            {
                var page = (System.Windows.Forms.Control)machine.CurrentState;
                // As in MainForm, the page has a window, so its list reports the row it selected.
                page.CreateControl();
                // Find also searches nested controls. With radio null, as for QL111 and VivoTouch,
                // nothing is checked and the default communication decides the path; for 8100Xe,
                // ethernetRadio is checked on whatever page has one.
                var choice = radio == null ? null : page.Controls.Find(radio, true).FirstOrDefault() as System.Windows.Forms.RadioButton;
                if (choice != null)
                    choice.Checked = true;
                // InstallingPage advances on AutoNext and every other page on Next; the loop stops
                // once FinishPage is current.
                machine.Trigger(machine.CurrentState is InstallingPage ? WizardTrigger.AutoNext : WizardTrigger.Next);
            }
            Assert.Equal(pages, string.Join(" ", seen));

            // Cancel on FinishPage leaves the machine there; only Finish moves on, to
            // ShutdownApplicationState.
            machine.Trigger(WizardTrigger.Cancel);
            Assert.IsType<FinishPage>(machine.CurrentState);
            machine.Trigger(WizardTrigger.Finish);
            Assert.IsType<InstallUI.States.ShutdownApplicationState>(machine.CurrentState);
            // Application.Exit left a quit message for this thread's next message loop.
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
