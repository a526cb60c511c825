/*
 * Wraps an IPC link on control port 7001 and turns it into shared state. Commands go out through
 * SendCommand, which sends only while the IPC state is Available. The events that come back are
 * routed by type to handlers that fill one TroubleshootAllData object and a WiFiInformation
 * object. Each IPC state change raises the availability and card events, then either requests
 * fresh adapter, status and statistics data or zeroes the troubleshoot data. On certain session
 * switches and on application shutdown, the AWiCDiag process is asked to exit, or killed when IPC
 * is down.
 */
using System;
using Atheros.Remoting;
using Atheros.Toolkit;
using Brilerel.WirelessConfiguration.Models;
using static Brilerel.WirelessConfiguration.Models.Troubleshoot;
using Microsoft.Win32;
using Brilerel.Infrastructure;
using System.Diagnostics;

namespace Brilerel.WirelessConfiguration.Services
{
    public class WirelessConfigurationProxy : ProxyBase<IWirelessConfigurationProxy>, IWirelessConfigurationProxy
    {
        /// <summary>
        /// Passed to the ProxyBase constructor as the IPC control port.
        /// </summary>
        public const int IPC_CONTROL_PORT = 7001;

        public WirelessConfigurationProxy()
            : base(IPC_CONTROL_PORT)
        {
            Initialize();
            // Must run before anything reads TroubleshootData: it creates the object that every
            // event handler and OnIpcStateChanged write into, and it starts IsCardIn as true.
            InitialData();

            IAppClosable _appClosable = ServiceLocator.GetInstance<IAppClosable>();

            // Shutdown and the session switch handler below share one rule. When IPC is Available
            // the diagnostics process is asked to quit with an ExitAwicCommand; otherwise it is
            // killed by name and path, since SendCommand would only log and drop the command.
            _appClosable.Disposing += OnApplicationDisposing;

            //会话调度 Added for Turn-Off awic
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        /// <summary>
        /// Acts only on console disconnect, remote connect and remote disconnect; other reasons
        /// such as lock or logon are ignored. The log text says ConsoleDisconnect for all three
        /// reasons.
        /// </summary>
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.ConsoleDisconnect || e.Reason == SessionSwitchReason.RemoteConnect || e.Reason == SessionSwitchReason.RemoteDisconnect )
            {
                Logging.Info("WirelessConfigurationProxy SessionSwitchReason.ConsoleDisconnect");
                if (!IsAvailable)
                {
                    ExitAwicDiagWhenNoConnected();
                    Logging.Info("WirelessConfigurationProxy SessionSwitchReason.ConsoleDisconnect ExitAwicDiagWhenNoConnected");
                    return;
                }
                else
                {
                    Logging.Info("WirelessConfigurationProxy SessionSwitchReason.ConsoleDisconnect ExitAwicDiag by command");
                    ExitAwicCommand _command = new ExitAwicCommand();
                    _command.Source = "BRILEREL";
                    SendCommand(_command);
                }
            }
        }

        /// <summary>
        /// Builds the expected image path from the folder of the running executable. For an
        /// executable at C:\App\Tray.exe, LastIndexOf finds the last backslash, the folder is
        /// C:\App and the path becomes C:\App\ihvs\AWiCDiag.exe. Name and path are both handed to
        /// KillImageMatchPath.
        /// </summary>
        private void ExitAwicDiagWhenNoConnected()
        {
            string _processname = "AWiCDiag";

            string _pathc = Process.GetCurrentProcess().MainModule.FileName;
            string _pathdir = _pathc.Substring(0, _pathc.LastIndexOf("\\"));
            string _path = _pathdir + "\\ihvs\\" + _processname + ".exe";

            //if awic is running, try to kill it
            ProcessHanlde.KillImageMatchPath(_processname, _path);
        }

        private void OnApplicationDisposing(object sender, EventArgs e)
        {
            // Nothing is sent or killed unless ProcessHanlde reports the process session active;
            // in that case the branch follows the same two-way choice as the session switch
            // handler.
            if (ProcessHanlde.GetIsProcessSessionActive())
            {
                if (!IsAvailable)
                {
                    ExitAwicDiagWhenNoConnected();
                    Logging.Info("WirelessConfigurationProxy OnApplicationDisposing ExitAwicDiagWhenNoConnected");
                    return;
                }
                ExitAwicCommand _command = new ExitAwicCommand();
                _command.Source = "BRILEREL";
                SendCommand(_command);
                Logging.Info("AwicDiagProxy = ProcessHanlde.GetIsProcessSessionActive()");
            }
            else
            {
                Logging.Info("AwicDiagProxy ! ProcessHanlde.GetIsProcessSessionActive()");
            }
        }

        /// <summary>
        /// Public, so it can be called again. It replaces TroubleshootData with a new instance, so
        /// code still holding the old instance keeps seeing the old values.
        /// </summary>
        public void InitialData()
        {
            TroubleshootData = new TroubleshootAllData();
            IsCardIn = true;
        }

        public TroubleshootAllData TroubleshootData { get; set; }
        public bool IsAvailable
        {
            // Read live from the IPC state on every call with nothing cached, so a value checked
            // earlier can differ by the time a command is sent.
            get { return (Ipc.State == IpcState.Available); }
        }

        public bool IsCardIn { get; set; }

        public event EventHandler IsAvailbleChanged;
        /// <summary>
        /// Raised both when the card is reported out and on every IPC state change, so subscribers
        /// must read IsCardIn rather than assume it is false.
        /// </summary>
        public event EventHandler IsCardPlugOutChanged;
        private void RaiseIsAvailbleChanged()
        {
            if (IsAvailbleChanged != null)
                IsAvailbleChanged(this, EventArgs.Empty);
        }

        private void RaiseIsCardPlugOutChanged()
        {
            if (IsCardPlugOutChanged != null)
                IsCardPlugOutChanged(this, EventArgs.Empty);
        }

        #region WiFiInfor

        /// <summary>
        /// The public field and the WiFiInfor property share one object. onGetWifiInfo writes into
        /// its fields instead of replacing it, so it has to be assigned through WiFiInfor before a
        /// GetWifiInfoEvent is handled.
        /// </summary>
        public WiFiInformation _wiFiInfor;

        public WiFiInformation WiFiInfor
        {
            get { return _wiFiInfor; }
            set { _wiFiInfor = value; }
        }
        #endregion

        #region Override
        protected override IWirelessConfigurationProxy Context
        {
            // Handlers and the command filter receive this proxy as their context argument.
            get { return this; }
        }

        protected override void ConfigureCommandTransmitter()
        {
            CommandTransmitter.AddDataFilter(ConfigureMarkupCommand);
        }

        /// <summary>
        /// Sets Source to BRILEREL on each command given to this filter and returns true.
        /// </summary>
        private static bool ConfigureMarkupCommand(IMarkupCommand markupCommand, IWirelessConfigurationProxy proxy)
        {
            markupCommand.Source = "BRILEREL";

            return true;
        }

        /// <summary>
        /// Each handler's MarkupEventHandler attribute names the event type it casts its argument
        /// to; all nine handlers in the Event region are registered here.
        /// </summary>
        protected override void ConfigureEventProcessor()
        {
            EventProcessor.AddEventHandler(onUpdateAdapterlist);
            EventProcessor.AddEventHandler(OnUpdateAdapterProfiles);

            EventProcessor.AddEventHandler(onGetCurrentStatus);
            EventProcessor.AddEventHandler(onGetAdvancedStatus);
            EventProcessor.AddEventHandler(onStartTroubleshooting);
            EventProcessor.AddEventHandler(onGetDCStatistics);
            EventProcessor.AddEventHandler(onStopTest);
            EventProcessor.AddEventHandler(onGetWifiInfo);

            EventProcessor.AddEventHandler(onCardPlugOut);
        }

        /// <summary>
        /// Order matters: availability subscribers are told first, then IsCardIn is reset from
        /// IsAvailable before the card event fires, so its subscribers see the new value. When
        /// Available, five refresh requests go out (WiFi info is not among them) and their answers
        /// arrive later as events; otherwise ZeroSelf clears the shared troubleshoot data.
        /// </summary>
        protected override void OnIpcStateChanged(IIpc ipc)
        {
            RaiseIsAvailbleChanged();

            // Treats losing IPC as card out and regaining it as card in; this is the only place
            // that undoes a false set by onCardPlugOut.
            IsCardIn = IsAvailable;

            RaiseIsCardPlugOutChanged();

            Logging.Info("WirelessConfigurationProxy OnIpcStateChanged IsAvailable=" + IsAvailable.ToString() );

            if (IsAvailable)
            {
                GetAdapterlist();

                GetAdpaterProfiles();

                GetCurrentStatus();

                GetAdvancedStatus();

                GetDcStatistics();
            }
            else
            {
                TroubleshootData.ZeroSelf();
            }
        }
        #endregion

        #region IWirelessConfigurationProxy 实现 应用向driver发送事件
        /// <summary>
        /// Every outgoing command in this class passes through here. When IPC is not Available the
        /// command is logged and dropped, with no retry or queue.
        /// </summary>
        private void SendCommand(IMarkupCommand markupCommand)
        {
            if (IsAvailable)
            {
                Logging.Info("WirelessConfigurationProxy IsAvailable SendCommand =" + markupCommand.GetType().FullName);

                CommandTransmitter.SendData(markupCommand, this);
            }
            else
            {
                Logging.Info("WirelessConfigurationProxy not IsAvailable SendCommand=" + markupCommand.GetType().FullName);
            }
        }

        public void GetAdapterlist()
        {

            GetAdpaterListCommand _command = new GetAdpaterListCommand();
            _command.Source = "BRILEREL";

            SendCommand(_command);
        }

        public void GetAdpaterProfiles()
        {
            var _command = new GetAdpaterProfilesCommand();

            SendCommand(_command);
        }


        public void GetCurrentStatus()
        {
            var _command = new GetCurrentStatusCommand();
            _command.Source = "BRILEREL";

            SendCommand(_command);
        }
        
        public void GetAdvancedStatus()
        {
            var _command = new GetAdvancedStatusCommand();
            _command.Source = "BRILEREL";
            SendCommand(_command);
        }

        /// <summary>
        /// Clears earlier results and marks the run as Running before sending. Running stays set
        /// until onStopTest handles a StopTestEvent, even if the command was dropped because IPC
        /// was unavailable.
        /// </summary>
        public void StartTroubleshooting(TroubleshootProfile profile)
        {
            this.TroubleshootData.TroubleshootingData.Clear();
            this.TroubleshootData.TroubleshootingRun = TroubleShootingRunStaus.TroubleShootingRunning;

            var _command = new StartTroubleshootingCommand();

            _command.Parameter = profile;
            this.TroubleshootData.TroubleshootingRun = TroubleShootingRunStaus.TroubleShootingRunning;

            SendCommand(_command);
        }
        public void GetDcStatistics()
        {
            var _command = new GetDCStatisticsCommand();
            _command.Source = "BRILEREL";
            SendCommand(_command);
        }

        public void StopTest()
        {
            var _command = new StopTestCommand();
            _command.Source = "BRILEREL";

            SendCommand(_command);
        }

        public void GetWifiInfo()
        {
            var _command = new GetWifiInfoCommand();
            _command.Source = "BRILEREL";

            SendCommand(_command);
        }
        #endregion

        #region Event

        [MarkupEventHandler(typeof(GetAdapterlistEvent))]
        private void onUpdateAdapterlist(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            GetAdapterlistEvent _event = (GetAdapterlistEvent)markupEvent;

            string _adapterlist =_event.Parameter ;

            try 
            {
                if (!string.IsNullOrEmpty(_adapterlist))
                {
                    // Drops the last character of the parameter, so a 5-character string becomes
                    // its first 4 characters. Null or empty parameters are skipped, so Length - 1
                    // is never negative, and any exception is only logged.
                    this.TroubleshootData.AdapterName = _adapterlist.Substring(0, _adapterlist.Length - 1);
                }
            }
            catch (Exception e)
            {
                Logging.Info(e.Message);
            }
        }

        [MarkupEventHandler(typeof(GetAdapterProfilesEvent))]
        private void OnUpdateAdapterProfiles(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            GetAdapterProfilesEvent _event = (GetAdapterProfilesEvent)markupEvent;

            AdapterProfile[] _profiles = _event.Parameter;

            // A null array leaves the previous profiles in place; otherwise the existing
            // collection is emptied and refilled in place rather than replaced.
            if (_profiles == null)
            {
                return;
            }


            this.TroubleshootData._adapterProfiles.Clear();
            foreach (AdapterProfile p in _profiles)
            {
                this.TroubleshootData._adapterProfiles.Add(p);
            }
        }

        [MarkupEventHandler(typeof(GetCurrentStatusEvent))]
        private void onGetCurrentStatus(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            try
            {
                GetCurrentStatusEvent _event = (GetCurrentStatusEvent)markupEvent;

                CurrentStatus _cstatus = _event.Parameter;

                // A null status leaves CurrentStatusData unchanged. Auth type, MAC address and
                // network name are taken from the previous CurrentStatusData, which
                // onGetAdvancedStatus fills, so those three survive each replacement. If
                // CurrentStatusData is null, the NullReferenceException is caught and logged and
                // nothing is replaced.
                if (_cstatus != null)
                {
                    _cstatus.AuthType = this.TroubleshootData.CurrentStatusData.AuthType;
                    _cstatus.MacAddress = this.TroubleshootData.CurrentStatusData.MacAddress;
                    _cstatus.NetworkName = this.TroubleshootData.CurrentStatusData.NetworkName;
                    _cstatus._clearRadioStatusOnOff = false;

                    this.TroubleshootData.CurrentStatusData = _cstatus;
                }
            }
            catch (Exception e)
            {
                Logging.Info("onGetCurrentStatus exception=" + e.Message);
            }
        }

        [MarkupEventHandler(typeof(GetAdvancedStatusEvent))]
        private void onGetAdvancedStatus(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            try
            {
                Logging.Info(" begin onGetAdvancedStatus");

                GetAdvancedStatusEvent events = (GetAdvancedStatusEvent)markupEvent;

                Logging.Info(" pass onGetAdvancedStatus var events = (GetAdvancedStatusEvent)markupEvent;");
                
                Logging.Info(" onGetAdvancedStatus markupEvent=" + markupEvent.ToString());
                AdvancedStatus _advancedStatus = events.Parameter;
                // A null AdvancedStatus changes nothing. The null checks below only log; if
                // TroubleshootData is null, the assignment that follows throws and the catch logs
                // it.
                if (_advancedStatus == null)
                {
                    return;
                }

                Logging.Info(" pass onGetAdvancedStatus var advancedStatus = events.Parameter;");
                Logging.Info(" onGetAdvancedStatus advancedStatus=" + _advancedStatus.ToString());

                if (TroubleshootData == null)
                {
                    Logging.Info(" onGetAdvancedStatus this.TroubleshootData==null");
                }
                else
                {
                     Logging.Info(" onGetAdvancedStatus this.TroubleshootData!=null");

                    if (TroubleshootData.AdvancedStatusData == null)
                    {
                        Logging.Info(" onGetAdvancedStatus this.TroubleshootData.AdvancedStatusData==null");
                    }
                    else
                    {
                         Logging.Info(" onGetAdvancedStatus this.TroubleshootData.AdvancedStatusData!=null");
                    }

                    if (TroubleshootData.CurrentStatusData == null)
                    {
                        Logging.Info(" onGetAdvancedStatus this.TroubleshootData.CurrentStatusData==null");
                    }
                    else
                    {
                         Logging.Info(" onGetAdvancedStatus this.TroubleshootData.CurrentStatusData!=null");
                    }
                }
                this.TroubleshootData.AdvancedStatusData = _advancedStatus;
                Logging.Info(" pass onGetAdvancedStatus this.TroubleshootData.AdvancedStatusData = advancedStatus;");
                
                Logging.Info(" onGetAdvancedStatus this.TroubleshootData.AdvancedStatusData=" + TroubleshootData.AdvancedStatusData.ToString());

                //update current status data at the same!
                Logging.Info(" begin onGetAdvancedStatus this.TroubleshootData.CurrentStatusData.AuthType = advancedStatus.AuthType;");
                
                // Copies the three fields into the current status so that the next
                // onGetCurrentStatus, which reads them back from here, keeps them. This throws,
                // and is logged, if CurrentStatusData is null.
                TroubleshootData.CurrentStatusData.AuthType = _advancedStatus.AuthType;
                TroubleshootData.CurrentStatusData.MacAddress = _advancedStatus.MacAddress;
                TroubleshootData.CurrentStatusData.NetworkName = _advancedStatus.NetworkName;

                Logging.Info(" pass onGetAdvancedStatus this.TroubleshootData.CurrentStatusData.NetworkName = advancedStatus.NetworkName;");
                
                // These logs call ToString on the copied values, so a null MAC address or network
                // name throws after the data is already stored; the catch logs it and the stored
                // data stays updated.
                Logging.Info(" onGetAdvancedStatus this.TroubleshootData.CurrentStatusData.AuthType=" + TroubleshootData.CurrentStatusData.AuthType.ToString());
                Logging.Info(" onGetAdvancedStatus this.TroubleshootData.CurrentStatusData.MacAddress=" + TroubleshootData.CurrentStatusData.MacAddress.ToString());
                Logging.Info(" onGetAdvancedStatus this.TroubleshootData.CurrentStatusData.NetworkName=" + TroubleshootData.CurrentStatusData.NetworkName.ToString());
            }
            catch (Exception e)
            {
                Logging.Info("onGetAdvancedStatus exception=" + e.Message);
            }
        }

        [MarkupEventHandler(typeof(StartTroubleshootingEvent))]
        private void onStartTroubleshooting(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            StartTroubleshootingEvent _event = (StartTroubleshootingEvent)markupEvent;

            Troubleshooting _troubleshooting = _event.Parameter;
            // Results with null or empty text are dropped; the rest accumulate until
            // StartTroubleshooting clears the list.
            if (_troubleshooting == null || _troubleshooting.text == null || 0 == _troubleshooting.text.Length)
            {
                return;
            }

            this.TroubleshootData.TroubleshootingData.Add( _troubleshooting);
        }

        [MarkupEventHandler(typeof(GetDCStatisticsEvent))]
        private void onGetDCStatistics(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            GetDCStatisticsEvent _event = (GetDCStatisticsEvent)markupEvent;

            DiaDiagnostics _diaDiagnostics = _event.Parameter;

            // A null payload keeps the previous diagnostics; otherwise they are replaced whole.
            if (_diaDiagnostics == null)
            {
                return;
            }

            this.TroubleshootData.DiaDiagnosticsData = _diaDiagnostics;
        }

        [MarkupEventHandler(typeof(StopTestEvent))]
        private void onStopTest(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            // The payload is ignored; this is the only place in this class that marks a run
            // complete.
            this.TroubleshootData.TroubleshootingRun = TroubleShootingRunStaus.TroubleShootingComplete;
        }

        [MarkupEventHandler(typeof(CardPlugOutEvent))]
        private void onCardPlugOut(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            // Stays false until OnIpcStateChanged sets IsCardIn from IsAvailable.
            IsCardIn = false;

            Logging.Info("WirelessConfigurationProxy onCardPlugOut");

            RaiseIsCardPlugOutChanged();
        }

        [MarkupEventHandler(typeof(GetWifiInfoEvent))]
        private void onGetWifiInfo(IMarkupEvent markupEvent, IWirelessConfigurationProxy context)
        {
            GetWifiInfoEvent _event = (GetWifiInfoEvent)markupEvent;

            WifiInfo _wInfo = _event.Parameter;

            if (_wInfo == null)
            {
                return;
            }

            // Only chipset, location and channel are copied onto the existing WiFiInformation
            // object.
            _wiFiInfor.Chipset = _wInfo.Chipset;
            _wiFiInfor.Location = _wInfo.Loacation;
            _wiFiInfor.Channel = _wInfo.Channel;
        }
        #endregion  
    }
}
