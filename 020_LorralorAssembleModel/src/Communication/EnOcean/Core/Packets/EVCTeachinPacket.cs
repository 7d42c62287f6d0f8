/*
 * Wraps a teach-in packet and keeps the header argument on top of what EVCPacket parses; ToString
 * appends that argument as two hex digits.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class EVCTeachinPacket : EVCPacket {
    private byte _Argument;

    public EVCTeachinPacket(EVCRawPacket rawPacket) : base(rawPacket) {
      SetArgument(rawPacket.Header.Argument);
    }

    public byte Argument {
      get { return _Argument; }
    }

    private void SetArgument(byte b) {
      _Argument = b;
    }

    public override string ToString() {
      return base.ToString() + ", Argument = " + Argument.ToString("X2");
    }
  }
}
