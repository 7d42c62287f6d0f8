/*
 * Byte-sized; None is 0 and F1 to F4 take 1 to 4, matching their numbers.
 */
namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public enum ReadFunctions : byte
    {
        None, F1_Read_Coil, F2_Read_Input, F3_Read_Holding_Registers, F4_Read_Input_Registers
    }
}
