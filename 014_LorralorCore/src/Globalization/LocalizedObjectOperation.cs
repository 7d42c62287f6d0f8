/*
 * Looks up a localized string through the WPFLocalizeExtension dictionary singleton for the
 * current culture. If the lookup or the cast to string fails, it returns a marker text instead of
 * throwing. Both overloads reject null or empty arguments before the lookup, and the two-argument
 * form supplies the assembly itself.
 */
using System;
using System.Collections.Generic;
using WPFLocalizeExtension.Engine;

namespace Lorralor.Core.Globalization
{
    public static class LocalizedObjectOperation
    {
        public static string GetString(string assembly, string dictionary, string key)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            else if (assembly == string.Empty)
                throw new ArgumentException("Assembly could not be empty.", "assembly");

            if (dictionary == null)
                throw new ArgumentNullException("dictionary");
            else if (dictionary == string.Empty)
                throw new ArgumentException("Dictionary could not be empty.", "dictionary");

            if (key == null)
                throw new ArgumentNullException("key");
            else if (key == string.Empty)
                throw new ArgumentException("Key could not be empty.", "key");

            // Any exception from the lookup, or from casting a resource that is not a string, is
            // swallowed. For example, key Title, dictionary Strings and assembly App yield
            // !Title.Strings/App!, so a missing entry shows up visibly.
            try
            {
                return (string)LocalizeDictionary.Instance.GetLocizedObject<object>(assembly, dictionary, key, LocalizeDictionary.Instance.Culture);
            }
            catch
            {
                return string.Format("!{0}.{1}/{2}!", key, dictionary, assembly);
            }
        }

        public static string GetString(string dictionary, string key)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");
            else if (dictionary == string.Empty)
                throw new ArgumentException("Dictionary could not be empty.", "dictionary");

            if (key == null)
                throw new ArgumentNullException("key");
            else if (key == string.Empty)
                throw new ArgumentException("Key could not be empty.", "key");

            // GetExecutingAssembly returns the assembly that holds this class, not the caller's,
            // so callers in other assemblies must use the three-argument overload.
            var assemblyName = LocalizeDictionary.Instance.GetAssemblyName(System.Reflection.Assembly.GetExecutingAssembly());

            try
            {
                return (string)LocalizeDictionary.Instance.GetLocizedObject<object>(assemblyName, dictionary, key, LocalizeDictionary.Instance.Culture);
            }
            catch
            {
                return string.Format("!{0}.{1}/{2}!", key, dictionary, assemblyName);
            }
        }

    }
}
