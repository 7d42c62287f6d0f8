/*
 * Holds process-wide settings in static members. GetApplicationConfig reads string values from the
 * applicationSettings group of the assigned Configuration. The directory properties create their
 * folder when assigned, and RefreshPathes derives all of them from FilePath. PrivateConfigPath is
 * worked out once from Globals.Layout, and the remaining members are plain values with defaults.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    using System;
    using System.IO;
    using System.Configuration;
    using System.Windows.Media;
    using Lorralor.Core.Logging;

    public class Config
    {
        /// <summary>
        /// While this is null, every GetApplicationConfig call returns null.
        /// </summary>
        public static Configuration Configuration = null;
        /// <summary>
        /// Filled on the first lookup and never reset. Assigning another Configuration later does
        /// not change it, so lookups keep reading the old section.
        /// </summary>
        static ClientSettingsSection clientsettings_ = null;

        public static string GetApplicationConfig(string key)
        {
            if (Configuration == null)
                return null;

            try
            {
                // Takes the first section of the group, whatever its name.
                if (clientsettings_ == null)
                    clientsettings_ = (ClientSettingsSection)Configuration.GetSectionGroup("applicationSettings").Sections[0];

                // The result is the inner text of the setting's XML value, so a setting serialized
                // as XML comes back as raw text.
                return clientsettings_.Settings.Get(key).Value.ValueXml.InnerText;
            }
            catch (Exception e)
            {
                // A missing group or key shows up here as an exception. It is logged and turned
                // into null rather than passed to the caller.
                Log.Error("Die Konfiguration für '" + key + "' konnte nicht geladen werden.", e);
                return null;
            }
        }

        #region Properties ...

        /// <summary>
        /// Base folder from which RefreshPathes sets the other directory paths.
        /// </summary>
        private static string _FilePath = string.Empty;

        public static String FilePath
        {
            get { return _FilePath; }
            set
            {
                // The field is assigned before the directory check. If CreateDirectory throws, for
                // example for an empty string, the new value is kept anyway. The other directory
                // setters below work the same way.
                _FilePath = value;
                if (!Directory.Exists(_FilePath))
                    Directory.CreateDirectory(_FilePath);
            }
        }


        private static string _SchemaPath = string.Empty;

        public static String SchemaPath
        {
            get { return _SchemaPath; }
            set
            {
                _SchemaPath = value;
                if (!Directory.Exists(_SchemaPath))
                    Directory.CreateDirectory(_SchemaPath);
            }
        }

        private static string _FunctionblockPath = string.Empty;

        public static String FunctionblockPath
        {
            get { return _FunctionblockPath; }
            set
            {
                _FunctionblockPath = value;
                if (!Directory.Exists(_FunctionblockPath))
                    Directory.CreateDirectory(_FunctionblockPath);
            }
        }

        private static string _ControlSystemPath = string.Empty;

        public static String ControlSystemPath
        {
            get { return _ControlSystemPath; }
            set
            {
                _ControlSystemPath = value;
                if (!Directory.Exists(_ControlSystemPath))
                    Directory.CreateDirectory(_ControlSystemPath);
            }
        }

        /// <summary>
        /// Null or empty means the path has not been worked out yet; the first read fills it in.
        /// </summary>
        private static string _PrivateConfigPath = null;

        public static String PrivateConfigPath
        {
            get 
            {
                if (string.IsNullOrEmpty(_PrivateConfigPath))
                {
                    // Default for any layout the switch below does not list.
                    _PrivateConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Lorralor\\Settings.xml";
                    // Globals.Layout is read only on the first access. Changing the layout later
                    // does not change the cached path.
                    switch (Globals.Layout)
                    {
                        case CorporateDesign.Torvonix:
                            _PrivateConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Lorralor\\Settings.xml";
                            break;
                        case CorporateDesign.Oblerio:
                            _PrivateConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\OBLERIO\\Syrerel_Core\\Setting.xml";
                            break;
                        case CorporateDesign.Mec:
                            _PrivateConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Mec\\Syrerel_Core\\Setting.xml";
                            break;
                    }
                }
                return _PrivateConfigPath; 
            }            
        }


        private static string _VisualizationPath = string.Empty;

        public static String VisualizationPath
        {
            get { return _VisualizationPath; }
            set
            {
                _VisualizationPath = value;
                if (!Directory.Exists(_VisualizationPath))
                    Directory.CreateDirectory(_VisualizationPath);
            }
        }

        private static string _BackupPath = string.Empty;

        public static String BackupPath
        {
            get { return _BackupPath; }
            set
            {
                _BackupPath = value;
                if (!Directory.Exists(_BackupPath))
                    Directory.CreateDirectory(_BackupPath);
            }
        }

        public static ushort GridPixel = 15;

        private static bool _GridLineFixedLD = true;

        public static bool GridLineFixedLD
        {
            get { return _GridLineFixedLD; }
            set
            {
                _GridLineFixedLD = value;
            }
        }

        private static bool _GridLineFixedVD = false;

        public static bool GridLineFixedVD
        {
            get { return _GridLineFixedVD; }
            set
            {
                _GridLineFixedVD = value;
            }
        }

        private static bool _FullModus = false;

        public static bool FullModus
        {
            get { return _FullModus; }
            set
            {
                _FullModus = value;
            }
        }

        private static bool _LANRERO = false;

        public static bool LANRERO
        {
            get { return _LANRERO; }
            set
            {
                _LANRERO = value;
            }
        }

        private static bool _Preview = true;

        public static bool Preview
        {
            get { return _Preview; }
            set
            {
                _Preview = value;
            }
        }

        private static int _AutoSaveMinutes = 10;

        public static int AutoSaveMinutes
        {
            get { return _AutoSaveMinutes; }
            set
            {
                _AutoSaveMinutes = value;
            }
        }

        private static bool _ShowConnectors = true;

        public static bool ShowConnectors
        {
            get { return _ShowConnectors; }
            set
            {
                _ShowConnectors = value;
            }
        }

        /// <summary>
        /// Starts as the default Color with every channel zero until assigned. The colours are
        /// held as object, so Config also loads where WPF is missing.
        /// </summary>
        private static object _CommentColor;

        public static Color CommentColor
        {
            get { return _CommentColor != null ? (Color)_CommentColor : default(Color); }
            set
            {
                _CommentColor = value;
            }
        }

        private static object _CommentTextColor;

        public static Color CommentTextColor
        {
            get { return _CommentTextColor != null ? (Color)_CommentTextColor : default(Color); }
            set
            {
                _CommentTextColor = value;
            }
        }

        private static string _ActivationService = "https://customerservice.example/services/ModuleService";
        /// <summary>
        /// Webservice url
        /// </summary>
        public static String ActivationService
        {
            get { return _ActivationService; }
            set
            {
                _ActivationService = value;
            }
        }

        /// <summary>
        /// Two minutes: the TimeSpan arguments are hours, minutes and seconds.
        /// </summary>
        private static TimeSpan _CustomerServiceSendTimeout = new TimeSpan(0, 2, 0);
        /// <summary>
        /// Webservice timeout
        /// </summary>
        public static TimeSpan CustomerServiceSendTimeout
        {
            get { return Config._CustomerServiceSendTimeout; }
            set { _CustomerServiceSendTimeout = value; }
        }

        /// <summary>
        /// Null until assigned; nothing in this class sets it.
        /// </summary>
        private static String _HomeDirectory;

        public static String HomeDirectory
        {
            get { return Config._HomeDirectory; }
            set { Config._HomeDirectory = value; }
        }

        /// <summary>
        /// Created when Config is first used, so PrivateConfig is only null if someone assigns
        /// null.
        /// </summary>
        private static PrivateConfiguration _PrivateConfig = new PrivateConfiguration(); //Client config
        /// <summary>
        /// Private Configuration
        /// </summary>
        public static PrivateConfiguration PrivateConfig
        {
            get { return Config._PrivateConfig; }
            set { Config._PrivateConfig = value; }
        }
        #endregion

        /// <summary>
        /// Call this only after FilePath holds a real directory. With the initial empty string, the
        /// first setter's CreateDirectory throws. Every setter creates its folder if missing.
        /// </summary>
        public static void RefreshPathes()
        {
            SchemaPath = FilePath;
            ControlSystemPath = FilePath;
            FunctionblockPath = FilePath;
            VisualizationPath = FilePath;
            // For a FilePath of X, this gives X\Sicherungen, and the backup folder is created
            // beneath it.
            BackupPath = Path.Combine(FilePath, "Sicherungen");
        }
    }
}
