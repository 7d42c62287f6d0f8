/*
 * Builds an outgoing radio telegram from a caller-supplied type, user data and status. One
 * constructor uses the send defaults; the other takes an explicit sub-telegram count, dBm and
 * security level. Encoding and decoding are RadioPacket's.
 */
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacketADT_A6 : RadioPacket {
    public RadioPacketADT_A6(EnoceanRadioTypes radioType, byte[] userData, EnoceanId senderId, byte status4Bit,
                             EnoceanId destinationId) : base(senderId, destinationId) {
      this.RadioType = radioType;
      // Stores the caller's array itself, so changing that array afterwards changes what FillData
      // sends.
      this.UserData = userData;
      this.SenderId = senderId;
      this.Status4Bit = status4Bit;
    }

    public RadioPacketADT_A6(EnoceanRadioTypes radioType, byte[] userData, EnoceanId senderId, byte status4Bit,
                             byte subTelNum, EnoceanId destinationId,
                             byte dBm, byte securityLevel)
      : base(senderId, subTelNum, destinationId, dBm, securityLevel) {
      this.RadioType = radioType;
      this.UserData = userData;
      this.SenderId = senderId;
      this.Status4Bit = status4Bit;
    }

    protected internal override void FillData() {
      base.FillData();
    }

    protected internal override void ParseData() {
      base.ParseData();
    }
  }
}
