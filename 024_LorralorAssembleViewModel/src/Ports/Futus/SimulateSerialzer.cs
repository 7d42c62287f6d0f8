using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Writes and reads the simulation settings of a port (ISimulate), in the same order both ways.
    /// </summary>
    public static class SimulateSerialzer
    {
        public static void SerializeSimulate(ISimulate port, SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serializer.SerializeBoolToByte(port.Simulate));
            stream.WriteByte(serializer.SerializeBoolToByte(port.SimulateRaise));
            stream.WriteByte(serializer.SerializeBoolToByte(port.SimulateFall));
            port.SimulateMax.Serialize(serializer, stream);
            port.SimulateMin.Serialize(serializer, stream);
            port.SimulateRaiseValue.Serialize(serializer, stream);
            port.SimulateFallValue.Serialize(serializer, stream);
        }

        public static void DeserializeSimulate(ISimulate port, SerializeMfc serializer, Stream stream)
        {
            port.Simulate = serializer.DeSerializeBool(stream);
            bool raise = serializer.DeSerializeBool(stream);
            bool fall = serializer.DeSerializeBool(stream);
            // Raise and fall clear each other when set, so only the one that is set is assigned.
            if (raise)
                port.SimulateRaise = true;
            if (fall)
                port.SimulateFall = true;
            port.SimulateMax = (DoubleN)serializer.DeSerialize(stream, typeof(DoubleN));
            port.SimulateMin = (DoubleN)serializer.DeSerialize(stream, typeof(DoubleN));
            port.SimulateRaiseValue = (DoubleN)serializer.DeSerialize(stream, typeof(DoubleN));
            port.SimulateFallValue = (DoubleN)serializer.DeSerialize(stream, typeof(DoubleN));
        }
    }
}
