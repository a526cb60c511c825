/*
 * Reports whether any adapter profile in the proxy's troubleshoot data has IsCcxSupported set. An
 * empty profile list gives false, and a null proxy throws ArgumentNullException.
 */
using System;
using System.Linq;
using Brilerel.WirelessConfiguration.Models;
using Brilerel.WirelessConfiguration.Services;

namespace Brilerel.WirelessConfiguration.Services
{
    public static class WirelessConfigurationProxyExtensions
    {
        public static bool GetIsCcxAdapter(this IWirelessConfigurationProxy wcProxy)
        {
            if (wcProxy == null)
            {
                throw new ArgumentNullException("wcProxy");
            }

            return wcProxy.TroubleshootData.AdapterProfiles.FirstOrDefault(p => p.IsCcxSupported) != null;
        }
    }
}
