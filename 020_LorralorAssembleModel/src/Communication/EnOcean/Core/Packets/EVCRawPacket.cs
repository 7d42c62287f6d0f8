/*
 * Reads one EVC frame in two steps: ReadHeader must run before ReadPayload, because the payload is
 * sized and checksummed from the stored header. Each step returns whether what it read is valid.
 * Header and Payload stay null until their step has run.
 */
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EVCRawPacket : IRawPacket
    {
        private EVCHeader m_Header;
        private EVCPayload m_Payload;

        public EVCRawPacket()
        {
        }

        public virtual bool ReadHeader(IPackageReader connector)
        {
            m_Header = EVCHeader.From(connector);
            return m_Header.IsValid;
        }

        public virtual bool ReadPayload(IPackageReader connector)
        {
            m_Payload = EVCPayload.From(m_Header, connector);
            return m_Payload.IsValid;
        }

        public virtual EVCHeader Header
        {
            get { return m_Header; }
        }

        public virtual EVCPayload Payload
        {
            get { return m_Payload; }
        }

        /// <summary>
        /// Dereferences both parts, so it needs ReadHeader and ReadPayload to have run first.
        /// </summary>
        public override string ToString()
        {
            ByteArray byteArray = new ByteArray(m_Payload.Data);
            return "EVCHeader[" + m_Header.Address.ToString() + "],PacketType=" + m_Header.PacketType.ToString() + "\r\nPayload=" + byteArray.ToString();
        }
    }
}
