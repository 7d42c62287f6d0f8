/*
 * Holds the single data byte of a one-byte telegram plus a data flag, and leaves decoding and
 * encoding to subclasses such as RadioPacket1BS_D5. New packets get RadioPacket's send defaults
 * and the given radio type.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacket1BS : RadioPacket, IParseData1 {
    private byte _Db0;
    private bool _IsData;

    public RadioPacket1BS(ESP3RawPacket rawPacket) : base(rawPacket) { }

    public RadioPacket1BS(EnoceanId senderId, EnoceanRadioTypes radioType,
                          EnoceanId destinationId) : base(senderId, destinationId) {
      RadioType = radioType;
    }

    public byte Db0 {
      get { return _Db0; }
      set { _Db0 = value; }
    }

    public bool IsData {
      get { return _IsData; }
      // Only subclasses set it, deriving it from Db0 while parsing.
      protected set { _IsData = value; }
    }

    public override string ToString() {
      return base.ToString() + string.Format(", Db0 = {0}, IsData = {1})", Db0, IsData);
    }
  }
}
