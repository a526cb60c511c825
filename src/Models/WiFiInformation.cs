/*
 * Presents Wi-Fi details for data binding: board and MAC address read through a replaceable
 * AdapterInfo, editable Location, Channel and Chipset strings, and version strings of the running
 * executable, a driver file and a supplicant executable. GetData and ClearData swap in a new
 * AdapterInfo and then raise change events for MacAddr and Board, because those properties have no
 * setters and only read through the current adapter. The three version getters share one pattern.
 * When a 32-bit process runs on 64-bit Windows, WOW64 file-system redirection is turned off around
 * the read, so the file at the given path is read rather than its redirected counterpart.
 */
using System.ComponentModel;

namespace Brilerel.WirelessConfiguration.Models
{
    using System;
    using r = Atheros.Remoting;
    using global::Atheros.Toolkit.Win32;
    using global::System.Diagnostics;
    using Brilerel.WirelessConfiguration.Services;
    using System.Reflection;

    public class WiFiInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// Set in the constructor and by ClearData and GetData; Board and MacAddr read their values
        /// from whatever object it holds at the time.
        /// </summary>
        AdapterInfo _adapter;
        /// <summary>
        /// Empties Location and Channel, and each raises its change event only if its value
        /// differs. It then installs a fresh AdapterInfo whose fields are null, so bound Board and
        /// MacAddr read null once the notification below fires.
        /// </summary>
        public void ClearData()
        {
            
            this.Channel = string.Empty;
            this.Location = string.Empty;
            _adapter = new AdapterInfo();
            this.RaiseMacBoard();
        }

        public void GetData()
        {
            // Replaces the whole adapter object, so the RaiseMacBoard call that follows is the
            // only thing that tells bindings to re-read Board and MacAddr.
            _adapter = Services.WirelessTool.GetAdapterInfoNet();
            this.RaiseMacBoard();
        }

        public void RaiseMacBoard()
        {
            this.RaiseChanged("MacAddr");
            this.RaiseChanged("Board");
        }

        public string SoftwareVersion
        {
            get
            {
                string version = "";
                var fileName = Process.GetCurrentProcess().MainModule.FileName;
                // WOW64 redirection applies only to a 32-bit process on a 64-bit OS. ptrValue
                // receives the previous redirection state, which the revert call needs to restore
                // it.
                if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                {
                    IntPtr ptrValue = new IntPtr();
                    FileSystemUtility.Wow64DisableWow64FsRedirection(ref ptrValue);
                    version = FileSystemUtility.GetVersionDate(fileName);
                    FileSystemUtility.Wow64RevertWow64FsRedirection(ptrValue);
                }
                else
                {
                    version = FileSystemUtility.GetVersionDate(fileName);
                }
                return version;
            }
        }

        /// <summary>
        /// Compares the version as text, not numerically. "6.2.9200.0" sorts after "6.2" because it
        /// extends it, so it counts, while "6.1.7601.0" sorts before it and does not. Exactly "6.2"
        /// gives 0 and does not count.
        /// </summary>
        public static bool iswin8()
        {
            return string.Compare(Environment.OSVersion.Version.ToString(), "6.2") > 0;
        }

        public string DriverVersion
        {
            get
            {
                string version = "";
                // The 64-bit check runs after the Windows 8 check and overwrites its choice. That
                // gives four outcomes: athr.sys (32-bit OS, test false), athw8.sys (32-bit, test
                // true), and athrx.sys or athw8x.sys as the 64-bit counterparts.
                var driverPath = Environment.SystemDirectory + @"\drivers\athr.sys";
                if (iswin8())
                {
                    driverPath = Environment.SystemDirectory + @"\drivers\athw8.sys";
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    driverPath = Environment.SystemDirectory + @"\drivers\athrx.sys";
                    if (iswin8())
                    {
                        driverPath = Environment.SystemDirectory + @"\drivers\athw8x.sys";
                    }
                }
                if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                {
                    IntPtr ptrValue = new IntPtr();
                    FileSystemUtility.Wow64DisableWow64FsRedirection(ref ptrValue);
                    version = FileSystemUtility.GetVersionDate(driverPath);
                    FileSystemUtility.Wow64RevertWow64FsRedirection(ptrValue);
                }
                else
                {
                    version = FileSystemUtility.GetVersionDate(driverPath);
                }
                return version;
            }
        }

        public string SupplicantVersion
        {
            get
            {
                // Cuts the assembly location at its last backslash to get its folder. For example,
                // C:\App\Tool.exe becomes C:\App\DirectConnect\DCWpaSupplicant.exe.
                string strDll = Assembly.GetExecutingAssembly().Location;
                strDll = strDll.Substring(0, strDll.LastIndexOf('\\'));
                strDll += @"\DirectConnect\DCWpaSupplicant.exe";
                string version = "";
                if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                {
                    IntPtr ptrValue = new IntPtr();
                    FileSystemUtility.Wow64DisableWow64FsRedirection(ref ptrValue);
                    version = FileSystemUtility.GetVersionDate(strDll);
                    FileSystemUtility.Wow64RevertWow64FsRedirection(ptrValue);
                }
                else
                {
                    version = FileSystemUtility.GetVersionDate(strDll);
                }
                return version;
            }
        }

        public WiFiInformation()
        {
            this._adapter = new AdapterInfo();
        }


        public AdapterInfo Adapter
        {
            get
            {
                return this._adapter;
            }

        }

        public string Board
        {
            get
            {
                return this.Adapter.Board;
            }
        }

        public string MacAddr
        {
            get
            {
                return this.Adapter.MacAddr;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _location = null;

        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                if (_location != value)
                {
                    _location = value;
                    RaiseChanged("Location");
                }
            }
        }

        private string _channel = null;

        public string Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                if (_channel != value)
                {
                    _channel = value;
                    RaiseChanged("Channel");
                }
            }
        }



        private string _chipset = null;

        public string Chipset
        {
            get
            {
                return _chipset;
            }
            set
            {
                if (_chipset != value)
                {
                    _chipset = value;
                    RaiseChanged("Chipset");
                }
            }
        }


        /// <summary>
        /// Does nothing when no handler is attached. Board and MacAddr changes reach listeners only
        /// through RaiseMacBoard, since those properties have no setters.
        /// </summary>
        private void RaiseChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }




    }

    public class WifiInfo
    {
        public string Chipset { get; set; }
        public string Loacation { get; set; }
        public string Channel { get; set; }
    }

    /// <summary>
    /// Plain holder with public fields. A new instance leaves both fields null, which is how the
    /// constructor and ClearData represent an empty adapter.
    /// </summary>
    public class AdapterInfo
    {
        public string Board;
        public string MacAddr;
    }
}
