/*
 * Three byte-sized members: TransmitBit 0, ReceiveBit 1 and InitializeBit 2.
 */
namespace Lorralor.Assemble.Model.Communication.Phoenix
{
    public enum RS485Bits : byte
    {
        TransmitBit, ReceiveBit, InitializeBit
    }
}
