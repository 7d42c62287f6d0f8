/*
 * Uint codes where Bad sets only the top bit, 0x80000000, and Good is zero.
 */
namespace Lorralor.Assemble.Model.Communication.OpcUa
{
    public enum OpcUaQuality : uint
    {
        Bad = 0x80000000,
        Good = 0x00000000,
        GoodLocalOverride = 0x00960000,
    }
}
