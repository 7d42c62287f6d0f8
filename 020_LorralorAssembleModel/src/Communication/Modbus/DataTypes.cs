/*
 * Byte-sized types starting at 1, so a default value of 0 matches no member.
 */
namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public enum DataTypes : byte
    {
        Byte = 1, Register, Integer, Integer64, Float, Float64
    }
}
