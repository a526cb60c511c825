/*
 * Exercises the monitor's radio switching, its refusal of commands while a change is pending, its
 * access checks outside the console session, and the option that keeps the radio off while a LAN
 * cable is plugged. Each test plugs simulated adapters and starts the monitor. It then drives the
 * monitor through commands, LanConnectivityObserver.IsCablePlugged or TerminalServices, and checks
 * monitor properties and settings read with GetSetting. Tests that install a HoldingContext expect
 * the radio change begun under it to stay pending until Release, so the assertions in between
 * observe that state.
 */
using System.Threading;
using Atheros.Net;
using Atheros.Toolkit.Navigability;
using Atheros.Toolkit.Win32;
using Brilerel.WirelessConfiguration.Services;
using Brilerel.WirelessConfiguration.Views;
using Xunit;

namespace Brilerel.WirelessConfiguration.Tests
{
    public class WlanMonitorTests : ModuleTest
    {
        [Fact]
        public void RadioIsSwitchedFromTheSynopsisAndTheChoiceIsSaved()
        {
            var adapter = PlugAdapter();
            StartMonitor();
            var synopsis = new WCSynopsisViewModel2();
            synopsis.OnNavigatedTo(new NavigationContext());

            // The command toggles: the first run turns the radio off and saves IsRadioDisabled as
            // true, and the second turns it back on and saves false.
            synopsis.EnableDisableRadioCommand.Execute(null);

            // Checks the software radio state on the adapter itself, not just the view model's
            // flag.
            Assert.Equal(Dot11RadioState.Off, adapter.RadioState.SoftwareRadioState);
            Assert.False(synopsis.IsRadioOn);
            Assert.Equal(WlanState.RadioOff, synopsis.State);
            Assert.True(GetSetting("IsRadioDisabled"));

            synopsis.EnableDisableRadioCommand.Execute(null);

            Assert.True(synopsis.IsRadioOn);
            Assert.Equal(WlanState.Connected, synopsis.State);
            Assert.False(GetSetting("IsRadioDisabled"));
        }

        [Fact]
        public void RadioCommandsAreRefusedWhileAChangeIsPending()
        {
            PlugAdapter();
            var monitor = StartMonitor();
            var context = new HoldingContext();

            // The context is set only around Execute, so the change starts under HoldingContext
            // while the assertions below run with none.
            SynchronizationContext.SetSynchronizationContext(context);
            monitor.RadioOffCommand.Execute(null);
            SynchronizationContext.SetSynchronizationContext(null);

            // While the change is pending, all four commands are refused, the LAN option included.
            Assert.False(monitor.RadioOnCommand.CanExecute(null));
            Assert.False(monitor.RadioOffCommand.CanExecute(null));
            Assert.False(monitor.EnableDisableRadioCommand.CanExecute(null));
            Assert.False(monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.CanExecute(null));

            // Once released the radio is off, so the commands that turn it on are enabled again
            // and RadioOffCommand is not.
            context.Release();

            Assert.False(monitor.IsRadioOn);
            Assert.True(monitor.RadioOnCommand.CanExecute(null));
            Assert.False(monitor.RadioOffCommand.CanExecute(null));
            Assert.True(monitor.EnableDisableRadioCommand.CanExecute(null));
        }

        [Fact]
        public void OutsideTheConsoleSessionRadioCommandsNeedWriteAccess()
        {
            var adapter = PlugAdapter();
            var monitor = StartMonitor();
            // Outside the console session the commands follow the adapter's granted radio-state
            // access: ReadAccess disables all three and WriteAccess enables them.
            TerminalServices.IsCurrentProcessConsoleSession = false;

            adapter.RadioStateAccess = WlanGrantedAccess.ReadAccess;
            Assert.False(monitor.RadioOffCommand.CanExecute(null));
            Assert.False(monitor.EnableDisableRadioCommand.CanExecute(null));
            Assert.False(monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.CanExecute(null));

            adapter.RadioStateAccess = WlanGrantedAccess.WriteAccess;
            Assert.True(monitor.RadioOffCommand.CanExecute(null));
            Assert.True(monitor.EnableDisableRadioCommand.CanExecute(null));
            Assert.True(monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.CanExecute(null));
        }

        [Fact]
        public void RadioGoesOffWhileLanIsConnectedAndComesBackWhenItGoes()
        {
            PlugAdapter();
            var monitor = StartMonitor();
            LanConnectivityObserver.IsCablePlugged = true;

            // Enabling the option with the cable already plugged switches the radio off at once
            // and saves the setting.
            monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.Execute(null);

            Assert.True(monitor.IsRadioOffWhenLanConnectedEnabled);
            Assert.True(GetSetting("IsRadioOffWhenLanConnectedEnabled"));
            Assert.False(monitor.IsRadioOn);

            // Unplugging the cable brings the radio back while the option stays enabled.
            LanConnectivityObserver.IsCablePlugged = false;

            Assert.True(monitor.IsRadioOn);
            Assert.True(monitor.IsRadioOffWhenLanConnectedEnabled);
        }

        [Fact]
        public void LanOptionRestoresTheUsersRadioWhenDisabledOrOverriddenByHand()
        {
            PlugAdapter();
            var monitor = StartMonitor();
            LanConnectivityObserver.IsCablePlugged = true;
            monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.Execute(null);

            // Disabling the option restores the radio the user had, which was on, and saves the
            // option as false.
            monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.Execute(null);

            Assert.False(monitor.IsRadioOffWhenLanConnectedEnabled);
            Assert.False(GetSetting("IsRadioOffWhenLanConnectedEnabled"));
            Assert.True(monitor.IsRadioOn);

            monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.Execute(null);
            Assert.False(monitor.IsRadioOn);

            // Switching the radio on by hand while the option holds it off disables the option and
            // leaves both saved settings false.
            monitor.RadioOnCommand.Execute(null);

            Assert.True(monitor.IsRadioOn);
            Assert.False(monitor.IsRadioOffWhenLanConnectedEnabled);
            Assert.False(GetSetting("IsRadioOffWhenLanConnectedEnabled"));
            Assert.False(GetSetting("IsRadioDisabled"));
        }

        [Fact]
        public void ALanChangeDuringARadioChangeIsAppliedAfterItAndFreesTheCommands()
        {
            PlugAdapter();
            var monitor = StartMonitor();
            // The option is enabled with no cable present, so the radio stays on at first.
            monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.Execute(null);
            var context = new HoldingContext();
            SynchronizationContext.SetSynchronizationContext(context);

            // The queued update finds the radio as the user left it: nothing to restore.
            monitor.RadioOffCommand.Execute(null);
            // Both cable changes happen while the radio change is pending, and the final Release
            // must still leave the radio off with its commands usable.
            LanConnectivityObserver.IsCablePlugged = true;
            LanConnectivityObserver.IsCablePlugged = false;
            context.Release();

            Assert.False(monitor.IsRadioOn);
            Assert.True(monitor.RadioOnCommand.CanExecute(null));

            // Switching the radio on by hand disables the option before the queued update runs.
            monitor.RadioOnCommand.Execute(null);
            LanConnectivityObserver.IsCablePlugged = true;
            // The second Release must leave the radio on, the option off and RadioOffCommand
            // enabled, so no pending state lingers.
            context.Release();
            SynchronizationContext.SetSynchronizationContext(null);

            Assert.True(monitor.IsRadioOn);
            Assert.False(monitor.IsRadioOffWhenLanConnectedEnabled);
            Assert.True(monitor.RadioOffCommand.CanExecute(null));
        }

        [Fact]
        public void LanOptionRestsWhileNoAdapterIsPluggedAndReturnsWithOne()
        {
            var adapter = PlugAdapter();
            var monitor = StartMonitor();
            monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.Execute(null);
            LanConnectivityObserver.IsCablePlugged = true;

            // The cable goes away while no adapter is plugged, and the monitor reports Nil
            // meanwhile.
            Unplug(adapter);
            LanConnectivityObserver.IsCablePlugged = false;
            Assert.Equal(WlanState.Nil, monitor.State);

            // A newly plugged adapter finds the option still enabled, and the next cable plug
            // switches its radio off.
            PlugAdapter();
            Assert.True(monitor.IsRadioOffWhenLanConnectedEnabled);
            LanConnectivityObserver.IsCablePlugged = true;
            Assert.False(monitor.IsRadioOn);
        }

        [Fact]
        public void LanOptionIsKeptAcrossRestarts()
        {
            PlugAdapter();
            var monitor = StartMonitor();
            // Enabled with no cable, the option leaves the radio on until a later start finds the
            // cable plugged.
            monitor.EnableDisableIsRadioOffWhenLanConnectedCommand.Execute(null);
            Assert.True(monitor.IsRadioOn);
            // After Dispose, a second monitor is started with the cable plugged, and it must come
            // up with the option enabled and the radio off.
            monitor.Dispose();

            LanConnectivityObserver.IsCablePlugged = true;
            var restarted = StartMonitor();

            Assert.True(restarted.IsRadioOffWhenLanConnectedEnabled);
            Assert.False(restarted.IsRadioOn);
        }

        [Fact]
        public void MonitorFollowsTheFirstAdapterPluggedOrRemoved()
        {
            // Started with no adapter, the monitor reports Nil and refuses the radio command.
            var monitor = StartMonitor();
            Assert.Equal(WlanState.Nil, monitor.State);
            Assert.False(monitor.EnableDisableRadioCommand.CanExecute(null));

            var first = PlugAdapter("Lab", 80, "Atheros AR9285");
            var second = PlugAdapter("Other", 60, "Atheros AR9380");

            // With two adapters the monitor follows the first one plugged. Unplugging it moves the
            // monitor to the second, and unplugging both clears the name and SSID to null.
            Assert.Equal("Atheros AR9285", monitor.AdapterName);
            Assert.Equal(WlanState.Connected, monitor.State);
            Assert.Equal("Lab", monitor.Ssid);

            Unplug(first);
            Assert.Equal("Atheros AR9380", monitor.AdapterName);
            Assert.Equal("Other", monitor.Ssid);

            Unplug(second);
            Assert.Equal(WlanState.Nil, monitor.State);
            Assert.Null(monitor.AdapterName);
            Assert.Null(monitor.Ssid);
        }
    }
}
