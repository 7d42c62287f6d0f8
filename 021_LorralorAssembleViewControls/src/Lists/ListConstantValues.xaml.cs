/*
 * Shows one kind of port constant from a schema's function block in a grid and writes edited rows
 * back into the ports. The ListType value picks which grid columns are visible, which resource
 * title is used, which widths and alignments go to the exports, and how each row is parsed on
 * accept. Setting Schema rebuilds the rows through the single GroupingDataProvider, which is also
 * the DataContext, so the grid, the exports and Button_Accept all work on the same row objects.
 * CreateList reads ListType and Schema.FunctionBlock, so ListType is meant to be set before
 * Schema, and Schema must not be null when assigned. The buttons export the rows to CSV, a print
 * preview, RTF or PDF, or push the edited values into the model and report how many succeeded and
 * failed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WPF.Controls;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel.Ports.Logic;

// ReSharper disable once CheckNamespace
namespace Lorralor.Assemble.View.Controls.Lists
{
    using ViewModel.Connect;

    /// <summary>
    /// Interaktionslogik für ListConstantValues.xaml
    /// </summary>
    public partial class ListConstantValues : UserControl
    
    
    {
        #region 1. Constructors

        /// <summary>
        /// One provider for the whole life of the control: it is the DataContext, it builds the
        /// rows in CreateList, and the exports and Button_Accept read its Items, so row objects
        /// edited in the grid are the ones written back.
        /// </summary>
        private readonly GroupingDataProvider _dataProvider = new GroupingDataProvider();

        /// <summary>
        /// True only when the constructor turned grid virtualization off; CreateList then binds the
        /// provider's Items directly instead of wrapping them in a VirtualizingListDataProvider.
        /// </summary>
        private bool _virtualizing;

        /// <summary>
        /// Backing field for Schema; it is assigned only through the property, so every change also
        /// rebuilds the rows.
        /// </summary>
        private SchemaRss _schema;

        /// <summary>
        /// Prepares resources, DataContext, look and virtualization only; no rows exist until
        /// Schema is set, and the column layout is applied when ListType is set through its CLR
        /// setter.
        /// </summary>
        public ListConstantValues()
        {
            InitializeComponent();


            // Both named dictionaries are merged into this control's own Resources, so resource
            // lookups from its XAML resolve here.
            Globals.AddResource(Resources, "FastColorPickerResources");//anzeige der die Windows-Standardfarben
            Globals.AddResource(Resources, "LiveExpressionResources");


            // Bindings in the XAML therefore resolve against the provider, not against the control
            // itself.
            DataContext = _dataProvider;

            // Only two corporate layouts switch the grid to the Office 2010 visual style; every
            // other layout keeps the style set in the XAML.
            switch (Globals.Layout)
            {
                case CorporateDesign.Siemens:
                case CorporateDesign.Elvalio:
                    AdvGrid.VisualStyle = VisualStyle.Office2010;
                    break;

            }
            // Any non-default layout replaces the four button icons with images loaded under
            // Globals.ImageUrl; the casts require each button's Image to be an Image element,
            // otherwise this throws during construction.
            if (Globals.Layout != CorporateDesign.Default)
            {
                ((Image)ButtonExport.Image).Source = ImageLoader.LoadImage(Project.VPlan, Globals.ImageUrl + "printer.png");
                ((Image)ButtonSendMail.Image).Source = ImageLoader.LoadImage(Project.VPlan, Globals.ImageUrl + "email.png");
                ((Image)ButtonRTF.Image).Source = ImageLoader.LoadImage(Project.VPlan, Globals.ImageUrl + "rtf32.png");
                ((Image)ButtonPDF.Image).Source = ImageLoader.LoadImage(Project.VPlan, Globals.ImageUrl + "pdf_32.png");

            }

            // The column header context menu offers only these three options: ID, visibility and
            // width.
            AdvGrid.ColumnDefinitions.ContextMenuOptions = ColumnHeaderContextMenuOptions.ID
                 | ColumnHeaderContextMenuOptions.Visibility
                 | ColumnHeaderContextMenuOptions.Width;

            // Windows versions below 6.1 get no virtualization: major 5, or major 6 with minor 0,
            // take this branch; 6.1 and later, such as 10.0, take the else branch with synchronous
            // virtualization.
            if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor < 1))
            {

                AdvGrid.VirtualizingMode = VirtualizingMode.None;
                _virtualizing = true;
            }
            else
            {
                AdvGrid.VirtualizingMode = VirtualizingMode.SynchronousVirtualization;
                _virtualizing = false;
            }



            // Sorting has to wait for Loaded, and by then it only takes effect if Schema has
            // already filled the grid with rows.
            Loaded += ListConstantValues_Loaded;

        }

        /// <summary>
        /// For NetSnd and CBus lists only, sorts ascending by the third column once the control is
        /// loaded, provided the grid has rows and that column is not yet part of a sort
        /// (SortPriorityLevel 0); other list types keep the provider's order.
        /// </summary>
        private void ListConstantValues_Loaded(object sender, RoutedEventArgs e)
        {
            switch (ListType)
            {
                case ConstantTypes.NetSnd:
                case ConstantTypes.CBus:
                    if (AdvGrid.Items.Count > 0)
                    {
                        if (AdvGrid.ColumnDefinitions[2].SortPriorityLevel == 0)
                        {
                            AdvGrid.SortByColumn(AdvGrid.ColumnDefinitions[2], ListSortDirection.Ascending, false);
                        }

                    }
                    break;
            }

        }

        #endregion

        #region 2. Properties

        #region 2.1 Bindable Properties

        /// <summary>
        /// Defaults to Adr and has no change callback, so the column layout follows only the CLR
        /// setter of ListType below.
        /// </summary>
        public static readonly DependencyProperty ListTypeProperty = DependencyProperty.Register(
            "ListType", typeof(ConstantTypes), typeof(ListConstantValues), new UIPropertyMetadata(ConstantTypes.Adr));




        #endregion

        #region 2.2 Properties with Events

        /// <summary>
        /// Assigning a schema hides CountGrid and rebuilds the rows at once; assigning the same
        /// schema again still triggers a full rebuild.
        /// </summary>
        public SchemaRss Schema
        {
            get { return _schema; }
            set
            {
                _schema = value;
                CountGrid.Visibility = Visibility.Hidden;
                CreateList();
            }
        }

        /// <summary>
        /// Builds the rows for the current ListType from Schema.FunctionBlock and rebinds the grid,
        /// either directly to the provider's Items or through a virtualizing wrapper, depending on
        /// _virtualizing.
        /// </summary>
        private void CreateList()
        {
            // BACnet rows need the server's object list before the provider reads the function
            // block, so that list is created first.
            if (ListType == ConstantTypes.Bacnet)
            {
                // Versions above 19 get their ids reset before the list is built: version 20
                // starts from fresh ids, while version 19 keeps the existing ones.
                if (Schema.VersionNumber > 19)//when id are after version 19 calculated 
                {
                    BacnetServer.ResetIds();
                }
                // Passes null as the second argument; the whole function block of the schema is
                // used as the source.
                BacnetServer.CreateObjectList(Schema.FunctionBlock, null);
            }


            // Fills the provider's Items for this type; Button_Accept, the CSV export and the
            // document exports later read these same rows.
            _dataProvider.CreateDataConstantValues(ListType, Schema.FunctionBlock);

            if (_virtualizing)
            {
                // Setting null first makes the grid rebind even if Items is the same collection as
                // before, because assigning an equal value to a dependency property raises no
                // change.
                AdvGrid.ItemsSource = null; AdvGrid.ItemsSource = _dataProvider.Items;

            }
            else
            {
                // A new wrapper around the provider is created on every rebuild and handed to the
                // grid as its source.
                var virtualizingList = new VirtualizingListDataProvider(new ListRowItemsProvider(_dataProvider));
                AdvGrid.ItemsSource = null; AdvGrid.ItemsSource = virtualizingList.ItemsSource;
            }
        }

        /// <summary>
        /// ChangeColumns runs only when this CLR setter is called; a value applied through
        /// SetValue, a style or a binding changes the dependency property without updating the
        /// columns.
        /// </summary>
        public ConstantTypes ListType
        {
            get { return (ConstantTypes)GetValue(ListTypeProperty); }
            set
            {
                SetValue(ListTypeProperty, value);
                ChangeColumns();
            }
        }

        /// <summary>
        /// Each case first collapses columns 4 to 23 (Bacnet from 0, HistoryFilter and Database
        /// from 2), then shows the columns that type uses; column 24 is shown for every type at the
        /// end. The grid needs at least 25 column definitions or the indexing throws.
        /// CellIsEditable and ButtonLoad.IsEnabled are only ever set to false here, so a later
        /// ListType does not turn them back on.
        /// </summary>
        private void ChangeColumns()
        {
            switch (ListType)
            {
                // Address lists keep columns 0 to 3, add only the text column, and leave column 3
                // editable.
                case ConstantTypes.Adr:
                    {

                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }

                        AdvGrid.ColumnDefinitions[4].Visibility = Visibility.Visible;//Text

                        break;
                    }

                // Priority numbers disable the CSV button and make column 3 read-only, removing
                // its cell style.
                case ConstantTypes.PrioNummer:
                    {
                        ButtonLoad.IsEnabled = false;

                        AdvGrid.ColumnDefinitions[3].CellIsEditable = false;
                        AdvGrid.ColumnDefinitions[3].CellStyle = null;

                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }

                        AdvGrid.ColumnDefinitions[4].Visibility = Visibility.Visible;//Text

                        break;
                    }
                // Same visible columns as Adr, but the CSV button is disabled; column 3 stays
                // editable.
                case ConstantTypes.NAppl:
                    {

                        ButtonLoad.IsEnabled = false;

                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }

                        AdvGrid.ColumnDefinitions[4].Visibility = Visibility.Visible;//Text

                        break;
                    }
                // Value ports show minimum, maximum, polling interval and default value; of these,
                // Button_Accept writes back only the polling interval.
                case ConstantTypes.Value:
                    {

                        AdvGrid.ColumnDefinitions[3].CellIsEditable = false;
                        AdvGrid.ColumnDefinitions[3].CellStyle = null;


                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }

                        AdvGrid.ColumnDefinitions[5].Visibility = Visibility.Visible;//Minimum
                        AdvGrid.ColumnDefinitions[6].Visibility = Visibility.Visible;//Maximum

                        AdvGrid.ColumnDefinitions[7].Visibility = Visibility.Visible;// Abfrageinterval
                        AdvGrid.ColumnDefinitions[8].Visibility = Visibility.Visible;// Standardwert

                        break;
                    }

                // ABS ports show run time and standstill; Button_Accept stores run time as entered
                // in RuntimeSEC and multiplies standstill by 3600 for DelaySEC.
                case ConstantTypes.AbsPort:
                    {

                        AdvGrid.ColumnDefinitions[3].CellIsEditable = false;
                        AdvGrid.ColumnDefinitions[3].CellStyle = null;


                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }

                        AdvGrid.ColumnDefinitions[9].Visibility = Visibility.Visible;//Laufzeit
                        AdvGrid.ColumnDefinitions[10].Visibility = Visibility.Visible;//Stehzeit


                        break;
                    }
                // Message lists also hide column 3, which stays visible for every other type, and
                // show only the message text column.
                case ConstantTypes.Message:
                    {
                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }

                        AdvGrid.ColumnDefinitions[3].Visibility = Visibility.Collapsed;; // Parameter 1

                        AdvGrid.ColumnDefinitions[11].Visibility = Visibility.Visible;//Nachricht



                        break;
                    }
                // Distributors show no extra column between 3 and the description; the CSV button
                // is disabled and column 3 is read-only.
                case ConstantTypes.Distributor:
                    {

                        ButtonLoad.IsEnabled = false;

                        AdvGrid.ColumnDefinitions[3].CellIsEditable = false;
                        AdvGrid.ColumnDefinitions[3].CellStyle = null;


                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }

                        break;
                    }

                // Network senders show host, port and receiver port; Button_Accept checks and
                // writes these three together.
                case ConstantTypes.NetSnd:
                    {


                        AdvGrid.ColumnDefinitions[3].CellIsEditable = false;
                        AdvGrid.ColumnDefinitions[3].CellStyle = null;


                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }
                        AdvGrid.ColumnDefinitions[12].Visibility = Visibility.Visible;//IP Adresse
                        AdvGrid.ColumnDefinitions[13].Visibility = Visibility.Visible;//Port
                        AdvGrid.ColumnDefinitions[14].Visibility = Visibility.Visible;//Empfänger Port


                        break;
                    }

                // CBus shows one extra column, index 15; on accept the row's RegisterID is what
                // gets written for this type.
                case ConstantTypes.CBus:
                    {
                        AdvGrid.ColumnDefinitions[3].CellIsEditable = false;
                        AdvGrid.ColumnDefinitions[3].CellStyle = null;

                        for (int i = 4; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }
                        AdvGrid.ColumnDefinitions[15 ].Visibility = Visibility.Visible;//IP Adresse

                        break;
                    }
                // BACnet collapses from column 0, so the first four columns disappear as well, and
                // shows six BACnet columns.
                case ConstantTypes.Bacnet:
                    {
                        AdvGrid.ColumnDefinitions[3].CellIsEditable = false;
                        AdvGrid.ColumnDefinitions[3].CellStyle = null;

                        for (int i = 0; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }


                        AdvGrid.ColumnDefinitions[16].Visibility = Visibility.Visible; //Present Value
                        AdvGrid.ColumnDefinitions[17].Visibility = Visibility.Visible; //Object ID
                        AdvGrid.ColumnDefinitions[18].Visibility = Visibility.Visible; //Object Instance
                        AdvGrid.ColumnDefinitions[19].Visibility = Visibility.Visible; //Object Type
                        AdvGrid.ColumnDefinitions[20].Visibility = Visibility.Visible; //Port Read/Write
                        AdvGrid.ColumnDefinitions[21].Visibility = Visibility.Visible; //Port Type

                     
                        // The first two columns go back to default sorting; sorting is set to
                        // column 16 first and column 17 second, both numeric, so 9 sorts before 10
                        // rather than after it as plain text would.
                        AdvGrid.ColumnDefinitions[0].ColumnSort = ColumnSort.Default;
                        AdvGrid.ColumnDefinitions[1].ColumnSort = ColumnSort.Default;

                        AdvGrid.ColumnDefinitions[16].SortPriorityLevel = 1;
                        AdvGrid.ColumnDefinitions[17].SortPriorityLevel = 2;
                        AdvGrid.ColumnDefinitions[17].ColumnSort = ColumnSort.Numeric;
                        AdvGrid.ColumnDefinitions[16].ColumnSort = ColumnSort.Numeric;




                        break;
                    }
                // History filter lists hide columns 2 to 23 and show interval and history id.
                case ConstantTypes.HistoryFilter:
                    {
                        
                        for (int i = 2; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }


                        AdvGrid.ColumnDefinitions[22].Visibility = Visibility.Visible;//Intervall
                        AdvGrid.ColumnDefinitions[23].Visibility = Visibility.Visible; // History-ID
                        // Reads Globals.CurrentSchema rather than the Schema property, which must
                        // therefore be non-null here; schemas with SerializeVersion below 9, such
                        // as 8, get the SpeicherMethode resource text as column header.
                        if (Globals.CurrentSchema.SerializeVersion < 9)
                        {
                            ColumnHistoryHeader.Header = Globals.GetResourceValue("SpeicherMethode");
                        }

                        break;
                    }
                // Database lists show only column 22 out of the range 2 to 23; column 23 is
                // explicitly collapsed again.
                case ConstantTypes.Database:
                    {
                        for (int i = 2; i < 24; i++)
                        {
                            AdvGrid.ColumnDefinitions[i].Visibility = Visibility.Collapsed;
                        }


                        AdvGrid.ColumnDefinitions[22].Visibility = Visibility.Visible;//Historie/Dataset
                        AdvGrid.ColumnDefinitions[23].Visibility = Visibility.Collapsed;

                      

                        break;
                    }

            }


            // Runs after every case, including a ListType the switch does not handle.
            AdvGrid.ColumnDefinitions[24].Visibility = Visibility.Visible; //Descrption

        }
        #endregion

        #endregion

        #region 3. Methods

        #region 3.1 Event-Handling

        /// <summary>
        /// Exports the current rows to CSV with a title of the schema display name, a dash and the
        /// list header, e.g. "Plant - title"; only this call passes true as the second argument,
        /// while print, RTF and PDF use the default.
        /// </summary>
        private void Button_Load(object sender, RoutedEventArgs e)
        {

            var exportData = _dataProvider.GetExportDataConstantValues(ListType, true);
            ExcelExport.ExportCSV(Schema.DisplayName + " - " + GetHeaderText(), exportData);
        }

        /// <summary>
        /// For each row it finds the port, parses the fields this ListType uses, and on success
        /// writes the port, counts a change and clears the row's Changed flag. A missing port,
        /// failed parse or failed range check counts one error and leaves that port unchanged. All
        /// counts are shown together at the end.
        /// </summary>
        private void Button_Accept(object sender, RoutedEventArgs e)
        {
            try
            {
                int changedCount = 0;
                int errorCount = 0;

                // Only rows whose Changed flag is false are visited, and each visited row costs
                // one recursive search of the function block by FBAddress and FBID.
                foreach (var uiRow in _dataProvider.Items.Where(v => !v.Changed))
                {
                    var portBase = Schema.FunctionBlock.FindPortRecursive(uiRow.FBAddress, uiRow.FBID);

                    // A row whose port is not found counts one error and is skipped without
                    // touching anything else.
                    if (portBase == null)
                    {
                        errorCount++;
                        continue;
                    }
                    switch (ListType)
                    {
                        // Database rows are passed over with no write and without changing either
                        // counter.
                        case ConstantTypes.Database:
                            break;

                        case ConstantTypes.Adr:
                            {
                                // double.TryParse uses the current culture, so the decimal
                                // separator follows the user's settings; text such as "abc" counts
                                // an error and leaves the value alone.
                                if (double.TryParse(uiRow.Value, out var value))
                                {
                                    // The port's current value is set directly; unlike most
                                    // branches below, no DefaultValue notification is raised.
                                    portBase.Current.Value = (DoubleN)value;
                                    changedCount++;
                                    uiRow.Changed = false;
                                }
                                else
                                {
                                    errorCount++;
                                }

                            }
                            break;

                        // The polling interval must parse as uint: "500" sets GetValueInterval to
                        // 500, while "-1" or "1.5" count an error.
                        case ConstantTypes.Value:
                            //abgefragt und change, neuer Wert wird übernommen

                            if (uint.TryParse(uiRow.AbfrageInterval, out var interval))
                            {
                                portBase.GetValueInterval = interval;
                                changedCount++;
                                uiRow.Changed = false;
                            }
                            else
                            {
                                errorCount++;
                            }

                            break;
                        // Ports whose PortMfc is not an IAbsPortConfig count an error; nothing is
                        // written for them.
                        case ConstantTypes.AbsPort:
                            //ABs Port
                            if (portBase.PortMfc is IAbsPortConfig port)
                            {                           

                                // Both fields must parse before either is written, so a bad
                                // standstill value leaves the run time untouched too.
                                if (uint.TryParse(uiRow.ABSLaufzeit, out var absRuntime))
                                {
                                    if (uint.TryParse(uiRow.ABSStehzeit, out var absStoretimeHours))
                                    {
                                        port.RuntimeSEC = absRuntime;
                                        // Standstill is entered in hours and stored in seconds: 2
                                        // becomes 7200, and 0 becomes 0.
                                        port.DelaySEC = absStoretimeHours * 3600;
                                        // Notifies listeners that the port's shown default
                                        // changed; the Message, NetSnd, CBus and Bacnet branches
                                        // do the same after a successful write, while Adr, Value
                                        // and HistoryFilter do not.
                                        portBase.RaisePropertyChanged("DefaultValue");
                                        changedCount++;
                                        uiRow.Changed = false;
                                    }
                                    else
                                    {
                                        errorCount++;
                                    }
                                }
                                else
                                {
                                    errorCount++;
                                }
                            }
                            else
                            {
                                errorCount++;
                            }

                            break;
                        // Any MessagePort takes the row's Message text as it is, with no parsing
                        // or length check; other port types count an error.
                        case ConstantTypes.Message:
                            {
                                //Message
                                if (portBase is MessagePort messagePort)
                                {

                                    messagePort.DefaultMessageText = uiRow.Message;

                                    portBase.RaisePropertyChanged("DefaultValue");
                                    changedCount++;
                                    uiRow.Changed = false;
                                }
                                else
                                {
                                    errorCount++;
                                }
                            }

                            break;
                        case ConstantTypes.NetSnd:
                            // A port that is not a NetSndPort passes through with neither a change
                            // nor an error counted.
                            if (portBase is NetSndPort netSnd)
                            {
                                // The port must fit a ushort, 0 to 65535, so "70000" fails;
                                // CheckHostname must also accept the host text before anything is
                                // written.
                                if (ushort.TryParse(uiRow.NetPort, out var netPort))
                                {
                                    if (netSnd.CheckHostname(uiRow.NetHost))
                                    {
                                        // Host, port and receive port name are set together only
                                        // after both checks pass, so a row never leaves a
                                        // half-updated sender.
                                        netSnd.Hostnames = uiRow.NetHost;
                                        netSnd.Port = netPort;
                                        netSnd.ReceivePortName = uiRow.NetRcvPort;

                                        portBase.RaisePropertyChanged("DefaultValue");
                                        changedCount++;
                                        uiRow.Changed = false;
                                    }
                                    else
                                    {
                                        errorCount++;
                                    }


                                }
                                else
                                {
                                    errorCount++;
                                }

                            }


                            break;
                        // Either bus slave port type is accepted; any other port counts an error.
                        case ConstantTypes.CBus:
                            {
                                var busRcv = portBase as BusSlaveRcvPort;
                                var busSnd = portBase as BusSlaveSndPort;
                                if (busRcv != null || busSnd != null)
                                {
                                    // RegisterID must parse as ushort and lie in 1 to 9998: 0 and
                                    // 9999 count errors, while 1 and 9998 are written.
                                    if (ushort.TryParse(uiRow.RegisterID, out var registerId))
                                    {
                                        if (busRcv != null)
                                        {
                                            if (registerId >= 1 && registerId <= 9998)
                                            {
                                                busRcv.RegisterID = registerId;
                                                portBase.RaisePropertyChanged("DefaultValue");
                                                changedCount++;
                                                uiRow.Changed = false;
                                            }
                                            else
                                            {
                                                errorCount++;
                                            }
                                        }

                                        if (busSnd != null)
                                        {
                                            if (registerId >= 1 && registerId <= 9998)
                                            {
                                                busSnd.RegisterID = registerId;
                                                portBase.RaisePropertyChanged("DefaultValue");
                                                changedCount++;
                                                uiRow.Changed = false;
                                            }
                                            else
                                            {
                                                errorCount++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        errorCount++;
                                    }
                                }
                                else
                                {
                                    errorCount++;
                                }
                            }

                            break;
                        // The interval is written to the connector with the row's ConId on this
                        // port, not to the port itself.
                        case ConstantTypes.HistoryFilter:
                            {
                                uint historyInterval;
                                // -1 maps to UInt32.MaxValue; any other value is cast to uint as
                                // it stands, so 60 stays 60.
                                if (uiRow.StatisticInterval == -1)
                                {
                                    historyInterval = UInt32.MaxValue;
                                }
                                else
                                {
                                    historyInterval = (UInt32)uiRow.StatisticInterval;
                                }

                                var connector = portBase.FindConnector(uiRow.ConId);
                                if (connector != null)
                                {
                                    connector.GetHistoryInterval1 = historyInterval;
                                    changedCount++;
                                    uiRow.Changed = false;
                                }
                                else
                                {
                                    // A port without a connector for this ConId counts one error.
                                    errorCount++;
                                }
                            
                            }
                            break;

                        // Any port with a PortMfc takes the parsed ObjectID into its BACnet
                        // config; a null PortMfc or non-numeric text counts an error.
                        case ConstantTypes.Bacnet:
                            {
                                var portMfc = portBase.PortMfc;
                                if (portMfc != null)
                                {
                                    if (uint.TryParse(uiRow.ObjectID, out var id))
                                    {
                                        portMfc.BacnetConfig.ObjectID = id;
                                        portBase.RaisePropertyChanged("DefaultValue");
                                        changedCount++;
                                        uiRow.Changed = false;
                                    }
                                    else
                                    {
                                        errorCount++;
                                    }
                                }
                                else
                                {
                                    errorCount++;
                                }

                            }
                            break;
                    }

                }
                // One summary box after the loop reports total changes and errors; it does not say
                // which rows failed.
                MessageBox.Show(Globals.GetResourceValue("DfTabStatus") + " " + changedCount + " Error: " + errorCount + "(Error-Property=red)", Globals.GetResourceValue("Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                // After at least one accepted history interval, the current schema's StatisticMode
                // is reset to None.
                if(changedCount>0 && ListType == ConstantTypes.HistoryFilter && Globals.CurrentSchema != null)
                {
                    Globals.CurrentSchema.StatisticMode = StatisticModes.None;
                }



            }
            catch (Exception)
            {
                // An exception anywhere in the loop lands here; writes already made to earlier
                // rows stay in the model, and the summary box above is not shown.
                MessageBox.Show(Globals.GetResourceValue("WrongFormatInTable"), Globals.GetResourceValue("InputWrong"), MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// The print preview uses the screen-oriented widths from GetGridWidths; the RTF and PDF
        /// exports use the all-pixel widths from GetRTFGridWidths, and all three share the title
        /// and alignments.
        /// </summary>
        private void Button_Print(object sender, RoutedEventArgs e)
        {
            var exportData = _dataProvider.GetExportDataConstantValues(ListType);

            // The schema builds the print list from the title, the rows and the per-column widths
            // and alignments for this ListType; the preview opens as a modal dialog.
            var preview = new PrintPreview(Schema.GetPrintList(GetHeaderText(), exportData, GetGridWidths(), GetAlignment()));

            preview.ShowDialog();
        }

        private void Button_RTF(object sender, RoutedEventArgs e)
        {
            var exportData = _dataProvider.GetExportDataConstantValues(ListType);

            // Same data and title as the print preview, but with the fixed pixel widths meant for
            // documents.
            Schema.ExportListToRTF(GetHeaderText(), exportData, GetRTFGridWidths(), GetAlignment());
        }

        private void Button_PDF(object sender, RoutedEventArgs e)
        {
            var exportData = _dataProvider.GetExportDataConstantValues(ListType);

            // Identical to the RTF export apart from the output format.
            Schema.ExportListToPDF(GetHeaderText(), exportData, GetRTFGridWidths(), GetAlignment());
        }

        /// <summary>
        /// Maps each ListType to a localized resource key for export titles; a type outside the
        /// switch gives an empty title.
        /// </summary>
        private string GetHeaderText()
        {
            switch (ListType)
            {
                case ConstantTypes.Adr:
                    return Globals.GetResourceValue("ListTitleAdresses");

                case ConstantTypes.PrioNummer:
                    return Globals.GetResourceValue("ListTitlePriorityOperator");

                case ConstantTypes.CBus:
                    return Globals.GetResourceValue("ConstantCBus");

                case ConstantTypes.NetSnd:
                    return Globals.GetResourceValue("ConstantNetwork");

                case ConstantTypes.Message:
                    return Globals.GetResourceValue("ListBoxMessage");

                case ConstantTypes.AbsPort:
                    return Globals.GetResourceValue("ListTitleAbsPorts");

                case ConstantTypes.Value:
                    return Globals.GetResourceValue("ListTitleValuePorts");

                case ConstantTypes.NAppl:
                    return Globals.GetResourceValue("ResourceNamedMessage");

                case ConstantTypes.Distributor:
                    return Globals.GetResourceValue("ListTitleDistributors");

                case ConstantTypes.Bacnet:
                    return Globals.GetResourceValue("ConstantBACnet");

                case ConstantTypes.Database:
                    return Globals.GetResourceValue("ResourceHistoryDataSets");

                case ConstantTypes.HistoryFilter:
                    return Globals.GetResourceValue("ResourceChangePortWAnalytics");

            }
            return string.Empty;
        }

        /// <summary>
        /// Per-column export alignment; for every handled type the array has as many entries as the
        /// matching arrays in GetGridWidths and GetRTFGridWidths, e.g. 7 for NetSnd and 8 for
        /// Value. Unhandled types return null.
        /// </summary>
        private TextAlignment[] GetAlignment()
        {
            switch (ListType)
            {
                case ConstantTypes.Adr:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center };

                case ConstantTypes.PrioNummer:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center };

                case ConstantTypes.CBus:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Left };

                case ConstantTypes.NetSnd:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Left, TextAlignment.Left, TextAlignment.Left };

                case ConstantTypes.Message:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Left};

                case ConstantTypes.AbsPort:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center };

                case ConstantTypes.Value:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center };

                case ConstantTypes.NAppl:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center };

                case ConstantTypes.Distributor:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center };

                case ConstantTypes.Bacnet:
                    // Six default entries; the default TextAlignment value is Left, so all six
                    // columns are left-aligned.
                    return new TextAlignment[6];//not exported!!

                case ConstantTypes.Database:
                    return new[] {TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center};

                case ConstantTypes.HistoryFilter:
                    return new[] { TextAlignment.Left, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center };

            }
            return null;
        }

        /// <summary>
        /// Widths for the print preview: most types give their first two columns GridUnitType.Auto
        /// and the rest fixed pixels, while Bacnet makes only its third column Auto. Unhandled
        /// types return null.
        /// </summary>
        private GridLength[] GetGridWidths()
        {
            switch (ListType)
            {
                case ConstantTypes.Adr:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.PrioNummer:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(210, GridUnitType.Auto), new GridLength(80, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.NAppl:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(210, GridUnitType.Auto), new GridLength(100, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel)};

                case ConstantTypes.Value:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(80, GridUnitType.Pixel), new GridLength(50, GridUnitType.Pixel), new GridLength(95, GridUnitType.Pixel), new GridLength(70, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel) };

                case ConstantTypes.AbsPort:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(50, GridUnitType.Pixel), new GridLength(50, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.Distributor:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(100, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel) };

                case ConstantTypes.Message:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(200, GridUnitType.Pixel) };

                case ConstantTypes.NetSnd:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(60, GridUnitType.Pixel), new GridLength(150, GridUnitType.Pixel) };

                case ConstantTypes.CBus:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.Bacnet:
                    return new[] { new GridLength(120, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(180, GridUnitType.Auto), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };
               
                case ConstantTypes.Database:
                    return new[] {new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(100, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel) };

                case ConstantTypes.HistoryFilter:
                    return new[] { new GridLength(180, GridUnitType.Auto), new GridLength(250, GridUnitType.Auto), new GridLength(100, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel) };

            }
            return null;
        }

        /// <summary>
        /// All-pixel widths for RTF and PDF, usually 210 and 250 (or 210 and 210) for the first two
        /// columns, which is wider than the print preview's values. Unhandled types return null.
        /// </summary>
        private GridLength[] GetRTFGridWidths()
        {
            switch (ListType)
            {
                case ConstantTypes.Adr:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(250, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.PrioNummer:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(210, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.NAppl:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(210, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(100, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };


                case ConstantTypes.Value:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(250, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(95, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.AbsPort:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(250, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.Distributor:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(250, GridUnitType.Pixel), new GridLength(150, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };

                case ConstantTypes.Message:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(250, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(200, GridUnitType.Pixel) };

                case ConstantTypes.NetSnd:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(210, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(90, GridUnitType.Pixel), new GridLength(70, GridUnitType.Pixel), new GridLength(180, GridUnitType.Pixel) };

                case ConstantTypes.CBus:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(210, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(90, GridUnitType.Pixel) };

                case ConstantTypes.Bacnet:

                    return new[] { new GridLength(120, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(180, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) }; //not exported
                case ConstantTypes.Database:
                    return new[] {new GridLength(210, GridUnitType.Pixel), new GridLength(250, GridUnitType.Pixel), new GridLength(150, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel)};

                case ConstantTypes.HistoryFilter:
                    return new[] { new GridLength(210, GridUnitType.Pixel), new GridLength(250, GridUnitType.Pixel), new GridLength(150, GridUnitType.Pixel), new GridLength(80, GridUnitType.Pixel) };
            }
            return null;
        }



        #endregion
        #endregion



    
     
    }
}
