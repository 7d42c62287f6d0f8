/*
 * Hard or soft reset types, with Unknown as the zero default value.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ResetTypes {
    Unknown,
    Hard,
    Soft
  }
}
