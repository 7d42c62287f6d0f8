/*
 * Connector error codes numbered from zero in declaration order; Unknown is zero and the default,
 * while NoError is a separate member at 7, so reordering shifts every later value.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ChargePointErrorCodes {
    Unknown,
    ConnectorLockFailure,
    EVCommunicationError,
    GroundFailure,
    HighTemperature,
    InternalError,
    LocalListConflict,
    NoError,
    OtherError,
    OverCurrentFailure,
    OverVoltage,
    PowerMeterFailure,
    PowerSwitchFailure,
    ReaderFailure,
    ResetFailure,
    UnderVoltage,
    WeakSignal
  }
}
