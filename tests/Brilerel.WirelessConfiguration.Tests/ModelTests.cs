/*
 * Tests the module's models and helpers without a host. Synopsis turns its connection state, radio
 * conditions and RSSI into flags, a troubleshooting log becomes text, CurrentStatus and
 * DiaDiagnostics filter what is assigned to them, TimerTool posts to a SynchronizationContext,
 * FileSystemUtility gives a version and date, and WiFiInformation reads the adapter's board and
 * MAC. Several tests set properties one after another and assert after each step, so each
 * assertion depends on the state that the earlier steps left. The registry test writes under
 * HKEY_LOCAL_MACHINE and, in its finally block, deletes only the keys it created.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Brilerel.WirelessConfiguration.Models;
using Brilerel.WirelessConfiguration.Services;
using Microsoft.Win32;
using Xunit;

namespace Brilerel.WirelessConfiguration.Tests
{
    public class ModelTests
    {
        [Theory]
        [InlineData(ConnectionState.Disconnected, false, true, true, false)]
        [InlineData(ConnectionState.Connecting, true, false, false, false)]
        [InlineData(ConnectionState.Connected, false, true, false, false)]
        [InlineData(ConnectionState.Unknown, false, true, false, true)]
        public void SynopsisFlagsFollowTheConnectionState(ConnectionState state, bool isDisOrConnecting, bool isConnect, bool isDisconnect, bool isUnknown)
        {
            // Each row starts from Display, a state that none of the rows uses, so every row's
            // assignment is a change from another state.
            var synopsis = new Synopsis { ConnectionState = ConnectionState.Display };

            synopsis.ConnectionState = state;

            Assert.Equal(isDisOrConnecting, synopsis.IsDisOrConnecting);
            Assert.Equal(isConnect, synopsis.IsConnect);
            Assert.Equal(isDisconnect, synopsis.IsDisconnect);
            Assert.Equal(isUnknown, synopsis.IsUnkownConnect);
        }

        [Fact]
        public void SynopsisAllowsARadioActionOnlyWithPermissionAndNothingAgainstIt()
        {
            // With only the permission set, the other inputs are at their defaults, and those
            // defaults allow a radio action and report the radio as on.
            var synopsis = new Synopsis { HasPermissionForRadio = true };
            Assert.True(synopsis.IsCanRadioAction);
            Assert.True(synopsis.IsRadioOn);

            // Disabling WLAN blocks the radio action only while the LAN counts as active. Clearing
            // IsLanActive lifts the block again, even though IsDisableWlan stays true for the rest
            // of the test.
            synopsis.IsDisableWlan = true;
            Assert.False(synopsis.IsCanRadioAction);
            synopsis.IsLanActive = false;
            Assert.True(synopsis.IsCanRadioAction);

            // A radio switched off in hardware blocks the action and reads as radio off. The
            // switch is restored afterwards so that each later step tests a single cause.
            synopsis.HardwareStatus = DCRadioState.DC_Radio_Off;
            Assert.False(synopsis.IsCanRadioAction);
            Assert.False(synopsis.IsRadioOn);
            synopsis.HardwareStatus = DCRadioState.DC_Radio_On;

            // With the background application off, the result is the same as with the hardware
            // switch off, and it is restored for the same reason.
            synopsis.IsBackAppOn = false;
            Assert.False(synopsis.IsCanRadioAction);
            Assert.False(synopsis.IsRadioOn);
            synopsis.IsBackAppOn = true;

            // Without permission, both the radio action and the option to disable WLAN are
            // refused.
            synopsis.HasPermissionForRadio = false;
            Assert.False(synopsis.IsCanRadioAction);
            Assert.False(synopsis.IsDisableWlanEnabled);
        }

        [Fact]
        public void SynopsisShowsOneSignalBarForItsRssi()
        {
            // Rssi_0 to Rssi_5 behave as six exclusive bars. Rssi 3 lights only Rssi_3.
            var synopsis = new Synopsis { Rssi = 3 };
            Assert.Equal(new[] { false, false, false, true, false, false },
                new[] { synopsis.Rssi_0, synopsis.Rssi_1, synopsis.Rssi_2, synopsis.Rssi_3, synopsis.Rssi_4, synopsis.Rssi_5 });

            // A value above the last bar, here 7, shows the top bar, Rssi_5, and clears the bar
            // that was lit before.
            synopsis.Rssi = 7;
            Assert.True(synopsis.Rssi_5);
            Assert.False(synopsis.Rssi_3);

            // ZeroSelf brings the signal back to the bottom bar.
            synopsis.ZeroSelf();
            Assert.True(synopsis.Rssi_0);
        }

        [Fact]
        public void TroubleshootingLogAsTextSkipsEmptyLines()
        {
            // The log mixes text with padding, a null text, text that is only blanks, and a
            // success message.
            var log = new ObservableCollection<Troubleshoot.Troubleshooting>
            {
                new Troubleshoot.Troubleshooting { text = " PING 192.0.2.1 " },
                new Troubleshoot.Troubleshooting { text = null },
                new Troubleshoot.Troubleshooting { text = "  " },
                new Troubleshoot.Troubleshooting { outputType = (int)TroubleshootIndicationType.SUCCESS_MSG, text = "PING SUCCESS" },
            };

            Assert.Equal("PING 192.0.2.1" + Environment.NewLine + "PING SUCCESS" + Environment.NewLine, TroubleshootingToString.Convert(log));
            Assert.Equal(string.Empty, TroubleshootingToString.Convert(null));
        }

        [Fact]
        public void RadioStatusIsClearedUntilReceivedThenShownOrRadioOn()
        {
            // While _clearRadioStatusOnOff is set, a newly assigned RadioStatus reads as empty.
            // The test clears that public field itself to stand for the status having been
            // received.
            var status = new Troubleshoot.CurrentStatus { RadioStatus = "Radio off by switch" };
            Assert.Equal(string.Empty, status.RadioStatusOnOff);

            status._clearRadioStatusOnOff = false;
            Assert.Equal("Radio off by switch", status.RadioStatusOnOff);

            // A status that is only blank reads as "Radio on".
            status.RadioStatus = " ";
            Assert.Equal("Radio on", status.RadioStatusOnOff);
        }

        [Fact]
        public void AnUnparsableDriverDateIsLeftOut()
        {
            // A date that does not parse, such as "June 2012", leaves DriverDate null.
            var diagnostics = new Troubleshoot.DiaDiagnostics { DriverDate = "June 2012" };
            Assert.Null(diagnostics.DriverDate);

            // A valid date followed by an invalid one keeps the valid one. It is shown as a short
            // date in the current culture.
            diagnostics.DriverDate = "2012-06-15";
            diagnostics.DriverDate = "2012-13-40";
            Assert.Equal(new DateTime(2012, 6, 15).ToShortDateString(), diagnostics.DriverDate);
        }

        /// <summary>
        /// Runs each posted callback at once on the posting thread and then signals Posted, so a
        /// test can wait for the first post.
        /// </summary>
        sealed class RecordingContext : SynchronizationContext
        {
            public readonly ManualResetEventSlim Posted = new ManualResetEventSlim();

            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
                Posted.Set();
            }
        }

        [Fact]
        public void TimerPostsItsCallbackToTheContext()
        {
            var context = new RecordingContext();
            var calls = 0;
            // When the fourth argument is true, the callback reaches the context within five
            // seconds. When it is false, nothing is posted within 200 ms.
            using (var timer = TimerTool.CreateTimter(context, 20, _ => Interlocked.Increment(ref calls), true))
            {
                Assert.True(context.Posted.Wait(5000));
                Assert.True(calls > 0);
            }

            var idle = new RecordingContext();
            using (TimerTool.CreateTimter(idle, 20, _ => { }, false))
            {
                Assert.False(idle.Posted.Wait(200));
            }
        }

        [Fact]
        public void VersionDateOfAFileOrNothingWithoutOne()
        {
            // The path of the assembly that holds WlanMonitor, used as a file that surely exists.
            var module = typeof(WlanMonitor).Assembly.Location;

            // The expected text is the file version, four spaces, and the file's last write date
            // in short form. A file that does not exist gives an empty string.
            Assert.Equal("1.0.0.0    " + File.GetLastWriteTime(module).ToShortDateString(), FileSystemUtility.GetVersionDate(module));
            Assert.Equal(string.Empty, FileSystemUtility.GetVersionDate(module + ".missing"));
        }

        [Fact]
        public void BoardAndMacOfTheAtherosAdapterComeFromTheRegistryAndTheNic()
        {
            const string classKey = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}";
            // Takes the first interface whose physical address has 12 hex digits, that is, a
            // six-byte MAC.
            var nic = NetworkInterface.GetAllNetworkInterfaces().First(n => n.GetPhysicalAddress().ToString().Length == 12);
            // Finds the shortest prefix of the key path that does not exist yet, so that the
            // finally block deletes exactly what this test creates. If the whole path already
            // exists, only the 0042 subkey is deleted.
            var created = classKey.Split('\\').Select((_, i) => string.Join("\\", classKey.Split('\\').Take(i + 1)))
                .FirstOrDefault(key => Registry.LocalMachine.OpenSubKey(key) == null) ?? classKey + @"\0042";
            try
            {
                // Ties the made-up adapter key to the real interface through NetCfgInstanceId and
                // gives it a device id and an INF section.
                using (var adapterKey = Registry.LocalMachine.CreateSubKey(classKey + @"\0042"))
                {
                    adapterKey.SetValue("NetCfgInstanceId", nic.Id);
                    adapterKey.SetValue("MatchingDeviceId", @"pci\ven_168c&dev_002b");
                    adapterKey.SetValue("InfSection", "Dakota_9285.ndi");
                }

                var information = new WiFiInformation();
                information.GetData();

                var mac = nic.GetPhysicalAddress().ToString();
                // The board comes from the values written above.
                Assert.Equal("AR9285", information.Board);
                // The MAC is expected as six hyphen-separated pairs, so "001A2B3C4D5E" becomes
                // "00-1A-2B-3C-4D-5E".
                Assert.Equal(string.Join("-", Enumerable.Range(0, 6).Select(i => mac.Substring(2 * i, 2))), information.MacAddr);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(created);
            }
        }
    }
}
