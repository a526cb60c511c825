/*
 * Declares the message types for a remoting channel. Each command class binds a wire name through
 * MarkupCommand to the type of its argument. Each event class binds a name through MarkupEvent to
 * the type of data it carries. Commands that take no input use Nil. Many names, such as
 * GET_ADAPTERLIST or GET_WIFI_INFO, are used by both a command and an event. CARD_PLUG_OUT,
 * GET_CONN_STATUS and RESTART_AWIC exist only as events, and UpdateWCStautsHandler is bound to
 * StatusEvent through MarkupEventHandler.
 */
using System.IO.Pipes;
using Atheros.Remoting;
using Brilerel.Infrastructure;
using Brilerel.WirelessConfiguration.Models;
using System.Diagnostics;

namespace Brilerel.WirelessConfiguration.Services
{
    /// <summary>
    /// UPDATE is one of the few commands with a real argument, a string; most others carry Nil.
    /// </summary>
    [MarkupCommand("UPDATE")]
    public class UpdateCommand : MarkupCommandBase<string> { }
    [MarkupCommand("GET_ADAPTERLIST")]
    public class GetAdpaterListCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("GET_ADAPTER_PROFILES")]
    public class GetAdpaterProfilesCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("GET_CURRENT_STATUS")]
    public class GetCurrentStatusCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("GET_ADVANCED_STATUS")]
    public class GetAdvancedStatusCommand : MarkupCommandBase<Nil> { }
    /// <summary>
    /// Takes a TroubleshootProfile, and the event of the same name carries a
    /// Troubleshoot.Troubleshooting result.
    /// </summary>
    [MarkupCommand("START_TROUBLESHOOTING")]
    public class StartTroubleshootingCommand : MarkupCommandBase<TroubleshootProfile> { }
    [MarkupCommand("GET_DC_STATISTICS")]
    public class GetDCStatisticsCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("STOP_TEST")]
    public class StopTestCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("GET_WIFI_INFO")]
    public class GetWifiInfoCommand : MarkupCommandBase<Nil> { }
    /// <summary>
    /// DISABLE_WIFI carries a bool argument, and GET_DISABLE_STATUS is answered by an event that
    /// also carries a bool.
    /// </summary>
    [MarkupCommand("DISABLE_WIFI")]
    public sealed class DisableWifCommand : MarkupCommandBase<bool> { }
    [MarkupCommand("GET_WIFI_CONNECTION")]
    public sealed class GetWifiConectionCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("RADIO_CLICK")]
    public sealed class RadioBtnClckCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("GET_DISABLE_STATUS")]
    public sealed class GetDisableStatusCommand : MarkupCommandBase<Nil> { }
    [MarkupCommand("GET_RADIO_STATUS")]
    public sealed class GetRadioStatusCommand : MarkupCommandBase<Nil> { }
    /// <summary>
    /// EXIT_PROCESS carries no data; the name alone is the request.
    /// </summary>
    [MarkupCommand("EXIT_PROCESS")]
    public sealed class ExitAwicCommand : MarkupCommandBase<Nil> { }

    /// <summary>
    /// The wire name UPDATE_STATUS differs from the UPDATE command. It carries a whole Troubleshoot
    /// object, while the other troubleshooting events carry its nested types.
    /// </summary>
    [MarkupEvent("UPDATE_STATUS")]
    public class StatusEvent : MarkupEventBase<Troubleshoot> { }
    [MarkupEvent("GET_ADAPTERLIST")]
    public class GetAdapterlistEvent : MarkupEventBase<string> { }
    /// <summary>
    /// Adapter profiles arrive as an array, unlike the adapter list event, which carries a single
    /// string.
    /// </summary>
    [MarkupEvent("GET_ADAPTER_PROFILES")]
    public class GetAdapterProfilesEvent : MarkupEventBase<AdapterProfile[]> { }
    [MarkupEvent("GET_CURRENT_STATUS")]
    public class GetCurrentStatusEvent : MarkupEventBase<Troubleshoot.CurrentStatus> { }
    [MarkupEvent("GET_ADVANCED_STATUS")]
    public class GetAdvancedStatusEvent : MarkupEventBase<Troubleshoot.AdvancedStatus> { }
    [MarkupEvent("START_TROUBLESHOOTING")]
    public class StartTroubleshootingEvent : MarkupEventBase<Troubleshoot.Troubleshooting> { }
    [MarkupEvent("GET_DC_STATISTICS")]
    public class GetDCStatisticsEvent : MarkupEventBase<Troubleshoot.DiaDiagnostics> { }
    [MarkupEvent("STOP_TEST")]
    public class StopTestEvent : MarkupEventBase<string> { }
    /// <summary>
    /// No command has this name, and its payload is a string.
    /// </summary>
    [MarkupEvent("CARD_PLUG_OUT")]
    public class CardPlugOutEvent : MarkupEventBase<string> { }
    [MarkupEvent("GET_WIFI_INFO")]
    public class GetWifiInfoEvent : MarkupEventBase<WifiInfo> { }
    [MarkupEvent("GET_WIFI_CONNECTION")]
    public class GetWifiConectionEvent : MarkupEventBase<WifiNetwork> { }
    /// <summary>
    /// GET_CONN_STATUS is event-only; GET_WIFI_CONNECTION requests connection details and gets a
    /// WifiNetwork back, not a ConnectStatus.
    /// </summary>
    [MarkupEvent("GET_CONN_STATUS")]
    public class GetConnStatusEvent : MarkupEventBase<ConnectStatus> { }
    [MarkupEvent("GET_RADIO_STATUS")]
    public class GetRadioStatusEvent : MarkupEventBase<RadioStatus> { }
    [MarkupEvent("GET_DISABLE_STATUS")]
    public class GetDisableStatusEvent : MarkupEventBase<bool> { }
    /// <summary>
    /// Carries Nil, so only the event name has meaning.
    /// </summary>
    [MarkupEvent("RESTART_AWIC")]
    public class RestartAwicEvent : MarkupEventBase<Nil> { }


    /// <summary>
    /// The attribute links this handler to StatusEvent, and Process receives the event together
    /// with the wireless configuration proxy as its context.
    /// </summary>
    [MarkupEventHandler(typeof(StatusEvent))]
    public class UpdateWCStautsHandler : IDataHandler<IMarkupEvent, IWirelessConfigurationProxy>
    {
        public void Process(IMarkupEvent data, IWirelessConfigurationProxy context)
        {
        }
    }
}
