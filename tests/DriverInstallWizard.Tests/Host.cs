using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using DriverInstallWizard.InstallUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DriverInstallWizard.Tests
{
    /// <summary>
    /// The stand-in host as stubs/start.sh sets it up: a fresh simulated machine and registry for
    /// each test, and a sample package laid out with the wizard in its 64-bit folder.
    /// </summary>
    static class Host
    {
        public static readonly string Out = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Repo = FindRepo(Out);
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "driverwizard-tests");
        public static string Machine = Path.Combine(Root, "machine");

        /// <summary>
        /// Application.ExecutablePath is argv[0]; the wizard's code finds its package through it.
        /// </summary>
        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        static Host()
        {
            // rundll32 is found on the PATH, beside the tests.
            Environment.SetEnvironmentVariable("PATH", Out + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        private static string FindRepo(string dir)
        {
            while (!Directory.Exists(Path.Combine(dir, "stubs", "packages")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static void NewMachine(string path = null)
        {
            Machine = path ?? Path.Combine(Root, "machine");
            if (Directory.Exists(Machine))
                Directory.Delete(Machine, true);
            Copy(Path.Combine(Repo, "stubs", "machine"), Machine);
            Environment.SetEnvironmentVariable("DRIVERWIZARD_MACHINE", Machine);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\FenmeNo Systems", false);
        }

        /// <summary>
        /// Lays a sample package out as stubs/start.sh does and returns the wizard's folder with
        /// the trailing separator the installers expect.
        /// </summary>
        public static string LayOut(string model)
        {
            string package = Path.Combine(Root, "packages", model);
            if (Directory.Exists(package))
                Directory.Delete(package, true);
            Copy(Path.Combine(Repo, "stubs", "packages", model), package);
            foreach (string setup in Directory.GetFiles(package, "*.exe", SearchOption.AllDirectories))
                File.Copy(Path.Combine(Out, "setup.exe"), setup, true);

            string exeDir = Path.Combine(package, "64-bit");
            Directory.CreateDirectory(exeDir);
            foreach (string file in new[] { "FlexFieldControlLib.dll", "ql-111ui.dll" })
                File.Copy(Path.Combine(Out, file), Path.Combine(exeDir, file), true);
            foreach (string file in new[] { "DIFxAPI64.dll", "DIFxAPI32.dll", "cftnwif_ql.dll" })
                File.WriteAllText(Path.Combine(exeDir, file), "stand-in: dllmapped to libhoststubs.so\n");

            mono_runtime_set_main_args(1, new[] { Path.Combine(exeDir, "DriverInstallWizard.exe") });
            return Path.GetDirectoryName(Application.ExecutablePath) + @"\";
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(to + dir.Substring(from.Length));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, to + file.Substring(from.Length), true);
        }

        public static string[] Lines(string file)
        {
            string path = Path.Combine(Machine, file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        public static bool Has(string file, string line)
        {
            return Lines(file).Contains(line);
        }

        public static string[] Staged()
        {
            return Directory.GetFiles(Path.Combine(Machine, "Windows", "inf"), "oem*.inf");
        }

        public static object Value(string model, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\FenmeNo Systems\\" + model))
                return key == null ? null : key.GetValue(name);
        }

        /// <summary>
        /// Pumps this thread's messages until the condition holds.
        /// </summary>
        public static void Until(Func<bool> done, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Answers this thread's modal windows as a user would: each message box is recorded and
    /// answered with Answer, and any other window is handed to Handle.
    /// </summary>
    class Watcher : IDisposable
    {
        public readonly System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();
        public DialogResult Answer = DialogResult.OK;
        public Action<Form> Handle = delegate { };
        private Timer _timer = new Timer();

        public Watcher()
        {
            _timer.Interval = 100;
            _timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    if (form.GetType().Name != "MessageBoxForm")
                    {
                        Handle(form);
                        continue;
                    }
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.DialogResult = Answer;
                }
            };
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    /// <summary>
    /// Drives the wizard window as a user does: its buttons and the controls of the page shown.
    /// </summary>
    class Wizard : IDisposable
    {
        public readonly MainForm Form;
        public readonly Watcher Watcher = new Watcher();

        /// <summary>
        /// The texts of the message boxes shown, each closed as it appears.
        /// </summary>
        public System.Collections.Generic.List<string> Messages
        {
            get { return Watcher.Messages; }
        }

        public Wizard(Printer.Installer installer, bool addingNewPrinter)
        {
            Form = new MainForm(installer, addingNewPrinter);
            Form.Show();
            Host.Until(() => Page != null, "the first page");
        }

        public BasePage Page
        {
            get
            {
                Control panel = Form.Controls["pagePanel"];
                return panel.Controls.Count == 0 ? null : (BasePage)panel.Controls[0];
            }
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Page.Controls.Find(name, true).Single();
        }

        public void Set(string name, string text)
        {
            Get<Control>(name).Text = text;
        }

        public void Check(string name)
        {
            Control control = Get<Control>(name);
            if (control is RadioButton)
                ((RadioButton)control).Checked = true;
            else
                ((CheckBox)control).Checked = true;
        }

        /// <summary>
        /// Clicks Next (or Finish) and waits for the page TPage.
        /// </summary>
        public void Next<TPage>()
        {
            Next(typeof(TPage));
        }

        public void Next(Type page)
        {
            int shown = Messages.Count;
            Click("nextButton");
            Host.Until(() => page.IsInstanceOfType(Page) || Messages.Count > shown, page.Name);
            Assert.True(page.IsInstanceOfType(Page), string.Join("\n", Messages));
        }

        /// <summary>
        /// Clicks a button of the window, or else of the page shown.
        /// </summary>
        public void Click(string name)
        {
            ((Button)(Form.Controls[name] ?? Get<Button>(name))).PerformClick();
        }

        public void Dispose()
        {
            Watcher.Dispose();
            Form.Dispose();
        }
    }
}
