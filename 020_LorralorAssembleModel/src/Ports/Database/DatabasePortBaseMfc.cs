using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// Common base of the ports that send a data record to the server: the record (DataObject)
    /// goes, under the port's ConfigProperty, into the remote data pack of its function block
    /// when the Trigger input is set above zero, or when a subclass passes a change on to this
    /// base. With SendEveryItem each record is kept; otherwise a newer record of the port
    /// replaces one that is still waiting.
    /// </summary>
    public abstract class DatabasePortBaseMfc : PortBaseMfc, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public enum BaseConnectors : byte
        {
            Trigger = 11
        }

        public PortConnector Trigger;

        protected bool SendEveryItem;

        public DatabasePortBaseMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            Trigger = new PortConnector(this, (byte)BaseConnectors.Trigger, true, false, PortConnectorValueTypes.Boolean);
            Trigger.IsImportantForLogic = true;
            ConnectorList.Add(Trigger);
        }

        /// <summary>
        /// The record the port sends.
        /// </summary>
        protected abstract ISerializeMfc DataObject { get; }

        /// <summary>
        /// The property under which the record goes to the server.
        /// </summary>
        protected virtual ConfigProperties ConfigProperty
        {
            get { return ConfigProperties.RemoteData; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                DoPortBaseConnectorValueChanged(connector);
                if (FreigabeEuI && (connector != Trigger || Trigger.Value.HasValueGT0))
                    SendToServer();
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// The plain port handling of a change, without sending.
        /// </summary>
        protected void DoPortBaseConnectorValueChanged(PortConnector connector)
        {
            base.ConnectorValueChanged(connector);
        }

        protected void SendToServer()
        {
            FunctionBlockMfc fb = FunctionBlock;
            if (fb == null || DataObject == null)
                return;
            SchemaMfc schema = fb.Schema;
            if (!schema.SendHistory2Online && !schema.HasRemoteData)
                return;
            DataItem item = new DataItem(ConfigProperty, fb.Serializer.Serialize(DataObject), fb.Guid, FBAddress, Trigger.ConID);
            fb.Packs.RemoteDataPack.Enqueue(item, DateTime.Now.Ticks, SendEveryItem);
            if (Trace)
                SendTraceMessage("SendToServer " + ConfigProperty.ToString());
        }

        public override void Dispose()
        {
            DisposeConnector(ref Trigger);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("DatabasePortBaseMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
