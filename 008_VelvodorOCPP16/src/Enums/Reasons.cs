/*
 * Reasons ranging from emergency stop to deauthorization; Unknown is zero and DeAuthorized is last
 * at 11.
 */
namespace Velvodor.OCPP16.Enums {
  public enum Reasons {
    Unknown,
    EmergencyStop,
    EVDisconnected,
    HardReset,
    Local,
    Other,
    PowerLoss,
    Reboot,
    Remote,
    SoftReset,
    UnlockCommand,
    DeAuthorized
  }
}
