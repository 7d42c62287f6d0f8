/*
 * Maps a firmware text to the module type used by the Beckhoff module classes. The cases cover the
 * texts in their MyFirmwares lists and a few more; for instance, "438-000" gives DigIn750_430 and
 * "550-020" gives AnalogOut750_550.
 */
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
  public class Firmwares
  {
		public Firmwares()
    {
    }

    /// <summary>
    /// Matches are exact and case-sensitive. Any text not listed, including null, which a string
    /// switch sends to the default branch, returns ModulTypes.Undefined.
    /// </summary>
    public static ModulTypes GetModulTypeForFirmware(string firmware)
    {
      switch (firmware)
      {
        case "430-000":
        case "438-000":
          return ModulTypes.DigIn750_430;

        case "531-000":
        case "530-000":
          return ModulTypes.DigOut750_530;

        case "550-000":
        case "550-010":
        case "550-011":
        case "550-002":
        case "550-020":
        case "550-021":
          return ModulTypes.AnalogOut750_550;

        case "602-000":
        case "541-000":
        case "504-010":
          return ModulTypes.PwrSply750_602;

        case "T750-485-SWF":
        case "T4C1":
        case "F6850-014-130":
        case "F7B50":
          return ModulTypes.WagoSoft750_485;

        case "453-001":
        case "453-002":
        case "453-010":
        case "455-000":
        case "455-001":
        case "455-002":
        case "455-010":
        case "455-011":
        case "455-020":
        case "455-022":
        case "455-030":
        case "455-031":
          return ModulTypes.AnalogIn750_455;

        case "504-001":
        case "504-002":
        case "514-001":
        case "514-002":
        case "540-000":
        case "540-002":
          return ModulTypes.Relais750_504;

        case "461-010":
        case "493-010":
        case "492-010":
          return ModulTypes.AnalogIn750_493;

        case "467-000":
        case "467-010":
          return ModulTypes.AnalogIn750_467;

        default:
          return ModulTypes.Undefined;
      }
    }
  }
}
