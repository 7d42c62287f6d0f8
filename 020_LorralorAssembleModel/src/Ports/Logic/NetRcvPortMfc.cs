using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Receives the value a network send port of another controller sends to this port's name
    /// (SchemaMfc.NetRcvPorts); Current passes it on to the logic.
    /// </summary>
    public class NetRcvPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;
        private SchemaMfc _schema;

        public NetRcvPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.NetRcv)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Number);
            Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
            ConnectorList.Add(Current);
            _schema = fb.Schema;
            _schema.NetRcvPorts.Add(this);
        }

        public override void Dispose()
        {
            _schema.NetRcvPorts.Remove(this);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("NetRcvPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
