// Stand-in for the instrument framework's MainBase: the splash screen, the process
// configuration, the power-up steps this build can do, and one log line for each
// part of the instrument (licences, LXI, front panel, servers, hardware) that is not here.
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

using Agilent.Physics;
using Agilent.Sa.SystemBase;
using Agilent.SA.BaseInst.ResourceCatalog;
using Agilent.SA.BaseInterfaces;
using Agilent.SA.IACUI;
using Agilent.SA.InstInterfaces;
using Agilent.SA.InternalSource;
using Agilent.SA.ScpiServer;
using Agilent.SA.SystemApplication;
using Agilent.SA.Utils;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.InstConfInterfaces;
using Xsa.InstConfiguration;

namespace Agilent.SA.SystemInternal
{
    public abstract class MainBase
    {
        protected IDiagRuntimeData _diagStats;
        protected ScpiStatusSystem _scpiStatusSystem;
        protected IMessageService _msgService;
        protected ISAResourceManager _resourceManagerForBI;
        protected ApplicationFinder _applicationFinder;
        protected ApplicationContainer _iac;
        protected IStateManager _stateManager;
        protected DataService _systemDataService;
        protected InternalSourceCtrl _internalSourceCtrl;
        protected IInternalSourceCtrlDataService _internalSourceCtrlDataService;
        protected IEqualizerResponseContainer _equalizerResponseContainer;
        protected IDpdReferenceVectorContainer _dpdReferenceVectorContainer;
        protected IContainerForm _mainForm;
        protected bool _exitInvoked;

        private Form _splashScreen;
        private Label _splashStatus;
        private ProgressBar _splashProgress;

        public ISAResourceManager BaseResourceManager
        {
            get { return _resourceManagerForBI; }
            set { _resourceManagerForBI = value; }
        }

        private static string NoiseFloorFile
        {
            get { return Path.Combine(System.Windows.Forms.Application.StartupPath, "AlignData", "NoiseFloor.xml"); }
        }

        public abstract void Run(string[] args);

        protected abstract void PrepareHostDisplay();

        private static void NotHere(string part)
        {
            MessageLogger.Instance.Publish("Not here: " + part, EventLogEntryType.Information);
        }

        protected static void WaitForDebugAttach(Arguments args)
        {
            if (!args.Debug)
                return;
            MessageLogger.Instance.Publish("Waiting for a debugger to attach", EventLogEntryType.Information);
            while (!Debugger.IsAttached)
                Thread.Sleep(100);
        }

        protected static bool LoadXSAConfiguration(Arguments args, string processConfigName, bool setInstance, bool addService)
        {
            string file = Path.Combine(System.Windows.Forms.Application.StartupPath, "xSAConfiguration.xml");
            xSAConfiguration config = new xSAConfiguration(file, processConfigName ?? args.ProcessConfig);
            if (config.CurrentProcessConfig == null)
                return false;
            if (setInstance)
                xSAConfiguration.Instance = config;
            if (addService)
                InstrumentServiceProvider.AddService<IxSAConfiguration>(config);
            return true;
        }

        protected virtual void ExtractCommunicationPorts()
        {
            IxSAProcessConfiguration processConfig = InstrumentServiceProvider.GetService<IxSAConfiguration>().CurrentProcessConfig;
            InstrumentServiceProvider.AddService<IScpiInfo>(new ScpiInfo { SocketPort = processConfig.SocketPort, TelnetPort = processConfig.TelnetPort });
        }

        protected static DiagRuntimeData CreateDiagServices()
        {
            DiagRuntimeData diagStats = new DiagRuntimeData();
            InstrumentServiceProvider.AddService<IDiagRuntimeData>(diagStats);
            return diagStats;
        }

        protected static void PreloadCommonEnumAttributes()
        {
            NotHere("common enum attributes");
        }

        protected void InitializeSplashScreen()
        {
            _splashStatus = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            _splashProgress = new ProgressBar { Dock = DockStyle.Bottom, Maximum = Enum.GetValues(typeof(SplashScreenMessageEnum)).Length };
            _splashScreen = new Form
            {
                Text = SystemInfo.ModelDescription,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ControlBox = false,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(420, 120)
            };
            _splashScreen.Controls.Add(_splashStatus);
            _splashScreen.Controls.Add(_splashProgress);
            _splashScreen.Show();
            _splashScreen.Refresh();
        }

        protected void DisplaySplashScreenStatusMessage(SplashScreenMessageEnum message)
        {
            _splashStatus.Text = _resourceManagerForBI.GetMessage(SplashScreenKeys.GetKey(message, ""));
            MessageLogger.Instance.Publish(_splashStatus.Text, EventLogEntryType.Information);
            IncrementProgressBarValue(1);
        }

        protected void IncrementProgressBarValue(int value)
        {
            _splashProgress.Value = Math.Min(_splashProgress.Maximum, _splashProgress.Value + value);
            _splashScreen.Refresh();
        }

        protected void FinalizeSplashScreen()
        {
            IncrementProgressBarValue(_splashProgress.Maximum);
        }

        protected void RemoveSplashScreen()
        {
            if (_splashScreen == null)
                return;
            _splashScreen.Close();
            _splashScreen = null;
        }

        protected void OnMainFormActivatedRemoveSplashScreen(object sender, EventArgs e)
        {
            RemoveSplashScreen();
        }

        public void PrepareChannels()
        {
            NotHere("channels");
        }

        public void LoadCommonResources()
        {
            NotHere("common resources");
        }

        public void LoadAppResources()
        {
            NotHere("application resources");
        }

        protected bool UpdateHomePage()
        {
            // There is no instrument web page here.
            return false;
        }

        protected void RestartLicenseService(string restart)
        {
            NotHere("license service (L: " + restart + ")");
        }

        protected void StartLicenseComponents(int launchDelay)
        {
            Thread.Sleep(launchDelay);
            NotHere("license components");
        }

        protected void StartLxiEventManager()
        {
            NotHere("LXI event manager");
        }

        protected void PrepareInitSecureStorage()
        {
            NotHere("secure storage");
        }

        protected PhysicsRequestFactory PreparePhysics(Arguments args)
        {
            NotHere("analyzer hardware, physics requests go nowhere");
            return new PhysicsRequestFactory();
        }

        protected void PrepareAcqStatusNotifier()
        {
            NotHere("acquisition status notifier");
        }

        protected void StartSiclLanD(string arguments)
        {
            NotHere("SiclLanD start");
        }

        protected void PrepareDataService()
        {
            bool signalSourceAvailable;
            RegHelper.TryGetKeyValue(RegistryKeys.AgilentSaH90xaHwConfig, "SignalSourceAvailable", out signalSourceAvailable, false);
            Hashtable platformDatabase = new Hashtable { { "SignalSourceAvailable", signalSourceAvailable } };
            _systemDataService = new DataService("SystemDataService", new Hashtable { { "PlatformDatabase", platformDatabase } });
        }

        protected void RunPowerOnAlignments(object state)
        {
            MessageLogger.Instance.Publish("Power-on alignments run (the alignment hardware is not here)", EventLogEntryType.Information);
        }

        protected void PrepareApplicationPreloading()
        {
            NotHere("application preloading");
        }

        protected void PrepareScpiServer()
        {
            IScpiInfo scpiInfo = InstrumentServiceProvider.GetService<IScpiInfo>();
            NotHere(string.Format("SCPI server (socket port {0}, telnet port {1})", scpiInfo.SocketPort, scpiInfo.TelnetPort));
        }

        protected void PrepareWebInstrument()
        {
            NotHere("web instrument");
        }

        protected void PreparefrontPanel()
        {
            NotHere("front panel");
        }

        protected void PrepareBebopServer()
        {
            NotHere("Bebop server");
        }

        protected Task PrepareSystemLevelArrayManagers()
        {
            NotHere("system level array managers");
            return Task.CompletedTask;
        }

        protected void PrepareSpecialLicenses()
        {
            NotHere("special licenses");
        }

        protected bool CheckIfCharacterizeFloorIsNeeded()
        {
            return !File.Exists(NoiseFloorFile);
        }

        protected Task RunCharacterizeNoiseFloor()
        {
            return Task.Run(() =>
            {
                MessageLogger.Instance.Publish("Noise floor characterized (the measurement hardware is not here)", EventLogEntryType.Information);
                Directory.CreateDirectory(Path.GetDirectoryName(NoiseFloorFile));
                new XDocument(new XElement("NoiseFloor")).Save(NoiseFloorFile);
            });
        }

        protected void PrepareERC()
        {
            NotHere("external reference coupling");
        }

        protected void PrepareWBDIFImageControl(PhysicsRequestFactory factory)
        {
            NotHere("WBDIF FPGA image control");
        }

        protected void ProcessPowerUp()
        {
            NotHere("power-up state of the measurement applications");
        }

        protected void SaveHWStat()
        {
            NotHere("hardware statistics");
        }

        protected void DomainUnhandledExceptionCatcher(object sender, UnhandledExceptionEventArgs e)
        {
            MessageLogger.Instance.PublishException("Unhandled exception", e.ExceptionObject as Exception);
        }

        protected void AnnounceStartToCommonServices()
        {
            Process process = Process.GetCurrentProcess();
            InstCommonServiceHelper.InstCommonServices.AnnounceStart(process.Id, process.ProcessName);
        }

        protected void AnnounceExitToCommonServices()
        {
            Process process = Process.GetCurrentProcess();
            InstCommonServiceHelper.InstCommonServices.AnnounceExit(process.Id, process.ProcessName);
        }

        protected void DisconnectEvents()
        {
            if (_mainForm != null)
                _mainForm.Activated -= OnMainFormActivatedRemoveSplashScreen;
        }

        protected virtual void OnApplicationExit(object sender, EventArgs e)
        {
            _exitInvoked = true;
        }
    }
}
