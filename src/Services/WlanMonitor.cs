/*
 * Follows the first WLAN adapter the adapter manager reports and exposes its name, state, SSID,
 * signal quality and IP address as observable properties. It also offers commands to switch the
 * radio on or off and to toggle turning the radio off while a wired LAN is connected. Each radio
 * change is asynchronous: the request stores a one-shot handler in _task, detaches
 * OnAdapterPropertyChanged, and waits for the adapter's next RadioState change. The handler then
 * reattaches the normal handler and calls CompleteTask and RaiseRadioStateChanged. While _task is
 * set, every command reports it cannot execute. Settings.IsRadioEnabled holds the radio state to
 * restore, and the LAN option counts as on exactly while _lanConnectivityObserver exists.
 */
namespace Brilerel.WirelessConfiguration.Services
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using Atheros.Net;
    using Atheros.Toolkit;
    using Atheros.Toolkit.Win32;
    using Brilerel.Infrastructure;

    public sealed class WlanMonitor : ObservableObject, IWlanMonitor
    {
        readonly WlanAdapterManager _adapterManager = null;
        IWlanAdapter _adapter = null;
        LanConnectivityObserver _lanConnectivityObserver = null;

        readonly DelegateCommand<object> _radioOnCommand;
        readonly DelegateCommand<object> _radioOffCommand;
        readonly DelegateCommand<object> _enableDisableRadioCommand;
        readonly DelegateCommand<object> _enableDisableIsRadioOffWhenLanConnectedCommand;

        /// <summary>
        /// Null when idle. Holds a PropertyChangedEventHandler while a radio change awaits its
        /// RadioState event, and an Action when a LAN change arrived during that wait and must run
        /// after it.
        /// </summary>
        object _task = null;

        public WlanMonitor()
        {
            _adapterManager = new WlanAdapterManager();
            _adapterManager.AdaptersChanged += this.OnAdapterManagerAdaptersChanged;

            _radioOnCommand = new DelegateCommand<object>(this.RadioOn, this.CanRadioOn);
            _radioOffCommand = new DelegateCommand<object>(this.RadioOff, this.CanRadioOff);

            _enableDisableRadioCommand = new DelegateCommand<object>(this.EnableDisableRadio, this.CanEnableDisableRadio);
            _enableDisableIsRadioOffWhenLanConnectedCommand = new DelegateCommand<object>(this.EnableDisableIsRadioOffWhenLanConnected, this.CanEnableDisableIsRadioOffWhenLanConnected);

            // The commands are built first because ResetWlanAdapter may call
            // RaiseRadioStateChanged, which raises CanExecuteChanged on all four. With no
            // adapters, null is passed and the monitor starts empty.
            var activeAdapter = _adapterManager.Adapters.FirstOrDefault();
            this.ResetWlanAdapter(activeAdapter);
        }

        #region LanConnectivityObserver

        void OnLanConnectivityObserverIsConnectedChanged(object sender, EventArgs e)
        {
            if (!this.IsRadioOffWhenLanConnectedEnabled)
            {
                // This event is being sent by a closed LanConnectivityObserver
                return;
            }

            // Only one radio change may run at a time. Example: a radio-off request is pending
            // when the cable is unplugged. The Action replaces the handler in _task, so when
            // RadioState arrives CompleteTask sees a mismatch and runs the Action, and the update
            // then rolls the radio back. A later LAN change overwrites an earlier queued Action.
            if (_task == null)
            {
                this.UpdateRadioStateWhenIsRadioOffWhenLanConnectedEnabled();
            }
            else
            {
                // Once the current task is completed unconditionally update the radio controller.
                _task =
                    new Action(() =>
                    {
                        this.UpdateRadioStateWhenIsRadioOffWhenLanConnectedEnabled();
                    });
            }
        }

        #endregion

        #region Public

        #region IWlanMonitor Members

        public string AdapterName
        {
            get
            {
                if (_adapter == null)
                {
                    return null;
                }

                return _adapter.Description;
            }
        }

        public WlanState State
        {
            get
            {
                if (_adapter == null)
                {
                    return WlanState.Nil;
                }

                // A radio that is off wins over whatever association state the adapter reports.
                // Adapter states not listed, such as NotReady, map to Unknown.
                if (!this.IsRadioOn)
                {
                    return WlanState.RadioOff;
                }

                switch (_adapter.State)
                {
                    case WlanAdapterState.Associating:
                    case WlanAdapterState.Authenticating:
                        return WlanState.Connecting;
                    case WlanAdapterState.Connected:
                        return WlanState.Connected;
                    case WlanAdapterState.Disconnected:          
                        return WlanState.Disconnected;
                    case WlanAdapterState.Disconnecting:
                        return WlanState.Disconnecting;
                    default:
                        return WlanState.Unknown;
                }
            }
        }

        /// <summary>
        /// Reads the snapshot kept by UpdateConnectionAttributes, not the adapter directly, and
        /// gives 0 when there is none.
        /// </summary>
        public uint SignalQuality
        {
            get
            {
                if (_connectionAttributes == null)
                {
                    return 0;
                }

                return _connectionAttributes.AssociationAttributes.SignalQuality;
            }
        }

        public string Ssid
        {
            get
            {
                if (_connectionAttributes == null)
                {
                    return null;
                }

                // A stored snapshot whose state is Disconnected or NotReady yields no SSID, even
                // though its attributes are present.
                if (_connectionAttributes.State == WlanAdapterState.Disconnected || _connectionAttributes.State == WlanAdapterState.NotReady)
                {
                    return null;
                }

                return _connectionAttributes.AssociationAttributes.FriendlySsid;
            }
        }

        public IPAddress IPAddress
        {
            get
            {
                if (_adapter == null)
                {
                    return null;
                }

                return _adapter.IPAddress;
            }
        }



        public bool IsRadioOn
        {
            get
            {
                if (_adapter == null)
                {
                    return false;
                }

                WlanPhyRadioState radioState = _adapter.RadioState;
                if (radioState == null)
                {
                    
                    return false;
                }

                // Both switches must be On. A hardware switch set off with software On still reads
                // as off, and so does a missing RadioState.
                if (radioState.HardwareRadioState != Dot11RadioState.On || radioState.SoftwareRadioState != Dot11RadioState.On)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 连接到有线网络断开Wi-Fi
        /// </summary>
        public bool IsRadioOffWhenLanConnectedEnabled
        {
            get
            {
                return _lanConnectivityObserver != null;
            }
            // Enabling first stores the current radio state as the one to restore later, then
            // creates the observer and applies the LAN rule at once. Disabling detaches and
            // disposes the observer before rolling the radio back to that stored state, so the
            // getter already reads false during the rollback.
            private set
            {
                // Settings should be updated first in whatever case.
                Settings.IsRadioOffWhenLanConnectedEnabled = value;

                if (value)
                {
                    Settings.IsRadioEnabled = this.IsRadioOn;

                    _lanConnectivityObserver = new LanConnectivityObserver();
                    _lanConnectivityObserver.IsConnectedChanged += this.OnLanConnectivityObserverIsConnectedChanged;
                    this.UpdateRadioStateWhenIsRadioOffWhenLanConnectedEnabled();
                }
                else
                {
                    if (_lanConnectivityObserver != null)
                    {
                        _lanConnectivityObserver.IsConnectedChanged -= this.OnLanConnectivityObserverIsConnectedChanged;
                        _lanConnectivityObserver.Dispose();
                        _lanConnectivityObserver = null;
                    }

                    this.RollbackRadioStateWhenIsRadioOffWhenLanConnectedDisabled();
                }
            }
        }

        #region RadioOn

        public DelegateCommand<object> RadioOnCommand
        {
            get { return _radioOnCommand; }
        }

        /// <summary>
        /// Records the user's wish before the request. Later, when the completion handler turns the
        /// LAN option off, the resulting rollback finds radio and setting equal and does nothing.
        /// </summary>
        void RadioOn(object parameter)
        {
            Settings.IsRadioEnabled = true;

            PropertyChangedEventHandler completeHandler = null;
            completeHandler =
                (s, e) =>
                {
                    if (e.PropertyName != "RadioState")
                    {
                        return;
                    }

                    _adapter.PropertyChanged -= completeHandler;
                    _adapter.PropertyChanged += this.OnAdapterPropertyChanged;

                    // Turning the radio on by hand overrides the LAN rule, so the option is
                    // switched off. That disposes the observer, so CompleteTask then drops any
                    // queued LAN Action.
                    if (this.IsRadioOn)
                    {
                        this.IsRadioOffWhenLanConnectedEnabled = false;
                    }
                    // Overwrites the wish with the actual outcome, which stays off if the hardware
                    // switch blocks the radio.
                    Settings.IsRadioEnabled = this.IsRadioOn;

                    CompleteTask(completeHandler);
                    this.RaiseRadioStateChanged();
                };

            // The normal handler is detached first so OnAdapterPropertyChanged does not also react
            // to this RadioState change. _task is set before the request so every Can check
            // already reports busy.
            _adapter.PropertyChanged -= this.OnAdapterPropertyChanged;
            _adapter.PropertyChanged += completeHandler;
            _task = completeHandler;
            _adapter.SetRadioStateAsync(Dot11RadioState.On);
        }

        bool CanRadioOn(object parameter)
        {
            if (_adapter == null || _task != null)
            {
                return false;
            }
            if (IsRadioOn)
            {
                return false;
            }

            // As in the other Can checks, any console flag other than true requires write access
            // to the adapter's radio-state setting.
            if (TerminalServices.IsCurrentProcessConsoleSession != true)
            {
                var access = _adapter.GetSecuritySettings(WlanSecurableObject.AdapterRadioStateSetting);
                if (access != WlanGrantedAccess.WriteAccess)
                {
                    return false;
                }
            }
           

            return true;
        }
        #endregion       
              



        #region RadioOff

        public DelegateCommand<object> RadioOffCommand
        {
            get { return _radioOffCommand; }
        }

        void RadioOff(object parameter)
        {
            Settings.IsRadioEnabled = false;

            PropertyChangedEventHandler completeHandler = null;
            completeHandler =
                (s, e) =>
                {
                    if (e.PropertyName != "RadioState")
                    {
                        return;
                    }

                    _adapter.PropertyChanged -= completeHandler;
                    _adapter.PropertyChanged += this.OnAdapterPropertyChanged;
                    // Stores the outcome, not the request, so a switch-off that did not take
                    // effect leaves the setting matching the radio.
                    Settings.IsRadioEnabled = this.IsRadioOn;

                    CompleteTask(completeHandler);
                    this.RaiseRadioStateChanged();
                };

            _adapter.PropertyChanged -= this.OnAdapterPropertyChanged;
            _adapter.PropertyChanged += completeHandler;
            _task = completeHandler;
            _adapter.SetRadioStateAsync(Dot11RadioState.Off);
        }

        bool CanRadioOff(object parameter)
        {
            if (_adapter == null || _task != null)
            {
                return false;
            }

            if (!this.IsRadioOn)
            {
                return false;
            }

            if (TerminalServices.IsCurrentProcessConsoleSession != true)
            {
                var access = _adapter.GetSecuritySettings(WlanSecurableObject.AdapterRadioStateSetting);
                if (access != WlanGrantedAccess.WriteAccess)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region EnableDisableRadio

        public DelegateCommand<object> EnableDisableRadioCommand
        {
            get { return _enableDisableRadioCommand; }
        }

        void EnableDisableRadio(object parameter)
        {
            if (this.IsRadioOn)
            {
                this.RadioOff(parameter);
            }
            else
            {
                this.RadioOn(parameter);
            }
        }

        /// <summary>
        /// Unlike CanRadioOn and CanRadioOff, it ignores the current radio state, since either
        /// direction is a valid toggle.
        /// </summary>
        bool CanEnableDisableRadio(object parameter)
        {
            if (_adapter == null || _task != null)
            {
                return false;
            }

            if (TerminalServices.IsCurrentProcessConsoleSession != true)
            {
                var access = _adapter.GetSecuritySettings(WlanSecurableObject.AdapterRadioStateSetting);
                if (access != WlanGrantedAccess.WriteAccess)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region EnableDisableIsRadioOffWhenLanConnected

        public DelegateCommand<object> EnableDisableIsRadioOffWhenLanConnectedCommand
        {
            get { return _enableDisableIsRadioOffWhenLanConnectedCommand; }
        }

        void EnableDisableIsRadioOffWhenLanConnected(object parameter)
        {
            // Repeats the CanExecute guard because Execute can be called without it; the property
            // setter does the actual work.
            if (_adapter == null || _task != null)
            {
                return;
            }

            this.IsRadioOffWhenLanConnectedEnabled = !this.IsRadioOffWhenLanConnectedEnabled;
        }

        bool CanEnableDisableIsRadioOffWhenLanConnected(object parameter)
        {
            if (_adapter == null || _task != null)
            {
                return false;
            }

            if (TerminalServices.IsCurrentProcessConsoleSession != true)
            {
                var access = _adapter.GetSecuritySettings(WlanSecurableObject.AdapterRadioStateSetting);
                if (access != WlanGrantedAccess.WriteAccess)
                {
                    return false;
                }
            }
            
            return true;
        }


        /// <summary>
        /// Handles three cases. LAN up with the radio on switches the radio off. LAN down restores
        /// the stored radio state. LAN up with the radio already off needs no request: it only
        /// clears a pending _task and refreshes the commands.
        /// </summary>
        void UpdateRadioStateWhenIsRadioOffWhenLanConnectedEnabled()
        {
            if (_lanConnectivityObserver.IsConnected && this.IsRadioOn)
            {
                _adapter.PropertyChanged -= this.OnAdapterPropertyChanged;

                PropertyChangedEventHandler completeHandler = null;
                completeHandler =
                    (s, e) =>
                    {
                        if (e.PropertyName != "RadioState")
                        {
                            return;
                        }

                        _adapter.PropertyChanged -= completeHandler;
                        _adapter.PropertyChanged += this.OnAdapterPropertyChanged;

                        // If the radio is on after the change, the switch-off did not hold, so the
                        // option is dropped, along with the rollback its setter performs.
                        if (this.IsRadioOn)
                        {
                            this.IsRadioOffWhenLanConnectedEnabled = false;
                        }

                        CompleteTask(completeHandler);
                        this.RaiseRadioStateChanged();
                    };

                _adapter.PropertyChanged -= this.OnAdapterPropertyChanged;
                _adapter.PropertyChanged += completeHandler;
                _task = completeHandler;
                _adapter.SetRadioStateAsync(Dot11RadioState.Off);
                // Raised right away so the commands turn disabled while the request is in flight.
                this.RaiseRadioStateChanged();
            }
            else if (!_lanConnectivityObserver.IsConnected)
            {
                this.RollbackRadioStateWhenIsRadioOffWhenLanConnectedDisabled();
            }
            else // Lan is connected and this.IsRadioOn == false
            {
                if (_task != null)
                {
                    _task = null;
                    this.RaiseRadioStateChanged();
                }
            }
        }

        void RollbackRadioStateWhenIsRadioOffWhenLanConnectedDisabled()
        {
            // Nothing to restore when the radio already matches Settings.IsRadioEnabled
            if (this.IsRadioOn == Settings.IsRadioEnabled)
            {
                return;
            }

            // Example: the option was enabled with the radio on, so true was stored, and then LAN
            // connectivity turned the radio off. On disable or unplug, IsRadioOn (false) differs
            // from true, so On is requested.
            var newState = Settings.IsRadioEnabled ? Dot11RadioState.On : Dot11RadioState.Off;

            PropertyChangedEventHandler completeHandler = null;
            completeHandler =
                (s, e) =>
                {
                    if (e.PropertyName != "RadioState")
                    {
                        return;
                    }

                    _adapter.PropertyChanged -= completeHandler;
                    _adapter.PropertyChanged += this.OnAdapterPropertyChanged;

                    this.CompleteTask(completeHandler);
                    this.RaiseRadioStateChanged();
                };
            this._adapter.PropertyChanged -= this.OnAdapterPropertyChanged;
            this._adapter.PropertyChanged += completeHandler;
            _task = completeHandler;
            _adapter.SetRadioStateAsync(newState);
            this.RaiseRadioStateChanged();
        }

        #endregion
        #endregion
        #endregion


        #region Private

        /// <summary>
        /// A match means no LAN change came in during the wait. Otherwise _task holds the queued
        /// Action. It is cleared before being run so the Action can start a new task, and it is
        /// dropped if the option was turned off in the meantime.
        /// </summary>
        void CompleteTask(object completeHandler)
        {
            if (_task == completeHandler)
            {
                _task = null;
            }
            else
            {
                //This must be the scheduled action.
                var newTask = _task as Action;
                _task = null;
                if (this.IsRadioOffWhenLanConnectedEnabled)
                {
                    newTask();
                }
            }
        }

        /// <summary>
        /// Refreshes CanExecute on every command along with IsRadioOn and the option property, so
        /// bindings see both the new radio state and the end of the busy state.
        /// </summary>
        void RaiseRadioStateChanged()
        {
            this.RadioOnCommand.RaiseCanExecuteChanged();
            this.RadioOffCommand.RaiseCanExecuteChanged();
            this.EnableDisableRadioCommand.RaiseCanExecuteChanged();

            this.RaisePropertyChanged("IsRadioOn");
            this.RaisePropertyChanged("IsRadioOffWhenLanConnectedEnabled");
            this.EnableDisableIsRadioOffWhenLanConnectedCommand.RaiseCanExecuteChanged();
        }

        void OnAdapterManagerAdaptersChanged(object sender, WlanAdpaterChangedEventArgs e)
        {
            var adapterManager = (WlanAdapterManager)sender;
            var activeAdapter = adapterManager.Adapters.FirstOrDefault(); // Don't know which one is currently active.
            // Any change to the adapter list re-selects the first adapter; ResetWlanAdapter
            // ignores the call when it is the same object.
            this.ResetWlanAdapter(activeAdapter);
        }

        void ResetWlanAdapter(IWlanAdapter adapter)
        {
            if (_adapter == adapter)
            {
                return;
            }

            if (_adapter != null)
            {
                _adapter.PropertyChanged -= this.OnAdapterPropertyChanged;
            }

            // The observer follows the adapter: released here, made anew below when the option is on.
            if (_lanConnectivityObserver != null)
            {
                _lanConnectivityObserver.IsConnectedChanged -= this.OnLanConnectivityObserverIsConnectedChanged;
                _lanConnectivityObserver.Dispose();
                _lanConnectivityObserver = null;
            }

            _adapter = adapter;
            if (_adapter != null)
            {
                _adapter.PropertyChanged += this.OnAdapterPropertyChanged;

              

                // The persisted option decides whether an observer is recreated for the new
                // adapter. Without it, the new adapter's current radio state becomes the stored
                // one.
                if (Settings.IsRadioOffWhenLanConnectedEnabled)
                {
                    _lanConnectivityObserver = new LanConnectivityObserver();
                    _lanConnectivityObserver.IsConnectedChanged += this.OnLanConnectivityObserverIsConnectedChanged;
                    this.UpdateRadioStateWhenIsRadioOffWhenLanConnectedEnabled();
                }
                else
                {
                    Settings.IsRadioEnabled = this.IsRadioOn;
                }
               
                this.UpdateConnectionAttributes(_adapter.ConnectionAttributes);
               
            }
            else
            {
               
              
                // With no adapter every Can check fails, so the commands are refreshed to show
                // that.
                this.UpdateConnectionAttributes(null);


                 
               
                this.RaiseRadioStateChanged();
            }

            // Raised on both paths, since each of these properties reads from _adapter or the
            // snapshot.
            this.RaisePropertyChanged("AdapterName", "State", "Ssid", "SignalQuality", "IPAddress");
        }

        WlanConnectionAttributes _connectionAttributes = null;

        /// <summary>
        /// SignalQuality and Ssid read only this snapshot, which is refreshed when the adapter
        /// raises ConnectionAttributes.
        /// </summary>
        void UpdateConnectionAttributes(WlanConnectionAttributes connectionAttributes)
        {
            _connectionAttributes = connectionAttributes;

            this.RaisePropertyChanged("SignalQuality");
            this.RaisePropertyChanged("Ssid");
        }

        void OnAdapterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles radio changes made outside a pending task, such as a hardware switch. The
            // actual state becomes the stored one, and if the radio came on while the LAN option
            // was on, the option is turned off. Its rollback then finds both values equal and does
            // nothing.
            if (e.PropertyName == "RadioState")
            {
                this.RaisePropertyChanged("IsRadioOn");
                this.RadioOnCommand.RaiseCanExecuteChanged();
                this.RadioOffCommand.RaiseCanExecuteChanged();

                Settings.IsRadioEnabled = this.IsRadioOn;
                if (this.IsRadioOn && this.IsRadioOffWhenLanConnectedEnabled)
                {
                    this.IsRadioOffWhenLanConnectedEnabled = false;
                }

                Logging.Info("WlanMonitor.OnAdapterPropertyChanged -> IsRadioOn = {0}, IsRadioEnabled = {1}, IsRadioOffWhenLanConnectedEnabled = {2}.", IsRadioOn, Settings.IsRadioEnabled, this.IsRadioOffWhenLanConnectedEnabled);
                this.RaiseRadioStateChanged();
            }
            else if (e.PropertyName == "ConnectionAttributes")
            {
                this.UpdateConnectionAttributes(_adapter != null ? _adapter.ConnectionAttributes : null);
            }
            else if (e.PropertyName == "State")
            {
                this.RaisePropertyChanged("State");
            }
            else if (e.PropertyName == "IPAddress")
            {
                this.RaisePropertyChanged("IPAddress");
            }

            
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Releases the adapter manager and any LAN observer, so no further adapter or
            // connectivity events drive radio changes through the observer.
            _adapterManager.Dispose();

            if (_lanConnectivityObserver != null)
            {
                _lanConnectivityObserver.Dispose();
                _lanConnectivityObserver = null;
            }
        }

        #endregion
    }
}
