/*
 * Sets up the application's ribbon and main-window commands through one process-wide instance.
 * GetInstance lazily creates that instance, and Initialize, which runs once, clears the main
 * window's command bindings. Initialize then sets localized headers and a Ctrl+B gesture, connects
 * ribbon extenders (a label plus images) to the standard application commands, subscribes to two
 * application events, and attaches the handlers through AddApplicationCommandBindings. That helper
 * runs again whenever the application reports that its command bindings were deleted. The handlers
 * reach the main window's view model to open recent files, create new schemas, back up the current
 * schema or open the CPU configuration window, so Application.Current.MainWindow must exist before
 * Initialize runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel.ModulManager;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.View.ModulManager.View;
using Lorralor.Assemble.View.Main.View;
using Lorralor.Assemble.View.Main.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.View.Helper.View;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core;

namespace Lorralor.Assemble.View.Classes
{
    /// <summary>
    /// Maintains ribbon commands that are not specific for any tab or control.
    /// </summary>
    public class RibbonCommands : IInitialized
    {
        /// <summary>
        /// The single shared instance, created on the first GetInstance call; _syncLock guards its
        /// creation.
        /// </summary>
        private static RibbonCommands _instance;
        private static object _syncLock = new object();

        /// <summary>
        /// Set at the end of Initialize so later calls do nothing; nothing in this class resets it.
        /// </summary>
        private bool _isInitialized;

        #region Routed Commands

        /// <summary>
        /// Unlike the commands below, this one has no name or owner type; its handler expects the
        /// recent item's name as the command parameter.
        /// </summary>
        public static RoutedCommand MostRecentlyUsed = new RoutedCommand();
        /// <summary>
        /// The three help commands share HelpCommandExecute, which tells them apart by comparing
        /// e.Command against these fields by reference.
        /// </summary>
        public static RoutedCommand HelpBackstage = new RoutedCommand("helpBackstage", typeof(Ribbon));
        public static RoutedCommand HelpKB = new RoutedCommand("helpKB", typeof(Ribbon));
        public static RoutedCommand HelpContact = new RoutedCommand("helpContact", typeof(Ribbon));

        /// <summary>
        /// All five creation commands go to NewCommandExecute, which branches on the command that
        /// fired. AddApplicationCommandBindings also publishes them in Globals.
        /// </summary>
        public static RoutedCommand NewOverview = new RoutedCommand("newOverview", typeof(Ribbon));
        public static RoutedCommand NewControlSystem = new RoutedCommand("newSystem", typeof(Ribbon));
        public static RoutedCommand NewControlSystemFromTemplate = new RoutedCommand("newSystemFromTemplate", typeof(Ribbon));
        public static RoutedCommand NewTemplate = new RoutedCommand("newTemplate", typeof(Ribbon));      
        public static RoutedCommand NewFunctionblock = new RoutedCommand("newFB", typeof(Ribbon));
       
        #endregion

        #region Member

        /// <summary>
        /// Created when the type loads and exposed through the Options, Backup and CpuConfig
        /// properties. Backup and CpuConfig receive their name and image paths here, while Options
        /// starts empty and gets its header and extender in Initialize.
        /// </summary>
        private static ButtonDropDownCommand _options = new ButtonDropDownCommand();
        private static ButtonDropDownCommand _backup = new ButtonDropDownCommand("Backup", "backupCmd", "/Resources;component/Images/SaveBackup16.png", "/Resources;component/Images/SaveBackup16.png", typeof(Ribbon));
        private static ButtonDropDownCommand _cpuConfig = new ButtonDropDownCommand("CpuConfig", "cpuconfigCmd", "/Resources;component/Images/CpuConfig16.png", "/Resources;component/Images/CpuConfig16.png", typeof(Ribbon));
        #endregion

        /// <summary>
        /// Gets instance of object of type RibbonCommands.
        /// </summary>
        /// <returns></returns>
        public static RibbonCommands GetInstance()
        {
            // Double-checked locking: the outer check skips the lock once the instance exists, and
            // the inner check stops two threads that both saw null from each creating an instance.
            if (_instance == null)
            {
                lock (_syncLock)
                {
                    if (_instance == null)
                    {
                        _instance = new RibbonCommands();
                    }
                }
            }
            return _instance;
        }

        #region IInitialized Members

        /// <summary>
        /// True only after Initialize has completed once.
        /// </summary>
        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        /// Connects ribbon view with to various commands
        /// </summary>
        public void Initialize()
        {
            // The guard keeps bindings and event subscriptions from being added twice. The Clear
            // below removes every binding already on the main window, including ones other code
            // added, before these are attached.
            if (!_isInitialized)
            {
                // Main window related commands.
                Application.Current.MainWindow.CommandBindings.Clear();


#region Command Updates

                // Headers come from the resource table, so they follow the UI language. Options
                // also gets a header through its extender further down.
                Options.Header = Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Options");
                CpuConfig.Header = Globals.GetResourceValue("Lorralor.Assemble.Toolbar.CpuConfig");
                Backup.Header = Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Backup");

                // Ctrl+B raises Backup; WPF only executes it while BackupCommand_Enabled reports
                // CanExecute as true.
                InputGesture backupGesture = new KeyGesture(Key.B, ModifierKeys.Control);
                Backup.InputGestures.Add(backupGesture);

                // Add command bindings for start page outside of command defined by other document types/schemata
                Globals.ApplicationEventConnector.ApplicationCommandsDeleted += (sender, args) =>
                {
                   
                    // When the application's command bindings are deleted, this puts the general
                    // bindings and the Globals command registrations back.
                    AddApplicationCommandBindings();
                };

                // Add buttons for a document type
                Globals.ApplicationEventConnector.RibbonCommandAdded += (ICommand command, string header, string image) =>
                                                                            {
                                                                                // Document types announce extra ribbon buttons
                                                                                // through this event. An existing
                                                                                // ButtonDropDownCommandExtender is disconnected
                                                                                // first so the new data replaces it: raising the
                                                                                // event twice for one command with headers "A" and
                                                                                // then "B" leaves a single extender with header "B".
                                                                                var ext = RibbonCommandManager.GetExender(command) as
                                                                                          ButtonDropDownCommandExtender;
                                                                                if (ext != null)
                                                                                {
                                                                                    // command previously added; need to remove and re-add with new extender data
                                                                                    RibbonCommandManager.Disconnect(command, ext);
                                                                                }
                                                                                RibbonCommandManager.Connect(command,
                                                                                                             new
                                                                                                                 ButtonDropDownCommandExtender
                                                                                                                 (header,
                                                                                                                  image));
                                                                            };

                // The following commands can appear outside of the ribbon, i.e. on other toolbars
                RibbonCommandManager.Connect(ApplicationCommands.Open, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Open"), "/Resources;component/Images/FolderOpen32.png"));
                // Each extender pairs a localized header with one or two image resource paths.
                // Connecting them to the built-in ApplicationCommands lets the same buttons appear
                // on toolbars outside the ribbon.
                RibbonCommandManager.Connect(ApplicationCommands.New, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.New"), "/Resources;component/Images/Document32.png", "/Resources;component/Images/NewDocument.png"));
                // Close is labelled with the Exit resource; its handler closes the main window.
                RibbonCommandManager.Connect(ApplicationCommands.Close, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Exit"), "/Resources;component/Images/Exit.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Delete, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Delete"), "/Resources;component/Images/cross_16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Paste, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Paste"), "/Resources;component/Images/paste_32.png", "/Resources;component/Images/paste_16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Cut, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Cut"), "/Resources;component/Images/scissor_16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Copy, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Copy"), "/Resources;component/Images/copy_16.png"));

                RibbonCommandManager.Connect(ApplicationCommands.Save, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Save"), "/Resources;component/Images/Save16.png", "/Resources;component/Images/Save16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.SaveAs, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.SaveAs"), "/Resources;component/Images/SaveAs16.png", "/Resources;component/Images/SaveAs16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Print, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Print"), "/Resources;component/Images/Print16.png", "/Resources;component/Images/Print16.png"));
                // The Options command defined in this class is connected like the built-in ones.
                RibbonCommandManager.Connect(Options, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Options"), "/Resources;component/Images/Options.png"));

                RibbonCommandManager.Connect(ApplicationCommands.Undo, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Undo"), "/Resources;component/Images/editundo.png", "/Resources;component/Images/editundo.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Redo, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Redo"), "/Resources;component/Images/editredo.png", "/Resources;component/Images/editredo.png"));
#endregion
                // Bindings are attached only after all extenders are connected. The
                // ApplicationCommandsDeleted handler runs this same method again.
                AddApplicationCommandBindings();


                // Set only after every step above has run.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Attaches this class's handlers to the main window and registers the creation commands in
        /// Globals. It is called from Initialize and again on each ApplicationCommandsDeleted
        /// event, so it must work on a window whose bindings were removed.
        /// </summary>
        private void AddApplicationCommandBindings()
        {
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(Options, OptionsCommand_Executed));
            // Only Backup has a CanExecute handler, so its button and Ctrl+B stay disabled until a
            // schema with a file name is current.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(Backup, BackupCommand_Executed, BackupCommand_Enabled));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(CpuConfig, CpuConfigCommand_Executed));



            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommand_Executed));



            // MostRecentlyUsed, the help commands and the creation commands are bound here; their
            // handlers are the callback methods below.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(MostRecentlyUsed, MostRecentlyUsedCommandExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(HelpBackstage, HelpCommandExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(HelpContact, HelpCommandExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(HelpKB, HelpCommandExecute));

            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(NewOverview, NewCommandExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(NewControlSystem, NewCommandExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(NewControlSystemFromTemplate, NewCommandExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(NewTemplate, NewCommandExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(NewFunctionblock, NewCommandExecute));



            // Register Ribbon level commands in container
            Globals.NewControlSystem = NewControlSystem;
            // Storing the routed commands in Globals lets code outside this class raise the same
            // commands that are bound here.
            Globals.NewOverview = NewOverview;
            Globals.NewControlSystemFromTemplate = NewControlSystemFromTemplate;
            Globals.NewTemplate = NewTemplate;
            Globals.NewFunctionblock = NewFunctionblock;
        }

        #endregion

        #region Commands

        /// <summary>
        /// The setters are private and nothing here calls them, so the static fields are the values
        /// returned.
        /// </summary>
        public static ButtonDropDownCommand Options
        {
            get { return _options; }
            private set { _options = value; }
        }
        public static ButtonDropDownCommand Backup
        {
            get { return _backup; }
            private set { _backup = value; }
        }
        public static ButtonDropDownCommand CpuConfig
        {
            get { return _cpuConfig; }
            private set { _cpuConfig = value; }
        }


        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {          
            // Closing the main window goes through WPF's normal Closing and Closed sequence.
            App.Current.MainWindow.Close();
        }

        private void CpuConfigCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the CPU configuration window without blocking. When that window closes, the
            // port held by the CurrentComPort singleton is disconnected.
            var win = new MFConfigView();
            win.Closing += (sender2, e2) => { CurrentComPort.GetInstance().ComPort.Disconnect(); };
            win.Show();
        }

        

        

        private void BackupCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Without activation, schemas with more than 32 data points are not backed up and a
            // message box is shown instead. For example, 33 points with IsActivated(true) false
            // shows the message and returns, while 32 points goes on to the backup.
            if (Globals.IsActivated(true) == false && Globals.CurrentSchema.GetDataPoints() > 32)
            {

                MessageBox.Show(Application.Current.MainWindow, Globals.GetResourceValue("Abo.TooManyDataPointsInfo"),
                            Globals.GetResourceValue("Abo.InvalidVersion"), MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                return;

            }

            // Backs up the current schema's file through BinaryExport; BackupCommand_Enabled has
            // already required a non-empty FileName.
            BinaryExport.BackupSchemaTimed(Globals.CurrentSchema.FileName);

        }

        private void BackupCommand_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when a current schema exists and its FileName is non-empty. A schema
            // created from a template has its FileName cleared in NewCommandExecute, so Backup
            // stays disabled until it is saved.
            e.CanExecute = Globals.CurrentSchema != null && (string.IsNullOrEmpty(Globals.CurrentSchema.FileName) == false);
        }


        private void OptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Callback method to handle Most Recently Used item execution.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MostRecentlyUsedCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A null parameter throws here and is handled by the catch below, which logs it.
                string fileName = e.Parameter.ToString();

                //Add Appdata for local roaming files
                var recentPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Recent);

                // An empty name ends the handler without opening anything.
                if (String.IsNullOrEmpty(fileName))
                {
                    return;
                }

                // The recent entry is looked up as a Windows shortcut in the user's Recent folder,
                // so the name "Plant" becomes "<Recent>\Plant.lnk".
                string lnkFullName = Path.Combine(recentPath, fileName);
                lnkFullName = lnkFullName + ".lnk";


                // If no such shortcut exists, the handler does nothing and logs nothing.
                if (File.Exists(lnkFullName))
                {
                    // read the shortcut
                    var shell = new IWshRuntimeLibrary.WshShellClass();
                    // Windows Script Host reads the shortcut so its TargetPath can be checked; on
                    // an existing .lnk, CreateShortcut loads the shortcut's data.
                    var lnkShortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(lnkFullName);
                    //Check for File Existence

                    if (File.Exists(lnkShortcut.TargetPath))
                    {
                        ((MainView)Application.Current.MainWindow).ConvertedViewModel.OpenSchemaInternAsync(lnkShortcut.TargetPath);
                        
                        
                        //UI Usability Request
                        ((ButtonDropDown)((MainView)Application.Current.MainWindow).ApplicationMenue).IsPopupOpen = false;
                    }
                    else
                    {
                        // A shortcut whose target file is gone only produces a logged warning with
                        // the target path; no message box appears.
                        var warnMsg = string.Format(Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaLinkNotFound"), lnkShortcut.TargetPath);
                        Log.Warn(warnMsg);
                       
                    }
                }
                
            }
            catch (Exception)
            {
                // Any exception in the handler, including a failed cast of the main window, is
                // logged with a generic localized message; the exception itself is not logged.
                var warnMsg = Globals.GetResourceValue("Lorralor.Assemble.Messages.OpenRecentDocError");
                Log.Error(warnMsg);
            }
        }


        /// <summary>
        /// Callback method to open web site pages.
        /// </summary>
        private void HelpCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var command = e.Command;
            // Each branch passes an address to Process.Start, which hands it to the shell's
            // default handler.
            if (command == HelpBackstage)
            {
                Process.Start("http://www.help-portal.example");                
            }
            else if (command == HelpContact)
            {
                Process.Start("http://www.help-portal.example");                               
            }
            else if (command == HelpKB)
            {
                Process.Start("http://www.help-portal.example");                
            }
        }

        /// <summary>
        /// Callback method to handle multiple executing new commands.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The command, the main window and its view model are read first; the main window must
            // be a MainView, otherwise the cast throws.
            var command = e.Command;
            var main = (MainView)Application.Current.MainWindow;
            var vm = main.ConvertedViewModel;

            // SaveAndContinue deals with the current schema first. If it returns false, the
            // handler stops before any new schema is created.
            if (vm.SaveAndContinue() == false)
            {
                return;
            }

            if (command == NewControlSystem)
            {
                vm.SetNewSchema(SchemaTypes.ControlSystem);
            }
            else if (command == NewControlSystemFromTemplate)
            {
                // Open Template
                var template = vm.OpenTemplate();
                // Only a template of type ControlSystemTemplate is used. A cancelled or different
                // selection creates nothing, but the navigation reset and menu close below still
                // run.
                if (template != null && template.SchemaType == SchemaTypes.ControlSystemTemplate)
                {
                    // The clone leaves the loaded template unchanged. It gets a new GUID in "N"
                    // format (32 hex digits without hyphens), becomes a ControlSystem and has its
                    // FileName cleared so it counts as unsaved.
                    var tempTwo = template.Clone();

                    //Update Guid 
                    tempTwo.ControlSystemGuid = Guid.NewGuid().ToString("N");
                    tempTwo.SchemaType = SchemaTypes.ControlSystem;
                    tempTwo.FileName = string.Empty;
                    vm.SetNewSchema(SchemaTypes.ControlSystem, tempTwo, false);

                }
            }
            else if (command == NewTemplate)
            {
                // Each remaining branch creates an empty schema of the matching type through
                // SetNewSchema.
                vm.SetNewSchema(SchemaTypes.ControlSystemTemplate);
            }
            else if (command == NewFunctionblock)
            {
                vm.SetNewSchema(SchemaTypes.FunctionBlock);
            }
            else if (command == NewOverview)
            {
                vm.SetNewSchema(SchemaTypes.ControlSystemOverview);
            }

            //Selected Item should be set to LD per default
            main.NavigationPaneModuls.SelectedItem = main.NavPaneLD;
                                                                      
            
            //UI Usability Request
            ((ButtonDropDown)((MainView)Application.Current.MainWindow).ApplicationMenue).IsPopupOpen = false;
        }
        #endregion
    }
}
