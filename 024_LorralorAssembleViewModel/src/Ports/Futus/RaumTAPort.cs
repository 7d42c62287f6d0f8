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
    /// Room sensor input of a Futus module: the temperature and the mode set on the sensor.
    /// </summary>
    public class RaumTAPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public RaumTAPort(ModulBase parent, ushort iMAddress)
            : this(new RaumTAPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public RaumTAPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new RaumTAPortMfc(fb, iFBAddress))
        {
        }

        public RaumTAPort(RaumTAPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_RaumTAPort";
            AddDesignerType((byte)RaumTAPortType.KTY10, RaumTAPortType.KTY10.ToString());
        }

        public override string GetCurrentTypeName()
        {
            return ((RaumTAPortType)PortMfc.ConfigType).ToString();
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
                throw new NotSupportedException("RaumTAPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
