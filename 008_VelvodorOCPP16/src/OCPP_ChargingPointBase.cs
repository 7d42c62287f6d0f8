using Newtonsoft.Json.Linq;
using Velvodor.OCPP16.MessageBase;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Velvodor.OCPP16
{
    /// <summary>
    /// Base class for a charging point in the OCPP communication
    /// </summary>
    public abstract class OCPP_ChargingPointBase : IOCPP_ChargingPoint
    {
        #region Fields
        /// <summary>
        /// Key of this charger
        /// </summary>
        private string _listenerKey;

        /// <summary>
        /// The responsible management instance
        /// </summary>
        private OCPP_Manager _manager;

        /// <summary>
        /// The charge point ID
        /// </summary>
        private string _chargePointID;

        /// <summary>
        /// The anonymous ID of the tag received from clients
        /// </summary>
        private string _anonymousIdTag;

        /// <summary>
        /// The path of the host ID of the charger, given by server
        /// </summary>
        private string _serverHostPath;

        /// <summary>
        /// For debugging purpose it is possible to enable output to the console
        /// </summary>
        private bool _trace;

        /// <summary>
        /// enables the output of the request-response-management
        /// </summary>
        private bool _traceStayingActivated;

        /// <summary>
        /// enables the output of the processed messages
        /// </summary>
        private bool _traceMessages;

        /// <summary>
        /// enables the output of changed configuration values
        /// </summary>
        protected bool _traceConfiguration;

        /// <summary>
        /// if the registration is already accepted
        /// </summary>
        private bool _isRegistrationAccepted;

        /// <summary>
        /// the interval of the charging point that a Heartbeat need to be send
        /// </summary>
        private uint _heartbeatInterval;

        /// <summary>
        /// the interval of the charging point that meter values need to be send
        /// </summary>
        private uint _meterValueSampleInterval;

        /// <summary>
        /// the interval used for sending meter values and status notification messages on transaction basis
        /// </summary>
        private ushort _transactionMessageRetryInterval;

        /// <summary>
        /// if the records of Metervalues need to be alligned at the clock
        /// </summary>
        private bool _useClockalignedMetervalues;

        /// <summary>
        /// The Processor instance of the communication
        /// </summary>
        private OCPP_ProcessorBase m_processor;

        /// <summary>
        /// The message list to be processed which be loaded by the processor
        /// element Json
        /// </summary>
        private ConcurrentQueue<JArray> _serverQueue;

        /// <summary>
        /// The current state of the CP, is updated by the processor
        /// </summary>
        private ConnectionStates _serverState;

        /// <summary>
        /// the current client state
        /// </summary>
        private ConnectionStates _clientState;

        /// <summary>
        /// The message list to be processed which be loaded by the processor
        /// element Json
        /// </summary>
        private ConcurrentQueue<JArray> _clientQueue;

        /// <summary>
        /// Message list with the requests, waiting for confirmation
        /// </summary>
        private Dictionary<string, IRequest> _requests = new Dictionary<string, IRequest>();
        #endregion

        #region delegate event
        /// <summary>
        /// event is fired, when the CST is changed from either sides
        /// </summary>
        public event EventHandler ServerStateChanged;

        /// <summary>
        /// event is fired, when the configuration is changed
        /// </summary>
        public event EventHandler ConfigChanged;

        /// <summary>
        /// event is fired, when the client state is changed
        /// </summary>
        public event EventHandler ClientStateChanged;
        #endregion

        /// <summary>
        /// The key of idTags is enabled or not
        /// </summary>
        protected readonly string KeyLocalAuthListEnabled = "LocalAuthListEnabled";

        /// <summary>
        /// The list of Configkeys which can be written by server
        /// </summary>
        protected List<string> WriteableConfigKeys = new List<string>(new string[] {
            "HeartbeatInterval",
            "MeterValueSampleInterval",
            "TransactionMessageRetryInterval",
            "AnonymusIdTag"
        });

        /// <summary>
        /// The list of Configkeys which locked
        /// </summary>
        protected List<string> ReadonlyConfigKeys = new List<string>(new string[] {
            "NumberOfConnectors",
            "GetConfiguration.maxKeys"
        });

        /// <summary>
        /// If a ChargingPoint object has created, the following paleameters need to be specified
        /// </summary>
        /// <param name="manager">The mananager who is responsible for this charger</param>
        /// <param name="serverHostPath">The address path for the communication, </param>
        /// <param name="chargePointID">The charge point ID which will be sent Server as well</param>
        public OCPP_ChargingPointBase(OCPP_Manager manager, string serverHostPath, string chargePointID)
        {
            // Defaults: heartbeat every 60, meter samples every 10 and transaction message retries
            // every 5, in the units those config keys use.
            this.HeartbeatInterval = 60;
            this.MeterValueSampleInterval = 10;
            this.TransactionMessageRetryInterval = 5;
            this.UseClockalignedMetervalues = true;
            this._serverQueue = new ConcurrentQueue<JArray>();
            this._clientQueue = new ConcurrentQueue<JArray>();
            this.Trace = true;
            this.Manager = manager;
            this.AnonymousIdTag = "not @finished";
            this.ServerHostPath = serverHostPath;
            this.ChargePointID = chargePointID;
            // Called last, so an override of GetListenerKey can already read ChargePointID,
            // ServerHostPath and Manager; fields set in a subclass's own constructor are not set
            // yet at this point.
            this._listenerKey = this.GetListenerKey();
        }

        /// <summary>
        /// override this function to return the listener key for this charging point.
        /// </summary>
        /// <returns>Key</returns>
        public abstract string GetListenerKey();

        /// <summary>
        /// override this function to return, if received messages are sent forward to the opposite side
        /// </summary>
        /// <param name="onServer">sender is a CP or from server side</param>
        /// <returns>if the messages are sent forward</returns>
        protected abstract bool GetSendForward(bool onServer);

        /// <summary>
        /// takes over the settings of another charging point
        /// </summary>
        /// <param name="old">the charging point the settings are taken from</param>
        public abstract void CloneSettings(IOCPP_ChargingPoint old);

        /// <summary>
        /// refreshes a connector of the charging point
        /// </summary>
        /// <param name="connector">the connector to be refreshed</param>
        public abstract void RefreshConnector(OCPP_ConnectorBase connector);

        /// <summary>
        /// The listener key for connection in the server pool
        /// </summary>
        public string ListenerKey { get { return _listenerKey; } }

        /// <summary>
        /// If the ChargingPoint object is not created by user
        /// the the manager must be created and sent as parameter
        /// </summary>
        public OCPP_Manager Manager
        {
            get { return _manager; }
            private set { _manager = value; }
        }

        /// <summary>
        /// Charger ID is given by the user or from charge point
        /// </summary>
        public string ChargePointID
        {
            get { return _chargePointID; }
            set { _chargePointID = value; }
        }

        /// <summary>
        /// ID to make identity to the host of server. In OCPP16 specification this parameter need to be "/"
        /// </summary>
        public string ServerHostPathID
        {
            get
            {
                if (ServerHostPath.EndsWith("/"))
                    return ServerHostPath + ChargePointID;
                return ServerHostPath + "/" + ChargePointID;
            }
        }

        /// <summary>
        /// every connected charging point needs to have an AnonymousIdTag    
        /// </summary>
        public string AnonymousIdTag
        {
            get
            {
                return _anonymousIdTag;
            }

            set
            {
                _anonymousIdTag = value;
            }
        }

        /// <summary>
        /// charging point server host path
        /// </summary>
        public string ServerHostPath
        {
            get
            {
                return _serverHostPath;
            }

            set
            {
                _serverHostPath = value;
            }
        }

        /// <summary>
        /// For debugging purpose it is possible to enable output to the console
        /// </summary>
        public bool Trace
        {
            get
            {
                return _trace;
            }

            set
            {
                _trace = value;
            }
        }

        /// <summary>
        /// true, if no connector is assigned to the charging point
        /// </summary>
        public bool IsNotAssigned { get { return OCPP_Connectors.Count < 1; } }


        /// <summary>
        /// connectors of a charger
        /// </summary>
        protected List<OCPP_ConnectorBase> OCPP_Connectors = new List<OCPP_ConnectorBase>();

        #region Parameter
        /// <summary>
        /// if the registration is already accepted
        /// </summary>
        protected bool _registrationAccepted { get { return this._isRegistrationAccepted; } set { this._isRegistrationAccepted = value; } }

        /// <summary>
        /// the Interval of the charging point that a Heartbeat need to be send
        /// </summary>
        protected uint HeartbeatInterval { get { return this._heartbeatInterval; } set { this._heartbeatInterval = value; } }

        /// <summary>
        /// the Interval of the charging point that meter values need to be send
        /// </summary>
        protected uint MeterValueSampleInterval { get { return this._meterValueSampleInterval; } set { this._meterValueSampleInterval = value; } }

        /// <summary>
        /// the interval used for sending meter values and status notification messages on transaction basis
        /// </summary>
        protected ushort TransactionMessageRetryInterval { get { return this._transactionMessageRetryInterval; } set { this._transactionMessageRetryInterval = value; } }

        /// <summary>
        /// if the records of Metervalues need to be alligned at the clock
        /// </summary>
        protected bool UseClockalignedMetervalues { get { return this._useClockalignedMetervalues; } set { this._useClockalignedMetervalues = value; } }

        #endregion

        #region messager processor
        /// <summary>
        /// The Processor instance of the communication
        /// </summary>
        public OCPP_ProcessorBase Processor
        {
            get
            {
                return this.m_processor;
            }
            set
            {
                this.m_processor = value;
            }
        }

        /// <summary>
        /// The message list to be processed which be loaded by the processor
        /// element Json
        /// </summary>
        public ConcurrentQueue<JArray> ServerQueue { get { return this._serverQueue; } private set { this._serverQueue = value; } }

        /// <summary>
        /// The current state of the CP, is updated by the processor
        /// </summary>
        public ConnectionStates ServerState
        {
            get
            {
                return this._serverState;
            }
            set
            {
                // The event fires only on an actual change, so setting the same state again stays
                // silent.
                if (value != _serverState)
                {
                    _serverState = value;
                    OnServerStateChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// if the CP is registered at the Server
        /// </summary>
        public bool ServerIsConnectedAndRegistered
        {
            get
            {
                // Both conditions are required: an accepted registration alone is not enough while
                // the server connection is down.
                return this._registrationAccepted && this.ServerState == ConnectionStates.Connected;
            }
        }

        /// <summary>
        /// the current client state
        /// </summary>
        public ConnectionStates ClientState { get { return this._clientState; } set { if (value != _clientState) { this._clientState = value; OnClientStateChanged(EventArgs.Empty); } } }

        /// <summary>
        /// The message list to be processed which be loaded by the processor
        /// element Json
        /// </summary>
        public ConcurrentQueue<JArray> ClientQueue {
            get {
                return _clientQueue;
            }

            private set {
                _clientQueue = value;
            }
        }
        #endregion

        #region call back events
        /// <summary>
        /// notifiying all connectors that the state of the CP is changed
        /// </summary>
        /// <param name="args">undefined parameter</param>
        protected virtual void OnServerStateChanged(EventArgs args)
        {
            ServerStateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// notifiying all connectors that the configuration of the CP is changed
        /// </summary>
        /// <param name="args">undefined parameter</param>
        protected virtual void OnConfigChanged(EventArgs args)
        {
            ConfigChanged?.Invoke(this, args);
        }

        /// <summary>
        /// notifiying all connectors that the client of connector is changed
        /// </summary>
        /// <param name="args">undefined parameter</param>
        protected virtual void OnClientStateChanged(EventArgs args)
        {
            // Server-side connectors are told to refresh their status before outside subscribers
            // see the client state change.
            foreach (var connector in OCPP_Connectors)
                if (connector is OCPP_ConnectorServer server)
                    server.OnConnectorStatusChanged();
            ClientStateChanged?.Invoke(this, args);
        }
        #endregion

        #region Config
        /// <summary>
        /// will be called from OCPP_Connector___Server, when it is ready.
        /// </summary>
        public void SetListenerKey()
        {
            // Recomputes the key once the values it depends on may have changed after
            // construction.
            this._listenerKey = this.GetListenerKey();
        }

        /// <summary>
        /// save configuration values
        /// </summary>
        /// <param name="dataKey">the configuration key</param>
        /// <param name="dataValue"></param>
        /// <returns></returns>
        protected virtual bool SaveConfigValue(string dataKey, string dataValue)
        {
            var isSaved = true;

            try
            {
                LogOCPP.Debug(ChargePointID + ":SaveConfigValue : " + dataKey + " => " + dataValue + " << ");
                switch (dataKey)
                {
                    case "HeartbeatInterval":
                        // Parsed with the current culture, unlike the two other numeric keys,
                        // which use the invariant culture.
                        HeartbeatInterval = uint.Parse(dataValue);
                        break;

                    case "MeterValueSampleInterval":
                        MeterValueSampleInterval = uint.Parse(dataValue, CultureInfo.InvariantCulture);
                        break;

                    case "TransactionMessageRetryInterval":
                        TransactionMessageRetryInterval = ushort.Parse(dataValue, CultureInfo.InvariantCulture);
                        break;

                    case "AnonymusIdTag":
                        AnonymousIdTag = dataValue;
                        break;

                    // Keys not listed here, including the read-only ones, are reported as not
                    // saved.
                    default:
                        isSaved = false;
                        break;
                }

                if (isSaved)
                    if (this.Trace || this._traceConfiguration)
                        LogOCPP.Debug("Set configuration value: '" + (isSaved ? "saved" : "nosaved") + "' for " + dataKey + ": " + dataValue);

            }
            catch (Exception _ex)
            {
                isSaved = false;
                LogOCPP.DebugExc("SaveConfigValue failed for " + dataKey + ": " + dataValue, _ex);
            }
            return isSaved;
        }

        /// <summary>
        /// get the configuration value of the charging point
        /// </summary>
        /// <param name="dataKey">the configuration key</param>
        /// <returns>the value</returns>
        protected virtual string GetConfigValue(string dataKey)
        {
            switch (dataKey)
            {
                case "HeartbeatInterval":
                    return HeartbeatInterval.ToString();
                case "NumberOfConnectors":
                    return OCPP_Connectors.Count.ToString();
                case "MeterValueSampleInterval":
                    return MeterValueSampleInterval.ToString();
                case "TransactionMessageRetryInterval":
                    return TransactionMessageRetryInterval.ToString();
                case "GetConfiguration.maxKeys":
                    // The maximum number of keys is the combined size of both key lists, currently
                    // 4 + 2 = 6.
                    return (WriteableConfigKeys.Count + ReadonlyConfigKeys.Count).ToString();
                case "AnonymusIdTag":
                    return AnonymousIdTag;
                // Unknown keys give an empty string rather than null.
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region connector association
        /// <summary>
        /// Detach a connector from the CP, which means the connector will then be offline
        /// </summary>
        /// <param name="ocpp_Connector">The connector to be released from the control of charging point</param>
        public void RemoveConnector(OCPP_ConnectorBase ocpp_Connector)
        {
            if (this.Trace) LogOCPP.Debug(this.ChargePointID + ":RemoveConnector");
            // The owner is cleared even if the connector is not in this list.
            ocpp_Connector.ChargingPoint = null;
            if (OCPP_Connectors.Contains(ocpp_Connector))
                OCPP_Connectors.Remove(ocpp_Connector);
        }

        /// <summary>
        /// Assigning an connector to the charging point, so the connector could receive the update and send the action together with the CP
        /// </summary>
        /// <param name="ocpp_Connector">the connector needs to be assigned to the CP for its actions, </param>
        public void AssignConnector(OCPP_ConnectorBase ocpp_Connector)
        {
            // A connector belongs to at most one charging point: it is detached from any other
            // owner before it is added here.
            if (ocpp_Connector.ChargingPoint != null && ocpp_Connector.ChargingPoint != this)
            {
                ocpp_Connector.ChargingPoint.RemoveConnector(ocpp_Connector);
            }
            // The Contains check keeps the list free of duplicates when the same connector is
            // assigned twice.
            if (!OCPP_Connectors.Contains(ocpp_Connector))
            {
                OCPP_Connectors.Add(ocpp_Connector);
            }

            if (ocpp_Connector.ChargingPoint == null || ocpp_Connector.ChargingPoint != this)
            {
                ocpp_Connector.ChargingPoint = this;
                if (this.Trace) LogOCPP.Debug(ChargePointID + ":AssignConnector");
            }
            // Both events fire on every call, even when the connector was already assigned to this
            // charging point.
            OnServerStateChanged(EventArgs.Empty);
            OnConfigChanged(EventArgs.Empty);
        }
        #endregion

        #region clearance
        /// <summary>
        /// an virtual disposer function to clear memory
        /// </summary>
        public virtual void Dispose()
        {
            // Clearing the handlers first stops subscribers from being notified during teardown;
            // states are set through the fields so no change events fire.
            this.ClientStateChanged = null;
            this.ServerStateChanged = null;
            this.ConfigChanged = null;
            this._clientState = ConnectionStates.Disconnected;
            this._serverState = ConnectionStates.Disconnected;
            // Always removes index 0 because RemoveConnector shrinks the list, so the loop ends
            // once every connector has been detached.
            while (OCPP_Connectors.Count > 0)
                this.RemoveConnector(OCPP_Connectors[0]);
            // Processor must have been set before Dispose is called, otherwise this throws.
            Processor.Dispose();
        }
        #endregion

        /// <summary>
        /// a queue sending a request Message to the server
        /// </summary>
        /// <param name="request">undefined request</param>
        protected void SendToServer(IRequest request)
        {
            SendRequest(request, ServerQueue);
        }

        /// <summary>
        /// a queue sending a request Message to the client
        /// </summary>
        /// <param name="request">undefined request</param>
        protected void SendToClient(IRequest request)
        {
            SendRequest(request, ClientQueue);
        }

        /// <summary>
        /// a function sending request messager to request queue for either server or client
        /// </summary>
        /// <param name="request">the undefined request</param>
        /// <param name="queue">the queue for server or client</param>
        protected void SendRequest(IRequest request, ConcurrentQueue<JArray> queue)
        {
            // A fresh GUID per request keeps message IDs unique, so the pending-request dictionary
            // does not collide in practice.
            var requestID = Guid.NewGuid().ToString();
            var action = request.GetType().Name;
            AddRequestIDWithPrefix(requestID, request);

            if (this.Trace) LogOCPP.Debug(ChargePointID + ":SendRequest " + requestID.ToString() + " : " + action);
            _SendRequest(request, requestID, action, queue);
        }

        /// <summary>
        /// builds the request message and puts it into the queue
        /// </summary>
        /// <param name="request">The request</param>
        /// <param name="requestID">The Id of the request</param>
        /// <param name="action">the action type name of the request</param>
        /// <param name="queue">The Queue the request needs to be sent</param>
        private void _SendRequest(IRequest request, string requestID, string action, ConcurrentQueue<JArray> queue)
        {
            var jsonmessage = request.ToJSON();
            // A request without a JSON payload is not queued, yet its ID was already stored by
            // SendRequest and stays pending until the one-hour cleanup.
            if (jsonmessage == null) return;
            JArray jArray = new JArray();
            jArray.Add(2);// "[2" for "Request"
            jArray.Add(requestID);
            // The action sent on the wire is the type name with "Request" removed, e.g.
            // "HeartbeatRequest" becomes "Heartbeat"; every occurrence of "Request" in the name is
            // removed.
            jArray.Add(action.Replace("Request", String.Empty));
            jArray.Add(jsonmessage != null ? jsonmessage : new JObject());
            if (this.Trace) LogOCPP.Debug(ChargePointID + ":sendRequest (JSON): " + jArray.ToString());
            queue.Enqueue(jArray);
        }

        /// <summary>
        /// store the new request to the wait-reply-request list
        /// </summary>
        /// <param name="requestID">id of the new request</param>
        /// <param name="request">the new request object</param>
        /// <param name="isServer">needs to be read for decision, which list to be handled</param>
        private void AddRequestIDWithPrefix(string requestID, IRequest request, bool? isServer = null)
        {
            string oldRequest = null;
            // Entries older than one hour count as stale; only the first stale entry found is
            // removed per call, so a backlog is trimmed one entry per new request.
            DateTime oldTime = DateTime.UtcNow.AddHours(-1);
            foreach (KeyValuePair<string, IRequest> req in _requests)
            {
                if (req.Value.RequestTimestamp < oldTime)
                {
                    oldRequest = req.Key;
                    break;
                }
            }
            if (oldRequest != null)
            {
                LogOCPP.Debug(ChargePointID + ":RemoveRequestID " + oldRequest);
                _requests.Remove(oldRequest);
            }

            // Keys carry a one-letter prefix naming who owns the pending request: "C" for requests
            // this charging point created itself (isServer null), "S" for requests forwarded from
            // the server side, "X" for requests forwarded from the client side. The same GUID
            // under different prefixes is kept as separate entries.
            string requestFull = (isServer == null ? "C" : ((isServer == true) ? "S" : "X")) + requestID;
            if (_requests.ContainsKey(requestFull))
            {
                _requests[requestFull] = request;
                if (this.Trace || this._traceStayingActivated) LogOCPP.Debug(ChargePointID + ":Replace ADD " + requestFull);
            }
            else
            {
                _requests.Add(requestFull, request);
                if (this.Trace || this._traceStayingActivated) LogOCPP.Debug(ChargePointID + ":ADD " + requestFull);
            }
        }

        /// <summary>
        /// performe the request-response-management
        /// </summary>
        /// <param name="requestID">the input request ID from eigher CP or Server. Response to the request</param>
        /// <param name="isServer">The setting, if the response is send by server side</param>
        /// <param name="sendForward">will be detected, if the request querry should be send forward</param>
        /// <returns>The request found</returns>
        private IRequest RemoveRequestIDWithPrefix(string requestID, bool isServer, ref bool sendForward)
        {
            if (string.IsNullOrEmpty(requestID)) { return null; }
            string requestFull;
            if (isServer)
            {
                // A result arriving on the server side answers a request that came in from the
                // client side and was forwarded, so it is looked up under "X"; on the client side
                // it answers one forwarded from the server, stored under "S".
                requestFull = "X" + requestID;
            }
            else
            {
                requestFull = "S" + requestID;
            }

            if (!_requests.ContainsKey(requestFull))
            {
                // Falls back to a request this charging point created itself when no forwarded
                // entry exists under the side-specific prefix.
                requestFull = "C" + requestID;
            }

            if (_requests.ContainsKey(requestFull))
            {
                var request = _requests[requestFull];
                _requests.Remove(requestFull);
                // Results for self-created requests are consumed here and never forwarded to the
                // opposite side, whatever GetSendForward returned.
                if (requestFull.StartsWith("C"))
                {
                    sendForward = false;
                }
                if (this.Trace || this._traceStayingActivated) LogOCPP.Debug(ChargePointID + ":REMOVED " + requestFull);
                return request;
            }
            else
            {
                LogOCPP.Debug(ChargePointID + ":NOT REMOVED " + requestFull);
                return null;
            }
        }

        /// <summary>
        /// a JSON message from connector to be sent
        /// </summary>
        /// <param name="response">the response factory output of connector</param>
        /// <param name="requestID">the request ID</param>
        /// <returns>The text string of the JSON</returns>
        private string _SendResponse(IResponse response, string requestID)
        {
            var jsonmessage = response.ToJSON();
            if (jsonmessage != null)
            {
                var jArray = new JArray();
                // CallResult frame [3, id, payload]; the same ID as the request lets the other
                // side match it.
                jArray.Add(3);// "[3" for "CallResult"
                jArray.Add(requestID);
                jArray.Add(jsonmessage);
                return Processor.JSON2String(jArray, null);
            }
            else return null;
        }

        #region properceed on data keyword
        /// <summary>
        /// to receive JSON, the request from server or CP to be processed
        /// </summary>
        /// <param name="decoded">_main input message string</param>
        /// <param name="onServer">sender is a CP or from server side</param>
        /// <param name="sendForward">if the JSON after a change should be sent forward to the opposite side</param>
        /// <param name="nextRequest">if the process is finished and the scheduleris allowed to send next request</param>
        /// <param name="isResponse">the return if the input message is a response</param>
        /// <returns>return of a changed message</returns>
        public byte[] ProcessTextMessage(byte[] decoded, bool onServer, out bool sendForward, out bool nextRequest, out bool isResponse)
        {
            string data = Encoding.UTF8.GetString(decoded);
            var response = ProcessTextMessage(data, onServer, out sendForward, out nextRequest, out isResponse);
            // A null reply means nothing was answered, and the original bytes are returned
            // unchanged so the caller can forward them as they came.
            if (response == null) return decoded;
            return Encoding.UTF8.GetBytes(response);
        }

        /// <summary>
        /// to receive JSON, the request from server or CP to be processed
        /// </summary>
        /// <param name="data">_main input message string</param>
        /// <param name="onServer">sender is a CP or from server side</param>
        /// <param name="sendForward">if the JSON after a change should be sent forward to the opposite side</param>
        /// <param name="nextRequest">if the process is finished and the scheduleris allowed to send next request</param>
        /// <param name="isResponse">the return if the input message is a response</param>
        /// <returns>return of a changed message</returns>
        public string ProcessTextMessage(string data, bool onServer, out bool sendForward, out bool nextRequest, out bool isResponse)
        {
            string prefix = this.ChargePointID + "/" + (onServer ? "Srv-" : "Cpo-") + ": ";
            isResponse = false;
            // Starts from the subclass default; request handling, result handling and the
            // overrides may change it before returning.
            sendForward = GetSendForward(onServer);

            try
            {
                var jsonArray = JArray.Parse(data);

                // A request must be exactly [2, id, action, object]; any other shape or type falls
                // through to the result, error or undefined branches.
                if (jsonArray.Count == 4 && jsonArray[0].Type == JTokenType.Integer && jsonArray[0].Value<byte>() == 2 && jsonArray[1].Type == JTokenType.String && jsonArray[2].Type == JTokenType.String && jsonArray[3].Type == JTokenType.Object)
                {
                    //REQUEST
                    nextRequest = false;
                    string requestID = jsonArray[1].Value<string>()?.Trim();
                    string action = jsonArray[2].Value<string>()?.Trim();
                    JObject requestData = jsonArray[3].Value<JObject>();

                    if (string.IsNullOrEmpty(requestID))
                    {
                        LogOCPP.Debug(prefix + "-R- missing message-ID [missing contact]");
                        return null;
                    }
                    else if (string.IsNullOrEmpty(action))
                    {
                        LogOCPP.Debug(prefix + "missing action");
                        return null;
                    }

                    // Boot notifications are left out of this first trace line; the trace below
                    // still logs them.
                    if (action != "BootNotification")
                    {
                        if (this.Trace || this._traceMessages) LogOCPP.Debug(prefix + "~/ request: '" + action + "' #'" + requestID + "' > message: " + requestData?.ToString());
                    }

                    IResponse response = null;
                    IRequest request = null;
                    try
                    {
                        if (this.Trace || this._traceMessages) LogOCPP.Debug(prefix + "~/ request: '" + action + "' #'" + requestID + "' > message: " + requestData?.ToString());
                        if (onServer)
                        {
                            ProcessRequestsOnServer(ref sendForward, prefix, requestID, action, requestData, ref response, ref request);
                        }
                        else
                        {
                            ProcessRequestsOnClient(ref sendForward, prefix, requestID, action, requestData, ref response, ref request);
                        }

                        if (response != null)
                        {
                            // When a response is produced locally it is returned to the sender
                            // instead of forwarding the request, so forwarding is switched off.
                            if (sendForward)
                            {
                                if (this.Trace || this._traceMessages) LogOCPP.Debug(prefix + "sendForward set back to false for " + action + "-response");
                                sendForward = false;
                            }
                            nextRequest = true;
                            string resOut = _SendResponse(response, requestID);
                            // A response whose ToJSON is null produces no reply; control then
                            // drops to the final return null with nextRequest already true.
                            if (resOut != null)
                            {
                                isResponse = true;
                                return resOut;
                            }
                        }
                        else if (sendForward)
                        {
                            // Without a request object from the override there is nothing to
                            // store, so the later result cannot be matched and will be logged as
                            // not removed.
                            if (request == null)
                            {
                                LogOCPP.Debug(prefix + "cannot sendForward for " + action + "-response");
                            }
                            else
                            {
                                // A forwarded request is remembered under the "S" or "X" prefix of
                                // its origin, so the matching result from the other side can be
                                // found in RemoveRequestIDWithPrefix.
                                AddRequestIDWithPrefix(requestID, request, onServer);
                            }
                        }
                    }
                    catch (Exception exRequests)
                    {
                        LogOCPP.Debug(prefix + "~/ request: '" + action + "' #'" + requestID + "' > message: " + requestData?.ToString());
                        LogOCPP.DebugExc(prefix + "failed to process " + action + "Request", exRequests);
                    }

                }
                else if (jsonArray.Count == 3 && jsonArray[0].Type == JTokenType.Integer && jsonArray[0].Value<byte>() == 3 && jsonArray[1].Type == JTokenType.String && jsonArray[2].Type == JTokenType.Object)
                {
                    //RESULT
                    nextRequest = true;
                    string requestID = jsonArray[1].Value<string>()?.Trim();
                    JObject rawPayload = jsonArray[2].Value<JObject>();
                    var request = RemoveRequestIDWithPrefix(requestID, onServer, ref sendForward);

                    if (request == null)
                    {
                        LogOCPP.Debug(prefix + "-s- process result -> id# '" + requestID + "' > message: " + rawPayload?.ToString());
                        return null;
                    }

                    // The action name is derived from the stored request type, e.g. a type named
                    // BootNotificationRequest yields "BootNotification".
                    var action = request.GetType().Name.Replace("Request", string.Empty);

                    if (this.Trace || this._traceMessages) LogOCPP.Debug(prefix + "-s- onServer/Response for '" + action + "' #'" + requestID + "' > message: " + rawPayload?.ToString());
                    try
                    {
                        if (!onServer)
                        {
                            sendForward = ProcessResultsOnClient(sendForward, prefix, requestID, rawPayload, request, action);
                        }
                        else
                        {
                            sendForward = ProcessResultsOnServer(sendForward, prefix, requestID, rawPayload, request, action);
                        }
                    }
                    catch (Exception exResults)
                    {
                        LogOCPP.Debug(prefix + "-s- onServer/Response for '" + action + "' #'" + requestID + "' > message: " + rawPayload?.ToString());
                        LogOCPP.DebugExc(prefix + "failed to process " + action + " results", exResults);
                    }

                }
                else if (jsonArray.Count == 5 && jsonArray[0].Type == JTokenType.Integer && jsonArray[0].Value<byte>() == 4 && jsonArray[1].Type == JTokenType.String && jsonArray[2].Type == JTokenType.String && jsonArray[3].Type == JTokenType.String && jsonArray[4].Type == JTokenType.Object)
                {//ERROR
                    nextRequest = true;
                    string requestID = jsonArray[1].Value<string>()?.Trim();
                    string errorCode = jsonArray[2].Value<string>()?.Trim();
                    string errorDescription = jsonArray[3].Value<string>()?.Trim();
                    JObject errorDetails = jsonArray[4].Value<JObject>();
                    LogOCPP.Debug(prefix + " onServer " + (onServer ? "#SRV RECEIVED ->#ERROR ACTION in processing Result" : "#CP RECEIVED ->#ERROR ACTION in processing Request") + "' #'" + requestID + "',  errorCode: '" + errorCode + "',  errorDescription: '" + errorDescription + "' > message: " + errorDetails?.ToString());
                    // The error path removes by the full key, trying the self-created "C" entry
                    // first and then the side-specific one, mirroring the prefix rules used for
                    // results.
                    if (!this.RemoveRequestIDWithPrefix("C" + requestID))
                    {
                        if (onServer)
                        {
                            this.RemoveRequestIDWithPrefix("X" + requestID);
                        }
                        else
                        {
                            this.RemoveRequestIDWithPrefix("S" + requestID);
                        }
                    }
                }
                else //not defined
                {
                    nextRequest = true;
                    // Value<byte>() on a first element that is not a number throws here, and the
                    // outer catch then sets nextRequest to false.
                    LogOCPP.Debug(prefix + "modify Request failed: DataNumber " + jsonArray.Count.ToString() + " [t0]=" + (jsonArray.Count >= 1 ? jsonArray[0].Value<byte>().ToString() : "NAN") + " [t1]=" + (jsonArray.Count >= 2 ? jsonArray[1].Value<string>()?.Trim() : "-") + " > data: " + data);
                }
            }
            catch (Exception ex)
            {
                // A parse failure or any exception outside the inner handlers leaves nextRequest
                // false, so the scheduler is not released by an unreadable message.
                nextRequest = false;
                LogOCPP.DebugExc(prefix + "' > message: " + data + " (Failed Message)", ex);
            }
            return null;//no new request to answer
        }

        /// <summary>
        /// receive and process a request on Client
        /// </summary>
        /// <param name="sendForward">needs for sending back the request to the opposite side</param>
        /// <param name="prefix">the prefix for log messagine</param>
        /// <param name="requestID">the Id of the request</param>
        /// <param name="action">the action of the request</param>
        /// <param name="requestData">the JSON payload in the request</param>
        /// <param name="response">the output response which will be returned to the CP later</param>
        /// <param name="request">the ProceededRequest on CP, which is stored in the request-response-management</param>
        protected virtual void ProcessRequestsOnClient(ref bool sendForward, string prefix, string requestID, string action, JObject requestData, ref IResponse response, ref IRequest request)
        {
            LogOCPP.Debug(prefix + "need for override function ProcessRequestsOnClient for '" + action + "' #'" + requestID + "' > message: " + requestData?.ToString());
        }

        /// <summary>
        /// will be called before the request is actually sent
        /// </summary>
        /// <param name="sendForward">needs for sending back the request to the opposite side</param>
        /// <param name="prefix">The prefix for log message</param>
        /// <param name="requestID">the Id of the request</param>
        /// <param name="requestData">the JSON payload in the request</param>
        /// <param name="request">The request before finising</param>
        /// <param name="action">the action of the request</param>
        /// <returns>needs for sending back the request to the opposite side</returns>
        protected virtual bool ProcessResultsOnServer(bool sendForward, string prefix, string requestID, JObject requestData, IRequest request, string action)
        {
            LogOCPP.Debug(prefix + "need for override function ProcessResultsOnServer for '" + action + "' #'" + requestID + "' > message: " + requestData?.ToString());
            return sendForward;
        }

        /// <summary>
        /// receive and process a request on Server
        /// </summary>
        /// <param name="sendForward">needs for sending back the request to the opposite side</param>
        /// <param name="prefix">the prefix for log messagine</param>
        /// <param name="requestID">the Id of the request</param>
        /// <param name="action">the action of the request</param>
        /// <param name="requestData">the JSON payload in the request</param>
        /// <param name="response">the output response which will be returned later</param>
        /// <param name="request">the processed request, which is stored in the request-response-management</param>
        protected virtual void ProcessRequestsOnServer(ref bool sendForward, string prefix, string requestID, string action, JObject requestData, ref IResponse response, ref IRequest request)
        {
            LogOCPP.Debug(prefix + "need for override function ProcessRequestsOnServer for '" + action + "' #'" + requestID + "' > message: " + requestData?.ToString());
        }

        /// <summary>
        /// receive and process a result on Client
        /// </summary>
        /// <param name="sendForward">needs for sending back the request to the opposite side</param>
        /// <param name="prefix">the prefix for log messagine</param>
        /// <param name="requestID">the Id of the request</param>
        /// <param name="requestData">the JSON payload of request</param>
        /// <param name="request">the processed request on CP</param>
        /// <param name="action">the action of the request</param>
        /// <returns>needs for sending back the request to the opposite side</returns>
        protected virtual bool ProcessResultsOnClient(bool sendForward, string prefix, string requestID, JObject requestData, IRequest request, string action)
        {
            LogOCPP.Debug(prefix + "need for override function ProcessResultsOnClient for '" + action + "' #'" + requestID + "' > message: " + requestData?.ToString());
            return sendForward;
        }
        #endregion

        /// <summary>
        /// remove a messager, which is entagled in _requests variable
        /// </summary>
        /// <param name="requestID">the request ID</param>
        /// <returns>if the message is removed</returns>
        private bool RemoveRequestIDWithPrefix(string requestID)
        {
            if (_requests.ContainsKey(requestID))
            {
                _requests.Remove(requestID);
                if (this.Trace || this._traceStayingActivated) LogOCPP.Debug(ChargePointID + ":Remove " + requestID);
                return true;
            }
            return false;
        }
    }
}
