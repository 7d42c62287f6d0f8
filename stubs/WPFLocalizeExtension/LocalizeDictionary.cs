// Stand-in for WPFLocalizeExtension's LocalizeDictionary (the package is not served): the members that
// Lorralor.Core's LocalizedObjectOperation calls, looking values up in an assembly's .resources.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    public sealed class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public string GetAssemblyName(Assembly assembly)
        {
            return assembly.GetName().Name;
        }

        /// <summary>
        /// Reads key from the resource file dict (e.g. "Strings" for Strings.resx) of the loaded
        /// assembly named assembly. Throws when the assembly, the dictionary or the key is missing.
        /// </summary>
        public TType GetLocizedObject<TType>(string assembly, string dict, string key, CultureInfo culture)
        {
            Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assembly) ?? Assembly.Load(assembly);
            string resource = asm.GetManifestResourceNames().FirstOrDefault(n => n == dict + ".resources" || n.EndsWith("." + dict + ".resources"));
            if (resource == null)
                throw new ArgumentException("No dictionary " + dict + " in " + assembly + ".", "dict");

            object value = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), asm).GetObject(key, culture);
            if (value == null)
                throw new ArgumentException("No key " + key + " in " + dict + ".", "key");
            return (TType)value;
        }
    }
}
