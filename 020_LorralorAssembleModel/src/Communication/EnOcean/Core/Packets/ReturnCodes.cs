/*
 * Byte constants for response return codes, matching the values of the first five
 * ResponsePacket.ReturnCodes members.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class ReturnCodes {
    public const byte OK = 0x0;
    public const byte ERROR = 0x01;
    public const byte NOT_SUPPORTED = 0x02;
    public const byte WRONG_PARAM = 0x03;
    public const byte OPERATION_DENIED = 0x04;
  }
}
