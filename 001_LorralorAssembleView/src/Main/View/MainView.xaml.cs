/*
 * Main ribbon window that hosts three content modules (schema manager, logic designer and visual
 * designer) in one content grid and switches between them. The constructor copies user settings
 * into Config, starts an optional auto-save timer, installs MainViewModel as DataContext and loads
 * customers and servers. RibbonWindow_Loaded then initializes ribbon commands and modules,
 * restores dock layouts and saved toolbox item sizes, and picks the start mode. Every mode change
 * goes through SetMode, which updates Globals.Mode, shows one module, rebuilds ribbon tab
 * visibility and may clear undo history. A threading timer polls server status under a lock and
 * changes its own period, while closing writes layouts and item sizes back to settings and
 * disposes the modules.
 */
namespace Lorralor.Assemble.View.Main.View
{
    using DevComponents.WpfDock;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Linq.Expressions;
    using System.Windows.Data;
    using System.Windows.Media;
    using Lorralor.Assemble.View.Common;
    using Lorralor.Assemble.View.Classes;
    using Lorralor.Assemble.View.VisualDesigner.View;
    using System.Windows.Controls.Primitives;
    using Lorralor.Assemble.ViewModel.Common;
    using DevComponents.WpfRibbon;
    using Lorralor.Assemble.ViewModel;
    using Lorralor.Core.Logging;
    using Microsoft.Win32;
    using System.Reflection;
    using Converter = Lorralor.Assemble.View.Common.Converter;

    public partial class MainView : RibbonWindow, Lorralor.Assemble.ViewModel.IView
    {
        /// <summary>
        /// Backing store for ViewModel. The constructor sets it to a MainViewModel and
        /// ConvertedViewModel casts it back, so anything else assigned here breaks that cast.
        /// </summary>
        private ViewModelBase _viewModel;

        /// <summary>
        /// Set in RibbonWindow_Loaded only when the start file exists on disk. SchemasLoaded reads
        /// it to open that file once the schema manager reports a load, so the open waits until
        /// schemas are available.
        /// </summary>
        private bool _loadStartFile;
        /// <summary>
        /// Lock object for RefreshServerStatus, so the status timer callback and the work item
        /// queued by Servers_ServerSaved do not query and update status at the same time.
        /// </summary>
        private object _statusLock = new object();
        /// <summary>
        /// System.Threading.Timer created in RibbonWindow_Loaded. Its callback runs on a
        /// thread-pool thread, which is why RefreshServerStatus goes through the Dispatcher before
        /// touching any control. RefreshServerStatus also changes its period.
        /// </summary>
        private Timer StatusTimer;
        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so the tick handler can call into the view model
        /// directly without marshalling.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _autoSaveTimer = new System.Windows.Threading.DispatcherTimer();

        public MainView()
        {
            // Hardware series and flash initialization run before any settings are read or UI is
            // built. The rest of the startup follows them.
            Assemble.ViewModel.Modules.HWSeriesManager.Initialize();
            Assemble.Model.Compatibility.FlashMfc.InitializeFlash();

            Config.FullModus = true;

            // Settings are copied into Config before the timer interval is computed, because the
            // interval reads Config.AutoSaveMinutes.
            Config.AutoSaveMinutes = Lorralor.Assemble.View.Properties.Settings.Default.AutoSaveMinutes;
            Config.Preview = Lorralor.Assemble.View.Properties.Settings.Default.Preview;
            Config.LANRERO = Lorralor.Assemble.View.Properties.Settings.Default.LANRERO;
            Config.GridPixel = Lorralor.Assemble.View.Properties.Settings.Default.GridPixel;
            Config.GridLineFixedLD = Lorralor.Assemble.View.Properties.Settings.Default.GridLineFixedLD;
            Config.GridLineFixedVD = Lorralor.Assemble.View.Properties.Settings.Default.GridLineFixedVD;

            // The interval is always assigned, but the timer only starts for a positive minute
            // count, so 0 or a negative value turns autosave off. Example: AutoSaveMinutes = 5
            // gives a tick every 5 minutes.
            _autoSaveTimer.Interval = TimeSpan.FromMinutes(Config.AutoSaveMinutes);
            _autoSaveTimer.Tick += _autoSaveTimer_Tick;
            if (Config.AutoSaveMinutes > 0)
            {
                _autoSaveTimer.Start();
            }


            // Must run before any named element (PART_Ribbon, tab fields, vdGridSizeInput,
            // versionLabel) is used below, because those fields are only filled in here.
            this.InitializeComponent();
            
            #region DataContext-Needed for Binding
            // The view model receives this window as its IView. DataContext is assigned right
            // after so XAML bindings resolve against the new view model.
            this._viewModel = new Main.ViewModel.MainViewModel(this);
            this.DataContext = this.ViewModel;
            #endregion

            #region Full modus
            // FullModus is set to true just above, so these removals are skipped here. When the
            // flag is false, the simulation and import tabs are removed from the ribbon entirely,
            // while the other three tabs stay in the ribbon but are collapsed.
            if (!Config.FullModus)
            {
                PART_Ribbon.Items.Remove(this.tabSimulationLD);
                PART_Ribbon.Items.Remove(this.tabSimulationVD);
                PART_Ribbon.Items.Remove(this.tabImport);
                this.tabModusLD.Visibility = System.Windows.Visibility.Collapsed;
                this.tabSchnittstellen.Visibility = System.Windows.Visibility.Collapsed;
                this.tabInit.Visibility = System.Windows.Visibility.Collapsed;
            }
            #endregion

            // A failure in LoadCustomers is logged and startup continues. The SaveExport, Cache
            // and grid-size assignments in the same block are then skipped and keep their
            // defaults.
            try
            {
                Assemble.ViewModel.Customer.Customers.LoadCustomers();
                Globals.SaveExport = Lorralor.Assemble.View.Properties.Settings.Default.SaveExport;
                Globals.Cache = Lorralor.Assemble.View.Properties.Settings.Default.Cache;
                this.vdGridSizeInput.Value = Config.GridPixel;
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("Error at loading customers!", ex);
            }

            // Server loading and renewing the default upload service share one guard. If
            // LoadServers throws, the upload service is not renewed, and the window still opens.
            try
            {
                Assemble.ViewModel.Server.Servers.LoadServers();
                Assemble.ViewModel.Services.WebServices.GetInstance().RenewDefaultUploadService();
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("Error at loading servers!", ex);
            }

            // Binds the status-bar progress bar to the global background loader. A null loader
            // leaves the bar unbound.
            this.InitializeBackgroundLoader(Globals.BackgroundLoader);
            // Applies the ribbon color scheme with a fixed visual-style value and the globally
            // configured layout color.
            this.PART_Ribbon.ChangeColorScheme((DevComponents.WpfRibbon.eRibbonVisualStyle)6, Globals.LayoutColor);
            // KeyUp carries the keyboard shortcuts. Closing carries the teardown in
            // MainView_Closing.
            this.KeyUp += new KeyEventHandler(MainView_KeyUp);
            this.Closing += new CancelEventHandler(MainView_Closing);

            // Restores the maximized or normal state saved by MainWindow_Closing through the
            // IsFullSize setting.
            if (Lorralor.Assemble.View.Properties.Settings.Default.IsFullSize)
                this.WindowState = WindowState.Maximized;
            else
                this.WindowState = WindowState.Normal;

            this.versionLabel.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Autosaves only when a schema is open and already has a file name, so a schema that was
        /// never saved is skipped. The save goes through the view model's backup path with the tag
        /// "autosave".
        /// </summary>
        void _autoSaveTimer_Tick(object sender, EventArgs e)
        {
            if (Globals.CurrentSchema != null && !string.IsNullOrEmpty(Globals.CurrentSchema.FileName))
            {
                this.ConvertedViewModel.SaveCurrentSchemaWithBackup("autosave");
            }
        }

        /// <summary>
        /// Teardown on window close. It returns at once if an earlier handler already cancelled, so
        /// a cancelled close leaves all state intact. Otherwise it stops autosave, disconnects the
        /// schema's COM ports, clears global schema references, detaches SchemasLoaded before
        /// disposing the schema manager, and then disposes each module and the module container.
        /// Every exception is swallowed so the close always goes ahead. The logic processor is
        /// stopped in its own guard so it stops even when disposal threw.
        /// </summary>
        void MainView_Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel)
                return;
            
            try
            {
                if (_autoSaveTimer.IsEnabled) _autoSaveTimer.Stop();

                if (Globals.CurrentSchema != null)
                {
                    // The catch sits outside the loop, so a port that throws on Disconnect stops
                    // the loop and the remaining ports are not disconnected.
                    try
                    {
                        foreach (Assemble.Model.Communication.IComPortMfc item in Globals.CurrentSchema.ComPorts)
                        {
                            item.Disconnect();
                        }
                    }
                    catch (Exception) { }
                }

                this.ConvertedViewModel.ApplicationTitle = "Assemble";
                Globals.CurrentSchema = null;
                Globals.TempSchemaInstance = null;
                Controls.WorkerTasks.Dispose();
                // Unsubscribed before the schema manager is disposed, so a late SchemaLoaded event
                // cannot call back into a window that is closing.
                ContentModules.GetInstance().SchemaManager.ConvertedViewModel.SchemaLoaded -= new EventHandler(this.SchemasLoaded);
                ContentModules.GetInstance().SchemaManager.Dispose();

                ContentModules.GetInstance().LogicDesigner.Dispose();
                ContentModules.GetInstance().VisualDesigner.Dispose();

                ContentModules.Dispose();

                // Drops the visual tree and the view model reference. After this,
                // ConvertedViewModel returns null.
                this.Content = null;
                this.ViewModel = null;
            }
            catch (Exception) { }

            try
            {
                Assemble.Model.Common.Processor.LogicProcessor.Stop();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Ends the whole application when this window has closed, whatever other windows are still
        /// open.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Shift+Tab cycles the modes: SchemaManager goes to LogicDesigner, LogicDesigner goes to
        /// VisualDesigner, and VisualDesigner goes back to LogicDesigner. SchemaManager is never
        /// reached this way. The nav pane item is selected before SetMode so the navigation pane
        /// shows the same module. The key is marked handled in every mode, including None.
        /// </summary>
        void MainView_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                if (Globals.Mode == AssembleMode.SchemaManager)
                {
                    this.NavPaneLD.IsSelected = true;
                    this.SetMode(AssembleMode.LogicDesigner, ContentModules.GetInstance().LogicDesigner);
                }
                else if (Globals.Mode == AssembleMode.LogicDesigner)
                {
                    this.NavPaneVD.IsSelected = true;
                    this.SetMode(AssembleMode.VisualDesigner, ContentModules.GetInstance().VisualDesigner);
                }
                else if (Globals.Mode == AssembleMode.VisualDesigner)
                {
                    this.NavPaneLD.IsSelected = true;
                    this.SetMode(AssembleMode.LogicDesigner, ContentModules.GetInstance().LogicDesigner);
                }

                e.Handled = true;
            }

            // Ctrl+Q and Ctrl+L run the logic designer's MultiConnect and MultiLabeling commands
            // with null parameter and target, and only in LogicDesigner mode. The key is still
            // marked handled in any other mode, so it does not reach other handlers.
            if (e.Key == Key.Q && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (Globals.Mode == AssembleMode.LogicDesigner) LogicDesigner.Designer.RssDesignerCanvas.MultiConnect.Execute(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.L && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (Globals.Mode == AssembleMode.LogicDesigner) LogicDesigner.Designer.RssDesignerCanvas.MultiLabeling.Execute(null, null);
                e.Handled = true;
            }
        }

        #region Window Loading/Closing
        /// <summary>
        /// Saves user settings on close. The view model is disposed first, and then SaveAndContinue
        /// decides. If it returns false, the close is cancelled before any setting is written. Each
        /// layout or item-size capture that throws is stored as an empty string, which
        /// SetDesignerLayouts treats as nothing saved, so the next start falls back to the default
        /// layout.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            ConvertedViewModel.Dispose();

            if (!ConvertedViewModel.SaveAndContinue())
            {
                e.Cancel = true;
                return;
            }

            try
            {
                // IsFullSize and the logic designer layout share one guard. If reading the layout
                // throws, IsFullSize has already been assigned and only the layout is reset.
                Lorralor.Assemble.View.Properties.Settings.Default.IsFullSize = this.WindowState == System.Windows.WindowState.Maximized;
                Lorralor.Assemble.View.Properties.Settings.Default.LogicDesignerLayout = ContentModules.GetInstance().LogicDesigner.AppDock.Layout;
            }
            catch (Exception)
            {
                Lorralor.Assemble.View.Properties.Settings.Default.LogicDesignerLayout = string.Empty;
            }
            try
            {
                Lorralor.Assemble.View.Properties.Settings.Default.VisualDesignerLayout = ContentModules.GetInstance().VisualDesigner.AppDock.Layout;
            }
            catch (Exception)
            {
                Lorralor.Assemble.View.Properties.Settings.Default.VisualDesignerLayout = string.Empty;
            }
            try
            {
                // Serializes every toolbox item size as a record
                // "||type|height|width|on|off|none", with records joined one after another.
                // Example for one item: "||Ns.Item, Asm,
                // Version=…|40|80|#FFFF0000|#FF00FF00|#FF808080". The assembly-qualified name
                // holds commas but no pipes, so pipes remain unambiguous separators for the parser
                // in SetDesignerLayouts. With no items, the result is an empty string.
                string sizesString = string.Empty;
                if (VisualDesigner.Designer.DesignerGlobals.ItemSizes.Count > 0)
                {
                    for (int i = 0; i < VisualDesigner.Designer.DesignerGlobals.ItemSizes.Count; i++)
                    {
                        VisualDesigner.Designer.ItemSizes size = VisualDesigner.Designer.DesignerGlobals.ItemSizes[i];
                        sizesString += string.Format("||{0}|{1}|{2}|{3}|{4}|{5}",
                            size.ItemType.AssemblyQualifiedName,
                            size.Height,
                            size.Width,
                            size.OnColor.Color.ToString(),
                            size.OffColor.Color.ToString(),
                            size.NoColor.Color.ToString());
                    }
                }
                Lorralor.Assemble.View.Properties.Settings.Default.ToolBoxItemSizes = sizesString;
            }
            catch (Exception)
            {
                Lorralor.Assemble.View.Properties.Settings.Default.ToolBoxItemSizes = string.Empty;
            }

            // One Save call persists the window state, both layouts and the item sizes together.
            Lorralor.Assemble.View.Properties.Settings.Default.Save();

            try
            {
                // Disconnects the globally current COM port. A failure here is ignored so it
                // cannot block the close.
                Assemble.ViewModel.Communication.CurrentComPort.GetInstance().ComPort.Disconnect();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Second startup phase, run once the window is loaded. Application commands are cleared
        /// before RibbonCommands and ContentModules initialize. SchemasLoaded is attached to the
        /// schema manager before the main view model initializes. All three modules are added to
        /// the same ContentGrid, and SetMode later makes only one of them visible.
        /// </summary>
        void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Globals.ApplicationEventConnector.ClearApplicationCommands();

            Log.Debug("Start Part1.1 completed");
            RibbonCommands.GetInstance().Initialize();
            Log.Debug("Start Part1.2 completed");
            ContentModules.GetInstance().Initialize();
            ContentModules.GetInstance().SchemaManager.ConvertedViewModel.SchemaLoaded += new EventHandler(this.SchemasLoaded);
            Log.Debug("Start Part1.3 completed");

            ConvertedViewModel.Initialize();
            Log.Debug("Start Part2 completed");

            this.ContentGrid.Children.Add(ContentModules.GetInstance().SchemaManager);
            this.ContentGrid.Children.Add(ContentModules.GetInstance().LogicDesigner);
            this.ContentGrid.Children.Add(ContentModules.GetInstance().VisualDesigner);

            // Layouts are restored only after the modules are in the grid, because the dock
            // layouts belong to module controls that now exist.
            this.SetDesignerLayouts();
            
            #region Startup Taks
            // With a start file that exists, the logic designer is disabled and shown, and the
            // open itself is deferred to SchemasLoaded through _loadStartFile. With no start file,
            // the schema manager is shown and the first nav pane is selected. A name pointing at a
            // file that does not exist matches neither branch, so SetMode is not called here.
            if (!string.IsNullOrEmpty(Startup.StartFileName))
            {
                if (System.IO.File.Exists(Startup.StartFileName))
                {
                    this._loadStartFile = true;
                    ContentModules.GetInstance().LogicDesigner.IsEnabled = false;
                    NavPaneLD.IsSelected = true;
                    this.SetMode(AssembleMode.LogicDesigner, ContentModules.GetInstance().LogicDesigner);
                }
            }
            else
            {
                this.SetMode(AssembleMode.SchemaManager, ContentModules.GetInstance().SchemaManager);
                this.NavigationPaneModuls.SelectedIndex = 0;
            }

            Log.Debug("Start Part3 completed");

            // One-way bindings from each tool window's Visibility to its ribbon toggle, through
            // VisibilityToBoolConverter. When a window is closed from its own chrome, its toggle
            // unchecks.
            LogicDesigner.View.LogicDesignerView ldview = ContentModules.GetInstance().LogicDesigner;
            if (ldview != null)
            {
                BindingFactory.Bind("Visibility", ldview.functionBlockWindow, this.cbFunctionBlockWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", ldview.toolboxWindow, this.cbToolWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", ldview.propertyWindow, this.cbPropertyWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", ldview.loggingWindow, this.cbLoggingWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", ldview.hardwareWindow, this.cbHardwareWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", ldview.simulationWindow, this.cbSimulationWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
            }
            VisualDesignerView vdview = ContentModules.GetInstance().VisualDesigner;
            if (vdview != null)
            {
                BindingFactory.Bind("Visibility", vdview.functionBlockWindow, this.cbFunctionBlockWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", vdview.toolboxWindow, this.cbToolWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", vdview.propertyWindow, this.cbPropertyWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", vdview.loggingWindow, this.cbLoggingWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                BindingFactory.Bind("Visibility", vdview.viewWindow, this.cbViewWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                
                // The visual designer's view window is opened at every start, whatever its saved
                // state.
                vdview.viewWindow.Open();
            }

            // Function block and port additions and removals in the logic designer's tree are
            // forwarded to the visual designer's tree, which keeps the two trees in step.
            LogicDesigner.Designer.DesignerGlobals.FunctionblockTreeView.FunctionblockAdded += this.FunctionblockTreeView_FunctionblockAdded;
            LogicDesigner.Designer.DesignerGlobals.FunctionblockTreeView.FunctionblockRemoved += this.FunctionblockTreeView_FunctionblockRemoved;
            LogicDesigner.Designer.DesignerGlobals.FunctionblockTreeView.PortAdded += this.FunctionblockTreeView_PortAdded;
            LogicDesigner.Designer.DesignerGlobals.FunctionblockTreeView.PortRemoved += this.FunctionblockTreeView_PortRemoved;

            Log.Debug("Start Part4 completed");

            ContentModules.GetInstance().SchemaManager.SchemaOpenRequest += new Assemble.Model.Common.RssEventHandler(SchemaManager_SchemaOpenRequest);
            #endregion
            Log.Debug("Start All Parts completed");

            try
            {
                // Shuts down the splash window's dispatcher. Any error, for example when no splash
                // exists, is ignored.
                SplashApp.MySplashWindow.Dispatcher.InvokeShutdown();
            }
            catch (Exception) { }

            // Due time 0 makes the first status check run immediately. After that it runs every
            // 100 ms until RefreshServerStatus sees a status different from
            // Globals.ActualServerStatus and sets a longer period.
            this.StatusTimer = new Timer(StatusTimer_Tick, null, 0, 100);
            Assemble.ViewModel.Server.Servers.ServerSaved += new Assemble.Model.Common.RssEventHandler(Servers_ServerSaved);
           

            // The auto-updater starts only when the AutoUpdates setting is on.
            if (Properties.Settings.Default.AutoUpdates)
                Globals.AutoUpdater.Start("https://update.vendor.example/assemble/5.4/config.xml", string.Empty, false);

            // On first run, the registration window opens only if the shared license is not
            // activated. FirstRun is cleared and saved in both cases, so this prompt comes at most
            // once.
            if (Lorralor.Assemble.View.Properties.Settings.Default.FirstRun)
            {
                if (!Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.IsActivated)
                {
                    this.ShowRegistrationWindow();
                }

                Lorralor.Assemble.View.Properties.Settings.Default.FirstRun = false;
                Lorralor.Assemble.View.Properties.Settings.Default.Save();
            }

            // Subscribes and then calls the handler once directly, so the register button and
            // status controls match the license state at startup.
            Globals.LicenseRefresh += Globals_LicenseRefresh;
            Globals_LicenseRefresh(null);
        }

        /// <summary>
        /// With an activated license, the register button is hidden, the server status box and
        /// label are shown, and a customer ID is created. Without one, the status controls are
        /// hidden and the register button keeps whatever visibility it already has. The release
        /// version text is refreshed in both cases.
        /// </summary>
        void Globals_LicenseRefresh(object sender)
        {
            if (Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.IsActivated)
            {
                this.buttonRegisterAssemble.Visibility = System.Windows.Visibility.Collapsed;
                this.actualServerStatusBox.Visibility = System.Windows.Visibility.Visible;
                this.actualServerStatusLabel.Visibility =  System.Windows.Visibility.Visible;

                App.CreateCustomerID();
            }
            else
            {
                this.actualServerStatusBox.Visibility = System.Windows.Visibility.Collapsed;
                this.actualServerStatusLabel.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.versionLabelText.Text = Globals.ReleaseVersion;
        }

        /// <summary>
        /// Runs on the schema manager's SchemaLoaded event. The start file is opened only when
        /// RibbonWindow_Loaded found it on disk. The open call is asynchronous, and only an
        /// exception raised while starting it reaches this catch.
        /// </summary>
        void SchemasLoaded(object sender, EventArgs e)
        {
            try
            {
                if (this._loadStartFile)
                {
                    ConvertedViewModel.OpenSchemaInternAsync(Startup.StartFileName);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Fehler beim Öffnen der Datei.", ex);
            }
        }

        /// <summary>
        /// Mirrors a port removal from the logic designer tree into the visual designer tree, with
        /// the same item and parent.
        /// </summary>
        void FunctionblockTreeView_PortRemoved(object sender, Assemble.View.Controls.PortTreeItemEventArgs args)
        {
            VisualDesigner.Designer.DesignerGlobals.FunctionblockTreeView.RemovePort(args.Item, args.Parent);
        }

        /// <summary>
        /// Mirrors a port addition into the visual designer tree under the same parent.
        /// </summary>
        void FunctionblockTreeView_PortAdded(object sender, Assemble.View.Controls.PortTreeItemEventArgs args)
        {
            VisualDesigner.Designer.DesignerGlobals.FunctionblockTreeView.AddPort(args.Item, args.Parent);
        }

        /// <summary>
        /// Mirrors a function block removal into the visual designer tree.
        /// </summary>
        void FunctionblockTreeView_FunctionblockRemoved(object sender, Assemble.View.Controls.FunctionBlockTreeItemEventArgs args)
        {
            VisualDesigner.Designer.DesignerGlobals.FunctionblockTreeView.RemoveFunctionBlock(args.Item);
        }

        /// <summary>
        /// Mirrors a function block addition into the visual designer tree under the same parent.
        /// </summary>
        void FunctionblockTreeView_FunctionblockAdded(object sender, Assemble.View.Controls.FunctionBlockTreeItemEventArgs args)
        {
            VisualDesigner.Designer.DesignerGlobals.FunctionblockTreeView.AddFunctionBlock(args.Item, args.Parent);
        }

        /// <summary>
        /// Queues the status check on the thread pool so the code that raises ServerSaved is not
        /// held up by the status query.
        /// </summary>
        void Servers_ServerSaved(object sender)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshServerStatus));
        }

        /// <summary>
        /// Callback for StatusTimer. It runs on a pool thread.
        /// </summary>
        void StatusTimer_Tick(object sender)
        {
            RefreshServerStatus();
        }

        /// <summary>
        /// Overload with the WaitCallback signature, used by Servers_ServerSaved. It ignores its
        /// argument.
        /// </summary>
        void RefreshServerStatus(object sender)
        {
            RefreshServerStatus();
        }

        /// <summary>
        /// Waits up to one second for the status lock. If the lock is busy, this round is skipped
        /// rather than queued. Timer period and label change only when the new status differs from
        /// Globals.ActualServerStatus: Offline checks again every 10000 ms (10 s), NotRegistered
        /// every 120000 ms (2 min), and Online every 600000 ms (10 min). Any other status value
        /// changes nothing. Exceptions are swallowed, and the finally block releases the lock
        /// whenever it was taken.
        /// </summary>
        void RefreshServerStatus()
        {
            if (Monitor.TryEnter(_statusLock, 1000))
            {
                try
                {
                    ServerStatus oldStatus = Globals.ActualServerStatus;
                    ServerStatus status = Globals.GetServerStatus();

                    if (status != oldStatus)
                    {
                        switch (status)
                        {
                            case ServerStatus.Offline:
                                StatusTimer.Change(10000, 10000);
                                // The callback runs on a pool thread, so control updates are
                                // posted to the window's Dispatcher at ApplicationIdle priority,
                                // which applies them once the UI is idle.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.actualServerStatusBox.Foreground = Brushes.OrangeRed;
                                    this.actualServerStatusBox.Text = Globals.GetResourceValue("Lorralor.Assemble.General.ServerStatus.Offline");
                                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                                break;
                            case ServerStatus.NotRegistered:
                                StatusTimer.Change(120000, 120000);
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.actualServerStatusBox.Foreground = Brushes.Orange;
                                    this.actualServerStatusBox.Text = Globals.GetResourceValue("Lorralor.Assemble.General.ServerStatus.NotRegistered");
                                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                                break;
                            case ServerStatus.Online:
                                StatusTimer.Change(600000, 600000);
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.actualServerStatusBox.Foreground = Brushes.YellowGreen;
                                    this.actualServerStatusBox.Text = Globals.GetResourceValue("Lorralor.Assemble.General.ServerStatus.Online");
                                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    Monitor.Exit(_statusLock);
                }
            }
        }

        /// <summary>
        /// Restores the saved dock layouts for both designers. Null or empty settings keep the
        /// default layout. The visual designer is then forced to remeasure and lay out again. Last,
        /// it rebuilds DesignerGlobals.ItemSizes from the string written by MainWindow_Closing.
        /// Each part has its own guard, so a broken layout does not stop the item sizes from
        /// loading.
        /// </summary>
        void SetDesignerLayouts()
        {
            //Property Fenster Anordnung wird initialisiert
            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.LogicDesignerLayout))
                {
                    ContentModules.GetInstance().LogicDesigner.AppDock.Layout = Properties.Settings.Default.LogicDesignerLayout;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("");
            }

            //Property Fenster Anordnung wird initialisiert
            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.VisualDesignerLayout))
                {
                    ContentModules.GetInstance().VisualDesigner.AppDock.Layout = Properties.Settings.Default.VisualDesignerLayout;
                }
                ContentModules.GetInstance().VisualDesigner.InvalidateMeasure();
                ContentModules.GetInstance().VisualDesigner.UpdateLayout();
            }
            catch (Exception)
            {
                Console.WriteLine("");
            }

            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.ToolBoxItemSizes))
                {
                    string sizes = Properties.Settings.Default.ToolBoxItemSizes;
                    // Each pass reads one record that starts with "||". Example
                    // "||T|40|80|a|b|c||U…": ind1=3 gives type "T", ind2=6 gives height "40",
                    // ind3=9 gives width "80", ind4=12 and ind5=15 give "a" and "b", and ind6=18,
                    // the next "||", gives "c". Then sizes becomes "||U…" for the next pass.
                    while (sizes.StartsWith("||"))
                    {
                        VisualDesigner.Designer.ItemSizes size = new VisualDesigner.Designer.ItemSizes();
                        int ind1 = sizes.IndexOf("|", 2);
                        int ind2 = sizes.IndexOf("|", ind1 + 1);
                        int ind3 = sizes.IndexOf("|", ind2 + 1);
                        int ind4 = sizes.IndexOf("|", ind3 + 1);
                        int ind5 = sizes.IndexOf("|", ind4 + 1);
                        int ind6 = sizes.IndexOf("||", ind5 + 1);
                        // Type.GetType returns null for a type name it cannot resolve. That null
                        // is stored as is.
                        size.ItemType = Type.GetType(sizes.Substring(2, ind1 - 2));
                        size.Height = double.Parse(sizes.Substring(ind1 + 1, ind2 - (ind1 + 1)));
                        // When no separator follows the height, width takes the rest of the
                        // string.
                        if (ind3 == -1)
                            size.Width = double.Parse(sizes.Substring(ind2 + 1));
                        else
                            size.Width = double.Parse(sizes.Substring(ind2 + 1, ind3 - (ind2 + 1)));

                        string onColorString = sizes.Substring(ind3 + 1, ind4 - (ind3 + 1));
                        string offColorString = sizes.Substring(ind4 + 1, ind5 - (ind4 + 1));
                        string noColorString;
                        // The last record has no following "||", so the none color takes the rest
                        // of the string, and the loop ends after this pass because sizes becomes
                        // empty.
                        if (ind6 == -1)
                            noColorString = sizes.Substring(ind5 + 1);
                        else
                            noColorString = sizes.Substring(ind5 + 1, ind6 - (ind5 + 1));

                        // An empty color field leaves that brush at whatever the new ItemSizes
                        // instance holds. A field the ColorConverter rejects throws, which ends
                        // parsing, and records added before it remain in ItemSizes.
                        if (!string.IsNullOrEmpty(onColorString))
                            size.OnColor = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(onColorString));
                        if (!string.IsNullOrEmpty(offColorString))
                            size.OffColor = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(offColorString));
                        if (!string.IsNullOrEmpty(noColorString))
                            size.NoColor = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(noColorString));

                        VisualDesigner.Designer.DesignerGlobals.ItemSizes.Add(size);

                        if (ind6 == -1)
                            sizes = string.Empty;
                        else
                            sizes = sizes.Substring(ind6);
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Schema Manager

        /// <summary>
        /// Opens a schema requested by the schema manager, then selects the logic designer pane.
        /// NavigationPaneModuls_SelectionChanged reacts to that selection and switches the mode
        /// through SetMode. Senders that are not SchemaRss are ignored.
        /// </summary>
        void SchemaManager_SchemaOpenRequest(object sender)
        {
            if(sender is Assemble.ViewModel.Connect.SchemaRss)
            {
                var schema = sender as Assemble.ViewModel.Connect.SchemaRss;
                this.ConvertedViewModel.OpenSchema(schema);
                this.NavigationPaneModuls.SelectedItem = this.NavPaneLD;
            }
        }
        #endregion

        #region Area modules

        /// <summary>
        /// Acts only after ContentModules has initialized and when exactly one pane is added.
        /// Floating windows of both designers are hidden first, and the target designer's floating
        /// windows are shown again after SetMode, so only one designer's floating windows are ever
        /// visible. The visual designer refreshes its items first when the current schema's
        /// visualization is not up to date. Both designer panes collapse the navigation pane.
        /// e.Handled stays false so the event keeps routing.
        /// </summary>
        private void NavigationPaneModuls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ContentModules.GetInstance().IsInitialized && e.AddedItems.Count == 1)
            {
                this.HideFloatingWindows();

                switch (((PaneItem)e.AddedItems[0]).Name)
                {
                    case "NavPaneSM":
                        this.SetMode(AssembleMode.SchemaManager, ContentModules.GetInstance().SchemaManager);
                        break;
                    case "NavPaneLD":
                        this.SetMode(AssembleMode.LogicDesigner, ContentModules.GetInstance().LogicDesigner);
                        this.NavigationPaneModuls.IsExpanded = false;
                        try
                        {
                            // A full garbage collection is forced each time the logic designer is
                            // entered, before its floating windows are shown.
                            GC.Collect();
                            foreach (FloatingWindow window in ContentModules.GetInstance().LogicDesigner.AppDock.GetFloatingWindows())
                            {
                                window.Show();
                            }
                        }
                        catch (Exception) { }
                        break;
                    case "NavPaneVD":
                        if (!Globals.CurrentSchema.IsVisualizationUpToDate)
                        {
                            ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.RefreshItems(false);
                        }
                        this.SetMode(AssembleMode.VisualDesigner, ContentModules.GetInstance().VisualDesigner);
                        this.NavigationPaneModuls.IsExpanded = false;
                        try
                        {
                            foreach (FloatingWindow window in ContentModules.GetInstance().VisualDesigner.AppDock.GetFloatingWindows())
                            {
                                window.Show();
                            }
                        }
                        catch (Exception) { }
                        break;
                }

                e.Handled = false;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Hides the floating windows of both designers. A failure in the first loop also skips the
        /// second loop.
        /// </summary>
        private void HideFloatingWindows()
        {
            try
            {
                foreach (FloatingWindow window in ContentModules.GetInstance().LogicDesigner.AppDock.GetFloatingWindows())
                {
                    window.Hide();
                }
                foreach (FloatingWindow window in ContentModules.GetInstance().VisualDesigner.AppDock.GetFloatingWindows())
                {
                    window.Hide();
                }
            }
            catch (Exception) { }
        }
        #endregion

        public ViewModelBase ViewModel
        {
            get { return this._viewModel; }
            set { this._viewModel = value; }
        }

        /// <summary>
        /// Typed view of _viewModel, used throughout this class. It returns null after
        /// MainView_Closing clears ViewModel.
        /// </summary>
        public Main.ViewModel.MainViewModel ConvertedViewModel
        {
            get { return (Main.ViewModel.MainViewModel)this._viewModel; }
        }

        #region UI-Functions

        /// <summary>
        /// The control must implement IView, or the cast throws before anything changes.
        /// Globals.Mode is set first because SetRibbon reads it. Undo history is cleared on every
        /// switch except into VisualDesigner, so going from LogicDesigner to VisualDesigner keeps
        /// it. Entering either designer with modules in the grid sets CanHaveChanges. Nothing here
        /// sets it back to false.
        /// </summary>
        internal void SetMode(AssembleMode mode, System.Windows.UIElement control)
        {
            Lorralor.Assemble.ViewModel.IView view = (Lorralor.Assemble.ViewModel.IView)control;
           
            Globals.Mode = mode;

            ContentModules.GetInstance().HideContentControls();
            control.Visibility = System.Windows.Visibility.Visible;
            this.SetRibbon();

            // The `as` cast yields null when the control does not implement ILogView, and that
            // null is what reaches InitializeLogging.
            ContentModules.InitializeLogging(view as ILogView);

            if (mode != AssembleMode.VisualDesigner)
            {
                Assemble.ViewModel.UndoRedo.UndoRedoManager.Instance().Clear();
            }

            if (mode == AssembleMode.LogicDesigner || mode == AssembleMode.VisualDesigner)
            {
                if (this.ContentGrid.Children.Count > 0)
                {
                    Globals.CanHaveChanges = true;
                }
            }
        }

        /// <summary>
        /// Expands the ribbon for None and the three module modes and minimizes it for any other
        /// mode. Recent documents are reloaded from the registry on every mode change. Every tab is
        /// then deselected and shown only when its ModeVisibility value equals the current mode.
        /// The first visible tab is selected unless the ribbon is minimized, so after a switch to
        /// LogicDesigner only tabs tagged with that mode show, and the first of them is active.
        /// </summary>
        private void SetRibbon()
        {
            switch (Globals.Mode)
            {
                case AssembleMode.None:
                case AssembleMode.SchemaManager:
                case AssembleMode.LogicDesigner:
                case AssembleMode.VisualDesigner:
                    this.PART_Ribbon.IsMinimized = false;
                    break;
                default:
                    this.PART_Ribbon.IsMinimized = true;
                    break;
            }

            this.SetRecentDocuments();

            this.PART_Ribbon.Items.OfType<RibbonTab>().ToList().ForEach(i =>
            {
                MainView.SetRibbonItemVisibility(i);
            });

            if (this.PART_Ribbon.Items.OfType<RibbonTab>().Count(i => i.Visibility == System.Windows.Visibility.Visible) > 0 &&
                !this.PART_Ribbon.IsMinimized)
            {
                this.PART_Ribbon.Items.OfType<RibbonTab>().First(i => i.Visibility == System.Windows.Visibility.Visible).IsSelected = true;
            }
        }

        /// <summary>
        /// Deselecting each tab first leaves the selection made at the end of SetRibbon as the only
        /// selected tab. The mode and the attached ModeVisibility value are compared as integers.
        /// </summary>
        private static void SetRibbonItemVisibility(UIElement item)
        {
            if ((bool)item.GetValue(Selector.IsSelectedProperty))
                item.SetValue(Selector.IsSelectedProperty, false);

            if ((int)Globals.Mode == (int)item.GetValue(Common.Ribbon.AssembleMenuItem.ModeVisibilityProperty))
            {
                item.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                item.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Percentage drives the progress bar value. IsLoading drives its visibility through
        /// BooleanToVisibilityConverter, so false collapses the bar.
        /// </summary>
        public void InitializeBackgroundLoader(IBackgroundLoader loader)
        {
            if (loader != null)
            {
                BindingFactory.Bind("Percentage", loader, this.progressBar, ProgressBar.ValueProperty, BindingMode.OneWay);
                BindingFactory.Bind("IsLoading", loader, this.progressBar, ProgressBar.VisibilityProperty, BindingMode.OneWay, new System.Windows.Controls.BooleanToVisibilityConverter());
            }
        }

        /// <summary>
        /// Fills the three recent-file lists from the Windows Explorer RecentDocs registry keys for
        /// the .vcss, .vls and .vlfb extensions. Each list is cleared first and takes at most five
        /// entries, read from values named "0" to "4". Example: a key with 3 values reads "0", "1"
        /// and "2". A missing key leaves its list empty, and a missing numbered value is skipped.
        /// Any exception is logged at debug level and stops the remaining lists, which stay
        /// cleared.
        /// </summary>
        public void SetRecentDocuments()
        {
            try
            {
                this.ConvertedViewModel.RecentCSFiles.Clear();
                this.ConvertedViewModel.RecentTlFiles.Clear();
                this.ConvertedViewModel.RecentFbFiles.Clear();

                RegistryKey key = Registry.CurrentUser;
                RegistryKey subkey = key.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\RecentDocs\\.vcss");
                if (subkey != null)
                {
                    int count = 5;
                    if (subkey.ValueCount < count) count = subkey.ValueCount;
                    for (int j = 0; j < count; j++)
                    {
                        // The registry value is binary data. RegTools extracts the Unicode path
                        // string from it.
                        byte[] value = (byte[])subkey.GetValue(j.ToString());
                        if (value != null)
                        {
                            this.ConvertedViewModel.RecentCSFiles.Add(this.GetFileItem(RegTools.ExtractUnicodeStringFromBinary(value), "/Resources;component/Images/Document.png"));
                        }
                    }
                }

                subkey = key.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\RecentDocs\\.vls");
                if (subkey != null)
                {
                    int count = 5;
                    if (subkey.ValueCount < count) count = subkey.ValueCount;
                    for (int j = 0; j < count; j++)
                    {
                        byte[] value = (byte[])subkey.GetValue(j.ToString());
                        if (value != null)
                        {
                            this.ConvertedViewModel.RecentTlFiles.Add(this.GetFileItem(RegTools.ExtractUnicodeStringFromBinary(value), "/Resources;component/Images/Document.png"));
                        }
                    }
                }

                subkey = key.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\RecentDocs\\.vlfb");
                if (subkey != null)
                {
                    int count = 5;
                    if (subkey.ValueCount < count) count = subkey.ValueCount;
                    for (int j = 0; j < count; j++)
                    {
                        byte[] value = (byte[])subkey.GetValue(j.ToString());
                        if (value != null)
                        {
                            this.ConvertedViewModel.RecentFbFiles.Add(this.GetFileItem(RegTools.ExtractUnicodeStringFromBinary(value), "/Resources;component/Images/Document.png"));
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                Log.Debug("No recent documents available yet! (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Builds a ribbon recent-file entry. Example: "C:\Plans\a.vcss" gives FileName "a.vcss"
        /// and Folder "C:\Plans". The fixed image and the MostRecentlyUsed command are shared by
        /// all entries.
        /// </summary>
        FileItem GetFileItem(string path, string imageSource)
        {
            FileItem fi = new FileItem();
            fi.FileName = System.IO.Path.GetFileName(path);
            fi.Folder = System.IO.Path.GetDirectoryName(path);
            fi.ImageSource = imageSource;
            fi.Command = RibbonCommands.MostRecentlyUsed;
            return fi;
        }

        #endregion

        #region Logic Designer Ribbon

        #region Logic Designer Windows Menu
        /// <summary>
        /// Works only in LogicDesigner mode. It opens the simulation window and binds its
        /// visibility to the toggle again. A floating window is re-docked, and the first tab of its
        /// parent group is then selected, which need not be this window. The hardware, property,
        /// function block, logging and tool handlers below follow the same steps.
        /// </summary>
        private void cbSimulationWindow_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null)
                {
                    view.simulationWindow.Open();
                    BindingFactory.Bind("Visibility", view.simulationWindow, this.cbSimulationWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.simulationWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.simulationWindow);
                    }
                    if (view.simulationWindow.ParentGroup != null)
                    {
                        view.simulationWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Closes only a window that is still visible, so an uncheck caused by the visibility
        /// binding after the window has already closed does nothing.
        /// </summary>
        private void cbSimulationWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null && view.simulationWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.simulationWindow.Close();
                }
            }
        }

        /// <summary>
        /// The hardware window exists only in the logic designer, so this handler ignores every
        /// other mode.
        /// </summary>
        private void cbHardwareWindow_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null)
                {
                    view.hardwareWindow.Open();
                    BindingFactory.Bind("Visibility", view.hardwareWindow, this.cbHardwareWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.hardwareWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.hardwareWindow);
                    }
                    if (view.hardwareWindow.ParentGroup != null)
                    {
                        view.hardwareWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
        }
        private void cbHardwareWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null && view.hardwareWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.hardwareWindow.Close();
                }
            }
        }

        /// <summary>
        /// The property window exists in both designers. Each mode works on its own view and binds
        /// to its own LD or VD toggle.
        /// </summary>
        private void cbPropertyWindow_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null)
                {
                    view.propertyWindow.Open();
                    BindingFactory.Bind("Visibility", view.propertyWindow, this.cbPropertyWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.propertyWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.propertyWindow);
                    }
                    if (view.propertyWindow.ParentGroup != null)
                    {
                        view.propertyWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
            else if(Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.propertyWindow.Open();
                    BindingFactory.Bind("Visibility", view.propertyWindow, this.cbPropertyWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.propertyWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.propertyWindow);
                    }
                    if (view.propertyWindow.ParentGroup != null)
                    {
                        view.propertyWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Closes the property window of the active designer only, and only while it is visible.
        /// </summary>
        private void cbPropertyWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null && view.propertyWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.propertyWindow.Close();
                }
            }
            else if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null && view.propertyWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.propertyWindow.Close();
                }
            }
        }

        /// <summary>
        /// Opens the function block window of whichever designer is active and binds that
        /// designer's toggle to its visibility.
        /// </summary>
        private void cbFunctionBlockWindow_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null)
                {
                    view.functionBlockWindow.Open();
                    BindingFactory.Bind("Visibility", view.functionBlockWindow, this.cbFunctionBlockWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.functionBlockWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.functionBlockWindow);
                    }
                    if (view.functionBlockWindow.ParentGroup != null)
                    {
                        view.functionBlockWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
            else if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.functionBlockWindow.Open();
                    BindingFactory.Bind("Visibility", view.functionBlockWindow, this.cbFunctionBlockWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.functionBlockWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.functionBlockWindow);
                    }
                    if (view.functionBlockWindow.ParentGroup != null)
                    {
                        view.functionBlockWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Closes the active designer's function block window only while it is visible.
        /// </summary>
        private void cbFunctionBlockWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null && view.functionBlockWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.functionBlockWindow.Close();
                }
            }
            else if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null && view.functionBlockWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.functionBlockWindow.Close();
                }
            }
        }

        /// <summary>
        /// Opens the logging window of the active designer, re-docks it if it is floating, and
        /// selects the first tab of its group.
        /// </summary>
        private void cbLoggingWindow_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null)
                {
                    view.loggingWindow.Open();
                    BindingFactory.Bind("Visibility", view.loggingWindow, this.cbLoggingWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.loggingWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.loggingWindow);
                    }
                    if (view.loggingWindow.ParentGroup != null)
                    {
                        view.loggingWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
            else if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.loggingWindow.Open();
                    BindingFactory.Bind("Visibility", view.loggingWindow, this.cbLoggingWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.loggingWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.loggingWindow);
                    }
                    if (view.loggingWindow.ParentGroup != null)
                    {
                        view.loggingWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Closes the active designer's logging window only while it is visible.
        /// </summary>
        private void cbLoggingWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null && view.loggingWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.loggingWindow.Close();
                }
            }
            else if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null && view.loggingWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.loggingWindow.Close();
                }
            }
        }

        /// <summary>
        /// Opens the toolbox window of the active designer and binds the matching LD or VD toggle
        /// to its visibility.
        /// </summary>
        private void cbToolWindow_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null)
                {
                    view.toolboxWindow.Open();
                    BindingFactory.Bind("Visibility", view.toolboxWindow, this.cbToolWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.toolboxWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.toolboxWindow);
                    }
                    if (view.toolboxWindow.ParentGroup != null)
                    {
                        view.toolboxWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
            else if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.toolboxWindow.Open();
                    BindingFactory.Bind("Visibility", view.toolboxWindow, this.cbToolWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.toolboxWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.toolboxWindow);
                    }
                    if (view.toolboxWindow.ParentGroup != null)
                    {
                        view.toolboxWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Closes the active designer's toolbox window only while it is visible.
        /// </summary>
        private void cbToolWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner)
            {
                LogicDesigner.View.LogicDesignerView view = ContentModules.GetInstance().LogicDesigner;
                if (view != null && view.toolboxWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.toolboxWindow.Close();
                }
            }
            else if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null && view.toolboxWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.toolboxWindow.Close();
                }
            }
        }
        #endregion
        #endregion
        #region Visual Designer Ribbon

        #region Visual Designer Windows Menu
        /// <summary>
        /// Grid lines, tooltips and detail info are forwarded to the visual designer's view model,
        /// and only in VisualDesigner mode. In other modes the toggle changes but nothing happens.
        /// </summary>
        private void cbGridLinesVD_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.ConvertedViewModel.ShowGridLines();
                }
            }
        }
        private void cbGridLinesVD_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.ConvertedViewModel.HideGridLines();
                }
            }
        }

        private void cbToolTipVD_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.ConvertedViewModel.ShowPopUps();
                }
            }
        }
        private void cbToolTipVD_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.ConvertedViewModel.HidePopUps();
                }
            }
        }

        private void cbDetailInfoVD_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.ConvertedViewModel.ShowDetailInfo();
                }
            }
        }
        private void cbDetailInfoVD_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.ConvertedViewModel.HideDetailInfo();
                }
            }
        }

        /// <summary>
        /// The view window exists only in the visual designer. It follows the same open, rebind,
        /// re-dock and select-first-tab steps as the logic designer handlers.
        /// </summary>
        private void cbViewWindow_Checked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null)
                {
                    view.viewWindow.Open();
                    BindingFactory.Bind("Visibility", view.viewWindow, this.cbViewWindowVD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new Converter.VisibilityToBoolConverter());
                    if (view.viewWindow.IsFloating)
                    {
                        DockWindow.ReDockWindow.Execute(null, view.viewWindow);
                    }
                    if (view.viewWindow.ParentGroup != null)
                    {
                        view.viewWindow.ParentGroup.SelectedIndex = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Closes the view window only while it is visible and the visual designer is active.
        /// </summary>
        private void cbViewWindow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.VisualDesigner)
            {
                VisualDesignerView view = ContentModules.GetInstance().VisualDesigner;
                if (view != null && view.viewWindow.Visibility == System.Windows.Visibility.Visible)
                {
                    view.viewWindow.Close();
                }
            }
        }
        #endregion
        #region Visual Designer Menu
        /// <summary>
        /// Requires an activated license. It opens a modal sync dialog over every schema the schema
        /// manager holds.
        /// </summary>
        private void ButtonMenuServerSync_Click(object sender, RoutedEventArgs e)
        {
            if (!Globals.IsActivated())
                return;

            Assemble.View.SchemaManager.View.ServerSyncWindow wdw = new Assemble.View.SchemaManager.View.ServerSyncWindow(ContentModules.GetInstance().SchemaManager.ConvertedViewModel.AllSchemas);
            wdw.ShowDialog();
        }

        /// <summary>
        /// Empties the schema manager's list and then reloads schemas, so entries are not listed
        /// twice.
        /// </summary>
        private void ButtonMenuLoadSystems_Click(object sender, RoutedEventArgs e)
        {
            ContentModules.GetInstance().SchemaManager.ClearListItems();
            ContentModules.GetInstance().SchemaManager.ConvertedViewModel.LoadSchemas();
        }
        #endregion
        #endregion

        /// <summary>
        /// A cancelled or closed dialog returns null, which is treated as false and changes
        /// nothing. After a new language is set, every designer item on every logic designer canvas
        /// rebuilds its property controls. Visual designer items are not touched here.
        /// </summary>
        private void Button_ChangeLanguage_Click(object sender, RoutedEventArgs e)
        {
            Assemble.View.Controls.SelectOptionsDialog optsSelect = new Assemble.View.Controls.SelectOptionsDialog(Assemble.View.Globalization.Languages.GetLanguages());
            if (optsSelect.ShowDialog().GetValueOrDefault(false))
            {
                Assemble.View.Globalization.Languages.SetLanguage(optsSelect.SelectedItem.Key);
                this.buttonLanguage.Content = Globals.Language;

                foreach (Assemble.View.LogicDesigner.ViewModel.FunctionBlockCanvas canvas in ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.RssDesignerCanvasList)
                {
                    foreach(Assemble.View.LogicDesigner.Designer.RssDesignerItem item in canvas.DesignerCanvas.Children.OfType<Assemble.View.LogicDesigner.Designer.RssDesignerItem>())
                    {
                        item.CreatePropertyControls();
                    }
                } 
            }
        }

        /// <summary>
        /// Builds an http URI from the button's displayed text and hands it to the shell.
        /// </summary>
        private void wwwLink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"http://" + ((System.Windows.Controls.Button)sender).Content.ToString());
        }

        /// <summary>
        /// Builds a mailto URI from the button's displayed text. mailLink_Click below does the
        /// same.
        /// </summary>
        private void mail2Link_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"mailto:" + ((System.Windows.Controls.Button)sender).Content.ToString());
        }

        private void mailLink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"mailto:" + ((System.Windows.Controls.Button)sender).Content.ToString());
        }

        /// <summary>
        /// The help PDF path is built from the current working directory, not from the executable's
        /// folder.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(Environment.CurrentDirectory + "\\Help\\Dokumentation Assemble.pdf");
        }

        /// <summary>
        /// Applies the new grid spacing to the visual designer, Config and the saved settings in
        /// that order. Example: a value of 10 sets a 10-pixel line distance and saves GridPixel =
        /// 10. An empty input makes Value.Value throw, and the change is then ignored.
        /// </summary>
        private void vdGridSizeInput_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.SetGridLineDistance((ushort)vdGridSizeInput.Value.Value);
                Config.GridPixel = (ushort)vdGridSizeInput.Value.Value;
                Properties.Settings.Default.GridPixel = Config.GridPixel;
                Properties.Settings.Default.Save();
            }
            catch(Exception) { }
        }


        private void buttonRegisterAssemble_Click(object sender, RoutedEventArgs e)
        {
            this.ShowRegistrationWindow();
        }

        /// <summary>
        /// Asks the license validator for a new key, then calls Globals.OnLicenseRefresh. Failures
        /// from either are logged and not shown to the user.
        /// </summary>
        private void ShowRegistrationWindow()
        {
            try
            {
                Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().EnterNewKey();
                Lorralor.Assemble.ViewModel.Common.Globals.OnLicenseRefresh();
            }
            catch(Exception ex)
            {
                Log.Error("Fehler beim Registrieren.", ex);
            }
        }
    }
}
