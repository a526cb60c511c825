/*
 * Ends running processes that have a given image name and whose main module path matches a given
 * path, and reports whether the current process's session is active. KillImageMatchPath looks
 * processes up by name and compares full module paths, so same-named executables in other folders
 * are left running. It logs each step, swallows every failure, and disposes each Process object it
 * got in a finally block. GetIsProcessSessionActive turns the nullable answer from
 * TerminalServices into a plain bool.
 */
using System;
using System.Diagnostics;


using Atheros.Toolkit;
using Atheros.Toolkit.Win32;
using Brilerel.Infrastructure;

namespace Brilerel.WirelessConfiguration.Services
{
    public static class ProcessHanlde
    {
        /* it is impossible to call this in windows service, 
         * for in windows service process.mainmodule throw exception
         */
        public static void KillImageMatchPath(string image, string path)
        {
            // Declared outside the try so the finally can still dispose whatever array was
            // obtained when a later step throws.
            Process[] ps = null;
            try
            {
                ps = Process.GetProcessesByName(image);
                Logging.Info("kill " + image + " in ProcessHanlde count="+ps.Length.ToString());
                if (ps != null && ps.Length != 0)
                {
                    foreach (Process p in ps)
                    {
                        // Failures are caught per process, so an error on one process, such as
                        // reading MainModule or calling Kill, is logged and the loop goes on to
                        // the next match.
                        try
                        {
                            // string.Equals(string) compares ordinally and is case-sensitive, so
                            // the caller's path must match the module path's casing exactly.
                            if (p.MainModule.FileName.Equals(path))
                            {
                                p.Kill();
                                Logging.Info("finished kill " + image + " in ProcessHanlde");
                            }
                        }
                        catch (Exception exceptionInner)
                        {
                            Logging.Info("kill " + image + " in ProcessHanlde first catch" + exceptionInner.Message);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.Info("kill " + image + " in ProcessHanlde sencond catch" + exception.Message);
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

        public static bool GetIsProcessSessionActive()
        {
            var isActiveSession = TerminalServices.IsCurrentProcessSessionActive;
            // A null result, meaning the state is unknown, counts as inactive and yields false.
            return isActiveSession.HasValue && isActiveSession.Value == true;
        }
    }
}
