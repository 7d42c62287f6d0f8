/*
 * Holds the single data byte of an RPS telegram. Decoding and encoding are left to subclasses such
 * as RadioPacketRPS_F6, and new packets get RadioPacket's send defaults.
 */
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacketRPS : RadioPacket, IParseData0 {
    private byte _Db0;

    public RadioPacketRPS(ESP3RawPacket rawPacket) : base(rawPacket) { }

    public RadioPacketRPS(EnoceanId senderId, EnoceanRadioTypes radioType,
                          EnoceanId destinationId) : base(senderId, destinationId) {
      RadioType = radioType;
    }

    public byte Db0 {
      get { return _Db0; }
      set { _Db0 = value; }
    }

    public override string ToString() {
      return base.ToString() + string.Format(", Db0 = {0})", Db0);
    }
  }
}
