/*
 * Handles VLD_D2 telegrams. Their data bytes stay in UserData, with whatever length
 * RadioPacket.ParseData derived, and filling uses RadioPacket's layout unchanged.
 */
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacketVLD_D2 : RadioPacket, IParseDataVLD {
    public RadioPacketVLD_D2(ESP3RawPacket rawPacket) : base(rawPacket) { }

    public RadioPacketVLD_D2(EnoceanId senderId, EnoceanId destinationId) : base(senderId, destinationId) {
      RadioType = EnoceanRadioTypes.RadioVLD_D2;
    }

    protected internal override void ParseData() {
      base.ParseData();
    }

  }
}
