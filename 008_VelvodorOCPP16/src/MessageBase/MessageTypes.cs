/*
 * Frame type numbers stored as bytes; no member has the value zero.
 */
namespace Velvodor.OCPP16.MessageBase {

  public enum MessageTypes : byte {
    CALL = 2,
    CALLRESULT = 3,
    CALLERROR = 4
  }

}
