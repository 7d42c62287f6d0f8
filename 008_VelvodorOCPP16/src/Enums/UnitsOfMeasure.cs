/*
 * Measurement units; Celsius is zero and the default, and Percent is last at 15.
 */
namespace Velvodor.OCPP16.Enums {
  public enum UnitsOfMeasure {
    Celsius,
    Fahrenheit,
    Wh,
    kWh,
    varh,
    kvarh,
    Watts,
    kW,
    VoltAmpere,
    kVA,
    var,
    kvar,
    Amperes,
    Voltage,
    Kelvin,
    Percent
  }
}
