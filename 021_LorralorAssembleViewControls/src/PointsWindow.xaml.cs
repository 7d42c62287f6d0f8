/*
 * Backs a WPF points panel that binds to itself. It shows the local pool count and order ID,
 * per-protocol flags and labels computed from the assigned schema, the customer's server point
 * count, and a count read live from a controller over TCP. Setting Schema runs RefreshPoints,
 * which recalculates the summary and queries the upload service. A controller query runs as a
 * chain of events: GetPointsFromController disables the transfer button and connects, the
 * Connected handler asks for points info and starts receiving, and the PointsInfoReceived or
 * ErrorReceived handler updates the display or falls back through reset. The button handlers move
 * points between the local pool file, the customer's server account and a chosen file, and the
 * three server-facing ones first probe that the pool file can be opened for writing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.EventArgs;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Common.Config;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Services;
using Lorralor.Assemble.ViewModel.UploadService;
using Lorralor.Core.Encryption;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for PointsWindow.xaml
    /// </summary>
    public partial class PointsWindow : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Sets up the control's fixed state in one pass: string tables, bindings, the local pool
        /// snapshot, the controller client with its event wiring, and the upload service client;
        /// later calls rely on both client fields being set here.
        /// </summary>
        public PointsWindow()
        {
            InitializeComponent();
            // Registers the two named string tables on this control's Resources collection.
            Globals.AddResource(this.Resources, "vllangStringsTableProvider");
            Globals.AddResource(this.Resources, "assemblegridneuesStringsTableProvider");

            // The control is its own binding source, so the XAML shows whatever the properties
            // below report through PropertyChanged.
            this.DataContext = this;
            var p = new Pool();
            // LocalPoints and OrderID come from one Pool instance; OrderID is the Base64 text of
            // the byte hash Pool returns, and the same string is later sent as the order argument
            // of every GetPoints request.
            LocalPoints = p.GetPoints();
            OrderID = Convert.ToBase64String(p.GetHash());
            // The waiting and transfer rows start collapsed at zero height, and nothing in this
            // class reopens them.
            rowWaiting.Height = new GridLength(0);
            rowTransfer.Height = new GridLength(0);
            rowTransfers.Height = new GridLength(0);

            const string sendPort = "39";

            // Both constructor arguments are parsed from decimal text into bytes; Convert.ToByte
            // throws if a text is outside 0 to 255.
            _commClientVmtcp = new CommClientVMTCP(Convert.ToByte("167"), Convert.ToByte(sendPort));

            // The handlers are attached once here, before any Connect in GetPointsFromController,
            // so these three events drive the whole controller exchange.
            _commClientVmtcp.Connected += commClientVM_Connected;
            _commClientVmtcp.ErrorReceived += commClientVM_ErrorReceived;
            _commClientVmtcp.PointsInfoReceived += commClientVM_PointsInfoReceived;

            var customerService = Globals.CurrentSchema.ActiveCustomerServiceUrl;

            // A null or empty ActiveCustomerServiceUrl selects the shared default UploadService;
            // any other value gets a new client for that URL, and every server call in this class
            // goes through this one field.
            _uploadService = string.IsNullOrEmpty(customerService)
                ? WebServices.GetInstance().UploadService
                : WebServices.GetInstance().GetNewUploadServiceClient(customerService);

            // For schemas serialized later than Version6 the transfer button starts disabled,
            // though GetPointsControllerCommFailed can still enable it again.
            if (Globals.CurrentSchema.SerializeVersion > SerializeVersions.Version6) btnTransferPoints.IsEnabled = false;

            Unloaded += PointsWindow_Unloaded;
        }

        /// <summary>
        /// Last step of a controller query: takes the point count and summary from the controller
        /// reply and publishes them on the UI thread.
        /// </summary>
        void commClientVM_PointsInfoReceived(object sender, PointsEventArgs e)
        {
            var commClientVM = (CommClientQuaveTix)sender;
            try
            {
                // BeginInvoke only queues the update, so the catch covers failures to queue it,
                // and the finally disconnects without waiting for the queued code to run.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Example: -1 disables the transfer button and leaves the shown values alone;
                    // 0 or more sets the live label, the count and the summary; any other negative
                    // value changes nothing.
                    int cp = e.PointsInfo;
                    if (cp == -1) btnTransferPoints.IsEnabled = false;
                    if (cp >= 0)
                    {
                        ControllerPointsString = Globals.GetResourceValue("vlPointsWindowLive");
                        ControllerPoints = e.PointsInfo;
                        Points = e.Points;
                    }
                }));
            }
            catch (Exception)
            {
                reset();
            }
            finally
            {
                commClientVM?.Disconnect();
            }
        }

        /// <summary>
        /// The client is disconnected first, and reset runs in finally, so the display falls back
        /// to "----" even if Disconnect throws.
        /// </summary>
        void commClientVM_ErrorReceived(object sender, ErrorMessageEventArgs e)
        {
            var commClientVM = (CommClientQuaveTix)sender;
            try
            {
                commClientVM?.Disconnect();
            }
            finally
            {
                reset();
            }
        }

        /// <summary>
        /// Runs once the TCP connect has succeeded. It sends an AskPointsInfo request with an empty
        /// payload, then starts an asynchronous receive so the reply can reach the events wired in
        /// the constructor.
        /// </summary>
        void commClientVM_Connected(object sender, EventArgs e)
        {
            var commClientVM = (CommClientQuaveTix)sender;
            try
            {
                // The request is sent before the receive starts; if either call throws, the
                // display is reset and the client disconnected.
                commClientVM.Send(MessageType.AskPointsInfo, new byte[0]);
                commClientVM.ReceiveAsync();
            }
            catch (Exception)
            {
                reset();
                commClientVM?.Disconnect();
            }
        }

        void PointsWindow_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Backing field that RefreshPoints passes straight to the calculator, while the rest of
        /// RefreshPoints reads through the Schema getter.
        /// </summary>
        private SchemaRss _schema;
        public SchemaRss Schema
        {
            get
            {
                return _schema;
            }
            // Every assignment reruns RefreshPoints, even when the same object is assigned again,
            // and each rerun also makes a server request. The field is stored first because
            // RefreshPoints reads it.
            set
            {
                _schema = value;
                RefreshPoints();
            }
        }
        #region Points

        /// <summary>
        /// Bound display copy of Schema.ActiveIP, filled by RefreshPoints; GetPointsFromController
        /// connects using Globals.CurrentSchema.ActiveIP instead.
        /// </summary>
        private string _ipAddress = String.Empty;
        public string ActiveIP
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                OnPropertyChanged("ActiveIP");
            }
        }
        /// <summary>
        /// RefreshPoints sets this flag and the ones below to whether the matching count in Points
        /// is non-zero, so a negative count also reads as present.
        /// </summary>
        private bool _bacnetexists;
        public bool BacnetExists
        {
            get
            {
                return _bacnetexists;
            }
            set
            {
                _bacnetexists = value;
                OnPropertyChanged("BacnetExists");
            }
        }

        private bool _daliexists;
        public bool DaliExists
        {
            get
            {
                return _daliexists;
            }
            set
            {
                _daliexists = value;
                OnPropertyChanged("DaliExists");
            }
        }

        private bool _enoceanexists;
        public bool EnoceanExists
        {
            get
            {
                return _enoceanexists;
            }
            set
            {
                _enoceanexists = value;
                OnPropertyChanged("EnoceanExists");
            }
        }

        private bool _knxexists;
        public bool KnxExists
        {
            get
            {
                return _knxexists;
            }
            set
            {
                _knxexists = value;
                OnPropertyChanged("KnxExists");
            }
        }

        private bool _mbusexists;
        public bool MbusExists
        {
            get
            {
                return _mbusexists;
            }
            set
            {
                _mbusexists = value;
                OnPropertyChanged("MbusExists");
            }
        }

        private bool _modbusexists;
        public bool ModbusExists
        {
            get
            {
                return _modbusexists;
            }
            set
            {
                _modbusexists = value;
                OnPropertyChanged("ModbusExists");
            }
        }

        private bool _beckhoffexists;
        public bool BeckhoffExists
        {
            get
            {
                return _beckhoffexists;
            }
            set
            {
                _beckhoffexists = value;
                OnPropertyChanged("BeckhoffExists");
            }
        }

        private bool _phoenixexists;
        public bool PhoenixExists
        {
            get
            {
                return _phoenixexists;
            }
            set
            {
                _phoenixexists = value;
                OnPropertyChanged("PhoenixExists");
            }
        }

        private bool _wagoexists;
        public bool WagoExists
        {
            get
            {
                return _wagoexists;
            }
            set
            {
                _wagoexists = value;
                OnPropertyChanged("WagoExists");
            }
        }

        private bool _opcexists;
        public bool OpcExists
        {
            get
            {
                return _opcexists;
            }
            set
            {
                _opcexists = value;
                OnPropertyChanged("OpcExists");
            }
        }

        private bool _snmpexists;
        public bool SnmpExists
        {
            get
            {
                return _snmpexists;
            }
            set
            {
                _snmpexists = value;
                OnPropertyChanged("SnmpExists");
            }
        }

        private bool _smiexists;
        public bool SmiExists
        {
            get
            {
                return _smiexists;
            }
            set
            {
                _smiexists = value;
                OnPropertyChanged("SmiExists");
            }
        }

        private bool _codesysexists;
        public bool CodesysExists
        {
            get
            {
                return _codesysexists;
            }
            set
            {
                _codesysexists = value;
                OnPropertyChanged("CodesysExists");
            }
        }

        private bool _ocppExists;
        public bool OCPPExists
        {
            get
            {
                return _ocppExists;
            }
            set
            {
                _ocppExists = value;
                OnPropertyChanged("OCPPExists");
            }
        }

        private bool _mqttexists;
        public bool MQTTExists
        {
            get
            {
                return _mqttexists;
            }
            set
            {
                _mqttexists = value;
                OnPropertyChanged("MQTTExists");
            }
        }

        private bool _customexists;
        public bool CustomExists
        {
            get
            {
                return _customexists;
            }
            set
            {
                _customexists = value;
                OnPropertyChanged("CustomExists");
            }
        }

        /// <summary>
        /// RefreshPoints builds this label and the ones below from a fixed protocol name, a colon
        /// and the vlPointsPoint resource text; MQTT and OCPP have flags but no label.
        /// </summary>
        private string _bacnetText = String.Empty;
        public string BacnetText
        {
            get
            {
                return _bacnetText;
            }
            set
            {
                _bacnetText = value;
                OnPropertyChanged("BacnetText");
            }
        }

        private string _daliText = String.Empty;
        public string DaliText
        {
            get
            {
                return _daliText;
            }
            set
            {
                _daliText = value;
                OnPropertyChanged("DaliText");
            }
        }

        private string _enoceanText = String.Empty;
        public string EnoceanText
        {
            get
            {
                return _enoceanText;
            }
            set
            {
                _enoceanText = value;
                OnPropertyChanged("EnoceanText");
            }
        }

        private string _knxText = String.Empty;
        public string KNXText
        {
            get
            {
                return _knxText;
            }
            set
            {
                _knxText = value;
                OnPropertyChanged("KNXText");
            }
        }

        private string _mbusText = String.Empty;
        public string MBusText
        {
            get
            {
                return _mbusText;
            }
            set
            {
                _mbusText = value;
                OnPropertyChanged("MBusText");
            }
        }

        private string _modbusText = String.Empty;
        public string ModbusText
        {
            get
            {
                return _modbusText;
            }
            set
            {
                _modbusText = value;
                OnPropertyChanged("ModbusText");
            }
        }

        private string _beckhoffText = String.Empty;
        public string BeckhoffText
        {
            get
            {
                return _beckhoffText;
            }
            set
            {
                _beckhoffText = value;
                OnPropertyChanged("BeckhoffText");
            }
        }

        private string _phoenixText = String.Empty;
        public string PhoenixText
        {
            get
            {
                return _phoenixText;
            }
            set
            {
                _phoenixText = value;
                OnPropertyChanged("PhoenixText");
            }
        }

        private string _wagoText = String.Empty;
        public string WagoText
        {
            get
            {
                return _wagoText;
            }
            set
            {
                _wagoText = value;
                OnPropertyChanged("WagoText");
            }
        }

        private string _opcXmlText = String.Empty;
        public string OpcXmlText
        {
            get
            {
                return _opcXmlText;
            }
            set
            {
                _opcXmlText = value;
                OnPropertyChanged("OpcXmlText");
            }
        }

        private string _snmpText = String.Empty;
        public string SnmpText
        {
            get
            {
                return _snmpText;
            }
            set
            {
                _snmpText = value;
                OnPropertyChanged("SnmpText");
            }
        }

        private string _smiText = String.Empty;
        public string SmiText
        {
            get
            {
                return _smiText;
            }
            set
            {
                _smiText = value;
                OnPropertyChanged("SmiText");
            }
        }

        private string _codesysText = String.Empty;
        public string CodesysText
        {
            get
            {
                return _codesysText;
            }
            set
            {
                _codesysText = value;
                OnPropertyChanged("CodesysText");
            }
        }

        private string _customText = String.Empty;
        public string CustomText
        {
            get
            {
                return _customText;
            }
            set
            {
                _customText = value;
                OnPropertyChanged("CustomText");
            }
        }

        /// <summary>
        /// Always built from the vlPointsOffline resource, whatever the connection state.
        /// </summary>
        private string _isOnlineText = String.Empty;
        public string IsOnlineText
        {
            get
            {
                return _isOnlineText;
            }
            set
            {
                _isOnlineText = value;
                OnPropertyChanged("IsOnlineText");
            }
        }

        private string _totalText = String.Empty;
        public string TotalText
        {
            get
            {
                return _totalText;
            }
            set
            {
                _totalText = value;
                OnPropertyChanged("TotalText");
            }
        }

        /// <summary>
        /// Base64 string set in the constructor and passed unchanged as the order argument of each
        /// GetPoints request.
        /// </summary>
        private string _orderID = String.Empty;
        public string OrderID
        {
            get
            {
                return _orderID;
            }
            set
            {
                _orderID = value;
                OnPropertyChanged("OrderID");
            }
        }

        /// <summary>
        /// Count of points in the local pool, replaced after each operation by whatever
        /// Pool.GetPoints, Pools.MergeSdPool or Pool.AddPoints returns.
        /// </summary>
        private int _localPoints;
        public int LocalPoints
        {
            get
            {
                return _localPoints;
            }
            set
            {
                _localPoints = value;
                OnPropertyChanged("LocalPoints");
            }
        }

        /// <summary>
        /// Point count on the customer's server account, taken from GetPointCount or AddPoints
        /// responses; it keeps its previous value when the query in RefreshPoints fails.
        /// </summary>
        private int _serverPoints;
        public int ServerPoints
        {
            get
            {
                return _serverPoints;
            }
            set
            {
                _serverPoints = value;
                OnPropertyChanged("ServerPoints");
            }
        }

        /// <summary>
        /// Amount to move from the local pool to the server. Only values above 0 do anything, and
        /// the value is cleared after a completed transfer.
        /// </summary>
        private int _transferServer;
        public int TransferServer
        {
            get
            {
                return _transferServer;
            }
            set
            {
                _transferServer = value;
                OnPropertyChanged("TransferServer");
            }
        }

        /// <summary>
        /// Amount to fetch from the server into the local pool; only values above 0 start a
        /// request.
        /// </summary>
        private int _transferLocal;
        public int TransferLocal
        {
            get
            {
                return _transferLocal;
            }
            set
            {
                _transferLocal = value;
                OnPropertyChanged("TransferLocal");
            }
        }

        private int _transferLocalFromController;
        public int TransferLocalFromController
        {
            get
            {
                return _transferLocalFromController;
            }
            set
            {
                _transferLocalFromController = value;
                OnPropertyChanged("TransferLocalFromController");
            }
        }

        /// <summary>
        /// Starts as the literal "Waiting", becomes the vlPointsWindowLive resource on a live
        /// reply, and becomes "----" after any failure.
        /// </summary>
        private string _controllerPointsString = "Waiting";

        public string ControllerPointsString
        {
            get
            {
                return _controllerPointsString;
            }
            set
            {
                _controllerPointsString = value;
                OnPropertyChanged("ControllerPointsString");
            }
        }

        /// <summary>
        /// -1 marks a failed controller query, as set by GetPointsControllerCommFailed.
        /// </summary>
        private int _controllerPoints;
        public int ControllerPoints
        {
            get
            {
                return _controllerPoints;
            }
            set
            {
                _controllerPoints = value;
                OnPropertyChanged("ControllerPoints");
            }
        }

        /// <summary>
        /// Starts as an empty summary rather than null, so RefreshPoints can pass it to the
        /// calculator and read its counts before any controller reply. A reply replaces the whole
        /// object.
        /// </summary>
        private PointsSummary _points = new PointsSummary();
        public PointsSummary Points
        {
            get
            {
                return _points;
            }
            set
            {
                _points = value;
                OnPropertyChanged("Points");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when something has subscribed; the name passed must match
        /// the property name exactly for bindings to refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Points

        /// <summary>
        /// Single upload service client, chosen in the constructor and shared by RefreshPoints and
        /// all transfer handlers.
        /// </summary>
        private UploadServiceClient _uploadService;
        /// <summary>
        /// Single TCP client reused for every controller query; each query disconnects it and
        /// reconnects with fresh settings.
        /// </summary>
        private CommClientVMTCP _commClientVmtcp;

        /// <summary>
        /// Starts a controller query. The button is disabled synchronously; then, only when remote
        /// access is configured, the client is reconfigured from the current schema and connected,
        /// and the event handlers do the rest.
        /// </summary>
        public void GetPointsFromController(object sender, RoutedEventArgs e)
        {
            // Invoke with Send priority runs the disable on the dispatcher at once, before
            // DoEvents and the connect.
            Dispatcher.Invoke(new Action(GetPointsControllerComm), System.Windows.Threading.DispatcherPriority.Send);
            ExtensionMethods.DoEvents(Application.Current);
            if (ConnectionCheck.IsConfigured(ConnectionTypes.RemoteAccess, Globals.CurrentSchema))
            {
                // A client still connected from an earlier query is closed before the address,
                // port and timeouts are applied and Connect is called again.
                if (_commClientVmtcp != null && _commClientVmtcp.IsConnected) _commClientVmtcp.Disconnect();

                _commClientVmtcp.SetReceiveTimeout(3000);
                _commClientVmtcp.SetSendTimeout(3000);
                // IPAddress.Parse throws FormatException on text that is not an IP address, which
                // leaves this handler before Connect.
                _commClientVmtcp.IpAddress = IPAddress.Parse(Globals.CurrentSchema.ActiveIP);
                _commClientVmtcp.Port = Globals.CurrentSchema.ControlSystemPort;
                _commClientVmtcp.RefreshInterval = 0;
                _commClientVmtcp.Connect();
            }

        }

        /// <summary>
        /// Can be called from any event handler thread, because it queues the failure display on
        /// the dispatcher instead of touching controls directly.
        /// </summary>
        private void reset()
        {
            Dispatcher.BeginInvoke(new Action(GetPointsControllerCommFailed));
        }

        /// <summary>
        /// Restores the failure state: the transfer button is enabled again, the count is -1 and
        /// the label is "----".
        /// </summary>
        private void GetPointsControllerCommFailed()
        {
            btnTransferPoints.IsEnabled = true;
            ControllerPoints = -1;
            ControllerPointsString = "----";
        }

        private void GetPointsControllerComm()
        {
            // Disabled for the length of a query; in this class only GetPointsControllerCommFailed
            // enables it again.
            btnTransferPoints.IsEnabled = false;
        }

        /// <summary>
        /// Recomputes, in order, everything that depends on Schema: the points summary, the label
        /// texts, the bound IP, the server count and the per-protocol flags.
        /// </summary>
        private void RefreshPoints()
        {
            try
            {
                // The calculator gets the existing Points object and _schema. The Points reference
                // is not replaced here, so the explicit OnPropertyChanged("Points") below is what
                // makes bindings reread it.
                Calculator.GetTotalPoints(Points, _schema);

                BacnetText = String.Format("{0}: {1}", "BACnet", Globals.GetResourceValue("vlPointsPoint"));
                DaliText = String.Format("{0}: {1}", "DALI", Globals.GetResourceValue("vlPointsPoint"));
                EnoceanText = String.Format("{0}: {1}", "EnOcean", Globals.GetResourceValue("vlPointsPoint"));
                KNXText = String.Format("{0}: {1}", "KNX", Globals.GetResourceValue("vlPointsPoint"));
                MBusText = String.Format("{0}: {1}", "M-Bus", Globals.GetResourceValue("vlPointsPoint"));
                ModbusText = String.Format("{0}: {1}", "Modbus", Globals.GetResourceValue("vlPointsPoint"));
                SnmpText = String.Format("{0}: {1}", "SNMP", Globals.GetResourceValue("vlPointsPoint"));
                SmiText = String.Format("{0}: {1}", "SMI", Globals.GetResourceValue("vlPointsPoint"));
                CustomText = String.Format("{0}: {1}", "Custom", Globals.GetResourceValue("vlPointsPoint"));
                CodesysText = String.Format("{0}: {1}", "CODESYS", Globals.GetResourceValue("vlPointsPoint"));
                BeckhoffText = String.Format("{0}: {1}", "Beckhoff", Globals.GetResourceValue("vlPointsPoint"));
                PhoenixText = String.Format("{0}: {1}", "Phoenix", Globals.GetResourceValue("vlPointsPoint"));
                WagoText = String.Format("{0}: {1}", "WAGO", Globals.GetResourceValue("vlPointsPoint"));
                OpcXmlText = String.Format("{0}: {1}", "OPC XML", Globals.GetResourceValue("vlPointsPoint"));
                IsOnlineText = String.Format("Online: {0}", Globals.GetResourceValue("vlPointsOffline"));
                TotalText = String.Format("Total: {0}", Globals.GetResourceValue("vlPointsPoint"));
                OnPropertyChanged("Points");
                // A null Schema throws here at the latest; the outer catch then ends the refresh
                // without updating the server count or the flags.
                ActiveIP = Schema.ActiveIP;

                #region Server points
                // The server query has its own try, so a server failure only disables the save and
                // merge buttons, and the protocol flags below are still set.
                try
                {
                    ServerPoints = _uploadService.GetPointCount(Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword), PrivateConfig.CustomerID);
                }
                catch (Exception)
                {
                    btnSavePointsToServer.IsEnabled = false;
                    btnMergeSdPool.IsEnabled = false;
                }
                #endregion Server points


                // Example: a BacnetCount of 0 gives false, and a BacnetCount of 12 gives true.
                BacnetExists = Points.BacnetCount != 0;
                DaliExists = Points.DaliCount != 0;
                EnoceanExists = Points.EnoceanCount != 0;
                KnxExists = Points.KNXCount != 0;
                MbusExists = Points.MBusCount != 0;
                ModbusExists = Points.ModbusCount != 0;
                SnmpExists = Points.SnmpCount != 0;
                SmiExists = Points.SmiCount != 0;
                CustomExists = Points.CustomCount != 0;
                BeckhoffExists = Points.BeckhoffCount != 0;
                WagoExists = Points.WagoCount != 0;
                PhoenixExists = Points.PhoenixCount != 0;
                OpcExists = Points.OpcXmlCount != 0;
                CodesysExists = Points.CodesysCount != 0;
                MQTTExists = Points.MQTTCount != 0;
                OCPPExists = Points.OCPPCount != 0;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fetches the requested number of points for this order from the customer's server account
        /// and merges them into the local pool, then refreshes the server point count
        /// </summary>
        /// <param name="sender">The object we triggered the action and should return information to</param>
        /// <param name="e">The event arguments regarding this action, as given by the sender</param>
        private void ButtonSavePointsToServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A request of 0 or less does nothing and shows nothing.
                if (TransferLocal > 0)
                {
                    // The Pool is created and read to get PointsFilename; the count it returns is
                    // not used here.
                    var pool = new Pool();
                    pool.GetPoints();

                    try
                    {
                        // Opening the pool file for writing and closing it at once probes that it
                        // can be written before the server is asked for points; File.OpenWrite
                        // also creates the file if it is missing. On failure a warning names the
                        // file and no server call is made.
                        using (File.OpenWrite(pool.PointsFilename))
                        {
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(string.Format(Globals.GetResourceValue("vlActiveProjectFileisLocked"), pool.PointsFilename), Globals.GetResourceValue("vlActiveProjectWarning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // The request carries the user, the password as passed through
                    // Encrypt.EncryptTripleDes, the customer ID, this control's OrderID and the
                    // requested amount.
                    var ret = _uploadService.GetPoints(Schema.ActiveCustomerServiceUser,
                                                        Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                        PrivateConfig.CustomerID, OrderID, TransferLocal);
                    // A null answer skips the merge but still refreshes the server count and
                    // clears the request.
                    if (ret != null)
                        try
                        {
                            // On success LocalPoints becomes the value MergeSdPool returns; a
                            // 24-hour span is passed as the second argument.
                            LocalPoints = Pools.MergeSdPool(ret, new TimeSpan(24, 0, 0));
                        }
                        catch (Exception x)
                        {
                            // When the merge throws, the same amount is added back to the server
                            // account. The account ID is fetched and decoded from Base64 into an
                            // SdCardPool, SetDbPoints builds the data for TransferLocal points,
                            // and AddPoints sends it. If GetID fails or returns nothing, no points
                            // are added back.
                            var id = String.Empty;
                            try
                            {
                                id = _uploadService.GetID(Schema.ActiveCustomerServiceUser,
                                                          Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                          PrivateConfig.CustomerID);
                            }
                            catch (Exception)
                            {
                            }

                            if (!string.IsNullOrEmpty(id))
                            {
                                var cv = new SdCardPool(Convert.FromBase64String(id));
                                var taf = cv.SetDbPoints(TransferLocal);
                                ServerPoints = _uploadService.AddPoints(Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                                              PrivateConfig.CustomerID, taf);
                            }

                            // The merge error is shown after any add-back attempt, so the user
                            // sees it in both cases.
                            MessageBox.Show(x.Message, "Oops!!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    // Re-reads the server count, which overwrites any value AddPoints set above.
                    ServerPoints = _uploadService.GetPointCount(Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                                PrivateConfig.CustomerID);
                    // Cleared only after the count is re-read, so an exception before this point
                    // leaves the request in place for another click.
                    TransferLocal = 0;
                }
            }
            catch (Exception x)
            {
                // Server or file errors that escape the inner blocks end up here as a plain
                // message box.
                MessageBox.Show(x.Message, "Oops!!!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Fetches the requested number of points for this order from the customer's server account
        /// and merges them into the local pool, without resetting the requested amount
        /// </summary>
        /// <param name="sender">The object we triggered the action and should return information to</param>
        /// <param name="e">The event arguments regarding this action, as given by the sender</param>
        private void ButtonTransferPointsFromController_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Follows the same flow as ButtonSavePointsToServer_Click up to the count refresh,
                // except that ret is merged without a null test.
                if (TransferLocal > 0)
                {
                    var pool = new Pool();
                    pool.GetPoints();

                    try
                    {
                        // Same write probe as in the save handler: the points file must open for
                        // writing before any server request is made.
                        using (var f = File.OpenWrite(pool.PointsFilename))
                        {
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(string.Format(Globals.GetResourceValue("vlActiveProjectFileisLocked"), pool.PointsFilename), Globals.GetResourceValue("vlActiveProjectWarning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    var ret = _uploadService.GetPoints(Schema.ActiveCustomerServiceUser,
                                                       Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                       PrivateConfig.CustomerID, OrderID, TransferLocal);
                    try
                    {
                        // Uses a 24-hour span as in the save handler; on failure the catch below
                        // tries to give the TransferLocal points back to the server account.
                        LocalPoints = Pools.MergeSdPool(ret, new TimeSpan(24, 0, 0));
                    }
                    catch (Exception x)
                    {
                        var retValue = String.Empty;
                        try
                        {
                            retValue = _uploadService.GetID(Schema.ActiveCustomerServiceUser,
                                                      Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                      PrivateConfig.CustomerID);
                        }
                        catch (Exception)
                        {
                        }

                        // The add-back runs only when GetID returned a non-empty ID; a failed
                        // GetID is swallowed above and leaves retValue empty.
                        if (!string.IsNullOrEmpty(retValue))
                        {
                            var cv = new SdCardPool(Convert.FromBase64String(retValue));
                            var taf = cv.SetDbPoints(TransferLocal);
                            ServerPoints = _uploadService.AddPoints(Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                                          PrivateConfig.CustomerID, taf);
                        }

                        MessageBox.Show(x.Message, "Oops!!!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    // The server count is refreshed whether the merge succeeded or not, provided
                    // no earlier call threw.
                    ServerPoints = _uploadService.GetPointCount(Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword),
                                                                PrivateConfig.CustomerID);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "Oops!!!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Moves the requested number of points from the local pool to the customer's server account,
        /// provided the local pool holds enough points
        /// </summary>
        /// <param name="sender">The object we triggered the action and should return information to</param>
        /// <param name="e">The event arguments regarding this action, as given by the sender</param>
        private void ButtonTransferPointsFromServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a request above 0 starts anything.
                if (TransferServer > 0)
                {
                    var pool = new Pool();
                    // localCount is read before the probe and serves as the balance check below.
                    var localCount = pool.GetPoints();
                    try
                    {
                        using (File.OpenWrite(pool.PointsFilename))
                        {
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(string.Format(Globals.GetResourceValue("vlActiveProjectFileisLocked"), pool.PointsFilename), Globals.GetResourceValue("vlActiveProjectWarning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    string id = string.Empty;
                    try
                    {
                        // A failing GetID is swallowed and leaves id empty, which makes the
                        // transfer below skip without a message.
                        id = _uploadService.GetID(Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword), PrivateConfig.CustomerID);
                    }
                    catch (Exception)
                    {

                    }

                    // Example: with a localCount of 40, a request of 50 is skipped silently and
                    // TransferServer stays 50, while a request of 30 goes ahead.
                    if (!string.IsNullOrEmpty(id) && localCount >= TransferServer)
                    {
                        var ret = new SdCardPool(Convert.FromBase64String(id));
                        var taf = ret.SetDbPoints(TransferServer);

                        // The server is credited first and the local pool debited afterwards; if
                        // AddPoints throws, the pool is untouched and the catch shows the error.
                        ServerPoints = _uploadService.AddPoints(Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Schema.ActiveCustomerServicePassword), PrivateConfig.CustomerID, taf);
                        // The negative amount, together with the SdCardPool's Name, takes the same
                        // number of points out of the local pool.
                        pool.AddPoints(-TransferServer, ret.Name); //remove it local

                        // The local count is read back from the pool rather than computed, and
                        // then the request is cleared.
                        LocalPoints = pool.GetPoints();
                        TransferServer = 0;
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "Oops!!!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Merges a points file chosen by the user into the local pool and deletes the file;
        /// if the file cannot be deleted, the gained points are taken back out of the pool
        /// </summary>
        /// <param name="sender">The object we triggered the action and should return information to</param>
        /// <param name="e">The event arguments regarding this action, as given by the sender</param>
        private void btnMergeSdPool_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Allows selecting a single file, which must already exist.
                var openFileDialog1 = new OpenFileDialog
                {
                    Multiselect = false,
                    CheckFileExists = true,
                    FilterIndex = 1,
                };

                // The dialog result is not checked; a cancelled dialog leaves FileName empty,
                // which the test below treats as nothing to do.
                openFileDialog1.ShowDialog();
                if (!string.IsNullOrEmpty(openFileDialog1.FileName))
                {
                    var points = new Pool();
                    // pl holds the pool count before the merge, which is needed to undo the gain
                    // if the file cannot be deleted.
                    var pl = points.GetPoints();

                    // The file's bytes are merged with a 28-day span, wider than the 24 hours used
                    // for server transfers, and the returned value becomes LocalPoints directly.
                    var pointsGained = Pools.MergeSdPool(File.ReadAllBytes(openFileDialog1.FileName), new TimeSpan(28 * 24, 0, 0));
                    LocalPoints = pointsGained;
                    try
                    {
                        File.Delete(openFileDialog1.FileName);
                    }
                    catch (Exception)
                    {
                        // The merged file is deleted; if that fails, the gain is taken back out.
                        // Example: a pl of 100 and a merge result of 130 give AddPoints(-30), and
                        // LocalPoints then shows the count the pool returns.
                        LocalPoints = points.AddPoints(-(pointsGained - pl), points.Name);
                    }

                }
            }
            catch (Exception)
            {
                // Any failure, such as an unreadable file or a failed merge, ends the handler
                // without a message.
                return;
            }
        }

    }
}
