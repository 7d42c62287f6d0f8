using System;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// The ports of a function block, of a module or of an interface's polling lists, in an array
    /// that is copied on every change, so a reader can walk Values while ports are added or
    /// removed. Module lists are ordered by MAddress (AddM), function block lists by FBAddress
    /// (Add). The list does not own its ports: Clear and Dispose only drop the references.
    /// </summary>
    public partial class PortBaseMfcList : IDisposable
    {
        public PortBaseMfc[] Values = new PortBaseMfc[0];

        public int Count
        {
            get { return Values.Length; }
        }

        public bool Contains(PortBaseMfc port)
        {
            return Array.IndexOf(Values, port) >= 0;
        }

        public void Add(PortBaseMfc port)
        {
            Insert(port, false);
        }

        public void AddM(PortBaseMfc port)
        {
            Insert(port, true);
        }

        private void Insert(PortBaseMfc port, bool byMAddress)
        {
            lock (this)
            {
                PortBaseMfc[] values = Values;
                if (Array.IndexOf(values, port) >= 0)
                    return;
                int key = byMAddress ? port.MAddress : port.FBAddress;
                int pos = values.Length;
                while (pos > 0 && (byMAddress ? values[pos - 1].MAddress : values[pos - 1].FBAddress) > key)
                    pos--;
                PortBaseMfc[] newValues = new PortBaseMfc[values.Length + 1];
                Array.Copy(values, 0, newValues, 0, pos);
                newValues[pos] = port;
                Array.Copy(values, pos, newValues, pos + 1, values.Length - pos);
                Values = newValues;
            }
        }

        public bool Remove(PortBaseMfc port)
        {
            lock (this)
            {
                PortBaseMfc[] values = Values;
                int pos = Array.IndexOf(values, port);
                if (pos < 0)
                    return false;
                PortBaseMfc[] newValues = new PortBaseMfc[values.Length - 1];
                Array.Copy(values, 0, newValues, 0, pos);
                Array.Copy(values, pos + 1, newValues, pos, values.Length - pos - 1);
                Values = newValues;
                return true;
            }
        }

        public PortBaseMfc FindMAddress(int iMAddress)
        {
            PortBaseMfc[] values = Values;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].MAddress == iMAddress)
                    return values[i];
            }
            return null;
        }

        public PortBaseMfc FindFBAddress(ushort iFBAddress)
        {
            PortBaseMfc[] values = Values;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].FBAddress == iFBAddress)
                    return values[i];
            }
            return null;
        }

        /// <summary>
        /// The lowest module address no port of the list uses.
        /// </summary>
        public ushort GetNextMAddress()
        {
            ushort address = 0;
            while (FindMAddress(address) != null)
                address++;
            return address;
        }

        /// <summary>
        /// The lowest function block address above 0 no port of the list uses.
        /// </summary>
        public ushort GetNextFBAddress()
        {
            ushort address = 1;
            while (FindFBAddress(address) != null)
                address++;
            return address;
        }

        public void Clear()
        {
            Values = new PortBaseMfc[0];
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
