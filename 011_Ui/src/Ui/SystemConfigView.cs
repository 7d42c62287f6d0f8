/*
 * Lets the user assign selected functions to a main case and numbered sub cases, and prices the
 * resulting system. The host sets Configuration and AppConfig through LoadConfiguration, then
 * calls StartBackgroundImport. A background worker then loads each function's block file from disk
 * and merges it into one new SchemaRss, giving each function its own BUS port address. When the
 * worker finishes, the port counts from that schema feed RecalculateCosts. Drag and drop between
 * case lists, the add and remove buttons, and the option check boxes all regroup functions or
 * reprice, and every cost change is pushed to the main window.
 */
using LANRERO.Generator.Model.BusinessLogic;
using LANRERO.Generator.Model.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Core.Logging;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Logic;

namespace Ui
{
    /// <summary>
    /// Interaktionslogik für SystemConfigView.xaml
    /// </summary>
    public sealed partial class SystemConfigView : UserControl, INotifyPropertyChanged
    {
        #region Members
        private IImport _Loader;
        private IExport _Saver;
        private AppConfig _AppConfig;
        private Configuration _Configuration;
        private SchemaRss _Schema;
        /// <summary>
        /// Port counts per assignable port type; SumInOutList and TotalSumInOut are derived from
        /// it, so it must be non-null before those getters are read.
        /// </summary>
        private AssignablePortCounts _SumInOut;
        private ObservableCollection<SystemCostType> _SystemCostTypes;
        /// <summary>
        /// Set when the left button goes down over a list and read by the mouse-move handler; while
        /// it is null no drag can start.
        /// </summary>
        private Point? dragStartPoint = null;
        #endregion

        #region Properties
        public IImport Loader { get => _Loader; set => _Loader = value; }
        public IExport Saver { get => _Saver; set => _Saver = value; }
        public AppConfig AppConfig
        {
            get { return _AppConfig; }
            set { _AppConfig = value; NotifyPropertyChanged("AppConfig"); }
        }

        /// <summary>
        /// The setter reads Configuration.Costs straight away, so assigning null throws before any
        /// notification is raised.
        /// </summary>
        public Configuration Configuration
        {
            get { return _Configuration; }
            set
            {
                _Configuration = value;
                // The selected cost type's Id is used directly as the list position.
                costTypeListView.SelectedIndex = Configuration.Costs.SelectedSystemCostType.Id;
                NotifyPropertyChanged("Configuration");
            }
        }

        public SchemaRss Schema { get => _Schema; set => _Schema = value; }
        /// <summary>
        /// BUS port address for the next merged function; reset to 1 at the start of each import
        /// and raised by one after each function is added.
        /// </summary>
        private ushort FBAddress;

        public AssignablePortCounts SumInOut
        {
            get { return _SumInOut; }
            set
            {
                _SumInOut = value;
                NotifyPropertyChanged("SumInOut");
            }
        }

        /// <summary>
        /// Snapshot of the per-type counts as a list, for binding; it is not refreshed by itself,
        /// so callers raise its notification after replacing SumInOut.
        /// </summary>
        public List<KeyValuePair<AssignablePortTypes, int>> SumInOutList
        {
            get
            {
                return _SumInOut.Counts.ToList();
            }
        }

        /// <summary>
        /// Sum of all per-type counts; this is the data-point total that RecalculateCosts prices.
        /// </summary>
        public int TotalSumInOut
        {
            get
            {
                return _SumInOut.Counts.Sum(c => c.Value);
            }
        }
        /// <summary>
        /// The first case is the main case, so only the rest count as sub cases; for example three
        /// cases give 2, and no configuration gives 0.
        /// </summary>
        public int SubCasesCount
        {
            get
            {
                if (Configuration == null)
                    return 0;

                return Configuration.CasesFunction.Count - 1;
            }
        }
        public ObservableCollection<SystemCostType> SystemCostTypes { get => _SystemCostTypes; set => _SystemCostTypes = value; }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Konstruktoren und Initialisierung
        /// <summary>
        /// Creates the binary loader and saver used for function block files, and an empty port
        /// count so the derived totals read as zero before any import.
        /// </summary>
        public SystemConfigView()
        {
            Loader = new Lorralor.Assemble.ViewModel.ExportImport.BinaryImport();
            Saver = new Lorralor.Assemble.ViewModel.ExportImport.BinaryExport();
            SumInOut = new AssignablePortCounts();
            SystemCostTypes = new ObservableCollection<SystemCostType>();
            // Adds one cost type for each enum value, in the order Enum.GetValues returns them,
            // passing the enum value as the Id.
            foreach (LANRERO.Generator.Model.Classes.SystemCostTypes item in Enum.GetValues(typeof(LANRERO.Generator.Model.Classes.SystemCostTypes)).Cast<LANRERO.Generator.Model.Classes.SystemCostTypes>())
            {
                SystemCostTypes.Add(new LANRERO.Generator.Model.Classes.SystemCostType((int)item));
            }
            // The data context is set before InitializeComponent so that XAML bindings resolve
            // against this control as they are created.
            this.DataContext = this;
            InitializeComponent();

        }

        /// <summary>
        /// Expects Configuration to be set already, through LoadConfiguration, because every line
        /// here dereferences it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            caseListView.ItemsSource = Configuration.CasesFunction;
            costTypeListView.SelectedIndex = Configuration.Costs.SelectedSystemCostType.Id;
            RebuildCaseGroups();
            // The remove button is only enabled while more than one case exists, so the main case
            // cannot be removed from the UI.
            removeCaseButton.IsEnabled = Configuration.CasesFunction.Count > 1;
        }
        #endregion

        #region Actions
        /// <summary>
        /// Resets every cost line and then prices only when at least one data point exists, so an
        /// empty import leaves all costs at zero. For example, with 20 data points and three cases
        /// that hold functions and have ports, controlling costs 20 times the per-point price, plus
        /// the controller price, plus 2 couplers.
        /// </summary>
        public void RecalculateCosts()
        {
            // Costs

            Configuration.Costs.Controling = 0;
            Configuration.Costs.Cases = 0;
            Configuration.Costs.Schema = 0;
            Configuration.Costs.Corporate = 0;
            Configuration.Costs.Touch = 0;

            // All price lookups are skipped when there are no data points, which also leaves
            // SystemInfo.Prices as it was.
            if (TotalSumInOut > 0)
            {
                var priceTable = Lorralor.Assemble.Licensing.Server.PriceTable.GetPriceTable();
                // Cost type Id 1 selects the industrial price list; every other Id uses the
                // standard prices.
                if (Configuration.Costs.SelectedSystemCostType.Id.Equals(1))
                    Configuration.SystemInfo.Prices = priceTable.IndustrialPrices;
                else
                    Configuration.SystemInfo.Prices = priceTable.StandardPrices;

                // Steuerung
                Configuration.Costs.Controling = TotalSumInOut * Configuration.SystemInfo.Prices.PricePerDataPoint;
                Configuration.Costs.Controling += Configuration.SystemInfo.Prices.PriceController;
                // Couplers are added only when more than one case holds functions. The multiplier
                // counts cases with a positive SumInOut, minus the one that needs no coupler.
                if (Configuration.CasesFunction.Where(c => c.Functions.Count > 0).Count() > 1)
                    Configuration.Costs.Controling += (Configuration.CasesFunction.Where(c => c.SumInOut > 0).Count() - 1) * Configuration.SystemInfo.Prices.PriceCoupler;

                // Schema
                if (Configuration.SystemInfo.WithSchema)
                    Configuration.Costs.Schema = TotalSumInOut * Configuration.SystemInfo.Prices.PriceVisualizationSchemaPerDataPoint;

                // Corportate Desgin
                if (Configuration.SystemInfo.WithCD)
                    Configuration.Costs.Corporate = Configuration.SystemInfo.Prices.PriceVisualizationCorporateDesign;

                // Case
                if (Configuration.SystemInfo.WithCase)
                {
                    // Each case line holds the main casing price, plus one sub casing price for
                    // every extra case with ports, under the same more-than-one-case rule as the
                    // couplers.
                    Configuration.Costs.Cases = Configuration.SystemInfo.Prices.PriceCasingMain;
                    if (Configuration.CasesFunction.Where(c => c.Functions.Count > 0).Count() > 1)
                    {
                        Configuration.Costs.Cases += (Configuration.CasesFunction.Where(c => c.SumInOut > 0).Count() - 1) * Configuration.SystemInfo.Prices.PriceCasingSub;
                    }
                }

                // Display
                if (Configuration.SystemInfo.WithDisplay)
                    Configuration.Costs.Touch +=  Configuration.SystemInfo.Prices.PriceTouchDisplay7Inch;
            }
            // Assumes the application's main window is a MainWindow2. On its third tab the Next
            // button is enabled only once there is at least one data point. The window is then
            // told that the configuration changed.
            MainWindow2 mainWin = (MainWindow2)Application.Current.MainWindow;
            if (mainWin.pageTabs.SelectedIndex == 2)
                mainWin.nextButton.IsEnabled = TotalSumInOut > 0;

            ((MainWindow2)Application.Current.MainWindow).RaiseConfigurationChanged();
            NotifyPropertyChanged("Configuration");
        }

        /// <summary>
        /// Clears the selected producer each time a configuration is loaded.
        /// </summary>
        public void LoadConfiguration(Configuration config, AppConfig appConfig)
        {
            Configuration = config;
            AppConfig = appConfig;
            Configuration.SystemInfo.SelectedProducer = string.Empty;
        }

        /// <summary>
        /// Shows the loading overlay and resets the port counts before the worker starts. The
        /// worker runs DoWork, reports one progress step per function, and on completion recomputes
        /// counts and costs.
        /// </summary>
        public void StartBackgroundImport()
        {
            loadingOverlay.Visibility = Visibility.Visible;
            SumInOut = new AssignablePortCounts();
            progressBar.Value = 0;
            statusText.Text = "loading";
            // Shows how many functions will be imported before the first progress report arrives.
            progressText.Text = "number" + Configuration.SelectedFunctions.Count.ToString();
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            worker.RunWorkerAsync();
        }

        private void lvCasesFunction_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel delta is positive when the wheel turns away from the user, so subtracting it
            // scrolls the surrounding case scroller up. The wheel thus moves the outer scroller
            // even when the pointer is over a nested list.
            caseScroller.ScrollToVerticalOffset(((ScrollViewer)caseScroller).VerticalOffset - e.Delta);
        }
        /// <summary>
        /// Removes the sub case with the highest Id and moves its functions into the first case in
        /// the list. Functions that pointed at the removed case get case 0. Nothing happens while
        /// only one case exists.
        /// </summary>
        private void btnSubCaseRemove_Click(object sender, RoutedEventArgs e)
        {
            if (Configuration.CasesFunction.Count > 1)
            {
                var lastCase = Configuration.CasesFunction.Where(maxCase).First();
                foreach (var function in lastCase.Functions)
                {
                    if (function.Case == lastCase.Id)
                        function.Case = 0;
                    Configuration.CasesFunction[0].Functions.Add(function);
                }
                Configuration.CasesFunction.Remove(lastCase);
                // Only the receiving case's sum is recomputed, because the removed case no longer
                // exists.
                Configuration.CasesFunction[0].SumInOut = Configuration.CasesFunction[0].Functions.Sum(f => f.TotalInOut);

                removeCaseButton.IsEnabled = Configuration.CasesFunction.Count > 1;
                RecalculateCosts();
                NotifyPropertyChanged("Configuration");
                NotifyPropertyChanged("SubCasesCount");

            }
        }

        /// <summary>
        /// New case Id is one above the current maximum; for example, with Ids 0, 1 and 3 the new
        /// case gets 4. Gaps are never refilled.
        /// </summary>
        private void btnSubCaseAdd_Click(object sender, RoutedEventArgs e)
        {
            Configuration.CasesFunction.Add(new Case((Configuration.CasesFunction.Max(c => c.Id) + 1)));
            removeCaseButton.IsEnabled = Configuration.CasesFunction.Count > 1;
            NotifyPropertyChanged("Configuration");
            NotifyPropertyChanged("SubCasesCount");
        }

        /// <summary>
        /// Reprices on every option change. The four option flags are written back to the shared
        /// app config and saved only when at least one differs, so clicks that change nothing do
        /// not save.
        /// </summary>
        void ChkBoxChanged(object sender, RoutedEventArgs e)
        {
            RecalculateCosts();
            MainWindow2 mainWin = (MainWindow2)Application.Current.MainWindow;
            if (mainWin.AppConfig.WithCase != Configuration.SystemInfo.WithCase ||
                mainWin.AppConfig.WithDisplay != Configuration.SystemInfo.WithDisplay ||
                mainWin.AppConfig.WithCD != Configuration.SystemInfo.WithCD ||
                mainWin.AppConfig.WithSchema != Configuration.SystemInfo.WithSchema)
            {
                mainWin.AppConfig.WithCase = Configuration.SystemInfo.WithCase;
                mainWin.AppConfig.WithDisplay = Configuration.SystemInfo.WithDisplay;
                mainWin.AppConfig.WithCD = Configuration.SystemInfo.WithCD;
                mainWin.AppConfig.WithSchema = Configuration.SystemInfo.WithSchema;
                AppConfigBL.SaveAppConfig(mainWin.AppConfig);
            }
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RebuildCaseGroups();
        }

        private void lvMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Takes the first newly selected item as the cost type, then reprices with the price
            // list it selects.
            Configuration.Costs.SelectedSystemCostType = (SystemCostType)(e.AddedItems as object[])[0];
            RecalculateCosts();

        }

        #region DragAndDrop
        private void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(null);
        }

        private void lvCasesFunction_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // For a move drag, the MoveCursor resource replaces the system cursor. Marking the
            // event handled keeps WPF from resetting the cursor.
            if (e.Effects == DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
                Mouse.OverrideCursor = (Application.Current.Resources["MoveCursor"] as FrameworkElement).Cursor;
            }
            else
            { 
                e.UseDefaultCursors = true;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Starts a drag only while the left button is held and the pointer has moved beyond the
        /// system's minimum drag distance on either axis since the button went down.
        /// </summary>
        void lvCasesFunction_MouseMove(object sender, MouseEventArgs e)
        {
            if (!dragStartPoint.HasValue)
                return;

            // Get the current mouse position
            Point mousePos = e.GetPosition(null);
            Vector diff = this.dragStartPoint.Value - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Get the dragged ListViewItem
                    var item = VisualTreeHelpers.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);

                    // Find the data behind the ListViewItem
                    if (item == null || (item.DataContext.GetType() != typeof(Function)))
                    {
                        Mouse.OverrideCursor = (Application.Current.Resources["NoDragCursor"] as FrameworkElement).Cursor;
                        return;
                    }

                    Function fbItem = (Function)item.DataContext;

                    if (fbItem == null)
                    {
                        Mouse.OverrideCursor = (Application.Current.Resources["NoDragCursor"] as FrameworkElement).Cursor;
                        return;
                    }

                    // Initialize the drag & drop operation
                    DataObject dragData = new DataObject("function", fbItem);
                    // DoDragDrop blocks until the drop ends; the payload is the Function under the
                    // "function" format that the drop handler reads.
                    DragDrop.DoDragDrop(item, dragData, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
        }

        private void Lvl02_DragEnter(object sender, DragEventArgs e)
        {
            // Drags that do not carry a function, or whose event source is not the handling list,
            // show no drop effect.
            if (!e.Data.GetDataPresent("function") || sender != e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Deselects the list item the pointer is leaving, so hover selection does not linger after
        /// a drag passes over it.
        /// </summary>
        public void OnDragLeave(object sender, DragEventArgs e)
        {
            if(sender is ListView)
            {
                var item = VisualTreeHelpers.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if(item != null)
                {
                    item.IsSelected = false;
                }
            }
        }

        public void lvFunctions_Drop(object sender, DragEventArgs e)
        {
            // Hides every border named "drop" in the case list first, so drop markers disappear
            // whether or not the drop is accepted.
            foreach (var item in VisualTreeHelpers.Descendants<Border>(caseListView))
            {
                if (item.Name.Equals("drop"))
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }

            if (e.Data.GetDataPresent("function") && sender == e.Source)
            {
                var fbItem = (Function)e.Data.GetData("function");

                var item = VisualTreeHelpers.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);

                // Find the data behind the ListViewItem
                if (item == null)
                {
                    e.Effects = DragDropEffects.None;
                    Mouse.OverrideCursor = (Application.Current.Resources["NoDragCursor"] as FrameworkElement).Cursor;
                    return;
                }

                // When the hit item is a function row inside a case, the code walks up once more
                // to reach the enclosing case row, whose data context is the target Case.
                if(item.DataContext.GetType() == typeof(Function))
                    item = VisualTreeHelpers.FindAncestor<ListViewItem>(item);

                // Find the data behind the ListViewItem
                if (item == null)
                {
                    e.Effects = DragDropEffects.None;
                    Mouse.OverrideCursor = (Application.Current.Resources["NoDragCursor"] as FrameworkElement).Cursor;
                    return;
                }

                var caseItem = (Case)item.DataContext;
                // A function in case 0 that is the only function there may not be moved out, so
                // the main case never ends up empty through dragging.
                if (fbItem.Case == 0 && Configuration.CasesFunction.Where(c => c.Id == fbItem.Case).First().Functions.Count == 1)
                {
                    e.Effects = DragDropEffects.None;
                    Mouse.OverrideCursor = (Application.Current.Resources["NoDragCursor"] as FrameworkElement).Cursor;
                    return;
                }

                // Dropping a function onto the case it already belongs to is rejected.
                if (fbItem.Case == caseItem.Id)
                {
                    e.Effects = DragDropEffects.None;
                    Mouse.OverrideCursor = (Application.Current.Resources["NoDragCursor"] as FrameworkElement).Cursor;
                    return;
                }

                e.Effects = DragDropEffects.Move;                

                // The source case is found through fbItem.Case, so removing the function and
                // recomputing that case's sum must happen before Case is updated below.
                Configuration.CasesFunction.Where(c => c.Id == fbItem.Case).First().Functions.Remove(fbItem);
                Configuration.CasesFunction.Where(c => c.Id == fbItem.Case).First().SumInOut = Configuration.CasesFunction.Where(c => c.Id == fbItem.Case).First().Functions.Sum(f => f.TotalInOut);

                caseItem.Functions.Add(fbItem);
                caseItem.SumInOut = caseItem.Functions.Sum(f => f.TotalInOut);

                fbItem.Case = caseItem.Id;

                RecalculateCosts();
            }
        }

        
         /// <summary>
         /// Auto-scrolls the case scroller by 50 pixels while the dragged-over element sits within
         /// 100 pixels of its top or within 150 pixels of its bottom. Hits on the scroller itself
         /// or on borders are ignored.
         /// </summary>
         private void listView_DragOver(object sender, DragEventArgs e)
        {
            var originalSource = (FrameworkElement)e.OriginalSource;
            if (originalSource != null && originalSource.GetType() != typeof(ScrollViewer)
                 && originalSource.GetType() != typeof(Border))
            {
                // Transforming the origin of the hovered element into the scroller's coordinates
                // gives its current vertical position inside the visible area.
                Point p = 
                    originalSource.TransformToVisual(((ScrollViewer)caseScroller) as Visual).Transform(new Point(0, 0));
                if (p.Y < 100)
                {
                    caseScroller.ScrollToVerticalOffset(((ScrollViewer)caseScroller).VerticalOffset - 50);
                }
                if (p.Y > caseScroller.ActualHeight - 150)
                {
                    caseScroller.ScrollToVerticalOffset(((ScrollViewer)caseScroller).VerticalOffset + 50);
                }
            }
        }
        
        #endregion

        #region Worker
        /// <summary>
        /// Runs on the UI thread for each ReportProgress call from DoWork. ProgressPercentage
        /// carries the zero-based function index, not a percentage.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Turns the index into a one-based step; for example, index 1 of 4 functions gives
            // step 2 and a bar value of 2*100/4 = 50. Reports only come from inside the import
            // loop, so the count is at least one here.
            int istep = e.ProgressPercentage + 1;
            progressBar.Value = istep * 100 / (Configuration.SelectedFunctions.Count);
            progressText.Text = istep.ToString() + "from" + Configuration.SelectedFunctions.Count.ToString();
            // The user state carries the name of the function being imported.
            statusText.Text = e.UserState.ToString();
        }

        /// <summary>
        /// Regroups functions into cases, hides the overlay, and rebuilds the port counts from the
        /// schema that DoWork built. Costs are then recalculated from those counts.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RebuildCaseGroups();
            loadingOverlay.Visibility = Visibility.Collapsed;
            SumInOut = AssignablePortCounts.GetCount(Schema);
            NotifyPropertyChanged("SumInOutList");
            RecalculateCosts();
        }

        /// <summary>
        /// Builds a new schema holding the configuration's address, a top-level visualization
        /// container, and one merged function block with a BUS port for each selected function.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            #region Create FunctionBlock

            Schema = new SchemaRss();
            Schema.Tags = "Contoso Facility Services; Zallavo";
            Schema.Street = Configuration.SystemInfo.Address.Street;
            Schema.Plz = Configuration.SystemInfo.Address.Postcode;
            Schema.Ort = Configuration.SystemInfo.Address.Place;
            Schema.Country = Configuration.SystemInfo.Address.Country;
            try
            {
                // The geocode lookup runs only when all four address parts are present. Any
                // exception from it is ignored, so the import continues without coordinates.
                if (!string.IsNullOrEmpty(Schema.Street) && !string.IsNullOrEmpty(Schema.Plz) &&
    !string.IsNullOrEmpty(Schema.Ort) && !string.IsNullOrEmpty(Schema.Country))
                {
                    var geoPt = ConvertMfc.GetGeoCodeForAddress(Schema.Street, Schema.Plz,
                        Schema.Ort, Schema.Country);
                    if (geoPt != null)
                    {
                        Schema.Latitude = geoPt.Latitude;
                        Schema.Longitude = geoPt.Longitude;
                    }
                }
            }
            catch (Exception)
            {
            }
            Schema.SchemaType = SchemaTypes.Zallavo;

            Schema.FunctionBlock.Name = Configuration.Name;

            // Starting values for the container resolution, passed by reference, so
            // GetDefaultResolution may replace them.
            int resHeight = 600;
            int resWidth = 1024;
            Schema.GetDefaultResolution(ref resHeight, ref resWidth);
            AddVisualizationBlock(Schema, resWidth, resHeight);
            #endregion


            #region Transmitter
            FBAddress = 1;
            try
            {
                // Functions are merged in list order, so the first selected function gets BUS
                // address 1, the second 2, and so on.
                for (int i = 0; i < Configuration.SelectedFunctions.Count; i++)
                {
                    var ctrl = sender as BackgroundWorker;
                    ctrl.ReportProgress(i, Configuration.SelectedFunctions[i].Name);
                    AddFunction(Schema, Configuration.SelectedFunctions[i]);
                }
            }
            catch (Exception ex)
            {
                // An exception in any function stops the loop; it is logged with the BUS port
                // type, and the remaining functions are not imported.
                Log.Error(
                    string.Format(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(
                        "WinFrameMfc.AssistenceProcomMfc.PortError"), 
                        PortTypes.BUS, string.Empty),
                    ex);
            }
            finally
            {
                // Runs on the worker thread even after a failure, so bindings see whatever part of
                // the schema was built.
                NotifyPropertyChanged("Schema");
                NotifyPropertyChanged("Configuration");
                NotifyPropertyChanged("SubCasesCount");
                NotifyPropertyChanged("SumInOut");
                NotifyPropertyChanged("SumInOutList");
                NotifyPropertyChanged("TotalSumInOut");
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Adds one container visualization block to the schema's root function block, visible on
        /// every target, with the given resolution. It records the root block's Guid as the block's
        /// origin.
        /// </summary>
        private void AddVisualizationBlock(SchemaRss schema, int? resWidth, int? resHeight)
        {
            VisualizationBlock vsBlock = new HeatingCircuitBlock(schema.FunctionBlock);
            vsBlock.ResolutionHeight = resHeight;
            vsBlock.ResolutionWidth = resWidth;
            vsBlock.OriginalFBID = schema.FunctionBlock.Guid;
            vsBlock.VisiblePC = true;
            vsBlock.VisibleWeb = true;
            vsBlock.VisibleTouch = true;
            vsBlock.VisibleMobil = true;
            vsBlock.Name = "container";
            vsBlock.Position = 0;
            schema.FunctionBlock.VisualizationBlocks.Add(vsBlock);
        }

        /// <summary>
        /// Loads one function's block file, applies its settings and options, and merges it into
        /// the target schema. The function is registered at the current BUS address, and the
        /// function is returned with its port counts and loaded block attached.
        /// </summary>
        private Function AddFunction(SchemaRss schema, Function function)
        {
            Function result;
            string rssFbGuid = null;
            SchemaRss schemaFunction = null;
            string fbName = string.Empty;
            var fbFile = function.FunctionsBlock;
            // Block files are resolved relative to AppConfig.FunctionblockDir, so AppConfig must
            // be set before the import starts.
            var fullPath = System.IO.Path.Combine(AppConfig.FunctionblockDir, fbFile);
            schemaFunction = Loader.OpenFunctionblock(fullPath);
            fbName = function.Name;
            schemaFunction.FunctionBlock.Name = function.Name;
            #region Read in Settings for the Functiongroups
            foreach (var setting in function.Settings)
            {
                // Each setting names a nested block by Guid, a port by address and a connector by
                // Id inside the loaded block. A missing one makes the lookup null and fails the
                // whole import loop.
                var input = schemaFunction.FunctionBlock.FindFBGuid(setting.FBGuid).FindPort(setting.FBAddress);
                var con = input.FindConnector(setting.ConID);
                switch (setting.InputType)
                {
                    case InputTypes.Number:
                        con.Value = setting.Selected;
                        break;
                    case InputTypes.Boolean:
                        // Booleans are stored as numbers: any positive selection becomes 100, and
                        // zero or below becomes 0.
                        con.Value = setting.Selected > 0 ? 100 : 0;
                        break;
                    case InputTypes.String:
                        con.Value = new DoubleN(setting.SelectedString);
                        break;
                    case InputTypes.TimeRange:
                        // Time ranges are applied only when the port is a TimeRangePort; other
                        // port types ignore the setting.
                        if (input is TimeRangePort tPort)
                            tPort.SetTimes(setting.Times);
                        break;
                }
            }
            #endregion

            #region Grafics & Images
            foreach (var img in schemaFunction.Images)
            {
                // Images and vector graphics are merged by key, and the first function to supply a
                // key wins; later duplicates are skipped.
                if (!schema.Images.ContainsKey(img.Key))
                {
                    schema.Images.Add(img.Key, img.Value);
                }
            }
            foreach (var vecImg in schemaFunction.VectorGraphics)
            {
                if (!schema.VectorGraphics.ContainsKey(vecImg.Key))
                {
                    schema.VectorGraphics.Add(vecImg.Key, vecImg.Value);
                }
            }
            #endregion

            // Plugins
            foreach (var plugin in schemaFunction.PluginDllDict)
            {
                // Plugins are merged with the same first-key-wins rule. The source dictionary is
                // then emptied so the plugins are not carried along with the block merged below.
                if (!schema.PluginDllDict.ContainsKey(plugin.Key))
                    schema.PluginDllDict.Add(plugin.Key, plugin.Value);
            }
            schemaFunction.PluginDllDict.Clear();

            #region Optionals
            // The options are converted to their assemble form, and the optional items they name
            // are deleted from the loaded schema before it is merged.
            if (function.Options.Count > 0)
            {
                var options = new List<Lorralor.Assemble.ViewModel.Connect.Option>();
                foreach (var option in function.Options)
                {
                    options.Add(option.ToAssembleOption());
                }
                schemaFunction.DeleteOptionalItems(options);
            }
            #endregion

            #region VisualizationBlocks
            {
                // Visualization blocks, images and vector graphics are detached before the block
                // is merged. The blocks are re-added below with remapped Ids, and images and
                // graphics were already copied above.
                var visualizationBlocks = schemaFunction.FunctionBlock.VisualizationBlocks.ToList();
                schemaFunction.FunctionBlock.VisualizationBlocks.Clear();
                schemaFunction.Images.Clear();
                schemaFunction.VectorGraphics.Clear();
                Dictionary<Guid, Guid> guidDict = new Dictionary<Guid, Guid>();
                // The returned dictionary maps Guids from the loaded block to the Guids they have
                // inside the target schema. It is used below to repoint each visualization block's
                // origin.
                var dict = schema.FunctionBlock.AddFunctionBlock(schemaFunction.FunctionBlock, guidDict);


                rssFbGuid = schemaFunction.FunctionBlock.Guid;
                schema.FunctionBlock.DoModeChanged();
                var blockIdMap = new Dictionary<Guid, Guid>();
                foreach (VisualizationBlock item in visualizationBlocks)
                {
                    item.IsNew = true;
                    item.LoadVersion = schemaFunction.CurrentVersion;

                    // Each visualization block gets a fresh Id. The old Id is kept in OriginalID
                    // and recorded in blockIdMap (old to new) for AddVisualizationBlocks.
                    Guid newVizBlockId = Guid.NewGuid();
                    item.OriginalID = item.ID;

                    blockIdMap.Add(new Guid(item.ID), newVizBlockId);
                    item.ID = newVizBlockId.ToString();

                    // A block with no origin, or whose origin Guid was not remapped by the merge,
                    // is assigned to the merged function block's own Guid.
                    if (string.IsNullOrEmpty(item.OriginalFBID))
                    {
                        item.OriginalFBID = rssFbGuid;
                    }
                    else
                    {
                        var origFbGuid = new Guid(item.OriginalFBID);
                        if (dict.ContainsKey(origFbGuid))
                            item.OriginalFBID = dict[origFbGuid].ToString();
                        else
                            item.OriginalFBID = rssFbGuid;
                    }

                    // Every visualization item of the block gets the function's name as its
                    // placeholder text.
                    foreach (VisualizationItem vizItem in item.VisualizationItems)
                    {
                        if (vizItem != null)
                            vizItem.ZallavoPlaceholderText = fbName;
                    }
                }
                
                int resHeight = 800;
                int resWidth = 1280;
                schema.GetDefaultResolution(ref resHeight, ref resWidth);

                var vizBlock = schema.FunctionBlock.AddVisualizationBlocks(visualizationBlocks, dict, blockIdMap,
                    schemaFunction.DisplayName, string.Empty, false);

                // After the blocks are added, every visualization item in the schema is marked as
                // not new, including items from functions merged earlier.
                foreach (var item in schema.FunctionBlock.VisualizationBlocks)
                {
                    foreach (var viz in item.VisualizationItems)
                    {
                        viz.IsNew = false;
                    }
                }
                // Creates the BUS port at the current address on the root function block and links
                // it to the merged block through SubFunctionBlockGuid.
                PortBase port = PortFactory.CreatePort(PortTypes.BUS, schema.FunctionBlock, FBAddress);
                if (port != null)
                {
                    var fbPort = (FunctionBlockPort)port;
                    fbPort.PortMfc.SubFunctionBlockGuid = rssFbGuid;
                    // A port name already set by the factory is kept; otherwise the port takes the
                    // function's name.
                    if (string.IsNullOrEmpty(fbPort.CustomName))
                        fbPort.CustomName = fbName;
                    // Slave register IDs are assigned to the new port, and the schema's
                    // visualization is flagged as stale.
                    schema.FunctionBlock.SetSlaveRegisterIDs(port);
                    schema.IsVisualizationUpToDate = false;
                    AddPortItem(schema, port, function);
                }
                // The address advances even when no port was created, so addresses stay aligned
                // with the function order.
                FBAddress++;

            }
            #endregion

            // Port counts come from the loaded block as it stands after settings and option
            // deletion were applied.
            function.InOut = AssignablePortCounts.GetCount(schemaFunction.FunctionBlock);
            function.FunctionBlockRss = schemaFunction.FunctionBlock;
            result = function;

            return result;
        }

        /// <summary>
        /// Places a 150 by 100 port tile for the BUS port on the schema canvas. Its Guid key and Z
        /// order come from the port address.
        /// </summary>
        private void AddPortItem(SchemaRss schema, Lorralor.Assemble.ViewModel.Ports.PortBase portBase, Function fbItem)
        {
            PortItem portRSS = new PortItem();
            portRSS.RssID = Guid.NewGuid().ToString();
            portRSS.RssParentID = Guid.Empty.ToString();
            // A function with no positive Left position is placed at x = 50.
            portRSS.Left = fbItem.Left > 0 ? fbItem.Left : 50;
            // Tiles stack vertically by address: address 1 sits at y = 120 and address 3 at y =
            // 340, so tiles 100 high leave a 10-pixel gap.
            portRSS.Top = (portBase.PortMfc.FBAddress * 110) + 10;
            portRSS.Width = 150;
            portRSS.Height = 100;
            portRSS.ZIndex = portBase.PortMfc.FBAddress;
            portRSS.IsGroup = false;
            portRSS.TextboxVisibility = 0;
            portRSS.FBAddress = portBase.PortMfc.FBAddress;
            portRSS.FBGuid = portBase.PortMfc.FunctionBlock.Guid;
            portRSS.PortType = portBase.PortMfc.PortType;
            portRSS.ConfigType = portBase.PortMfc.ConfigType;
            portRSS.SubFBGuid = ((FunctionBlockPort)portBase).PortMfc.SubFunctionBlock.Guid;
            schema.FunctionBlock.PortItems.Add(portRSS.RssID, portRSS);
        }

        /// <summary>
        /// Predicate that is true for the case or cases carrying the highest Id; the maximum is
        /// recomputed on each call.
        /// </summary>
        private bool maxCase(Case c)
        {            
            var id = c.Id;
            return id.Equals(Configuration.CasesFunction.Max(ca => ca.Id));            
        }

        /// <summary>
        /// Rebuilds case membership from scratch: it empties every case, then files each selected
        /// function under the case whose Id matches its Case value. A case is created for any Id
        /// not yet present; for example, a function with Case 2 and only case 0 present adds case
        /// 2.
        /// </summary>
        public void RebuildCaseGroups()
        {
            foreach (var item in Configuration.CasesFunction)
            {
                item.Functions.Clear();
            }

            foreach (var fb in Configuration.SelectedFunctions)
            {
                if (Configuration.CasesFunction.Where(c => c.Id == fb.Case).Count() == 0)
                {
                    Configuration.CasesFunction.Add(new Case(fb.Case));
                }
                Configuration.CasesFunction.Where(c => c.Id == fb.Case).First().Functions.Add(fb);
                // Each case's SumInOut is recomputed after every addition, so after the loop it
                // equals the total ports of its functions. Cases left with no functions keep their
                // previous SumInOut.
                Configuration.CasesFunction.Where(c => c.Id == fb.Case).First().SumInOut = Configuration.CasesFunction.Where(c => c.Id == fb.Case).First().Functions.Sum(f => f.TotalInOut);
            }
            // Costs are recalculated from the regrouped cases before the totals and case count are
            // announced to bindings.
            RecalculateCosts();
            NotifyPropertyChanged("TotalSumInOut");
            NotifyPropertyChanged("Configuration");
            NotifyPropertyChanged("SubCasesCount");
        }
        #endregion
    }
}
