// Example host: plays the Brilerel shell's part in loading the Wireless Configuration module, and no more. It registers
// the shell's services, plugs one stand-in Wi-Fi adapter in, loads the module, navigates to the synopsis and tray menu
// view models and prints what they show, prints the diagnostics data fetched from AWiC, and closes as the shell does.
// The WPF views are not created: they need PresentationFramework, which Mono lacks. Start it with stubs/run-host.sh.
namespace Brilerel.Host
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using Atheros.Net;
    using Atheros.Toolkit;
    using Atheros.Toolkit.Navigability;
    using Brilerel.Infrastructure;
    using Brilerel.WirelessConfiguration;
    using Brilerel.WirelessConfiguration.Services;
    using Brilerel.WirelessConfiguration.Views;

    sealed class AppClosable : IAppClosable
    {
        public event EventHandler Disposing;

        public void Close()
        {
            this.Disposing?.Invoke(this, EventArgs.Empty);
        }
    }

    sealed class ConsoleTrayDataService : ITrayDataService
    {
        public void AddActivity(object activity)
        {
            Console.WriteLine("tray: activity added ({0})", activity.GetType().Name);
        }

        public void RemoveActivity(object activity)
        {
            Console.WriteLine("tray: activity removed ({0})", activity.GetType().Name);
        }

        public void AddIndication(Indication indication)
        {
            Console.WriteLine("tray: indication added: {0}, {1}: {2}", indication.Category, indication.Title, indication.Text);
        }

        public void RemoveIndication(Indication indication)
        {
            Console.WriteLine("tray: indication removed: {0}, {1}: {2}", indication.Category, indication.Title, indication.Text);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            var appClosable = new AppClosable();
            ServiceLocator.Register<IAppClosable>(appClosable);
            ServiceLocator.Register<ITrayDataService>(new ConsoleTrayDataService());

            var adapter = new WlanAdapter("Atheros AR9285 Wireless Network Adapter");
            adapter.IPAddress = IPAddress.Parse(args.Length > 2 ? args[2] : "192.0.2.10");
            adapter.Connect(args.Length > 0 ? args[0] : "Brilerel-Lab", args.Length > 1 ? uint.Parse(args[1]) : 80);
            WlanAdapterManager.Plug(adapter);

            var module = new WirelessConfigurationModule();

            var navigationContext = new NavigationContext();
            var synopsis = new WCSynopsisViewModel2();
            var trayMenuItem = new TrayWCMenuItemModel();
            synopsis.OnNavigatedTo(navigationContext);
            trayMenuItem.OnNavigatedTo(navigationContext);
            Console.WriteLine(
                "synopsis: computer {0}, adapter {1}, state {2}, SSID {3}, signal bars {4}, radio on {5}, radio off when LAN connected {6}",
                synopsis.ComputerName, synopsis.AdapterName, synopsis.State, synopsis.Ssid, synopsis.Rssi, synopsis.IsRadioOn, synopsis.IsRadioOffWhenLanConnectedEnabled);
            Console.WriteLine(
                "tray menu: offered on this OS {0}, Radio On enabled {1}, Radio Off enabled {2}",
                OSVersion.GetIsNotGreater62(), trayMenuItem.RadioOnCommand.CanExecute(null), trayMenuItem.RadioOffCommand.CanExecute(null));

            var awicMgr = ServiceLocator.GetInstance<IAwicMgrProxy>();
            var diagnostics = ServiceLocator.GetInstance<IWirelessConfigurationProxy>();
            var data = diagnostics.TroubleshootData;
            for (var i = 0; i < 100 && !(awicMgr.IsAvailable && diagnostics.IsAvailable && data.DiaDiagnosticsData.DriverDate != null); i++)
            {
                Thread.Sleep(100);
            }

            Console.WriteLine("AWiC: AWiCMgr reached {0}, AWiCDiag reached {1}", awicMgr.IsAvailable, diagnostics.IsAvailable);
            Console.WriteLine(
                "diagnostics: adapter {0}; profiles {1}; CCX adapter {2}; network {3}; driver date {4}",
                data.AdapterName, string.Join(", ", data.AdapterProfiles.Select(p => p.Name)), diagnostics.GetIsCcxAdapter(),
                data.CurrentStatusData.NetworkName, data.DiaDiagnosticsData.DriverDate);

            Console.WriteLine("Press Enter to close.");
            Console.ReadLine();

            trayMenuItem.OnNavigatedFrom(navigationContext);
            synopsis.OnNavigatedFrom(navigationContext);
            appClosable.Close();
            module.Unload();
            Console.WriteLine("closed");
        }
    }
}
