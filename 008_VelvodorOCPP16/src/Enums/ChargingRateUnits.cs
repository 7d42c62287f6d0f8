/*
 * Units for charging rate limits, watts or amperes, with Unknown as the default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ChargingRateUnits {
    Unknown,
    Watts,
    Amperes
  }
}
