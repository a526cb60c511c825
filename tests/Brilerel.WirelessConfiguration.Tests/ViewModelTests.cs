/*
 * Checks the view models and the tray synchronizer against a running monitor. Each test plugs a
 * simulated adapter and starts the monitor, then builds a view model and drives it through
 * navigation or adapter changes. The synopsis and tray menu follow the monitor between
 * OnNavigatedTo and OnNavigatedFrom. After leaving, their commands are null and adapter changes
 * raise no PropertyChanged. The tray synchronizer needs no navigation: constructing it is enough
 * for Tray to reflect the monitor, and Unload ends that.
 */
using System.Collections.Generic;
using System.Net;
using Atheros.Toolkit.Navigability;
using Brilerel.Infrastructure;
using Brilerel.WirelessConfiguration.Services;
using Brilerel.WirelessConfiguration.Views;
using Xunit;

namespace Brilerel.WirelessConfiguration.Tests
{
    public class ViewModelTests : ModuleTest
    {
        [Fact]
        public void SynopsisShowsTheMonitorAndFollowsItsChanges()
        {
            // The adapter is plugged and the monitor started before navigation, so the assertions
            // right after OnNavigatedTo already find a connected adapter.
            var adapter = PlugAdapter("Lab", 80);
            StartMonitor();
            var synopsis = new WCSynopsisViewModel2();
            synopsis.OnNavigatedTo(new NavigationContext());

            Assert.Equal("Atheros AR9285", synopsis.AdapterName);
            Assert.Equal(WlanState.Connected, synopsis.State);
            Assert.Equal("Lab", synopsis.Ssid);
            // A quality of 80 is expected to show as Rssi 4, and the 100 given to Connect below as
            // Rssi 5.
            Assert.Equal(4u, synopsis.Rssi);
            Assert.True(synopsis.IsRadioOn);
            Assert.False(synopsis.IsRadioOffWhenLanConnectedEnabled);

            var changed = new List<string>();
            // Subscribing after navigation records only the notifications caused by the following
            // Connect.
            synopsis.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            adapter.Connect("Office", 100);

            Assert.Equal("Office", synopsis.Ssid);
            Assert.Equal(5u, synopsis.Rssi);
            Assert.Contains("Ssid", changed);
        }

        [Fact]
        public void SynopsisForwardsSignalQualityAsRssiAndStopsOnLeaving()
        {
            var adapter = PlugAdapter("Lab", 80);
            StartMonitor();
            var synopsis = new WCSynopsisViewModel2();
            var navigationContext = new NavigationContext();
            synopsis.OnNavigatedTo(navigationContext);
            var changed = new List<string>();
            synopsis.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            adapter.SignalQuality = 1;

            Assert.Equal(1u, synopsis.Rssi);
            Assert.Contains("Rssi", changed);
            // The view model is expected to raise the monitor's quality change under the name Rssi
            // and never pass SignalQuality through.
            Assert.DoesNotContain("SignalQuality", changed);

            // After leaving, a further quality change must raise nothing, and both commands are
            // cleared to null.
            synopsis.OnNavigatedFrom(navigationContext);
            changed.Clear();
            adapter.SignalQuality = 0;

            Assert.Empty(changed);
            Assert.Null(synopsis.EnableDisableRadioCommand);
            Assert.Null(synopsis.EnableDisableIsRadioOffWhenLanConnectedCommand);
        }

        [Fact]
        public void TrayMenuSwitchesTheRadioWhileNavigatedTo()
        {
            PlugAdapter();
            var monitor = StartMonitor();
            var menu = new TrayWCMenuItemModel();
            var navigationContext = new NavigationContext();

            menu.OnNavigatedTo(navigationContext);
            // With the radio already on, RadioOnCommand is expected to be disabled.
            Assert.False(menu.RadioOnCommand.CanExecute(null));
            menu.RadioOffCommand.Execute(null);
            Assert.False(monitor.IsRadioOn);
            menu.RadioOnCommand.Execute(null);
            Assert.True(monitor.IsRadioOn);

            menu.OnNavigatedFrom(navigationContext);
            Assert.Null(menu.RadioOnCommand);
            Assert.Null(menu.RadioOffCommand);
        }

        [Fact]
        public void TrayShowsTheConnectionAndFollowsTheNetworkName()
        {
            var adapter = PlugAdapter("Lab");
            var monitor = StartMonitor();
            // The synchronizer is not kept: its constructor alone is expected to publish the
            // monitor as the single tray activity and set the indication.
            new WCTrayDataSynchronizer();

            Assert.Same(monitor, Assert.Single(Tray.Activities));
            Assert.Equal(IndicationCategory.Connected, Tray.Indication.Category);
            Assert.Equal("Wireless Configuration", Tray.Indication.Title);
            Assert.Equal("Lab", Tray.Indication.Text);

            adapter.Connect("Office", 80);

            Assert.Equal("Office", Tray.Indication.Text);
        }

        [Fact]
        public void TrayWarnsOfABadAddressAndShowsAnErrorWithoutRadioOrAdapter()
        {
            var adapter = PlugAdapter("Lab");
            var monitor = StartMonitor();
            var synchronizer = new WCTrayDataSynchronizer();

            adapter.IPAddress = IPAddress.Parse("169.254.3.4");
            Assert.Equal(IndicationCategory.Warning, Tray.Indication.Category);

            monitor.RadioOffCommand.Execute(null);
            // Turning the radio off removes the monitor from Tray.Activities and turns the
            // indication into an error.
            Assert.Empty(Tray.Activities);
            Assert.Equal(IndicationCategory.Error, Tray.Indication.Category);
            Assert.Equal("Radio off", Tray.Indication.Text);

            Unplug(adapter);
            Assert.Equal(IndicationCategory.Error, Tray.Indication.Category);
            Assert.Equal("Unknown state", Tray.Indication.Text);

            // After Unload, plugging an adapter no longer updates the tray, so the text stays at
            // its last value.
            synchronizer.Unload();
            PlugAdapter("Lab");
            Assert.Equal("Unknown state", Tray.Indication.Text);
        }
    }
}
