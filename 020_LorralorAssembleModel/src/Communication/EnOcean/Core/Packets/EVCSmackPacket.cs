/*
 * Models a SMACK exchange with the gateway. The address constructor builds an outgoing command for
 * FillData to serialise, and the raw-packet constructor leaves decoding to ParseData. There are
 * two incoming layouts: packet type 0x0F reports a newly found sensor, with the filter channel and
 * packet type swapped and the sender id at the end, and every other type uses FillData's offsets.
 * Undefined state or packet type bytes fall back to Unknown and UNKNOWN.
 */
using System;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class EVCSmackPacket : EVCBasicPacket {
    private SmackStates _SmackState;
    private EVCPacketTypes _OrgSent;
    private EnoceanId _SenderId;
    private byte _FilterChannel;
    /// <summary>
    /// Set only from the header argument in ParseData; the address constructor leaves it zero.
    /// </summary>
    private byte _Argument;

    public EVCSmackPacket(EVCRawPacket rawPacket) : base(rawPacket) { }
    /// <summary>
    /// A SMACK command to the gateway at address: the filter channel of the sender gets the state
    /// (Ja learns it in, Nein clears it, New opens the gateway's learn mode).
    /// </summary>
    public EVCSmackPacket(byte address, EVCPacketTypes orgSent, byte filterChannel, EnoceanId senderId, SmackStates state)
      : base((byte)EVCPacketTypes.EVC_SMACK, address, 0) {
      _OrgSent = orgSent;
      _FilterChannel = filterChannel;
      _SenderId = senderId;
      _SmackState = state;
    }
    public EVCPacketTypes OrgSent {
      get { return _OrgSent; }
    }
    private void SetOrgSent(EVCPacketTypes b) {
      _OrgSent = b;
    }

    public EnoceanId SenderId {
      get { return _SenderId; }
    }
    private void SetSenderId(EnoceanId b) {
      _SenderId = b;
    }

    public byte FilterChannel {
      get { return _FilterChannel; }
    }
    private void SetFilterChannel(byte b) {
      _FilterChannel = b;
    }

    public byte Argument {
      get { return _Argument; }
    }

    private void SetArgument(byte b) {
      _Argument = b;
    }

    public enum SmackStates : byte {
      /// <summary>
      /// erfolgreich
      /// </summary>
      Ja = 0x00,
      /// <summary>
      /// nicht erfolgreich
      /// </summary>
      Nein = 0x01,
      /// <summary>
      /// neuer Sensor gefunden
      /// (Packettype 0x0F)
      /// </summary>
      New = 0xF1,
      /// <summary>
      /// unbekannter Status
      /// </summary>
      Unknown = 0xFF
    }

    private void SetSmackState(byte b) {
      if (Enum.IsDefined(typeof(SmackStates), b)) {
        _SmackState = (SmackStates)b;
      }
      else {
        _SmackState = SmackStates.Unknown;
      }
    }
    /// <summary>
    /// Routes through the typed overload, so an undefined byte is stored as EVCPacketTypes.UNKNOWN.
    /// </summary>
    private void SetOrgSent(byte b) {
        if (Enum.IsDefined(typeof(EVCPacketTypes), b)) {
          SetOrgSent((EVCPacketTypes)b);
        }
        else {
          SetOrgSent(EVCPacketTypes.UNKNOWN);
        }
      }

    public virtual SmackStates SmackState {
      get { return _SmackState; }
    }

    /// <summary>
    /// Writes into the existing Payload.Data, which must hold at least nine bytes: 0 packet type, 1
    /// filter channel, 2 to 5 sender id, 6 and 7 fixed at 0x01, 8 state.
    /// </summary>
    protected internal override void FillData() {
      Payload.Data[0] = (byte)OrgSent;
      Payload.Data[1] = FilterChannel;
      SenderId.ToBytes().CopyTo(Payload.Data, 2);
      Payload.Data[6] = 0x01;
      Payload.Data[7] = 0x01;
      Payload.Data[8] = (byte) _SmackState;
    }

    protected internal override void ParseData() {
      SetArgument(Header.Argument);
      // In this branch the state is not read from the payload but fixed to New.
      if (Header.Packettype == 0x0F)
      {
          SetFilterChannel(Payload.Data[0]);
          SetOrgSent(Payload.Data[1]);

          _SmackState = SmackStates.New;
          // Takes the last four data bytes, so the offset adapts to any payload length of at least
          // four.
          SetSenderId(EnoceanId.FromByteArray(Payload.Data, Payload.Data.Length - 4));
      } else
      {
          // Mirrors FillData's offsets, so a packet that is filled and parsed again keeps its
          // fields.
          SetOrgSent(Payload.Data[0]);
          SetFilterChannel(Payload.Data[1]);
          SetSenderId(EnoceanId.FromByteArray(Payload.Data, 2));
          SetSmackState(Payload.Data[8]);
      }
    }

    public override string ToString() {
      return GetType().Name + ": SmackState = " + _SmackState + ", SenderId = " + SenderId + ", FilterChannel = " + FilterChannel + ", OrgSent = " + OrgSent + ", Argument = " + Argument.ToString("X2");
    }
  }
}
