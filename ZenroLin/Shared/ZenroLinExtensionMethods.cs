using System;
using System.Collections.Generic;
using System.Threading;

namespace ZenroLin.Shared
{
    public static class ZenroLinExtensionMethods
    {
        public static class At
        {
            /// <summary>Timers waiting to fire; held here so none is collected before it fires.</summary>
            static readonly List<Timer> pending = new List<Timer>();

            /// <summary>
            /// Runs the action once, after the delay, on a timer thread. An exception it throws is
            /// reported, as a timer thread has no caller to take it.
            /// </summary>
            public static void Do(Action action, TimeSpan delay)
            {
                lock (pending)
                {
                    Timer timer = null;
                    timer = new Timer(state =>
                    {
                        lock (pending)
                        {
                            pending.Remove(timer);
                        }
                        timer.Dispose();
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            ZenroLin.Exceptions.ExceptionHandling.HandleException(ex);
                        }
                    }, null, delay, TimeSpan.FromMilliseconds(-1));
                    pending.Add(timer);
                }
            }
        }
    }
}
