using System;
using System.Windows;

namespace Lorralor.Core.Globalization
{
    /// <summary>
    /// Switches the interface language of a WPF program: each language is a resource dictionary
    /// (e.g. "Resources.de.xaml") compiled into the program, merged into the application resources
    /// in place of the previous language.
    /// </summary>
    public static class Languages
    {
        static ResourceDictionary currentDictionary;

        /// <summary>
        /// Display name of the language set last by ChangeLanguage; null until then.
        /// </summary>
        public static string CurrentLanguage { get; private set; }

        /// <summary>
        /// xamlFile is a path relative to the program's resources, as Application.LoadComponent
        /// takes it; name is the display name that CurrentLanguage then returns.
        /// </summary>
        public static void ChangeLanguage(string xamlFile, string name)
        {
            ResourceDictionary dictionary = (ResourceDictionary)Application.LoadComponent(new Uri(xamlFile, UriKind.Relative));

            if (Application.Current != null)
            {
                if (currentDictionary != null)
                    Application.Current.Resources.MergedDictionaries.Remove(currentDictionary);
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
            }

            currentDictionary = dictionary;
            CurrentLanguage = name;
        }

        /// <summary>
        /// The text stored under key in the current language, or in the application resources;
        /// null when there is none.
        /// </summary>
        public static string GetResourceString(string key)
        {
            if (currentDictionary != null && currentDictionary.Contains(key))
                return currentDictionary[key] as string;
            return Application.Current != null ? Application.Current.TryFindResource(key) as string : null;
        }
    }
}
