namespace Lorralor.Assemble.CustomerService.Properties
{
    /// <summary> SettingsDesigner for application settings. </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary> Default instance. </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary> Gets the default instance. </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        /// <summary> Gets a value indicating whether [automatic activate control systems]. </summary>
        /// <value><c>true</c> if [automatic activate control systems]; otherwise, <c>false</c>.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoActivateControlSystems
        {
            get
            {
                return ((bool)(this["AutoActivateControlSystems"]));
            }
        }

        /// <summary> Gets the maximum message count. </summary>
        /// <value>The maximum message count.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int MaxMessageCount
        {
            get
            {
                return ((int)(this["MaxMessageCount"]));
            }
        }

        /// <summary> Gets the maximum message month. </summary>
        /// <value>The maximum message month.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public int MaxMessageMonth
        {
            get
            {
                return ((int)(this["MaxMessageMonth"]));
            }
        }

        /// <summary> Gets the maximum message trace count. </summary>
        /// <value>The maximum message trace count.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int MaxMessageTraceCount
        {
            get
            {
                return ((int)(this["MaxMessageTraceCount"]));
            }
        }

        /// <summary> Gets the maximum statistic month. </summary>
        /// <value>The maximum statistic month.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public int MaxStatisticMonth
        {
            get
            {
                return ((int)(this["MaxStatisticMonth"]));
            }
        }
        
        /// <summary> Gets the minimum message hour. </summary>
        /// <value>The minimum message hour.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int MinMessageHour
        {
            get
            {
                return ((int)(this["MinMessageHour"]));
            }
        }

        /// <summary> Gets the visualization timeout. </summary>
        /// <value>The visualization timeout.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public short VisualizationTimeout
        {
            get
            {
                return ((short)(this["VisualizationTimeout"]));
            }
        }
        
        /// <summary> Gets the expire date in months. </summary>
        /// <value>The expire date in months.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10800")]
        public int ExpireDateMonths
        {
            get
            {
                return ((int)(this["ExpireDateMonths"]));
            }
        }

        /// <summary> Gets the system connection. </summary>
        /// <value>The system connection.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=.\\SQLSERVER_2016;Initial Catalog=Assemble.System;User ID=assemble;Pas" +
            "sword=PASSWORD_PLACEHOLDER;MultipleActiveResultSets=True")]
        public string SystemConnection
        {
            get
            {
                return ((string)(this["SystemConnection"]));
            }
        }

        /// <summary> Gets the html5 images. </summary>
        /// <value>The html5 images.</value>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("D:\\Firma\\Projekte\\Assemble\\trunk\\Lorralor.Assemble.Html5\\Lorralor.Assemble." +
            "Html5.Web\\Images")]
        public string Html5Images
        {
            get
            {
                return ((string)(this["Html5Images"]));
            }
        }
    }
}
