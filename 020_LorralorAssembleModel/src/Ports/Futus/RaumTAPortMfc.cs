using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Room sensor with a mode switch: the driver splits one reading into the temperature
    /// (Current, with Kalibri added) and the switch position (Modus, 1 to 4).
    /// </summary>
    public class RaumTAPortMfc : TemperaturePortMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        /// <summary>Position of the room sensor's switch; 1 when no sensor answers.</summary>
        public PortConnector Modus;

        public RaumTAPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.RaumTA)
        {
            InitRaumTAPortMfc();
        }

        public RaumTAPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.RaumTA)
        {
            InitRaumTAPortMfc();
        }

        private void InitRaumTAPortMfc()
        {
            Modus = new PortConnector(this, 11, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 1d, 4d));
            Modus.CanChangeLimits = false;
            ConnectorList.Add(Modus);
            DisableInterrupt();
        }

        public override void Dispose()
        {
            DisposeConnector(ref Modus);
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
                throw new NotSupportedException("RaumTAPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
