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
    /// Mixing valve output of a Futus module with its flow temperature sensor; its types are the sensors.
    /// </summary>
    public class MixingPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public MixingPort(ModulBase parent, ushort iMAddress)
            : this(new MixingPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public MixingPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new MixingPortMfc(fb, iFBAddress))
        {
        }

        public MixingPort(MixingPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_MixingPort";
            AddDesignerType((byte)MixingPortType.KTY10, MixingPortType.KTY10.ToString());
            AddDesignerType((byte)MixingPortType.PT1000, MixingPortType.PT1000.ToString());
            AddDesignerType((byte)MixingPortType.Strahlung, MixingPortType.Strahlung.ToString());
            AddDesignerType((byte)MixingPortType.Analog, MixingPortType.Analog.ToString());
            AddDesignerType((byte)MixingPortType.Thermo, MixingPortType.Thermo.ToString());
            AddDesignerType((byte)MixingPortType.Ni100, MixingPortType.Ni100.ToString());
            AddDesignerType((byte)MixingPortType.Ni120, MixingPortType.Ni120.ToString());
            AddDesignerType((byte)MixingPortType.Ni1000T60250, MixingPortType.Ni1000T60250.ToString());
            AddDesignerType((byte)MixingPortType.Ni1000T50150, MixingPortType.Ni1000T50150.ToString());
            AddDesignerType((byte)MixingPortType.Ni1000T60250LS, MixingPortType.Ni1000T60250LS.ToString());
            AddDesignerType((byte)MixingPortType.Ni1000T50150LS, MixingPortType.Ni1000T50150LS.ToString());
            AddDesignerType((byte)MixingPortType.Pt100, MixingPortType.Pt100.ToString());
            AddDesignerType((byte)MixingPortType.Pt200, MixingPortType.Pt200.ToString());
            AddDesignerType((byte)MixingPortType.Pt500, MixingPortType.Pt500.ToString());
            AddDesignerType((byte)MixingPortType.Pt1000T200850, MixingPortType.Pt1000T200850.ToString());
        }

        public override string GetCurrentTypeName()
        {
            return ((MixingPortType)PortMfc.ConfigType).ToString();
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
                throw new NotSupportedException("MixingPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
