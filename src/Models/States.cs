/*
 * Declares enumerations for radio power, connection progress, troubleshooting run progress and
 * troubleshooting mode; no member has an explicit value, so each enumeration numbers its members
 * from zero.
 */
namespace Brilerel.WirelessConfiguration.Models
{
    public enum DCRadioState
    {
        DC_Radio_On,
        DC_Radio_Off,
    }

    public enum ConnectionState
    {
        /// <summary>
        /// Unknown is zero, so a ConnectionState that is never assigned reads as Unknown.
        /// </summary>
        Unknown,
        Disconnected,
        Disconnecting,
        Connecting,
        Connected,
        Display,
        RadioOn,
        RadioOff,
    }

    public enum TroubleShootingRunStaus
    {
        None,
        TroubleShootingRunning,
        TroubleShootingComplete,
    }

    public enum TroubleshootMode
    {
        Profile,
    }
}
