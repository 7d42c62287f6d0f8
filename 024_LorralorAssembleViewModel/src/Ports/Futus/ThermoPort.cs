using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Thermostat input of a Futus module; it has a single type, so it offers none to choose.
    /// </summary>
    public class ThermoPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ThermoPort(ModulBase parent, ushort iMAddress)
            : this(new ThermoPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public ThermoPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new ThermoPortMfc(fb, iFBAddress))
        {
        }

        public ThermoPort(ThermoPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_ThermoPort";
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("ThermoPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
