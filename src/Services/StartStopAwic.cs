/*
 * Keeps two helper executables, AWiCDiag and AWiCMgr, running beside the current program, and
 * stops launching them once the app closes or the session disconnects. The constructor builds
 * their paths from the current executable's folder, queues the StartAwic loop on the thread pool
 * and waits up to 2 s for its first pass, then hooks app disposal and session switching. Every
 * launch attempt goes through ValidateMutexAndStart, which skips a program that already runs at
 * its expected path or whose named mutex exists. StopAwic and disconnects set
 * IsExitingOrDisconnecting under one lock to halt launches, and a reconnect clears it and queues
 * SessionStartAwic.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Threading;

using Microsoft.Win32;
using Atheros.Toolkit;
using Brilerel.Infrastructure;

namespace Brilerel.WirelessConfiguration.Services
{
    public class StartStopAwic
    {
        /// <summary>
        /// Names of system-wide mutexes: if one can be opened, its program counts as already
        /// running and is not started.
        /// </summary>
        private const string AWICDIAG_GUID = "{39D9FD02-8DF2-4aa1-B905-850F013B3A5A}";
        private const string AWICMGR_GUID = "{DDF41B6D-2229-488e-BE54-D88ACAD7259D}";

        /// <summary>
        /// Image names without extension, used both for GetProcessesByName lookups and to build the
        /// .exe file names in RecordPath.
        /// </summary>
        private string awicDiagImage = "AWiCDiag";
        private string awicMgrImage = "AWiCMgr";

        /// <summary>
        /// Set by RecordPath before any launch; a running process counts as the program only if its
        /// main module path equals one of these exactly.
        /// </summary>
        private string awicDiagPath;
        private string awicMgrPath;

        /// <summary>
        /// Signalled by StartAwic on a pass that may launch, so the constructor's 2-second wait can
        /// end early.
        /// </summary>
        private AutoResetEvent eventForStartAwic = new AutoResetEvent(false);

        /// <summary>
        /// Guards IsExitingOrDisconnecting, so a check of the flag and the launches that follow
        /// form one step with respect to StopAwic or a disconnect.
        /// </summary>
        private object LockAccessIsExitingOrDisconnecting = new object();

        bool IsExitingOrDisconnecting = false;

        public StartStopAwic()
        {
            // Must run before StartAwic is queued, since every launch uses the paths it sets.
            RecordPath();
            ThreadPool.QueueUserWorkItem(StartAwic);

            // Returns false after 2000 ms if no pass signalled in time, for example when the flag
            // was already set; the constructor continues either way and only the log line differs.
            bool ret = eventForStartAwic.WaitOne(2000);
            if (ret)
            {
                Logging.Info("eventForStartAwic.WaitOne(2000)==true");
            }
            else
            {
                Logging.Info("eventForStartAwic.WaitOne(2000)!=true");
            }

            // StopAwic runs when the app-closing service raises Disposing, which blocks further
            // launches.
            var appClosable = ServiceLocator.GetInstance<IAppClosable>();
            appClosable.Disposing += StopAwic;

            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        /* 
         * in session switch function, we will wait 5s,because we find when switch account, the awic may start with bad condition,
         * the BadImageFormatException will happen,and then next exception finally  has a process threadpool started,
         * this will cause failuer
         */
        void SessionStartAwic(object o)
        {
            Logging.Info("SessionStartAwic threadpool");
            Thread.Sleep(5000);
            // Three passes, each with 1 s of sleep before and after, so after the 5 s delay
            // attempts fall at about 6, 8 and 10 s after the reconnect.
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(1000);
                bool lockAcquired = false;
                try
                {
                    // Get the lock in a CER. 
                    // The Finally block will run if the thread is aborted.
                    Monitor.Enter(LockAccessIsExitingOrDisconnecting, ref lockAcquired);
                    if (!IsExitingOrDisconnecting)
                    {
                        // The diagnostics program is checked and started before the manager on
                        // every pass.
                        ValidateMutexAndStart(AWICDIAG_GUID, awicDiagPath, awicDiagImage);
                        ValidateMutexAndStart(AWICMGR_GUID, awicMgrPath, awicMgrImage);
                    }
                }
                finally
                {
                    if (lockAcquired)
                        Monitor.Exit(LockAccessIsExitingOrDisconnecting);
                }
                Thread.Sleep(1000);
            }
        }

        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Logging.Info("StartStopAwic SessionSwitchReason=" + e.Reason.ToString());
            // Only console and remote connect or disconnect are acted on; lock, unlock, logon and
            // other reasons just produce the log line.
            switch (e.Reason)
            {
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                    // Clearing the flag before queueing lets the passes of the new
                    // SessionStartAwic launch the programs.
                    IsExitingOrDisconnecting = false;
                    Logging.Info("StartStopAwic SessionSwitchReason.ConsoleConnect");
                    ThreadPool.QueueUserWorkItem(SessionStartAwic);
                    break;
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                    Logging.Info("StartStopAwic SessionSwitchReason.ConsoleDisconnect");
                    bool lockAcquired = false;
                    try
                    {
                        // Get the lock in a CER. 
                        // The Finally block will run if the thread is aborted.
                        Monitor.Enter(LockAccessIsExitingOrDisconnecting, ref lockAcquired);
                        // Later passes of StartAwic or SessionStartAwic then launch nothing;
                        // processes already running are not stopped here.
                        IsExitingOrDisconnecting = true;
                    }
                    finally
                    {
                        if (lockAcquired)
                            Monitor.Exit(LockAccessIsExitingOrDisconnecting);
                    }
                    break;
            }
        }

        void RecordPath()
        {
            var curImagePath = Process.GetCurrentProcess().MainModule.FileName;
            // Keeps the folder up to the last backslash; for C:\App\wcc.exe this is C:\App, giving
            // C:\App\ihvs\AWiCDiag.exe and C:\App\AWiC\AWiCMgr.exe.
            var wccPath = curImagePath.Substring(0, curImagePath.LastIndexOf("\\"));
            awicDiagPath = wccPath + @"\ihvs\" + awicDiagImage + ".exe";
            awicMgrPath = wccPath + @"\AWiC\" + awicMgrImage + ".exe";
        }

        void StartAwic(object o)
        {
            // Up to five passes. A pass that finds the flag clear launches missing programs and
            // then waits up to 5 s. A pass that finds it set does nothing and does not wait, so
            // the remaining passes finish at once.
            for (int i = 0; i < 5; i++)
            {
                bool lockAcquired = false;
                try
                {
                    // Get the lock in a CER. 
                    // The Finally block will run if the thread is aborted.
                    Monitor.Enter(LockAccessIsExitingOrDisconnecting, ref lockAcquired);
                    if (!IsExitingOrDisconnecting)
                    {
                        // Set before the launches, so the constructor's wait is not held up by
                        // starting the processes.
                        eventForStartAwic.Set();
                        ValidateMutexAndStart(AWICDIAG_GUID, awicDiagPath, awicDiagImage);
                        ValidateMutexAndStart(AWICMGR_GUID, awicMgrPath, awicMgrImage);

                        // Wait with the lock released, so that closing or a session switch need not wait.
                        Monitor.Wait(LockAccessIsExitingOrDisconnecting, 5 * 1000);
                    }
                }
                finally
                {
                    if (lockAcquired)
                        Monitor.Exit(LockAccessIsExitingOrDisconnecting);
                }
            }
            // The event is closed once all five passes are done; only this loop sets it.
            eventForStartAwic.Close();
        }

        /// <summary>
        /// Returns true only if some process with the image name has a main module path equal to
        /// path. An exception is logged and leaves the result as found so far, so a failure before
        /// any match yields false and the caller goes on to the mutex check.
        /// </summary>
        bool checkProcessExit(string path, string image)
        {
            bool ret = false;
            Process[] processList = null;
            try
            {
                processList = Process.GetProcessesByName(image);
                if (processList != null && processList.Length != 0)
                {
                    foreach (Process p in processList)
                    {
                        if (p.MainModule.FileName.Equals(path))
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Info("checkProcessExit" + image + "," + path + ",exception=" + e.Message);
            }
            finally
            {
                if (processList != null && processList.Length != 0)
                {
                    foreach (Process p in processList)
                    {
                        p.Dispose();
                    }
                }
            }
            return ret;
        }

        void ValidateMutexAndStart(string guid, string imagePath, string imageName)
        {
            // The path check comes first; the mutex is only tried when no matching process was
            // found.
            bool isExist = checkProcessExit(imagePath, imageName);
            if (isExist)
            {
                Logging.Info("brilerel checkProcessExit==true," + imageName + " path=" + imagePath);
                return;
            }
            else
            {
                Logging.Info("brilerel checkProcessExit!=true," + imageName + " path=" + imagePath);
            }
            try
            {
                // OpenExisting throws when no mutex of that name exists. The handle is disposed at
                // once because only its existence matters. Any exception, including one for denied
                // access, leads to a launch.
                using (Mutex.OpenExisting(guid))
                {
                    Logging.Info("brilerel start" + imagePath + " Mutex is exist, guid= " + guid);
                }
            }
            catch (Exception ex)
            {
                Logging.Info("brilerel start " + imagePath + " exception=" + ex.Message);
                StartOneAwic(imagePath);
            }
        }

        void StartOneAwic(string path)
        {
            try
            {
                // Failures such as a missing file are logged and swallowed, so the calling pass
                // goes on to the next program.
                Process.Start(path);
                Logging.Info("brilerel start finished " + path);
            }
            catch (Exception ex)
            {
                Logging.Info(ex.Message);
            }
        }

        /// <summary>
        /// Only sets the flag under the lock; it does not end the programs already started.
        /// </summary>
        void StopAwic(object sender, EventArgs e)
        {
            Logging.Info("StopAwic");

            bool lockAcquired = false;
            try
            {
                // Get the lock in a CER. 
                // The Finally block will run if the thread is aborted.
                Monitor.Enter(LockAccessIsExitingOrDisconnecting, ref lockAcquired);
                IsExitingOrDisconnecting = true;
            }
            finally
            {
                if (lockAcquired)
                    Monitor.Exit(LockAccessIsExitingOrDisconnecting);
            }
        }

        void StopAwicDelay()
        {
        }

        /// <summary>
        /// Unlike ProcessHanlde.KillImageMatchPath, there is no per-process try, so an exception
        /// from MainModule or Kill on one process ends the loop for the rest.
        /// </summary>
        void KillImageMatchPath(string image, string path)
        {
            Process[] ps = null;
            try
            {
                ps = Process.GetProcessesByName(image);
                Logging.Info("kill awic count=" + ps.Length.ToString());
                if (ps != null && ps.Length != 0)
                {
                    foreach (Process p in ps)
                    {
                        if(p.MainModule.FileName.Equals(path))
                            p.Kill();
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.Info("kill awic" + exception.Message);
            }
            finally
            {
                if (ps != null && ps.Length != 0)
                {
                    foreach (Process p in ps)
                    {
                        p.Dispose();
                    }
                }
            }
        }
    }
}
