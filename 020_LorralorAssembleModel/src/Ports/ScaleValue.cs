using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// One point of a scale table: a raw value X and the value Y it stands for.
    /// </summary>
    public class ScaleValue : ISerializeMfc
    {
        public double X;
        public double Y;

        public ScaleValue()
        {
        }

        public ScaleValue(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeDouble(X));
            stream.Write(serializer.SerializeDouble(Y));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            X = serializer.DeSerializeDouble(stream);
            Y = serializer.DeSerializeDouble(stream);
        }
    }
}
