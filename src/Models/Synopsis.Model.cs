/*
 * Holds the wireless adapter summary that a view binds to: adapter name, connection state, IPv4
 * and IPv6 addresses, SSID, signal level and the hardware and software radio states. Most setters
 * store a value only when it differs and then raise a change notification. Several also raise
 * notifications for the read-only properties computed from them, such as IsRadioOn,
 * IsCanRadioAction and Rssi_0 to Rssi_5, and call RaiseBtn so the radio on and off commands
 * re-query whether they can run. The ConnectionState setter derives four button flags from the
 * state. Writing IsRadioOn stores nothing; it hands the requested value to SetRadioStateAction
 * subscribers.
 */
namespace Brilerel.WirelessConfiguration.Models
{
	using System;

	using Brilerel.WirelessConfiguration.Services;
	using Atheros.Toolkit;
	using Atheros.Remoting;
	using Logging = Brilerel.Infrastructure.Logging;

	public class Synopsis : ObservableObject
	{
		#region private field

		private string _adapterName = null;
		/// <summary>
		/// Starts at Unknown. The flag fields at the end of the class start at the same values the
		/// default branch of the ConnectionState setter would give, so the flags agree with the
		/// state before any assignment.
		/// </summary>
		private ConnectionState _connectionState = Brilerel.WirelessConfiguration.Models.ConnectionState.Unknown;

		public bool HasUpdateStatus = false;

		private bool _isDisOrConnecting = false;
        private bool _isDisconnect = false;
		private string _hardOrSoftStatus;

		/// <summary>
		/// Resets the display fields through their setters, so each one that changes raises its own
		/// notification. Rssi goes to 0, not the initial -1, which makes Rssi_0 true after a reset.
		/// Radio status, IsBackAppOn, IsDisableWlan, IsLanActive and HasPermissionForRadio are left
		/// as they are.
		/// </summary>
		public void ZeroSelf()
		{
			this.AdapterName = String.Empty;
			this.CurrentStatus = String.Empty;
			this.IPAddress = String.Empty;
            this.IPV6Address = String.Empty;
			this.Rssi = 0;
			this.SSID = String.Empty;
			this.HardOrSoftStatus = String.Empty;
			// Assigning Unknown re-derives the flags only if the state differed; otherwise the
			// setter just logs.
			this.ConnectionState = Brilerel.WirelessConfiguration.Models.ConnectionState.Unknown;
			this.IsDisableWlanEnabled = false;
		}		

		/// <summary>
		/// Writing these public fields directly bypasses the notification that the IPAddress and
		/// IPV6Address setters raise.
		/// </summary>
		public string _iPAddress = null;
      public string _iPV6Address = null;
		private string _sSID = null;

		#endregion

		public string AdapterName
		{
			get { 
				return this._adapterName; 
			}
			set
			{
				if (this._adapterName != value)
				{
					this._adapterName = value;
					this.RaisePropertyChanged("AdapterName");
				}
			}
		}

		public ConnectionState ConnectionState
		{
			get { 
				return this._connectionState; 
			}
			set
			{
				// Logged before the equality check, so repeated values are logged too.
				Logging.Info("awic Brilerel.WirelessConfiguration receive ConnectionState=" + value.ToString());
				if (this._connectionState != value)
				{
					this._connectionState = value;
					// The flags are derived before ConnectionState is raised, so a listener
					// reacting to that notification already sees matching flags. For example,
					// Connected gives IsConnect true and IsDisconnect false, while Connecting
					// gives IsDisOrConnecting true and both of the others false.
					switch(this._connectionState)
					{
						case Brilerel.WirelessConfiguration.Models.ConnectionState.Disconnected:
						case Brilerel.WirelessConfiguration.Models.ConnectionState.RadioOn:
						case Brilerel.WirelessConfiguration.Models.ConnectionState.RadioOff:
							IsDisOrConnecting = false;
							IsConnect = true;
							IsDisconnect = true;
							IsUnkownConnect = false;
							break;

						case Brilerel.WirelessConfiguration.Models.ConnectionState.Disconnecting:
						case Brilerel.WirelessConfiguration.Models.ConnectionState.Connecting:
						case Brilerel.WirelessConfiguration.Models.ConnectionState.Display:
							IsDisOrConnecting = true;
							IsConnect = false;
							IsDisconnect = false;
							IsUnkownConnect = false;
							break;

						case Brilerel.WirelessConfiguration.Models.ConnectionState.Connected:
							IsDisOrConnecting = false;
							IsConnect = true;
							IsDisconnect = false;
							IsUnkownConnect = false;
							break;

						// Covers Unknown and any other value: IsConnect stays true and
						// IsUnkownConnect is set.
						default:
							IsDisOrConnecting = false;
							IsConnect = true;
							IsDisconnect = false;
							IsUnkownConnect = true;
							break;
					}
					this.RaisePropertyChanged("ConnectionState");
				}

			}
		}

        public bool IsConnect
		{
			get{
				return this._isConnect;
			}
			set{
				if (this._isConnect != value)
				{
					this._isConnect = value;
					this.RaisePropertyChanged("IsConnect");
				}
			}
		}

		public bool IsDisconnect
		{
			get{
				return this._isDisconnect;
			}
			set{
				if (this._isDisconnect != value)
				{
					this._isDisconnect = value;
					this.RaisePropertyChanged("IsDisconnect");
				}
			}
		}

		public bool IsDisOrConnecting
		{
			get { 
				return this._isDisOrConnecting; 
			}
			set { 
				if (this._isDisOrConnecting != value)
				{
					this._isDisOrConnecting = value;
					this.RaisePropertyChanged("IsDisOrConnecting");
				}
			}
		}

		public bool IsUnkownConnect
		{
			get { 
				return this._isUnkownConnect; 
			}
			set { 
				if (this._isUnkownConnect != value)
				{
					this._isUnkownConnect = value;
					this.RaisePropertyChanged("IsUnkownConnect");
				}
			}
		}

		public string HardOrSoftStatus
		{
			get
			{
                return _hardOrSoftStatus;

			}
			set
			{
				if (_hardOrSoftStatus != value)
				{
					_hardOrSoftStatus = value;
					this.RaisePropertyChanged("HardOrSoftStatus");
				}
			}
		}

		/// <summary>
		/// Queried from the system on every read and never cached, and no change notification is
		/// raised for it.
		/// </summary>
		public string ComputerName
		{
			get
			{
                return FileSystemUtility.GetComputerName(FileSystemUtility.ComputerNameType.ComputerNameDnsHostname);
			}
		}

		public string IPAddress
		{
			get
			{
                return _iPAddress;
                
			}
			set
			{
                if (_iPAddress != value)
				{
                    _iPAddress = value;
					this.RaisePropertyChanged("IPAddress");
				}
			}
		}

      public string IPV6Address
      {
         get
         {
            return _iPV6Address;

         }
         set
         {
            if (_iPV6Address != value)
            {
               _iPV6Address = value;
               this.RaisePropertyChanged("IPV6Address");
            }
         }
      }

		public string SSID
		{
			get
			{
				return _sSID;

			}
			set
			{
				if (_sSID != value)
				{
					
					_sSID = value;
					this.RaisePropertyChanged("SSID");
				}
			}
		}

		private string _currentStatus = "";
		public string CurrentStatus
		{
			get {
				return this._currentStatus; 
			}
			set
			{
                Logging.Info("awic Brilerel.WirelessConfiguration receive CurrentStatus=" + value);
				if (this._currentStatus != value)
				{
					this._currentStatus = value;
					this.RaisePropertyChanged("CurrentStatus");
				}
			}
		}

		private bool _isBackAppOn = true;
		public bool IsBackAppOn
		{
			get
			{
				return _isBackAppOn;
			}
			// IsRadioOn reads IsBackAppOn, so its notification is raised here too.
			set
			{
				if (_isBackAppOn != value)
				{
					_isBackAppOn = value;
					RaisePropertyChanged("IsBackAppOn");
					RaisePropertyChanged("IsRadioOn");
					RaiseBtn();
				}
			}
		}

		/// <summary>
		/// True only when all of these hold: IsDisableWlan and IsLanActive are not both true,
		/// canRadioOnOffBtn is true, IsRadioBtnEnable is true (the hardware radio is not
		/// DC_Radio_Off), IsBackAppOn is true, and finally HasPermissionForRadio is true. For
		/// example, with IsDisableWlan true and IsLanActive false the first test still passes.
		/// Every read logs each input, including SoftwareStatus, which the decision does not use.
		/// </summary>
		public bool IsCanRadioAction
		{
			get
			{
				Logging.Info("Get IsCanRadioAction,IsDisableWlan=" + this.IsDisableWlan.ToString());
                Logging.Info("Get IsCanRadioAction,IsLanActive=" + this.IsLanActive.ToString());
				Logging.Info("Get IsCanRadioAction,canRadioOnOffBtn=" + this.canRadioOnOffBtn.ToString());
				Logging.Info("Get IsCanRadioAction,IsRadioBtnEnable=" + this.IsRadioBtnEnable.ToString());
				Logging.Info("Get IsCanRadioAction,HardwareStatus=" + this.HardwareStatus.ToString());
				Logging.Info("Get IsCanRadioAction,SoftwareStatus=" + this.SoftwareStatus.ToString());
				Logging.Info("Get IsCanRadioAction,IsBackAppOn=" + this.IsBackAppOn.ToString());
				if (!(this.IsDisableWlan && this.IsLanActive) && this.canRadioOnOffBtn && this.IsRadioBtnEnable && this.IsBackAppOn)
				{
					return this.HasPermissionForRadio;
				}
				return false;
			}
		}

		private bool _hasPermissionForRadio = false;
		public bool HasPermissionForRadio
		{
			get
			{
				return _hasPermissionForRadio;
			}
			// Raises notifications on every assignment, changed or not, for the two properties
			// whose getters read the permission.
			set
			{
				_hasPermissionForRadio = value;
				RaisePropertyChanged("IsCanRadioAction");
				RaisePropertyChanged("IsDisableWlanEnabled");
			}
		}

		/// <summary>
		/// Raised by the IsRadioOn setter, with the requested bool boxed as the sender and empty
		/// event args.
		/// </summary>
		public event EventHandler SetRadioStateAction;
		public bool IsRadioOn
		{
			get
			{
				// Both hardware and software status must be DC_Radio_On. Any other combination, or
				// IsBackAppOn false, reads as off.
				if (IsBackAppOn && this.HardwareStatus == DCRadioState.DC_Radio_On && this.SoftwareStatus == DCRadioState.DC_Radio_On)
				{
					Logging.Info("Brilerel.WirelessConfiguration HardwareStatus=" + this.HardwareStatus.ToString());
					Logging.Info("Brilerel.WirelessConfiguration SoftwareStatus=" + this.SoftwareStatus.ToString());
					Logging.Info("Brilerel.WirelessConfiguration IsBackAppOn=" + this.IsBackAppOn.ToString());
					Logging.Info("Brilerel.WirelessConfiguration RadioOn=true");
					return true;
				}
				Logging.Info("Brilerel.WirelessConfiguration HardwareStatus=" + this.HardwareStatus.ToString());
				Logging.Info("Brilerel.WirelessConfiguration SoftwareStatus=" + this.SoftwareStatus.ToString());
				Logging.Info("Brilerel.WirelessConfiguration IsBackAppOn=" + this.IsBackAppOn.ToString());
				Logging.Info("Brilerel.WirelessConfiguration RadioOn=false");
				return false;
			}
			// Stores nothing and raises no notification. The getter keeps reporting from
			// HardwareStatus and SoftwareStatus until a handler of SetRadioStateAction changes
			// them. With no subscriber the assignment has no effect.
			set
			{
				if (this.SetRadioStateAction != null)
				{
					this.SetRadioStateAction(value, EventArgs.Empty);
				}
			}
		}

        /// <summary>
        /// The commands are public settable properties, so either may still be null when a flag
        /// changes.
        /// </summary>
        private void RaiseBtn()
        {
			if (RadioOnCommand != null)
				RadioOnCommand.RaiseCanExecuteChanged();
			if (RadioOffCommand != null)
				RadioOffCommand.RaiseCanExecuteChanged();
        }

		public DelegateCommand<Object> RadioOnCommand { get; set; }

		private bool _canRadioOnOffBtn = true;
		public bool canRadioOnOffBtn
		{
			get
			{
				return _canRadioOnOffBtn;
			}
			set
			{
				_canRadioOnOffBtn = value;
				RaiseBtn();
				RaisePropertyChanged("IsCanRadioAction");
				RaisePropertyChanged("IsRadioOn");
			}
		}

		public DelegateCommand<Object> RadioOffCommand { get; set; }

		private bool _isDisableWlan = false;
		public bool IsDisableWlan
		{
			get
			{
				return _isDisableWlan;
			}
			set
			{
				Logging.Info("Brilerel.WirelessConfiguration IsDisableWlan=" + value.ToString());
				if (_isDisableWlan != value)
				{
					_isDisableWlan = value;
					RaisePropertyChanged("IsDisableWlan");
					RaiseBtn();
					RaisePropertyChanged("IsCanRadioAction");
				}
			}
		}

		private bool _isLanActive = true;
        /// <summary>
        /// Starts true, so once IsDisableWlan is set, IsCanRadioAction reads false until a LAN
        /// update clears this.
        /// </summary>
        public bool IsLanActive
        {
            get
            {
                return _isLanActive;
            }
            set
            {
                if (_isLanActive != value)
                {
                    _isLanActive = value;
					RaiseBtn();
					RaisePropertyChanged("IsCanRadioAction");
                }
            }
        }

		private bool _isDisableWlanEnabled = true;
		public bool IsDisableWlanEnabled
		{
			get
			{
				// Reads false whenever HasPermissionForRadio is false, whatever was stored. A
				// stored true becomes visible once the permission setter raises this property.
				return _isDisableWlanEnabled && this.HasPermissionForRadio;
			}
			set
			{
				if (_isDisableWlanEnabled != value)
				{
					_isDisableWlanEnabled = value;
					RaisePropertyChanged("IsDisableWlanEnabled");
				}
			}
		}

		/// <summary>
		/// Exactly one of Rssi_0 to Rssi_5 is true for any Rssi of 0 or more. For a negative value,
		/// such as the initial -1, none is.
		/// </summary>
		public bool Rssi_0
		{
			get
			{
				return this.Rssi == 0;
			}
		}

		public bool Rssi_1
		{
			get
			{
				return this.Rssi == 1;
			}
		}

		public bool Rssi_2
		{
			get
			{
				return this.Rssi == 2;
			}
		}

		public bool Rssi_3
		{
			get
			{
				return this.Rssi == 3;
			}
		}

		public bool Rssi_4
		{
			get
			{
				return this.Rssi == 4;
			}
		}

		public bool Rssi_5
		{
			get
			{
				// Every value of 5 or more lands here; for example, Rssi 7 makes only Rssi_5 true.
				return this.Rssi >= 5;
			}
		}

		private int _rssi = -1;
		public int Rssi
		{
			get
			{
				return _rssi;
			}
			set
			{
				// Raises only the six bucket properties, not Rssi itself.
				if (_rssi != value)
				{
					_rssi = value;
					RaisePropertyChanged("Rssi_0");
					RaisePropertyChanged("Rssi_1");
					RaisePropertyChanged("Rssi_2");
					RaisePropertyChanged("Rssi_3");
					RaisePropertyChanged("Rssi_4");
					RaisePropertyChanged("Rssi_5");
				}
			}
		}

		/// <summary>
		/// Not initialised, so it holds the enum's default value until first set.
		/// </summary>
		DCRadioState _hardwareStatus;
		public DCRadioState HardwareStatus
		{
			get
			{
				return _hardwareStatus;
			}
			set
			{
				Logging.Info("Set HardwareStatus=" + value.ToString());
				if (_hardwareStatus != value)
				{
					// IsCanRadioAction depends on hardware status through IsRadioBtnEnable, so
					// both it and the commands are refreshed.
					_hardwareStatus = value;
					RaisePropertyChanged("HardwareStatus");
					RaisePropertyChanged("IsRadioOn");
					RaisePropertyChanged("IsCanRadioAction");
					RaiseBtn();
				}
			}
		}

		DCRadioState _softwareStatus;
		public DCRadioState SoftwareStatus
		{
			get
			{
				return _softwareStatus;
			}
			set
			{
				Logging.Info("Set SoftwareStatus=" + value.ToString());
				if (_softwareStatus != value)
				{
					// Of the computed properties, only IsRadioOn reads software status, so only it
					// is re-raised here.
					_softwareStatus = value;
					RaisePropertyChanged("SoftwareStatus");
					RaisePropertyChanged("IsRadioOn");
				}
			}
		}

		public bool IsRadioBtnEnable
		{
			get
			{
				// Any status other than DC_Radio_Off counts as enabled. It has no notification of
				// its own; the HardwareStatus setter raises IsCanRadioAction instead.
				return !(this.HardwareStatus == DCRadioState.DC_Radio_Off);//Hardware radio is set off
			}
		}

		bool _isConnect = true;
		bool _isUnkownConnect = true;
	}
}
