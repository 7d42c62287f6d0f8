/*
 * Numbers 0, 1 and 2 name the transmit, receive and initialize bits.
 */
namespace Lorralor.Assemble.Model.Communication.Wago
{
    public enum RS485Bits : byte
    {
        TransmitBit = (byte)0,
        ReceiveBit = (byte)1,
        InitializeBit = (byte)2
    }
}
