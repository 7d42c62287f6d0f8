/*
 * Handles RPS_F6 telegrams. Parsing takes Db0 from the byte after the radio type. Filling writes a
 * Data array of Db0 alone, without the type byte, sender id or status that RadioPacket.FillData
 * would add.
 */
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacketRPS_F6 : RadioPacketRPS {
    public RadioPacketRPS_F6(ESP3RawPacket rawPacket) : base(rawPacket) { }

    public RadioPacketRPS_F6(EnoceanId senderId, EnoceanId destinationId) : base(senderId,
                                                                                 EnoceanRadioTypes.RadioRPS_F6,
                                                                                 destinationId) { }

    protected internal override void ParseData() {
      base.ParseData();
      Db0 = Payload.Data[1];
    }

    protected internal override void FillData() {
      Payload.Data = new[] {Db0
      };
    }
  }
}
