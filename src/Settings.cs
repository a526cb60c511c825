/*
 * Persists the two radio preferences through ConfigurationSettings.Default; each reads as its
 * stated default when its key is absent.
 */
namespace Brilerel.WirelessConfiguration
{
    using Brilerel.Infrastructure;

    class Settings
    {
        const string IS_RADIO_OFF_WHEN_LAN_CONNECTED = "IsRadioOffWhenLanConnectedEnabled";
        const string IS_RADIO_DISABLED = "IsRadioDisabled";

        public static bool IsRadioOffWhenLanConnectedEnabled
        {
            get
            {
                return ConfigurationSettings.Default.GetValueByKey<bool>(IS_RADIO_OFF_WHEN_LAN_CONNECTED, false);
            }
            set
            {
                ConfigurationSettings.Default.SetValueByKey<bool>(IS_RADIO_OFF_WHEN_LAN_CONNECTED, value);
            }
        }

        public static bool IsRadioEnabled
        {
            get
            {
                // Stored inverted under the IsRadioDisabled key, so a missing key reads as
                // disabled = false, that is, radio enabled.
                var disabled = ConfigurationSettings.Default.GetValueByKey<bool>(IS_RADIO_DISABLED, false);
                return !disabled;
            }
            set
            {
                ConfigurationSettings.Default.SetValueByKey<bool>(IS_RADIO_DISABLED, !value);
            }
        }
    }
}
