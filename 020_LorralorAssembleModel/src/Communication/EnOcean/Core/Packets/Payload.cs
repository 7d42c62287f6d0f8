using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    /// <summary>
    /// Data and optional data of an ESP3 packet.
    /// </summary>
    public class Payload
    {
        public Payload(int dataLength, int optionalDataLength)
        {
            Data = new byte[dataLength];
            OptionalData = new byte[optionalDataLength];
        }

        public byte[] Data { get; set; }

        public byte[] OptionalData { get; set; }

        /// <summary>
        /// Two bytes of the optional data, most significant first.
        /// </summary>
        public short GetOptionalShort(int ind)
        {
            return ByteArray.GetShort(OptionalData, ind);
        }

        public override string ToString()
        {
            return "Payload[" + new ByteArray(Data)?.ToString();
        }
    }
}
