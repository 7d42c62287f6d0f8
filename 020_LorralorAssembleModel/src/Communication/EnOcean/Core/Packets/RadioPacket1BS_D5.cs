/*
 * Parses and builds one-byte telegrams of type Radio1BS_D5, whose data flag sits at bit index 3 of
 * Db0.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacket1BS_D5 : RadioPacket1BS {
    public RadioPacket1BS_D5(ESP3RawPacket rawPacket) : base(rawPacket) { }

    public RadioPacket1BS_D5(EnoceanId senderId, EnoceanId destinationId) : base(senderId,
                                                                                 EnoceanRadioTypes.Radio1BS_D5,
                                                                                 destinationId) { }

    protected internal override void ParseData() {
      base.ParseData();
      // Db0 is the byte directly after the radio type byte.
      Db0 = Payload.Data[1];
      IsData = (Bits.IsBitSet(Db0, 3));
    }

    protected internal override void FillData() {
      // The flag is written into Db0 before sending. The resulting Data array holds only Db0,
      // without the type byte, sender id or status that RadioPacket.FillData would add.
      Db0 = Bits.SetBit(Db0, 3, IsData);
      Payload.Data = new[] {Db0
      };
    }
  }
}
