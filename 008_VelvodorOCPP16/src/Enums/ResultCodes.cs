/*
 * Result codes running from OK to Format, with Unknown as the zero default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ResultCodes {
    Unknown,
    OK,
    Partly,
    NotAuthorized,
    InvalidId,
    Server,
    Format
  }
}
