/*
 * Tests WirelessConfigurationProxy and AwicMgrProxy against a FakeAwic listening on each proxy's
 * IPC port. Each test opens the fake first, creates the proxy, and waits for the proxy to connect
 * before checking messages in both directions. Once connected, the diagnostics proxy sends five
 * requests. The tests answer them, send AWiC notifications, and check TroubleshootData, the events
 * and the flags. Replies are handled off the test thread, so the tests wait with WaitUntil before
 * asserting. The AwicMgr tests check that EXIT_PROCESS is sent when the application closes, and
 * that nothing is sent when the session is not active.
 */
using System;
using System.Linq;
using Atheros.Remoting;
using Atheros.Toolkit.Win32;
using Brilerel.WirelessConfiguration.Models;
using Brilerel.WirelessConfiguration.Services;
using Xunit;

namespace Brilerel.WirelessConfiguration.Tests
{
    public class ProxyTests : ModuleTest
    {
        /// <summary>Starts the diagnostics proxy, lets it reach the fake AWiCDiag and takes the five requests it sends then.</summary>
        WirelessConfigurationProxy ConnectDiagnostics(FakeAwic awic)
        {
            LeaveSynchronizationContext();
            var proxy = new WirelessConfigurationProxy();
            Disposables.Add(proxy);
            awic.Accept();
            Assert.Equal(
                new[] { "GET_ADAPTERLIST", "GET_ADAPTER_PROFILES", "GET_CURRENT_STATUS", "GET_ADVANCED_STATUS", "GET_DC_STATISTICS" }
                    .Select(name => name + "\tBRILEREL\t"),
                Enumerable.Range(0, 5).Select(_ => awic.Next()));
            return proxy;
        }

        /// <summary>
        /// This waits for availability, not for a message. The AwicMgr tests then expect
        /// EXIT_PROCESS, or nothing at all, as the very next line, so the proxy must send nothing
        /// when it connects.
        /// </summary>
        void ConnectAwicMgr(FakeAwic awic)
        {
            LeaveSynchronizationContext();
            var proxy = new AwicMgrProxy();
            Disposables.Add(proxy);
            awic.Accept();
            WaitUntil(() => proxy.IsAvailable);
        }

        /// <summary>
        /// Makes one profile per flag. Profiles(false, true) gives Profile0 without CCX and
        /// Profile1 with it.
        /// </summary>
        static AdapterProfile[] Profiles(params bool[] isCcxSupported)
        {
            return isCcxSupported.Select((ccx, i) => new AdapterProfile { Name = "Profile" + i, IsCcxSupported = ccx }).ToArray();
        }

        [Fact]
        public void DiagnosticsDataIsFetchedWhenAwicIsReachedAndZeroedWhenItGoes()
        {
            // This fake is not in a using block, because the test disposes it part way through to
            // stand for AWiC going away.
            var awic = new FakeAwic(WirelessConfigurationProxy.IPC_CONTROL_PORT);
            var proxy = ConnectDiagnostics(awic);
            var data = proxy.TroubleshootData;

            // The adapter list arrives as "Atheros AR9285;", and the name is expected without the
            // trailing semicolon.
            awic.Send("GET_ADAPTERLIST", "Atheros AR9285;");
            awic.Send("GET_ADAPTER_PROFILES", Profiles(false, true));
            // CurrentStatusData takes LinkStatus from the current status, and the network name,
            // authentication type and MAC address from the advanced status.
            awic.SendXml("GET_CURRENT_STATUS", "<CurrentStatus><LinkStatus>Associated</LinkStatus></CurrentStatus>");
            awic.Send("GET_ADVANCED_STATUS", new Troubleshoot.AdvancedStatus { NetworkName = "Lab", AuthType = "WPA2", MacAddress = "00-1A-2B-3C-4D-5E" });
            awic.SendXml("GET_DC_STATISTICS", "<DiaDiagnostics><DriverDate>2012-06-15</DriverDate></DiaDiagnostics>");
            // Waiting only for the driver date, which comes in the last reply, relies on the
            // replies being applied in the order they were sent.
            WaitUntil(() => data.DiaDiagnosticsData.DriverDate != null);

            Assert.Equal("Atheros AR9285", data.AdapterName);
            Assert.Equal(new[] { "Profile0", "Profile1" }, data.AdapterProfiles.Select(p => p.Name));
            Assert.Equal("Associated", data.CurrentStatusData.LinkStatus);
            Assert.Equal("Lab", data.CurrentStatusData.NetworkName);
            Assert.Equal("WPA2", data.CurrentStatusData.AuthType);
            Assert.Equal("00-1A-2B-3C-4D-5E", data.CurrentStatusData.MacAddress);
            Assert.Equal(new DateTime(2012, 6, 15).ToShortDateString(), data.DiaDiagnosticsData.DriverDate);
            Assert.True(proxy.IsCardIn);

            // The handler is attached after the connection is made, so only the loss is counted,
            // and it must be counted exactly once.
            var availabilityChanges = 0;
            proxy.IsAvailbleChanged += (s, e) => availabilityChanges++;
            awic.Dispose();
            WaitUntil(() => !proxy.IsAvailable && availabilityChanges == 1);

            // After the loss, the data is zeroed: strings are empty, the profile list is empty,
            // the date is null and the card counts as out.
            Assert.Equal(string.Empty, data.AdapterName);
            Assert.Empty(data.AdapterProfiles);
            Assert.Equal(string.Empty, data.CurrentStatusData.NetworkName);
            Assert.Null(data.DiaDiagnosticsData.DriverDate);
            Assert.False(proxy.IsCardIn);
        }

        [Fact]
        public void CardPlugOutIsAnnounced()
        {
            using (var awic = new FakeAwic(WirelessConfigurationProxy.IPC_CONTROL_PORT))
            {
                var proxy = ConnectDiagnostics(awic);
                var announced = false;
                proxy.IsCardPlugOutChanged += (s, e) => announced = true;

                // CARD_PLUG_OUT clears IsCardIn while the connection stays available.
                awic.Send("CARD_PLUG_OUT", "card");
                WaitUntil(() => announced);

                Assert.False(proxy.IsCardIn);
                Assert.True(proxy.IsAvailable);
            }
        }

        [Fact]
        public void TroubleshootingCollectsItsOutputUntilStopTest()
        {
            using (var awic = new FakeAwic(WirelessConfigurationProxy.IPC_CONTROL_PORT))
            {
                var proxy = ConnectDiagnostics(awic);
                var data = proxy.TroubleshootData;

                // The run status is asserted before any reply arrives, so StartTroubleshooting
                // must set it to running itself, before sending START_TROUBLESHOOTING with the
                // profile as XML.
                proxy.StartTroubleshooting(new TroubleshootProfile { Mode = TroubleshootMode.Profile, ProfileName = "Office" });

                Assert.Equal(TroubleShootingRunStaus.TroubleShootingRunning, data.TroubleshootingRun);
                string name, source, parameterXml;
                MarkupMessage.TryParse(awic.Next(), out name, out source, out parameterXml);
                Assert.Equal("START_TROUBLESHOOTING", name);
                Assert.Equal("BRILEREL", source);
                Assert.Equal("Office", ((TroubleshootProfile)MarkupMessage.FromXml(parameterXml, typeof(TroubleshootProfile))).ProfileName);

                // The entry with empty text is dropped. STOP_TEST from AWiC then marks the run
                // complete.
                awic.Send("START_TROUBLESHOOTING", new Troubleshoot.Troubleshooting { outputType = 2, text = "PING 192.0.2.1" });
                awic.Send("START_TROUBLESHOOTING", new Troubleshoot.Troubleshooting { outputType = 0, text = "" });
                awic.Send("START_TROUBLESHOOTING", new Troubleshoot.Troubleshooting { outputType = 4, text = "PING SUCCESS" });
                awic.Send("STOP_TEST", "done");
                WaitUntil(() => data.TroubleshootingRun == TroubleShootingRunStaus.TroubleShootingComplete);

                Assert.Equal(new[] { "PING 192.0.2.1", "PING SUCCESS" }, data.TroubleshootingData.Select(t => t.text));

                // The proxy's own StopTest sends STOP_TEST with an empty parameter.
                proxy.StopTest();
                Assert.Equal("STOP_TEST\tBRILEREL\t", awic.Next());
            }
        }

        [Fact]
        public void WifiInformationFromAwicGoesIntoTheInformationTheCallerGave()
        {
            using (var awic = new FakeAwic(WirelessConfigurationProxy.IPC_CONTROL_PORT))
            {
                var proxy = ConnectDiagnostics(awic);
                var information = new WiFiInformation();
                // The caller's object is set before the request is sent, so the reply fills that
                // same object.
                proxy.WiFiInfor = information;

                proxy.GetWifiInfo();
                Assert.Equal("GET_WIFI_INFO\tBRILEREL\t", awic.Next());
                // The reply's Loacation field is expected to appear as Location.
                awic.Send("GET_WIFI_INFO", new WifiInfo { Chipset = "Atheros AR9285", Loacation = "PCI bus 3", Channel = "6" });
                WaitUntil(() => information.Channel != null);

                Assert.Equal("Atheros AR9285", information.Chipset);
                Assert.Equal("PCI bus 3", information.Location);
                Assert.Equal("6", information.Channel);
            }
        }

        [Fact]
        public void CcxAdapterIsOneWithAProfileThatSupportsCcx()
        {
            using (var awic = new FakeAwic(WirelessConfigurationProxy.IPC_CONTROL_PORT))
            {
                // Typed as the interface, because GetIsCcxAdapter is called through it.
                IWirelessConfigurationProxy proxy = ConnectDiagnostics(awic);

                awic.Send("GET_ADAPTER_PROFILES", Profiles(false, true));
                // The count goes from 2 to 1, which shows that each reply replaces the profile
                // list instead of adding to it.
                WaitUntil(() => proxy.TroubleshootData.AdapterProfiles.Count == 2);
                Assert.True(proxy.GetIsCcxAdapter());

                awic.Send("GET_ADAPTER_PROFILES", Profiles(false));
                WaitUntil(() => proxy.TroubleshootData.AdapterProfiles.Count == 1);
                Assert.False(proxy.GetIsCcxAdapter());

                // An ArgumentNullException instead of a NullReferenceException shows that
                // GetIsCcxAdapter is a static, extension-style method that checks its argument.
                Assert.Throws<ArgumentNullException>(() => ((IWirelessConfigurationProxy)null).GetIsCcxAdapter());
            }
        }

        [Fact]
        public void AwicMgrIsToldToExitWhenTheApplicationCloses()
        {
            // AwicMgrProxy has a port of its own.
            using (var awic = new FakeAwic(AwicMgrProxy.IPC_CONTROL_PORT))
            {
                ConnectAwicMgr(awic);

                // Raises Disposing, which the proxy answers with EXIT_PROCESS.
                App.Close();

                Assert.Equal("EXIT_PROCESS\tBRILEREL\t", awic.Next());
            }
        }

        [Fact]
        public void NothingIsSentToAwicOnCloseOutsideAnActiveSession()
        {
            using (var awic = new FakeAwic(AwicMgrProxy.IPC_CONTROL_PORT))
            {
                ConnectAwicMgr(awic);
                // The session is made inactive only after the connection, and the base Dispose
                // restores it.
                TerminalServices.IsCurrentProcessSessionActive = false;

                App.Close();

                // A short wait is enough to show that nothing arrives, and it keeps the test
                // quick.
                Assert.Null(awic.Next(500));
            }
        }
    }
}
