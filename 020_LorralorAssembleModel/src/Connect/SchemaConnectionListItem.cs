/*
 * Keys a connection entry by function block GUID, address and connector ID, and owns a source list
 * and a sink list, each a PortConnectionMfcList constructed with 2. Dispose disposes both lists
 * and sets them to null, so a second call skips them.
 */
namespace Lorralor.Assemble.Model.Connect
{
    using System;
    using Lorralor.Assemble.Model.Ports;

    public class SchemaConnectionListItem : IDisposable
    {
        public ushort FBAddress;
        public byte ConId;
        public string FBGuid;
        public PortConnectionMfcList SourceConnectionList = new PortConnectionMfcList(2);
        public PortConnectionMfcList SinkConnectionList = new PortConnectionMfcList(2);

        public SchemaConnectionListItem(string fbGuid, ushort fbAddress, byte conId)
        {
            this.FBAddress = fbAddress;
            this.ConId = conId;
            this.FBGuid = fbGuid;
        }

        public void Dispose()
        {
            if (this.SourceConnectionList != null)
            {
                this.SourceConnectionList.Dispose();
                this.SourceConnectionList = null;
            }
            if (this.SinkConnectionList != null)
            {
                this.SinkConnectionList.Dispose();
                this.SinkConnectionList = null;
            }
        }
    }
}
