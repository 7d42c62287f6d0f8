/*
 * Maps numeric language indices to display names and switches the application's active language,
 * keeping the chosen index in user settings. GetLanguageMap lists only indices 0 and 1.
 * ApplyLanguage also accepts 2, and any other value gets index 0's language arguments.
 */
using System.Collections.Generic;
using Zallavo.Properties;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core.Globalization;

public static class LanguageSwitcher
{
    public static Dictionary<int, string> GetLanguageMap()
    {
        return new Dictionary<int, string>
        {
            { 0, Globals.GetResourceValue(StringDecoder.Resolve(-973172429)) },
            { 1, Globals.GetResourceValue(StringDecoder.Resolve(-973172518)) }
        };
    }

    public static void ApplyLanguage(int language)
    {
        switch (language)
        {
            case 0:
                Languages.ChangeLanguage(StringDecoder.Resolve(-973172606), Globals.GetResourceValue(StringDecoder.Resolve(-973172429)));
                break;
            case 1:
                Languages.ChangeLanguage(StringDecoder.Resolve(-973172582), Globals.GetResourceValue(StringDecoder.Resolve(-973172518)));
                break;
            case 2:
                Languages.ChangeLanguage(StringDecoder.Resolve(-973172558), Globals.GetResourceValue(StringDecoder.Resolve(-973172662)));
                break;
            default:
                Languages.ChangeLanguage(StringDecoder.Resolve(-973172606), Globals.GetResourceValue(StringDecoder.Resolve(-973172429)));
                break;
        }

        // Runs after the switch, so Globals picks up the language that Languages just made
        // current.
        Globals.Language = Languages.CurrentLanguage;
        Settings.Default.Language = language;
        // Without Save the new index would live only in memory for this run.
        Settings.Default.Save();
    }
}
