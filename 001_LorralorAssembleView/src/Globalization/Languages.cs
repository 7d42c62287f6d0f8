/*
 * Maps language indices 0 to 2 to localized display names and switches the application language by
 * index. GetLanguages builds a new dictionary on each call, looking up names through
 * Globals.GetResourceValue. SetLanguage loads the matching resource file through the core
 * Languages class, copies the core's current language into Globals.Language and saves the index in
 * the application settings. The dictionary keys in GetLanguages must stay aligned with the switch
 * cases in SetLanguage.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Globalization
{
    static public class Languages
    {
        #region Public Methods

        #region Get

        /// <summary>
        /// Names are looked up when the method is called, so calling it again after SetLanguage
        /// returns them in the new language.
        /// </summary>
        public static Dictionary<int, string> GetLanguages() {
            return new Dictionary<int, string>
                {
                    { 0, Globals.GetResourceValue("Lorralor.Core.Languages.German") },
                    { 1, Globals.GetResourceValue("Lorralor.Core.Languages.English") },
                    { 2, Globals.GetResourceValue("Lorralor.Core.Languages.Czech") }
                };
        }
        #endregion

        #region Set
        /// <summary>
        /// Setzt die Sprache im Assemble und Loggsystem
        /// </summary>
        public static void SetLanguage(int language)
        {
            // Any index outside 0 to 2 loads the German resources, yet the raw index is still
            // saved below: for example, 5 shows German but stores 5.
            switch (language)
            {
                case 0:
                    Lorralor.Core.Globalization.Languages.ChangeLanguage("Resources.de.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.German"));
                    break;

                case 1:
                    Lorralor.Core.Globalization.Languages.ChangeLanguage("Resources.en.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.English"));
                    break;

                case 2:
                    Lorralor.Core.Globalization.Languages.ChangeLanguage("Resources.cz.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.Czech"));
                    break;

                default:
                    Lorralor.Core.Globalization.Languages.ChangeLanguage("Resources.de.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.German"));
                    break;
            }
            // Setzen des globales Verwendeten Spracheigenchaft für spätere verwendung
            Globals.Language = Lorralor.Core.Globalization.Languages.CurrentLanguage;

            //jeweiliger Sprache Index in den AppProperties Sichern
            Lorralor.Assemble.View.Properties.Settings.Default.Language = language;
            // Save writes the user settings so the chosen index survives a restart.
            Lorralor.Assemble.View.Properties.Settings.Default.Save();
        }
        #endregion

        #endregion
    }
}
