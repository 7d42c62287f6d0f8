/*
 * Byte-sized values, each set explicitly; CFMU at 0x40 lies below the other four.
 */
namespace Lorralor.Assemble.Model.Communication.MBus
{
    //Control Field Values
    public enum CFields : byte
    {
        CF4B = 0x4B,
        CF5B = 0x5B,
        CF6B = 0x6B,
        CF7B = 0x7B,
        CFMU = 0x40
    }
}
