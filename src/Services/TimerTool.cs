/*
 * Builds a System.Timers.Timer whose Elapsed handler posts the given callback to the supplied
 * synchronization context, so the callback runs there and not on the timer's thread-pool thread.
 */
namespace Brilerel.WirelessConfiguration.Services
{
    using System;
    using System.Threading;
    using System.Timers;

    public static class TimerTool
    {

        public static System.Timers.Timer CreateTimter(SynchronizationContext SynchronizationContext, int timespan, SendOrPostCallback callbackfunc,Boolean IsEnabled) 
        {
            System.Timers.Timer timer = new System.Timers.Timer(timespan);
            timer.Interval = timespan;
            timer.Enabled = IsEnabled;
            timer.Elapsed += (sender, e) =>
            {
                // Post queues the callback without waiting, passing null as its state.
                SynchronizationContext.Post(callbackfunc, null);
            };
            return timer;
        }
    }
}
