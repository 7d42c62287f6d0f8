using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Logic port that stores a bit: RS flip-flop, D latch, monoflop or astable multivibrator.
    /// </summary>
    public class FlipFlopPort : LogicPortBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public FlipFlopPort(FunctionBlockRss fb, ushort iFBAddress) : this(new FlipFlopPortMfc(fb, iFBAddress))
        { }

        public FlipFlopPort(FlipFlopPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "flipFlopPort";
            AddDesignerType((byte)FlipFlopPortTypes.RS, FlipFlopPortTypes.RS.ToString());
            AddDesignerType((byte)FlipFlopPortTypes.DLatch, FlipFlopPortTypes.DLatch.ToString());
            AddDesignerType((byte)FlipFlopPortTypes.Monoflop, FlipFlopPortTypes.Monoflop.ToString());
            AddDesignerType((byte)FlipFlopPortTypes.AStabMul, FlipFlopPortTypes.AStabMul.ToString());
        }

        public override string GetCurrentTypeName()
        {
            return ((FlipFlopPortTypes)PortMfc.ConfigType).ToString();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("FlipFlopPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
