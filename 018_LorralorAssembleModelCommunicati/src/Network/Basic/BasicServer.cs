using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Communication.Network.Basic
{
    /// <summary>
    /// The workers of one kind a server holds.
    /// </summary>
    public class BasicServer
    {
        private readonly List<BasicWorker> workers = new List<BasicWorker>();

        /// <summary>
        /// A copy, so the pool may change while a caller walks it.
        /// </summary>
        public BasicWorker[] Workers
        {
            get
            {
                lock (workers)
                {
                    return workers.ToArray();
                }
            }
        }

        public void Add(BasicWorker worker)
        {
            lock (workers)
            {
                workers.Add(worker);
            }
        }

        public void Remove(BasicWorker worker)
        {
            lock (workers)
            {
                workers.Remove(worker);
            }
        }
    }
}
