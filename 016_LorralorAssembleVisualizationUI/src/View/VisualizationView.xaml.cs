/*
 * Hosts the main visualization window. It builds the view model, restores the dock layout and
 * opens a schema from the start file, the saved settings or a controller IP, showing one
 * visualization block at a time as a VisualizationPanel in the dock's content area. After each
 * import, panels are created on demand and cached in _panels, and RegisterPorts wires every canvas
 * item so taps and clicks open touch pads, editors, time-range windows or virtual-connection and
 * manual-control popups. The property pane is rebuilt by DisplayFunctionblock and DisplayPort in
 * response to DisplayGlobals events, and each port's expander is cached per mode. Value changes
 * reach the controller through the SendChanges methods, while a file watcher and a ten-second
 * timer trigger ReloadVisualization, which frees all panels and the schema before reopening it.
 */
namespace Lorralor.Assemble.Visualization.UI.View
{
    using DevComponents.WpfDock;
    using DevComponents.WpfEditors;
    using DevComponents.WpfRibbon;
    using Microsoft.Win32;
    using LANRERO.ControllerInitialization.Model.Classes;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.Model.Ports.Futus;
    using Lorralor.Assemble.View.Common;
    using Lorralor.Assemble.View.Common.Converter;
    using Lorralor.Assemble.View.Controls;
    using Lorralor.Assemble.View.Controls.Visualization;
    using Lorralor.Assemble.View.Visualization.Grafics;
    using Lorralor.Assemble.View.Visualization.Grafics.Dynamic;
    using Lorralor.Assemble.View.Visualization.Grafics.Static;
    using Lorralor.Assemble.ViewModel;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Assemble.ViewModel.Communication;
    using Lorralor.Assemble.ViewModel.Visualization;
    using Lorralor.Assemble.Visualization.UI.Classes;
    using Lorralor.Assemble.Visualization.UI.Display;
    using Lorralor.Assemble.Visualization.UI.Globalization;
    using Lorralor.Assemble.Visualization.UI.Properties;
    using Lorralor.Assemble.Visualization.UI.ViewModel;
    using Lorralor.Core.Controls.Wpf;
    using Lorralor.Core.Logging;

    /// <summary>
    ///     Interaktionslogik für VisualizationView.xaml
    /// </summary>
    public partial class VisualizationView : IView, ILogView
    {
        /// <summary>
        /// The view model created in the constructor. ConvertedViewModel casts it directly to
        /// VisualizationViewModel on every access, so assigning a view model of another type
        /// through the ViewModel setter makes every later handler throw.
        /// </summary>
        private ViewModelBase _viewModel;

        /// <summary>
        /// Panels already built for visualization blocks, looked up by block ID when the page
        /// changes. CreatePanel adds only visible blocks. FreeMemory disposes and empties the list,
        /// while ProcessImportedSchema only empties it.
        /// </summary>
        private readonly List<VisualizationPanel> _panels = new List<VisualizationPanel>();

        /// <summary>
        /// Split panel docked at the bottom with a height of 150. It holds the tab group of
        /// connection windows that are opened from connector buttons in expert mode.
        /// </summary>
        private readonly SplitPanel _connectionSplitPanel = new SplitPanel();
        /// <summary>
        /// Holds at most one ConnectionWindow per connector button. conLabel_Click adds and selects
        /// windows, window_Closed removes them, and an imported schema clears the group.
        /// </summary>
        private readonly DockWindowGroup _connectionDockGroup = new DockWindowGroup();

        /// <summary>
        /// The popups are static, so every window of this type shares one instance of each. Each
        /// popup is added to the top-left of a panel's ContentGrid and placed by its Margin.
        /// </summary>
        private static VirtualConnectionControl VirtualConnectionControl = new VirtualConnectionControl { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };

        /// <summary>
        /// Manual-control popup for ControlPort items whose value connector is Bool.
        /// </summary>
        private static ManualControlBool ManualBoolControl = new ManualControlBool { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };

        /// <summary>
        /// Manual-control popup for ControlPort items whose value connector is Int.
        /// </summary>
        private static ManualControlNumeric ManualNumericControl = new ManualControlNumeric { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };

        /// <summary>
        /// Manual-control popup for Switch and MixerLight ports.
        /// </summary>
        private static ManualControlMixer ManualMixerControl = new ManualControlMixer { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };

        /// <summary>
        /// Polls every ten seconds whether the loaded schema reports an available update.
        /// </summary>
        private readonly DispatcherTimer _checkUpdateTimer = new DispatcherTimer();

        /// <summary>
        /// Rotates pages in info-screen mode. Its interval is InfoScreenTime seconds, and it is
        /// started only in OnContentRendered.
        /// </summary>
        private readonly DispatcherTimer _infoScreenTimer = new DispatcherTimer();

        /// <summary>
        /// The window background captured right after InitializeComponent. Normal mode restores it,
        /// because both full-screen and info-screen mode paint the window white.
        /// </summary>
        private Brush _defaultBrush;

        private Panel _modulAssignment;

        /// <summary>
        /// Sizes shared by every property row: labels are 113 wide, and value controls are 120 wide
        /// and 24 high. Connector controls shrink by 18 for each connection icon.
        /// </summary>
        private const int labelWidth = 113;
        private const int controlWidth = 120;
        private const int controlHeight = 24;

        /// <summary>
        /// The popup currently added to a panel's ContentGrid, or null. It is static like the
        /// popups themselves. ClearManualControls removes it from the current panel and resets it
        /// to null.
        /// </summary>
        private static UserControl _control = null;

        /// <summary>
        /// Binary exporter handed to the view model; it is set once, in the constructor.
        /// </summary>
        public IExport Saver { get; private set; }

        /// <summary>
        /// Binary importer handed to the view model together with Saver.
        /// </summary>
        public IImport Loader { get; private set; }

        /// <summary>
        /// Debounce timer for value buttons that are neither switch nor toggle. Each press restarts
        /// the three-second countdown, and the tick sends once.
        /// </summary>
        private readonly DispatcherTimer _valueButtonTimer = new DispatcherTimer();

        /// <summary>
        /// Maps a hover group ID to the canvas items that carry that ID as HoverItemID. These items
        /// start collapsed, and DoHoverClick toggles them when the item whose own ID equals the key
        /// is clicked.
        /// </summary>
        private readonly Dictionary<Guid, List<VisualizationCanvasItem>> _hoverControlList = new Dictionary<Guid, List<VisualizationCanvasItem>>();

        /// <summary>
        /// Static watcher on the saved schema file. StartUpdate replaces it and StopUpdate disposes
        /// it.
        /// </summary>
        private static FileSystemWatcher _visualizationWatcher = null;

        /// <summary>
        /// The order of steps matters. The XAML controls must exist before colour schemes and
        /// bindings are applied. The view model must be assigned before ConvertedViewModel is used
        /// for event subscriptions, DisplayGlobals and the recent-document lists.
        /// </summary>
        public VisualizationView()
        {
            InitializeComponent();

            // Starts maximized. SetScreenView later goes through Normal and back to Maximized
            // after it changes the taskbar.
            this.WindowState = WindowState.Maximized;
            // Remembers the XAML background before either special mode paints the window white.
            this._defaultBrush = Background;

            Config.PrivateConfig.CustomerID = new Guid().ToString();

            // The ribbon and the dock both take LayoutColor from the settings, so they share one
            // tint.
            this.PART_RibbonContent.ChangeColorScheme(eRibbonVisualStyle.Grey2013, Properties.Settings.Default.LayoutColor);
            this.AppDock.ChangeColorScheme(eDockVisualStyle.Office2013, Properties.Settings.Default.LayoutColor);

            // Records whether the taskbar was auto-hiding at start. Full-screen and info-screen
            // modes force auto-hide, and both normal mode and the Closing handler restore this
            // recorded state.
            if (TaskBar.GetTaskbarState() == TaskBar.AppBarStates.AutoHide)
            {
                TaskBar.CurrentState = TaskBar.AppBarStates.AutoHide;
            }
            else
            {
                TaskBar.CurrentState = TaskBar.AppBarStates.AlwaysOnTop;
            }

            // The exporter and importer are created first because the view model's constructor
            // receives them.
            this.Saver = new Lorralor.Assemble.ViewModel.ExportImport.BinaryExport();
            this.Loader = new Lorralor.Assemble.ViewModel.ExportImport.BinaryImport();

            this._viewModel = new VisualizationViewModel(this, this.Loader, this.Saver);

            // Binds the progress bar to the shared background loader; with a null loader nothing
            // is bound.
            this.InitializeBackgroundLoader(Globals.BackgroundLoader);

            // These subscriptions go through the cast view model, so they must follow the
            // assignment above. PropertyChanged drives expert mode and screen mode, and
            // SchemaImported rebuilds the panels.
            this.ConvertedViewModel.PropertyChanged += this.ConvertedViewModel_PropertyChanged;
            this.ConvertedViewModel.SchemaImported += this.ConvertedViewModel_SchemaImported;

            this.DataContext = this._viewModel;

            // Publishes the view model's send methods and the touch pad controls through
            // DisplayGlobals, so controls that hold no reference to this window can send the
            // schema and open the pad.
            DisplayGlobals.SendMethod = this.ConvertedViewModel.SendSchema;
            DisplayGlobals.SendSilentMethod = this.ConvertedViewModel.SendSchemaSilent;
            DisplayGlobals.TouchPad = this.touchPad;
            DisplayGlobals.TouchPadGrid = this.touchGrid;

            // Three-second debounce for plain value buttons. Only the ValueChangeClick handler set
            // up in RegisterPorts starts this timer.
            this._valueButtonTimer.Tick += new EventHandler(_valueButtonTimer_Tick);
            this._valueButtonTimer.Interval = TimeSpan.FromSeconds(3);

            // Fills the ribbon's recent-file lists; this needs ConvertedViewModel for its
            // collections.
            this.SetRecentDocuments();

            // Creates the bottom dock area for connection windows. UpdateVisibility is called
            // again whenever items are added to the group or cleared from it.
            this._connectionSplitPanel.Children.Add(this._connectionDockGroup);
            DockSite.SetDock(this._connectionSplitPanel, Dock.Bottom);
            DockSite.SetDockSize(this._connectionSplitPanel, 150);
            this.AppDock.SplitPanels.Add(this._connectionSplitPanel);

            this._connectionDockGroup.UpdateVisibility();

            // The Ctrl+minus shortcut goes back to the last port that was left by following a
            // connection window.
            this.KeyUp += VisualizationView_KeyUp;

            // Update checks run every ten seconds. In addition, DoAutoUpdate may set up a file
            // watcher that reacts to writes to the schema file, and both paths end in
            // ReloadVisualization.
            this._checkUpdateTimer.Interval = new TimeSpan(0, 0, 10);
            this._checkUpdateTimer.Tick += this._checkUpdateTimer_Tick;
            this._checkUpdateTimer.Start();
            this.DoAutoUpdate();

            // Any of the shared popups can ask to close, which removes whichever popup is shown.
            // The Closing handler detaches these handlers again, because the static popups would
            // otherwise keep referencing this window.
            ManualBoolControl.CloseMe += ManualControl_CloseMe;
            ManualNumericControl.CloseMe += ManualControl_CloseMe;
            ManualMixerControl.CloseMe += ManualControl_CloseMe;
            VirtualConnectionControl.CloseMe += ManualControl_CloseMe;
        }

        /// <summary>
        /// Called by any of the four shared popups through their CloseMe event.
        /// </summary>
        private void ManualControl_CloseMe(object sender, EventArgs e)
        {
            this.ClearManualControls();
        }

        /// <summary>
        /// Reloads only when a schema is loaded, it reports UpdateAvailable, the view model's
        /// UpdateCheck is on and the AutoUpdate setting is true. If any of these is false, the tick
        /// does nothing.
        /// </summary>
        private void _checkUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (this.ConvertedViewModel.VisualizationSchema != null && this.ConvertedViewModel.VisualizationSchema.UpdateAvailable && this.ConvertedViewModel.UpdateCheck && Visualization.UI.Properties.Settings.Default.AutoUpdate)
            {
                this.ReloadVisualization();
            }
        }

        /// <summary>
        /// With true, selects the first ribbon tab and keeps the ribbon content shown. With false,
        /// deselects every tab and lets the ribbon content auto-hide.
        /// </summary>
        private void DisplayMenue(bool display)
        {
            if (display)
            {
                this.PART_RibbonContent.SelectedIndex = 0;
                this.PART_RibbonContent.AutoHideRibbonContent = false;
            }
            else
            {
                this.PART_RibbonContent.SelectedIndex = -1;
                this.PART_RibbonContent.AutoHideRibbonContent = true;
            }
        }

        private void SetMenuColor()
        {
        }

        /// <summary>
        /// Reacts to two view-model properties, matched by name. IsExpertMode clears the
        /// function-block selection and shows or hides the expert items on every cached panel.
        /// FullScreenModus applies the screen layout again.
        /// </summary>
        private void ConvertedViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpertMode")
            {
                // Clearing the combo first empties the property pane, whose rows differ between
                // expert mode and normal mode.
                this.comboboxFunctionblock.SelectedValue = null;
                this.DoExpertModeChange();
            }

            if (e.PropertyName == "FullScreenModus")
            {
                this.SetScreenView();
            }
        }

        /// <summary>
        /// Applies one of three layouts. The IsInfoScreen setting takes precedence over everything,
        /// then FullScreenModus; otherwise the normal window with ribbon, status bar and dock
        /// windows is shown.
        /// </summary>
        private void SetScreenView()
        {
            if (Visualization.UI.Properties.Settings.Default.IsInfoScreen)
            {
                // Info-screen mode hides all chrome and auto-hides the taskbar. Unlike full
                // screen, it shows no floating option window and keeps the Close command's icon.
                TaskBar.SetTaskbarState(TaskBar.AppBarStates.AutoHide);
                this.PART_RibbonContent.Visibility = Visibility.Collapsed;
                // Passing through Normal before Maximized makes the window maximize anew after the
                // taskbar state change.
                WindowState = WindowState.Normal;
                WindowState = WindowState.Maximized;
                this.StatusBar.Visibility = Visibility.Collapsed;
                // Dock windows are both hidden and switched to auto-hide.
                this.AppDock.GetDockWindows().ForEach(i => i.Visibility = Visibility.Collapsed);
                this.AppDock.GetDockWindows().ForEach(i =>
                                                      {
                                                          i.IsAutoHide = true;
                                                      });

                this.AppDock.Margin = new Thickness(0, 0, 0, 0);

                this.Background = Brushes.White;
                this.BorderBrush = Brushes.White;
            }
            else
            {
                if (this.ConvertedViewModel.FullScreenModus)
                {
                    TaskBar.SetTaskbarState(TaskBar.AppBarStates.AutoHide);

                    // Full screen binds the Close command to the large exit image; the normal
                    // branch binds it back to the small one.
                    RibbonCommandManager.Connect(
                        ApplicationCommands.Close,
                        new ButtonDropDownCommandExtender(
                            Globals.GetResourceValue("Lorralor.Assemble.Toolbar.ExitGeneral"),
                            "/Resources;component/Images/Exit32.png"));

                    this.PART_RibbonContent.Visibility = Visibility.Collapsed;
                    WindowState = WindowState.Normal;
                    WindowState = WindowState.Maximized;
                    this.StatusBar.Visibility = Visibility.Collapsed;
                    this.AppDock.GetDockWindows().ForEach(i => i.Visibility = Visibility.Collapsed);
                    this.AppDock.GetDockWindows().ForEach(i => { i.IsAutoHide = true; });

                    this.AppDock.Margin = new Thickness(0, 0, 0, 0);

                    this.Background = Brushes.White;
                    this.BorderBrush = Brushes.White;

                    // The option window takes its orientation and alignment from the settings. It
                    // is shown first and then placed 10 units inside the chosen edge of the main
                    // window.
                    DisplayGlobals.FullScreenOptions.OptionPanel.Orientation = Visualization.UI.Properties.Settings.Default.FullScreenOrientation;
                    DisplayGlobals.FullScreenOptions.UpdateLayout();
                    DisplayGlobals.FullScreenOptions.Show();

                    // Left places the window 10 from the left edge, Right places it 10 from the
                    // right edge, and any other value centres it with a shift of 10 to the left.
                    // With ActualWidth 1920 and Width 300, Right gives 1610 and centre gives 800.
                    switch (Visualization.UI.Properties.Settings.Default.FullScreenHorizontalAlign)
                    {
                        case HorizontalAlignment.Left:
                            DisplayGlobals.FullScreenOptions.Left = 10;
                            break;
                        case HorizontalAlignment.Right:
                            DisplayGlobals.FullScreenOptions.Left = ActualWidth - 10 - DisplayGlobals.FullScreenOptions.Width;
                            break;
                        default:
                            DisplayGlobals.FullScreenOptions.Left = (ActualWidth / 2) - 10 - (DisplayGlobals.FullScreenOptions.Width / 2);
                            break;
                    }

                    // Vertical placement follows the same rule. With ActualHeight 1080 and Height
                    // 60, Bottom gives 1010 and centre gives 500.
                    switch (Visualization.UI.Properties.Settings.Default.FullScreenVerticalAlign)
                    {
                        case VerticalAlignment.Top:
                            DisplayGlobals.FullScreenOptions.Top = 10;
                            break;
                        case VerticalAlignment.Bottom:
                            DisplayGlobals.FullScreenOptions.Top = ActualHeight - 10 - DisplayGlobals.FullScreenOptions.Height;
                            break;
                        default:
                            DisplayGlobals.FullScreenOptions.Top = (ActualHeight / 2) - 10 - (DisplayGlobals.FullScreenOptions.Height / 2);
                            break;
                    }
                }
                else
                {
                    RibbonCommandManager.Connect(
                        ApplicationCommands.Close,
                        new ButtonDropDownCommandExtender(
                            Globals.GetResourceValue("Lorralor.Assemble.Toolbar.ExitGeneral"),
                            "/Resources;component/Images/Exit.png"));

                    // Normal mode shows the ribbon, status bar and dock windows again and restores
                    // the captured background. It then hides the option window and returns the
                    // taskbar to the state recorded at start.
                    this.PART_RibbonContent.Visibility = Visibility.Visible;

                    this.Background = this._defaultBrush;

                    this.StatusBar.Visibility = Visibility.Visible;
                    this.AppDock.GetDockWindows().ForEach(i => i.Visibility = Visibility.Visible);

                    DisplayGlobals.FullScreenOptions.Hide();
                    TaskBar.SetTaskbarState(TaskBar.CurrentState);
                }
            }

            // Zoom sliders are refreshed last because their visibility depends on the mode just
            // applied.
            this.UpdatePanelZoomVisiblity();
        }

        /// <summary>
        /// Lets every cached panel show or hide its expert-only items; null entries are skipped.
        /// </summary>
        private void DoExpertModeChange()
        {
            foreach (var panel in this._panels)
            {
                if (panel != null)
                {
                    panel.ShowHideExpertItems();
                }
            }
        }

        /// <summary>
        /// Changes only panels whose visualization has both a resolution width and a resolution
        /// height. Their zoom slider is collapsed in full-screen or info-screen mode and visible
        /// otherwise. Panels without a fixed resolution keep whatever slider visibility they had.
        /// </summary>
        private void UpdatePanelZoomVisiblity()
        {
            foreach (var panel in this._panels)
            {
                if (panel != null)
                {
                    if (panel.VisualizationCanvas.Visualization.ResolutionHeight.HasValue)
                    {
                        if (panel.VisualizationCanvas.Visualization.ResolutionWidth.HasValue)
                        {
                            if (this.ConvertedViewModel.FullScreenModus || Settings.Default.IsInfoScreen)
                            {
                                panel.zoomSliderGrid.Visibility = Visibility.Collapsed;
                                continue;
                            }

                            panel.zoomSliderGrid.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks every cached panel to optimize its size, passing true in full-screen or info-screen
        /// mode.
        /// </summary>
        private void UpdatePanelSizes()
        {
            foreach (var panel in this._panels)
            {
                if (panel != null)
                {
                    panel.OptimizeSize(this.ConvertedViewModel.FullScreenModus || Settings.Default.IsInfoScreen);
                }
            }
        }

        /// <summary>
        /// Sets up the log box and attaches both close handlers once the XAML has been initialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.InitializeLogging();

            this.Closed += this.VisualizationView_Closed;
            this.Closing += VisualizationView_Closing;
        }

        /// <summary>
        /// Runs the start-up steps that follow the first render: restore the dock layout, open a
        /// schema, end the splash screen, apply the screen mode and connect.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // A saved layout string that cannot be applied is ignored, and the XAML layout stays
            // in place.
            try
            {
                if (!string.IsNullOrEmpty(Settings.Default.Layout))
                {
                    this.AppDock.Layout = Settings.Default.Layout;
                }
            }
            catch (Exception)
            {
                Console.WriteLine();
            }

            // A start file from Startup.StartFileName takes precedence. If it is named but
            // missing, nothing is opened, and because of the else-if the saved SchemaFileName is
            // not tried either.
            if (!string.IsNullOrEmpty(Startup.StartFileName))
            {
                if (File.Exists(Startup.StartFileName))
                {
                    this.OpenSchema(Startup.StartFileName);
                }
            }
            else if (!string.IsNullOrEmpty(Settings.Default.SchemaFileName) && File.Exists(Settings.Default.SchemaFileName))
            {
                this.OpenSchema(Settings.Default.SchemaFileName);
            }

            try
            {
                // Ends the splash window's dispatcher; any exception from doing so is ignored.
                SplashApp.MySplashWindow.Dispatcher.InvokeShutdown();
            }
            catch (Exception)
            {
            }

            // Restores the full-screen flag from the settings. When the view model reports the
            // change, ConvertedViewModel_PropertyChanged applies SetScreenView.
            this.ConvertedViewModel.FullScreenModus = Settings.Default.Fullscreen;

            // Info-screen mode connects silently if needed and starts page rotation every
            // InfoScreenTime seconds; for example, 30 changes the page every 30 seconds.
            if (Visualization.UI.Properties.Settings.Default.IsInfoScreen)
            {
                if (!this.ConvertedViewModel.IsConnected)
                {
                    this.ConvertedViewModel.ConnectToControllerSilent();
                }

                this._infoScreenTimer.Interval = new TimeSpan(0, 0, Settings.Default.InfoScreenTime);
                this._infoScreenTimer.Tick += this._infoScreenTimer_Tick;
                this._infoScreenTimer.Start();
            }
            else
            {
                // With AutoConnect on, a configured default IP and no saved schema file, the
                // schema is loaded from that controller. If a schema file is saved or no default
                // IP is set, AutoConnect only connects to the controller.
                if (Settings.Default.AutoConnect && string.IsNullOrEmpty(Settings.Default.SchemaFileName) && !string.IsNullOrEmpty(Settings.Default.DefaultIP))
                {
                    this.ConvertedViewModel.OpenSchemaByIP(Settings.Default.DefaultIP, Settings.Default.DefaultPort, Settings.Default.DefaultInterval);
                }
                else
                {
                    if (Settings.Default.AutoConnect)
                    {
                        this.ConvertedViewModel.ConnectToController();
                    }
                }
            }
        }

        /// <summary>
        /// Info-screen rotation. It reconnects silently if the connection dropped, then shows the
        /// next visualization by Position after the one on screen, wrapping around at the end.
        /// </summary>
        private void _infoScreenTimer_Tick(object sender, EventArgs e)
        {
            if (!this.ConvertedViewModel.IsConnected)
            {
                this.ConvertedViewModel.ConnectToControllerSilent();
            }

            // Stays 0 when the content is not a VisualizationPanel, so rotation then starts at the
            // lowest Position above 0.
            int lastPosition = 0;
            var item = this.AppDock.Content as VisualizationPanel;
            if (item != null)
            {
                lastPosition = item.VisualizationCanvas.Visualization.Position;
            }

            if (this.ConvertedViewModel.VisualizationSchema != null)
            {
                var list = new List<Visualizationblock>();
                // Builds a wrapped order: positions above the current one in ascending order, then
                // the remaining ones in ascending order. With positions 1, 2 and 3 and page 2 on
                // screen, the order is 3, 1, 2.
                var bigger = this.ConvertedViewModel.VisualizationSchema.Functionblock.Visualizations.Where(i => i.Position > lastPosition).OrderBy(i => i.Position).ToList();
                var smaller = this.ConvertedViewModel.VisualizationSchema.Functionblock.Visualizations.Where(i => i.Position <= lastPosition).OrderBy(i => i.Position).ToList();

                foreach (var i in bigger)
                {
                    list.Add(i);
                }

                foreach (var i in smaller)
                {
                    list.Add(i);
                }

                // Shows the first block in that order that has a cached panel or yields a new
                // visible panel. Blocks that CreatePanel rejects as invisible are skipped, and if
                // none qualifies the content stays unchanged.
                foreach (var block in list)
                {
                    var panel = this._panels.FirstOrDefault(i => i.VisualizationCanvas.Visualization.ID == block.ID);
                    if (panel == null)
                    {
                        panel = this.CreatePanel(block);
                        if (panel != null)
                        {
                            this.AppDock.Content = panel;
                            break;
                        }
                    }
                    else
                    {
                        this.AppDock.Content = panel;
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///     Event-Handler wenn Fenster geschlossen wird
        /// </summary>
        private void VisualizationView_Closing(object sender, CancelEventArgs e)
        {
            // Detaches the shared popups from this window, closes them, removes any shown popup
            // and stores the dock layout. If any of these steps throws, an empty layout is stored,
            // which OnContentRendered skips on the next start.
            try
            {
                ManualBoolControl.CloseMe -= ManualControl_CloseMe;
                ManualNumericControl.CloseMe -= ManualControl_CloseMe;
                ManualMixerControl.CloseMe -= ManualControl_CloseMe;
                VirtualConnectionControl.CloseMe -= ManualControl_CloseMe;

                ManualBoolControl.Close();
                ManualNumericControl.Close();
                ManualMixerControl.Close();
                VirtualConnectionControl.Close();

                this.ClearManualControls();

                Settings.Default.Layout = this.AppDock.Layout;
            }
            catch (Exception)
            {
                Settings.Default.Layout = string.Empty;
            }

            // Settings are saved in both cases, including the layout just stored.
            Settings.Default.Save();

            // Restore Taskbar
            TaskBar.SetTaskbarState(TaskBar.CurrentState);

            // The DHCP server is stopped last. A failure is only logged, so closing continues.
            try
            {
                this.ConvertedViewModel.DhcpServer.Stop();
            }
            catch (Exception ex)
            {
                Log.Error("Error at dispose Dhcp Server. ", ex);
            }
        }

        /// <summary>
        /// Disconnects from the controller if connected, waits half a second on the UI thread, then
        /// shuts down the whole application, so closing this window ends the program.
        /// </summary>
        private void VisualizationView_Closed(object sender, EventArgs e)
        {
            if (this.ConvertedViewModel.IsConnected)
            {
                this.ConvertedViewModel.DisconnectClient();
            }

            Thread.Sleep(500);

            Application.Current.Shutdown();
        }

        /// <summary>
        /// When the log control is a TextBox, turns it into a read-only scrolling view and routes
        /// all Trace output to it. Any Trace listeners registered earlier are removed.
        /// </summary>
        private void InitializeLogging()
        {
            if (this.LogControl is TextBox)
            {
                var logBox = this.LogControl as TextBox;

                // Caps the log at 5000 characters by keeping the newest text. At 5200 characters,
                // the oldest 200 are dropped.
                logBox.TextChanged += (sender, args) =>
                                  {
                                      if (logBox.Text.Length >= 5000)
                                          logBox.Text = logBox.Text.Substring(logBox.Text.Length - 5000);
                                  };

                logBox.IsReadOnly = true;
                logBox.VerticalAlignment = VerticalAlignment.Stretch;
                logBox.VerticalContentAlignment = VerticalAlignment.Stretch;
                logBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                logBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                Trace.Listeners.Clear();
                Trace.Listeners.Add(new TextBoxTraceListener(logBox));
            }
        }

        /// <summary>
        /// Runs after the window is loaded. It registers ribbon commands, hands the property host
        /// panel to DisplayGlobals, binds the Open command, subscribes to property display events,
        /// seeds the connection fields, binds the ribbon toggles, optionally starts the updater,
        /// and loads schemas last.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RibbonCommands.GetInstance().Initialize();

            DisplayGlobals.Initialize(this.PropertyHostPanel);
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, this.Open_Executed, this.Open_Enabled));

            // StartDisplayPropertiesEvent clears the property pane; DisplayPropertiesEvent fills
            // it for a function block or a single port.
            DisplayGlobals.StartDisplayPropertiesEvent += this.DisplayGlobals_StartDisplayPropertiesEvent;
            DisplayGlobals.DisplayPropertiesEvent += this.DisplayGlobals_DisplayPropertiesEvent;

            // Seeds the view model's connection fields from the default settings.
            // ReloadVisualization reads them back when IsCustom is set.
            this.ConvertedViewModel.IP = Settings.Default.DefaultIP;
            this.ConvertedViewModel.Port = Settings.Default.DefaultPort;
            this.ConvertedViewModel.Interval = Settings.Default.DefaultInterval;

            // The ribbon toggles follow the dock windows' visibility one way, and the Checked
            // handlers bind them again.
            BindingFactory.Bind("Visibility", this.propertyWindow, this.cbPropertyWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new VisibilityToBoolConverter());
            BindingFactory.Bind("Visibility", this.loggingWindow, this.cbLoggingWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new VisibilityToBoolConverter());

            // With AutoUpdates on, starts the updater with a feed chosen by Globals.Layout. The
            // three designs listed each have their own feed, and any other design starts no
            // updater.
            if (Settings.Default.AutoUpdates)
            {
                switch (Globals.Layout)
                {
                    case CorporateDesign.gartelix:
                        Globals.AutoUpdater.Start("https://update.example/visualisierung/5.2/config.xml", string.Empty, false);
                        break;
                    case CorporateDesign.oblerio:
                        Globals.AutoUpdater.Start("https://rss.example/Updates/5.0/wagovisualisierung.xml", string.Empty, false);
                        break;
                    case CorporateDesign.meC:
                        Globals.AutoUpdater.Start("https://rss.example/Updates/5.0/mecvisualisierung.xml", string.Empty, false);
                        break;
                }
            }

            // Schemas are loaded only after DisplayGlobals and the bindings above are in place.
            this.ConvertedViewModel.LoadSchemas();
        }

        /// <summary>
        /// The progress bar value follows Percentage and its visibility follows IsLoading. A null
        /// loader leaves the bar unbound.
        /// </summary>
        public void InitializeBackgroundLoader(IBackgroundLoader loader)
        {
            if (loader != null)
            {
                BindingFactory.Bind("Percentage", loader, this.progressBar, RangeBase.ValueProperty, BindingMode.OneWay);
                BindingFactory.Bind("IsLoading", loader, this.progressBar, VisibilityProperty, BindingMode.OneWay, new BooleanToVisibilityConverter());
            }
        }

        #region Property Editing

        /// <summary>
        /// Clears the combo selection and the property pane before a new display request.
        /// </summary>
        private void DisplayGlobals_StartDisplayPropertiesEvent(object sender, EventArgs e)
        {
            this.ResetHostPanels();
        }

        /// <summary>
        /// Clearing the combo's selection can raise ComboBox_SelectionChanged, which also clears
        /// the host panels when the value becomes null.
        /// </summary>
        private void ResetHostPanels()
        {
            this.comboboxFunctionblock.SelectedValue = null;
            DisplayGlobals.ClearHostPanels();
        }

        /// <summary>
        /// The sender carries the target. An FBAddress of 0 or 0xFFFF shows the whole function
        /// block, and any other address looks up a single port in the schema and shows it expanded.
        /// Any exception is logged, and the pane keeps whatever was added up to that point.
        /// </summary>
        private void DisplayGlobals_DisplayPropertiesEvent(object sender, EventArgs e)
        {
            try
            {
                var identification = (Objectidentification)sender;
                if (identification.FBAddress == 0 || identification.FBAddress == 0xFFFF)
                {
                    this.DisplayFunctionblock(identification.FunctionBlockGuid);
                }
                else
                {
                    var port = this.ConvertedViewModel.VisualizationSchema.FindPort(identification.FunctionBlockGuid, identification.FBAddress);
                    this.DisplayPort(port, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at DisplayGlobals_DisplayPropertiesEvent", ex);
            }
        }

        /// <summary>
        /// Fills the parameter panel for the function block with the given GUID: a name row, enable
        /// and trace toggles in expert mode, and a mode combo when the mode is externally
        /// changeable or in expert mode. Each of the block's ports follows. Nothing is shown in
        /// no-mode or when the GUID matches no block.
        /// </summary>
        private void DisplayFunctionblock(string fbGuid)
        {
            try
            {
                if (this.ConvertedViewModel.IsNoMode)
                {
                    return;
                }

                // Clearing happens after the no-mode check, so in no-mode the pane keeps its
                // current rows.
                DisplayGlobals.ClearHostPanels();

                var fb = this.ConvertedViewModel.VisualizationSchema.FindFunctionblock(fbGuid);

                if (fb == null)
                {
                    return;
                }

                var nameLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.Name"), Width = labelWidth };
                var nameContent = new Label { Content = fb.Name };
                var nameRow = Designer.PropertyRowFactory.GetRow<StackPanel>(nameLabel, nameContent);
                DisplayGlobals.ParameterPanel.Children.Add(nameRow);

                if (this.ConvertedViewModel.IsExpertMode)
                {
                    // The toggles start from the current values but bind two-way to NewFreigabeExt
                    // and NewTrace, so edits go to those properties. The label colours follow
                    // ForeColorExtFreigabe and ForeColorTrace.
                    var freigabeToggle = new ToggleButton { IsThreeState = false, IsChecked = fb.FreigabeExt, Height = controlHeight, Width = controlWidth, VerticalAlignment = VerticalAlignment.Center };
                    freigabeToggle.Style = this.FindResource("ChangeToggle") as Style;
                    BindingFactory.Bind("NewFreigabeExt", fb, freigabeToggle, ToggleButton.IsCheckedProperty, BindingMode.TwoWay);
                    var freigabeNameLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.FreigabeExt"), Width = labelWidth };
                    BindingFactory.Bind("ForeColorExtFreigabe", fb, freigabeNameLabel, Label.ForegroundProperty, BindingMode.OneWay);
                    var freigabeRow = Designer.PropertyRowFactory.GetRow<StackPanel>(freigabeNameLabel, freigabeToggle);
                    DisplayGlobals.ParameterPanel.Children.Add(freigabeRow);

                    var traceToggle = new ToggleButton { IsThreeState = false, IsChecked = fb.Trace, Height = controlHeight, Width = controlWidth, VerticalAlignment = VerticalAlignment.Center };
                    traceToggle.Style = this.FindResource("ChangeToggle") as Style;
                    BindingFactory.Bind("NewTrace", fb, traceToggle, ToggleButton.IsCheckedProperty, BindingMode.TwoWay);
                    var traceNameLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.TraceFunction"), Width = labelWidth };
                    BindingFactory.Bind("ForeColorTrace", fb, traceNameLabel, Label.ForegroundProperty, BindingMode.OneWay);
                    var traceRow = Designer.PropertyRowFactory.GetRow<StackPanel>(traceNameLabel, traceToggle);
                    DisplayGlobals.ParameterPanel.Children.Add(traceRow);
                }

                if (fb.ModeIsExternChangeable || this.ConvertedViewModel.IsExpertMode)
                {
                    // The mode combo starts at ModeKey, offers fb.Modes and writes the chosen mode
                    // to NewModeKey.
                    var cbModes = Designer.PropertyControlFactory.GetValueControl<ComboBox>("typeComboBox", fb.ModeKey, controlWidth, fb.Modes);
                    var nameModes = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.Modus"), Width = labelWidth };
                    BindingFactory.Bind("ForeColorMode", fb, nameModes, Label.ForegroundProperty, BindingMode.OneWay);
                    BindingFactory.Bind("NewModeKey", fb, cbModes, Selector.SelectedValueProperty);
                    var controlRow = Designer.PropertyRowFactory.GetRow<StackPanel>(nameModes, cbModes);
                    DisplayGlobals.ParameterPanel.Children.Add(controlRow);
                }

                // Ports are added with showEmptyNames false, so expanders built on this call start
                // collapsed.
                for (int i = 0; i < fb.Ports.Count; i++)
                {
                    var port = fb.Ports[i];
                    this.DisplayPort(port, false);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at DisplayFunctionblock", ex);
            }
        }

        /// <summary>
        /// Adds a port's expander to the parameter panel. The expander is built only when the port
        /// has none cached for the current mode, using DisplayControlsExpert in expert mode and
        /// DisplayControls otherwise. A cached expander is reused as it is, so changes to the rows
        /// below only show for ports not yet displayed in that mode. Nothing happens in no-mode or
        /// for a null port.
        /// </summary>
        private void DisplayPort(Port port, bool showEmptyNames)
        {
            try
            {
                if (this.ConvertedViewModel.IsNoMode)
                {
                    return;
                }

                if (port == null)
                {
                    return;
                }

                // A new expander is created on each call, but it is stored and used only when the
                // cache for the current mode is empty.
                var expander = new Expander();

                // Because && binds tighter than ||, this reads as either expert mode without an
                // expert cache, or normal mode without a normal cache.
                if (this.ConvertedViewModel.IsExpertMode && port.DisplayControlsExpert == null || (!this.ConvertedViewModel.IsExpertMode && port.DisplayControls == null))
                {
                    // showEmptyNames is true when one port is shown from an event or a connection,
                    // which opens the expander.
                    expander.IsExpanded = showEmptyNames;

                    // With a module attached, the header also shows the port's ModulAssignment in
                    // parentheses.
                    if (port.Modul != null)
                    {
                        expander.Header = port.Name + " (" + port.ModulAssignment + ")";
                    }
                    else
                    {
                        expander.Header = port.Name;
                    }

                    var expanderStack = new StackPanel { Orientation = Orientation.Vertical };
                    expander.Content = expanderStack;

                    if (this.ConvertedViewModel.IsExpertMode)
                    {
                        // In expert mode the rows start with the port type. Meldung ports and
                        // ports without designer types get no type row.
                        if (port.DesignerTypes != null && port.DesignerTypes.Count > 0 && port.PortType != PortTypes.Meldung)
                        {
                            // The type stays a read-only label unless the port is one of the five
                            // listed types and has more than one designer type. A Relais port
                            // therefore always gets a label, while a Dimmer with three designer
                            // types gets the full combo further down.
                            if ((port.PortType != PortTypes.DigitaleEingabe && port.PortType != PortTypes.ImpulsZaehler && port.PortType != PortTypes.Dimmer && port.PortType != PortTypes.Switch && port.PortType != PortTypes.FutusRelais) || port.DesignerTypes.Count <= 1)
                            {
                                // DesignerTypes is indexed by ConfigType, so this label shows the
                                // name of the current type.
                                var typeLabel = Designer.PropertyControlFactory.GetControl<Label>("type", port.DesignerTypes[port.ConfigType]);
                                var typeRow = Designer.PropertyRowFactory.GetRow<StackPanel>("Type", typeLabel);
                                expanderStack.Children.Add(typeRow);
                            }
                            else
                            {
                                // Digital inputs whose ConfigType is not a temperature sensor keep
                                // a read-only type label.
                                if (port.PortType == PortTypes.DigitaleEingabe && !TemperatureUtils.IsTemperatureSensor(port.ConfigType))
                                {
                                    var typeLabel = Designer.PropertyControlFactory.GetControl<Label>("type", port.DesignerTypes[port.ConfigType]);
                                    var typeRow = Designer.PropertyRowFactory.GetRow<StackPanel>("Type", typeLabel);
                                    expanderStack.Children.Add(typeRow);
                                }
                                else
                                {
                                    ComboBox cb = null;
                                    string headerLabel;

                                    // Digital temperature inputs get a measurement-type combo.
                                    // Outside the layout tested in the next branch, only keys 1
                                    // and 2 are offered; in that layout, only the listed
                                    // eDigitalTemperaturType keys.
                                    if (port.PortType == PortTypes.DigitaleEingabe && Globals.Layout != CorporateDesign.oblerio)
                                    {
                                        cb = Designer.PropertyControlFactory.GetValueControl<ComboBox>(
                                            "typeComboBox",
                                            port.ConfigType,
                                            controlWidth,
                                            port.DesignerTypes.Where(i => i.Key == 2 || i.Key == 1));
                                        headerLabel = "Messart";
                                    }
                                    else if (port.PortType == PortTypes.DigitaleEingabe && Globals.Layout == CorporateDesign.oblerio)
                                    {
                                        cb = Designer.PropertyControlFactory.GetValueControl<ComboBox>(
                                            "typeComboBox",
                                            port.ConfigType,
                                            controlWidth,
                                            port.DesignerTypes.Where(i => i.Key == (int)eDigitalTemperaturType.Threewire ||
                                                                          i.Key == (int)eDigitalTemperaturType.D21820Parasitic ||
                                                                          i.Key == (int)eDigitalTemperaturType.D18b20Parasitic ||
                                                                          i.Key == (int)eDigitalTemperaturType.D18s20Parasitic ||
                                                                          i.Key == (int)eDigitalTemperaturType.D22Parasitic ||
                                                                          i.Key == (int)eDigitalTemperaturType.D21820Normal ||
                                                                          i.Key == (int)eDigitalTemperaturType.D18b20Normal ||
                                                                          i.Key == (int)eDigitalTemperaturType.D18s20Normal ||
                                                                          i.Key == (int)eDigitalTemperaturType.D22Normal ||
                                                                          i.Key == (int)eDigitalTemperaturType.DCombiPrParasitic ||
                                                                          i.Key == (int)eDigitalTemperaturType.DCombiPrNormal));
                                        headerLabel = "Messart";
                                    }
                                    else if (port.PortType == PortTypes.FutusRelais || port.PortType == PortTypes.FutusHandSteuerung)
                                    {
                                        cb = Designer.PropertyControlFactory.GetValueControl<ComboBox>("typeComboBox", port.ConfigType, controlWidth, port.DesignerTypes.Where(i => i.Key == 1 || i.Key == 2 || i.Key == 3 || i.Key == 4));
                                        headerLabel = "Konfig";
                                    }
                                    else
                                    {
                                        cb = Designer.PropertyControlFactory.GetValueControl<ComboBox>("typeComboBox", port.ConfigType, controlWidth, port.DesignerTypes);
                                        headerLabel = "Type";
                                    }

                                    if (cb != null)
                                    {
                                        // The label text comes from GetPropertyLabel and its
                                        // colour follows ForeColorConfigType. The combo writes the
                                        // chosen type to NewConfigType.
                                        var cbLabel = new Label() { Content = Globals.GetPropertyLabel(headerLabel), Width = labelWidth };
                                        BindingFactory.Bind("ForeColorConfigType", port, cbLabel, Label.ForegroundProperty, BindingMode.OneWay);
                                        BindingFactory.Bind("NewConfigType", port, cb, Selector.SelectedValueProperty);
                                        var cbRow = Designer.PropertyRowFactory.GetRow<StackPanel>(cbLabel, cb);
                                        expanderStack.Children.Add(cbRow);
                                    }
                                }
                            }
                        }

                        // A mode combo appears only for the three listed port types, when
                        // PortModes is non-empty and the port is not Meldung. It is 2 units
                        // narrower than the other value controls.
                        if (port.PortModes != null && port.PortModes.Count > 0 && port.PortType != PortTypes.Meldung)
                        {
                            if (port.PortType == PortTypes.FutusRelais || port.PortType == PortTypes.FutusHandSteuerung || port.PortType == PortTypes.FutusDimmer)
                            {
                                ComboBox cb = null;

                                cb = Designer.PropertyControlFactory.GetValueControl<ComboBox>("modeComboBox", port.ConfigMode, controlWidth - 2, port.PortModes);
                                string headerLabel = "Mode";

                                if (cb != null)
                                {
                                    var cbLabel = new Label() { Content = Globals.GetPropertyLabel(headerLabel), Width = labelWidth };
                                    BindingFactory.Bind("ForeColorConfigMode", port, cbLabel, Label.ForegroundProperty, BindingMode.OneWay);
                                    BindingFactory.Bind("NewConfigMode", port, cb, Selector.SelectedValueProperty);
                                    var cbRow = Designer.PropertyRowFactory.GetRow<StackPanel>(cbLabel, cb);
                                    expanderStack.Children.Add(cbRow);
                                }
                            }
                        }

                        // Zeige Sendeintervall
                        if (port.HasGetValueInterval)
                        {
                            // The interval input accepts 0 to Int32.MaxValue. FutusElektroZaehler
                            // ports bind it to NewGetValueIntervalHours, and all other ports bind
                            // it to NewGetValueInterval with a label chosen below.
                            var interval = new IntegerInput { Height = controlHeight, Width = controlWidth, VerticalAlignment = VerticalAlignment.Center, MinValue = 0, MaxValue = Int32.MaxValue };
                            Label intervalLabel;

                            if (port.PortType == PortTypes.FutusElektroZaehler)
                            {
                                BindingFactory.Bind("NewGetValueIntervalHours", port, interval, DevComponents.WpfEditors.IntegerInput.ValueProperty, BindingMode.TwoWay);
                                intervalLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.GetValueIntervalHours"), Width = labelWidth };
                            }
                            else
                            {
                                BindingFactory.Bind("NewGetValueInterval", port, interval, DevComponents.WpfEditors.IntegerInput.ValueProperty, BindingMode.TwoWay);
                                // Timer ports, port type 402, and File ports in the oblerio
                                // design or in schema versions above 21 label the interval in
                                // milliseconds. Electricity meters bind to an hourly interval
                                // instead.
                                if (port.PortType == PortTypes.Timer || port.PortType == (PortTypes)402 || (port.PortType == PortTypes.File && (Globals.Layout == CorporateDesign.oblerio || port.Functionblock.Schema.Version > 21)))
                                {
                                    intervalLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.ViewModel.Connectors.IntervalMs"), Width = labelWidth };
                                }
                                else
                                {
                                    intervalLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.GetValueInterval"), Width = labelWidth };
                                }
                            }

                            BindingFactory.Bind("ForeColorGetValueInterval", port, intervalLabel, Label.ForegroundProperty, BindingMode.OneWay);

                            var intervalRow = Designer.PropertyRowFactory.GetRow<StackPanel>(intervalLabel, interval);
                            expanderStack.Children.Add(intervalRow);
                        }

                        // Every expert view of a port ends with enable and trace toggles, bound
                        // like the function block's toggles but with the TracePort label.
                        var freigabeToggle = new ToggleButton { IsThreeState = false, IsChecked = port.FreigabeExt, Height = controlHeight, Width = controlWidth, VerticalAlignment = VerticalAlignment.Center };
                        freigabeToggle.Style = this.FindResource("ChangeToggle") as Style;
                        BindingFactory.Bind("NewFreigabeExt", port, freigabeToggle, ToggleButton.IsCheckedProperty, BindingMode.TwoWay);
                        var freigabeNameLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.FreigabeExt"), Width = labelWidth };
                        BindingFactory.Bind("ForeColorExtFreigabe", port, freigabeNameLabel, Label.ForegroundProperty, BindingMode.OneWay);
                        var freigabeRow = Designer.PropertyRowFactory.GetRow<StackPanel>(freigabeNameLabel, freigabeToggle);
                        expanderStack.Children.Add(freigabeRow);

                        var traceToggle = new ToggleButton { IsThreeState = false, IsChecked = port.Trace, Height = controlHeight, Width = controlWidth, VerticalAlignment = VerticalAlignment.Center };
                        traceToggle.Style = this.FindResource("ChangeToggle") as Style;
                        BindingFactory.Bind("NewTrace", port, traceToggle, ToggleButton.IsCheckedProperty, BindingMode.TwoWay);
                        var traceNameLabel = new Label() { Content = Globals.GetResourceValue("Lorralor.Assemble.Visualization.Properties.TracePort"), Width = labelWidth };
                        BindingFactory.Bind("ForeColorTrace", port, traceNameLabel, Label.ForegroundProperty, BindingMode.OneWay);
                        var traceRow = Designer.PropertyRowFactory.GetRow<StackPanel>(traceNameLabel, traceToggle);
                        expanderStack.Children.Add(traceRow);
                    }

                    // Connector rows follow in both modes. Hidden connectors are skipped, and in
                    // normal mode only externally changeable connectors appear.
                    for (int i = 0; i < port.Connectors.Count; i++)
                    {
                        var connector = port.Connectors[i];
                        if (connector.Hide)
                        {
                            continue;
                        }

                        if (this.ConvertedViewModel.IsExpertMode || connector.IsExternChangeable)
                        {
                            ContentControl label = null;
                            // In expert mode, a connector with any sink or source connection gets
                            // a button label instead of a plain label. The button carries the
                            // connector in Tag and opens its connection window.
                            if (this.ConvertedViewModel.IsExpertMode && connector.SinkConnections.Count + connector.SourceConnections.Count > 0)
                            {
                                label = new Button { Width = labelWidth, VerticalAlignment = VerticalAlignment.Center };
                                var button = (Button)label;
                                button.Content = connector.GetConnectorName();
                                button.Background = Brushes.LightGray;
                                button.BorderBrush = Brushes.White;
                                button.Padding = new Thickness(2, 2.5, 0, 2.5);
                                button.HorizontalContentAlignment = HorizontalAlignment.Left;
                                button.Tag = connector;
                                button.Click += this.conLabel_Click;
                            }
                            else
                            {
                                label = new Label() { Width = labelWidth, VerticalAlignment = VerticalAlignment.Center };
                                ((Label)label).Content = connector.GetConnectorName();
                            }

                            var valuePanel = new StackPanel { Orientation = Orientation.Horizontal };
                            // Each connection direction adds an 18-wide icon beside the value
                            // control, so the control shrinks to keep rows aligned. With
                            // connections in both directions it is 120 minus 36, which is 84 wide.
                            int size = 0;

                            if (connector.SourceConnections.Count > 0)
                            {
                                size += 18;
                            }

                            if (connector.SinkConnections.Count > 0)
                            {
                                size += 18;
                            }

                            Control valueControl = null;
                            // The editor depends on the connector's value type. A type not handled
                            // here leaves valueControl null, and the row then shows only the label
                            // and the icons.
                            switch (connector.ValueType)
                            {
                                case ValueTypes.Bool:
                                    BindingFactory.Bind("ForeColor", connector, label, Label.ForegroundProperty, BindingMode.OneWay);

                                    // Relais ports get an On/Off combo instead of a toggle for
                                    // connectors 12, 14 or 15 when ConfigType is 3, and for
                                    // connector 12 when ConfigType is 2. On maps to the
                                    // connector's MaxValue and Off to its MinValue.
                                    if (port.PortType == PortTypes.Relais)
                                    {
                                        if ((port.ConfigType == 3 && (connector.ConId == 12 || connector.ConId == 14 || connector.ConId == 15))
                                            || (port.ConfigType == 2 && connector.ConId == 12))
                                        {
                                            valueControl = new ComboBox
                                            {
                                                Width = controlWidth - size,
                                                VerticalAlignment = VerticalAlignment.Center
                                            };

                                            var list = new List<KeyValuePair<double, string>>();

                                            list.Add(new KeyValuePair<double, string>(connector.MaxValue, Globals.GetResourceViewModelValue("Ports.Futus.Controls.RelaisPort.ButtonOn", "On")));
                                            list.Add(new KeyValuePair<double, string>(connector.MinValue, Globals.GetResourceViewModelValue("Ports.Futus.Controls.RelaisPort.ButtonOff", "Off")));

                                            ComboBox cb = valueControl as ComboBox;
                                            cb.ItemsSource = list;
                                            cb.SelectedValuePath = "Key";
                                            cb.DisplayMemberPath = "Value";

                                            BindingFactory.Bind("NewValue", connector, cb, Selector.SelectedValueProperty, BindingMode.TwoWay);

                                            // This break leaves the switch, so the toggle below is
                                            // not created.
                                            break;
                                        }
                                    }

                                    // Other Bool connectors use a toggle whose IsChecked is
                                    // converted to and from the numeric NewValue; NullReason
                                    // appears as its tooltip.
                                    valueControl = new ToggleButton
                                    {
                                        Height = controlHeight,
                                        Width = controlWidth - size,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        IsThreeState = false
                                    };

                                    valueControl.Style = this.FindResource("ChangeToggle") as Style;

                                    BindingFactory.Bind("NewValue", connector, valueControl, ToggleButton.IsCheckedProperty, BindingMode.TwoWay, new DoubleToBoolConverter());
                                    BindingFactory.Bind("NullReason", connector, valueControl, FrameworkElement.ToolTipProperty, BindingMode.OneWay);
                                    break;

                                case ValueTypes.Int:
                                    BindingFactory.Bind("ForeColor", connector, label, Label.ForegroundProperty, BindingMode.OneWay);
                                    // Connector 1 of a Time24Switch port is edited as a colour
                                    // converted from its numeric value.
                                    if (port.PortType == PortTypes.Time24Switch && connector.ConId == 1)
                                    {
                                        valueControl = new ColorInput()
                                        {
                                            Height = controlHeight,
                                            Width = controlWidth - size,
                                            VerticalAlignment = VerticalAlignment.Center
                                        };

                                        var ci = valueControl as ColorInput;

                                        BindingFactory.Bind("NewValue", connector, valueControl, ColorInput.ValueProperty, BindingMode.TwoWay, new DoubleToColorConverter());
                                        BindingFactory.Bind("NullReason", connector, valueControl, InputBaseControl.WatermarkTextProperty, BindingMode.OneWay);
                                        BindingFactory.Bind("NullReason", connector, valueControl, FrameworkElement.ToolTipProperty, BindingMode.OneWay);
                                        ci.WatermarkEnabled = true;
                                        break;
                                    }

                                    // Other Int connectors use a numeric input limited to the
                                    // connector's MinValue and MaxValue and formatted for its
                                    // DecimalPlaces. Focusing the input opens the touch pad.
                                    valueControl = new DoubleInput()
                                    {
                                        Height = controlHeight,
                                        Width = controlWidth - size,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        MinValue = connector.MinValue,
                                        MaxValue = connector.MaxValue
                                    };

                                    BindingFactory.Bind("NewValue", connector, valueControl, DoubleInput.ValueProperty, BindingMode.TwoWay);
                                    BindingFactory.Bind("NullReason", connector, valueControl, InputBaseControl.WatermarkTextProperty, BindingMode.OneWay);
                                    BindingFactory.Bind("NullReason", connector, valueControl, FrameworkElement.ToolTipProperty, BindingMode.OneWay);
                                    var dControl = valueControl as DoubleInput;
                                    dControl.DisplayFormat = Designer.PropertyControlFactory.GetDisplayFormatForDecimalPlaces(connector.DecimalPlaces);
                                    dControl.WatermarkEnabled = true;
                                    this.SetFocusEvent(dControl, port, connector);
                                    break;

                                // Time ranges are edited in a separate window. The label colour
                                // follows ForeColorAllConnectors, which is taken from the port
                                // rather than the connector.
                                case ValueTypes.TimeRange:
                                    BindingFactory.Bind("ForeColorAllConnectors", port, label, Label.ForegroundProperty, BindingMode.OneWay);
                                    var showConnector = port.Connectors[1];
                                    valueControl = new Button()
                                    {
                                        Name = "buttonTimeRange",
                                        Content = Globals.GetResourceValue(@"Lorralor.Assemble.View.Controls.TimeRange.Detail"),
                                        Height = controlHeight,
                                        Width = controlWidth - size,
                                    };

                                    (valueControl as Button).Click += (sender, args) => DisplayGlobals.OpenTimeRangeWindow(port, connector);

                                    break;

                                case ValueTypes.String:
                                    BindingFactory.Bind("ForeColor", connector, label, Label.ForegroundProperty, BindingMode.OneWay);
                                    // Strings are limited to the connector's MaxValue cast to int;
                                    // for example, a MaxValue of 32 allows 32 characters.
                                    valueControl = new TextBox
                                    {
                                        Height = controlHeight,
                                        Width = controlWidth - size,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        MaxLength = (int)connector.MaxValue
                                    };

                                    BindingFactory.Bind("NewValueString", connector, valueControl, TextBox.TextProperty, BindingMode.TwoWay);
                                    BindingFactory.Bind("NullReason", connector, valueControl, FrameworkElement.ToolTipProperty, BindingMode.OneWay);
                                    break;
                            }

                            // The icons frame the control: the sink icon comes before it and the
                            // source icon after it.
                            if (connector.SinkConnections.Count > 0)
                            {
                                var sinkImage = new Image();
                                sinkImage.Source = ImageLoader.LoadImage(Project.VisualizationExpert, "/Images/ConnectionE.png");
                                valuePanel.Children.Add(sinkImage);
                            }

                            if (valueControl != null)
                            {
                                valuePanel.Children.Add(valueControl);
                            }

                            if (connector.SourceConnections.Count > 0)
                            {
                                var sourceImage = new Image();
                                sourceImage.Source = ImageLoader.LoadImage(Project.VisualizationExpert, "/Images/ConnectionA.png");
                                valuePanel.Children.Add(sourceImage);
                            }

                            var connectorPanel = Designer.PropertyRowFactory.GetRow<StackPanel>(label, valuePanel);

                            expanderStack.Children.Add(connectorPanel);
                        }
                    }

                    // If a single port was requested but produced no rows, the expander shows only
                    // its header, collapsed.
                    if (expanderStack.Children.Count <= 0)
                    {
                        if (showEmptyNames)
                        {
                            expander.Content = null;
                            expander.IsExpanded = false;
                        }
                    }
                }

                // The expander is cached on the port for each mode. In expert mode, an already
                // cached expander is forced open when showEmptyNames is true; in normal mode the
                // cached expander keeps its state.
                if (this.ConvertedViewModel.IsExpertMode)
                {
                    if (port.DisplayControlsExpert == null)
                    {
                        port.DisplayControlsExpert = expander;
                    }

                    if (showEmptyNames)
                    {
                        port.DisplayControlsExpert.IsExpanded = true;
                    }

                    DisplayGlobals.ParameterPanel.Children.Add(port.DisplayControlsExpert);
                }
                else
                {
                    if (port.DisplayControls == null)
                    {
                        port.DisplayControls = expander;
                    }

                    DisplayGlobals.ParameterPanel.Children.Add(port.DisplayControls);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at DisplayPort", ex);
            }
        }

        /// <summary>
        /// Opens or reselects the connection window for a connector button. The button itself is
        /// stored as the window's Tag, so each button gets at most one window.
        /// </summary>
        private void conLabel_Click(object sender, RoutedEventArgs e)
        {
            Button connectorButton = (Button)sender;

            var window = this._connectionDockGroup.Items.OfType<ConnectionWindow>().FirstOrDefault(i => i.Tag == connectorButton);
            if (window == null)
            {
                var connector = (Connector)connectorButton.Tag;
                var connWindow = new ConnectionWindow(connector.SourceConnections, connector.SinkConnections);
                connWindow.Closed += this.window_Closed;
                connWindow.DisplayConnection += this.window_DisplayConnection;
                connWindow.Header = connector.Port.Name + ": " + connector.GetConnectorName();
                connWindow.Tag = connectorButton;

                this._connectionDockGroup.Items.Add(connWindow);
                this._connectionDockGroup.UpdateVisibility();
                this._connectionDockGroup.SelectedItem = connWindow;
            }
            else
            {
                this._connectionDockGroup.SelectedItem = window;
            }
        }

        /// <summary>
        /// Removes a closed connection window from the bottom dock group.
        /// </summary>
        private void window_Closed(object sender, RoutedEventArgs e)
        {
            this._connectionDockGroup.Items.Remove(sender);
        }

        /// <summary>
        /// Ctrl plus the minus key shows _backPort again, expanded. The key is marked handled even
        /// when there is no port to return to.
        /// </summary>
        private void VisualizationView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemMinus && (Keyboard.Modifiers & ModifierKeys.Control) == (ModifierKeys.Control))
            {
                if (this._backPort != null)
                {
                    this.ResetHostPanels();
                    this.DisplayPort(this._backPort, true);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Set by window_DisplayConnection and read by the Ctrl+minus shortcut; it stays null until
        /// a connection is followed.
        /// </summary>
        private Port _backPort;

        /// <summary>
        /// Follows a connection. It stores connection.Port for the back shortcut, clears the pane
        /// and shows the port found by FBGuid and FBAddress, expanded. If the lookup finds nothing,
        /// the pane stays empty.
        /// </summary>
        private void window_DisplayConnection(object sender, EventArgs e)
        {
            var connection = sender as Connection;
            if (connection != null)
            {
                this._backPort = connection.Port;
                this.ResetHostPanels();
                var port = this.ConvertedViewModel.VisualizationSchema.FindPort(connection.FBGuid, connection.FBAddress);
                if (port != null)
                {
                    this.DisplayPort(port, true);
                }
            }
        }

        /// <summary>
        /// Opens the touch pad for this port and connector each time the numeric input gets focus.
        /// </summary>
        private void SetFocusEvent(InputNumericControl diControl2, Port port, Connector connector)
        {
            diControl2.GotFocus += (sender, args) =>
                                   {
                                       DisplayGlobals.OpenTouchPad(port, connector);
                                   };
        }

        #endregion Property Editing

        #region View

        /// <summary>
        /// Exposes the view model for IView; code in this class reads it through
        /// ConvertedViewModel.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get
            {
                return this._viewModel;
            }

            set
            {
                this._viewModel = value;
            }
        }

        /// <summary>
        /// Typed access used throughout this class. It is a direct cast, performed on every read.
        /// </summary>
        public VisualizationViewModel ConvertedViewModel
        {
            get
            {
                return (VisualizationViewModel)this._viewModel;
            }
        }

        /// <summary>
        /// The log target for ILogView and InitializeLogging is the XAML LoggingBox.
        /// </summary>
        public DependencyObject LogControl
        {
            get
            {
                return this.LoggingBox;
            }
        }

        /// <summary>
        /// The Open command is always enabled.
        /// </summary>
        private void Open_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Imports with an empty file name, then closes the application menu popup.
        /// </summary>
        private void Open_Executed(object sender, RoutedEventArgs e)
        {
            this.OpenSchema(string.Empty);
            this.ApplicationMenue.IsPopupOpen = false;
        }

        /// <summary>
        /// Imports a schema through the view model. Any exception is logged and shown as a
        /// load-error message box, so callers never see it.
        /// </summary>
        public void OpenSchema(string filename)
        {
            try
            {
                this.ConvertedViewModel.ImportSchema(filename);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowThreadSafe(
                    this,
                    Globals.GetResourceValue("Lorralor.Assemble.MessageBox.InvalidFile"),
                    Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.LoadError"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                Log.Error("Error at OpenSchema: ", ex);
            }
        }

        #endregion View

        /// <summary>
        /// Rebuilds the view whenever the view model reports an imported schema.
        /// </summary>
        private void ConvertedViewModel_SchemaImported(object sender)
        {
            this.ProcessImportedSchema();
        }

        /// <summary>
        /// Resets all state tied to the previous schema and shows the first visible visualization
        /// by Position. It also disables items in guest mode, fills the systems menu and hides the
        /// update indicator. Cached panels are only dropped here, not disposed.
        /// </summary>
        private void ProcessImportedSchema()
        {
            this.ClearManualControls();
            this._hoverControlList.Clear();
            // The systems menu and the connection windows belong to the old schema and are
            // emptied.
            this.systemsRootItem.Items.Clear();
            this._connectionDockGroup.Items.Clear();
            this._connectionDockGroup.UpdateVisibility();

            this._panels.Clear();
            // The property grid is enabled once a schema has been imported.
            this.gridProperty.IsEnabled = true;

            // Panels are created lazily: only the first visible block gets a panel now, and the
            // others are built when they are navigated to. If no block is visible, AppDock.Content
            // is not changed.
            foreach (var block in this.ConvertedViewModel.VisualizationSchema.Functionblock.Visualizations.OrderBy(i => i.Position))
            {
                var panel = this.CreatePanel(block);
                if (panel != null)
                {
                    this.AppDock.Content = panel;
                    break;
                }
            }

            // SetControlMode(false) disables the items of every cached panel, which at this point
            // means at most the one panel just created.
            if (this.ConvertedViewModel.GuestModeExist)
            {
                this.SetControlMode(false);
            }

            DisplayGlobals.ClearHostPanels();

            // Each multi-visualization entry becomes a menu item labelled with its name and IP.
            // The entry is stored in Tag for menuItem_Click.
            if (this.ConvertedViewModel.VisualizationConfig != null)
            {
                foreach (var data in this.ConvertedViewModel.VisualizationConfig.Visualizations)
                {
                    var item = new MenuItem();
                    item.Tag = data;
                    item.Header = string.Format(@"{0} - {1}", data.Name, data.IP);
                    item.Height = 60;
                    item.FontSize = 14;
                    item.FontWeight = FontWeights.Normal;
                    item.Click += new RoutedEventHandler(this.menuItem_Click);

                    this.systemsRootItem.Items.Add(item);
                }
            }

            // Hides the update indicator that ReloadVisualization shows.
            this.ConvertedViewModel.UpdateVisibilty = Visibility.Collapsed;
        }

        /// <summary>
        /// Switching to another visualization disconnects first, then opens the selected config
        /// item.
        /// </summary>
        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            this.ConvertedViewModel.DisconnectClient();
            MultiVisualizationConfigItem item = (MultiVisualizationConfigItem)((MenuItem)sender).Tag;
            this.ConvertedViewModel.OpenMultiVisualizationConfigItem(item);
        }

        /// <summary>
        /// Creates a panel for a block that is visible in the current mode: IsControllerVisu checks
        /// VisibleTouch, otherwise IsVisible is checked. A visible panel has its items wired, is
        /// enabled unless the view model is in no-mode, and is cached and returned. An invisible
        /// block yields null. Any popup that is shown is removed first.
        /// </summary>
        private VisualizationPanel CreatePanel(Visualizationblock block)
        {
            if (_control != null)
            {
                this.ClearManualControls();
            }

            if ((Visualization.UI.Properties.Settings.Default.IsControllerVisu && block.VisibleTouch) || (!Visualization.UI.Properties.Settings.Default.IsControllerVisu && block.IsVisible))
            {
                VisualizationPanel newPanel = new VisualizationPanel(block, this.PropertyHostPanel);
                this.RegisterPorts(newPanel);

                if (this.ConvertedViewModel.IsNoMode)
                {
                    this.SetControlMode(false, newPanel);
                }
                else
                {
                    this.SetControlMode(true, newPanel);
                }

                this._panels.Add(newPanel);
                this.UpdatePanelZoomVisiblity();

                return newPanel;
            }

            return null;
        }

        /// <summary>
        /// Wires every canvas item of a new panel. This covers hover grouping, mouse and touch
        /// handlers that close the pad and popups before toggling hover groups, schema registration
        /// and editors for dynamic controls, and handlers for link buttons, value buttons and
        /// direct switches.
        /// </summary>
        private void RegisterPorts(VisualizationPanel panel)
        {
            foreach (var cItem in panel.VisualizationCanvas.Children.OfType<VisualizationCanvasItem>())
            {
                this.SetHoverMode(cItem);
                cItem.PreviewMouseLeftButtonDown += this.cItem_MouseLeftButtonDown;
                // Touch runs the same three steps as cItem_MouseLeftButtonDown.
                cItem.PreviewTouchDown += (sender, e) =>
                                          {
                                              DisplayGlobals.CloseTouchPad();
                                              this.ClearManualControls();
                                              this.DoHoverClick(cItem);
                                          };

                var ctl = cItem.Content as DynamicControl;
                if (ctl != null)
                {
                    // Registers the dynamic control with the current schema, then binds the item's
                    // detail info to the port's Name and ModulAssignment so it follows later
                    // changes.
                    ctl.RegisterToSchema(this.ConvertedViewModel.VisualizationSchema);

                    if (ctl.Port != null)
                    {
                        var nameBinding = new Binding("Name");
                        var modulAssignmentBinding = new Binding("ModulAssignment");

                        nameBinding.Source = ctl.Port;
                        modulAssignmentBinding.Source = ctl.Port;

                        cItem.SetBinding(VisualizationCanvasItem.DetailInfoPortNameProperty, nameBinding);
                        cItem.SetBinding(VisualizationCanvasItem.DetailInfoModulAssignmentProperty, modulAssignmentBinding);
                    }

                    this.SetDoubleClickMethods(ctl);
                }

                var container = cItem.Content as LinkButton;
                if (container != null)
                {
                    // Link buttons switch pages by block ID, reusing a cached panel or creating
                    // one. A password-protected page opens only after its password is entered on
                    // the touch pad, and once accepted a background thread clears the acceptance
                    // after ten minutes. Any exception leaves the current page in place.
                    container.BlockChangeClick += (blockID, args) =>
                    {
                        try
                        {
                            var newPanel = this._panels.FirstOrDefault(i => i.VisualizationCanvas.Visualization.ID == (string)blockID);
                            if (newPanel == null)
                            {
                                var block = this.ConvertedViewModel.VisualizationSchema.Functionblock.Visualizations.FirstOrDefault(i => i.ID == (string)blockID);
                                newPanel = this.CreatePanel(block);
                            }

                            if (newPanel.VisualizationCanvas.Visualization.PasswordProtected && !newPanel.VisualizationCanvas.Visualization.PasswordAccepted)
                            {
                                if (DisplayGlobals.OpenTouchPad(newPanel.VisualizationCanvas.Visualization.Password))
                                {
                                    newPanel.VisualizationCanvas.Visualization.PasswordAccepted = true;
                                    // ResetPassword runs on its own thread, so its ten minutes of
                                    // sleeping do not block the UI.
                                    Thread thread = new Thread(this.ResetPassword);
                                    thread.Start(newPanel.VisualizationCanvas.Visualization);
                                    this.AppDock.Content = newPanel;
                                }
                            }
                            else
                            {
                                this.AppDock.Content = newPanel;
                            }

                            VisualizationPanel.LastTapLocation = null;
                        }
                        catch (Exception ex)
                        {
                        }
                    };

                    // A hyperlink is opened with the system's default handler only when
                    // TryGetWebUri accepts it as an absolute http or https address; anything else
                    // is ignored.
                    container.HyperlinkClick += (url, args) =>
                    {
                        try
                        {
                            Uri hyperlink;
                            if (TryGetWebUri(url as string, out hyperlink))
                            {
                                System.Diagnostics.Process.Start(hyperlink.AbsoluteUri);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    };
                }

                var valueButton = cItem.Content as ValueButton;
                if (valueButton != null)
                {
                    // Switch and toggle value buttons send at once. Other value buttons restart
                    // the three-second timer, so presses at 0, 1 and 2 seconds result in a single
                    // send at 5 seconds.
                    valueButton.ValueChangeClick += (senderbutton, args) =>
                    {
                        try
                        {
                            if (valueButton.IsSwitch ||
                                valueButton.IsToggle)
                            {
                                this.SendChanges();
                            }
                            else
                            {
                                // Stopping and then starting resets the countdown to zero.
                                this._valueButtonTimer.Stop();
                                this._valueButtonTimer.Start();
                            }

                            VisualizationPanel.LastTapLocation = null;
                        }
                        catch (Exception ex)
                        {
                        }
                    };
                }

                var directSwitch = cItem.Content as DirectSwitch;
                if (directSwitch != null)
                {
                    // Direct switches send immediately on every click.
                    directSwitch.Click += (obj, args) =>
                    {
                        this.SendChanges();
                        VisualizationPanel.LastTapLocation = null;
                    };
                }
            }
        }

        /// <summary>
        /// Accepts only non-blank text that, once trimmed, parses as an absolute URI with the http
        /// or https scheme. Relative paths and other schemes such as file or mailto return false;
        /// uri then holds the parsed value, or null if parsing failed.
        /// </summary>
        private static bool TryGetWebUri(string url, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
            {
                return false;
            }

            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Removes the shown popup from the current panel's grid and forgets it. If the popup is
        /// not in that grid, _control stays set. AppDock.Content must be a VisualizationPanel,
        /// because it is cast directly.
        /// </summary>
        private void ClearManualControls()
        {
            if (this.AppDock != null && this.AppDock.Content != null)
            {
                var grid = ((VisualizationPanel)this.AppDock.Content).ContentGrid;
                if (grid != null)
                {
                    if (grid.Children.Contains(_control))
                    {
                        grid.Children.Remove(_control);
                        _control = null;
                    }
                }
            }
        }

        /// <summary>
        /// Waits ten minutes in one-second steps (600 sleeps), stopping early if
        /// Application.Current becomes null. It then clears PasswordAccepted, so the page asks for
        /// the password again.
        /// </summary>
        private void ResetPassword(object block)
        {
            var timeOut = 10;

            for (int i = 0; i < (timeOut * 60); i++)
            {
                Thread.Sleep(1000);

                if (Application.Current == null)
                {
                    break;
                }
            }

            ((Visualizationblock)block).PasswordAccepted = false;
        }

        /// <summary>
        /// A left click on any canvas item closes the touch pad and any popup before toggling hover
        /// groups.
        /// </summary>
        private void cItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DisplayGlobals.CloseTouchPad();
            this.ClearManualControls();

            var item = (VisualizationCanvasItem)sender;
            this.DoHoverClick(item);
        }

        /// <summary>
        /// Only items that are not themselves hover members act as triggers. In the group whose key
        /// equals the clicked item's ID, visible members collapse and hidden members show, unless
        /// they are expert-only outside expert mode. Members of every other group collapse, so at
        /// most one group stays open.
        /// </summary>
        private void DoHoverClick(VisualizationCanvasItem cItem)
        {
            try
            {
                if (cItem != null && cItem.VisualizationItem != null && cItem.VisualizationItem.HoverItemID == Guid.Empty)
                {
                    foreach (var hoverItem in this._hoverControlList)
                    {
                        foreach (var showItem in hoverItem.Value)
                        {
                            if (hoverItem.Key == cItem.VisualizationItem.ID)
                            {
                                if (showItem.Visibility == Visibility.Visible)
                                {
                                    showItem.Visibility = Visibility.Collapsed;
                                }
                                else if (!showItem.VisualizationItem.VisibleExpert || DisplayGlobals.IsExpertMode)
                                {
                                    showItem.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    showItem.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                showItem.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Items with a non-empty HoverItemID start collapsed and are grouped under that ID; items
        /// with an empty ID are left alone.
        /// </summary>
        private void SetHoverMode(VisualizationCanvasItem parent)
        {
            if (parent.VisualizationItem.HoverItemID != Guid.Empty)
            {
                parent.Visibility = Visibility.Collapsed;
                if (!this._hoverControlList.ContainsKey(parent.VisualizationItem.HoverItemID))
                {
                    var newList = new List<VisualizationCanvasItem>();
                    newList.Add(parent);
                    this._hoverControlList.Add(parent.VisualizationItem.HoverItemID, newList);
                }
                else
                {
                    this._hoverControlList[parent.VisualizationItem.HoverItemID].Add(parent);
                }
            }
        }

        /// <summary>
        /// Sends once after the debounce period and stops, so the timer runs again only after the
        /// next press.
        /// </summary>
        private void _valueButtonTimer_Tick(object sender, EventArgs e)
        {
            this.SendChanges();
            this._valueButtonTimer.Stop();
        }

        /// <summary>
        /// Sends the whole schema when connected. It polls CanSendChanges every 50 ms for at most
        /// 5000 ms, which is up to 100 sleeps on the calling thread. If sending never became
        /// possible, nothing is sent and no message appears; an exception shows the
        /// direct-change-delay message.
        /// </summary>
        internal void SendChanges()
        {
            try
            {
                if (!this.ConvertedViewModel.IsConnected)
                {
                    return;
                }

                int maxTime = 5000;
                int waitTime = 50;
                // If CanSendChanges becomes true after 120 ms, three sleeps pass and the send
                // follows at 150 ms.
                while (!this.ConvertedViewModel.CanSendChanges && maxTime > 0)
                {
                    maxTime -= waitTime;
                    Thread.Sleep(waitTime);
                }

                if (this.ConvertedViewModel.CanSendChanges)
                {
                    this.ConvertedViewModel.SendSchema(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DirectChangeDelay"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Uses the same wait as SendChanges, then sends the module assignment.
        /// </summary>
        internal void SendChangesModulAssignment()
        {
            try
            {
                if (!this.ConvertedViewModel.IsConnected)
                {
                    return;
                }

                int maxTime = 5000;
                int waitTime = 50;
                while (!this.ConvertedViewModel.CanSendChanges && maxTime > 0)
                {
                    maxTime -= waitTime;
                    Thread.Sleep(waitTime);
                }

                if (this.ConvertedViewModel.CanSendChanges)
                {
                    this.ConvertedViewModel.SendModulAssignment();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DirectChangeDelay"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Uses the same wait, then sends teach-in or teach-out for the port and returns the view
        /// model's result. It returns false when not connected, when sending never became possible,
        /// or on an exception.
        /// </summary>
        internal bool SendChangesTeachInOut(Port port, bool teachIn)
        {
            try
            {
                if (!this.ConvertedViewModel.IsConnected)
                {
                    return false;
                }

                int maxTime = 5000;
                int waitTime = 50;
                while (!this.ConvertedViewModel.CanSendChanges && maxTime > 0)
                {
                    maxTime -= waitTime;
                    Thread.Sleep(waitTime);
                }

                if (this.ConvertedViewModel.CanSendChanges)
                {
                    return this.ConvertedViewModel.SendTeachInOut(port, teachIn);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DirectChangeDelay"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return false;
        }

        /// <summary>
        /// Uses the same wait, then requests SMI auto-addressing. It returns false under the same
        /// conditions as SendChangesTeachInOut.
        /// </summary>
        internal bool SendChangesSmiAutoAddress()
        {
            try
            {
                if (!this.ConvertedViewModel.IsConnected)
                {
                    return false;
                }

                int maxTime = 5000;
                int waitTime = 50;
                while (!this.ConvertedViewModel.CanSendChanges && maxTime > 0)
                {
                    maxTime -= waitTime;
                    Thread.Sleep(waitTime);
                }

                if (this.ConvertedViewModel.CanSendChanges)
                {
                    return this.ConvertedViewModel.SendSmiAutoAddress();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DirectChangeDelay"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return false;
        }

        /// <summary>
        /// Uses the same wait, then sends the schema through SendSchemaSilent.
        /// </summary>
        internal void SendChangesSilent()
        {
            try
            {
                if (!this.ConvertedViewModel.IsConnected)
                {
                    return;
                }

                int maxTime = 5000;
                int waitTime = 50;
                while (!this.ConvertedViewModel.CanSendChanges && maxTime > 0)
                {
                    maxTime -= waitTime;
                    Thread.Sleep(waitTime);
                }

                if (this.ConvertedViewModel.CanSendChanges)
                {
                    this.ConvertedViewModel.SendSchemaSilent();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DirectChangeDelay"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Uses the same wait, then sends the schema configuration.
        /// </summary>
        internal void SendChangesSchemaConfiguration()
        {
            try
            {
                if (!this.ConvertedViewModel.IsConnected)
                {
                    return;
                }

                int maxTime = 5000;
                int waitTime = 50;
                while (!this.ConvertedViewModel.CanSendChanges && maxTime > 0)
                {
                    maxTime -= waitTime;
                    Thread.Sleep(waitTime);
                }

                if (this.ConvertedViewModel.CanSendChanges)
                {
                    this.ConvertedViewModel.SendSchemaConfiguration();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Globals.GetResourceValue("Lorralor.Assemble.MessageBox.DirectChangeDelay"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #region TouchPad

        /// <summary>
        /// Attaches touch and mouse handlers to a dynamic control's canvas item according to its
        /// content type. Touch handlers capture the device on TouchDown and act only if the touch
        /// is lifted inside the item's bounds, so sliding off cancels; mouse handlers act on the
        /// press. Controls without a value connector, or with a hidden one, get no handlers.
        /// </summary>
        private void SetDoubleClickMethods(DynamicControl ctl)
        {
            var valueConnector = ctl.GetValueConnector();

            // exclude elements without value connector (Optik/Image,...)
            if (valueConnector == null || valueConnector.Hide)
            {
                return;
            }

            GraficsContentTypes type = GraficsContentFactory.GetContentType(ctl);
            // The dynamic control's parent is cast directly to its canvas item.
            var cItem = (VisualizationCanvasItem)ctl.Parent;

            switch (type)
            {
                // Colour pickers always go to DoTimeRangeClick, which acts only for TimeRange
                // ports.
                case GraficsContentTypes.ColorPicker:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         // Bounds are in the item's own coordinates, so a lift at
                                         // (-5, 10) lies outside and does nothing.
                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             this.DoTimeRangeClick(ctl);
                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };

                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 };
                    break;

                // Lists and cascades pick an action in priority order. A FutusDaliControl port
                // opens the text-port editor. A text display opens the time range or the text
                // editor. An externally changeable connector opens the time range or the touch
                // pad. Otherwise a virtual connection is shown outside manual-control mode, or
                // manual control when it is enabled.
                case GraficsContentTypes.UpDownCasc:
                case GraficsContentTypes.List:
                case GraficsContentTypes.ListText:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             var sensor = ctl as SensorValueBoxV3;
                                             if (sensor != null && ctl.Port.PortType == PortTypes.FutusDaliControl)
                                             {
                                                 this.DoTextPortChangeClick(sensor, valueConnector);
                                             }
                                             else if (sensor != null && sensor.IsTextDisplay)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else
                                                 {
                                                     this.DoTextChangeClick(sensor, valueConnector);
                                                 }
                                             }
                                             else if (valueConnector.IsExternChangeable)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else
                                                 {
                                                     this.DoTouchPadClick(ctl, valueConnector);
                                                 }
                                             }
                                             else if (!DisplayGlobals.IsManualControlMode)
                                             {
                                                 this.DoVirtualConnection(ctl);
                                             }
                                             else if (ctl.IsManualControlEnabled)
                                             {
                                                 this.DoManualControl(ctl);
                                             }

                                             // After every tap that ends inside the item, the
                                             // panel's LastTapLocation is reset.
                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };
                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     var sensor = ctl as SensorValueBoxV3;
                                                     if (sensor != null && ctl.Port.PortType == PortTypes.FutusDaliControl)
                                                     {
                                                         this.DoTextPortChangeClick(sensor, valueConnector);
                                                     }
                                                     else if (sensor != null && sensor.IsTextDisplay)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                         }
                                                         else
                                                         {
                                                             this.DoTextChangeClick(sensor, valueConnector);
                                                         }
                                                     }
                                                     else if (valueConnector.IsExternChangeable)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                         }
                                                         else
                                                         {
                                                             this.DoTouchPadClick(ctl, valueConnector);
                                                         }
                                                     }
                                                     else if (!DisplayGlobals.IsManualControlMode)
                                                     {
                                                         this.DoVirtualConnection(ctl);
                                                     }
                                                     else if (ctl.IsManualControlEnabled)
                                                     {
                                                         this.DoManualControl(ctl);
                                                     }
                                                 };
                    break;

                // Value boxes follow the same priority as lists, testing for ValueDisplay instead
                // of SensorValueBoxV3.
                case GraficsContentTypes.ValueBox:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             var dispCtl = ctl as ValueDisplay;
                                             if (dispCtl != null && ctl.Port.PortType == PortTypes.FutusDaliControl)
                                             {
                                                 this.DoTextPortChangeClick(dispCtl, valueConnector);
                                             }
                                             else if (dispCtl != null && dispCtl.IsTextDisplay)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else
                                                 {
                                                     this.DoTextChangeClick(dispCtl, valueConnector);
                                                 }
                                             }
                                             else if (valueConnector.IsExternChangeable)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else
                                                 {
                                                     this.DoTouchPadClick(ctl, valueConnector);
                                                 }
                                             }
                                             else if (!DisplayGlobals.IsManualControlMode)
                                             {
                                                 this.DoVirtualConnection(ctl);
                                             }
                                             else if (ctl.IsManualControlEnabled)
                                             {
                                                 this.DoManualControl(ctl);
                                             }

                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };
                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     var dispCtl = ctl as ValueDisplay;
                                                     if (dispCtl != null && ctl.Port.PortType == PortTypes.FutusDaliControl)
                                                     {
                                                         this.DoTextPortChangeClick(dispCtl, valueConnector);
                                                     }
                                                     else if (dispCtl != null && dispCtl.IsTextDisplay)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                         }
                                                         else
                                                         {
                                                             this.DoTextChangeClick(dispCtl, valueConnector);
                                                         }
                                                     }
                                                     else if (valueConnector.IsExternChangeable)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                         }
                                                         else
                                                         {
                                                             this.DoTouchPadClick(ctl, valueConnector);
                                                         }
                                                     }
                                                     else if (!DisplayGlobals.IsManualControlMode)
                                                     {
                                                         this.DoVirtualConnection(ctl);
                                                     }
                                                     else if (ctl.IsManualControlEnabled)
                                                     {
                                                         this.DoManualControl(ctl);
                                                     }
                                                 };
                    break;

                // Image displays act only when Selectable. TimeRange opens the time range,
                // Time24Switch the colour editor, an image display the image editor, and otherwise
                // the touch pad if the connector is externally changeable.
                case GraficsContentTypes.ImageDisplay:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             var dispCtl = ctl as ImagePresenter;
                                             if (dispCtl != null && dispCtl.Selectable)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                 {
                                                     this.DoColorClick(ctl);
                                                 }
                                                 else if (dispCtl.IsImageDisplay)
                                                 {
                                                     this.DoImageChangeClick(dispCtl, valueConnector);
                                                 }
                                                 else if (valueConnector.IsExternChangeable)
                                                 {
                                                     this.DoTouchPadClick(ctl, valueConnector);
                                                 }
                                             }

                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };

                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     var dispCtl = ctl as ImagePresenter;
                                                     if (dispCtl != null && dispCtl.Selectable)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                         }
                                                         else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                         {
                                                             this.DoColorClick(ctl);
                                                         }
                                                         else if (dispCtl.IsImageDisplay)
                                                         {
                                                             this.DoImageChangeClick(dispCtl, valueConnector);
                                                         }
                                                         else if (valueConnector.IsExternChangeable)
                                                         {
                                                             this.DoTouchPadClick(ctl, valueConnector);
                                                         }
                                                     }
                                                 };
                    break;

                // Vector graphics follow the image-display rules but open the SVG editor instead
                // of the image editor.
                case GraficsContentTypes.VectorGraficDisplay:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             var dispCtl = ctl as SvgPresenter;
                                             if (dispCtl != null && dispCtl.Selectable)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                 {
                                                     this.DoColorClick(ctl);
                                                 }
                                                 else if (dispCtl.IsImageDisplay)
                                                 {
                                                     this.DoSvgChangeClick(dispCtl, valueConnector);
                                                 }
                                                 else if (valueConnector.IsExternChangeable)
                                                 {
                                                     this.DoTouchPadClick(ctl, valueConnector);
                                                 }
                                             }

                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };

                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     var dispCtl = ctl as SvgPresenter;
                                                     if (dispCtl != null && dispCtl.Selectable)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                         }
                                                         else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                         {
                                                             this.DoColorClick(ctl);
                                                         }
                                                         else if (dispCtl.IsImageDisplay)
                                                         {
                                                             this.DoSvgChangeClick(dispCtl, valueConnector);
                                                         }
                                                         else if (valueConnector.IsExternChangeable)
                                                         {
                                                             this.DoTouchPadClick(ctl, valueConnector);
                                                         }
                                                     }
                                                 };
                    break;

                // Selectable areas try the time range and colour editors first. Every area then
                // falls back to a virtual connection outside manual-control mode, or to manual
                // control when it is enabled.
                case GraficsContentTypes.Area:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             var ctlA = ctl as ValueArea;
                                             if (ctlA != null && ctlA.Selectable)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                 {
                                                     this.DoColorClick(ctl);
                                                 }
                                                 else if (!DisplayGlobals.IsManualControlMode)
                                                 {
                                                     this.DoVirtualConnection(ctl);
                                                 }
                                                 else if (ctl.IsManualControlEnabled)
                                                 {
                                                     this.DoManualControl(ctl);
                                                 }
                                             }
                                             else if (!DisplayGlobals.IsManualControlMode)
                                             {
                                                 this.DoVirtualConnection(ctl);
                                             }
                                             else if (ctl.IsManualControlEnabled)
                                             {
                                                 this.DoManualControl(ctl);
                                             }

                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };

                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     var ctlA = ctl as ValueArea;
                                                     if (ctlA != null && ctlA.Selectable)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                             return;
                                                         }
                                                         else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                         {
                                                             this.DoColorClick(ctl);
                                                             return;
                                                         }
                                                         else if (!DisplayGlobals.IsManualControlMode)
                                                         {
                                                             this.DoVirtualConnection(ctl);
                                                             return;
                                                         }
                                                         else if (ctl.IsManualControlEnabled)
                                                         {
                                                             this.DoManualControl(ctl);
                                                             return;
                                                         }
                                                     }
                                                     else
                                                     {
                                                         if (!DisplayGlobals.IsManualControlMode)
                                                         {
                                                             this.DoVirtualConnection(ctl);
                                                             return;
                                                         }
                                                         else if (ctl.IsManualControlEnabled)
                                                         {
                                                             this.DoManualControl(ctl);
                                                             return;
                                                         }
                                                     }
                                                 };
                    break;

                // Polygons only open the time range or colour editors, and only when selectable.
                case GraficsContentTypes.Polygon:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             var dispCtl = ctl as ValuePolygon;
                                             if (dispCtl != null && dispCtl.Selectable)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                 {
                                                     this.DoColorClick(ctl);
                                                 }
                                             }

                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };

                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     var dispCtl = ctl as ValuePolygon;
                                                     if (dispCtl != null && dispCtl.Selectable)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                         }
                                                         else if (ctl.Port.PortType == PortTypes.Time24Switch)
                                                         {
                                                             this.DoColorClick(ctl);
                                                         }
                                                     }
                                                 };
                    break;

                // Gauges and indicators only open the virtual-connection or manual-control popups.
                case GraficsContentTypes.Bar:
                case GraficsContentTypes.Line:
                case GraficsContentTypes.Wirbel:
                case GraficsContentTypes.Tacho:
                case GraficsContentTypes.Tank:
                case GraficsContentTypes.Thermometer:
                case GraficsContentTypes.Lamp:
                case GraficsContentTypes.Fan:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             if (!DisplayGlobals.IsManualControlMode)
                                             {
                                                 this.DoVirtualConnection(ctl);
                                             }
                                             else if (ctl.IsManualControlEnabled)
                                             {
                                                 this.DoManualControl(ctl);
                                             }

                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };
                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     if (!DisplayGlobals.IsManualControlMode)
                                                     {
                                                         this.DoVirtualConnection(ctl);
                                                     }
                                                     else if (ctl.IsManualControlEnabled)
                                                     {
                                                         this.DoManualControl(ctl);
                                                     }
                                                 };
                    break;

                // Signals act only for DigitalSensor controls: the time range first, then a
                // virtual connection or manual control.
                case GraficsContentTypes.Signal:
                    cItem.TouchDown += (sender, e) =>
                                       {
                                           var s = sender as FrameworkElement;
                                           if (s == null)
                                           {
                                               return;
                                           }

                                           s.CaptureTouch(e.TouchDevice);

                                           e.Handled = true;
                                       };

                    cItem.TouchUp += (sender, e) =>
                                     {
                                         var s = sender as FrameworkElement;
                                         if (s == null)
                                         {
                                             return;
                                         }

                                         TouchPoint tp = e.GetTouchPoint(s);

                                         var rect = new Rect(new Point(0, 0), s.RenderSize);

                                         if (rect.Contains(tp.Position))
                                         {
                                             var dispCtl = ctl as DigitalSensor;
                                             if (dispCtl != null)
                                             {
                                                 if (ctl.Port.PortType == PortTypes.TimeRange)
                                                 {
                                                     this.DoTimeRangeClick(ctl);
                                                 }
                                                 else if (!DisplayGlobals.IsManualControlMode)
                                                 {
                                                     this.DoVirtualConnection(ctl);
                                                 }
                                                 else if (ctl.IsManualControlEnabled)
                                                 {
                                                     this.DoManualControl(ctl);
                                                 }
                                             }

                                             VisualizationPanel.LastTapLocation = null;
                                         }

                                         s.ReleaseTouchCapture(e.TouchDevice);

                                         e.Handled = true;
                                     };
                    cItem.MouseLeftButtonDown += (sender, e) =>
                                                 {
                                                     var dispCtl = ctl as DigitalSensor;
                                                     if (dispCtl != null)
                                                     {
                                                         if (ctl.Port.PortType == PortTypes.TimeRange)
                                                         {
                                                             this.DoTimeRangeClick(ctl);
                                                             return;
                                                         }
                                                         else if (!DisplayGlobals.IsManualControlMode)
                                                         {
                                                             this.DoVirtualConnection(ctl);
                                                             return;
                                                         }
                                                         else if (ctl.IsManualControlEnabled)
                                                         {
                                                             this.DoManualControl(ctl);
                                                             return;
                                                         }
                                                     }
                                                 };
                    break;
            }
        }

        /// <summary>
        /// Shows the virtual-connection popup beside the item, but only when connected and when the
        /// value connector names a VirtualConnectionGroup; otherwise nothing happens.
        /// </summary>
        private void DoVirtualConnection(DynamicControl ctl)
        {
            if (!this.ConvertedViewModel.IsConnected)
            {
                return;
            }

            if (ctl != null)
            {
                var connector = ctl.GetValueConnector();
                if (connector != null && !string.IsNullOrEmpty(connector.VirtualConnectionGroup))
                {
                    var grid = ((VisualizationPanel)this.AppDock.Content).ContentGrid;
                    if (grid != null)
                    {
                        var cItem = (VisualizationCanvasItem)ctl.Parent;
                        // The item's top-left corner in grid coordinates. The popup goes 2 units
                        // right of the item, so an item at (300, 120) that is 80 wide gives a
                        // margin of (382, 120).
                        var position = cItem.TransformToAncestor(grid).Transform(new Point(0, 0));

                        var scrollMargin = new Thickness(position.X + cItem.ActualWidth + 2, position.Y, 0, 0);

                        // The connection count below is read after this assignment.
                        VirtualConnectionControl.CurrentDynamicControl = ctl;

                        // For items lower than 400 units, the popup moves up by 220 or 150 in
                        // expert mode and by 170 or 100 otherwise, the larger value applying when
                        // there is more than one connection. For example, Y 500 in expert mode
                        // with two connections gives a top margin of 280.
                        if (position.Y > 400)
                        {
                            if (DisplayGlobals.IsExpertMode)
                            {
                                if (VirtualConnectionControl.VirtualConnections.Count > 1)
                                {
                                    scrollMargin = new Thickness(position.X + cItem.ActualWidth + 2, position.Y - 220, 0, 0);
                                }
                                else
                                {
                                    scrollMargin = new Thickness(position.X + cItem.ActualWidth + 2, position.Y - 150, 0, 0);
                                }
                            }
                            else
                            {
                                if (VirtualConnectionControl.VirtualConnections.Count > 1)
                                {
                                    scrollMargin = new Thickness(position.X + cItem.ActualWidth + 2, position.Y - 170, 0, 0);
                                }
                                else
                                {
                                    scrollMargin = new Thickness(position.X + cItem.ActualWidth + 2, position.Y - 100, 0, 0);
                                }
                            }
                        }

                        _control = VirtualConnectionControl;

                        if (_control != null)
                        {
                            this.ClearManualControls();

                            _control.Margin = scrollMargin;
                            grid.Children.Add(_control);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a manual-control popup for connected users in expert mode. Switch and MixerLight
        /// ports get the mixer popup, and ControlPort ports get the Bool or numeric popup according
        /// to their value type.
        /// </summary>
        private void DoManualControl(DynamicControl ctl)
        {
            if (!this.ConvertedViewModel.IsConnected)
            {
                return;
            }

            if (!this.ConvertedViewModel.IsExpertMode)
            {
                return;
            }

            var grid = ((VisualizationPanel)this.AppDock.Content).ContentGrid;
            if (grid != null)
            {
                var cItem = (VisualizationCanvasItem)ctl.Parent;
                var position = cItem.TransformToAncestor(grid).Transform(new Point(0, 0));

                var scrollMargin = new Thickness(position.X + cItem.ActualWidth + 2, position.Y, 0, 0);

                if (ctl.Port.PortType == PortTypes.Switch || ctl.Port.PortType == PortTypes.MixerLight)
                {
                    ManualMixerControl.CurrentDynamicControl = ctl;

                    _control = ManualMixerControl;
                }
                else if (ctl.Port.BaseType == PortBaseType.ControlPort)
                {
                    if (ctl.GetValueConnector().ValueType == ValueTypes.Bool)
                    {
                        ManualBoolControl.CurrentDynamicControl = ctl;

                        _control = ManualBoolControl;
                    }
                    else if (ctl.GetValueConnector().ValueType == ValueTypes.Int)
                    {
                        ManualNumericControl.CurrentDynamicControl = ctl;

                        _control = ManualNumericControl;
                    }
                }

                // The chosen popup is placed beside the item like the virtual-connection popup,
                // but without the upward shift.
                if (_control != null)
                {
                    this.ClearManualControls();

                    _control.Margin = scrollMargin;
                    grid.Children.Add(_control);
                }
            }
        }

        /// <summary>
        /// Opens the touch pad unless IsNotClickable blocks it; the pad receives the control's
        /// current value connector.
        /// </summary>
        private void DoTouchPadClick(DynamicControl ctl, Connector valueConnector)
        {
            if (this.IsNotClickable(ctl, valueConnector))
            {
                return;
            }
            DisplayGlobals.OpenTouchPad(ctl.Port, ctl.GetValueConnector());
        }

        /// <summary>
        /// The text, text-port, image and SVG variants share this guard and differ only in which
        /// DisplayGlobals editor they open.
        /// </summary>
        private void DoTextChangeClick(SensorValueBoxV3 ctl, Connector valueConnector)
        {
            if (this.IsNotClickable(ctl, valueConnector))
            {
                return;
            }
            DisplayGlobals.OpenTextChange(ctl, ctl.GetValueConnector());
        }

        private void DoTextChangeClick(ValueDisplay ctl, Connector valueConnector)
        {
            if (this.IsNotClickable(ctl, valueConnector))
            {
                return;
            }
            DisplayGlobals.OpenTextChange(ctl, ctl.GetValueConnector());
        }

        private void DoTextPortChangeClick(SensorValueBoxV3 ctl, Connector valueConnector)
        {
            if (this.IsNotClickable(ctl, valueConnector))
            {
                return;
            }
            DisplayGlobals.OpenTextPortChange(ctl, ctl.GetValueConnector());
        }

        private void DoTextPortChangeClick(ValueDisplay ctl, Connector valueConnector)
        {
            if (this.IsNotClickable(ctl, valueConnector))
            {
                return;
            }
            DisplayGlobals.OpenTextPortChange(ctl, ctl.GetValueConnector());
        }

        private void DoImageChangeClick(ImagePresenter ctl, Connector valueConnector)
        {
            if (this.IsNotClickable(ctl, valueConnector))
            {
                return;
            }
            DisplayGlobals.OpenImageChange(ctl, ctl.GetValueConnector());
        }

        private void DoSvgChangeClick(SvgPresenter ctl, Connector valueConnector)
        {
            if (this.IsNotClickable(ctl, valueConnector))
            {
                return;
            }
            DisplayGlobals.OpenSvgChange(ctl, ctl.GetValueConnector());
        }

        /// <summary>
        /// Only TimeRange ports open the window, using the connector with ConId 11. Without that
        /// connector, or when IsNotClickable blocks it, nothing happens.
        /// </summary>
        private void DoTimeRangeClick(DynamicControl ctl)
        {
            if (ctl.Port.PortType == PortTypes.TimeRange)
            {
                var connector = ctl.Port.Connectors.FirstOrDefault(i => i.ConId == 11);
                if (connector == null)
                {
                    return;
                }

                if (this.IsNotClickable(ctl, connector))
                {
                    return;
                }

                DisplayGlobals.OpenTimeRangeWindow(ctl.Port, connector);
            }
        }

        /// <summary>
        /// Time24Switch ports open the colour editor for the connector with ConId 1, under the same
        /// checks.
        /// </summary>
        private void DoColorClick(DynamicControl ctl)
        {
            if (ctl.Port.PortType == PortTypes.Time24Switch)
            {
                var connector = ctl.Port.Connectors.FirstOrDefault(i => i.ConId == 1);
                if (connector == null)
                {
                    return;
                }

                if (this.IsNotClickable(ctl, connector))
                {
                    return;
                }

                DisplayGlobals.OpenColorChange(ctl.Port, connector);
            }
        }

        /// <summary>
        /// Returns false only when the control uses ModusIndexierung with a ModusIndex of -1 and
        /// the user is in expert mode or the connector is externally changeable. Any control with
        /// ModusIndexierung off is blocked, and so is one with ModusIndexierung on and index 2.
        /// </summary>
        private bool IsNotClickable(DynamicControl ctl, Connector connector)
        {
            if ((!this.ConvertedViewModel.IsExpertMode && !connector.IsExternChangeable) || (ctl.ModusIndexierung && ctl.ModusIndex != -1) || !ctl.ModusIndexierung)
            {
                return true;
            }

            return false;
        }

        #endregion TouchPad

        /// <summary>
        /// A null selection or the value none clears the pane; any other value is used as a
        /// function block GUID.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.comboboxFunctionblock.SelectedValue == null || this.comboboxFunctionblock.SelectedValue.ToString() == "none")
                {
                    DisplayGlobals.ClearHostPanels();
                }
                else
                {
                    this.DisplayFunctionblock(this.comboboxFunctionblock.SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at Combobox_SelectionChanged", ex);
            }
        }

        /// <summary>
        /// Sends the whole schema through the parameterless SendSchema overload.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.ConvertedViewModel.SendSchema();
        }

        #region RibbonToggles

        /// <summary>
        /// Opens the property window and binds the toggle to its visibility again. It then re-docks
        /// the window if it was floating and selects index 0 of its group.
        /// </summary>
        private void cbPropertyWindowLD_Checked(object sender, RoutedEventArgs e)
        {
            this.propertyWindow.Open();

            BindingFactory.Bind("Visibility", this.propertyWindow, this.cbPropertyWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new VisibilityToBoolConverter());

            if (this.propertyWindow.IsFloating)
            {
                DockWindow.ReDockWindow.Execute(null, this.propertyWindow);
            }

            if (this.propertyWindow.ParentGroup != null)
            {
                this.propertyWindow.ParentGroup.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Closes the window only while it is visible, so an Unchecked raised after the window is
        /// already hidden does nothing.
        /// </summary>
        private void cbPropertyWindowLD_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.propertyWindow.Visibility == Visibility.Visible)
            {
                this.propertyWindow.Close();
            }
        }

        /// <summary>
        /// Applies the same steps to the logging window.
        /// </summary>
        private void cbLoggingWindowLD_Checked(object sender, RoutedEventArgs e)
        {
            this.loggingWindow.Open();

            BindingFactory.Bind("Visibility", this.loggingWindow, this.cbLoggingWindowLD, ToggleButton.IsCheckedProperty, BindingMode.OneWay, new VisibilityToBoolConverter());

            if (this.loggingWindow.IsFloating)
            {
                DockWindow.ReDockWindow.Execute(null, this.loggingWindow);
            }

            if (this.loggingWindow.ParentGroup != null)
            {
                this.loggingWindow.ParentGroup.SelectedIndex = 0;
            }
        }

        private void cbLoggingWindowLD_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.loggingWindow.Visibility == Visibility.Visible)
            {
                this.loggingWindow.Close();
            }
        }

        #endregion

        #region Settings - Controller

        /// <summary>
        /// Opens the controller search dialog modally; an exception from the dialog is only logged.
        /// If a controller with an IP address was selected, MFHelper.GetIPAddress turns that
        /// address into the view model's IP.
        /// </summary>
        private void buttonSearchCpuModul_Click(object sender, RoutedEventArgs e)
        {
            ControllerInitialization.MainWindow window = new ControllerInitialization.MainWindow(StartUpOption.VisuError);
            window.Title = Globals.GetResourceValue("Lorralor.Assemble.General.Controller");
            try
            {
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error("Error at ScanNetwork Dialog. ", ex);
            }

            if (window.Configuration != null && window.Configuration.SelectedController != null && !string.IsNullOrEmpty(window.Configuration.SelectedController.IpAddress))
            {
                this.ConvertedViewModel.IP = MFHelper.GetIPAddress(window.Configuration.SelectedController.IpAddress);
            }
        }

        #endregion Settings - Controller

        /// <summary>
        /// Expands every expander placed directly in the parameter panel; nested expanders are left
        /// unchanged.
        /// </summary>
        private void buttonExpandAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (Expander expander in DisplayGlobals.ParameterPanel.Children.OfType<Expander>())
            {
                expander.IsExpanded = true;
            }
        }

        /// <summary>
        /// Collapses the expanders placed directly in the parameter panel.
        /// </summary>
        private void buttonCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (Expander expander in DisplayGlobals.ParameterPanel.Children.OfType<Expander>())
            {
                expander.IsExpanded = false;
            }
        }

        #region Ports Netzwerkkonfig

        /// <summary>
        /// Refreshes the list of devices for the network configuration.
        /// </summary>
        private void buttonRefreshPortsNetworkConfig_Click(object sender, RoutedEventArgs e)
        {
            this.ConvertedViewModel.UpdateAvailableDevicesNetworkConfig();
        }

        #endregion Ports Netzwerkkonfig

        /// <summary>
        /// Applies the chosen language only when the dialog returns true, then shows the new
        /// language on the button.
        /// </summary>
        private void Button_ChangeLanguage_Click(object sender, RoutedEventArgs e)
        {
            var controlWindow = new SelectOptionsDialog(Languages.GetLanguages());

            if (controlWindow.ShowDialog() == true)
            {
                Languages.SetLanguage(controlWindow.SelectedItem.Key);
                this.buttonLanguage.Content = Globals.Language;
            }
        }

        /// <summary>
        /// Rebuilds the recent-file and recent-folder lists from the current user's Explorer
        /// history for the .vvs extension. It reads at most 15 values named by index; with 8 values
        /// it reads 0 to 7. Each entry adds the same path to both lists with different icons.
        /// Missing values are skipped, and any failure is logged at debug level, leaving the lists
        /// empty or partly filled.
        /// </summary>
        public void SetRecentDocuments()
        {
            try
            {
                this.ConvertedViewModel.RecentFiles.Clear();
                this.ConvertedViewModel.RecentFolder.Clear();

                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs\.vvs");

                if (key != null)
                {
                    int max = 15;
                    if (key.ValueCount < max)
                    {
                        max = key.ValueCount;
                    }

                    for (int i = 0; i < max; i++)
                    {
                        byte[] recentByte = (byte[])key.GetValue(i.ToString());
                        if (recentByte != null)
                        {
                            this.ConvertedViewModel.RecentFiles.Add(this.GetFileItem(RegTools.ExtractUnicodeStringFromBinary(recentByte), "/Resources;component/Images/Document.png"));
                            this.ConvertedViewModel.RecentFolder.Add(this.GetFileItem(RegTools.ExtractUnicodeStringFromBinary(recentByte), "/Resources;component/Images/OpenExistingPlace.png"));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("No recent documents available yet! (" + e.Message + ")");
            }
        }

        /// <summary>
        /// Splits the path into file name and folder and attaches the most-recently-used command.
        /// </summary>
        private FileItem GetFileItem(string path, string imageSource)
        {
            FileItem newItem = new FileItem
            {
                FileName = Path.GetFileName(path),
                Folder = Path.GetDirectoryName(path),
                ImageSource = imageSource,
                Command = RibbonCommands.MostRecentlyUsed
            };

            return newItem;
        }

        /// <summary>
        /// Opens the on-screen keyboard when touch is activated in the settings; TextBox_LostFocus
        /// closes it under the same condition.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Visualization.UI.Properties.Settings.Default.TouchActivated)
            {
                TouchKeyboard.OpenTouchKeyboard();
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Visualization.UI.Properties.Settings.Default.TouchActivated)
            {
                TouchKeyboard.CloseTouchKeyboard();
            }
        }

        /// <summary>
        /// Enables or disables the items of every cached panel.
        /// </summary>
        public void SetControlMode(bool editable)
        {
            foreach (var panel in this._panels)
            {
                this.SetControlMode(editable, panel);
            }
        }

        /// <summary>
        /// Link buttons are skipped, so page navigation stays available while the other items are
        /// disabled.
        /// </summary>
        public void SetControlMode(bool editable, VisualizationPanel panel)
        {
            if (panel != null)
            {
                foreach (var item in panel.VisualizationCanvas.Children)
                {
                    var ci = item as VisualizationCanvasItem;
                    if (ci != null)
                    {
                        if (ci.Content is LinkButton)
                        {
                            continue;
                        }

                        ci.IsEnabled = editable;
                    }
                }
            }
        }

        #region AutoUpdate

        /// <summary>
        /// Watches the schema file only when one is saved and the AutoUpdate setting is on; in
        /// every other case any existing watcher is removed.
        /// </summary>
        internal void DoAutoUpdate()
        {
            if (string.IsNullOrEmpty(Settings.Default.SchemaFileName))
            {
                this.StopUpdate();
                return;
            }

            if (Visualization.UI.Properties.Settings.Default.AutoUpdate)
            {
                this.StartUpdate();
            }
            else
            {
                this.StopUpdate();
            }
        }

        /// <summary>
        /// Replaces any existing watcher with a new one on the schema file's folder, filtered to
        /// the file's name and to last-write changes. Each write then calls ReloadVisualization.
        /// </summary>
        private void StartUpdate()
        {
            if (_visualizationWatcher != null)
            {
                _visualizationWatcher.Changed -= this._visualizationWatcher_Changed;
                _visualizationWatcher.Created -= this._visualizationWatcher_Created;
                _visualizationWatcher.Dispose();
                _visualizationWatcher = null;
            }

            _visualizationWatcher = new FileSystemWatcher();
            _visualizationWatcher.Path = Path.GetDirectoryName(Settings.Default.SchemaFileName);
            _visualizationWatcher.Filter = Path.GetFileName(Settings.Default.SchemaFileName);
            _visualizationWatcher.EnableRaisingEvents = true;
            _visualizationWatcher.NotifyFilter = NotifyFilters.LastWrite;
            _visualizationWatcher.Changed += this._visualizationWatcher_Changed;
        }

        /// <summary>
        /// Detaches the Changed handler and disposes the watcher.
        /// </summary>
        private void StopUpdate()
        {
            if (_visualizationWatcher != null)
            {
                _visualizationWatcher.Changed -= this._visualizationWatcher_Changed;
                _visualizationWatcher.Dispose();
                _visualizationWatcher = null;
            }
        }

        private void _visualizationWatcher_Created(object sender, FileSystemEventArgs e)
        {
            this.ReloadVisualization();
        }

        private void _visualizationWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            this.ReloadVisualization();
        }

        /// <summary>
        /// Shows the update indicator at Send priority, pauses the calling thread for 500 ms, then
        /// queues the reload. The reload notes the connection state, frees panels and schema, and
        /// reopens by IP when no schema file is saved or from the file otherwise, reconnecting if
        /// it was connected before. Both steps go through the Dispatcher because watcher events
        /// arrive off the UI thread.
        /// </summary>
        internal void ReloadVisualization()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ConvertedViewModel.UpdateVisibilty = Visibility.Visible;
            }), DispatcherPriority.Send);

            Thread.Sleep(500);
            this.Dispatcher.BeginInvoke(new Action(() =>
                                                   {
                                                       try
                                                       {
                                                           var connected = this.ConvertedViewModel.IsConnected;

                                                           this.FreeMemory();

                                                           // Without a saved file, the view model's custom IP
                                                           // takes precedence over the default IP; if neither
                                                           // is set, nothing is reopened.
                                                           if (string.IsNullOrEmpty(Settings.Default.SchemaFileName))
                                                           {
                                                               if (this.ConvertedViewModel.IsCustom && !string.IsNullOrEmpty(this.ConvertedViewModel.IP))
                                                               {
                                                                   this.ConvertedViewModel.OpenSchemaByIP(this.ConvertedViewModel.IP, this.ConvertedViewModel.Port, this.ConvertedViewModel.Interval);
                                                               }
                                                               else if (!string.IsNullOrEmpty(Settings.Default.DefaultIP))
                                                               {
                                                                   this.ConvertedViewModel.OpenSchemaByIP(Settings.Default.DefaultIP, Settings.Default.DefaultPort, Settings.Default.DefaultInterval);
                                                               }
                                                           }
                                                           else
                                                           {
                                                               this.OpenSchema(Settings.Default.SchemaFileName);
                                                           }

                                                           if (connected)
                                                           {
                                                               this.ConvertedViewModel.ConnectToController();
                                                           }
                                                       }
                                                       catch (Exception ex)
                                                       {
                                                           Log.Error("Error at AutoUpdate", ex);
                                                       }
                                                   }));
        }

        /// <summary>
        /// Disposes every cached panel, clears the function blocks, disposes and drops the schema,
        /// clears the property pane, and finally forces a garbage collection.
        /// </summary>
        private void FreeMemory()
        {
            if (this._panels != null)
            {
                foreach (VisualizationPanel panel in this._panels)
                {
                    if (panel != null)
                    {
                        panel.Dispose();
                    }
                }

                this._panels.Clear();
            }

            if (this.ConvertedViewModel != null)
            {
                if (this.ConvertedViewModel.Functionblocks != null)
                {
                    this.ConvertedViewModel.Functionblocks.Clear();
                }

                if (this.ConvertedViewModel.VisualizationSchema != null)
                {
                    this.ConvertedViewModel.VisualizationSchema.Dispose();
                    this.ConvertedViewModel.VisualizationSchema = null;
                }
            }

            DisplayGlobals.ClearHostPanels();
            GC.Collect();
        }

        #endregion AutoUpdate
    }
}
