/*
 * Models one connector of an OCPP 1.6 client charge point: it holds that connector's meter
 * readings and transaction state, forwards commands such as authorize, status and start/stop
 * transaction to its attached charge point, and turns flags from a connector history record into
 * events. The constructor sizes the measurement arrays and gets the manager from
 * OCPP_ManagerICLIENT.GetInstance, handing it a factory that builds OCPP_ICLIENT charge points.
 * When a charge point is attached, Vendor, Model, Username and Password are copied to it, and its
 * server-state and config events are relayed. SchemaStarted turns enabling on and CheckForEnable
 * then asks the manager to enable or disable the connector. SchemaStopping turns enabling off and
 * stops the manager's listeners.
 */
using System;
using Velvodor.OCPP16.Enums;

namespace Velvodor.OCPP16.CLIENT
{
    //-- Inherited from the OCPP_ConnectorClient class --
    public class OCPP_ConnectorICLIENT : OCPP_ConnectorClient
    {
        #region constructor

        /// <summary>
        /// Array lengths equal VoltageDIM (7), CurrentDIM (5), PowerDIM (4) and EnergyDIM (8).
        /// Every element starts null, which StartStopCharging treats as a missing reading.
        /// </summary>
        public OCPP_ConnectorICLIENT(CreateNewListenerDelegate createNewListenerDelegate)
        {
            Voltage = new double?[7];
            CurrentImport = new double?[5];
            CurrentExport = new double?[5];
            PowerActiveImportKW = new double?[4];
            PowerActiveExportKW = new double?[4];
            PowerReactiveImportKW = new double?[4];
            PowerReactiveExportKW = new double?[4];
            PowerFactor = new double?[4];
            Energy = new ulong?[8];

            EnabledListenerKey = string.Empty;

            OcppManager = OCPP_ManagerICLIENT.GetInstance(CreateNewChargePoint, createNewListenerDelegate);
        }

        /// <summary>
        /// Factory passed to the manager. Every charge point it builds is an OCPP_ICLIENT, and
        /// GetClientChargePoint's hard cast relies on that.
        /// </summary>
        private static IOCPP_ChargingPointClient CreateNewChargePoint(
            OCPP_Manager manager, string serverHostPath, string chargePointID)
        {
            return new OCPP_ICLIENT(manager, serverHostPath, chargePointID);
        }

        /// <summary>
        /// On null, the handlers are removed first because GetClientChargePoint reads ChargingPoint
        /// and would no longer reach the old charge point once base clears it.
        /// </summary>
        public override IOCPP_ChargingPoint ChargingPoint
        {
            set
            {
                if (value == null)
                {
                    GetClientChargePoint().ServerStateChanged -= Client_ServerStateChanged;
                    GetClientChargePoint().ConfigChanged -= OCPPCLIENT_ConfigChanged;

                    base.ChargingPoint = value;
                }
                else if (ChargingPoint == null || (object)ChargingPoint != (object)value)
                {
                    // Assigning the instance already attached is skipped, so the handlers are
                    // never subscribed twice. Vendor, Model and the credentials are copied only
                    // here, so setting Vendor or Model later does not update an attached charge
                    // point through this class.
                    base.ChargingPoint = value;
                    GetClientChargePoint().Vendor = Vendor;
                    GetClientChargePoint().Model = Model;
                    GetClientChargePoint().Username = Username;
                    GetClientChargePoint().Password = Password;

                    GetClientChargePoint().ServerStateChanged += Client_ServerStateChanged;
                    GetClientChargePoint().ConfigChanged += OCPPCLIENT_ConfigChanged;
                }
            }
        }

        /// <summary>
        /// Relays server-state changes only when the sender is an OCPP_ICLIENT. A change into
        /// Connecting is swallowed, and any other new state raises ServerStateChanged with empty
        /// args.
        /// </summary>
        private void Client_ServerStateChanged(object sender, EventArgs e)
        {
            OCPP_ICLIENT chargePoint = sender as OCPP_ICLIENT;
            if (chargePoint != null)
            {
                if (chargePoint.ServerState != ConnectionStates.Connecting)
                {
                    OnServerStateChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Config changes are relayed with empty args, and only when the sender is an OCPP_ICLIENT.
        /// </summary>
        private void OCPPCLIENT_ConfigChanged(object sender, EventArgs e)
        {
            OCPP_ICLIENT chargePoint = sender as OCPP_ICLIENT;
            if (chargePoint != null)
            {
                OnConfigChanged(EventArgs.Empty);
            }
        }
        #endregion

        #region event handling

        //This event is set if idTag was authorized.
        public event EventHandler IdTagAuthorized;
        /// <summary>
        /// Each raiser uses ?.Invoke, so raising with no subscribers does nothing. The raisers are
        /// protected virtual, so a subclass can intercept them.
        /// </summary>
        protected virtual void OnIdTagAuthorized(EventArgs args)
        {
            IdTagAuthorized?.Invoke(this, args);
        }
        //This event is set if transaction has changed.
        public event EventHandler TransactionChanged;
        protected virtual void OnTransactionChanged(EventArgs args)
        {
            TransactionChanged?.Invoke(this, args);
        }
        //This event is set if connector has to be unlocked.
        public event EventHandler UnlockConnector;
        protected virtual void OnUnlockConnector(EventArgs args)
        {
            UnlockConnector?.Invoke(this, args);
        }
        // THis event is set if ServerState has changed
        public event EventHandler ServerStateChanged;
        protected virtual void OnServerStateChanged(EventArgs args)
        {
            ServerStateChanged?.Invoke(this, args);
        }
        // This event is set if config has changed
        public event EventHandler ConfigChanged;
        protected virtual void OnConfigChanged(EventArgs args)
        {
            ConfigChanged?.Invoke(this, args);
        }
        // This event id set if a reset command is received
        public event EventHandler ResetConnector;
        protected virtual void OnResetConnector(EventArgs args)
        {
            ResetConnector?.Invoke(this, args);
        }
        //This event is set start charging
        public event EventHandler StartCharging;
        protected virtual void OnStartCharging(EventArgs args)
        {
            StartCharging?.Invoke(this, args);
        }
        //This event is set stop charging
        public event EventHandler StopCharging;
        protected virtual void OnStopCharging(EventArgs args)
        {
            StopCharging?.Invoke(this, args);
        }
        #endregion

        #region Public members
        /// <summary>
        /// Outside subscribers are cleared before the charge point is torn down, so the handler
        /// teardown below does not raise events to them.
        /// </summary>
        public override void Dispose()
        {
            IdTagAuthorized = null;
            TransactionChanged = null;
            UnlockConnector = null;
            ServerStateChanged = null;

            // Disposing the charge point removes this connector from it, which sets ChargingPoint to
            // null and detaches the state and config handlers.
            if (ChargingPoint != null)
            {
                ChargingPoint.Dispose();
                // Covers the case where disposing the charge point left it attached. Assigning
                // null runs the setter's detach path explicitly.
                if (ChargingPoint != null)
                    ChargingPoint = null;
            }

            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Hard cast: returns null when nothing is attached and throws InvalidCastException if a
        /// charge point of another type was assigned.
        /// </summary>
        private OCPP_ICLIENT GetClientChargePoint()
        {
            return (OCPP_ICLIENT)ChargingPoint;
        }

        #region private members

        private string _vendor;
        /// <summary>
        /// Vendor is one of the fields CheckForEnable requires, so each change re-runs the enable
        /// check.
        /// </summary>
        public string Vendor
        {
            get
            {
                return _vendor;
            }
            set
            {
                _vendor = value;
                CheckForEnable();
            }
        }

        private string _model;
        /// <summary>
        /// Model is not among the fields CheckForEnable tests, but setting it still re-runs the
        /// check.
        /// </summary>
        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                CheckForEnable();
            }
        }

        #endregion

        #region OCPP_Connector methods

        /// <summary>
        /// These overrides only delegate to base and do not call CheckForEnable, so changing
        /// ServerHostPath or ChargePointID through them does not re-run the enable check.
        /// </summary>
        public override string ServerHostPath { get => base.ServerHostPath; set => base.ServerHostPath = value; }
        public override string ChargePointID { get => base.ChargePointID; set => base.ChargePointID = value; }
        public override int ConnectorID { get => base.ConnectorID; set => base.ConnectorID = value; }

        /// <summary>
        /// Does nothing when no charge point is attached.
        /// </summary>
        public void Authorize(string startIdTag, bool localOnly)
        {
            GetClientChargePoint()?.Authorize(ConnectorID, startIdTag, localOnly);
        }

        /// <summary>
        /// Returns an empty string rather than null when no charge point is attached.
        /// </summary>
        public string AuthorizedIdTag
        {
            get
            {
                if (GetClientChargePoint() == null)
                    return string.Empty;

                return GetClientChargePoint().GetAuthorizedIdTag(ConnectorID);
            }
        }

        public void ResetIdTag()
        {
            GetClientChargePoint()?.ResetAuthorizedIdTag(ConnectorID);
        }

        /// <summary>
        /// Reports false when no charge point is attached.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (GetClientChargePoint() == null)
                    return false;

                return GetClientChargePoint().GetAvailable(ConnectorID);
            }
        }

        /// <summary>
        /// The status is stored even with no charge point attached and is sent as a
        /// StatusNotification when one is attached. RefreshHistory resends this stored value when a
        /// StatusNotification trigger is requested.
        /// </summary>
        public int ConnectorStatusID
        {
            get
            {
                return _connectorStatusID;
            }
            set
            {
                _connectorStatusID = value;
                GetClientChargePoint()?.StatusNotification(ConnectorID, _connectorStatusID);
            }
        }
        #endregion
        #region OCPP_Connector members

        private double? _currentOffered;
        public double? CurrentOffered 
        { 
            get {return _currentOffered; } 
            set { _currentOffered = value;} 
        }

        private byte? _SOC;
        public byte? SOC 
        { 
            get {return _SOC; } 
            set { _SOC = value;} 
        }

        private uint? _frequency;
        public uint? Frequency 
        { 
            get {return _frequency; } 
            set { _frequency = value;} 
        }

        private byte? _status;
        public byte? Status 
        { 
            get {return _status; } 
            set { _status = value;} 
        }

        public override bool ChargingOnOff
        { 
            get { return base.ChargingOnOff; }
            set { base.ChargingOnOff = value; } 
        }

        /// <summary>
        /// The transaction fields below have private setters. In this class RefreshHistory is their
        /// only writer.
        /// </summary>
        private ulong? _activeTransactionID;
        public ulong? ActiveTransactionID 
            { 
                get { return _activeTransactionID; }
                private set { _activeTransactionID = value; }
            }

        private int? _activeSeconds;
        public int? ActiveSeconds
        {
            get { return _activeSeconds; }
            private set { _activeSeconds = value; }
        }

        private ulong? _meterStartWh;
        public ulong? MeterStartWh
        {
            get { return _meterStartWh; }
            private set { _meterStartWh = value; }
        }

        private ulong? _meterStopWh;
        public ulong? MeterStopWh
        {
            get { return _meterStopWh; }
            private set { _meterStopWh = value; }
        }

        private Double?[] _voltage;
        public Double?[] Voltage
        {
            get { return _voltage; }
            private set { _voltage = value; }
        }

        private Double?[] _currentImport;
        public Double?[] CurrentImport
        {
            get { return _currentImport; }
            private set { _currentImport = value; }
        }

        private Double?[] _currentExport;
        public Double?[] CurrentExport
        {
            get { return _currentExport; }
            private set { _currentExport = value; }
        }

        private Double?[] _powerActiveImportKW;
        public Double?[] PowerActiveImportKW
        {
            get { return _powerActiveImportKW; }
            private set { _powerActiveImportKW = value; }
        }

        private Double?[] _powerActiveExportKW;
        public Double?[] PowerActiveExportKW
        {
            get { return _powerActiveExportKW; }
            private set { _powerActiveExportKW = value; }
        }

        private Double?[] _powerReactiveImportKW;
        public Double?[] PowerReactiveImportKW
        {
            get { return _powerReactiveImportKW; }
            private set { _powerReactiveImportKW = value; }
        }

        private Double?[] _powerReactiveExportKW;
        public Double?[] PowerReactiveExportKW
        {
            get { return _powerReactiveExportKW; }
            private set { _powerReactiveExportKW = value; }
        }

        private Double?[] _powerFactor;
        public Double?[] PowerFactor
        {
            get { return _powerFactor; }
            private set { _powerFactor = value; }
        }

        /// <summary>
        /// Array sizes used by the constructor: PowerDIM 4, CurrentDIM 5, VoltageDIM 7, EnergyDIM
        /// 8.
        /// </summary>
        public const int PowerDIM = 4;
        public const int CurrentDIM = 5;
        public const int VoltageDIM = 7;
        public const int EnergyDIM = 8;
        /// <summary>
        /// Indexes into Energy. For example, Energy[EnergyActiveImportRegisterID] is Energy[2], the
        /// reading StartStopCharging sends as the transaction meter value.
        /// </summary>
        public const int EnergyActiveExportRegisterID = 0;
        public const int EnergyActiveExportIntervalID = 1;
        public const int EnergyActiveImportRegisterID = 2;
        public const int EnergyActiveImportIntervalID = 3;
        public const int EnergyReactiveExportRegisterID = 4;
        public const int EnergyReactiveExportIntervalID = 5;
        public const int EnergyReactiveImportRegisterID = 6;
        public const int EnergyReactiveImportIntervalID = 7;
        private ulong?[] _energy;
        public ulong?[] Energy
        {
            get { return _energy; }
            private set { _energy = value; }
        }

        private bool _isCharging = false;
        public bool IsCharging
        {
            get { return _isCharging; }
            private set { _isCharging = value; }
        }

        private int _reset;
        public int Reset
        {
            get { return _reset; }
            private set { _reset = value; }
        }

        /// <summary>
        /// Copies one history snapshot into this connector, raises events for pending flags and
        /// sends any requested message. A stopped transaction sets all four transaction fields. A
        /// started one sets three and leaves MeterStopWh at its previous value. With neither
        /// timestamp set, all four are cleared. StartTransId must have a value whenever a timestamp
        /// is set, or .Value throws InvalidOperationException.
        /// </summary>
        internal void RefreshHistory(ConnectorHistoryICLIENT history)
        {
            IsCharging = history.IsCharging;

            if (history.StopTimestamp != null)
            {
                ActiveTransactionID = history.StartTransId.Value; 
                MeterStartWh = history.StartMeter; 
                MeterStopWh = history.StopMeter; 
                ActiveSeconds = history.Seconds; 
            }
            else if (history.StartTimestamp != null)
            {
                ActiveTransactionID = history.StartTransId.Value;
                MeterStartWh = history.StartMeter;
                ActiveSeconds = history.Seconds;
            }
            else
            {
                ActiveTransactionID = null;
                MeterStartWh = null;
                MeterStopWh = null;
                ActiveSeconds = null;
            }

            // Only one of start and stop is handled per call. If both flags are set, StartCharging
            // fires and SendRemoteStop stays set, so StopCharging fires on the next refresh.
            if (history.SendRemoteStart)
            {
                // Each flag is cleared before its event is raised, so a request fires once even if
                // a handler throws.
                history.SendRemoteStart = false;
                OnStartCharging(EventArgs.Empty);
            }
            else if (history.SendRemoteStop)
            {
                history.SendRemoteStop = false;
                OnStopCharging(EventArgs.Empty);
            }

            if (history.IdTagAuthorized)
            {
                history.IdTagAuthorized = false;
                OnIdTagAuthorized(EventArgs.Empty);
            }

            if (history.TransactionChanged)
            {
                history.TransactionChanged = false;
                OnTransactionChanged(EventArgs.Empty);
            }

            if (history.UnlockConnector)
            {
                history.UnlockConnector = false;
                OnUnlockConnector(EventArgs.Empty);
            }

            // Reset is copied to this connector before the event, so ResetConnector handlers can
            // read it. For example, history.Reset = 2 sets Reset to 2, fires ResetConnector, then
            // zeroes history.Reset, while Reset stays 2 until a later positive value.
            if (history.Reset > 0)
            {
                Reset = history.Reset;
                OnResetConnector(EventArgs.Empty);
                history.Reset = 0;
            }

            // RequestedMessage is not cleared here, so the same trigger is sent again on each
            // refresh while the history still carries it. Other trigger values, or having no
            // charge point, send nothing.
            switch (history.RequestedMessage)
            {
                case MessageTriggers.BootNotification:
                    GetClientChargePoint()?.SendBootNotification();
                    break;
                case MessageTriggers.Heartbeat:
                    GetClientChargePoint()?.SendHeartbeat();
                    break;
                case MessageTriggers.MeterValues:
                    GetClientChargePoint()?.SendMeterValues(this);
                    break;
                case MessageTriggers.StatusNotification:
                    GetClientChargePoint()?.StatusNotification(ConnectorID, _connectorStatusID);
                    break;
            }
        }

        #endregion

        #region ALPHA24 methods and members
        public string Version { get; } = "Packet Dispatcher (Rel 5.4.0)";
        #endregion

        /// <summary>
        /// Does nothing until SchemaStarted has set _enabled, so property changes made before then
        /// take effect only when SchemaStarted runs this check. Vendor, ServerHostPath and
        /// ChargePointID must all be non-empty to enable. Model, Username and Password are not
        /// tested.
        /// </summary>
        public void CheckForEnable()
        {
            if (_enabled)
            {
                if (
                    string.IsNullOrEmpty(Vendor) ||
                    string.IsNullOrEmpty(ServerHostPath) ||
                    string.IsNullOrEmpty(ChargePointID))
                {
                    //Disable listener and stop it if required
                    OcppManager.DisableConnector(this);
                }
                else 
                { 
                    OcppManager.EnableConnector(this); 
                }
            }
        }

        public void SchemaStarted()
        {
            _enabled = true;
            CheckForEnable();
        }

        /// <summary>
        /// With _enabled cleared, later CheckForEnable calls from property setters do nothing until
        /// SchemaStarted runs again.
        /// </summary>
        public void SchemaStopping()
        {
            _enabled = false;
            //Stop all listeners
            OcppManager.StopAllListeners();
        }

        /// <summary>
        /// Soft cast: false when nothing is attached or the charge point is not a client charge
        /// point. Otherwise the charge point must be both connected and registered.
        /// </summary>
        public bool ServerIsConnected
        {
            get {
                    IOCPP_ChargingPointClient clientPoint = ChargingPoint as IOCPP_ChargingPointClient;
                    return (clientPoint != null && clientPoint.ServerIsConnectedAndRegistered);
                }
        }

        /// <summary>
        /// ChargingOnOff chooses between starting and stopping a transaction, using Energy[2] (the
        /// active import register) as the meter value. For example, ChargingOnOff true with
        /// Energy[2] = 12345 calls StartTransaction(ConnectorID, 12345). A null reading is only
        /// logged and nothing is sent. With no charge point attached, the missing charge point is
        /// logged and the ?. makes the call do nothing.
        /// </summary>
        protected override void StartStopCharging()
        {
            if (GetClientChargePoint() == null)
                LogOCPP.Debug(ChargePointID + " : OCPPC not initialized.");

            if (ChargingOnOff)
            {
                if (Energy[2] == null)
                   LogOCPP.Debug(ChargePointID + " : Energy[2] is null.");
                else
                    GetClientChargePoint()?.StartTransaction(ConnectorID, Energy[2].Value);
            }
            else 
            { 

                if (Energy[2] == null)
                    LogOCPP.Debug(ChargePointID + " : Energy[2] is null.");
                else
                    GetClientChargePoint()?.StopTransaction(ConnectorID, Energy[2].Value);
            }
        }
    }
}
