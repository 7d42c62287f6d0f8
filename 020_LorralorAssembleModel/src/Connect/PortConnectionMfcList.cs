namespace Lorralor.Assemble.Model.Connect
{
    using System;

    /// <summary>
    /// Connections of one connector side or of one function block, in the order they were added.
    /// Readers walk it by index while other threads may add or remove, so Value returns null for
    /// an index that is no longer in range.
    /// </summary>
    public class PortConnectionMfcList : IDisposable
    {
        private PortConnectionMfc[] values;
        private int count;

        public PortConnectionMfcList(int capacity)
        {
            values = new PortConnectionMfc[capacity < 1 ? 1 : capacity];
        }

        public int Count
        {
            get { return count; }
        }

        public PortConnectionMfc Value(int index)
        {
            PortConnectionMfc[] current = values;
            if (index < 0 || index >= count || index >= current.Length)
                return null;
            return current[index];
        }

        public void Add(PortConnectionMfc connection)
        {
            lock (this)
            {
                if (count == values.Length)
                {
                    PortConnectionMfc[] grown = new PortConnectionMfc[values.Length * 2];
                    Array.Copy(values, grown, count);
                    values = grown;
                }
                values[count] = connection;
                count++;
            }
        }

        /// <summary>
        /// Removes the first entry that is this connection and closes the gap. Returns false when
        /// the connection is not in the list.
        /// </summary>
        public bool Remove(PortConnectionMfc connection)
        {
            lock (this)
            {
                int index = Array.IndexOf(values, connection, 0, count);
                if (index < 0)
                    return false;
                Array.Copy(values, index + 1, values, index, count - index - 1);
                count--;
                values[count] = null;
                return true;
            }
        }

        /// <summary>
        /// Drops the references only; the connections themselves are disposed by their owners.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                Array.Clear(values, 0, values.Length);
                count = 0;
            }
        }
    }
}
