/*
 * Placeholder packet with an all-zero header; its ParseData and FillData leave the payload
 * untouched.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class EVCUnknownPacket : EVCBasicPacket {

    public EVCUnknownPacket() : base((byte) 0, (byte) 0, (byte) 0) { }

    protected internal override void ParseData() {
    }

    protected internal override void FillData() {
    }
  }
}
