using System;
using System.Threading;

namespace Lorralor.Assemble.Model.Communication.Network.Basic
{
    /// <summary>
    /// A named piece of server work that runs while enabled and reports through WorkerNotification.
    /// RequiredLatency is how long its loop rests after a step that found nothing to do.
    /// </summary>
    public abstract class BasicWorker
    {
        public delegate void WorkerNotificationHandler(BasicWorker worker, object notification);

        public event WorkerNotificationHandler WorkerNotification;

        protected bool enable;

        protected BasicWorker(string name, TimeSpan requiredLatency)
        {
            Name = name;
            RequiredLatency = requiredLatency;
        }

        public string Name { get; }

        public TimeSpan RequiredLatency { get; }

        public abstract void Start();

        public virtual void Stop()
        {
            enable = false;
        }

        protected void RaiseWorkerNotification(BasicWorker worker, object notification)
        {
            WorkerNotification?.Invoke(worker, notification);
        }

        /// <summary>
        /// Repeats step on a background thread while the worker is enabled.
        /// </summary>
        protected void RunLoop(Func<bool> step)
        {
            new Thread(() =>
            {
                while (enable)
                {
                    if (!step())
                    {
                        Thread.Sleep(RequiredLatency);
                    }
                }
            }) { IsBackground = true, Name = Name }.Start();
        }
    }
}
