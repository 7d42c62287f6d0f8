/*
 * Authorization outcomes with explicit numbers, so the zero default is Unknown and Error is 6.
 */
namespace Velvodor.OCPP16.Enums {
  public enum AuthorizationStatus {
    Unknown = 0,
    Accepted = 1,
    Blocked = 2,
    Expired = 3,
    Invalid = 4,
    ConcurrentTx = 5,
    Error=6
  }
}
