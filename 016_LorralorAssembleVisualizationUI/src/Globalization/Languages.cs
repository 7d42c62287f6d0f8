/*
 * Maps three language indexes to their localized display names and switches the application
 * language. GetLanguages supplies index-to-name pairs that a selector can show. SetLanguage takes
 * one of those indexes back, loads the matching resource dictionary through the core Languages
 * class, copies the resulting current language into Globals, and saves the index in user settings.
 */
using System.Collections.Generic;
using Lorralor.Assemble.BusinessLogic.Common;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core.Globalization;
using CoreGlobalization = Lorralor.Core.Globalization;

namespace Lorralor.Assemble.Visualization.UI.Globalization
{
    public static class Languages
    {
        public static Dictionary<int, string> GetLanguages()
        {
            return new Dictionary<int, string>()
            {
                {(int)LanguageIndex.German, Globals.GetResourceValue("Lorralor.Core.Languages.German")},
                {(int)LanguageIndex.English, Globals.GetResourceValue("Lorralor.Core.Languages.English")},
                {(int)LanguageIndex.Czech, Globals.GetResourceValue("Lorralor.Core.Languages.Czech")}
            };
        }

        /// <summary>
        /// Each known index picks its resource file and display name. For example, Czech loads
        /// Resources.cz.xaml.
        /// </summary>
        public static void SetLanguage(int language)
        {
            switch (language)
            {
                case (int)LanguageIndex.German:
                    CoreGlobalization.Languages.ChangeLanguage("Resources.de.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.German"));
                    break;
                case (int)LanguageIndex.English:
                    CoreGlobalization.Languages.ChangeLanguage("Resources.en.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.English"));
                    break;
                case (int)LanguageIndex.Czech:
                    CoreGlobalization.Languages.ChangeLanguage("Resources.cz.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.Czech"));
                    break;
                // Any index outside the three known values falls back to the German resources. The
                // unrecognized index itself is still what gets saved to the settings below.
                default:
                    CoreGlobalization.Languages.ChangeLanguage("Resources.de.xaml", Globals.GetResourceValue("Lorralor.Core.Languages.German"));
                    break;
            }
            // This is read back only after ChangeLanguage has run, so Globals holds the language
            // the core class reports as current.
            Globals.Language = CoreGlobalization.Languages.CurrentLanguage; 
            Properties.Settings.Default.Language = language;
            Properties.Settings.Default.Save();
        }
    }
}
