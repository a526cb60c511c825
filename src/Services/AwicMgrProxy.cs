/*
 * Client side of an IPC link on control port 7000 to an AWiCMgr helper process, used to make sure
 * that helper exits. It acts when the application is disposing within an active session, or when
 * the session's console or remote connection ends. If the IPC link is available it sends an
 * ExitAwicCommand; otherwise it kills the process whose image matches the expected path. The
 * base-class configuration hooks are left empty, so nothing beyond the base class is set up for
 * sending, event processing or IPC state changes.
 */
namespace Brilerel.WirelessConfiguration.Services
{
    using System;
    using System.Diagnostics;
    using Atheros.Net;
    using Atheros.Remoting;
    using Atheros.Toolkit;
    using Brilerel.Infrastructure;
    public class AwicMgrProxy : ProxyBase<IAwicMgrProxy>, IAwicMgrProxy
    {
        public const string IPC_PROXY = "BRILEREL";
        public const int IPC_CONTROL_PORT = 7000;

        /// <summary>
        /// Initialize runs before the handlers are attached. SessionSwitch is a static event, so
        /// the subscription keeps this proxy reachable while it stays attached.
        /// </summary>
        public AwicMgrProxy() : base(IPC_CONTROL_PORT)
        {
            this.Initialize();
            IAppClosable appClosable = ServiceLocator.GetInstance<IAppClosable>();
            appClosable.Disposing += this.OnApplicationDisposing;
            global::Microsoft.Win32.SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        private void OnApplicationDisposing(object sender, EventArgs e)
        {
            
            // No shutdown is attempted unless ProcessHanlde reports the session as active. In
            // every branch a log line records which path ran.
            if (ProcessHanlde.GetIsProcessSessionActive())
            {
                if (this.IsAvailable)
                {
                    var c = new ExitAwicCommand();
                    c.Source = IPC_PROXY;
                    this.SendCommand(c);
                    Logging.Info("AwicMgrProxy = ProcessHanlde.GetIsProcessSessionActive()");
                }
                else
                {
                    this.ExitAwicMgrWhenNoConnected();
                    Logging.Info("AwicMgrProxy OnApplicationDisposing ExitAwicDiagWhenNoConnected");
                }
            }
            else
            {
                Logging.Info("AwicMgrProxy ! ProcessHanlde.GetIsProcessSessionActive()");
            }
            
        }

        void SystemEvents_SessionSwitch(object sender, global::Microsoft.Win32.SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                // Both disconnect reasons share one path, and it skips the session-active check
                // that OnApplicationDisposing makes. RemoteConnect and every other reason do
                // nothing.
                case global::Microsoft.Win32.SessionSwitchReason.ConsoleDisconnect:
                case global::Microsoft.Win32.SessionSwitchReason.RemoteDisconnect:
                    Logging.Info("AwicMgrProxy SessionSwitchReason.ConsoleDisconnect");
                    if (!this.IsAvailable)
                    {
                        
                        this.ExitAwicMgrWhenNoConnected();
                        Logging.Info("AwicMgrProxy SessionSwitchReason.ConsoleDisconnect ExitAwicMgrWhenNoConnected");
                        
                    }
                    else
                    {
                        Logging.Info("AwicMgrProxy SessionSwitchReason.ConsoleDisconnect ExitAwicMgr by command");
                        var c = new ExitAwicCommand();
                        c.Source = IPC_PROXY;
                        this.SendCommand(c);
                    }
                    break;
                case global::Microsoft.Win32.SessionSwitchReason.RemoteConnect:
                   
                 
                   
                    break;
            }
        }

        private void ExitAwicMgrWhenNoConnected()
        {
            string exeName = "AWiCMgr";
            var file = Process.GetCurrentProcess().MainModule.FileName;
            // Expects the helper beside the application. With the main module at C:\App\Tool.exe,
            // the image path is C:\App\AWiC\AWiCMgr.exe, and both the bare name and that full path
            // go to KillImageMatchPath.
            var folder = file.Substring(0, file.LastIndexOf("\\"));
            string imagePath = folder + @"\AWiC\" + exeName + ".exe";
            ProcessHanlde.KillImageMatchPath(exeName, imagePath);
        }

        public bool IsAvailable
        {
            get
            {
                return this.Ipc.State == IpcState.Available;
            }
        }

        public void SendCommand(IMarkupCommand markupCommand)
        {
            // The proxy passes itself as the context, matching the Context override below.
            this.CommandTransmitter.SendData(markupCommand, this);
        }

        protected override IAwicMgrProxy Context
        {
            get { return this; }
        }

        protected override void ConfigureCommandTransmitter()
        {
        }

        protected override void ConfigureEventProcessor()
        {
        }

        protected override void OnIpcStateChanged(IIpc ipc)
        {
        }
    }
}
