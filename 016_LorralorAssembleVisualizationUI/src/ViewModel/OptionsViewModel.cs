/*
 * Holds the application options as bindable properties. The constructor copies each value out of
 * Settings.Default, bound controls edit the properties, and SaveOptions writes them back and
 * persists them. Every setter stores the value and then raises a change notification, so the view
 * follows each assignment, including those the constructor makes. GetSchemaFileName fills
 * SchemaFileName from a file dialog, and OpenLogFile loads the current log4net file's text into
 * Log, which is neither read from nor written to the settings.
 */
using log4net;
using log4net.Appender;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Visualization.UI.Classes;
using Lorralor.Assemble.Visualization.UI.Classes.ImportExport;
using Lorralor.Assemble.Visualization.UI.Properties;

namespace Lorralor.Assemble.Visualization.UI.ViewModel
{
    /// <summary>
    /// Anwendungsoptionen
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// ServerIP is a separate value from _ipAddress: the constructor and SaveOptions map this
        /// one to Settings ServerIP and the other to DefaultIP.
        /// </summary>
        private string _ServerIP;
        private string _ServerUrl;
        private string _ServerUser;
        private string _ServerPassword;
        private string _ipAddress;
        private Color _layoutColor;
        /// <summary>
        /// The initializers of _port, _zoomFactor, _interval and _InfoScreenInterval only hold
        /// until the constructor body runs, because it reads all four from Settings.Default.
        /// </summary>
        private int _port = 50000;
        private int _zoomFactor = 100;
        private int _interval = (int)ConstMfc.ClientRequestInterval;
        private int _InfoScreenInterval = 10;
        private bool _touchActivated;
        private bool _autoConnect;
        private bool _autoUpdate;
        private bool _hideMenu;
        private bool _IsInfoScreen;
        private bool _fullScreen;
        private bool _isControllerVisu;
        private string _schemaFileName;
        /// <summary>
        /// _log is filled only by OpenLogFile and stays null until that method has read a file.
        /// </summary>
        private string _log;
        private System.Windows.Controls.Orientation _FullScreenOrientation;
        private VerticalAlignment _FullScreenVerticalAlign;
        private HorizontalAlignment _FullScreenHorizontalAlign;

        /// <summary>
        /// Instanziert ein neues OptionsViewModel Objekt
        /// </summary>
        public OptionsViewModel()
        {
            //Standardwerte holen
            IpAddress = Settings.Default.DefaultIP;
            SchemaFileName = Settings.Default.SchemaFileName;
            TouchActivated = Settings.Default.TouchActivated;
            HideMenu = Settings.Default.HideMenu;
            FullScreen = Settings.Default.Fullscreen;
            LayoutColor = Settings.Default.LayoutColor;
            // The numeric options are taken as stored, with no range check. A 0 or negative value
            // in the settings reaches Port, Interval, ZoomFactor or InfoScreenInterval unchanged.
            Port = Settings.Default.DefaultPort;
            Interval = Settings.Default.DefaultInterval;
            AutoConnect = Settings.Default.AutoConnect;
            AutoUpdate = Settings.Default.AutoUpdate;
            IsControllerVisu = Settings.Default.IsControllerVisu;
            ServerUrl = Settings.Default.ServerUrl;
            ServerUser = Settings.Default.ServerUser;
            ServerPassword = Settings.Default.ServerPassword;
            ServerIP = Settings.Default.ServerIP;
            FullScreenOrientation = Settings.Default.FullScreenOrientation;
            FullScreenVerticalAlign = Settings.Default.FullScreenVerticalAlign;
            FullScreenHorizontalAlign = Settings.Default.FullScreenHorizontalAlign;
            ZoomFactor = Settings.Default.DefaultZoomPercentage;
            IsInfoScreen = Settings.Default.IsInfoScreen;
            InfoScreenInterval = Settings.Default.InfoScreenTime;
        }

        #region Public Properties

        public string ServerIP
        {
            get
            {
                return _ServerIP;
            }

            // Every setter in this class has this shape: store, then notify using nameof, so
            // renaming a property keeps its notification name in step.
            set
            {
                _ServerIP = value;
                OnPropertyChanged(nameof(ServerIP));
            }
        }

        public string ServerUrl
        {
            get
            {
                return _ServerUrl;
            }

            set
            {
                _ServerUrl = value;
                OnPropertyChanged(nameof(ServerUrl));
            }
        }

        public string ServerUser
        {
            get
            {
                return _ServerUser;
            }

            set
            {
                _ServerUser = value;
                OnPropertyChanged(nameof(ServerUser));
            }
        }

        public string ServerPassword
        {
            get
            {
                return _ServerPassword;
            }

            set
            {
                _ServerPassword = value;
                OnPropertyChanged(nameof(ServerPassword));
            }
        }

        /// <summary>
        /// Gets/Sets Standard IP Addresse des Servers
        /// </summary>
        public string IpAddress
        {
            get { return _ipAddress; }
            // Any string is accepted here. The value is not parsed as an address before
            // SaveOptions writes it to DefaultIP.
            set
            {
                _ipAddress = value;
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        /// <summary>
        /// Gets/Sets Farbe des Anwendungslayouts
        /// </summary>
        public Color LayoutColor
        {
            get { return _layoutColor; }
            set
            {
                _layoutColor = value;
                OnPropertyChanged(nameof(LayoutColor));
            }
        }

        /// <summary>
        /// Gets/Sets die TouchAktivierung
        /// </summary>
        public bool TouchActivated
        {
            get
            {
                return _touchActivated;
            }

            set
            {
                _touchActivated = value;
                OnPropertyChanged(nameof(TouchActivated));
            }
        }

        /// <summary>
        /// Gets/Sets die Automatische Verbindung
        /// </summary>
        public bool AutoConnect
        {
            get
            {
                return _autoConnect;
            }

            set
            {
                _autoConnect = value;
                OnPropertyChanged(nameof(AutoConnect));
            }
        }

        /// <summary>
        /// Gets/Sets die Automatische Aktuasoierung
        /// </summary>
        public bool AutoUpdate
        {
            get
            {
                return _autoUpdate;
            }

            set
            {
                _autoUpdate = value;
                OnPropertyChanged(nameof(AutoUpdate));
            }
        }

        /// <summary>
        /// Gets/Sets Komm.Port
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }

            // The port is stored as given, and SaveOptions copies it to Settings DefaultPort.
            set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        /// <summary>
        /// Gets/Sets Zoomfaktor (%)
        /// </summary>
        public int ZoomFactor
        {
            get
            {
                return _zoomFactor;
            }

            // The value is a percentage, and SaveOptions stores it in DefaultZoomPercentage.
            set
            {
                _zoomFactor = value;
                OnPropertyChanged(nameof(ZoomFactor));
            }
        }

        /// <summary>
        /// Gets/Sets Abfrageintervall
        /// </summary>
        public int Interval
        {
            get
            {
                return _interval;
            }

            set
            {
                _interval = value;
                OnPropertyChanged(nameof(Interval));
            }
        }

        /// <summary>
        /// Gets/Sets Menue verstecken
        /// </summary>
        public bool HideMenu
        {
            get
            {
                return _hideMenu;
            }

            set
            {
                _hideMenu = value;
                OnPropertyChanged(nameof(HideMenu));
            }
        }
        /// <summary>
        /// Gets/Sets wie lange der Infoscreen laufen soll
        /// </summary>
        public int InfoScreenInterval
        {
            get
            {
                return _InfoScreenInterval;
            }

            // SaveOptions maps this value to the setting InfoScreenTime, not to a setting of the
            // same name.
            set
            {
                _InfoScreenInterval = value;
                OnPropertyChanged(nameof(InfoScreenInterval));
            }
        }
        /// <summary>
        /// Gets/Sets Infoscreen an verstecken
        /// </summary>
        public bool IsInfoScreen
        {
            get
            {
                return _IsInfoScreen;
            }

            set
            {
                _IsInfoScreen = value;
                OnPropertyChanged(nameof(IsInfoScreen));
            }
        }

        /// <summary>
        /// Gets/Sets Vollbildschirm an
        /// </summary>
        public bool FullScreen
        {
            get
            {
                return _fullScreen;
            }

            set
            {
                _fullScreen = value;
                OnPropertyChanged(nameof(FullScreen));
            }
        }

        /// <summary>
        /// Gets/Sets die ControllerVisu
        /// </summary>
        public bool IsControllerVisu
        {
            get
            {
                return _isControllerVisu;
            }

            set
            {
                _isControllerVisu = value;
                OnPropertyChanged(nameof(IsControllerVisu));
            }
        }

        /// <summary>
        /// Gets/Sets Name der letzten Darstellung
        /// </summary>
        public string SchemaFileName
        {
            get
            {
                return _schemaFileName;
            }

            set
            {
                _schemaFileName = value;
                OnPropertyChanged(nameof(SchemaFileName));
            }
        }

        /// <summary>
        /// Gets/Sets Log
        /// </summary>
        public string Log
        {
            get
            {
                return _log;
            }

            // Log is the only property without a matching settings entry, so its text is lost when
            // the view model goes away.
            set
            {
                _log = value;
                OnPropertyChanged(nameof(Log));
            }
        }
        /// <summary>
        /// Gets/Sets die Ausrichtung der Vollbilddarstellung
        /// </summary>
        public System.Windows.Controls.Orientation FullScreenOrientation
        {
            get { return _FullScreenOrientation; }
            set
            {
                _FullScreenOrientation = value;
                OnPropertyChanged(nameof(FullScreenOrientation));
            }
        }
        /// <summary>
        /// Gets/Sets die Allignnment der Sreenshots Vertical alignment
        /// </summary>
        public VerticalAlignment FullScreenVerticalAlign
        {
            get { return _FullScreenVerticalAlign; }
            set
            {
                _FullScreenVerticalAlign = value;
                OnPropertyChanged(nameof(FullScreenVerticalAlign));
            }
        }

        /// <summary>
        /// Gets/Sets die Allignnment der Sreenshots Horizontal alignment
        /// </summary>
        public HorizontalAlignment FullScreenHorizontalAlign
        {
            get { return _FullScreenHorizontalAlign; }
            set
            {
                _FullScreenHorizontalAlign = value;
                OnPropertyChanged(nameof(FullScreenHorizontalAlign));
            }
        }

        #endregion Public Properties

        #region Private Methoden

        /// <summary>
        /// Setzt den Name der letzten Darstellung
        /// </summary>
        internal void GetSchemaFileName()
        {
            // The dialog's return value is assigned unchecked, so whatever the dialog returns when
            // nothing is picked replaces the previous SchemaFileName.
            string fileName = Loader.OpenVisualizationDialog();
            SchemaFileName = fileName;
        }

        /// <summary>
        /// Speichert die Optionen in der .config Datei
        /// </summary>
        internal void SaveOptions()
        {
            // Each property is copied back to its Settings.Default entry. Several names differ
            // (IpAddress to DefaultIP, Interval to DefaultInterval, ZoomFactor to
            // DefaultZoomPercentage, InfoScreenInterval to InfoScreenTime), so a new option needs
            // both a read in the constructor and a write here.
            Settings.Default.HideMenu = HideMenu;
            Settings.Default.Fullscreen = FullScreen;
            Settings.Default.TouchActivated = TouchActivated;
            Settings.Default.DefaultIP = IpAddress;
            Settings.Default.DefaultPort = Port;
            Settings.Default.DefaultInterval = Interval;
            Settings.Default.SchemaFileName = SchemaFileName;
            Settings.Default.LayoutColor = LayoutColor;
            Settings.Default.AutoConnect = AutoConnect;
            Settings.Default.AutoUpdate = AutoUpdate;
            Settings.Default.IsControllerVisu = IsControllerVisu;
            Settings.Default.ServerUrl = ServerUrl;
            Settings.Default.ServerUser = ServerUser;
            Settings.Default.ServerPassword = ServerPassword;
            Settings.Default.ServerIP = ServerIP;
            Settings.Default.FullScreenOrientation = FullScreenOrientation;
            Settings.Default.FullScreenVerticalAlign = FullScreenVerticalAlign;
            Settings.Default.FullScreenHorizontalAlign = FullScreenHorizontalAlign;
            Settings.Default.DefaultZoomPercentage = ZoomFactor;
            Settings.Default.IsInfoScreen = IsInfoScreen;
            Settings.Default.InfoScreenTime = InfoScreenInterval;
            // Save persists all the assignments above together. Until it runs, they exist only in
            // memory for the current run.
            Settings.Default.Save();

            // The success message is shown only after Save returns. This method has no handler, so
            // an exception from Save skips the message and propagates to the caller.
            MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.SaveSucceed"),
                Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveSucceed"),
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Liest die aktuelle Logdatei in die Eigenschaft Log ein
        /// </summary>
        internal void OpenLogFile()
        {
            try
            {
                // Takes the first RollingFileAppender configured in the default log4net
                // repository. If there is none, the method ends without changing Log or showing
                // any message.
                RollingFileAppender appender = LogManager.GetRepository().GetAppenders().OfType<RollingFileAppender>().FirstOrDefault();
                if (appender != null)
                {
                    RollingFileAppender fileAppender = appender as RollingFileAppender;
                    if (fileAppender != null)
                    {
                        // File is the path the appender writes to. If that file does not exist
                        // yet, Log keeps its previous value and no message appears.
                        string logFilePath = fileAppender.File;
                        if (File.Exists(logFilePath))
                        {
                            // FileShare.ReadWrite allows opening the file while the appender still
                            // holds it for writing. A stricter share mode could fail on the log
                            // that is in use.
                            using (FileStream stream = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    // Log is assigned only after ReadToEnd has finished, so a
                                    // failure mid-read leaves the earlier text in place.
                                    Log = reader.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the log4net lookup or the file access ends here, with an
                // error message and Log unchanged.
                MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.OpenLogFileError"),
                    Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.OpenError"),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #endregion Private Methoden
    }
}
