using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Receives what a Modbus master writes to register RegisterID of this controller's bus slave
    /// (SchemaMfc.BusSlaveRcvPorts); Current passes it on, scaled by its decimal places.
    /// </summary>
    public class BusSlaveRcvPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;
        private SchemaMfc _schema;

        public ushort RegisterID;

        public BusSlaveRcvPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.BusSlaveRcv)
        {
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, short.MinValue, ushort.MaxValue));
            ConnectorList.Add(Current);
            _schema = fb.Schema;
            _schema.BusSlaveRcvPorts.Add(this);
        }

        /// <summary>
        /// Clears Current without a signal, so a master writing the same value again is passed on
        /// as a change.
        /// </summary>
        public void ResetRcv()
        {
            Current.ChangeValueWithoutSignal(NullReasons.Reset, DateTime.Now.Ticks);
        }

        public override void Dispose()
        {
            _schema.BusSlaveRcvPorts.Remove(this);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            stream.Write(serializer.SerializeUshort(RegisterID));
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("BusSlaveRcvPortMfc: Version not supported: " + v.ToString());
            RegisterID = serializer.DeSerializeUshort(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
