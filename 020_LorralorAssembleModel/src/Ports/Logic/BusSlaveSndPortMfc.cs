using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Offers Current in register RegisterID of this controller's Modbus bus slave, where a master
    /// reads it; every change and the schema start hand the value to the slave.
    /// </summary>
    public class BusSlaveSndPortMfc : NetSndPortMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public ushort RegisterID;

        public BusSlaveSndPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.BusSlaveSnd)
        {
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            FunctionBlock.Schema.SendBusSlaveValue(RegisterID, Current);
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Current && FreigabeEuI)
                    FunctionBlock.Schema.SendBusSlaveValue(RegisterID, Current);
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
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
                throw new NotSupportedException("BusSlaveSndPortMfc: Version not supported: " + v.ToString());
            RegisterID = serializer.DeSerializeUshort(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
