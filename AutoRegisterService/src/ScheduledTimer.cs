/*
 * Arms a one-shot timer for the next trigger time of a WatchSchedule, and lets the caller disarm
 * it. ETA keeps the time from the last SetTimer even when that time was already past and no timer
 * was armed.
 */
using System;
using System.Threading;
using Elysium.K2.Util;

namespace Elysium.K2.AutoRegister
{
    public class ScheduledTimer : IDisposable
    {
        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(ScheduledTimer));
        /// <summary>
        /// A period of -1 ms is Timeout.Infinite, so the timer fires once and does not repeat.
        /// </summary>
        private static readonly TimeSpan PERIOD_ONCE = new TimeSpan(0, 0, 0, 0, -1);
        private Timer timer = null;
        private DateTime _eta;
        public DateTime ETA
        {
            get
            {
                return _eta;
            }
        }

        public ScheduledTimer()
        {
        }

        public Timer SetTimer(WatchSchedule schedule, Action<object> timerDelegate, object state = null)
        {
            DateTime eta = schedule.WhenToTriggerNext();
            _eta = eta;
            // A trigger time that has already passed arms nothing, and the caller gets null.
            if (eta < DateTime.Now)
            {
                timer = null;
                return null;
            }
            return timer = new Timer(new TimerCallback(timerDelegate), state, new TimeSpan(DateUtil.HowLongUntil(eta)), PERIOD_ONCE);

        }

        /// <summary>
        /// Returns whether a timer was armed. Disposing the Timer does not stop a callback that is
        /// already running.
        /// </summary>
        public bool Deactivate()
        {
            bool activated = (timer != null);
            ((IDisposable)this).Dispose();
            return activated;
        }

        void IDisposable.Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
