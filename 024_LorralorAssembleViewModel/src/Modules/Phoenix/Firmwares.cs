/*
 * Maps a Phoenix firmware code string to its module type with a static switch. The class holds no
 * state, and its constructor does nothing.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.ViewModel.Modules.Phoenix
{
    /// <summary>
    /// Phoenix Modul
    /// </summary>

    public class Firmwares
    {

        public Firmwares()
        {
        }

        /// <summary>
        /// Uses an exact, case-sensitive string match. For example, "829343" returns
        /// PhoenixModulAnalogIn. Any unlisted code, the empty string and null all return
        /// ModulTypes.Undefined.
        /// </summary>
        public static ModulTypes GetModulTypeForFirmware(string firmware)
        {
            switch (firmware)
            {
               case "820207":
               case "820228":
               case "820239": return ModulTypes.PhoenixModulTemperature;
               case "823614":
               case "823625":
               case "823601":
               case "823580":
               case "823591":
               case "823557": return ModulTypes.PhoenixModulDigitalIn;
               case "829320":
               case "829356":
               case "829343": return ModulTypes.PhoenixModulAnalogIn;
               case "821584":
               case "821595": return ModulTypes.PhoenixModulThermo;
               // 823874 is also in DigitalInModul's firmware list, but this lookup returns
               // PhoenixModulImpuls for it.
               case "823874": return ModulTypes.PhoenixModulImpuls;
               case "827380":
               case "829250":
               case "829428":
               case "827392":
               case "829439":
               case "829406":
               case "829652": return ModulTypes.PhoenixModulDigitalOut;
               case "826042":
               case "826341": return ModulTypes.PhoenixModulAnalogOut;
               case "680380":
               case "680355":
               case "680326":
               case "680303": return ModulTypes.PhoenixModulRelais;
               // 806534, the only code PhaseModul lists, has no case here and so yields Undefined.
               default :return ModulTypes.Undefined;
            }
        }
    }
}
