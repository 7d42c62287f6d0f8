/*
 * Values are set explicitly so each equals its function number, for example F15 is 15.
 */
namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public enum WriteFunctions : byte
    {
        None = 0, F5_Write_Coil = 5, F6_Write_Single_Register = 6, F15_Force_Multiple_Coils = 15, F16_Write_Multiple_Registers = 16
    }
}
