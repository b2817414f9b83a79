/*
 * Keeps the install wizard's options and shared objects in one place, with plain get/set
 * properties for printer name, IP, default flag, port choices and communication type, none of
 * which check their values. The network discovery object is created in the constructor and has no
 * setter, so every caller shares that one instance for this object's lifetime.
 */
using Solid.State;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.Printer;

namespace DriverInstallWizard
{
    /// <summary>
    /// Encapsulates the wizard state machine, and the option and selections.
    /// </summary>
    public class InstallerDataSet
    {
        private string _printerFriendlyName;
        private string _ip;
        /// <summary>
        /// The boolean options start false because the constructor leaves them unset.
        /// </summary>
        private bool _setAsDefault;
        private bool _addingNewPrinter;
        private bool _useIpCom;
        private bool _createEthernetPort;
        private CftNetworkDiscovery _cftNw;

        /// <summary>
        /// Stays null until a caller assigns StateMachine, because the constructor does not build
        /// it.
        /// </summary>
        private SolidMachine<WizardTrigger> _stateMachine;

        private CommunicationType _commType;
        private string _lptPortName;
        /// <summary>
        /// Also null until assigned through the Installer property.
        /// </summary>
        private Installer _installer;

        public InstallerDataSet()
        {
            // Name and IP start null rather than empty, so any reader must handle null until the
            // wizard fills them in.
            _printerFriendlyName = null;
            _ip = null;
            _cftNw = new CftNetworkDiscovery();
        }

        public string PrinterFriendlyName
        {
            get { return _printerFriendlyName; }
            set { _printerFriendlyName = value; }
        }

        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }

        public bool SetAsDefault
        {
            get { return _setAsDefault; }
            set { _setAsDefault = value; }
        }

        public bool AddingNewPrinter
        {
            get { return _addingNewPrinter; }
            set { _addingNewPrinter = value; }
        }

        public bool UseIpCom
        {
            get { return _useIpCom; }
            set { _useIpCom = value; }
        }

        public bool CreateEthernetPort
        {
            get { return _createEthernetPort; }
            set { _createEthernetPort = value; }
        }

        public CftNetworkDiscovery CftNetworkDiscovery
        {
            get { return _cftNw; }
        }

        public SolidMachine<WizardTrigger> StateMachine
        {
            get { return _stateMachine; }
            set { _stateMachine = value; }
        }

        public CommunicationType CommType
        {
            get { return _commType; }
            set { _commType = value; }
        }

        public string LptPortName
        {
            get { return _lptPortName; }
            set { _lptPortName = value; }
        }

        public Installer Installer
        {
            get { return _installer; }
            set { _installer = value; }
        }
    }
}
