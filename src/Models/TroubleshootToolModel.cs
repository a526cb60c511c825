/*
 * Models the data shown by a troubleshooting view. TroubleshootAllData gathers the adapter list,
 * the adapter profiles (exposed only through a read-only wrapper over the same collection),
 * current and advanced status, diagnostics, run state and output lines, and raises PropertyChanged
 * when a property is given a different value. A run-state change also makes the start and stop
 * commands re-query whether they can run. ZeroSelf empties the collections in place and replaces
 * the status objects. The nested Troubleshoot types carry the values: CurrentStatus chooses the
 * radio status text to show, and DiaDiagnostics reformats a hyphen-separated driver date before
 * storing it.
 */
namespace Brilerel.WirelessConfiguration.Models
{
	using System;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
	using Atheros.Toolkit;

	public class TroubleshootAllData : INotifyPropertyChanged
	{
		#region Constructor

		/// <summary>
		/// The read-only wrapper is built over _adapterProfiles itself, so items added to or
		/// removed from that public field show up through AdapterProfiles and raise its collection
		/// events.
		/// </summary>
		public TroubleshootAllData()
		{
			this._adapterListData = new ObservableCollection<string>();
			// The parameterless CurrentStatus leaves IpV6Address and LocalMacAddress null;
			// ZeroSelf uses the other overload, which sets them to empty strings.
			this._currentStatusData = new Troubleshoot.CurrentStatus();
			this._advancedStatusData = new Troubleshoot.AdvancedStatus();
			TroubleshootingData = new ObservableCollection<Troubleshoot.Troubleshooting>();
			this._diaDiagnosticsData = new Troubleshoot.DiaDiagnostics();
			this._troubleshootingRun = TroubleShootingRunStaus.None;
			this._adapterProfiles = new ObservableCollection<AdapterProfile>();
			this._readOnlyAdapterProfiles = new ReadOnlyObservableCollection<AdapterProfile>(_adapterProfiles);
		}
		#endregion

		/// <summary>
		/// Collections are cleared rather than replaced, so anything bound to AdapterListData,
		/// AdapterProfiles or TroubleshootingData keeps the same instance. The status objects are
		/// replaced with newly created ones, which differ by reference from the old ones and so
		/// raise their notifications.
		/// </summary>
		public void ZeroSelf()
		{
			this._adapterListData.Clear();
			this._adapterProfiles.Clear();
			this.AdapterName = String.Empty;
			// The bool argument's value does not change what this constructor does.
			this.CurrentStatusData = new Troubleshoot.CurrentStatus(true);
			this.AdvancedStatusData = new Troubleshoot.AdvancedStatus();
			// Returning to None also refreshes the start and stop commands if the run state
			// differed.
			this.TroubleshootingRun = TroubleShootingRunStaus.None;
			this.TroubleshootingData.Clear();
			this.DiaDiagnosticsData = new Troubleshoot.DiaDiagnostics();
		}

		#region BizLogic
		public DelegateCommand<Object> StopTroubleShootCommand { get; set; }
		public DelegateCommand<Object> StartTroubleShootCommand { get; set; }

		/// <summary>
		/// Either command may still be unassigned, hence the null checks.
		/// </summary>
		private void RaiseBtn()
		{
			if (StartTroubleShootCommand != null)
				StartTroubleShootCommand.RaiseCanExecuteChanged();
			if (StopTroubleShootCommand != null)
				StopTroubleShootCommand.RaiseCanExecuteChanged();
		}
		#endregion

		#region INotifyPropretyChanged
		private ObservableCollection<string> _adapterListData = null;
        public ObservableCollection<AdapterProfile> _adapterProfiles;
        public ReadOnlyObservableCollection<AdapterProfile> _readOnlyAdapterProfiles;
		private Troubleshoot.CurrentStatus _currentStatusData = null;
		private Troubleshoot.AdvancedStatus _advancedStatusData = null;
		private Troubleshoot.DiaDiagnostics _diaDiagnosticsData = null;
		private TroubleShootingRunStaus _troubleshootingRun;

		private string _adapterName = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// No setter, so the collection created in the constructor is the one used for the object's
		/// lifetime.
		/// </summary>
		public ObservableCollection<string> AdapterListData
		{
			get
			{
				return this._adapterListData;
			}
		}

        public ReadOnlyObservableCollection<AdapterProfile> AdapterProfiles
        {
            get
            {
                return _readOnlyAdapterProfiles;
            }
            
        }
        
        public string AdapterName
		{
			get
			{
				return this._adapterName;
			}
			set
			{
				if (this._adapterName != value)
				{
					this._adapterName = value;
					RaiseChanged("AdapterName");
				}
			}
		}

		public Troubleshoot.CurrentStatus CurrentStatusData 
		{
			get
			{
				return this._currentStatusData;
			}
			set
			{
				if (this._currentStatusData != value)
				{
					this._currentStatusData = value;
					RaiseChanged("CurrentStatusData");
				}
			}
		}

		/// <summary>
		/// AdvancedStatus and DiaDiagnostics define no equality operators, so the checks in these
		/// setters compare references. Changing a property of the existing object raises nothing
		/// here.
		/// </summary>
		public Troubleshoot.AdvancedStatus AdvancedStatusData 
		{
			get
			{
				return _advancedStatusData;
			}
			set
			{
				if (this._advancedStatusData != value)
				{
					this._advancedStatusData = value;
					RaiseChanged("AdvancedStatusData");
				}
			}
		}

		/// <summary>
		/// The only property that also calls RaiseBtn, so the start and stop commands re-query
		/// whether they can run after each run-state change.
		/// </summary>
		public TroubleShootingRunStaus TroubleshootingRun 
		{
			get
			{
				return this._troubleshootingRun;
			}
			set
			{
				if (_troubleshootingRun != value)
				{
					_troubleshootingRun = value;
					RaiseChanged("TroubleshootingRun");
					RaiseBtn();
				}
			}
		}

		/// <summary>
		/// An auto-property with no notification: assigning a new collection is not announced to
		/// bindings. ZeroSelf clears the existing one in place instead.
		/// </summary>
		public ObservableCollection<Troubleshoot.Troubleshooting> TroubleshootingData 
		{
            get;
			set;
		}

		public Troubleshoot.DiaDiagnostics DiaDiagnosticsData 
		{
			get
			{
				return _diaDiagnosticsData;
			}
			set
			{
				if (this._diaDiagnosticsData != value)
				{
					this._diaDiagnosticsData = value;
					RaiseChanged("DiaDiagnosticsData");
				}
			}
		}

		/// <summary>
		/// Raises the event only when there is at least one subscriber.
		/// </summary>
		private void RaiseChanged(string prop)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
		#endregion
	}

	public class Troubleshoot
	{
		#region --signal--
		public class SignalStrength
		{
			public int Signal;
			public string SignalDes;
		}
		#endregion

		#region --Current Status--
		public class CurrentStatus : ObservableObject
		{
			/// <summary>
			/// Public, and set true by both constructors. While it stays true, RadioStatusOnOff
			/// returns an empty string, so it has to be set false from outside before any radio
			/// text is shown.
			/// </summary>
			public bool _clearRadioStatusOnOff;
			/// <summary>
			/// Backs SignalPry and SignalDesPry, which read and write its fields directly without
			/// raising notifications.
			/// </summary>
			public SignalStrength Signal = new SignalStrength();
			public CurrentStatus()
			{
				_clearRadioStatusOnOff = true;
			}

			public CurrentStatus(bool clearIPV6)
			{
				IpV6Address = "";
				_clearRadioStatusOnOff = true;
				LocalMacAddress = "";

			}

			/// <summary>
			/// Only AuthType, MacAddress and NetworkName have backing fields and raise change
			/// notifications; the other properties of this class are auto-properties that raise
			/// none.
			/// </summary>
			private string _authType = string.Empty;
			private string _macAddress = string.Empty;
			private string _networkName = string.Empty;

			/// <summary>
			///Authentication Type
			/// </summary>
			public string AuthType 
			{
                get
                {
                    return _authType;
                }
                set
                {
                    if (_authType != value)
			        {
				        _authType = value;
				        this.RaisePropertyChanged("AuthType");
			        }
                }
			}

            /// <summary>
            ///Mac Address
            /// </summary> 
            public string MacAddress 
			{
                get
                {
                    return _macAddress;
                }
                set
                {
                    if (_macAddress != value)
			        {
				        _macAddress = value;
				        this.RaisePropertyChanged("MacAddress");
			        }
                }
			}

            /// <summary>
            ///Network Name
            /// </summary>
            public string NetworkName 
			{
                get
                {
                    return _networkName;
                }
                set
                {
                    if (_networkName != value)
			        {
				        _networkName = value;
				        this.RaisePropertyChanged("NetworkName");
			        }
                }
			}

            /// <summary>
            ///Profile Name
            /// </summary>
            public string ProfileName { get; set; }

            /// <summary>
            ///Link Status
            /// </summary>
            public string LinkStatus { get; set; }

            /// <summary>
            ///Network Type
            /// </summary>
            public string NetworkType { get; set; }

            /// <summary>
            ///Wireless Mode
            /// </summary>
            public string WiresslessMode { get; set; }

            /// <summary>
            ///Current Channel
            /// </summary>
            public string CurrentChannel { get; set; }

            /// <summary>
            ///MAC Address
            /// </summary>
            public string LocalMacAddress { get; set; }

            /// <summary>
            /// Data Encryption
            /// </summary>
            public string DataEncry { get; set; }

            /// <summary>
            /// Server Based Authentication
            /// </summary>
            public string ServerBase { get; set; }

            /// <summary>
            /// IpAddress
            /// </summary>
            public string IpAddress { get; set; }

            /// <summary>
            /// IpV6 Address
            /// </summary>
            public string IpV6Address { get; set; }

            /// <summary>
            /// SignalPry
            /// </summary>
            public int SignalPry
            {
                get { return this.Signal.Signal; }
                set { this.Signal.Signal = value; }
            }

            /// <summary>
            /// SignalDesPry
            /// </summary>
            public string SignalDesPry
            {
                get { return this.Signal.SignalDes; }
                set { this.Signal.SignalDes = value; }
            }

			/// <summary>
			/// Radio Status
			/// </summary>
			public string RadioStatus { get; set; }
			/// <summary>
			/// Radio Status: on or off
			/// </summary>
			public bool IsRadioStatusOff
			{
				get
				{
					// True for any non-blank RadioStatus text, whatever it says; null, empty or
					// whitespace-only text gives false.
					return (this.RadioStatus != null && this.RadioStatus.Trim() != "");
				}
			}

			public string RadioStatusOnOff
			{
				get
				{
					// Checked first, so while the flag is set the later branches never run.
					if (_clearRadioStatusOnOff)
					{
						Brilerel.Infrastructure.Logging.Info("get RadioStatusOnOff 1=null");
						return "";
					}

					// Non-blank RadioStatus is returned as is; otherwise a localized string looked
					// up by key is returned. For example, with the flag false and RadioStatus null
					// or only spaces, the result is the localized text.
					if (this.RadioStatus != null && this.RadioStatus.Trim() != "")
					{
						Brilerel.Infrastructure.Logging.Info("get RadioStatusOnOff 2=" + this.RadioStatus);
						return this.RadioStatus;
					}
					else
					{
						string targetString = ResourceManager.GetLocalization<string>("WirelessConfiguration/WCTroubleCurrentRadioStatusRadioOn");
						Brilerel.Infrastructure.Logging.Info("get RadioStatusOnOff 3=" + targetString);
						return targetString;
					}
				}	
			}
		}
		#endregion

		#region --Advanced Status--
		public class AdvancedStatus
		{
			/// <summary>
			/// Network Name
			/// </summary>
			public string NetworkName { get; set; }
			/// <summary>
			/// Server Based Authentication
			/// </summary>
			public string ServerBasedAuth { get; set; }
			/// <summary>
			///Data Encryption
			/// </summary>
			public string DataEncryption { get; set; }
			/// <summary>
			///Authentication Type
			/// </summary>
			public string AuthType { get; set; }
			/// <summary>
			///QoS
			/// </summary>
			public string Qos { get; set; }
			/// <summary>
			///MAC Address
			/// </summary>
			public string MacAddress { get; set; }
			/// <summary>
			/// Power Saver Mode
			/// </summary>
			public string PowerSavaMode { get; set; }
			/// <summary>
			/// Current Power Level
			/// </summary>
			public string CurPowerLevel { get; set; }
			/// <summary>
			///Available Power Levels 11A
			/// </summary>
			public string AvlPowerLevel11A { get; set; }
			/// <summary>
			///Available Power Levels 11B
			/// </summary>
			public string AvlPowerLevel11B { get; set; }
			/// <summary>
			///Signal Strength
			/// </summary>
			public string SignalStrength { get; set; }
			/// <summary>
			/// Signal Quality
			/// </summary>
			public string SignalQuality { get; set; }
			/// <summary>
			/// UpTime
			/// </summary>
			public string UpTime { get; set; }
			/// <summary>
			/// Preamble 11B
			/// </summary>
			public string Preamble11B { get; set; }
			/// <summary>
			/// Receive Rate(Mbps)
			/// </summary>
			public string ReceiveRate { get; set; }
			/// <summary>
			/// Transmit Rate(Mbps)
			/// </summary>
			public string TransmitRate { get; set; }
			/// <summary>
			/// Channel
			/// </summary>
			public string Channel { get; set; }
			/// <summary>
			/// Frequency
			/// </summary>
			public string Frequency { get; set; }
			/// <summary>
			/// Channel Set
			/// </summary>
			public string ChannelSet { get; set; }
		}
		#endregion

		#region --troubleshooting--
		/// <summary>
		/// One output entry; TroubleshootAllData keeps a collection of these in
		/// TroubleshootingData.
		/// </summary>
		public class Troubleshooting
		{
			public int outputType { get; set; }
			public string text { get; set; }
		}
		#endregion

		#region --radio status--
		public enum RadioStatusType
		{
			RadioOn,
			RadioOff,
			Unkown,
		}
		#endregion

		#region --Diagnostics--

		/// <summary>
		/// Counters are held as nullable decimals, so a null marks a counter with no value.
		/// </summary>
		public class _DC_STATISTICS
		{
			public Nullable<decimal> ullXmitFramesOK { get; set; }
			public Nullable<decimal> ullXmitMulticastFrames { get; set; }
			public Nullable<decimal> ullXmitBroadcastFrames { get; set; }
			public Nullable<decimal> ullXmitUnicastFrames { get; set; }
			public Nullable<decimal> ullXmitTotalBytes { get; set; }
			public Nullable<decimal> ullXmitBeacons { get; set; }
			public Nullable<decimal> ullXmitFramesRetried { get; set; }
			public Nullable<decimal> ullXmitFramesDropped { get; set; }
			public Nullable<decimal> ullXmitRTSFrames { get; set; }
			public Nullable<decimal> ullXmitRetriedRTScount { get; set; }
			public Nullable<decimal> ullXmitHwAcksMissing { get; set; }
			public Nullable<decimal> ullXmitHwAcks { get; set; }
			public Nullable<decimal> ullXmitCTSFrames { get; set; }
			public Nullable<decimal> ullXmitNoCTSFrames { get; set; }
			public Nullable<decimal> ullRcvFramesOK { get; set; }
			public Nullable<decimal> ullRcvMulticastFrames { get; set; }
			public Nullable<decimal> ullRcvBroadcastFrames { get; set; }
			public Nullable<decimal> ullRcvUnicastFrames { get; set; }
			public Nullable<decimal> ullRcvTotalBytes { get; set; }
			public Nullable<decimal> ullRcvBeacons { get; set; }
			public Nullable<decimal> ullRcvEncryptionErrors { get; set; }
			public Nullable<decimal> ullRcvDuplicateFrames { get; set; }
			public Nullable<decimal> ullRcvAuthenticationRejects { get; set; }
			public Nullable<decimal> ullRcvAssociationRejects { get; set; }
			public Nullable<decimal> ullRcvFramesWithErrors { get; set; }
			public Nullable<decimal> ullCRCErrors { get; set; }
			public Nullable<decimal> ullAPMismatches { get; set; }
			public Nullable<decimal> ullDataRateMismatches { get; set; }
			public Nullable<decimal> ullAssociationTimeouts { get; set; }
			public Nullable<decimal> ullCKIPMicErrors { get; set; }
			public Nullable<decimal> ullCKIPMicNoErrors { get; set; }
			public Nullable<decimal> ullAuthenticationTimeouts { get; set; }
			public Nullable<decimal> ullTKIPMicErrors { get; set; }
			public Nullable<decimal> ullTKIPMicNoErrors { get; set; }
		} 

		public class DiaDiagnostics
		{
			public string MacAddress { get; set; }
			public string SerialNumber { get; set; }
			public string DriverVersion { get; set; }

			private string _driverDate;
			/// <summary>
			/// Only non-empty input is processed; null or empty input leaves the stored value
			/// unchanged.
			/// </summary>
			public string DriverDate
			{
				get
				{
					return _driverDate;
				}
				set
				{
					if (value != null && value.Length > 0)
					{
						try
						{
							// Expects at least three hyphen-separated integers in year, month, day
							// order; parts past the third are ignored. The date is rebuilt with
							// DateTime and stored as the current culture's short date string, so
							// the stored text can differ from the input text.
							string[] beginDates = value.Split('-');
							int year = Convert.ToInt32(beginDates[0]);
							int month = Convert.ToInt32(beginDates[1]);
							int day = Convert.ToInt32(beginDates[2]);
							DateTime driverDate = new DateTime(year, month, day);
							_driverDate = driverDate.ToShortDateString();
						}
						catch (Exception ex)
						{
							// Fewer than three parts, a non-numeric part or an impossible date all
							// throw. The error is logged with the input, and the previous value is
							// kept.
							Brilerel.Infrastructure.Logging.Info("troubleshooting DriverDate exception=" + ex.Message + ",vlaue=" + value);
						}
					}
				}
			}

			public string ClientName { get; set; }
			public string CardName { get; set; }

			/// <summary>
			/// Returns the DC_Statistics field itself, so both names reach the same object, and
			/// replacing the field changes what this returns.
			/// </summary>
			public _DC_STATISTICS TransRecDC_Statistics 
			{
                get
                {
                    return DC_Statistics;
                }
			}

			public _DC_STATISTICS DC_Statistics = new _DC_STATISTICS();
			public string Driver { get; set; }
		}

		#endregion
	}

    /// <summary>
    /// A named adapter with a flag for CCX support; TroubleshootAllData holds these in
    /// _adapterProfiles.
    /// </summary>
    public class AdapterProfile
    {
        public string Name { get; set; }
        public bool IsCcxSupported { get; set; }
    }
}
