/*
 * Models a gateway reply. ParseData decodes Payload.Data into a return code, a sender id, an
 * optional-data state and the packet type the reply refers to, and FillData writes the same fields
 * back at fixed offsets. Each byte that matches no enum member falls back to Unknown,
 * NichtVerfuegbar or UNKNOWN, so parsing never stores an undefined enum value. A reply whose
 * header data length is 2 is read as an error indication instead of this field layout.
 */
using System;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class EVCResponsePacket : EVCBasicPacket {
    private ReturnCodes _ReturnCode = ReturnCodes.Unknown;
    /// <summary>
    /// Byte 0x02 is not a member of OptionalDataState, so SetOptionalData maps it to this default.
    /// </summary>
    private OptionalDataState _OptionalDataState = OptionalDataState.NichtVerfuegbar;
    private EVCPacketTypes _OrgSent = EVCPacketTypes.UNKNOWN;
    private EnoceanId _SenderId;

    public EVCResponsePacket(EVCRawPacket rawPacket) : base(rawPacket) { }

    public EnoceanId SenderId {
      get { return _SenderId; }
      set { _SenderId = value; }
    }

    public enum OptionalDataState : byte { NichtVerfuegbar = 0x00, Benoetigt = 0x01, Verfuegbar = 0x03 }

    /// <remarks>
    /// Responseinformation, wenn gesapickt
    /// </remarks>
    public enum ReturnCodes : byte {
      Unknown = 0x00,
      OK = 0x58,
      Error = 0xFF,
      Broadcasted = 0x59,
      ErrorCrc = 0xFE,
      ErrorMsg = 0xFD
    }


    /// <summary>
    /// For example, 0x58 becomes OK, while 0x57 is no member and becomes Unknown.
    /// </summary>
    private void SetReturnCode(byte b) {
      if (Enum.IsDefined(typeof(ReturnCodes), b)) {
        _ReturnCode = (ReturnCodes)b;
      }
      else {
        _ReturnCode = ReturnCodes.Unknown;
      }
    }

    private void SetOptionalData(byte b) {
      if (Enum.IsDefined(typeof(OptionalDataState), b)) {
        _OptionalDataState = (OptionalDataState) b;
      }
      else {
        _OptionalDataState = OptionalDataState.NichtVerfuegbar;
      }
    }

    private void SetOrgSent(byte b) {
      if (Enum.IsDefined(typeof(EVCPacketTypes), b)) {
        _OrgSent = (EVCPacketTypes) b;
      }
      else {
        _OrgSent = EVCPacketTypes.UNKNOWN;
      }
    }

    public virtual ReturnCodes ReturnCode {
      get { return _ReturnCode; }
    }

    /// <summary>
    /// Writes into the existing Payload.Data without resizing it, so that array must already hold
    /// at least nine bytes: 0 return code, 1 to 4 sender id, 5 optional-data state, 6 packet type,
    /// 7 and 8 zero.
    /// </summary>
    protected internal override void FillData() {
      Payload.Data[0] = (byte)ReturnCode;
      SenderId.ToBytes().CopyTo(Payload.Data, 1);
      Payload.Data[5] = (byte)_OptionalDataState;
      Payload.Data[6] = (byte)_OrgSent;
      Payload.Data[7] = 0x00;
      Payload.Data[8] = 0x00;
    }

    protected internal override void ParseData() {
      // If the first eight data bytes match the fixed sequence, the code is ErrorCrc, otherwise
      // ErrorMsg. The other fields are reset so that no values from an earlier parse remain.
      if (Header.DataLength == 0x02) {
        if (Payload.Data[0] == 0x72 && Payload.Data[1] == 0x72 && Payload.Data[2] == 0x6F && Payload.Data[3] == 0x72 &&
            Payload.Data[4] == 0x20 && Payload.Data[5] == 0x43 && Payload.Data[6] == 0x52 && Payload.Data[7] == 0x43) {
          _ReturnCode = ReturnCodes.ErrorCrc;
        }
        else {
          _ReturnCode = ReturnCodes.ErrorMsg;
        }
        SenderId = EnoceanId.Empty;
        _OptionalDataState = OptionalDataState.NichtVerfuegbar;
        _OrgSent = EVCPacketTypes.UNKNOWN;
      }
      else {
        // Reads the same offsets that FillData writes, so a filled packet parses back to the same
        // fields.
        SetReturnCode(Payload.Data[0]);
        SenderId = EnoceanId.FromByteArray(Payload.Data, 1);
        SetOptionalData(Payload.Data[5]);
        SetOrgSent(Payload.Data[6]);
      }
    }

    public override string ToString() {
      return GetType().Name + ": ReturnCode = " + _ReturnCode + ", SenderId = " + SenderId + ", OptionalDataState = " + _OptionalDataState +
             ", _OrgSent = " + _OrgSent + ")";
    }
  }
}
