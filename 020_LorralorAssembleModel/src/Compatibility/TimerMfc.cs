using System;
using System.Threading;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// A timer that fires its callback at a point in time (Startticks) or after a number of
    /// milliseconds (StartMs). Without a period it fires once; with a period it repeats until
    /// Stop. Starting again moves the pending point in time.
    /// </summary>
    public class TimerMfc : IDisposable
    {
        private readonly TimerCallback callback;
        private readonly object state;
        private readonly int periodMs;
        private Timer timer;
        private long startTicks;
        private bool isRunning;

        public string Name;

        public TimerMfc(TimerCallback callback, object state)
            : this(callback, state, Timeout.Infinite)
        {
        }

        public TimerMfc(TimerCallback callback, object state, int periodMs)
        {
            this.callback = callback;
            this.state = state;
            this.periodMs = periodMs > 0 ? periodMs : Timeout.Infinite;
            timer = new Timer(OnElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool IsRunning
        {
            get { return isRunning; }
        }

        /// <summary>
        /// The time, in ticks, at which the timer fires next.
        /// </summary>
        public long StartTicks
        {
            get { return startTicks; }
        }

        /// <summary>
        /// Fires at the given time; a time already past fires at once.
        /// </summary>
        public void Startticks(long ticks)
        {
            long dueMs = (ticks - DateTime.Now.Ticks) / TimeSpan.TicksPerMillisecond;
            Start(ticks, dueMs);
        }

        public void StartMs(long ms)
        {
            Start(DateTime.Now.Ticks + ms * TimeSpan.TicksPerMillisecond, ms);
        }

        private void Start(long ticks, long dueMs)
        {
            lock (this)
            {
                if (timer == null)
                    return;
                startTicks = ticks;
                isRunning = true;
                timer.Change(Math.Max(0L, Math.Min(dueMs, int.MaxValue - 1L)), periodMs);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                isRunning = false;
                if (timer != null)
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnElapsed(object o)
        {
            lock (this)
            {
                if (!isRunning)
                    return;
                if (periodMs == Timeout.Infinite)
                    isRunning = false;
                else
                    startTicks = DateTime.Now.Ticks + periodMs * TimeSpan.TicksPerMillisecond;
            }
            try
            {
                callback(state);
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("TimerMfc " + Name, ex);
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                isRunning = false;
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }
    }
}
