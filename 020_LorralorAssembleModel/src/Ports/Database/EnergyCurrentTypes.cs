/*
 * One-byte codes for current energy values. Every code is also in EnergyDataPortTypes, but the
 * names there differ at 0x03 (GridSupplyPower) and 0x08 (PhotovoltaicDesignPower).
 */
namespace Lorralor.Assemble.Model.Ports.Database
{
    public enum EnergyCurrentTypes : byte
    {
        CurrentNetPower = 0x01,
        MaximumNetPower = 0x03,
        CurrentBuilingPower = 0x06,
        NumberOfInverters = 0x07,
        PhotovoltaicMaximumPower = 0x08,
        FreeConsumptionCapacity = 0x09,
        PhotovoltaicCurrentPower = 0x0A,
        EnergyStorageSOC = 0x0C,
        EnergyStorageCurrentPower = 0x0D,
        EnergyStorageTotalEnergy = 0x0E,
        ChargerCurrentPower = 0x0F,
        ChargerMaximumPower = 0x10
    }
}
