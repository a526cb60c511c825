// Stand-in for Atheros.Net, the maker's library over Windows' Native Wifi, and for the Wi-Fi device and the wired LAN
// behind it. A host or a test plugs WlanAdapter objects in and out, sets their state, and plugs the LAN cable.
namespace Atheros.Net
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Threading;

    public enum WlanAdapterState
    {
        NotReady,
        Connected,
        Disconnecting,
        Disconnected,
        Associating,
        Authenticating,
    }

    public enum Dot11RadioState
    {
        Unknown,
        On,
        Off,
    }

    public enum WlanSecurableObject
    {
        AdapterRadioStateSetting,
    }

    public enum WlanGrantedAccess
    {
        ReadAccess,
        WriteAccess,
    }

    public sealed class WlanPhyRadioState
    {
        public WlanPhyRadioState(Dot11RadioState softwareRadioState, Dot11RadioState hardwareRadioState)
        {
            this.SoftwareRadioState = softwareRadioState;
            this.HardwareRadioState = hardwareRadioState;
        }

        public Dot11RadioState SoftwareRadioState { get; private set; }

        public Dot11RadioState HardwareRadioState { get; private set; }
    }

    public sealed class WlanAssociationAttributes
    {
        public WlanAssociationAttributes(string friendlySsid, uint signalQuality)
        {
            this.FriendlySsid = friendlySsid;
            this.SignalQuality = signalQuality;
        }

        public string FriendlySsid { get; private set; }

        public uint SignalQuality { get; private set; }
    }

    public sealed class WlanConnectionAttributes
    {
        public WlanConnectionAttributes(WlanAdapterState state, WlanAssociationAttributes associationAttributes)
        {
            this.State = state;
            this.AssociationAttributes = associationAttributes;
        }

        public WlanAdapterState State { get; private set; }

        public WlanAssociationAttributes AssociationAttributes { get; private set; }
    }

    public interface IWlanAdapter : INotifyPropertyChanged
    {
        string Description { get; }

        WlanAdapterState State { get; }

        WlanPhyRadioState RadioState { get; }

        IPAddress IPAddress { get; }

        WlanConnectionAttributes ConnectionAttributes { get; }

        WlanGrantedAccess GetSecuritySettings(WlanSecurableObject securableObject);

        void SetRadioStateAsync(Dot11RadioState radioState);
    }

    /// <summary>A stand-in Wi-Fi adapter whose radio, connection and address a host or a test sets.</summary>
    public sealed class WlanAdapter : IWlanAdapter
    {
        WlanAdapterState _state = WlanAdapterState.Disconnected;
        Dot11RadioState _softwareRadioState = Dot11RadioState.On;
        Dot11RadioState _hardwareRadioState = Dot11RadioState.On;
        string _ssid;
        uint _signalQuality;
        IPAddress _ipAddress;

        public WlanAdapter(string description)
        {
            this.Description = description;
            this.RadioStateAccess = WlanGrantedAccess.WriteAccess;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Description { get; private set; }

        public WlanAdapterState State
        {
            get { return _state; }
            set
            {
                _state = value;
                this.Raise("State", "ConnectionAttributes");
            }
        }

        public WlanPhyRadioState RadioState
        {
            get { return new WlanPhyRadioState(_softwareRadioState, _hardwareRadioState); }
        }

        /// <summary>The hardware radio switch.</summary>
        public Dot11RadioState HardwareRadioState
        {
            get { return _hardwareRadioState; }
            set
            {
                _hardwareRadioState = value;
                this.Raise("RadioState");
                this.FollowRadio();
            }
        }

        public IPAddress IPAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                this.Raise("IPAddress");
            }
        }

        public WlanConnectionAttributes ConnectionAttributes
        {
            get { return new WlanConnectionAttributes(_state, new WlanAssociationAttributes(_ssid, _signalQuality)); }
        }

        /// <summary>What GetSecuritySettings grants on the radio state; write access unless a test sets less.</summary>
        public WlanGrantedAccess RadioStateAccess { get; set; }

        /// <summary>Connects to the network, as far as the radio lets it; the adapter reconnects to it when the radio comes on.</summary>
        public void Connect(string ssid, uint signalQuality)
        {
            _ssid = ssid;
            this.SignalQuality = signalQuality;
            this.FollowRadio();
        }

        public uint SignalQuality
        {
            get { return _signalQuality; }
            set
            {
                _signalQuality = value;
                this.Raise("ConnectionAttributes");
            }
        }

        public WlanGrantedAccess GetSecuritySettings(WlanSecurableObject securableObject)
        {
            return this.RadioStateAccess;
        }

        /// <summary>
        /// Switches the software radio and raises "RadioState" when done: posted to the SynchronizationContext of the
        /// caller when there is one, else before it returns.
        /// </summary>
        public void SetRadioStateAsync(Dot11RadioState radioState)
        {
            SendOrPostCallback complete = _ =>
            {
                _softwareRadioState = radioState;
                this.Raise("RadioState");
                this.FollowRadio();
            };

            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(complete, null);
            }
            else
            {
                complete(null);
            }
        }

        void FollowRadio()
        {
            var isRadioOn = _softwareRadioState == Dot11RadioState.On && _hardwareRadioState == Dot11RadioState.On;
            var state = isRadioOn && _ssid != null ? WlanAdapterState.Connected : WlanAdapterState.Disconnected;
            if (state != _state)
            {
                this.State = state;
            }
        }

        void Raise(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }

    public sealed class WlanAdpaterChangedEventArgs : EventArgs
    {
    }

    /// <summary>Lists the stand-in's adapters, which a host or a test plugs in and removes.</summary>
    public sealed class WlanAdapterManager : IDisposable
    {
        static readonly List<IWlanAdapter> _plugged = new List<IWlanAdapter>();
        static event EventHandler Plugged;

        public WlanAdapterManager()
        {
            Plugged += this.OnPlugged;
        }

        public event EventHandler<WlanAdpaterChangedEventArgs> AdaptersChanged;

        public IEnumerable<IWlanAdapter> Adapters
        {
            get
            {
                lock (_plugged)
                {
                    return _plugged.ToArray();
                }
            }
        }

        public static void Plug(IWlanAdapter adapter)
        {
            lock (_plugged)
            {
                _plugged.Add(adapter);
            }

            Plugged?.Invoke(null, EventArgs.Empty);
        }

        public static void Unplug(IWlanAdapter adapter)
        {
            lock (_plugged)
            {
                _plugged.Remove(adapter);
            }

            Plugged?.Invoke(null, EventArgs.Empty);
        }

        void OnPlugged(object sender, EventArgs e)
        {
            this.AdaptersChanged?.Invoke(this, new WlanAdpaterChangedEventArgs());
        }

        public void Dispose()
        {
            Plugged -= this.OnPlugged;
        }
    }

    /// <summary>Reports the stand-in's LAN cable, which a host or a test plugs and unplugs.</summary>
    public sealed class LanConnectivityObserver : IDisposable
    {
        static bool _isCablePlugged;
        static event EventHandler CableChanged;

        public LanConnectivityObserver()
        {
            CableChanged += this.OnCableChanged;
        }

        public event EventHandler IsConnectedChanged;

        public bool IsConnected
        {
            get { return _isCablePlugged; }
        }

        public static bool IsCablePlugged
        {
            get { return _isCablePlugged; }
            set
            {
                if (_isCablePlugged != value)
                {
                    _isCablePlugged = value;
                    CableChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        void OnCableChanged(object sender, EventArgs e)
        {
            this.IsConnectedChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            CableChanged -= this.OnCableChanged;
        }
    }
}
