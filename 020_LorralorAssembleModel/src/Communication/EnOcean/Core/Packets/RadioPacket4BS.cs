/*
 * Parses and builds four-byte telegrams. UserData maps to the data bytes Db3 down to Db0 in that
 * order, and the data flag is kept at bit index 3 of Db0.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacket4BS : RadioPacket, IParseData4 {
    private byte _Db0;
    private byte _Db1;
    private byte _Db2;
    private byte _Db3;
    private bool _IsData;

    public RadioPacket4BS(ESP3RawPacket rawPacket) : base(rawPacket) { }

    public RadioPacket4BS(EnoceanId senderId, EnoceanRadioTypes radioType,
                          EnoceanId destinationId) : base(senderId, destinationId) {
      RadioType = radioType;
      // As a result, a new packet gets that bit set when filled, unless IsData is cleared first.
      IsData = true;
    }

    public byte Db0 {
      get { return _Db0; }
      set { _Db0 = value; }
    }

    public byte Db1 {
      get { return _Db1; }
      set { _Db1 = value; }
    }

    public byte Db2 {
      get { return _Db2; }
      set { _Db2 = value; }
    }

    public byte Db3 {
      get { return _Db3; }
      set { _Db3 = value; }
    }

    public bool IsData {
      get { return _IsData; }
      set { _IsData = value; }
    }

    protected internal override void ParseData() {
      base.ParseData();
      // The order is reversed: the first user data byte becomes Db3 and the last becomes Db0.
      Db3 = UserData[0];
      Db2 = UserData[1];
      Db1 = UserData[2];
      Db0 = UserData[3];
      IsData = Bits.IsBitSet(Db0, 3);
    }

    protected internal override void FillData() {
      // UserData must be assigned before base.FillData, which sizes and fills Data from it. The
      // flag overrides whatever bit 3 of Db0 held.
      Db0 = Bits.SetBit(Db0, 3, IsData);
      UserData = new[] {
                         Db3, Db2, Db1, Db0
                       };
      base.FillData();
    }

    public override string ToString() {
      return base.ToString() + string.Format(", SenderId = {0}, Db0 = {1}, Db1 = {2}, Db2 = {3}, Db3 = {4})", Db0, Db1,
                                             Db2, Db3, IsData);
    }
  }
}
