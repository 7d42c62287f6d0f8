/*
 * Registration outcomes, accepted, pending or rejected, with Unknown as zero and default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum RegistrationStatus {
    Unknown,
    Accepted,
    Pending,
    Rejected
  }
}
