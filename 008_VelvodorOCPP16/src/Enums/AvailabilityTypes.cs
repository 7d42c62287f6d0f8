/*
 * Operative or inoperative availability types, with Unknown as the zero default value.
 */
namespace Velvodor.OCPP16.Enums {
  public enum AvailabilityTypes {
    Unknown,

    Inoperative,
    Operative
  }
}
