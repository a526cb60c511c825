/*
 * Declares the connection states a Wi-Fi monitor reports and the monitor's contract. It has
 * read-only adapter, state, SSID, signal, address and radio values, change notification, four
 * commands a view can bind to for the radio, and Dispose, which the module's Unload calls.
 */
namespace Brilerel.WirelessConfiguration.Services
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using Atheros.Toolkit;

    public enum WlanState
    {
        Nil,
        RadioOff,
        Connecting,
        Connected,
        Disconnected,
        Disconnecting,
        Unknown,
    }

    public interface IWlanMonitor : INotifyPropertyChanged, IDisposable
    {
        string AdapterName { get; }

        WlanState State { get; }

        string Ssid { get; }

        uint SignalQuality { get; }

        IPAddress IPAddress { get; }

        bool IsRadioOn { get; }

        bool IsRadioOffWhenLanConnectedEnabled { get; }

        DelegateCommand<object> RadioOnCommand { get; }

        DelegateCommand<object> RadioOffCommand { get; }

        DelegateCommand<object> EnableDisableRadioCommand { get; }

        DelegateCommand<object> EnableDisableIsRadioOffWhenLanConnectedCommand { get; }
    }
}
