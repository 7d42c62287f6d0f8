/*
 * Value formats, raw or signed data; Raw is zero and the default value.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ValueFormats {
    Raw,
    SignedData
  }
}
