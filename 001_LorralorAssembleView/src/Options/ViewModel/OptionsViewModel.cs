/*
 * Holds editable copies of the application options for the options screen. It loads them from
 * Settings.Default on construction and raises PropertyChanged on each set so bound controls
 * refresh. SaveOptions writes the values back to Settings.Default, mirrors most of them into the
 * static Config, persists them and may restart the application. The customer service URL, user,
 * password and server hostname are neither loaded nor saved here; they only hold what the bound UI
 * enters, and TestCustomerService reads the URL. The other methods open a folder picker, probe the
 * two web services and load the current log4net rolling log file into Log.
 */
namespace Lorralor.Assemble.View.Options.ViewModel
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Media;
    using log4net.Appender;
    using Lorralor.Assemble.View.Properties;
    using Lorralor.Assemble.ViewModel;
    using Lorralor.Assemble.ViewModel.ActivationService;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Assemble.ViewModel.Services;

    /// <summary>
    /// Every property setter stores the value and raises PropertyChanged without an equality check,
    /// so assigning the same value still sends a notification.
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
        private bool _GridLineFixedLD;
        private bool _GridLineFixedVD;
        private int _autoSaveMinutes;
        private string _filePath;

        private string _customerServiceUrl;

        private string _customerServiceUser;

        private string _customerServicePassword;

        private string _serverHostname;

        private bool _hideConnectors;
        private bool _AutoUpdates;
        private bool _FullModus;
        private string _activationServiceUrl;
        /// <summary>
        /// Full text of the log file read by OpenLogFile; it stays null until a read succeeds.
        /// </summary>
        private string _log;
        private Color _CommentColor;
        private Color _CommentTextColor;

        /// <summary>
        /// Settings are copied in the listed order. If any read throws, the exception is swallowed
        /// and the properties after it keep their default values (false, 0, null or a default
        /// Color), so the view still opens.
        /// </summary>
        public OptionsViewModel()
        {
            try
            {
                this.FilePath = Settings.Default.FilePath;
                this.ActivationServiceUrl = Settings.Default.ActivationServiceUrl;
                this.ShowConnectors = Settings.Default.HideConnectors;
                this.AutoUpdates = Settings.Default.AutoUpdates;
                this.FullModus = Settings.Default.Fullmodus;
                this.AutoSaveMinutes = Settings.Default.AutoSaveMinutes;
                this.CommentColor = Settings.Default.CommentColor;
                this.CommentTextColor = Settings.Default.CommentTextColor;
                this.GridLineFixedLD = Settings.Default.GridLineFixedLD;
                this.GridLineFixedVD = Settings.Default.GridLineFixedVD;

            }
            catch (Exception)
            {

            }
        }

        public bool GridLineFixedLD
        {
            get
            {
                return _GridLineFixedLD;
            }
            set
            {
                _GridLineFixedLD = value;
                OnPropertyChanged("GridLineFixedLD");
            }
        }

        public bool GridLineFixedVD
        {
            get
            {
                return _GridLineFixedVD;
            }
            set
            {
                _GridLineFixedVD = value;
                OnPropertyChanged("GridLineFixedVD");
            }
        }

        public int AutoSaveMinutes
        {
            get
            {
                return _autoSaveMinutes;
            }
            set
            {
                _autoSaveMinutes = value;
                OnPropertyChanged("AutoSaveMinutes");
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        public string CustomerServiceUrl
        {
            get
            {
                return _customerServiceUrl;
            }
            set
            {
                _customerServiceUrl = value;
                OnPropertyChanged("CustomerServiceUrl");
            }
        }

        public string CustomerServiceUser
        {
            get
            {
                return _customerServiceUser;
            }
            set
            {
                _customerServiceUser = value;
                OnPropertyChanged("CustomerServiceUser");
            }
        }

        public string CustomerServicePassword
        {
            get
            {
                return _customerServicePassword;
            }
            set
            {
                _customerServicePassword = value;
                OnPropertyChanged("CustomerServicePassword");
            }
        }

        public string ServerHostname
        {
            get
            {
                return _serverHostname;
            }
            set
            {
                _serverHostname = value; 
                OnPropertyChanged("ServerHostname");
            }
        }

        /// <summary>
        /// The value is read from and written back to the HideConnectors setting unchanged, and its
        /// change notification is raised under that setting's name.
        /// </summary>
        public bool ShowConnectors
        {
            get
            {
                return _hideConnectors;
            }
            set
            {
                _hideConnectors = value;
                OnPropertyChanged("HideConnectors");
            }
        }
        public bool AutoUpdates
        {
            get
            {
                return _AutoUpdates;
            }
            set
            {
                _AutoUpdates = value;
                OnPropertyChanged("AutoUpdates");
            }
        }
        public bool FullModus
        {
            get
            {
                return _FullModus;
            }
            set
            {
                _FullModus = value;
                OnPropertyChanged("FullModus");
            }
        }

        public string ActivationServiceUrl
        {
            get
            {
                return _activationServiceUrl;
            }
            set
            {
                _activationServiceUrl = value;
                OnPropertyChanged("ActivationServiceUrl");
            }
        }

        public string Log
        {
            get
            {
                return _log;
            }
            set
            {
                _log = value;
                OnPropertyChanged("Log");
            }
        }

        public Color CommentColor
        {
            get
            {
                return _CommentColor;
            }
            set
            {
                _CommentColor = value;
                OnPropertyChanged("CommentColor");
            }
        }

        public Color CommentTextColor
        {
            get
            {
                return _CommentTextColor;
            }
            set
            {
                _CommentTextColor = value;
                OnPropertyChanged("CommentTextColor");
            }
        }



        internal void SaveOptions()
        {
            // FilePath is accepted only when the folder exists. Otherwise both the stored setting
            // and Config keep their previous path and no message is shown, while every other
            // option is still saved.
            if (Directory.Exists(this.FilePath))
            {
                Settings.Default.FilePath = this.FilePath;
                Config.FilePath = this.FilePath;
                // Called after Config.FilePath is assigned, so it sees the new folder.
                Config.RefreshPathes();
            }

            Settings.Default.HideConnectors = this.ShowConnectors;
            Settings.Default.AutoUpdates = this.AutoUpdates;
            Settings.Default.Fullmodus = this.FullModus;
            // AutoSaveMinutes and AutoUpdates are written only to Settings; the block below does
            // not copy them into Config.
            Settings.Default.AutoSaveMinutes = this.AutoSaveMinutes;
            Settings.Default.CommentTextColor = this.CommentTextColor;
            Settings.Default.CommentColor = this.CommentColor;
            Settings.Default.GridLineFixedLD = this.GridLineFixedLD;
            Settings.Default.GridLineFixedVD = this.GridLineFixedVD;

            Config.CommentColor = this.CommentColor;
            Config.CommentTextColor = this.CommentTextColor;
            Config.ShowConnectors = this.ShowConnectors;
            Config.FullModus = this.FullModus;
            Config.GridLineFixedLD = this.GridLineFixedLD;
            Config.GridLineFixedVD = this.GridLineFixedVD;

            // Persisting happens before the restart question, so a restarted process reads the new
            // values whichever answer is given.
            Settings.Default.Save();
            // Only Yes restarts; No and Cancel both just close the message and leave the saved
            // values in place.
            if (MessageBox.Show(Globals.GetResourceValue("General.Messages.SaveRestart"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveSucceed"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Cleared before the new process starts and before Shutdown is requested, so it is
                // already false while shutdown runs.
                Globals.CanHaveChanges = false;
                // Starts a new instance from the location of the application's resource assembly,
                // then shuts the current one down.
                System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// If the dialog is cancelled, the old path comes back, so FilePath keeps its value, though
        /// PropertyChanged is still raised.
        /// </summary>
        public void GetFilePath()
        {
            this.FilePath = this.GetPath(this.FilePath);
        }

        /// <summary>
        /// Uses the Windows Forms folder dialog, opened at the given path and allowing new folders.
        /// It returns the chosen folder on OK and the input unchanged on any other result.
        /// </summary>
        private string GetPath(string path)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            folderDialog.SelectedPath = path;
            folderDialog.ShowNewFolderButton = true;

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return folderDialog.SelectedPath;
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Any outcome other than IsAlive returning true, including an exception while creating the
        /// client or calling it, shows the same failure message, so the two cases cannot be told
        /// apart.
        /// </summary>
        internal void TestCustomerService()
        {
            try
            {
                var uploadService = WebServices.GetInstance().GetNewUploadServiceClient(this.CustomerServiceUrl);
                if (uploadService.IsAlive())
                {
                    System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ServiceTestSucceeded"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.TestSucceeded"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ServiceTestFailed"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.TestError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ServiceTestFailed"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.TestError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        internal void TestActivationService()
        {
            try
            {
                // Uses a BasicHttpBinding with default settings and an endpoint built from
                // ActivationServiceUrl. A null or malformed URL makes the EndpointAddress
                // constructor throw, which lands in the catch and shows the failure message.
                var basic = new BasicHttpBinding();
                var endpoint = new EndpointAddress(this.ActivationServiceUrl);
                var service = new ActivationServiceSoapClient(basic, endpoint);
                if (service.IsAlive())
                {
                    System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ServiceTestSucceeded"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.TestSucceeded"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ServiceTestFailed"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.TestError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ServiceTestFailed"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.TestError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Takes the first RollingFileAppender of the default log4net repository. If there is none,
        /// or its file does not exist, the method returns without a message and Log keeps its
        /// previous value.
        /// </summary>
        internal void OpenLogFile()
        {
            try
            {
                IAppender appender = log4net.LogManager.GetRepository().GetAppenders().FirstOrDefault(i => i is log4net.Appender.RollingFileAppender);
                if (appender != null)
                {
                    var fileAppender = appender as RollingFileAppender;
                    if (fileAppender != null)
                    {
                        string accessfile = fileAppender.File;
                        if (File.Exists(accessfile))
                        {
                            // FileShare.ReadWrite lets the file be opened while the logger still
                            // holds it open for writing.
                            using (var fileStream = new FileStream(accessfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                using (var streamReader = new StreamReader(fileStream))
                                {
                                    // The whole file is read at once, and the Log setter notifies
                                    // the bound view.
                                    this.Log = streamReader.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Only exceptions reach this message, for example an I/O error while opening or
                // reading the file.
                System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.OpenLogFileError"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.OpenError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
