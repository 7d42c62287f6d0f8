using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Temperature input with a sensor curve of its own: the driver converts the raw reading
    /// through ScaleList (reading times ten to degrees) and adds Kalibri.
    /// </summary>
    public class TemperaturePortCustomMfc : TemperaturePortMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        /// <summary>Sensor curve; fewer than two points give a conversion error.</summary>
        public ScaleValueList ScaleList = new ScaleValueList();

        public TemperaturePortCustomMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.TemperatureCustom)
        {
        }

        public TemperaturePortCustomMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.TemperatureCustom)
        {
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            serializer.Serialize(stream, ScaleList);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("TemperaturePortCustomMfc: Version not supported: " + v.ToString());
            ScaleList = new ScaleValueList();
            serializer.DeSerialize(stream, ScaleList);
            base.DeSerialize(serializer, stream);
        }
    }
}
