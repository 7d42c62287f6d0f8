/*
 * Replies to an availability change, implicitly numbered so Unknown is zero and the default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum AvailabilityStatus {
    Unknown,
    Accepted,
    Rejected,
    Scheduled
  }
}
