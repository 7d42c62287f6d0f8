/*
 * Base for radio telegrams. Data holds the radio type byte, the user data, a four-byte sender id
 * and a status byte whose high nibble is Status4Bit. OptionalData holds seven bytes: sub-telegram
 * count, destination id, dBm and security level. Subclasses usually call base.ParseData first and
 * then take their data bytes from UserData or Payload.Data. Outgoing packets get their optional
 * data filled in the constructor.
 */
using System;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioPacket : ESP3BasicPacket, IParseBase {
    private EnoceanRadioTypes _RadioType;
    private EnoceanId _SenderId;
    private byte[] _UserData;
    private byte _Status4Bit;
    /// <summary>
    /// Defaults for outgoing packets, used by the two-id constructor.
    /// </summary>
    protected const byte SubTelNumSend = 0x03;
    protected const byte DBmSend = 0xFF;
    protected const byte SecurityLevelNone = 0x00;
    private byte _SubTelNum;
    private EnoceanId _DestinationId;
    private byte _DBm;
    private byte _SecurityLevel = SecurityLevelNone;
    
    public RadioPacket(ESP3RawPacket rawPacket) : base(rawPacket) { }

    /// <summary>
    /// Copies the answer's user data element by element, so a later change to either array does not
    /// affect the other.
    /// </summary>
    public RadioPacket(EnoceanId senderId, EnoceanId destinationId, AnswerPacket answer) : this(senderId, destinationId) {
      RadioType = answer.RadioType;
      UserData = new byte[answer.UserData.Length];
      for (int n = 0; n < answer.UserData.Length; n++) {
        UserData[n] = answer.UserData[n];
      }
    }

    protected internal RadioPacket(EnoceanId senderId, EnoceanId destinationId) : this(senderId, SubTelNumSend, destinationId, DBmSend, SecurityLevelNone) { }

    protected internal RadioPacket(EnoceanId senderId, byte subTelNum, EnoceanId destinationId, byte dBm,
                                   byte securityLevel) : base(ESP3PacketTypes.RADIO, 0, 0) {
      Packettype = 0x01;
      SenderId = senderId;
      _SubTelNum = subTelNum;
      DestinationId = destinationId;
      _DBm = dBm;
      _SecurityLevel = securityLevel;
      // This virtual call from a constructor runs a subclass override before the subclass
      // constructor body. The optional bytes reflect the values given here; a later DestinationId
      // change reaches them only if FillOptionalData runs again.
      FillOptionalData();
    }

    public EnoceanRadioTypes RadioType {
      get { return _RadioType; }
      set { _RadioType = value; }
    }

    public EnoceanId SenderId {
      get { return _SenderId; }
      set { _SenderId = value; }
    }

    public byte[] UserData {
      get { return _UserData; }
      set { _UserData = value; }
    }

    public byte Status4Bit {
      get { return _Status4Bit; }
      set { _Status4Bit = value; }
    }

    /// <summary>
    /// NuState and T21State read single bits of Status4Bit through Bits.GetBool, at indexes 0 and
    /// 1.
    /// </summary>
    public bool NuState {
      get { return Bits.GetBool(Status4Bit, 0); }
    }

    public bool T21State {
      get { return Bits.GetBool(Status4Bit, 1); }
    }

    public EnoceanId DestinationId {
      get { return _DestinationId; }
      set { _DestinationId = value; }
    }

    protected internal override void FillData() {
      // Type byte + user data + 4 id bytes + status byte, so four bytes of user data give a length
      // of ten.
      int length = 1 + UserData.Length + 4 + 1;
      Payload.Data = new byte[length];
      Payload.Data[0] = (byte) RadioType;
      UserData.CopyTo(Payload.Data, 1);
      SenderId.ToBytes().CopyTo(Payload.Data, 1 + UserData.Length);
      // Only the low nibble of Status4Bit is kept, moved into the high nibble of the last byte.
      Payload.Data[length - 1] = (byte) ((Status4Bit << 4) & 0xF0);
    }

    protected internal override void ParseData() {
      // The user data is everything between the type byte and the five trailing bytes. With ten
      // data bytes this gives 4: user data at 1 to 4, sender id at 5 to 8, status at 9.
      int userDatalength = Payload.Data.Length - 5 - 1;
      if (Enum.IsDefined(typeof(EnoceanRadioTypes), Payload.Data[0])) {
        RadioType = (EnoceanRadioTypes) Payload.Data[0];
      }
      else {
        RadioType = EnoceanRadioTypes.Other;
      }
      UserData = Payload.Data.CopyFromByteArray(1, userDatalength);
      SenderId = EnoceanId.FromByteArray(Payload.Data, userDatalength + 1);
      Status4Bit = (byte) (Payload.Data[Payload.Data.Length - 1] >> 4);
    }

    protected internal override void FillOptionalData() {
      byte[] destinationId = DestinationId.ToBytes();
      Payload.OptionalData = new[] {_SubTelNum, destinationId[0], destinationId[1], destinationId[2], destinationId[3], _DBm, _SecurityLevel};
    }

    protected internal override void ParseOptionalData() {
      // Incoming packets may carry no optional data. When any is present, seven bytes are read.
      if (OptionalDataLength == 0) {
        return;
      }

      _SubTelNum = Payload.OptionalData[0];
      DestinationId = EnoceanId.FromByteArray(Payload.OptionalData, 1);
      _DBm = Payload.OptionalData[5];
      _SecurityLevel = Payload.OptionalData[6];
    }

    public override string ToString() {
      return base.ToString() + ", SenderId = " + SenderId + ")";
    }
  }
}
