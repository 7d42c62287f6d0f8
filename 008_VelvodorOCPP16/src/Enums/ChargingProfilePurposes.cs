/*
 * Charging profile purposes; with no Unknown member, ChargePointMaxProfile is zero and the
 * default.
 */
namespace Velvodor.OCPP16.Enums {
  public enum ChargingProfilePurposes {

    ChargePointMaxProfile,
    TxDefaultProfile,
    TxProfile
  }
}
