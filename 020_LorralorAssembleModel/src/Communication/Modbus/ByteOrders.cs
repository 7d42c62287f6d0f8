/*
 * Five byte-sized word and byte orderings, implicitly numbered 0 to 4.
 */
namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public enum ByteOrders : byte
    {
        Low_Reg_High_Byte, High_Reg_High_Byte, Low_Reg_Low_Byte, High_Reg_Low_Byte, Wago
    }
}
