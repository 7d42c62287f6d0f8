/*
 * Measurement locations; with no Unknown member, Body is zero and the default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum Locations {
    Body,
    Cable,
    EV,
    Inlet,
    Outlet
  }
}
