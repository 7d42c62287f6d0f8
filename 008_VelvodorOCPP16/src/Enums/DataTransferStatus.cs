/*
 * Data transfer replies that keep unknown message and vendor ids apart from rejection.
 */
namespace Velvodor.OCPP16.Enums {
  public enum DataTransferStatus {
    Unknown,
    Accepted,
    Rejected,
    UnknownMessageId,
    UnknownVendorId
  }
}
