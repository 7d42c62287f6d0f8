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
    /// Temperature input of a Futus module; its types are the sensors it reads.
    /// </summary>
    public class TemperaturePort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public TemperaturePort(ModulBase parent, ushort iMAddress)
            : this(new TemperaturePortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public TemperaturePort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new TemperaturePortMfc(fb, iFBAddress))
        {
        }

        public TemperaturePort(TemperaturePortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_TemperaturePort";
            AddDesignerType((byte)TemperaturePortType.KTY10, TemperaturePortType.KTY10.ToString());
            AddDesignerType((byte)TemperaturePortType.PT1000, TemperaturePortType.PT1000.ToString());
            AddDesignerType((byte)TemperaturePortType.Strahlung, TemperaturePortType.Strahlung.ToString());
            AddDesignerType((byte)TemperaturePortType.Stroemung, TemperaturePortType.Stroemung.ToString());
            AddDesignerType((byte)TemperaturePortType.Widerstand, TemperaturePortType.Widerstand.ToString());
            AddDesignerType((byte)TemperaturePortType.Ni100, TemperaturePortType.Ni100.ToString());
            AddDesignerType((byte)TemperaturePortType.Ni120, TemperaturePortType.Ni120.ToString());
            AddDesignerType((byte)TemperaturePortType.Ni1000T60250, TemperaturePortType.Ni1000T60250.ToString());
            AddDesignerType((byte)TemperaturePortType.Ni1000T50150, TemperaturePortType.Ni1000T50150.ToString());
            AddDesignerType((byte)TemperaturePortType.Ni1000T60250LS, TemperaturePortType.Ni1000T60250LS.ToString());
            AddDesignerType((byte)TemperaturePortType.Ni1000T50150LS, TemperaturePortType.Ni1000T50150LS.ToString());
            AddDesignerType((byte)TemperaturePortType.Pt100, TemperaturePortType.Pt100.ToString());
            AddDesignerType((byte)TemperaturePortType.Pt200, TemperaturePortType.Pt200.ToString());
            AddDesignerType((byte)TemperaturePortType.Pt500, TemperaturePortType.Pt500.ToString());
            AddDesignerType((byte)TemperaturePortType.Pt1000T200850, TemperaturePortType.Pt1000T200850.ToString());
        }

        public override string GetCurrentTypeName()
        {
            return ((TemperaturePortType)PortMfc.ConfigType).ToString();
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
                throw new NotSupportedException("TemperaturePort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
