/*
 * Exposes the WLAN monitor's adapter name, state, SSID, radio flags and a bar count made from
 * signal quality to the synopsis view, along with the machine name. The monitor is fetched once
 * from the service locator, and every property reads straight through to it, so no copies go
 * stale. While the view is shown, the view model re-raises the monitor's change events under its
 * own property names and exposes the monitor's two commands. Leaving the view clears both commands
 * and unsubscribes, so each OnNavigatedTo must be paired with an OnNavigatedFrom.
 */
namespace Brilerel.WirelessConfiguration.Views
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using Atheros.Toolkit;
    using Atheros.Toolkit.Navigability;
    using Brilerel.WirelessConfiguration.Services;

    #endregion // Using Directives

    // <summary>
    /// View model for the WCSynopsisView.
    /// </summary>
    public sealed class WCSynopsisViewModel2 : ObservableObject, INavigationAware
    {
        #region Private Fields

        private readonly IWlanMonitor _wlanMonitor;
        private DelegateCommand<object> _enableDisableRadioCommand;

        #endregion // Private Fields

        #region Construction

        //
        // c'tor
        //
        public WCSynopsisViewModel2()
        {
            // Resolved in the constructor, so the monitor must be registered before the view model
            // is created.
            _wlanMonitor = ServiceLocator.GetInstance<IWlanMonitor>();
        }

        #endregion // Construction

        #region Public Properties

        public string ComputerName
        {
            get { return Environment.MachineName; }
        }

        public string AdapterName
        {
            get { return _wlanMonitor.AdapterName; }
        }

        public Brilerel.WirelessConfiguration.Services.WlanState State
        {
            get { return _wlanMonitor.State; }
        }

        public string Ssid
        {
            get { return _wlanMonitor.Ssid; }
        }

        /// <summary>
        /// Rounds signal quality up to steps of 20: 0 gives 0, 1 and 20 give 1, 21 gives 2, and 100
        /// gives (100 + 19) / 20 = 5.
        /// </summary>
        public uint Rssi
        {
            get { return (_wlanMonitor.SignalQuality + 19) / 20; }
        }

        public bool IsRadioOn
        {
            get { return _wlanMonitor.IsRadioOn; }
        }

        public bool IsRadioOffWhenLanConnectedEnabled
        {
            get { return _wlanMonitor.IsRadioOffWhenLanConnectedEnabled; }
        }
        #endregion // Public Properties

        #region Commands

        public DelegateCommand<object> EnableDisableRadioCommand
        {
            get { return _enableDisableRadioCommand; }
            // The private setter raises a change only when the reference differs, so re-setting
            // the same command is silent.
            private set
            {
                if (_enableDisableRadioCommand != value)
                {
                    _enableDisableRadioCommand = value;
                    RaisePropertyChanged("EnableDisableRadioCommand");
                }
            }
        }
        public DelegateCommand<object> _enableDisableIsRadioOffWhenLanConnectedCommand;

        public DelegateCommand<object> EnableDisableIsRadioOffWhenLanConnectedCommand
        {
            get { return _enableDisableIsRadioOffWhenLanConnectedCommand; }
            private set
            {
                if (_enableDisableIsRadioOffWhenLanConnectedCommand != value)
                {
                    _enableDisableIsRadioOffWhenLanConnectedCommand = value;
                    RaisePropertyChanged("EnableDisableIsRadioOffWhenLanConnectedCommand");
                }
            }
        }

        #endregion // Commands

        #region INavigationAware Implementation

        /// <summary>
        /// Subscribes first so no monitor change is missed, then takes the monitor's commands, and
        /// raises a change notification last, once everything is in place.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _wlanMonitor.PropertyChanged += OnWlanMonitorPropertyChanged;

            this.EnableDisableRadioCommand = _wlanMonitor.EnableDisableRadioCommand;
            this.EnableDisableIsRadioOffWhenLanConnectedCommand = _wlanMonitor.EnableDisableIsRadioOffWhenLanConnectedCommand;
            this.RaisePropertyChanged();
        }

        /// <summary>
        /// Undoes OnNavigatedTo. Unsubscribing stops the monitor from raising events into an
        /// inactive view model and from keeping it reachable.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            this.EnableDisableIsRadioOffWhenLanConnectedCommand = null;
            this.EnableDisableRadioCommand = null;
            _wlanMonitor.PropertyChanged -= OnWlanMonitorPropertyChanged;
        }

        #endregion // INavigationAware Implementation

        #region Event Handlers

        private void OnWlanMonitorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rssi is derived from SignalQuality, so that change is renamed. Every other name is
            // forwarded unchanged, which relies on this class using the monitor's property names.
            if (e.PropertyName == "SignalQuality")
            {
                RaisePropertyChanged("Rssi");
            }
            else
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }

        #endregion // Event Handlers
    }
}
