/*
 * Byte-sized codes from 0x00 to 0x15 naming the quantity a value holds, each set explicitly.
 */
namespace Lorralor.Assemble.Model.Communication.MBus
{
    //Energy or Meter Unit Types
    public enum EnergyTypes : byte
    {
        Energy = 0x00,
        Volume = 0x01,
        Mass = 0x02,
        Runtime = 0x03,
        /// <summary>
        /// OperatingTime has the same value 0x03 as Runtime, so the two are equal and cannot be
        /// told apart once stored or parsed back from a number.
        /// </summary>
        OperatingTime = 0x03,
        Power = 0x04,
        VolumeFlow = 0x05,
        VolumeFlowExternal = 0x06,
        MassFlow = 0x07,
        FlowTemperature = 0x08,
        ReturnTemperature = 0x09,
        TemperatureDifference = 0x0A,
        ExternalTemperature = 0x0B,
        Pressure = 0x0C,
        Date = 0x0D,
        DateTime = 0x0E,
        Voltage = 0x0F,
        Current = 0x10,
        FabricationNumber = 0x11,
        ModelVersion = 0x12,
        ParameterSetId = 0x13,
        HardwareVersion = 0x14,
        FirmwareVersion = 0x15
    }
}
