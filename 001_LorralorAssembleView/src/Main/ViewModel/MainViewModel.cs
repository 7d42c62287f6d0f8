/*
 * Main-window view model that wires application-wide static events to the designer, visualization
 * and schema-manager view models held by the ContentModules singleton. The constructor builds the
 * serializer, a one-second DispatcherTimer, three recent-file lists and a background worker for
 * opening schemas, then runs InitializeConfiguration and subscribes to the events. Most handlers
 * cast their sender to a known type and forward the call; several swallow or only log exceptions
 * so that one failing designer cannot break the event raiser. Dispose detaches the handlers it
 * lists, because static events keep this instance reachable and keep invoking it for as long as
 * they are attached. The timer only updates the elapsed-time text, and the toolbar routed-command
 * handlers tie undo, redo, new, open and save to the schema methods of the class.
 */
using DevComponents.Wpf.Docking;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Configuration;
using Lorralor.Assemble.Model.Migration;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Workspace;
using Lorralor.Assemble.View.Classes;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Main.ViewModel.Commands;
using Lorralor.Assemble.View.Main.ViewModel.Commands.ToolbarCommands;
using Lorralor.Assemble.View.SchemaManager.ViewModel.Commands;
using Lorralor.Assemble.View.SchemaManager.VML;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel.Helper;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Ports.Logic;
using Lorralor.Assemble.ViewModel.Usb;
using Lorralor.Core.Logging;
using Lorralor.Hardware;
using Lorralor.Statemachines;
using Lorralor.Assemble.Model.Communication;
using System.Windows;
using System.Windows.Threading;
using Lorralor.Assemble.View.Main.View;
using Lorralor.Assemble.View.Main.ViewModel.Commands.CompileCommands;
using Lorralor.Assemble.Main.ViewModel.Commands;
using Lorralor.Assemble.ViewModel.Communication;
using System.Windows.Controls.Primitives;
using Lorralor.Assemble.View.LogicDesigner.Designer;
using Lorralor.Assemble.View.FieldbusManager.VML;
using System.Threading;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Lorralor.Assemble.View.FieldbusManager.ViewModel;
using Lorralor.Assemble.Ports.Modules;
using Lorralor.Assemble.ViewModel.License;
using Lorralor.Assemble.View.Main.View.Dialogs;
using Lorralor.Assemble.Converter;
using Lorralor.Assemble.ViewModel.UploadService;

namespace Lorralor.Assemble.View.Main.ViewModel
{
    public partial class MainViewModel : Lorralor.Assemble.ViewModel.ViewModelBase, Lorralor.Assemble.ViewModel.Common.IInitialized
    {
        /// <summary>
        /// Backing dependency property for ApplicationTitle, registered in the static constructor
        /// with the default value "Assemble".
        /// </summary>
        public static readonly DependencyProperty ApplicationTitleProperty;
        /// <summary>
        /// Created with the argument false in the constructor; only held here.
        /// </summary>
        private SerializeMfc _serializer;
        /// <summary>
        /// Runs at Background priority with a one-second interval set in the constructor; each tick
        /// recomputes Time, but the timer is not started in this code.
        /// </summary>
        private DispatcherTimer _timer;
        private Lorralor.Assemble.ViewModel.IView _view;
        /// <summary>
        /// Toolbar status text for the live-debug connection; starts as the offline resource
        /// string, like _isConnectedString.
        /// </summary>
        private string _isConnectedStringLiveDebug;
        /// <summary>
        /// Toolbar status text for the simulation connection, switched between online and offline
        /// by MainViewModel_ConnectionChanged.
        /// </summary>
        private string _isConnectedString;
       /// <summary>
       /// Recent-file lists exposed read-only through RecentCSFiles, RecentTlFiles and
       /// RecentFbFiles; each is created once in the constructor and never replaced.
       /// </summary>
       private Lorralor.Assemble.View.Main.View.MruFiles _recentCsFiles;
    
        private Lorralor.Assemble.View.Main.View.MruFiles _recentTlFiles;
        private Lorralor.Assemble.View.Main.View.MruFiles _recentFbFiles;
        /// <summary>
        /// Elapsed time shown in the toolbar; the Time setter formats it into one of the two time
        /// strings.
        /// </summary>
        private DateTime _time;
        private String _timeString;
        private String _timeStringLiveDebug;
        private Brush _isConnectedColor;
        private Brush _isConnectedColorLiveDebug;
        private bool _IsLiveDebug;
        private bool _NoSimulation;
        private string _SelectedLiveDebug;
        private double _LiveDebugInterval;
        /// <summary>
        /// Tick baseline subtracted from DateTime.Now.Ticks on every timer tick; while it is zero
        /// the displayed time is simply the current wall-clock time.
        /// </summary>
        private long _simulationStartTicks;
        private System.Threading.Timer _webclientTimer;
        private CommClientVMTCP _client;
        private UploadServiceClient _clientWebserver;
        /// <summary>
        /// Starts at DateTime.MinValue in the constructor.
        /// </summary>
        private DateTime _lastChangeDate;
        private object LockObject;
        private ExportStatisticCommand _exportStatisticCommand;
        /// <summary>
        /// Reports progress, and its DoWork, ProgressChanged and RunWorkerCompleted handlers are
        /// attached in the constructor before any run can start.
        /// </summary>
        private BackgroundWorker BackgroundWorkerOpen;
        private bool _isInitialized;
        /// <summary>
        /// Stored through the dependency-property system with GetValue and SetValue rather than a
        /// backing field, so bindings are notified without an OnPropertyChanged call.
        /// </summary>
        public string ApplicationTitle
        {
            get
            {
                return (string)GetValue(ApplicationTitleProperty);
            }
            set
            {
                SetValue(ApplicationTitleProperty, value);
            }
        }

        /// <summary>
        /// Runs once before the first instance is built: registers ApplicationTitle, creates the
        /// About and Help commands shared by every instance, and turns on LogMfc.Trace2Debug.
        /// </summary>
        static MainViewModel()
        {
            // Initialize the dependency properties defined in this class.
            MainViewModel.ApplicationTitleProperty = DependencyProperty.Register("ApplicationTitle", typeof(string), typeof(MainViewModel), new PropertyMetadata("Assemble"));
            _displayAboutCommand = new DisplayAboutCommand();
            _displayHelpCommand = new Lorralor.Assemble.ViewModel.Commands.DisplayHelpCommand();
            LogMfc.Trace2Debug = true;
        }

        /// <summary>
        /// Field defaults come first so every bound property has a value (offline text, red
        /// brushes, MinValue time) before the view can read it.
        /// </summary>
        public MainViewModel(Lorralor.Assemble.ViewModel.IView view)
        {
            _serializer = new SerializeMfc(false);
            _timer = new DispatcherTimer(DispatcherPriority.Background);
            _isConnectedStringLiveDebug = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.State.Offline");
            _isConnectedString = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.State.Offline");
            _recentCsFiles = new Lorralor.Assemble.View.Main.View.MruFiles();
            _recentTlFiles = new Lorralor.Assemble.View.Main.View.MruFiles();
            _recentFbFiles = new View.MruFiles();
            _time = DateTime.MinValue;
            _timeString = DateTime.MinValue.ToLongTimeString();
            _timeStringLiveDebug = DateTime.MinValue.ToLongTimeString();
            _isConnectedColor = Brushes.Red;
            _isConnectedColorLiveDebug = Brushes.Red;
           
            _NoSimulation = true;
            _LiveDebugInterval = 1;
            _LiveDebugConnections = new ObservableCollection<string>();
            _lastChangeDate = DateTime.MinValue;
            LockObject = new object();
            _exportStatisticCommand = new ExportStatisticCommand();
            BackgroundWorkerOpen = new BackgroundWorker();
            _view = view;

            // Progress reporting has to be enabled before ReportProgress is called during a run,
            // or the worker throws instead of raising ProgressChanged.
            BackgroundWorkerOpen.WorkerReportsProgress = true;
            BackgroundWorkerOpen.DoWork += BackgroundWorkerOpen_DoWork;
            BackgroundWorkerOpen.RunWorkerCompleted += BackgroundWorkerOpen_RunWorkerCompleted;
            BackgroundWorkerOpen.ProgressChanged += BackgroundWorkerOpen_ProgressChanged;

            // Configuration is loaded before the connection is set and before any handler is
            // attached, so no event handler runs against an unconfigured instance.
            InitializeConfiguration();

            // The connection is set to "Simulate" before ConnectionChanged is subscribed, so a
            // change raised by this assignment does not reach MainViewModel_ConnectionChanged, and
            // the toolbar keeps the offline text and red brush set above.
            CurrentComPort.GetInstance().Connection = "Simulate";
            CurrentComPort.GetInstance().ConnectionChanged += MainViewModel_ConnectionChanged;
            Lorralor.Assemble.ViewModel.Common.SchemaFileSynchronization.DesignerRefresh += SchemaFileSynchronization_DesignerRefresh;
            Lorralor.Assemble.ViewModel.Common.SchemaFileSynchronization.SchemaManagerRefresh += SchemaFileSynchronization_SchemaManagerRefresh;
            Lorralor.Assemble.ViewModel.Common.SchemaFileSynchronization.SchemaRenamed += SchemaFileSynchronization_SchemaRenamed;
            Lorralor.Assemble.ViewModel.Common.Globals.RefreshVisualization += Globals_RefreshVisualization;
            Lorralor.Assemble.ViewModel.Common.Globals.SelectPort += Globals_SelectPort;
            Lorralor.Assemble.ViewModel.Common.Globals.DeletePort += Globals_DeletePort;
            Lorralor.Assemble.ViewModel.Common.Globals.SaveConnectionsForPort += Globals_SaveConnectionsForPort;
            Lorralor.Assemble.ViewModel.Common.Globals.ReLoadConnectionsForPort += Globals_ReLoadConnectionsForPort;
            Lorralor.Assemble.ViewModel.Common.Globals.DeleteVisualizationBlock += Globals_DeleteVisualizationBlock;
            Lorralor.Assemble.ViewModel.Common.Globals.FreeAssignments += Globals_FreeAssignments;
            Lorralor.Assemble.ViewModel.Common.Globals.OpenSchema += Globals_OpenSchema;
            Lorralor.Assemble.ViewModel.Common.Globals.AcceptChanges += Globals_AcceptChanges;
            Lorralor.Assemble.ViewModel.Common.Globals.FocusDesigner += Globals_FocusDesigner;
            Lorralor.Assemble.ViewModel.Common.Globals.CloseVisualizationViews += Globals_CloseVisualizationViews;
            Lorralor.Assemble.ViewModel.Common.Globals.SchemaVersionChanged += Globals_SchemaVersionChanged;
            Lorralor.Assemble.ViewModel.Common.Globals.RefreshModulPin += Globals_RefreshModulPin;

            // Only the interval and the Tick handler are set here; the timer stays stopped until
            // Start is called.
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += _timer_Tick;
            // The list gets exactly two entries, network first and webserver output second, so
            // index 1 below selects the webserver entry.
            LiveDebugConnections.Add(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Config.Network"));
            LiveDebugConnections.Add(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Config.Webserver.Out"));
     
            // Assigning through the property instead of the field raises PropertyChanged, so a
            // ComboBox bound to it shows the initial selection.
            SelectedLiveDebugItem = LiveDebugConnections[1];
        }

        /// <summary>
        /// Invoke runs synchronously on this object's dispatcher, so the raiser waits until focus
        /// has moved; the host panel is focused first and the navigation bar second, which leaves
        /// the navigation bar holding focus.
        /// </summary>
        private void Globals_FocusDesigner(object sender)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                DesignerGlobals.HostPanel.Focus();
                ((UIElement)DesignerGlobals.NavigationBar).Focus();
            }));
        }
        /// <summary>
        /// BeginInvoke queues the work on the dispatcher and returns at once, and the sender is
        /// cast to BasicPortBase inside the queued action. First throws when no device in
        /// AssignmentList owns the port's module; that exception, like any from
        /// RefreshModulAssignment, is logged together with the module address.
        /// </summary>
        private void Globals_RefreshModulPin(object sender)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var  port = (BasicPortBase)sender;
                try
                {
                    port.RefreshModulAssignment();
                    DesignerGlobals.AssignmentList.Devices.First(i => i.Module == port.Modul).UpdatePortItems();
                }
                catch (Exception ex)
                {
                    Log.Error("Error at update pin from modul with address " + port.Modul.Address, ex);
                }       
            }));
        }
        /// <summary>
        /// Lets any component ask for the pending changes to be accepted without holding a
        /// reference to this view model.
        /// </summary>
        private  void Globals_AcceptChanges(object sender)
        {
            AcceptCurrentChanges();
        }

        /// <summary>
        /// Resets the visual designer whenever another component asks for the visualization views
        /// to be closed.
        /// </summary>
        private void Globals_CloseVisualizationViews(object sender)
        {
            Lorralor.Assemble.View.Classes.ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.ResetDesigner();
        }

        /// <summary>
        /// The order matters: logic designer items and visualization blocks are written back into
        /// the schema first, then the schema file is saved, and only after that are the features of
        /// both designers enabled again.
        /// </summary>
        private void Globals_SchemaVersionChanged(object sender)
        {
           ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.SaveAllDesignerItems();
            ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.SaveVisualizationBlocks();
            SaveCurrentSchema();
            ContentModules.GetInstance().LogicDesigner.EnableFeatures();
            ContentModules.GetInstance().VisualDesigner.EnableFeatures();
        }
        /// <summary>
        /// Handlers on static events keep this instance alive and active until they are removed, so
        /// this method should run when the main view model is discarded; each line here undoes one
        /// subscription made in the constructor.
        /// </summary>
        internal void Dispose()
        {
            CurrentComPort.GetInstance().ConnectionChanged -= MainViewModel_ConnectionChanged;
            Lorralor.Assemble.ViewModel.Common.SchemaFileSynchronization.DesignerRefresh -= SchemaFileSynchronization_DesignerRefresh;
            Lorralor.Assemble.ViewModel.Common.SchemaFileSynchronization.SchemaManagerRefresh -= SchemaFileSynchronization_SchemaManagerRefresh;
            Lorralor.Assemble.ViewModel.Common.SchemaFileSynchronization.SchemaRenamed -= SchemaFileSynchronization_SchemaRenamed;
            Lorralor.Assemble.ViewModel.Common.Globals.RefreshVisualization -= Globals_RefreshVisualization;
            Lorralor.Assemble.ViewModel.Common.Globals.SaveConnectionsForPort -= Globals_SaveConnectionsForPort;
            Lorralor.Assemble.ViewModel.Common.Globals.ReLoadConnectionsForPort -= Globals_ReLoadConnectionsForPort;
            Lorralor.Assemble.ViewModel.Common.Globals.DeletePort -= Globals_DeletePort;
            Lorralor.Assemble.ViewModel.Common.Globals.AcceptChanges -= Globals_AcceptChanges;
            Lorralor.Assemble.ViewModel.Common.Globals.FocusDesigner -= Globals_FocusDesigner;
            Lorralor.Assemble.ViewModel.Common.Globals.CloseVisualizationViews -= Globals_CloseVisualizationViews;
            Lorralor.Assemble.ViewModel.Common.Globals.DeleteVisualizationBlock -= Globals_DeleteVisualizationBlock;
            Lorralor.Assemble.ViewModel.Common.Globals.FreeAssignments -= Globals_FreeAssignments;
            Lorralor.Assemble.ViewModel.Common.Globals.SelectPort -= Globals_SelectPort;
            Lorralor.Assemble.ViewModel.Common.Globals.OpenSchema -= Globals_OpenSchema;
        }

        /// <summary>
        /// A sender that is not a SchemaRss is ignored; otherwise the schema is opened from its
        /// file name through OpenSchemaInternAsync.
        /// </summary>
        private void Globals_OpenSchema(object sender)
        {
            SchemaRss schemaRss = sender as SchemaRss;
            if (schemaRss != null)
            {
                OpenSchemaInternAsync(schemaRss.FileName);
            }
        }

        /// <summary>
        /// The sender must be a PortBase; any other type throws InvalidCastException back to the
        /// code that raised the event.
        /// </summary>
        private void Globals_SelectPort(object sender)
        {
            SelectPort((PortBase)sender);
        }

        /// <summary>
        /// Same cast rule as Globals_SelectPort: the sender has to be the PortBase that is to be
        /// deleted.
        /// </summary>
        private void Globals_DeletePort(object sender)
        {
            DeletePort((PortBase)sender);
        }

        /// <summary>
        /// Collects the current connections of every designer item that shows the given port, so
        /// they can be restored after the port changes. Each ConnectionIdentification is tagged
        /// with its owning designer item, because Globals_ReLoadConnectionsForPort groups them by
        /// that item. For example, two items with two connections each give a list of four entries.
        /// Returns null when no items are found or when anything throws.
        /// </summary>
        private List<object> Globals_SaveConnectionsForPort(object sender)
        {
            try
            {

                var allDesignerItems = GetDesignerItemsForPort((PortBase)sender);


                if (allDesignerItems != null)
                {
                    var result = new List<object>();
                    foreach (var i in allDesignerItems)
                    {
                        // The argument true is passed on to SaveOldConnections for every item.
                        foreach (var connectionIdentification in i.SaveOldConnections(true))
                        {
                            connectionIdentification.DesignerItem = i;
                            result.Add(connectionIdentification);
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
            }

            return null;
        }
        /// <summary>
        /// Restores connections saved by Globals_SaveConnectionsForPort. The sender is a
        /// PortParameter whose Parameter holds that saved list; the connectors of every affected
        /// item are rebuilt first, and the saved connections are reattached afterwards.
        /// </summary>
        private void Globals_ReLoadConnectionsForPort(object sender)
        {

            try
            {
                var portParameter = (PortParameter)sender;
                var allDesignerItems = GetDesignerItemsForPort(portParameter.Port);


                if (allDesignerItems != null)
                {
                    foreach (var i in allDesignerItems)
                    {
                        // The canvas is made visible and invalidated only while ReloadConnectors
                        // runs, then its earlier visibility is put back, so items on hidden
                        // canvases are rebuilt the same way as visible ones.
                        var visibility = i.ParentCanvas.Visibility;
                        i.ParentCanvas.Visibility = System.Windows.Visibility.Visible;
                        i.ParentCanvas.InvalidateVisual();
                        i.ReloadConnectors();
                        i.ParentCanvas.Visibility = visibility;
                    }
                }

                // Groups the saved entries by designer item so each item receives a single
                // ReloadConnections call; for example, the list [A1, B1, A2] becomes A → [A1, A2]
                // and B → [B1]. A null Parameter throws here, after the connectors have already
                // been reloaded, and ends in the catch.
                var itemsToReload = new Dictionary<RssDesignerItem, List<ConnectionIdentification>>();
                foreach (ConnectionIdentification connectionIdentification in (List<object>)portParameter.Parameter)
                {
                    if (!itemsToReload.ContainsKey(connectionIdentification.DesignerItem))
                    {
                        itemsToReload.Add(connectionIdentification.DesignerItem, new List<ConnectionIdentification>());
                    }
                    itemsToReload[connectionIdentification.DesignerItem].Add(connectionIdentification);
                }

                foreach (var varItemsToReload in itemsToReload)
                {
                    varItemsToReload.Key.ReloadConnections(varItemsToReload.Value);

                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The sender must be the VisualizationBlock to delete; a failed cast or a failure inside
        /// the delete is swallowed by the catch.
        /// </summary>
        private void Globals_DeleteVisualizationBlock(object sender)
        {
            try
            {
                var visuBlock = (VisualizationBlock)sender;
                Lorralor.Assemble.View.Classes.ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.DeleteVisualizationBlock(visuBlock);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Forwards to the visual designer; any exception it throws is swallowed.
        /// </summary>
        private void Globals_FreeAssignments(object sender)
        {

            try
            {
                Lorralor.Assemble.View.Classes.ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.FreeAssignments();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The global RefreshImages flag picks the kind of refresh: when it is set only image items
        /// are refreshed and the sender is ignored; otherwise the sender must be a boxed bool,
        /// which is passed on to RefreshItems.
        /// </summary>
        private void Globals_RefreshVisualization(object sender)
        {
            if (Lorralor.Assemble.ViewModel.Common.Globals.RefreshImages)
            {
                Lorralor.Assemble.View.Classes.ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.RefreshImageItems();
            }
            else
            {
                Lorralor.Assemble.View.Classes.ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.RefreshItems((bool)sender);
            }
        }

        /// <summary>
        /// Elapsed time is the current tick count minus _simulationStartTicks; for example, a
        /// baseline taken 90 seconds ago gives 00:01:30, which ToLongTimeString formats according
        /// to the current culture.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            Time = new DateTime(DateTime.Now.Ticks - _simulationStartTicks);
        }

        public string IsConnectedStringLiveDebug
        {
            get
            {

                return _isConnectedStringLiveDebug;
            }
            set
            {

                _isConnectedStringLiveDebug = value;
                OnPropertyChanged("IsConnectedStringLiveDebug");
            }
        }

        public string IsConnectedString
        {
            get
            {

                return _isConnectedString;
            }
            set
            {

                _isConnectedString = value;
                OnPropertyChanged("IsConnectedString");
            }
        }

        /// <summary>
        /// Read-only list object, so the view binds to the same MruFiles instance for as long as
        /// this view model exists.
        /// </summary>
        public Lorralor.Assemble.View.Main.View.MruFiles RecentCSFiles
        {
            get { return _recentCsFiles; }
        }

        public Lorralor.Assemble.View.Main.View.MruFiles RecentTlFiles
        {
            get { return _recentTlFiles; }
        }

        public Lorralor.Assemble.View.Main.View.MruFiles RecentFbFiles
        {
            get { return _recentFbFiles; }
        }

        /// <summary>
        /// The setter does not raise PropertyChanged for Time itself. It updates only one of the
        /// two time strings, chosen by IsLiveDebug, and the other keeps its last value.
        /// </summary>
        public DateTime Time
        {
            get
            {

                return _time;
            }
            set
            {
                _time = value;
                if (IsLiveDebug)
                {
                    TimeStringLiveDebug = _time.ToLongTimeString();
                }
                else
                {
                    TimeString = _time.ToLongTimeString();
                }
            }
        }

        /// <summary>
        /// Simulation clock text, written by the Time setter while IsLiveDebug is false.
        /// </summary>
        public String TimeString
        {
            get
            {

                return _timeString;
            }
            set
            {

                _timeString = value;
                OnPropertyChanged("TimeString");
            }
        }

        /// <summary>
        /// Live-debug clock text, written by the Time setter while IsLiveDebug is true.
        /// </summary>
        public String TimeStringLiveDebug
        {
            get
            {

                return _timeStringLiveDebug;
            }
            set
            {

                _timeStringLiveDebug = value;
                OnPropertyChanged("TimeStringLiveDebug");
            }
        }

        /// <summary>
        /// Red or green, set together with IsConnectedString by MainViewModel_ConnectionChanged.
        /// </summary>
        public Brush IsConnectedColor
        {
            get
            {

                return _isConnectedColor;
            }
            set
            {

                _isConnectedColor = value;
                OnPropertyChanged("IsConnectedColor");
            }
        }

        /// <summary>
        /// Live-debug counterpart of IsConnectedColor; starts red.
        /// </summary>
        public Brush IsConnectedColorLiveDebug
        {
            get
            {

                return _isConnectedColorLiveDebug;
            }
            set
            {

                _isConnectedColorLiveDebug = value;
                OnPropertyChanged("IsConnectedColorLiveDebug");
            }
        }

        /// <summary>
        /// Decides which time string the Time setter writes; changing it does not copy the time
        /// already shown into the other string.
        /// </summary>
        public bool IsLiveDebug
        {
            get
            {

                return _IsLiveDebug;
            }
            set
            {

                _IsLiveDebug = value;
                OnPropertyChanged("IsLiveDebug");
            }
        }
        /// <summary>
        /// Starts as true in the constructor.
        /// </summary>
        public bool NoSimulation
        {
            get
            {

                return _NoSimulation;
            }
            set
            {

                _NoSimulation = value;
                OnPropertyChanged("NoSimulation");
            }
        }
      
        /// <summary>
        /// Holds one of the display strings in LiveDebugConnections and starts as the second entry.
        /// </summary>
        public string SelectedLiveDebugItem
        {
            get
            {
                return _SelectedLiveDebug;
            }
            set
            {

                _SelectedLiveDebug = value;
                OnPropertyChanged("SelectedLiveDebugItem");
            }
        }

        /// <summary>
        /// Starts at 1; the setter accepts any value without checking a range.
        /// </summary>
        public double LiveDebugInterval
        {
            get
            {
                return _LiveDebugInterval;
            }
            set
            {
                _LiveDebugInterval = value;
                OnPropertyChanged("LiveDebugInterval");
            }
        }
        private ObservableCollection<string> _LiveDebugConnections;
        /// <summary>
        /// Getter only: the collection is created once in the constructor, and the view sees its
        /// two entries through collection-change notifications.
        /// </summary>
        public ObservableCollection<string> LiveDebugConnections
        {
            get
            {
                return _LiveDebugConnections;
            }
        }

        /// <summary>
        /// The sender is ignored; the state is read back from the CurrentComPort singleton. Only
        /// the simulation text and color change here, never the live-debug pair.
        /// </summary>
        void MainViewModel_ConnectionChanged(object sender)
        {
            if (CurrentComPort.GetInstance().IsConnected)
            {
                IsConnectedString = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.State.Online");
                IsConnectedColor = Brushes.Green;
            }
            else
            {
                IsConnectedString = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.State.Offline");
                IsConnectedColor = Brushes.Red;
            }
        }

        /// <summary>
        /// Keeps the schema manager's list in step with the file system. A Changed event is handled
        /// here only while SyncDesigner is false; while it is true,
        /// SchemaFileSynchronization_DesignerRefresh deals with the change. UpdateSchema runs on
        /// the calling thread, while marking the opened schema and refreshing customers and servers
        /// are queued on the schema manager's dispatcher.
        /// </summary>
        void SchemaFileSynchronization_SchemaManagerRefresh(object sender, FileSystemEventArgs e)
        {
            try
            {
                

                if (e.ChangeType == WatcherChangeTypes.Changed)
                {
                    if (Lorralor.Assemble.ViewModel.Common.Globals.SyncDesigner == false)
                    {
                        var schemaRss = sender as SchemaRss;
                        if (schemaRss != null)
                        {
                            Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.ConvertedViewModel.UpdateSchema(schemaRss);
                            Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.ConvertedViewModel.MarkOpenedSchema();
                                Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.ConvertedViewModel.RefreshCustomers();
                                Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.ConvertedViewModel.RefreshServers();
                            }));
                        }
                    }
                }
                else if (e.ChangeType == WatcherChangeTypes.Created)
                {
                    var schemaRss = sender as SchemaRss;
                    if (schemaRss != null)
                    {
                        // The index -1 is passed to InsertSchema for every newly created schema
                        // file.
                        Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.ConvertedViewModel.InsertSchema(schemaRss, -1);
                    }
                }
                else if (e.ChangeType == WatcherChangeTypes.Deleted)
                {
                    // A deleted file no longer has a SchemaRss, so it is removed by its full path.
                    Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.ConvertedViewModel.DeleteSchema(e.FullPath);
                }
            }
            catch (Exception exception)
            {
                Log.Debug("Error at SchemaFileSynchronization_SchemaManagerRefresh: ", exception);
            }
        }

        /// <summary>
        /// Renames are reported through their own event; the schema manager entry moves to the new
        /// path, and if the renamed file is the open schema, its FileName is updated so later code
        /// that reads it, such as SaveBackup, uses the new path.
        /// </summary>
        void SchemaFileSynchronization_SchemaRenamed(object sender, RenamedEventArgs e)
        {
            try
            {
                if (e.ChangeType == WatcherChangeTypes.Renamed)
                {
                    Lorralor.Assemble.View.Classes.ContentModules.GetInstance().SchemaManager.ConvertedViewModel.UpdateSchemaPath(e.OldFullPath, e.FullPath);
                    if (Lorralor.Assemble.ViewModel.Common.Globals.CurrentSchema.FileName == e.OldFullPath)
                    {
                        Lorralor.Assemble.ViewModel.Common.Globals.CurrentSchema.FileName = e.FullPath;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Debug("Error at SchemaFileSynchronization_SchemaRenamed: ", exception);
            }
        }


        /// <summary>
        /// SyncDesigner acts as a one-shot flag: it is cleared on the first event seen while it is
        /// set, whether or not that event concerns the open schema. The user is asked only when the
        /// open schema itself changed; the dialog runs on the application dispatcher, and only Yes
        /// reloads the file, while No and Cancel both keep the designer as it is.
        /// </summary>
        void SchemaFileSynchronization_DesignerRefresh(object sender, FileSystemEventArgs e)
        {

            try
            {
                if (Lorralor.Assemble.ViewModel.Common.Globals.SyncDesigner == true)
                {
                    Lorralor.Assemble.ViewModel.Common.Globals.SyncDesigner = false;
                    var schemaRss = sender as SchemaRss;
                    if (schemaRss != null && e.ChangeType == WatcherChangeTypes.Changed && Lorralor.Assemble.ViewModel.Common.Globals.CurrentSchema.FileName == schemaRss.FileName)
                    {

                        if (Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.MessageBox.SchemaChangedRefreshQuestion"), Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SchemaChangedRefreshQuestion"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question)) == MessageBoxResult.Yes)
                        {
                            OpenSchemaInternAsync(schemaRss.FileName);
                        }

                    }
                }
            }
            catch (Exception exception)
            {
                Log.Debug("Error at SchemaFileSynchronization_DesignerRefresh: ", exception);
            }
        }

        /// <summary>
        /// Static, so every instance exposes the same command objects created in the static
        /// constructor.
        /// </summary>
        private static ICommand _displayAboutCommand;
        public static ICommand DisplayAbout
        {
            get { return _displayAboutCommand; }
            private set { _displayAboutCommand = (DisplayAboutCommand)value; }
        }

        private static ICommand _displayHelpCommand;
        public static ICommand DisplayHelp
        {
            get { return _displayHelpCommand; }
            private set { _displayHelpCommand = (Lorralor.Assemble.ViewModel.Commands.DisplayHelpCommand)value; }
        }

        /// <summary>
        /// Undo and redo act on the UndoRedoManager singleton, not on state held by this view
        /// model.
        /// </summary>
        void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Lorralor.Assemble.ViewModel.UndoRedo.UndoRedoManager.Instance().Undo();
        }

        void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Lorralor.Assemble.ViewModel.UndoRedo.UndoRedoManager.Instance().Redo();
        }

        /// <summary>
        /// Undo is enabled only in Design mode and only when the manager has an operation to undo;
        /// every other mode disables it.
        /// </summary>
        void Undo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Lorralor.Assemble.ViewModel.Common.Globals.Mode == AssembleMode.Design)
            {
                e.CanExecute = Lorralor.Assemble.ViewModel.UndoRedo.UndoRedoManager.Instance().HasUndoOperations;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Same rule as Undo_Enabled, checked against the redo operations.
        /// </summary>
        void Redo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Lorralor.Assemble.ViewModel.Common.Globals.Mode == AssembleMode.Design)
            {
                e.CanExecute = Lorralor.Assemble.ViewModel.UndoRedo.UndoRedoManager.Instance().HasRedoOperations;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// SaveAndContinue decides whether the current schema may be replaced; when it returns
        /// false nothing changes, and when it returns true a new DataTypes schema is set.
        /// </summary>
        void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!SaveAndContinue())
            {
                return;
            }
            SetNewSchema(SchemaTypes.DataTypes);
        }

        /// <summary>
        /// New and Open can always be executed, in every mode.
        /// </summary>
        void New_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenSchema();
        }

        void Open_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveCurrentSchema();
        }

        /// <summary>
        /// Without activation, a schema with more than 32 data points is not backed up: the user
        /// gets an error message and the method returns. For example, 33 points show the message,
        /// while 32 points go on to BinaryExport. Any exception is logged, shown in a message box
        /// without an owner window, and logged again at debug level with the full exception.
        /// </summary>
        internal void SaveBackup(String backupName)
        {
            try
            {
                if (!Lorralor.Assemble.ViewModel.Common.Globals.IsActivated(true))
                {
                    if (Lorralor.Assemble.ViewModel.Common.Globals.CurrentSchema.GetDataPoints() > 32)
                    {

                        MessageBox.Show(Application.Current.MainWindow,
                        Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Abo.TooManyDataPointsInfo"),
                        Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Abo.InvalidVersion"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                        return;

                    }
                }
                BinaryExport.BackupSchemaNamed(Lorralor.Assemble.ViewModel.Common.Globals.CurrentSchema.FileName, backupName);
            }
            catch (Exception exception)
            {
                Log.Error(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveError"));
                Log.Error(exception.Message);

                MessageBox.Show(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveErrorSchema"),
                    Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                Log.Debug("Error at saving: ", exception);
            }
        }

    }
}
