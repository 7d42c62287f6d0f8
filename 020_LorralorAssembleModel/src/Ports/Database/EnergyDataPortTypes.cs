/*
 * Serializable byte codes 0x01 and 0x03 to 0x17 for energy data, leaving 0x02 unused.
 * EnergyCurrentTypes and EnergyMeterTypes split these codes between them with no overlap, so a
 * value of either converts here by number to a member.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum EnergyDataPortTypes : byte
    {
        CurrentNetPower = 0x01,
        GridSupplyPower = 0x03,
        TotalNetConsumption = 0x04,
        TotalNetDelivery = 0x05,
        CurrentBuilingPower = 0x06,
        NumberOfInverters = 0x07,
        PhotovoltaicDesignPower = 0x08,
        FreeConsumptionCapacity = 0x09,
        PhotovoltaicCurrentPower = 0x0A,
        PhotovoltaicTotalDelivery = 0x0B,
        EnergyStorageSOC = 0x0C,
        EnergyStorageCurrentPower = 0x0D,
        EnergyStorageTotalEnergy = 0x0E,
        ChargerCurrentPower = 0x0F,
        ChargerMaximumPower = 0x10,
        ChargerTotalConsumption = 0x11,
        ChargerTotalDelivery = 0x12,
        TotalHeatMeter = 0x13,
        TotalWaterMeter = 0x14,
        TotalElectricityMeter = 0x15,
        TotalGasMeter = 0x16,
        TotalOilMeter = 0x17
    }
}
