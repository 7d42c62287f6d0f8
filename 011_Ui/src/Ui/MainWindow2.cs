/*
 * Main wizard window, acting as its own binding source and holding the current Configuration and
 * the application settings. The constructor reads the settings from the application properties. It
 * then builds a configuration from the template and hands it to the four pages: functions, review,
 * output and summary. On load the window stops the startup window's dispatcher and may start two
 * updaters. It checks the license and wires the buttons inside its custom chrome template.
 * Navigation is done only through moveSelectedTabIndex, which sets the tab and then adjusts the
 * navigation controls for that page.
 */
using LANRERO.Generator.Model.BusinessLogic;
using LANRERO.Generator.Model.Classes;
using Zallavo.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using Lorralor.Assemble.ViewModel;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using Lorralor.Assemble.ViewModel.Common;
using System.IO;
using Lorralor.Core.Logging;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.Model.Common;
using System.Windows.Interop;
using Lorralor.Assemble.Licensing.AnlagenGenerator;

namespace Ui
{
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for AppConfig; its setter raises PropertyChanged so bindings to the
        /// settings refresh.
        /// </summary>
        private AppConfig appConfig;
        /// <summary>
        /// Import and export strategies; their setters raise no change notification.
        /// </summary>
        private IImport loader;
        private IExport saver;
        private Configuration configuration;
        private CustomWindowChrome Style1;

        #region Constructor
        /// <summary>
        /// Order matters: AppConfig must be read first and InitializeComponent must create the
        /// named pages, because NewConfiguration reads the settings and pushes the result into
        /// those pages.
        /// </summary>
        public MainWindow2()
        {
            AppConfig = (AppConfig)Application.Current.Properties["AppConfig"];
            InitializeComponent();
            _ = Icon;
            this.DataContext = this;
            Loader = new BinaryImport();
            Saver = new BinaryExport();
            NewConfiguration();
        }
        #endregion
        #region Properties
        public AppConfig AppConfig
        {
            get
            {
                return this.appConfig;
            }
            set
            {
                this.appConfig = value;
                this.OnPropertyChanged("AppConfig");
            }
        }

        public IImport Loader
        {
            get
            {
                return this.loader;
            }
            set
            {
                this.loader = value;
            }
        }

        public IExport Saver
        {
            get
            {
                return this.saver;
            }
            set
            {
                this.saver = value;
            }
        }
        /// <summary>
        /// Every assignment raises PropertyChanged, even when the same instance is assigned again.
        /// </summary>
        public Configuration Configuration { get { return this.configuration; } set { this.configuration = value; this.OnPropertyChanged("Configuration"); } }
        #endregion

        #region Event Handler
        /// <summary>
        /// Each try block runs in turn, and a failure in the update or license step is logged and
        /// rethrown, so the later steps never run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception while stopping the startup window's dispatcher is swallowed so
                // loading continues.
                Startup.mainWindow.Dispatcher.InvokeShutdown();
            }
            catch(Exception x) { }
            try
            {
                // Updates start only when the user setting is on; the second updater is given the
                // function block directory from the settings.
                if (Settings.Default.AutoUpdates)
                {
                    UpdaterContext.GetPrimary().Start("https://www.lorralor.de/downloads/anlagengenerator/Functionblocks/Functionblocks.xml", string.Empty, false);
                    UpdaterContext.GetSecondary().Start("https://www.lorralor.de/downloads/anlagengenerator/Reflection/Reflection.xml", AppConfig.FunctionblockDir, false);
                }
            }
            catch (Exception x)
            {
                Log.Error("Failed to start auto updates", x);
                throw;
            }
            



            try
            {
                // EnterNewKey logs its own failures, so this catch only sees errors from the
                // validator lookup or the unlock check.
                if (!Validator.GetInstance().SharedLicense.IsUnlocked)
                {
                    EnterNewKey();
                }
            }
            catch (Exception x)
            {
                Log.Error("Failed to check license", x);
                throw;
            }

            Globals.LicenseRefresh += Window_Loaded;
            // With one argument this calls the overload at the end of the class, whose body is
            // empty.
            Window_Loaded(null);
            InstantiateProperties();
            // The chrome control lives in the window template, so it is looked up by name and its
            // version text block receives the executing assembly's version.
            Style1 = (CustomWindowChrome)this.Template.FindName("mainStyle", this);
            ((TextBlock)Style1.Template.FindName("tbVersion", Style1)).Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            
            this.Activate();
            // Hidden at start; moveSelectedTabIndex shows it again on every page except index 0.
            this.licenseButton.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Lets other code refresh bindings after changing the Configuration in place, since that
        /// does not go through the setter.
        /// </summary>
        public void RaiseConfigurationChanged()
        {
            this.OnPropertyChanged("Configuration");
        }
        /// <summary>
        /// Handlers are attached by template element name: btOpenConfig starts a new configuration,
        /// btSaveConfig opens a saved file, btSetup opens the settings, and btInfo and btnHelp show
        /// the about window and the help page.
        /// </summary>
        private void InstantiateProperties()
        {
            Style1 = (CustomWindowChrome)this.Template.FindName("mainStyle", this);
            ((Button)Style1.Template.FindName("btOpenConfig", Style1)).Click += this.CreateNewConfig;
            ((Button)Style1.Template.FindName("btSaveConfig", Style1)).Click += this.Open;
            ((Button)Style1.Template.FindName("btSetup", Style1)).Click += new RoutedEventHandler(Setup);
            ((Button)Style1.Template.FindName("btInfo", Style1)).Click += this.btnInfo_Click;
            ((Button)Style1.Template.FindName("btnHelp", Style1)).Click += new RoutedEventHandler(btnHelp_Click);

        }

        /// <summary>
        /// The configuration starts from the template tmpCur.Acfg in the user's documents folder
        /// under "Lorralor"; an empty one is used when it cannot be opened.
        /// </summary>
        private void NewConfiguration()
        {
            try
            {
                // Whether loaded or empty, the configuration then gets today's date, the own
                // address and the four system flags from the settings, so the template's values
                // for these never survive. Any exception is only logged.
                Configuration = ConfigurationBL.OpenConfiguration(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Lorralor", "tmpCur.Acfg"), AppConfig);

                if (Configuration == null)
                {
                    MessageBox.Show(Globals.GetResourceValue("OpenDefaultConfigMessage"), Globals.GetResourceValue("OpenDefaultConfigTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    Configuration = new Configuration();
                }
                this.Configuration.Changed = DateTime.Today;
                this.Configuration.Address.Street = AppConfig.OwnAddress.Street;
                this.Configuration.Address.Postcode = AppConfig.OwnAddress.Postcode;
                this.Configuration.Address.Place = AppConfig.OwnAddress.Place;
                this.Configuration.Address.Country = AppConfig.OwnAddress.Country;
                this.Configuration.SystemInfo.WithCase = AppConfig.WithCase;
                this.Configuration.SystemInfo.WithDisplay = AppConfig.WithDisplay;
                this.Configuration.SystemInfo.WithCD = AppConfig.WithCD;
                this.Configuration.SystemInfo.WithSchema = AppConfig.WithSchema;
                refreshSelectedFunctions();
            }
            catch (Exception ex)
            {
                Log.Error("MainWindow", ex);
            }
        }

        /// <summary>
        /// The output and summary pages also need the settings, while the functions and review
        /// pages take only the configuration.
        /// </summary>
        private void refreshSelectedFunctions()
        {
            functionsPage.LoadConfiguration(Configuration);
            reviewPage.SetConfiguration(Configuration);
            outputPage.LoadConfiguration(Configuration, AppConfig);
            summaryPage.LoadConfiguration(Configuration, AppConfig);
            
        }

        public void OnLanguageClick(object sender, RoutedEventArgs e)
        {
            // The language is applied only when the dialog returns true, and the clicked button's
            // caption is then set to the current language.
            PickItemDialog languageWindow = new PickItemDialog(LanguageSwitcher.GetLanguageMap());

            if (languageWindow.ShowDialog().GetValueOrDefault(false))
            {
                LanguageSwitcher.ApplyLanguage(languageWindow.SelectedEntry.Key);
                (sender as Button).Content = Globals.Language;
            }
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow infoWindow = new AboutWindow();
            infoWindow.Show();
        }

        /// <summary>
        /// The user is first asked whether to save the current configuration. Cancelling the file
        /// dialog leaves FileName empty, so nothing is saved and the save result is not checked. A
        /// new configuration replaces the current one in every case.
        /// </summary>
        private void CreateNewConfig(object sender, RoutedEventArgs e)
        {
            ConfirmDialog confirmDialog = new ConfirmDialog();
            var showDialog = confirmDialog.ShowDialog();
            if (showDialog != null && (bool)showDialog)
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = Globals.OpenSaveFilter;
                saveFileDialog.Title = Globals.GetResourceValue("LoadOldConfigurationTitle");
                saveFileDialog.ShowDialog();

                if (saveFileDialog.FileName != string.Empty)
                {                    
                    ConfigurationBL.SaveConfig(Configuration, Configuration.SelectedFunctions.ToList(), saveFileDialog.FileName, AppConfig);
                }
                
            }
            NewConfiguration();
            // Setting index 1 and then moving by -1 lands on 0 (1 + -1) through
            // moveSelectedTabIndex, so the layout rules of page 0 are applied as well.
            pageTabs.SelectedIndex = 1;
            moveSelectedTabIndex(-1);
        }
        /// <summary>
        /// Adds the offset to the current tab index, resets all navigation controls to visible,
        /// enabled and zero margin, then the switch narrows them for the new page.
        /// </summary>
        private void moveSelectedTabIndex(int i)
        {
            int idx = pageTabs.SelectedIndex + i;
            pageTabs.SelectedIndex = idx;

            licenseButton.Visibility = Visibility.Visible;
            nextButton.Visibility = Visibility.Visible;
            nextButton.IsEnabled = true;
            navigationPanel.Visibility = Visibility.Visible;
            contentPanel.Margin = new Thickness(0);
            switch (pageTabs.SelectedIndex)
            {
                // On the first page the navigation panel and license button are hidden, and the
                // content gets a 32-unit top margin.
                case 0:
                    licenseButton.Visibility = Visibility.Collapsed;
                    navigationPanel.Visibility = Visibility.Collapsed;
                    contentPanel.Margin = new Thickness(0, 32, 0, 0);
                    break;
                case 1:
                    // Going forward from page 1 is allowed only when at least one function is
                    // selected.
                    nextButton.IsEnabled = this.Configuration.SelectedFunctions.Count > 0;
                    navigationPanel.Visibility = Visibility.Collapsed;
                    contentPanel.Margin = new Thickness(0, 32, 0, 0);
                    reviewPage.SelectLastFunction();
                    break;
                case 2:
                    // Entering page 2 starts the output page's background import.
                    outputPage.StartBackgroundImport();
                    break;
                case 3:
                    // The summary is reloaded on every visit, and Next is hidden because page 3 is
                    // the last one handled.
                    summaryPage.LoadConfiguration(Configuration, AppConfig);
                    nextButton.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }

            
        }

        private void setReturn(object sender, RoutedEventArgs e)
        {
            moveSelectedTabIndex(-1);
        }

        private void setContinue(object sender, RoutedEventArgs e)
        {
            moveSelectedTabIndex(1);
        }

        /// <summary>
        /// A dialog closed without a file leaves FileName empty and skips the save; an error box
        /// appears only when SaveConfig returns false.
        /// </summary>
        private void SaveConfig(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = Globals.OpenSaveFilter;
            saveFileDialog.Title = Globals.GetResourceValue("SaveCurrentConfigurationTitle");
            saveFileDialog.ShowDialog();

            if (saveFileDialog.FileName != string.Empty)
            {
                bool success = ConfigurationBL.SaveConfig(Configuration, Configuration.SelectedFunctions.ToList(), saveFileDialog.FileName, AppConfig);
                if (!success)
                {
                    MessageBox.Show(Globals.GetResourceValue("SaveFileFailException"), Globals.GetResourceValue("SaveFileFailExceptionTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Open(object sender, RoutedEventArgs e)
        {
            // The dictionary is passed empty to the loader and is not read again here.
            var functionWithValues = new Dictionary<string, string>();
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = Globals.OpenSaveFilter;
            openFileDialog.Title = Globals.GetResourceValue("SaveConfigurationTitle");
            openFileDialog.ShowDialog();
            if (openFileDialog.FileName != string.Empty)
            {
                // The wait cursor covers the load. The pages get the new instance through their
                // Configuration properties rather than LoadConfiguration, and the 1 then -1 step
                // shows page 0 with its layout.
                Mouse.OverrideCursor = Cursors.Wait;
                Configuration = ConfigurationBL.OpenSavedConfiguraion(openFileDialog.FileName, functionWithValues, AppConfig);
                functionsPage.Configuration = Configuration;
                reviewPage.Configuration = Configuration;
                outputPage.Configuration = Configuration;
                summaryPage.Configuration = Configuration;
                pageTabs.SelectedIndex = 1;
                moveSelectedTabIndex(-1);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// On OK the edited settings are stored, the four system flags are copied onto the main
        /// window's configuration and a fresh configuration is built. On cancel the stored settings
        /// are reloaded into the application properties and the window, replacing the in-memory
        /// ones.
        /// </summary>
        private void Setup(object sender, RoutedEventArgs e)
        {
            var setupWindow = new SettingsWindow(AppConfig);
            var showDialog = setupWindow.ShowDialog();
            if (showDialog != null && (bool)showDialog)
            {
                AppConfigBL.SaveAppConfig(setupWindow.AppConfig);
                ((MainWindow2)Application.Current.MainWindow).Configuration.SystemInfo.WithCase = AppConfig.WithCase;
                ((MainWindow2)Application.Current.MainWindow).Configuration.SystemInfo.WithDisplay = AppConfig.WithDisplay;
                ((MainWindow2)Application.Current.MainWindow).Configuration.SystemInfo.WithCD = AppConfig.WithCD;
                ((MainWindow2)Application.Current.MainWindow).Configuration.SystemInfo.WithSchema = AppConfig.WithSchema;
                NewConfiguration();
            }
            else
            {
                var appConfig = AppConfigBL.OpenAppConfig();
                Application.Current.Properties["AppConfig"] = appConfig;
                ((MainWindow2)Application.Current.MainWindow).AppConfig = appConfig;
            }
        }
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help page address is handed to Process as the file name to start.
            Process p=new Process();
            p.StartInfo.FileName = "https://anlagengeneratorv5-docs.lorralor.de/";
            p.Start();

        }

        private void EnterNewKey()
        {
            try
            {
                // Prompts for a key, then raises the license refresh event; failures are logged
                // and not rethrown.
                Validator.GetInstance().EnterNewKey();
                Globals.OnLicenseRefresh();
            }
            catch (Exception x)
            {
                Log.Error("Failed to enter new key", x);
            }
        }

        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion


        /// <summary>
        /// Empty one-argument overload, reached from the Loaded handler.
        /// </summary>
        private void Window_Loaded(object sender)
        {
        }
    }
}
