using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Logic port that compares Value1 with Value2 (greater, equal and less outputs with an on
    /// and an off limit); it has one type.
    /// </summary>
    public class ComparePort : LogicPortBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ComparePort(FunctionBlockRss fb, ushort iFBAddress) : this(new ComparePortMfc(fb, iFBAddress))
        { }

        public ComparePort(ComparePortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "compareCellPort";
            AddDesignerType(0, string.Empty);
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
                throw new NotSupportedException("ComparePort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
