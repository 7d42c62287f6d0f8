/*
 * Keeps the PortConnectorEntry objects of one owner port in an array that grows on demand, with
 * only the first `count` slots valid. Add rejects a connector that matches an existing one by port
 * reference and ConID, and gives each new entry an order one above the last entry's order. Remove
 * also removes the connector from the function block port's list when the entry is exposed as a
 * free connector. CreateFBArray rebuilds the list for a function block port from two fixed
 * connectors followed by every free connector found across a list of ports, and points each of
 * those entries' FbPort at that port.
 */
namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using Lorralor.Assemble.Model.Ports;

    public class PortConnectorList : IDisposable
    {
        /// <summary>
        /// Slots at and beyond `count` are null or unused; every loop stops at `count`.
        /// </summary>
        private PortConnectorEntry[] items;
        private int count;
        private PortBaseMfc owner;

        public PortConnectorList(PortBaseMfc port)
        {
            this.owner = port;
            // Starts with room for ten entries; Add grows the array when all slots are filled.
            this.items = new PortConnectorEntry[10];
        }

        public int Count => this.count;

        /// <summary>
        /// Exposes the backing array itself, including unused trailing slots, so callers must bound
        /// loops by Count.
        /// </summary>
        public PortConnectorEntry[] Values => this.items;

        public bool HasFreeConnectors
        {
            get
            {
                for (int i = 0; i < this.count; i++)
                {
                    PortConnectorEntry entry = this.items[i];
                    if (entry.IsFBInput || entry.IsFBOutput)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool HasConnection
        {
            get
            {
                for (int i = 0; i < this.count; i++)
                {
                    if (this.items[i].Connector.IsConnected)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only the upper bound is checked here; a negative index reaches the array access, which
        /// throws as well.
        /// </summary>
        public PortConnectorEntry Get(int iOrder)
        {
            if (iOrder < this.count)
            {
                return this.items[iOrder];
            }
            throw new IndexOutOfRangeException("Circuit Diagram: PortConnectorList:  " + iOrder.ToString());
        }

        /// <summary>
        /// Overwrites a slot without changing `count`; CreateFBArray sets `count` itself before
        /// filling the slots.
        /// </summary>
        private void Set(byte iOrder, PortConnector conn)
        {
            this.items[iOrder] = new PortConnectorEntry(this.owner, iOrder, conn, false, false);
        }

        private void Set(byte iOrder, PortConnector conn, bool hideInput, bool hideOutput)
        {
            this.items[iOrder] = new PortConnectorEntry(this.owner, iOrder, conn, hideInput, hideOutput);
        }

        /// <summary>
        /// Connectors count as equal when they refer to the same port object and have the same
        /// ConID.
        /// </summary>
        private bool IsEqual(PortConnector conn1, PortConnector conn2)
        {
            return ((conn1.Port == conn2.Port) && (conn1.ConID == conn2.ConID));
        }

        public bool Add(PortConnector pcon)
        {
            return this.Add(pcon, false, false);
        }

        /// <summary>
        /// Returns false for a duplicate and true after appending. Orders are not reused: with
        /// orders 0, 1, 2, removing 1 and adding again yields 0, 2, 3. The byte cast wraps, so a
        /// last order of 255 produces 0.
        /// </summary>
        public bool Add(PortConnector pcon, bool hideInput, bool hideOutput)
        {
            byte iOrder;
            int i;
            for (i = 0; i < this.count; i++)
            {
                if (this.IsEqual(this.items[i].Connector, pcon))
                {
                    return false;
                }
            }
            iOrder = 0;
            if (this.count > 0)
            {
                iOrder = (byte) (this.items[this.count - 1].Order + 1);
            }
            if (this.count == this.items.Length)
            {
                // The array grows by exactly one slot per Add once full, so 10 full slots become
                // 11 and the next Add copies again.
                PortConnectorEntry[] entryArray = new PortConnectorEntry[this.count + 1];
                for (i = 0; i < this.count; i++)
                {
                    entryArray[i] = this.items[i];
                    // Clears the old array's slots after copying them into the new array.
                    this.items[i] = null;
                }
                this.items = entryArray;
            }
            this.items[this.count] = new PortConnectorEntry(this.owner, iOrder, pcon, hideInput, hideOutput);
            this.count++;
            return true;
        }

        /// <summary>
        /// Returns false when the list is empty or no entry matches; on success the later entries
        /// shift down one slot and keep their Order values.
        /// </summary>
        public bool Remove(PortConnector pcon)
        {
            if (this.count < 1)
            {
                return false;
            }
            int index = 0;
            while ((index < this.count) && !this.IsEqual(this.items[index].Connector, pcon))
            {
                index++;
            }
            if ((index < this.count) && this.IsEqual(this.items[index].Connector, pcon))
            {
                PortConnectorEntry entry = this.items[index];
                // Only an entry that is marked as a free connector and has an FbPort passes the
                // removal on to that port's list and then loses its FbPort link.
                if (entry.FbPort != null)
                {
                    if ((entry.IsFBInput || entry.IsFBOutput) && (entry.FbPort != null))
                    {
                        // This calls Remove on the function block port's own list, which deletes
                        // that list's entry for the same connector.
                        entry.FbPort.ConnectorList.Remove(pcon);
                        entry.FbPort = null;
                    }
                }
                int target = index;
                for (index += 1; index < this.count; index++)
                {
                    this.items[target] = this.items[index];
                    target++;
                }
                this.count--;
                // Clears the freed last slot so the array does not keep the removed entry.
                this.items[this.count] = null;
            }
            else
            {
                return false;
            }
            return true;
        }

        public PortConnector FindConnectorByConID(ushort iConID)
        {
            for (int i = 0; i < this.count; i++)
            {
                // Matches only connectors whose Port is this list's owner, so entries taken from
                // other ports by CreateFBArray are never found here; returns null when nothing
                // matches.
                if ((this.owner == this.items[i].Connector.Port) && (this.items[i].Connector.ConID == iConID))
                {
                    return this.items[i].Connector;
                }
            }
            return null;
        }

        public PortConnectorEntry FindConnectorEntryByConID(ushort iConID)
        {
            for (int i = 0; i < this.count; i++)
            {
                if ((this.owner == this.items[i].Connector.Port) && (this.items[i].Connector.ConID == iConID))
                {
                    return this.items[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Leaves the list with no array and a count of zero; the entries are dropped without being
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            this.RemoveAllConnectors();
            this.owner = null;
        }

        /// <summary>
        /// Sets `items` to null and `count` to zero; entries are released, not disposed.
        /// </summary>
        public void RemoveAllConnectors()
        {
            if (this.items != null)
            {
                for (int i = 0; i < this.count; i++)
                {
                    if (this.items[i] != null)
                    {
                        this.items[i] = null;
                    }
                }
                this.items = null;
                this.count = 0;
            }
        }

        /// <summary>
        /// Runs two passes over the same ports: the first counts entries flagged as free input or
        /// output, the second fills them in. The flags must not change in between, because the
        /// array is sized as that count plus two. Slot 0 is FreigabeInt, slot 1 is Current, and
        /// free entries follow in port and connector order starting at order 2. Each free entry is
        /// added with hideInput = !IsFBInput and hideOutput = !IsFBOutput. For example, an entry
        /// that is only a free input gets its output side hidden, so its UseOutput and UseParameter
        /// are false.
        /// </summary>
        public void CreateFBArray(PortConnector FreigabeInt, PortConnector Current, PortBaseMfcList PortListMfc, PortBaseMfc fbPort)
        {
            PortConnectorEntry entry;
            int connIndex;
            int portIndex;
            int freeCount = 0;
            int count = PortListMfc.Count;
            for (portIndex = 0; portIndex < count; portIndex++)
            {
                PortBaseMfc countPort = PortListMfc.Values[portIndex];
                int connectorCount = countPort.ConnectorList.Count;
                for (connIndex = 0; connIndex < connectorCount; connIndex++)
                {
                    PortConnectorEntry freeEntry = countPort.ConnectorList.items[connIndex];
                    if (freeEntry.IsFBInput || freeEntry.IsFBOutput)
                    {
                        freeCount++;
                    }
                }
            }
            // Replaces the previous array without disposing its entries; the new array is exactly
            // full, so the next Add grows it by one.
            this.count = freeCount + 2;
            this.items = new PortConnectorEntry[this.count];
            byte iOrder = 0;
            this.Set(iOrder, FreigabeInt);
            iOrder = (byte) (iOrder + 1);
            this.Set(iOrder, Current);
            count = PortListMfc.Count;
            for (portIndex = 0; portIndex < count; portIndex++)
            {
                PortBaseMfc sourcePort = PortListMfc.Values[portIndex];
                int sourceConnectorCount = sourcePort.ConnectorList.Count;
                for (connIndex = 0; connIndex < sourceConnectorCount; connIndex++)
                {
                    entry = sourcePort.ConnectorList.items[connIndex];
                    if (entry.IsFBInput || entry.IsFBOutput)
                    {
                        iOrder = (byte) (iOrder + 1);
                        // Both branches assign the same port, so every free entry ends up pointing
                        // at `fbPort` whatever it pointed to before.
                        if (entry.FbPort == null)
                        {
                            entry.FbPort = fbPort;
                        }
                        else
                        {
                            entry.FbPort = fbPort;
                        }
                        this.Set(iOrder, entry.Connector, !entry.IsFBInput, !entry.IsFBOutput);
                    }
                }
            }
        }

        /// <summary>
        /// Copies ConnValue into Value for every input connector in the list and leaves other
        /// connectors unchanged.
        /// </summary>
        public void RefreshInputValues()
        {
            for (int i = 0; i < this.count; i++)
            {
                PortConnector connector = this.items[i].Connector;
                if (connector.IsInput)
                {
                    connector.Value = connector.ConnValue;
                }
            }
        }
    }
}
