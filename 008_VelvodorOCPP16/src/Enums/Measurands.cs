/*
 * Measured quantities for meter readings, covering current, energy registers and intervals, power,
 * frequency, speed, state of charge, temperature, voltage and status, numbered from zero in
 * declaration order.
 */
namespace Velvodor.OCPP16.Enums {
  public enum Measurands {

    /// <summary>
    /// With no Unknown member, CurrentExport is zero and the default value.
    /// </summary>
    CurrentExport,
    CurrentImport,
    CurrentOffered,
    EnergyActiveExportRegister,
    EnergyActiveImportRegister,
    EnergyReactiveExportRegister,
    EnergyReactiveImportRegister,
    EnergyActiveExportInterval,
    EnergyActiveImportInterval,
    EnergyReactiveExportInterval,
    EnergyReactiveImportInterval,
    Frequency,
    PowerActiveExport,
    PowerActiveImport,
    PowerFactor,
    PowerOffered,
    PowerReactiveExport,
    PowerReactiveImport,
    RPM,
    SoC,
    Temperature,
    Voltage,
    Status
  }
}
