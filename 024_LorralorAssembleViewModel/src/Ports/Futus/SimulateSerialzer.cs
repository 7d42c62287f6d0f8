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
            stream.WriteByte(port.Simulate ? (byte)1 : (byte)0);
            stream.WriteByte(port.SimulateRaise ? (byte)1 : (byte)0);
            stream.WriteByte(port.SimulateFall ? (byte)1 : (byte)0);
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
            port.SimulateMax = ReadDoubleN(serializer, stream);
            port.SimulateMin = ReadDoubleN(serializer, stream);
            port.SimulateRaiseValue = ReadDoubleN(serializer, stream);
            port.SimulateFallValue = ReadDoubleN(serializer, stream);
        }

        private static DoubleN ReadDoubleN(SerializeMfc serializer, Stream stream)
        {
            DoubleN value = new DoubleN();
            value.DeSerialize(serializer, stream);
            return value;
        }
    }
}
