/*
 * Reservation replies, including faulted, occupied and unavailable cases, with Unknown as zero.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ReservationStatus {
    Unknown,
    Accepted,
    Faulted,
    Occupied,
    Rejected,
    Unavailable

  }
}
