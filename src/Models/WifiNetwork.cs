/*
 * Mutable record for one network view: computer name, IP address, adapter name, ApName, signal
 * strength and a LAN-active flag. Each property reads and writes only its own private field, with
 * no checks or conversion, so callers get back exactly what was last assigned.
 */
namespace Brilerel.WirelessConfiguration.Models
{
    public class WifiNetwork
    {
        /// <summary>
        /// Until assigned, the string fields read as null, the signal strength as 0 and the LAN
        /// flag as false.
        /// </summary>
        private string _computerName;
        private string _IPAddress;
        private string _adapterName;
        private string _apName;
        private int _signalStrength;
        private bool _isLanActive;

        public string ComputerName
        {
            get
            {
                return _computerName;
            }
            set
            {
                _computerName = value;
            }
        }
        public string IPAddress
        {
            get
            {
                return _IPAddress;
            }
            set
            {
                _IPAddress = value;
            }
        }
        public string AdapterName
        {
            get
            {
                return _adapterName;
            }
            set
            {
                _adapterName = value;
            }
        }

        /// <summary>
        /// Any int is stored as given, including negatives; no range or unit is enforced here.
        /// </summary>
        public int SignalStrength
        {
            get
            {
                return _signalStrength;
            }
            set
            {
                _signalStrength = value;
            }
        }

        public string ApName
        {
            get
            {
                return _apName;
            }
            set
            {
                _apName = value;
            }
        }

        public bool IsLanActive
        {
            get
            {
                return _isLanActive;
            }
            set
            {
                _isLanActive = value;
            }
        }
    }
}
