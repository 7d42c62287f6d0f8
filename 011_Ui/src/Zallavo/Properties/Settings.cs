/*
 * Gives typed access to the program's stored settings through the string indexer of
 * ApplicationSettingsBase, with each property reading and writing one named entry and casting the
 * stored object to the property's type. A single synchronized instance is shared through Default.
 * User-scoped properties have setters, while the application-scoped timeout is read-only. When
 * nothing is stored, each value comes from its DefaultSettingValue attribute, and assigned values
 * persist only after the base class's Save is called.
 */
namespace Zallavo.Properties
{
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public Settings()
        {
        }

        /// <summary>
        /// Created once, when the class is first used. Synchronized wraps it so that calls from
        /// several threads are serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Every caller gets the same wrapped instance, so a change made through one reference is
        /// seen by all others.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FilePath
        {
            get
            {
                // The getter and setter resolve the same key, so a read returns the last value
                // written. The key must name a settings property of this class, or the indexer
                // throws.
                return ((string)(this[StringDecoder.Resolve(-973169358)]));
            }
            set
            {
                this[StringDecoder.Resolve(-973169358)] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://licensing.example/ActivationService.asmx")]
        public string ActivationServiceUrl
        {
            get
            {
                // The WebServiceUrl marker identifies this entry as a service address. Its default
                // is used until a user value is stored.
                return ((string)(this[StringDecoder.Resolve(-973169467)]));
            }
            set
            {
                this[StringDecoder.Resolve(-973169467)] = value;
            }
        }

        /// <summary>
        /// The default text is converted to a TimeSpan of ten minutes.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:10:00")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.TimeSpan CustomerServiceSendTimeout
        {
            get
            {
                return ((global::System.TimeSpan)(this[StringDecoder.Resolve(-973169448)]));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Language
        {
            get
            {
                // The cast unboxes an int, which defaults to 0 when nothing is stored.
                return ((int)(this[StringDecoder.Resolve(-973169415)]));
            }
            set
            {
                this[StringDecoder.Resolve(-973169415)] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool FirstRun
        {
            get
            {
                // This starts out true for a new user configuration and stays true until code
                // assigns false and saves.
                return ((bool)(this[StringDecoder.Resolve(-973169528)]));
            }
            set
            {
                this[StringDecoder.Resolve(-973169528)] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoUpdates
        {
            get
            {
                return ((bool)(this[StringDecoder.Resolve(-973169509)]));
            }
            set
            {
                this[StringDecoder.Resolve(-973169509)] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallUpgrade
        {
            get
            {
                // This defaults to true, like the two flags above, until a stored value replaces
                // it.
                return ((bool)(this[StringDecoder.Resolve(-973169495)]));
            }
            set
            {
                this[StringDecoder.Resolve(-973169495)] = value;
            }
        }
    }
}
