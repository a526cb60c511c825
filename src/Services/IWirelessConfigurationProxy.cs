/*
 * Declares two service contracts and the kinds of troubleshooting output. The first exposes
 * troubleshooting data, Wi-Fi information, availability and card presence with change events, plus
 * request methods that return nothing, so a caller gets no result from the call itself. The second
 * sends a markup command when available.
 */
namespace Brilerel.WirelessConfiguration.Services
{
    using System;
    using Atheros.Remoting;
    using Brilerel.WirelessConfiguration.Models;

    public interface IWirelessConfigurationProxy
    {
        TroubleshootAllData TroubleshootData { get; }

        WiFiInformation WiFiInfor { get; set; }

        bool IsAvailable { get; }

        bool IsCardIn { get; }

        event EventHandler IsAvailbleChanged;

        event EventHandler IsCardPlugOutChanged;

        void GetAdapterlist();

        void GetAdpaterProfiles();

        void GetCurrentStatus();

        void GetAdvancedStatus();

        void StartTroubleshooting(TroubleshootProfile profile);

        void GetDcStatistics();

        void StopTest();

        void GetWifiInfo();
    }

    public interface IAwicMgrProxy
    {
        bool IsAvailable { get; }

        void SendCommand(IMarkupCommand markupCommand);
    }

    /// <summary>The kind of a troubleshooting output line (Troubleshooting.outputType); 0 is plain text.</summary>
    public enum TroubleshootIndicationType
    {
        /// <summary>
        /// The later members take 2 to 5 by C#'s implicit numbering, and no member has 0, so a
        /// default value of this enum is not a named member.
        /// </summary>
        RESULT_CMD = 1,
        COMMAND,
        ERROR_MSG,
        SUCCESS_MSG,
        MY_SCAN,
    }
}
