/*
 * Charge point states from Available to Unavailable, with Unknown as the zero default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ChargePointStatus {
    Unknown,
    Available,
    Preparing,
    Charging,
    SuspendedEV,
    SuspendedEVSE,
    Finishing,
    Reserved,
    Faulted,
    Unavailable
  }
}
