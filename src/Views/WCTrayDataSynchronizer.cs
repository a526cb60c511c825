/*
 * Keeps the tray data service in step with the WLAN monitor. While the monitor is connected, the
 * monitor itself is registered as a tray activity, and one indication sums up a connection, an
 * unknown state or the radio being off. The constructor subscribes to the monitor and syncs once;
 * after that, PropertyChanged for State, Ssid, IsRadioOn and IPAddress drives UpdateActivity or
 * UpdateIndication. Both methods keep the item they last added and swap it only when the reference
 * changes. Unload detaches from the monitor but leaves any added activity or indication in place.
 */
namespace Brilerel.WirelessConfiguration.Views
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Net;
    using Atheros.Toolkit;
    using Brilerel.Infrastructure;
    using Brilerel.WirelessConfiguration.Services;

    #endregion // Using Directives

    public class WCTrayDataSynchronizer : IUnloadable
    {
        #region Private Fields

        /// <summary>
        /// Holds the monitor while it is connected and null otherwise; it is compared by reference
        /// to detect a change.
        /// </summary>
        private object _activity;
        /// <summary>
        /// The indication currently added to the tray service, or null; RemoveIndication is given
        /// this same instance.
        /// </summary>
        private Indication _indication;

        #endregion // Private Fields

        #region Construction

        //
        // c'tor
        //
        public WCTrayDataSynchronizer()
        {
            var wlanMonitor = ServiceLocator.GetInstance<IWlanMonitor>();
            wlanMonitor.PropertyChanged += OnWlanMonitorPropertyChanged;

            // The initial sync runs after subscribing, so the tray reflects the state at
            // construction time.
            UpdateActivity(wlanMonitor);
            UpdateIndication(wlanMonitor);
        }

        #endregion // Construction

        #region Private Methods

        private void OnWlanMonitorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A State change goes only to UpdateActivity, which also refreshes the indication
            // whenever the activity flips.
            if (e.PropertyName == "State")
            {
                this.UpdateActivity((IWlanMonitor)sender);
            }
            else if (e.PropertyName == "Ssid" || e.PropertyName == "IsRadioOn" || e.PropertyName == "IPAddress")
            {
                this.UpdateIndication((IWlanMonitor)sender);
            }
        }

        private void UpdateActivity(IWlanMonitor wlanMonitor)
        {
            var trayDataService = ServiceLocator.GetInstance<ITrayDataService>(null);

            // When no tray service is available, nothing is tracked and _activity is left as it
            // was.
            if (trayDataService != null)
            {
                object activity = wlanMonitor.State == Brilerel.WirelessConfiguration.Services.WlanState.Connected ? wlanMonitor : null;

                // Acts only on a change between connected and not connected; repeated State events
                // in the same condition do nothing.
                if (_activity != activity)
                {
                    if (_activity != null)
                    {
                        trayDataService.RemoveActivity(_activity);
                    }

                    _activity = activity;

                    if (_activity != null)
                    {
                        trayDataService.AddActivity(_activity);
                    }

                    // The indication depends on State too, so it is rebuilt whenever the activity
                    // changes.
                    this.UpdateIndication(wlanMonitor);
                }
            }
        }

        private void UpdateIndication(IWlanMonitor wlanMonitor)
        {
            Indication indication = null;

            // The checks run in order: connected wins, then the Nil state, then radio off. Any
            // other state leaves indication null, which removes the current one.
            if (wlanMonitor.State == Brilerel.WirelessConfiguration.Services.WlanState.Connected)
            {
                IndicationCategory category = IndicationCategory.Connected;

                // A connected adapter whose IP is missing, link-local, broadcast or all zeros is
                // shown as a warning instead of as connected.
                if (!wlanMonitor.IPAddress.ValidateIPAddress())
                {
                    category = IndicationCategory.Warning;
                    Logging.Warn("WCTrayDataSynchronizer.UpdateIndication -> Invalid IPAddress: {0}", wlanMonitor.IPAddress);
                }

                indication = new Indication(
                    category,
                    ResourceManager.GetLocalizationString("WirelessConfiguration/WCNavigationItemLabel"),
                    wlanMonitor.Ssid);
            }
            else if (wlanMonitor.State == Brilerel.WirelessConfiguration.Services.WlanState.Nil)
            {
                indication = new Indication(
                    IndicationCategory.Error,
                    ResourceManager.GetLocalizationString("WirelessConfiguration/WCNavigationItemLabel"),
                    ResourceManager.GetLocalizationString("WirelessConfiguration/WCMainUnKownSate"));
            }
            else if (!wlanMonitor.IsRadioOn)
            {
                indication = new Indication(
                    IndicationCategory.Error,
                    ResourceManager.GetLocalizationString("WirelessConfiguration/WCNavigationItemLabel"),
                    ResourceManager.GetLocalizationString("WirelessConfiguration/WCTrayInfoRadioOff"));
            }

            // A new Indication object is built on every call, so unless both are null the old one
            // is always removed and the new one added.
            if (_indication != indication)
            {
                var trayDataService = ServiceLocator.GetInstance<ITrayDataService>();

                if (_indication != null)
                {
                    trayDataService.RemoveIndication(_indication);
                }

                _indication = indication;

                if (_indication != null)
                {
                    trayDataService.AddIndication(_indication);
                }
            }
        }

        #endregion // Private Methods

        /// <summary>
        /// Only unsubscribes. Any activity or indication already added stays with the tray service.
        /// </summary>
        public void Unload()
        {
            var wlanMonitor = ServiceLocator.GetInstance<IWlanMonitor>();
            wlanMonitor.PropertyChanged -= OnWlanMonitorPropertyChanged;
        }
    }

    internal static class FriendlyIPAddressExtensions
    {
        /// <summary>
        /// A null IPAddress is passed on as a null string, so it validates as false.
        /// </summary>
        public static bool ValidateIPAddress(this IPAddress ipAddress)
        {
            return ValidateIPAddress(ipAddress != null ? ipAddress.ToString() : null);
        }

        public static bool ValidateIPAddress(this string ipAddress)
        {
            return !(string.IsNullOrEmpty(ipAddress) ||
                    ipAddress.StartsWith("169.254") ||
                    ipAddress == "255.255.255.255" ||
                    ipAddress == "0.0.0.0");
        }
    }
}
