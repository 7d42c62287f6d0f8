/*
 * Firmware download and install progress states, with Unknown as the zero default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum FirmwareStatus {
    Unknown,
    Downloaded,
    DownloadFailed,
    Downloading,
    Idle,
    InstallationFailed,
    Installed,
    Installing
  }
}
