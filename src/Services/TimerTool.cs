namespace Brilerel.WirelessConfiguration.Services
{
    using System;
    using System.Threading;
    using System.Timers;

    public static class TimerTool
    {

        public static System.Timers.Timer CreateTimter(SynchronizationContext SynchronizationContext, int timespan, SendOrPostCallback callbackfunc,Boolean IsEnabled) 
        {
            System.Timers.Timer timter = new System.Timers.Timer(timespan);
            timter.Interval = timespan;
            timter.Enabled = IsEnabled;
            timter.Elapsed += (sender, e) =>
            {
                SynchronizationContext.Post(callbackfunc, null);
            };
            return timter;
        }
    }
}
