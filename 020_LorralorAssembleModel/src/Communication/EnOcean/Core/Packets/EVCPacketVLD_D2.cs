/*
 * Decodes VLD telegrams with the base EVCPacket logic alone, so the UserData length comes from the
 * header's data length argument.
 */
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EVCPacketVLD_D2 : EVCPacket, IParseBase, IParseDataVLD
    {
        public EVCPacketVLD_D2(EVCRawPacket rawPacket) : base(rawPacket)
        {
        }

        protected internal override void ParseData()
        {
            base.ParseData();
        }
    }
}
