namespace Brilerel.WirelessConfiguration.Services
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using Brilerel.Infrastructure;

    #endregion // Using Directives

    /// <summary>
    /// Win32 imports for registry access, WOW64 file system redirection and computer names, plus
    /// two helpers.
    /// </summary>
    public static class FileSystemUtility
    {
        //Required to query the values of a registry key.
        public const int KEY_QUERY_VALUE = 0x0001;
        // Accesses the 64-bit registry view, also from a 32-bit application.
        public const int KEY_WOW64_64KEY = 0x0100;
        /// <summary>
        /// 0x0001 | 0x0100 = 0x0101: query values in the 64-bit registry view, so a 32-bit process
        /// is not redirected to the 32-bit keys.
        /// </summary>
        public const int KEY_ALL_WOW64 = KEY_QUERY_VALUE | KEY_WOW64_64KEY;
        /// <summary>
        /// Predefined HKEY_LOCAL_MACHINE handle. UIntPtr keeps the high bit of 0x80000002 unsigned.
        /// </summary>
        public static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
        /// <summary>
        /// Name types for GetComputerNameEx.
        /// </summary>
        public enum ComputerNameType : int
        {
            /// <summary>
            /// The values count from 0 in the order GetComputerNameEx expects. Reordering them
            /// changes the number passed to the API, and ComputerNameMax is only the count.
            /// </summary>
            ComputerNameNetBIOS,
            ComputerNameDnsHostname,
            ComputerNameDnsDomain,
            ComputerNameDnsFullyQualified,
            ComputerNamePhysicalNetBIOS,
            ComputerNamePhysicalDnsHostname,
            ComputerNamePhysicalDnsDomain,
            ComputerNamePhysicalDnsFullyQualified,
            ComputerNameMax
        }

        /// <summary>
        /// Open and retrieves the specified value.  
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

        /// <summary>  
        /// Close the registry.  
        /// </summary>  
        [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegCloseKey(IntPtr hKey);

        /// <summary>  
        /// Retrieves a registry value based on the open registry.  
        /// </summary>  
        [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 RegQueryValueEx(IntPtr hKey,
                String lpValueName,
                Int32 lpReserved,
                out uint lpType,
                StringBuilder lpData,
                ref uint lpcbData);  

        /// <summary>  
        /// Disable reflection redirection based on the 32-bit platform.  
        /// </summary>  
        [DllImport("Kernel32.dll", EntryPoint = "Wow64DisableWow64FsRedirection", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);  

        /// <summary>  
        /// Restore reflection to stop the implicit file system.  
        /// </summary>  
        [DllImport("Kernel32.dll", EntryPoint = "Wow64RevertWow64FsRedirection", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);  
        
        /// <summary>  
        /// Disable the system registry key redirection.  
        /// </summary>  
        [DllImport("Advapi32.dll", EntryPoint = "RegDisableReflectionKey", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern long RegDisableReflectionKey(IntPtr hKey);  

        /// <summary>  
        /// Enable system of registry key redirect.  
        /// </summary>  
        [DllImport("Advapi32.dll", EntryPoint = "RegEnableReflectionKey", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern long RegEnableReflectionKey(IntPtr hKey);  


        #region PInvoke  

        /// <summary>  
        /// Use to get the computer or device name.  
        /// </summary>  
        [DllImport("Kernel32.dll", EntryPoint = "GetComputerNameEx", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetComputerNameEx(uint nameType, //ComputerNameType Enumerated type  
              StringBuilder lpBuffer,
              ref uint lpnSize);
        #endregion  

        #region Helper method  

        /// <summary>  
        /// Get the type of computer or device name.  
        /// </summary>  
        /// <param name="nameType">Specified type.</param>  
        /// <returns>Device name.</returns>  
        public static string GetComputerName(ComputerNameType nameType)
        {
            string result = string.Empty;
            // The buffer holds 1000 characters. On entry size is the buffer length; on success the
            // API replaces it with the number of characters copied, excluding the terminator.
            uint capacity = 1000;
            uint size = capacity;
            StringBuilder sb = new StringBuilder((int)capacity);

            //succseed:1  Failed:0.  
            if (GetComputerNameEx((uint)nameType, sb, ref size))
            {
                // size trims the builder to the returned name. A failed call, such as a name
                // longer than the buffer, leaves the result empty.
                result = sb.ToString(0, (int)size);
            }

            return result;
        }

        /// <summary>
        /// Gets the file version and last write date of a file.
        /// </summary>
        /// <param name="filePath"></param>
        public static string GetVersionDate(string filePath)
        {
            string verResult = "";
            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(filePath);
                verResult = string.Format("{0}.{1}.{2}.{3}",
                    versionInfo.FileMajorPart,
                    versionInfo.FileMinorPart,
                    versionInfo.FileBuildPart,
                    versionInfo.FilePrivatePart);

                // If only the date read fails, the version text already built is returned without
                // a date.
                DateTime dtm = File.GetLastWriteTime(filePath);

                verResult += "    " + dtm.ToShortDateString();
            }
            catch (FileNotFoundException fnf)
            {
                Logging.Info(fnf.Message);
            }
            catch (Exception e)
            {
                Logging.Info(e.Message);
            }
            return verResult;
        }

        #endregion
      
    }

}
