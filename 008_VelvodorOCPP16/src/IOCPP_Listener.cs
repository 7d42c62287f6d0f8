/*
 * Listener contract: start and stop it, and reach its OCPP_Manager.
 */
namespace Velvodor.OCPP16 {
  public interface IOCPP_Listener {
    void StartListener();
    void StopListener();
    OCPP_Manager Manager { get; }
  }
}
