using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Common
{
    /// <summary>
    /// The IPv4 setting of a controller's LAN and WLAN port. IpCPart and IpDPart are the last
    /// two numbers of the LAN address, which network ports put in for address placeholders.
    /// </summary>
    public class NetworkConfiguration : ISerializeMfc
    {
        public string IPAddress = string.Empty;
        public string StandardGateway = string.Empty;
        public string IPAddressWlan = string.Empty;
        public string StandardGatewayWlan = string.Empty;
        public byte IpCPart;
        public byte IpDPart;
        private byte fileVersion = 1;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(fileVersion);
            stream.Write(serializer.SerializeString(IPAddress));
            stream.Write(serializer.SerializeString(StandardGateway));
            stream.Write(serializer.SerializeString(IPAddressWlan));
            stream.Write(serializer.SerializeString(StandardGatewayWlan));
            stream.WriteByte(IpCPart);
            stream.WriteByte(IpDPart);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != fileVersion)
                throw new NotSupportedException("NetworkConfiguration version not supported " + version.ToString());
            IPAddress = serializer.DeSerializeString(stream) ?? string.Empty;
            StandardGateway = serializer.DeSerializeString(stream) ?? string.Empty;
            IPAddressWlan = serializer.DeSerializeString(stream) ?? string.Empty;
            StandardGatewayWlan = serializer.DeSerializeString(stream) ?? string.Empty;
            IpCPart = (byte)stream.ReadByte();
            IpDPart = (byte)stream.ReadByte();
        }
    }
}
