/*
 * Electrical phases and phase pairs, with Unknown as the zero default value.
 */
namespace Velvodor.OCPP16.Enums {
  public enum Phases {
    Unknown,
    L1,
    L2,
    L3,
    N,
    L1_N,
    L2_N,
    L3_N,
    L1_L2,
    L2_L3,
    L3_L1
  }
}
