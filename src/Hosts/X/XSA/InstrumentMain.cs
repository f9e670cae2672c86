/*
 * Starts the analyzer host process and builds its services in order. The static Main handles the
 * pre-flight steps: the newer-calibration prompt, loading the platform configuration, the
 * single-instance and conflicting-process checks, the exports provider, diagnostics, and the
 * resource managers loaded in parallel. Main then hands off to Run. Run publishes each service
 * through InstrumentServiceProvider so later stages can look up earlier ones. It overlaps license
 * start-up, application discovery, power-on alignments and array managers with foreground work on
 * tasks that it waits for at fixed points. Each stage's elapsed time goes from the shared powerUp
 * stopwatch into the diagnostics runtime data. When the main presentation's Run returns, the
 * process waits for shutdown tasks, calls the exit path if it has not run yet, and clears static
 * state.
 */
using System;
using System.Collections;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Forms;

using Agilent.Physics;
using Agilent.Sa.SystemBase;
using Agilent.SA.BaseInst.ResourceCatalog;
using Agilent.SA.BaseInterfaces;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument.Shared;
using Agilent.SA.IACUI;
using Agilent.SA.InternalSource;
using Agilent.SA.MessageService;
using Agilent.SA.ScpiServer;
using Agilent.SA.SystemApplication;
using Agilent.SA.SystemInternal;

using Agilent.SA.Utils;
using Agilent.SA.WindowsAPI;

using Xsa.InstConfiguration;

using FrameworkCore.Lxi;
using Keysight.SA.InstConfInterfaces;

using RequiredServicesChecker = Agilent.Sa.SystemBase.RequiredServicesChecker;
using StartupArguments = Agilent.Sa.SystemBase.Arguments;
using StartupErrors = Agilent.SA.IACUI.StartupErrors;

using Agilent.SA.Application.ResourceCatalog.files.Common;

namespace Agilent.SA.xSA
{
	public partial class InstrumentMain : MainBase
	{


        #region Power Up Stopwatch

        /// <summary>
        /// One stopwatch is reused for every timed power-up stage, in the pattern Start, Stop,
        /// AddElapsedMs, Reset. Leaving out a Reset would add one stage's time into the next
        /// stage's figure.
        /// </summary>
        private readonly Stopwatch powerUp = new Stopwatch();

        #endregion

        /// <summary>
        /// Construct Main class
        /// </summary>
        public InstrumentMain()
        {
        }

        /// <summary>
        /// Decides where the SCPI port information comes from. With multi-instance allowed,
        /// extraction is left to the base class. Otherwise a ScpiInfo built with its defaults is
        /// published as IScpiInfo.
        /// </summary>
        protected override void ExtractCommunicationPorts()
        {
            // Depends on LoadXSAConfiguration in Main having registered IxSAConfiguration before
            // Run calls this method.
            IxSAConfiguration config = InstrumentServiceProvider.GetService<IxSAConfiguration>();
            if (config.AllowMultiInstance)
            {
                base.ExtractCommunicationPorts();
                return;
            }

            ScpiInfo scpiInfo = new ScpiInfo();   //Use default ports
            InstrumentServiceProvider.AddService<IScpiInfo>(scpiInfo);
        }

        /// <summary>
        /// Builds the running instrument step by step. Any service published here can be looked up
        /// by later steps, so reordering the steps can break lookups. There are two early exits.
        /// When the page-file warning returns OK, the method returns straight away and skips the
        /// shutdown handling after the try. When IAC or state-manager creation fails, the exit path
        /// is called and then the method returns. Otherwise the method blocks in the main
        /// presentation's Run until the main window closes.
        /// </summary>
        public override void Run(string[] args)
        {
            try
            {
                // Add a static reset handler for the unique ID generator. This allows the
                // unique IDs for the loadshare traces title/selection events to reset to 
                // avoid overflow and repeated unique IDs.
                StaticResetHandler.Register(typeof(Keysight.SA.Data.IdGenerator), Keysight.SA.Data.IdGenerator.Reset);
                // Fetched before any stage is timed, because every AddElapsedMs below goes through
                // it.
                _diagStats = InstrumentServiceProvider.GetService<IDiagRuntimeData>();
                powerUp.Start();

                // The raw arguments are parsed again here. This supplies the L license argument,
                // LaunchDelay, and the settings passed to PreparePhysics.
                StartupArguments startupArgs = new StartupArguments(args);

                // Ports are settled before the status system, message service and SCPI server are
                // created further down.
                ExtractCommunicationPorts();

                // The message service created further down takes this status system in its
                // constructor, so it has to exist first.
                _scpiStatusSystem = new Keysight.Ccl.Api.UI.Scpi.ScpiStatusSystem(false, false);

                // Published as a service. This method uses it with named Start/Stop pairs for the
                // internal source stages, separately from the powerUp stopwatch.
                CodeTimer.Timer preparePowerupTimer = new CodeTimer.Timer();
                InstrumentServiceProvider.AddService<CodeTimer.Timer>(preparePowerupTimer);

                // Clears errors from any earlier start, so only problems found during this
                // power-up are collected.
                StartupErrors.Clear();

                Task prepareMessageLibrary, prepareLicenses, prepareApplicationFinder;
                PhysicsRequestFactory platformPhysicsRequestFactory;
               
                try
                {
                    // A failure to register the common message catalog is only traced; start-up
                    // continues without it.
                    Keysight.Ccl.Api.StatusSystem.RegisterMessageCatalog(typeof(CommonResources));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }

                // A false result is logged as information and does not stop start-up.
                if (UpdateHomePage() == false)
                {
                    MessageLogger.Instance.Publish("Did not update instrument web page", EventLogEntryType.Information);
                }

                // Restarted before the wait on required services, using the value of the L startup
                // argument.
                RestartLicenseService(startupArgs["L"]);

                DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.InitializingLicenses);

                try
                {
                    powerUp.Start();
                    // Blocks until the required services report ready. A
                    // RequiredServicesMissingException from this block is logged, and start-up
                    // continues with the license stage.
                    RequiredServicesChecker.WaitUntilReady();
                    string firmwarePath = string.Empty;

                    // Looks up the FirmwarePath value under the hardware configuration key. It
                    // passes the product family name and the executing assembly's directory as the
                    // other arguments. The resulting path is handed to the common-services check.
                    RegHelper.TryGetKeyValue(RegistryKeys.AgilentSaH90xaHwConfig, "FirmwarePath", xSAConfiguration.Instance.CurrentProcessConfig.ProductFamily.ToString(), out firmwarePath, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                    // The start announcement is sent only when the common-services check returns
                    // true.
                    if (RequiredServicesChecker.EnsureInstCommonServicesRunning(30, EventLogEntryType.Error, firmwarePath))
                    {
                        AnnounceStartToCommonServices();
                    }

                    powerUp.Stop();
                    _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "RequiredServicesChecker", powerUp.ElapsedMilliseconds);
                    powerUp.Reset();
                }
                catch (RequiredServicesMissingException ex)
                {
                    MessageLogger.Instance.PublishException(@"InstrumentMain.Run", ex);
                }

                DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.LicenseSystemsFound);

                // Copied into a local so the lambda captures a plain int rather than the whole
                // arguments object.
                int launchDelay = startupArgs.LaunchDelay;
                // License components start on a task so that message-service creation overlaps
                // with them. The task is joined before the LXI event manager starts and before the
                // page-file check reads LicenseUtil.
                prepareLicenses = new Task(() => StartLicenseComponents(launchDelay));
                prepareLicenses.Start();
           
                powerUp.Start();
                DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.LoadingTestSuite);

                _msgService = new MessageService.MessageService(_scpiStatusSystem);
                InstrumentServiceProvider.AddService<IMessageService>(_msgService);

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create MessageService", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                // Joined here because the LXI start-up and the page-file check that follow run
                // only after the license components are done.
                prepareLicenses.WaitNonblockingUI();
                prepareMessageLibrary = null;

                StartLxiEventManager();

                if (LicenseUtil.IsPageFileStateCorrect == false)
                {
                    // The box offers only an OK button. When it returns OK, the splash shows
                    // Exiting and Run returns to Main, which then goes through its own clean-up.
                    if (DialogResult.OK == MessageBox.Show(
                        _resourceManagerForBI.GetMessage(SplashScreenKeys.GetKey(SplashScreenMessageEnum.PageFileNotConfigured, "")),
                        _resourceManagerForBI.GetMessage(SplashScreenKeys.GetKey(SplashScreenMessageEnum.AttentionRequiredHeading, "")),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk))
                    {
                        DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.Exiting);
                        return;
                    }
                }

                _applicationFinder = new ApplicationFinder();
                // Application discovery runs in the background while secure storage, physics and
                // the status notifiers are prepared. It is joined at the start of the
                // ApplicationContainer stage, so any remaining wait counts toward that stage's
                // time.
                prepareApplicationFinder = new Task(() => _applicationFinder.Initilaize());
                prepareApplicationFinder.Start();

                PrepareInitSecureStorage();

                DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.LoadingCalibration);

                // This factory is kept for the internal source controller and the WBDIF image
                // control created later.
                platformPhysicsRequestFactory = PreparePhysics(startupArgs);

                powerUp.Reset();
                powerUp.Start();
                
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create PhysicsStatusService", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();
                PrepareAcqStatusNotifier();
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create MacStatusService", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();
                StartSiclLanD(null);
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Start/Stop SiclLanD", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();
                // The wait is timed inside the ApplicationContainer stage. The message-library
                // wait runs only when its task was assigned.
                prepareApplicationFinder.WaitNonblockingUI();
                if (null != prepareMessageLibrary)
                    prepareMessageLibrary.WaitNonblockingUI();

                try
                {
					// Without the IAC or the state manager start-up cannot continue. The failure
					// is logged, the exit path runs, and Run returns before any further services
					// are built.
					_iac = ServerCreator.Instance.IAC;
					_stateManager = InstrumentServiceProvider.GetService<IStateManager>();
                }
                catch (Exception e)
                {
                    MessageLogger.Instance.PublishException("InstrumentMain.Run", e);
                    OnApplicationExit(_mainForm, EventArgs.Empty);
                    return;
                }
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create ApplicationContainer", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();
                
                DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.LoadingApplication);

                PrepareDataService();

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create DataService", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                #region Signal Source for X series

                // The PlatformDatabase entry must be a Hashtable that holds a
                // SignalSourceAvailable bool. If the table or key is missing, the cast or unbox
                // below throws, and the outer catch logs it and ends Run.
                Hashtable platformDataDictionary = _systemDataService.DataDictionary["PlatformDatabase"] as Hashtable;

                // If signal source is available and this is an X-Series instrument, then create the internal source controller
                if (((Boolean)platformDataDictionary["SignalSourceAvailable"]) && LicenseUtil.InstrumentSupportsInternalSource)          
                {
                    #region Internal Source Controller
                    preparePowerupTimer.Start("Internal Source Creation");
                    _internalSourceCtrl = new InternalSourceCtrl(platformPhysicsRequestFactory, platformDataDictionary);
                    // Add the Internal Source to our services
                    InstrumentServiceProvider.AddService<IInternalSourceCtrl>(_internalSourceCtrl);
                    preparePowerupTimer.Stop("Internal Source Creation");
                    #endregion

                    #region Internal Source Data Service

                    // Create the internal source data service
                    preparePowerupTimer.Start("Internal Source Data Service Creation");
                    // The data service is given the controller's DataDictionary, so both expose
                    // the same dictionary.
                    if (_internalSourceCtrl != null)
                        _internalSourceCtrlDataService = new InternalSourceDataService("InternalSourceCtrlDataService", _internalSourceCtrl.DataDictionary);
                    else
                        _internalSourceCtrlDataService = new InternalSourceDataService("InternalSourceCtrlDataService", null);

                    // Add the Internal Source Data Service to our services
                    InstrumentServiceProvider.AddService<IInternalSourceCtrlDataService>(_internalSourceCtrlDataService);
                    preparePowerupTimer.Stop("Internal Source Data Service Creation");
                    #endregion
                }

                #endregion

                powerUp.Start();
                // Publishes the singleton lock provider so that later stages and the alignments
                // task can obtain it through the service provider.
                InstrumentServiceProvider.AddService<IPhysicsResourceLockProvider>(SystemApplication.PhysicsResourceLockProvider.Instance);
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create PhysicsResourceLockProvider", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                bool holdPOAlignForLater = false;
                // When the registry value is absent the default is false, so alignments start
                // right away. Setting it to true defers them and no task is started here.
                RegHelper.TryGetKeyValue<bool>(RegistryKeys.AgilentSaH90xaHwConfig, "HoldPowerOnAlignmentsForLater", out holdPOAlignForLater, false);

                // RunPowerOnAlignments to run as a separate thread
                if (!holdPOAlignForLater)
                {
                    // The alignment task is not kept or waited on, so Run continues to the
                    // preloading stage while alignments run alongside.
                    Task t = new Task(() => RunPowerOnAlignments(null));
                    t.Start();
                }
           
                powerUp.Start();

                PrepareApplicationPreloading();

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create ApplicationPreloadConfig", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();
                DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.LoadingFrontPanel);
                // The front-panel splash message is shown before the SCPI server is created, so
                // the message covers this stage and the web instrument stage after it.
                PrepareScpiServer();

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create ScpiServer", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();

                PrepareWebInstrument();      // Create WebInstrument

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create WebInstrument", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();

                DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.LoadingControls);

                // Front-panel preparation follows the SCPI server and web instrument stages in
                // this sequence.
                PreparefrontPanel();

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create FrontPanel", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();
                PrepareBebopServer();
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create Bebop Server", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                // The array-manager task overlaps the special-license setup and the optional
                // noise-floor characterisation. It is joined before the host display is built.
                Task arrayManagerTask = PrepareSystemLevelArrayManagers();


                powerUp.Start();
                PrepareSpecialLicenses();
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "InitializeSpecialLicenses", powerUp.ElapsedMilliseconds);
                powerUp.Reset();


                // Waits on characterisation in 20000 ms slices and advances the progress bar by
                // one after each slice that times out. There is no overall limit. For example, a
                // 65-second task times out at 20, 40 and 60 seconds, giving three increments, and
                // the wait then returns true.
                if (CheckIfCharacterizeFloorIsNeeded() == true)
                {
                    DisplaySplashScreenStatusMessage(SplashScreenMessageEnum.LoadingNoiseFloor);
                    Task task = RunCharacterizeNoiseFloor();

                    int timeout = 20000;
                    while (!task.Wait(timeout))
                    {
                        IncrementProgressBarValue(1);
                    }
                }

                arrayManagerTask.WaitNonblockingUI();

                powerUp.Start();

                // The main form must exist before the splash is finalised and before ERC, WBDIF
                // and the containers are set up. The unhandled-exception catcher is attached only
                // after this point, so earlier failures reach the catch blocks instead.
                PrepareHostDisplay();

                FinalizeSplashScreen();

                Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(DomainUnhandledExceptionCatcher);

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create MainForm", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                powerUp.Start();
                PrepareERC();

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Ext. Reference Coupling", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                // Provide the WBDIF engine with the object it needs to control the WBDIF FPGA overlay
                powerUp.Start();
                // Reuses the physics request factory from the calibration stage.
                PrepareWBDIFImageControl(platformPhysicsRequestFactory);

                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create WBDIF FPGA Image Control",
                    powerUp.ElapsedMilliseconds);

                powerUp.Reset();

                // The equalizer response container is an X-Series feature.
                powerUp.Start();
                // Created and published before the power-up thread starts, so the container is
                // available as soon as ProcessPowerUp begins.
                _equalizerResponseContainer = new EqualizerResponseContainer();
                InstrumentServiceProvider.AddService<IEqualizerResponseContainer>(_equalizerResponseContainer);
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create Equalizer Reponse Container", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                // The DPD reference vector container is an X-Series feature.
                powerUp.Start();
                _dpdReferenceVectorContainer = new DpdReferenceVectorContainer();
                InstrumentServiceProvider.AddService<IDpdReferenceVectorContainer>(_dpdReferenceVectorContainer);
                powerUp.Stop();
                _diagStats.AddElapsedMs(DiagRuntimeCategory.PowerUp, "Create DPD Reference Vector Container", powerUp.ElapsedMilliseconds);
                powerUp.Reset();

                // ProcessPowerUp runs on its own STA thread named PowerUp, alongside the main
                // presentation loop started just below. The splash is removed before that loop
                // takes over this thread.
                Thread powerUpThread = new Thread(new ThreadStart(ProcessPowerUp));
                powerUpThread.SetApartmentState(ApartmentState.STA);
                powerUpThread.Name = "PowerUp";
                powerUpThread.Start();
                RemoveSplashScreen();
                ((IHostPresentation)_mainForm).Run();                
                // Reached only after the main presentation's Run returns. Event handlers are
                // disconnected before the shutdown wait.
                DisconnectEvents();
            }
            catch (Exception e)
            {
                // Any exception from the start-up sequence is logged and hardware statistics are
                // saved. Execution then falls through to the shutdown handling below rather than
                // leaving Run.
                MessageLogger.Instance.PublishException("Run", e);
                SaveHWStat();
            }

            // The first WaitForExitComplete call uses zero milliseconds as a poll. The 30000 ms
            // wait and its diagnostic interval are used only when an exit is in progress and not
            // yet finished. A timeout is logged as a warning and shutdown continues anyway.
            IHostLifeCycle lifeCycle = InstrumentServiceProvider.GetService<IHostLifeCycle>();
            if (lifeCycle != null)
            {
                // If the Run method exited because the user invoked an exit from the main window,
                // we need to wait for the other exit tasks (save state, wait for X applications to exit, etc)
                // and do so in a controlled, graceful manner.
                if (lifeCycle.IsExiting && !lifeCycle.WaitForExitComplete(milliseconds: 0))
                {
                    var waitForShutdown = new DiagRuntimeIntervalTimer(GetType().Name + @"Run() - exiting", DiagRuntimeCategory.Status, TraceLevel.Info, "Shutdown tasks in-process");
                    bool bTimeOut = false;
                    if (!lifeCycle.WaitForExitComplete(milliseconds: 30000))
                    {
                        MessageLogger.Instance.PublishData("Exit was invoked, but wait for clean-up has timed-out.", EventLogEntryType.Warning);
                        bTimeOut = true;
                    }

                    waitForShutdown.Stop(bTimeOut ? "Shutdown tasks timed out, exiting anyway" : "Shutdown tasks now complete");
                }
            }

            // When _exitInvoked is still false, the exit path is called here. This covers a return
            // from the presentation loop, or an exception, that did not go through
            // OnApplicationExit.
            if (!_exitInvoked)  // Perhaps our Exit event was not enough to shut down and exit
            {
                OnApplicationExit(_mainForm, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Returns true only after the user agrees to restore a newer backup and the wizard has
        /// been launched. Main then returns before loading any configuration. Each backup's
        /// CalTimeDate is compared with the current calibration timestamp. Only strictly newer
        /// backups are listed, and the newest of them is passed on.
        /// </summary>
        private static bool CheckForNewerCalData()
        {
            List<String> backups = WMIQuery.Instance.FindAllAlignDataBackups();
            if (backups.Count < 1)
            {
                return false;
            }

            DateTime oldestFileTimestamp = CalBackupInfoFile.GetCalTimeStamp();
            // A timestamp at or below DateTime.MinValue means there is no current calibration date
            // to compare against, so no prompt is shown.
            if (oldestFileTimestamp <= DateTime.MinValue)
            {
                return false;
            }

            List<String> newBackups = new List<string>();
            var newestFileName = string.Empty;
            var newestFileDate = DateTime.MinValue;
            foreach (var backup in backups)
            {
                var info = CalBackupInfoFile.ReadCalInfoXml(backup);
                if (info.CalTimeDate > oldestFileTimestamp)
                {
                    // Drops the last four characters of each name, for example "cal2.bak" becomes
                    // "cal2". Both the list shown to the user and the name passed to the wizard
                    // use the shortened form.
                    newBackups.Add(backup.Substring(0, backup.Length - 4));
                    if (info.CalTimeDate > newestFileDate)
                    {
                        newestFileDate = info.CalTimeDate;
                        // Records the entry just added, so the newest date and its shortened name
                        // stay paired.
                        newestFileName = newBackups[newBackups.Count - 1];
                    }
                }
            }
            
            if (newBackups.Count > 0)
            {
                string message = "More recent calibration file(s) are available.\r\n\r\n";
                foreach (var file in newBackups)
                {
                    message += file + "\r\n";
                }
                message += "\r\nWould you like to update using the latest calibration backup file?";
                DialogResult dr = MessageBox.Show(message,
                                                  "More recent calibration data available",
                                                  MessageBoxButtons.YesNo,
                                                  MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    // With a newest backup named "cal2", the wizard receives the arguments
                    // "isNewer cal2". It is started from the application's startup directory and
                    // is not waited for.
                    string args = string.Format("isNewer {0}", newestFileName);
                    Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, "BackupRestoreAlignDataWizard.exe"), args);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the main form from the IHostPresentation export chosen by the HostDisplay
        /// argument that Main passed to the exports provider. A cardinality mismatch shows a
        /// message. A null form then ends the process with Environment.Exit(-1), without the
        /// clean-up in Main. An export that is not an IContainerForm makes the cast throw into
        /// Run's catch.
        /// </summary>
        protected override void PrepareHostDisplay()
        {
            IExportsProvider exportsProvider = InstrumentServiceProvider.GetService<IExportsProvider>();
            try
            {
                _mainForm = (IContainerForm)exportsProvider.GetExport<IHostPresentation>();
            }
            catch (ImportCardinalityMismatchException)
            {
                MessageBox.Show("Failed to construct display due to missing IHostPresentation implementor. Please make sure the HostDisplay entry in Agilent.SA.xSA.exe.config is set correctly and try again!");
            }

            if (_mainForm == null)
                Environment.Exit(-1);
            var systemExit = _mainForm as ISystemExit;
            // Forms that implement ISystemExit route their PrepareForExit event to
            // OnApplicationExit, so an exit requested from the window runs the same shutdown path.
            if (systemExit != null) systemExit.PrepareForExit += OnApplicationExit;
            InstrumentServiceProvider.AddService<IContainerForm>(_mainForm);

            // Activation also removes the splash screen, as a second route alongside the explicit
            // removal in Run.
            _mainForm.Activated += OnMainFormActivatedRemoveSplashScreen;

        }

        #region Close Application

        /// <summary>
        /// Can be reached from the form's PrepareForExit event, from the IAC failure branch, and
        /// from the end of Run. Common services are told about the exit only while _exitInvoked is
        /// false. Event disconnection and the base handler run on every call.
        /// </summary>
        protected override void OnApplicationExit(object sender, EventArgs e)
        {
            if (!_exitInvoked)
            {
                // tell common services that we are shutting down
                AnnounceExitToCommonServices();
            }

            // Disconnect primary event handlers
            DisconnectEvents();

            base.OnApplicationExit(sender, e);
        }

        #endregion

        /// <summary>
        /// This method is called by SiclLand.exe
        /// </summary>
        /// <param name="arg"></param>
        /// <returns>Always returns 0 to SiclLand</returns>
        [STAThread]
        public static int EntryPoint(string arg)
        {
            string[] args = new string[0];
            if (arg.Length != 0)
            {
                args = arg.Split(' ');
                if (args == null)
                {
                    args = new string[0];
                }
            }

            Main(args);
            return 0;
        }

        /// <summary>
        /// The order matters. The calibration prompt and configuration load come first. The exports
        /// provider is registered before anything asks for it. Diagnostics exist before the timed
        /// checks. Resource managers are ready before Run. Every return before diagStats is created
        /// skips the single-instance release and clean-up at the end.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            StartupArguments startupArgs = new StartupArguments(args);
            WaitForDebugAttach(startupArgs);

            if (CheckForNewerCalData())
            {
                return;
            }

            // Load the platform configuration based on the startup arguments.
            if (startupArgs.ProcessConfig == "H90XA")
            {
                if(!LoadXSAConfiguration(startupArgs, "H90XA", true, true))
                {
                    MessageBox.Show("No handheld SA installed. Click OK to exit.", "Warning", MessageBoxButtons.OK);
                    return;
                }
            }
            else if (!LoadXSAConfiguration(startupArgs, null, true, true))
            {
                MessageBox.Show("No module installed. Click OK to exit.", "Warning", MessageBoxButtons.OK);
                return;
            }
            // The IxSAConfiguration service is available as soon as its setup.
            // IxSAConfiguration replaces IPlatformServices.
            // It should have no dependencies on IPlatformServices or the ExportsProvider.

            // Create the Exports Provider and add it to the services provide to be used and available for the rest of the application
            ExportsProvider exportsProvider = new ExportsProvider(startupArgs.HostDisplay);
            // Registered here because PrepareHostDisplay later fetches IExportsProvider to build
            // the main form.
            InstrumentServiceProvider.AddService<IExportsProvider>(exportsProvider);

            // Set our working directory to our location
            String sPath = System.Windows.Forms.Application.StartupPath;
            // Sets the working directory to the startup path so that relative file paths resolve
            // against the application's directory.
            Environment.CurrentDirectory = sPath;

            DiagRuntimeData diagStats = CreateDiagServices();

            PreloadCommonEnumAttributes();

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.DoEvents();

            diagStats.AddCodeMarker(DiagRuntimeCategory.Startup, "Start of Main()", DateTime.Now.ToLongDateString());

            string powerupConfig = startupArgs.PowerupConfig;
                
            // The enabled-configuration and already-running checks are skipped whenever a power-up
            // configuration argument is present.
            if (String.IsNullOrEmpty(powerupConfig)
                && !AllowThisXHostConfiguration())
            {                    
                if (null != diagStats)
                    diagStats.Dispose();
                return;
            }

             // Check for ConfigApplications.exe running and exit if it is as we can't run with ConfigApplications.exe
            DiagRuntimeIntervalTimer configAppCheckTimer = new DiagRuntimeIntervalTimer("Check for ConfigApps already running", DiagRuntimeCategory.PowerUp);
            try
            {
                // A running configuration tool ends start-up. The single instance is released and
                // diagnostics are disposed before returning.
                if (ConfigureApplicationsExecuting())
                {
                    SingleApplication.ReleaseSingleInstance();
                    diagStats.Dispose();
                    return;
                }

                configAppCheckTimer.Stop();


                InstrumentMain app = new InstrumentMain();
                app.PrepareChannels();
                diagStats.AddCodeMarkerIf(TraceLevel.Info, DiagRuntimeCategory.PowerUp, "InstrumentMain created");

                ISAResourceManagerFactory resourceFactory = new SAResourceManagerFactory();
                InstrumentServiceProvider.AddService<ISAResourceManagerFactory>(resourceFactory);

                // load resource manager for common resources in a background thread
                EmptyDelegate commonResourceDelegate = app.LoadCommonResources;
                // Common resources load on a separate thread through BeginInvoke. Meanwhile this
                // thread builds the base-instrument resource manager that the splash screen needs.
                IAsyncResult acRes = commonResourceDelegate.BeginInvoke(null, commonResourceDelegate);
                string baseInstResourcesFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Agilent.SA.BaseInst.ResourceCatalog.dll");
                ISAResourceManager rManagerForBI = resourceFactory.CreateResourceManager("BaseInstrument", baseInstResourcesFullPath);
                app.BaseResourceManager = rManagerForBI;

                // Now that we have a ResourceManager, display the Load screen
                app.InitializeSplashScreen();
                diagStats.AddCodeMarkerIf(TraceLevel.Info, DiagRuntimeCategory.PowerUp, "Up to DisplaySplashscreen");

                EmptyDelegate resourceManagerDelegate = app.LoadAppResources;
                // Application resources load in the background while the splash is showing. Both
                // loads are joined before Run. EndInvoke rethrows any exception from a load, which
                // the catch below reports.
                IAsyncResult arRes = resourceManagerDelegate.BeginInvoke(null, resourceManagerDelegate);

                acRes.AsyncWaitHandle.WaitOne();
                ((EmptyDelegate)acRes.AsyncState).EndInvoke(acRes);

                // Wait for the application specific ResourceManager to load before calling the Run method
                arRes.AsyncWaitHandle.WaitOne();
                ((EmptyDelegate)arRes.AsyncState).EndInvoke(arRes);


                diagStats.AddCodeMarker(DiagRuntimeCategory.PowerUp, "Called Run()");

                // Build the MVC pieces
                app.Run(args);
            }
            catch (Exception ex)
            {        
                // Any exception that escapes start-up is shown in a message box, and the clean-up
                // below still runs.
                MessageBox.Show(ex.ToString());
            }
            
            // Clean-up order: release the single instance, dispose diagnostics, pause so they can
            // shut down, ask common services whether to force an exit, then clear the services.
            // StaticResetHandler.Reset pairs with the Register call made at the start of Run.
            SingleApplication.ReleaseSingleInstance();

            if (null != diagStats)
            {
                diagStats.Dispose();
            }

            Thread.Sleep(1000); // give the diag service to shutdown properly

            ForceExitIfRequired();

            // cleanup 
            InstrumentServiceProvider.Clear();
            StaticResetHandler.Reset();
            MdnsMediatorShim.Dispose();
        }

        /// <summary>
        /// Process name used in the disabled-configuration and already-running messages, and as the
        /// key for the single-instance check and release.
        /// </summary>
        private static string _XSA_Process_Name = "Agilent.SA.xSA.exe";

        /// <summary>
        /// Returns true straight away for product families without the EnforceProcess attribute.
        /// Otherwise it rejects a disabled current configuration and then a configuration already
        /// running, logging and showing a message for each. With enabled configurations "A" and "B"
        /// the message ends "The enabled configurations are: A | B". With none, no lead-in or names
        /// are added.
        /// </summary>
        internal static bool AllowThisXHostConfiguration()
        {
            // If the this instrument doesn't enforce the XProcess
            // model, return true.
            if (ProductNames.ProductFamilyHasAnyAttribute(SystemInfo.ProductFamily, XFamilyUsage.EnforceProcess)==false)
                return true;

            IxSAConfiguration config = InstrumentServiceProvider.GetService<IxSAConfiguration>();

        	string currentProcessConfigName = SingleApplication.GetProcConfigName();

            IxSAProcessConfiguration processConfig = config.CurrentProcessConfig;

            if (null != processConfig && processConfig.Enabled == false)
            {
                string[] enabledConfigurations = config.GetEnabledConfigurationNames(config.PhysicsImplementation);

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("The {0} process configuration '{1}' has been disabled.", _XSA_Process_Name, currentProcessConfigName);
                sb.AppendLine();
                if (enabledConfigurations.Length == 1)
                    sb.Append("The only enabled configuration is: ");
                else if (enabledConfigurations.Length > 1)
                    sb.Append("The enabled configurations are: ");
                bool firstConfig = true;
                foreach (string enabledConfig in enabledConfigurations)
                {
                    if (firstConfig)
                        firstConfig = false;
                    else
                        sb.Append(" | ");
                    sb.Append(enabledConfig);
                }
                string msg = sb.ToString();
                MessageLogger.Instance.Publish(@"InstrumentMain::Main, " + msg, EventLogEntryType.Error);
                MessageBox.Show(msg, SystemInfo.ModelDescription, MessageBoxButtons.OK, MessageBoxIcon.Error);
				            return false;
            }

            // When another instance is found, this instance releases its single-instance claim for
            // the same name and configuration before returning false.
            if (SingleApplication.IsAlreadyRunning(_XSA_Process_Name, currentProcessConfigName, true, true))
            {

                StringBuilder sb = new StringBuilder();
                if (string.IsNullOrEmpty(currentProcessConfigName))
                    sb.AppendFormat("An instance of {0} is already running. ", _XSA_Process_Name);
                else
                    sb.AppendFormat("An instance of {0} - {1} is already running. ", _XSA_Process_Name, currentProcessConfigName);
					
			    sb.AppendLine();
                sb.Append("Please exit that instance to start another instance.");
                string msg = sb.ToString();

                MessageLogger.Instance.Publish(@"InstrumentMain::Main, " + msg, EventLogEntryType.Error);
                MessageBox.Show(msg, SystemInfo.ModelDescription, MessageBoxButtons.OK, MessageBoxIcon.Error);

                SingleApplication.ReleaseSingleInstance(_XSA_Process_Name, currentProcessConfigName);
				            return false;
            }
            return true;
        }

        /// <summary>
        /// Detects a running configuration tool by process name, reports it, and calls
        /// Application.Exit. Returning true makes Main release its single-instance claim and stop
        /// start-up.
        /// </summary>
        internal static bool ConfigureApplicationsExecuting()
        {
            string configureApplicationsExe = @"ConfigureApplications.exe";
            if (ProcessControl.IsProcessRunning(configureApplicationsExe))
            {
                string msg = @"An instance of " + configureApplicationsExe + " is already running. "
                        + Environment.NewLine + @"Please exit that instance before launching XSA.";
                MessageLogger.Instance.Publish(@"InstrumentMain::Main, " + msg, EventLogEntryType.Error);
                MessageBox.Show(msg, @"Signal Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // exit as we can't run
                System.Windows.Forms.Application.Exit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the application needs to be forcibly exited by querying Inst Common Services
        /// </summary>
        static void ForceExitIfRequired()
        {
            // Passes this process's id and name to common services with a value of 30000.
            // Exceptions from the call are ignored, and nothing is asked when the common-services
            // object is null.
            Process currentProcess = Process.GetCurrentProcess();
            IInstCommonServices instCommonServices = InstCommonServiceHelper.InstCommonServices;
            if (instCommonServices != null)
            {
                try
                {
                    instCommonServices.ForceExitIfRequired(currentProcess.Id, currentProcess.ProcessName, 30000);
                }
                catch
                {
                    // not impt. in case of exception
                }
            }
        }
    }
}
