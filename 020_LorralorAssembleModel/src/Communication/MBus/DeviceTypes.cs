/*
 * Byte-sized device type codes, set explicitly and without gaps from OTHER at 0x00 to
 * HEAT_COST_ALLOCATOR at 0x08.
 */
namespace Lorralor.Assemble.Model.Communication.MBus
{
    //Device Types
    public enum DeviceTypes : byte
    {
        OTHER = 0x00,
        OIL = 0x01,
        ELECTRICITY = 0x02,
        GAS = 0x03,
        HEAT = 0x04,
        STEAM = 0x05,
        WARM_WATER = 0x06,
        WATER = 0x07,
        HEAT_COST_ALLOCATOR = 0x08
    }
}
