/*
 * Replies to a reservation cancel, numbered from zero in declaration order.
 */
namespace Velvodor.OCPP16.Enums {
  public enum CancelReservationStatus {
    Unknown,
    Accepted,
    Rejected
  }
}
