/*
 * Provides the base fixture and test doubles that let module tests run the module as the host
 * would. Each test's constructor registers an AppClosable and a TrayRecorder with the service
 * locator and resets two settings. Helpers plug fake adapters, start the real WlanMonitor and poll
 * for a condition. Dispose then undoes all of it, disposing the objects the test registered in
 * reverse order. HoldingContext delays posted work until the test releases it, and FakeAwic plays
 * the AWiC process on a loopback port. A test must create a FakeAwic before the proxy it serves,
 * because the fake's listener has to exist for the proxy to connect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Atheros.Net;
using Atheros.Remoting;
using Atheros.Toolkit;
using Atheros.Toolkit.Win32;
using Brilerel.Infrastructure;
using Brilerel.WirelessConfiguration.Services;
using Xunit;

// The tests share the settings file, the service locator, the stand-ins and the AWiC ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brilerel.WirelessConfiguration.Tests
{
    /// <summary>
    /// Joins the module as the host does (IAppClosable and ITrayDataService registered, the real WlanMonitor as
    /// IWlanMonitor) and leaves the settings, the service locator and the stand-ins as it found them.
    /// </summary>
    public abstract class ModuleTest : IDisposable
    {
        /// <summary>
        /// The folder name includes the process id, so test runs in separate processes do not share
        /// a settings file.
        /// </summary>
        static readonly string SettingsFolder = Path.Combine(Path.GetTempPath(), "brilerel-tests-" + Process.GetCurrentProcess().Id);

        protected readonly TrayRecorder Tray = new TrayRecorder();
        protected readonly AppClosable App = new AppClosable();
        protected readonly List<IDisposable> Disposables = new List<IDisposable>();
        readonly List<WlanAdapter> _adapters = new List<WlanAdapter>();

        /// <summary>
        /// This runs before any constructor reaches ConfigurationSettings.Default. The default
        /// instance fixes its path when it is first built, so setting the variable after that would
        /// not move the file.
        /// </summary>
        static ModuleTest()
        {
            // The settings file lives under the application data folder, which is $XDG_CONFIG_HOME under Mono.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", SettingsFolder);
        }

        protected ModuleTest()
        {
            ServiceLocator.Register<IAppClosable>(App);
            ServiceLocator.Register<ITrayDataService>(Tray);
            // Both radio settings start off in every test, whatever an earlier test wrote.
            SetSetting("IsRadioOffWhenLanConnectedEnabled", false);
            SetSetting("IsRadioDisabled", false);
        }

        /// <summary>
        /// A key that was never written reads as false.
        /// </summary>
        protected static bool GetSetting(string key)
        {
            return ConfigurationSettings.Default.GetValueByKey(key, false);
        }

        protected static void SetSetting(string key, bool value)
        {
            ConfigurationSettings.Default.SetValueByKey(key, value);
        }

        /// <summary>
        /// xunit runs a test under a SynchronizationContext that posts to the thread pool; the module's code and the
        /// stand-ins run on the test's thread without one, as in a console host.
        /// </summary>
        protected static void LeaveSynchronizationContext()
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }

        /// <summary>
        /// Connects the adapter before plugging it in, so it appears already connected with the
        /// given SSID and quality. It is tracked so that Dispose can unplug it if the test does
        /// not.
        /// </summary>
        protected WlanAdapter PlugAdapter(string ssid = "Lab", uint signalQuality = 80, string description = "Atheros AR9285")
        {
            var adapter = new WlanAdapter(description) { IPAddress = IPAddress.Parse("192.0.2.10") };
            adapter.Connect(ssid, signalQuality);
            _adapters.Add(adapter);
            WlanAdapterManager.Plug(adapter);
            return adapter;
        }

        /// <summary>
        /// Removing the adapter from tracking keeps Dispose from unplugging it a second time.
        /// </summary>
        protected void Unplug(WlanAdapter adapter)
        {
            _adapters.Remove(adapter);
            WlanAdapterManager.Unplug(adapter);
        }

        /// <summary>
        /// Clears the context before creating the monitor. The monitor is registered as
        /// IWlanMonitor for code that resolves it through the service locator, and it is disposed
        /// with the test.
        /// </summary>
        protected WlanMonitor StartMonitor()
        {
            LeaveSynchronizationContext();
            var monitor = new WlanMonitor();
            ServiceLocator.Register<IWlanMonitor>(monitor);
            Disposables.Add(monitor);
            return monitor;
        }

        /// <summary>
        /// Polls every 20 ms and fails with "timed out" after five seconds. A condition that is
        /// already true returns without sleeping.
        /// </summary>
        protected static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            for (var i = Disposables.Count - 1; i >= 0; i--)
            {
                Disposables[i].Dispose();
            }

            foreach (var adapter in _adapters)
            {
                WlanAdapterManager.Unplug(adapter);
            }

            LanConnectivityObserver.IsCablePlugged = false;
            TerminalServices.IsCurrentProcessConsoleSession = true;
            TerminalServices.IsCurrentProcessSessionActive = true;
            ServiceLocator.Register<IWlanMonitor>(null);
            ServiceLocator.Register<IAppClosable>(null);
            ServiceLocator.Register<ITrayDataService>(null);
            if (Directory.Exists(SettingsFolder))
            {
                Directory.Delete(SettingsFolder, true);
            }
        }
    }

    /// <summary>
    /// Close raises Disposing as the host does when the application closes. With no handler
    /// attached, it does nothing.
    /// </summary>
    public sealed class AppClosable : IAppClosable
    {
        public event EventHandler Disposing;

        public void Close()
        {
            Disposing?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The host's tray: what is shown now.</summary>
    public sealed class TrayRecorder : ITrayDataService
    {
        public readonly List<object> Activities = new List<object>();
        public readonly List<Indication> Indications = new List<Indication>();

        public Indication Indication
        {
            // Assert.Single fails the test unless exactly one indication is shown.
            get { return Assert.Single(Indications); }
        }

        public void AddActivity(object activity) => Activities.Add(activity);

        /// <summary>
        /// Removing an activity that was never added fails the test.
        /// </summary>
        public void RemoveActivity(object activity) => Assert.True(Activities.Remove(activity));

        public void AddIndication(Indication indication) => Indications.Add(indication);

        /// <summary>
        /// The same check applies to indications.
        /// </summary>
        public void RemoveIndication(Indication indication) => Assert.True(Indications.Remove(indication));
    }

    /// <summary>A SynchronizationContext that holds what is posted to it until Release.</summary>
    public sealed class HoldingContext : SynchronizationContext
    {
        readonly Queue<Action> _posted = new Queue<Action>();

        /// <summary>
        /// Queues each callback instead of running it.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue(() => d(state));

        /// <summary>
        /// Runs the queued callbacks in order on the caller's thread. Callbacks posted while it
        /// runs are run too, because the loop checks the count again after each one.
        /// </summary>
        public void Release()
        {
            while (_posted.Count > 0)
            {
                _posted.Dequeue()();
            }
        }
    }

    /// <summary>The AWiC end of the IPC on a loopback port, speaking the Remoting replacement's messages.</summary>
    public sealed class FakeAwic : IDisposable
    {
        readonly TcpListener _listener;
        readonly BlockingCollection<string> _received = new BlockingCollection<string>();
        TcpClient _client;
        StreamWriter _writer;

        /// <summary>
        /// Listens on the loopback address only. This must happen before the proxy is created, so
        /// that its connection finds a listener.
        /// </summary>
        public FakeAwic(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
        }

        /// <summary>
        /// Waits up to five seconds for the proxy to connect. A background thread then queues each
        /// received line until the stream closes.
        /// </summary>
        public void Accept()
        {
            var accept = _listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(5000), "the proxy did not connect");
            _client = accept.Result;
            var stream = _client.GetStream();
            // Writes UTF-8 without a byte order mark and ends lines with "\n". AutoFlush sends
            // each message at once.
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream);
            new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        _received.Add(line);
                    }
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The next message received, or null when none comes within the time given.</summary>
        public string Next(int milliseconds = 5000)
        {
            string line;
            return _received.TryTake(out line, milliseconds) ? line : null;
        }

        /// <summary>
        /// Serializes the parameter to XML and sends it with AWiCDiag as the source.
        /// </summary>
        public void Send(string name, object parameter) => SendXml(name, MarkupMessage.ToXml(parameter));

        public void SendXml(string name, string parameterXml) => _writer.WriteLine(MarkupMessage.Format(name, "AWiCDiag", parameterXml));

        /// <summary>
        /// Closing the client is how a test makes AWiC go away while the proxy is still running.
        /// </summary>
        public void Dispose()
        {
            _client?.Close();
            _listener.Stop();
        }
    }
}
