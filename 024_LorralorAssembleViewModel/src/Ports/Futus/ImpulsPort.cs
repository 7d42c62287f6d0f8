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
    /// Impulse (counter) input of a Futus module.
    /// </summary>
    public class ImpulsPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ImpulsPort(ModulBase parent, ushort iMAddress)
            : this(new ImpulsPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public ImpulsPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new ImpulsPortMfc(fb, iFBAddress))
        {
        }

        public ImpulsPort(ImpulsPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_ImpulsPort";
            AddDesignerType((byte)TemperaturePortType.Impuls, TemperaturePortType.Impuls.ToString());
            AddDesignerType((byte)TemperaturePortType.Wmz, TemperaturePortType.Wmz.ToString());
        }

        /// <summary>
        /// The counted total as text.
        /// </summary>
        public string DisplayTotalValue
        {
            get { return ((ImpulsPortMfc)PortMfc).Total.Value.ToString(); }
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
                throw new NotSupportedException("ImpulsPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
