/*
 * Port type and mode codes for Futus analog, PID, mixing, phase, relay and temperature ports. The
 * Modbus module kinds are appended after the older members and continue their implicit numbering.
 * The sensor block Ni100 to Pt1000T200850 takes the same values, 50 to 59, in MixingPortType and
 * TemperaturePortType.
 */
namespace Lorralor.Assemble.Model.Ports.Futus
{
    public enum AnalogPortType : byte
    {
        None, Eingang_010V, Ausgang_010V, Eingang_420MA, Eingang_Stroemung, Eingang_Impuls, Eingang_PWM, Ausgang_PWM, Ausgang_420MA,
        // Futus Modbus modules
        Voltage10V, Current20mA, Current10V, Resistance2000, Resistance3000, DI, DI2
    }

    public enum CpuPIDPortModes : byte
    {
        Stroemung, Extern
        , StrOrExt, StrAndExt,
        // The designer's modes of the CPU PID and PID 0-10 V ports (CpuPIDPort, PID010VPort)
        NotUsed, Automatic, Manual, Override, Deaktiv
    }

    /// <summary>
    /// Stroemung to StrAndExt keep the values 0 to 3 from CpuPIDPortModes, but Deactivated = 0xFFFF
    /// (65535) exceeds byte range; an unchecked cast to CpuPIDPortModes yields 255.
    /// </summary>
    public enum CpuPIDPortModesUI : ushort
    {
        Stroemung = 0, Extern = 1, StrOrExt = 2,
        StrAndExt = 3
        , Deactivated = 0xFFFF
    }

    public enum CpuPIDPortType : byte
    {
        None, KTY10Phase, PT1000Phase, KTY10Welle, PT1000Welle,
        // The designer's CPU PID types (CpuPIDPort)
        PID_AO_AV, PID_AO_AV_NO, PID_AO_SO, CONT_SC, PID_POT
    }

    public enum MixingPortType : byte
    {
        None, KTY10, PT1000, Strahlung, Analog, Thermo,
        /// <summary>
        /// Pt1000T200850 = 59 matches its implicit value, so the Modbus kinds follow from 60
        /// (Temperature) to 64 (Current4_20mA).
        /// </summary>
        Ni100 = 50, Ni120, Ni1000T60250, Ni1000T50150, Ni1000T60250LS, Ni1000T50150LS, Pt100, Pt200, Pt500, Pt1000T200850 = 59,
        // Futus Modbus modules
        Temperature, Temperature3000, Temperature4_20000, VoltageValve, Current4_20mA
    }

    public enum PID010VPortType : byte
    {
        V010 = 1, PWM = 2
    }

    public enum PhasePortType : byte
    {
        Phasenanschnitt, Wellenpaket
    }

    public enum RaumTAPortType : byte
    {
        None, KTY10
    }

    public enum RelaisPortTypes : byte
    {
        Standard, Manual
    }

    public enum TemperaturePortType : byte
    {
        // TA Raum
        None, KTY10, PT1000, Strahlung, Stroemung,
        // TA Leistung
        Impuls, Widerstand, Wmz,
        /// <summary>
        /// After Pt1000T200850 = 59, Resistance takes 60 and WmzLiter ends at 65.
        /// </summary>
        Ni100 = 50, Ni120, Ni1000T60250, Ni1000T50150, Ni1000T60250LS, Ni1000T50150LS, Pt100, Pt200, Pt500, Pt1000T200850,
        // Futus Modbus modules
        Resistance, Temperatur3000R, DI, Custom, Current4_20000R, WmzLiter
    }
}
