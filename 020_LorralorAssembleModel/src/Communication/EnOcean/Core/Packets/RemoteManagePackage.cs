/*
 * Builds an outgoing remote management packet that carries one function code. Both parse methods
 * do nothing, and optional data is always empty.
 */
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RemoteManagePackage : ESP3BasicPacket {
    public enum FunctionCodes : ushort {
      Reserved = 0x0000,
      Unlock = 0x0001,
      Lock = 0x0002,
      SetCode = 0x0003,
      QueryId = 0x0004,
      Action = 0x0005,
      Ping = 0x0006,
      QueryFunction = 0x0007,
      QueryStatus = 0x0008,
      AnswerId = 0x0604
    }

    private FunctionCodes FunctionCode;

    public RemoteManagePackage(FunctionCodes functionCode) : base(ESP3PacketTypes.REMOTE_MANAGE, 0, 0x00) {
      FunctionCode = functionCode;
    }

    protected internal override void FillData() {
      // Twelve bytes: the function code and 0x07FF as two ushorts, the four-byte multicast id,
      // then four zero bytes.
      ByteArray dataPayload = new ByteArray(12);
      dataPayload.AddUshort((ushort) FunctionCode);
      dataPayload.AddUshort(0x07FF);
      dataPayload.AddBytes(EnoceanId.MultiCast.ToBytes());
      dataPayload.AddUInt(0x00000000);
      Payload.Data = dataPayload.Array;
    }

    protected internal override void FillOptionalData() {
      Payload.OptionalData = new byte[0];
    }

    protected internal override void ParseData() { }

    protected internal override void ParseOptionalData() { }
  }
}
