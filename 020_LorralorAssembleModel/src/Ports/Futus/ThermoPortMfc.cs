using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Thermostat input of a Futus module: the module's reading (°C) on Current, read every
    /// GetValueInterval seconds.
    /// </summary>
    public class ThermoPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ThermoPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Thermo)
        {
            CreateConnectors();
        }

        public ThermoPortMfc(AnyModulMfc modul, ushort iMAddress)
            : base(modul, iMAddress, PortTypes.Thermo)
        {
            CreateConnectors();
        }

        private void CreateConnectors()
        {
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50, 150));
            ConnectorList.Add(Current);
            GetValueInterval = 10;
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
                throw new NotSupportedException("ThermoPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
