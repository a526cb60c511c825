/*
 * Carries a troubleshooting mode together with a profile name, as plain settable properties.
 */
namespace Brilerel.WirelessConfiguration.Models
{
    public class TroubleshootProfile
    {
        public TroubleshootMode Mode { get; set; }
        public string ProfileName { get; set; }
    }
}
