/*
 * Collects one SchemaConnectionListItem per (fbGuid, fbAddress, conId) key, each with its own
 * source and sink connection lists, in an ArrayList. The two getters find or create the item for a
 * key and use a ref index as a position hint for repeated lookups. Get only searches and never
 * creates. Connections is a separate PortConnectionMfcList constructed with 100. Dispose disposes
 * it and clears the item list.
 */
namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using System.Collections;
    using Lorralor.Assemble.Model.Ports;

    public class SchemaConnectionList : IDisposable
    {
        public PortConnectionMfcList Connections = new PortConnectionMfcList(100);
        /// <summary>
        /// Holds SchemaConnectionListItem objects; SourceAndSinkConnections exposes this same
        /// ArrayList.
        /// </summary>
        private ArrayList items = new ArrayList();

        public ArrayList SourceAndSinkConnections => this.items;

        public void Add(SchemaConnectionListItem item)
        {
            this.items.Add(item);
        }

        public void Remove(SchemaConnectionListItem item)
        {
            this.items.Remove(item);
        }

        /// <summary>
        /// Looks up the source list for a (fbGuid, fbAddress, conId) key and creates the item if
        /// none exists. If iIndex is below Count and the item at that index matches, it is returned
        /// without a scan. Otherwise a linear scan updates iIndex to the match. If nothing matches,
        /// a new item is appended and iIndex is set to its position. For example, with 3 items, a
        /// hint of 5 and no match, the result is a new item with iIndex 3. A negative hint passes
        /// the bound check and makes the ArrayList indexer throw.
        /// </summary>
        public PortConnectionMfcList GetSourceConnectionList(string fbGuid, ushort fbAddress, byte conId, ref int iIndex)
        {
            int count;
            if (iIndex < this.items.Count)
            {
                SchemaConnectionListItem item = this.items[iIndex] as SchemaConnectionListItem;
                // The `as` cast yields null for any foreign object, which would fail on the member
                // access. String == compares the GUID text by value.
                if (((item.FBGuid == fbGuid) && (item.FBAddress == fbAddress)) && (item.ConId == conId))
                {
                    return item.SourceConnectionList;
                }
            }
            count = this.items.Count;
            for (int i = 0; i < count; i++)
            {
                SchemaConnectionListItem item2 = this.items[i] as SchemaConnectionListItem;
                if (((item2.FBGuid == fbGuid) && (item2.FBAddress == fbAddress)) && (item2.ConId == conId))
                {
                    iIndex = i;
                    return item2.SourceConnectionList;
                }
            }
            SchemaConnectionListItem item3 = new SchemaConnectionListItem(fbGuid, fbAddress, conId);
            iIndex = this.items.Count;
            this.items.Add(item3);
            return item3.SourceConnectionList;
        }

        /// <summary>
        /// Uses the same items and matching as GetSourceConnectionList, so one item serves as both
        /// the source and sink entry for its key.
        /// </summary>
        public PortConnectionMfcList GetSinkConnectionList(string fbGuid, ushort fbAddress, byte conId, ref int iIndex)
        {
            int count;
            if (iIndex < this.items.Count)
            {
                SchemaConnectionListItem item = this.items[iIndex] as SchemaConnectionListItem;
                if (((item.FBGuid == fbGuid) && (item.FBAddress == fbAddress)) && (item.ConId == conId))
                {
                    return item.SinkConnectionList;
                }
            }
            count = this.items.Count;
            for (int i = 0; i < count; i++)
            {
                SchemaConnectionListItem item2 = this.items[i] as SchemaConnectionListItem;
                if (((item2.FBGuid == fbGuid) && (item2.FBAddress == fbAddress)) && (item2.ConId == conId))
                {
                    iIndex = i;
                    return item2.SinkConnectionList;
                }
            }
            SchemaConnectionListItem item3 = new SchemaConnectionListItem(fbGuid, fbAddress, conId);
            iIndex = this.items.Count;
            this.items.Add(item3);
            return item3.SinkConnectionList;
        }

        /// <summary>
        /// Searches without creating anything and returns null when no item matches; the direct
        /// cast throws if the ArrayList holds any other type.
        /// </summary>
        public SchemaConnectionListItem Get(string fbGuid, ushort fbAddress, byte conId)
        {
            int count = this.items.Count;
            for (int i = 0; i < count; i++)
            {
                SchemaConnectionListItem item = (SchemaConnectionListItem) this.items[i];
                if (((item.FBGuid == fbGuid) && (item.FBAddress == fbAddress)) && (item.ConId == conId))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Disposes Connections, but only clears `items`; the contained items are not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (this.Connections != null)
            {
                this.Connections.Dispose();
                this.Connections = null;
            }
            if (this.items != null)
            {
                this.items.Clear();
                this.items = null;
            }
        }
    }
}
