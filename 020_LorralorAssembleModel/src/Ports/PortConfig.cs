namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// The configuration types (ConfigType) of the hardware ports that decide which kind of pin
    /// a port needs. The numbers are those of the port type enums: AnalogPortType for the analog
    /// kinds (flow contact 4 as digital input), TemperaturePortType for resistance (6) and heat
    /// meter (7), ThreePowerMeasurePortTypes for the power measure kinds. The mixing valve kinds
    /// follow after MixingPortType's sensor numbers.
    /// </summary>
    public enum PortConfig : byte
    {
        Analog010V = 1,
        AnalogOut010V = 2,
        Analog420mA = 3,
        DigitalInput = 4,
        Impuls = 5,
        AnalogPWM = 6,
        AnalogOutPWM = 7,
        AnalogOut420mA = 8,
        Resistence = 6,
        WmzPWMin = 7,
        WagoThreePowerMeasureLN = 0,
        WagoThreePowerMeasureLL = 1,
        WagoThreePowerMeasureLNN = 2,
        WagoThreePowerMeasureLLL = 3,
        MixingOneA = 60,
        MixingVTNet = 61,
        MixingOnePTCAXV = 62,
        MixingOneCPTCAXV = 63
    }
}
