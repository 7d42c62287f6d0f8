/*
 * Serializable byte codes for meter totals. Each one matches an EnergyDataPortTypes member in
 * number and name, and none is used by EnergyCurrentTypes; 0 has no name.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum EnergyMeterTypes : byte
    {
        TotalNetConsumption = 0x04,
        TotalNetDelivery = 0x05,
        PhotovoltaicTotalDelivery = 0x0B,
        ChargerTotalConsumption = 0x11,
        ChargerTotalDelivery = 0x12,
        TotalHeatMeter = 0x13,
        TotalWaterMeter = 0x14,
        TotalElectricityMeter = 0x15,
        TotalGasMeter = 0x16,
        TotalOilMeter = 0x17
    }
}
