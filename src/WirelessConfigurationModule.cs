namespace Brilerel.WirelessConfiguration
{
    using Atheros.Toolkit;
    using Brilerel.Infrastructure;
    using Brilerel.WirelessConfiguration.Services;
    using Brilerel.WirelessConfiguration.Views;

    /// <summary>
    /// The class the Brilerel host creates to load the module, once it has registered its own services
    /// (IAppClosable, ITrayDataService).
    /// </summary>
    public sealed class WirelessConfigurationModule : IUnloadable
    {
        readonly IWlanMonitor _wlanMonitor;
        readonly WCTrayDataSynchronizer _trayDataSynchronizer;

        public WirelessConfigurationModule()
        {
            // Registered first because WCTrayDataSynchronizer and the view models resolve
            // IWlanMonitor from the ServiceLocator.
            _wlanMonitor = new WlanMonitor();
            ServiceLocator.Register<IWlanMonitor>(_wlanMonitor);

            new StartStopAwic();

            ServiceLocator.Register<IAwicMgrProxy>(new AwicMgrProxy());
            ServiceLocator.Register<IWirelessConfigurationProxy>(new WirelessConfigurationProxy());

            // Built after all registrations, since its constructor resolves IWlanMonitor and the
            // tray service at once.
            _trayDataSynchronizer = new WCTrayDataSynchronizer();
        }

        public void Unload()
        {
            // Detaches from the monitor's events before the monitor is disposed.
            _trayDataSynchronizer.Unload();
            _wlanMonitor.Dispose();
        }
    }
}
