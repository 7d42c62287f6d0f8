/*
 * Replies to a charging profile request, with Unknown as the zero default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ChargingProfileStatus {
    Unknown,
    Accepted,
    Rejected,
    NotSupported
  }
}
