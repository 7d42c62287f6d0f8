/*
 * Trigger message replies; with no Unknown member, Accepted is zero and the default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum TriggerMessageStatus {
    Accepted,
    Rejected,
    NotImplemented
  }
}
