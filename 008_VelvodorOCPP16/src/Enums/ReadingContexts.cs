/*
 * Contexts in which a reading is taken; InterruptionBegin is zero and the default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ReadingContexts {
    InterruptionBegin,
    InterruptionEnd,
    Other,
    SampleClock,
    SamplePeriodic,
    TransactionBegin,
    TransactionEnd,
    Trigger
  }
}
