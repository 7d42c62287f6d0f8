/*
 * Maps a firmware identifier string to a ModulTypes value through one static lookup, with
 * ModulTypes.Unknown for anything not listed.
 */
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel;


namespace Lorralor.Assemble.ViewModel.Modules.Wago
{
    public class Firmwares
    {
        /// <summary>
        /// The class holds no instance state; this constructor does nothing, and the lookup is
        /// reached through the static method.
        /// </summary>
        public Firmwares()
        {
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the whole string. Any unlisted text, including
        /// null, falls through to ModulTypes.Unknown, so callers must check for that value instead
        /// of expecting an exception.
        /// </summary>
        public static ModulTypes GetModulTypeForFirmware(string firmware)
        {
            switch (firmware)
            {
                case "87-0504/0004-0500": return ModulTypes.W753_AO4_1551;
                case "87-0504/0001-0300": return ModulTypes.W750_Z859_1234;
                case "87-0504/0002-0300": return ModulTypes.W750_M866_1249;
                case "87-0504/0599-0400": return ModulTypes.W757_DO16_2302;
                case "87-0504/0500-0300": return ModulTypes.W753_DI6_0050;
                case "87-0504/0583-0400": return ModulTypes.W757_SRO6_2609;
                case "87-0504/0252-0300": return ModulTypes.W752_RTD_4225;
                case "87-0504/0062-0303": return ModulTypes.W757_DO2_2454;
                case "87-0504/0139-0300": return ModulTypes.W753_AI4_0077;
                case "87-0504/0572-0400": return ModulTypes.W757_CAN_2958;
                case "87-0504/0012-0300": return ModulTypes.W750_D852_0247;
                case "87-0504/0577-0400": return ModulTypes.W757_AO4_2696;
                case "87-0504/0579-0400": return ModulTypes.W757_DI32_2710;
                // This key lacks the trailing dash-separated part the other keys carry, so only
                // this exact shorter text matches.
                case "87-0504/992":       return ModulTypes.W753_DO8_DF_0400;
                case "87-0504/0597-0200": return ModulTypes.W757_DO4_2732;
                // This key shares its leading part with the W757_AO4_2696 entry, so the suffix
                // alone selects the _S variant.
                case "87-0504/0577-0001": return ModulTypes.W757_AO4_2696_S;
                case "87-0504/0531-0001": return ModulTypes.W757_AI8_2794_S;
                case "87-0504/0592-0302": return ModulTypes.W753_DIO8_3316;
                case "87-0504/0074-0302": return ModulTypes.W753_RTD_4775;
                case "87-0504/0578-0201": return ModulTypes.W757_Drehgeber_4813;
                case "87-0504/0596-0200": return ModulTypes.W757_AI4_5118;
                case "87-0504/0259-0302": return ModulTypes.W757_PT100_4237;
                case "87-0504/0598-0302": return ModulTypes.W757_AO2_5179;
                case "87-0504/0601-0200": return ModulTypes.W757_PR_5595;
                default: return ModulTypes.Unknown;
            }
        }

    }
}
