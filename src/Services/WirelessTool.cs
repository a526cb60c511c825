/*
 * Finds the network interface that IsAtheros accepts and reads facts about it: its first IPv6
 * address, a board name and the MAC address. Each interface is matched to its driver entry under
 * the network adapter class key in HKLM by comparing the entry's NetCfgInstanceId with the
 * interface Id. IsAtheros then checks that entry's MatchingDeviceId for one of two vendor
 * prefixes. Every registry value read goes through GetRegisterAdatper, which reopens the class key
 * on each call and returns an empty string instead of throwing.
 */
namespace Brilerel.WirelessConfiguration.Services
{
    #region Using Directives

    using System;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using Atheros.Toolkit;
    using Microsoft.Win32;
    using Brilerel.Infrastructure;
    using Brilerel.WirelessConfiguration.Models;

    #endregion // Using Directives

    public static class WirelessTool
    {
        private const string registryBasePath = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}";

        /// <summary>
        /// Returns the first IPv6 unicast address of the first matching adapter that is Up, or an
        /// empty string if none qualifies; adapters that are down are skipped, not returned.
        /// </summary>
        public static String GetIPV6Address()
        {
            NetworkInterface[] networkInterface = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in networkInterface)
            {
                // IsAtheros scans the class key's subkeys for every interface, so this loop does
                // registry work per adapter.
                if (IsAtheros(adapter))
                {
                    if (adapter.OperationalStatus != OperationalStatus.Up)
                        continue;

                    var ipProperties = adapter.GetIPProperties();
                    UnicastIPAddressInformationCollection unicastAddresses = ipProperties.UnicastAddresses;

                    foreach (UnicastIPAddressInformation unicastAddress in unicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            return unicastAddress.Address.ToString();
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the first matching adapter whatever its operational status and stops there. If
        /// none matches, the returned AdapterInfo keeps its default field values.
        /// </summary>
        public static AdapterInfo GetAdapterInfoNet()
        {
            AdapterInfo adapterinfo = new AdapterInfo();

            NetworkInterface[] networkInterface = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in networkInterface)
            {

                if (IsAtheros(adapter))
                {
                    // The registry InfSection is tried first; when it yields nothing, the board
                    // name is cut from the adapter description after the word "Atheros".
                    adapterinfo.Board = GetBoardNameFromRegistry(adapter);
                    if (null == adapterinfo.Board || String.IsNullOrEmpty(adapterinfo.Board.Trim()))
                    {
                        adapterinfo.Board = GetAdapterBoardName(adapter.Description, "Atheros");
                    }
                    // ToString gives the address as bare hex digits, e.g. "AC220B45137F", which
                    // the next line splits into pairs: "AC-22-0B-45-13-7F".
                    String macAddr = adapter.GetPhysicalAddress().ToString();
                    //AC220B45137F
                    adapterinfo.MacAddr = macAddr.Substring(0, 2) + "-" + macAddr.Substring(2, 2) + "-" + macAddr.Substring(4, 2) + "-" + macAddr.Substring(6, 2) + "-" + macAddr.Substring(8, 2) + "-" + macAddr.Substring(10, 2);
                    break;
                }
            }

            return adapterinfo;
        }
        private static String GetBoardNameFromRegistry(NetworkInterface intf)
        {
            string boardName = null;

            var localMachine = Registry.LocalMachine;

            try
            {
                using (var registryKey = localMachine.OpenSubKey(registryBasePath, false))
                {
                    var localMachineKeys = registryKey.GetSubKeyNames();

                    // Picks the subkey whose NetCfgInstanceId equals the interface Id; subkeys
                    // without that value read as an empty string and never match.
                    string currKey = localMachineKeys.FirstOrDefault(x => string.Compare(GetRegisterAdatper(x, "NetCfgInstanceId"), intf.Id) == 0);

                    if (null != currKey)
                    {
                        string infSection = GetRegisterAdatper(currKey, "InfSection");
                        // R-Dakota_AR9380.Atheros_Commn
                        int p1 = infSection.LastIndexOf('_');
                        int p2 = infSection.LastIndexOf('.');

                        // Needs an underscore before the last dot: for a section named
                        // "Foo_9380.Bar", p1 = 3 and p2 = 8, giving "AR9380". Otherwise null is
                        // returned and the caller falls back to the description.
                        if (p1 >= 0 && p2 > p1)
                        {
                            boardName = "AR" + infSection.Substring(p1 + 1, p2 - p1 - 1);
                        }
                    }


                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing class key (OpenSubKey then returns null), is
                // logged and leaves boardName null.
                Logging.Info(e.Message);
            }

            return boardName;
        }

        private static Boolean IsAtheros(NetworkInterface nt)
        {
            var localMachine = Registry.LocalMachine;

            try
            {
                using (var registryKey = localMachine.OpenSubKey(registryBasePath, false))
                {
                    var localMachineKeys = registryKey.GetSubKeyNames();

                    foreach (var key in localMachineKeys)
                    {
                        // Only subkeys whose names are exactly four characters long are checked;
                        // all others are skipped.
                        if ((key.Length == 4))
                        {
                            if (GetRegisterAdatper(key, "NetCfgInstanceId") == nt.Id)
                            {
                                string matchingDeviceId = GetRegisterAdatper(key, "MatchingDeviceId");
                                // GetRegisterAdatper returns an empty string on a missing value or
                                // on error, so Length is read without a null check.
                                if (matchingDeviceId.Length >= 12)
                                {
                                    // Lowercases before matching so the PCI or USB vendor prefix
                                    // is found in any letter case.
                                    if (matchingDeviceId.ToLower().Contains("pci\\ven_168c") || matchingDeviceId.ToLower().Contains("usb\\vid_0cf3"))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Info(e.Message);
                // Registry errors are treated as "not a match" rather than passed to the caller.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Reads one value from the class key's subkey named by index, as a string. A missing value
        /// gives an empty string, and any exception, including a missing subkey, also gives an
        /// empty string.
        /// </summary>
        private static String GetRegisterAdatper(String index, String valueName)
        {
            String result = null;

            //About reflection redirection is described in Microsoft documentation below:
            //http://msdn.microsoft.com/en-us/library/aa384235(VS.85).aspx

            try
            {
                var localMachine = Registry.LocalMachine;

                using (var registryKey = localMachine.OpenSubKey(registryBasePath, false))
                {
                    var intf = registryKey.OpenSubKey(index, false);

                    var obj = intf.GetValue(valueName);
                    // The subkey is not inside a using block, so it is closed by hand before the
                    // value is examined.
                    intf.Close();

                    if (null != obj)
                    {
                        result = obj.ToString();
                    }
                    else
                    {
                        result = String.Empty;
                    }

                }

            }
            catch
            {
                return String.Empty;
            }

            return result;

        }

        /// <summary>
        /// Returns the word after partName, e.g. "Vendor Atheros AB12 Adapter" with "Atheros": the
        /// cut skips the name plus one space to "AB12 Adapter", then stops at the next space,
        /// giving "AB12". Returns empty if partName is absent.
        /// </summary>
        private static String GetAdapterBoardName(String fullName, String partName)
        {
            int pos = fullName.IndexOf(partName);
            if (pos == -1)
            {
                return String.Empty;
            }

            fullName = fullName.Substring(pos + partName.Length + 1);
            pos = fullName.IndexOf(' ');

            return pos == -1 ? fullName : fullName.Substring(0, pos);//R-Dakota
        }
    }
}
