using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// Connectors whose value changed and whose port still has to take the change in. A connector
    /// is queued once: the port reads its current value when it is taken out, so a second change
    /// before that needs no second entry.
    /// </summary>
    public class LogicItemQueue
    {
        private readonly LinkedList<PortConnector> items = new LinkedList<PortConnector>();

        public bool Trace;

        public SchemaMfc Schema;

        public event RssEventHandler ItemEnqueued;

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public void Enqueue(PortConnector connector)
        {
            Add(connector, false);
        }

        /// <summary>
        /// Queues the connector ahead of all others (connectors that must be sent at once).
        /// </summary>
        public void EnqueueFirst(PortConnector connector)
        {
            Add(connector, true);
        }

        private void Add(PortConnector connector, bool first)
        {
            lock (items)
            {
                if (!connector.IsInLogicQueue)
                {
                    connector.IsInLogicQueue = true;
                    if (first)
                        items.AddFirst(connector);
                    else
                        items.AddLast(connector);
                }
            }
            RssEventHandler handler = ItemEnqueued;
            if (handler != null)
                handler(this);
        }

        /// <summary>
        /// The next connector, or null when the queue is empty.
        /// </summary>
        public PortConnector Dequeue()
        {
            lock (items)
            {
                if (items.Count == 0)
                    return null;
                PortConnector connector = items.First.Value;
                items.RemoveFirst();
                connector.IsInLogicQueue = false;
                return connector;
            }
        }

        public void Clear()
        {
            lock (items)
            {
                foreach (PortConnector connector in items)
                    connector.IsInLogicQueue = false;
                items.Clear();
            }
        }
    }
}
