using System;
using System.Collections.Generic;
using MQTTnet;
using MQTTnet.Client;
using System.Security.Cryptography.X509Certificates;
using MQTTnet.Packets;

namespace Velvodor.MQTTBase
{    
    /// <summary>
    /// Base information for a running MQTT connection
    /// </summary>
    public class MQTT_ConnectInfos
    {
        #region private fields

        private bool _controllerHasTLSSupport;
        private bool _controllerHasIPV6Support;
        private string _clientId;
        private string _brokerUrl;
        private string _userName;
        private string _password;
        private int _port;
        private bool _withTLS;
        private bool _publishClientState;
        private string _certificateName;

        private int _timeout;
        private int _heartbeatDelay;
        private string _heartbeatMessage;
        private List<MQTT_ClientBase> _clients;

        private MQTT_Connection _connection;
        private string _statusInfo;

        #endregion private fields

        /// <summary>
        /// Create a new instance for a MQTT Connection
        /// </summary>
        public MQTT_ConnectInfos() {
            // default settings
            ConnectTimeout = 10;
            // Zero disables heartbeats and the received-message deadline of input devices.
            HeartbeatDelay = 0;
            SetClients(new List<MQTT_ClientBase>());
            SetStatusInfoValue("Connection created.");
        }

        /// <summary>
        /// Gets/Sets the flag if that controller can handle TLS connections (old .NET versions maybe don't support it)
        /// </summary>
        public bool ControllerHasTLSSupport { get => _controllerHasTLSSupport;
            set => _controllerHasTLSSupport = value; }
        /// <summary>
        /// Gets/Sets the flag if that controller can handle IPv6 connections
        /// </summary>
        public bool ControllerHasIPV6Support { get => _controllerHasIPV6Support;
            set => _controllerHasIPV6Support = value; }
        /// <summary>
        /// Gets/Sets the client id to be used
        /// </summary>
        public string ClientId { get => _clientId; set => _clientId = value; }
        /// <summary>
        /// Gets/Sets the broker url or IP address
        /// </summary>
        public string BrokerUrl { get => _brokerUrl; set => _brokerUrl = value; }
        /// <summary>
        /// Gets/Sets the MQTT connection username
        /// </summary>
        public string UserName { get => _userName; set => _userName = value; }
        /// <summary>
        /// Gets/Sets the password for the MQTT connection
        /// </summary>
        public string Password { get => _password; set => _password = value; }
        /// <summary>
        /// Gets/Sets the port to use for connection
        /// </summary>
        public int Port { get => _port; set => _port = value; }
        /// <summary>
        /// Gets/Sets the flag if TLS should be used
        /// </summary>
        public bool WithTLS { get => _withTLS; set => _withTLS = value; }
        /// <summary>
        /// Gets/Sets the flag if the client should publish his client state
        /// </summary>
        public bool AllowPublishClientState { get => _publishClientState; set => _publishClientState = value; }
        /// <summary>
        /// Gets/Sets the name of the TLS certificate. Hint: The schemaController.pfx is allowed for the schemaController
        /// </summary>
        public string CertificateName { get => _certificateName; set => _certificateName = value; }
        /// <summary>
        /// Gets/Sets the timeout for the MQTT connection
        /// </summary>
        public int ConnectTimeout { get => _timeout; set => _timeout = value; }
        /// <summary>
        /// Gets/Sets the heartbeat delay in secs
        /// </summary>
        public int HeartbeatDelay { get => _heartbeatDelay; set => _heartbeatDelay = value; }
        /// <summary>
        /// Gets/Sets the heartbeat message to publish in the intervals set by HeartbeatDelay
        /// </summary>
        public string HeartbeatMessage { get => _heartbeatMessage; set => _heartbeatMessage = value; }
        /// <summary>
        /// A list of hosted mqtt clients on this connection
        /// </summary>
        public List<MQTT_ClientBase> Clients => _clients;
        private void SetClients(List<MQTT_ClientBase> clients) => _clients = clients;
        /// <summary>
        /// Gets/Sets the connection instance of the physical remote connection
        /// </summary>
        public MQTT_Connection Connection { get => _connection; set => _connection = value; }
        /// <summary>
        /// The actual status
        /// </summary>
        public string StatusInfo => _statusInfo;
        private void SetStatusInfoValue(string value) => _statusInfo = value;

        /// <summary>
        /// Sets the actual status and invokes the change event for each client
        /// </summary>
        /// <param name="statusInfo">The status message</param>
        public void SetStatusInfo(string statusInfo)
        {
            SetStatusInfoValue(statusInfo);
            // Every client passes the text on to its devices, so one call reaches all of them.
            foreach (var client in Clients)
            {
                client.StatusInfo = statusInfo;
            }            

            // publish state info for connection supervision
            PublishConnectedState();
        }

        /// <summary>
        /// Publish connection state for supervision in need by setting
        /// <example>
        /// Content of state info
        /// <code>
        /// LastSend: [TIME]
        /// Clients: count of running clients
        /// Status: StatusInfo
        /// </code>
        /// </example>
        /// </summary>
        public void PublishConnectedState()
        {
            // Publishing needs both the opt-in flag and a live client; otherwise the state is
            // dropped.
            if (AllowPublishClientState && IsConnected)
            {
                var cl = Connection.MqttClient;

                try
                {
                    // The publish is not awaited, so the catch only covers failures thrown before
                    // the task starts.
                    cl.PublishAsync(
                            cl.Options.ClientId + "/State",
                            "LastSend: " + DateTime.UtcNow.ToString()
                            + "\nClients: "
                            + Clients.Count.ToString() + "\nStatus: "
                            + StatusInfo
                            + StringResources.bx(-158416019)
                        );
                }
                catch { }
            }
        }
        /// <summary>
        /// Get the state of the connection
        /// </summary>
        public bool IsConnected => Connection != null && Connection.MqttClient != null
            && Connection.MqttClient.IsConnected;
        /// <summary>
        /// Get a flag to indicate the correct start along schema start
        /// </summary>
        public bool IsStarted => Connection != null && Connection.ReadStarted();
        /// <summary>
        /// Check heartbeat by a counter until the heartbeat delay has been reached
        /// </summary>
        public void CheckHeartbeat()
        {
            // Needs a message, a started and connected link and a positive delay before counting.
            if (!string.IsNullOrEmpty(HeartbeatMessage))
            {
                if (IsStarted)
                {
                    if (IsConnected)
                    {
                        if (HeartbeatDelay > 0)
                        {
                            // One count per call; with one call per second, a delay of 60
                            // publishes every 60 calls.
                            Connection.HeartbeatCount++;

                            if (Connection.HeartbeatCount >= HeartbeatDelay)
                            {
                                foreach (var mqc in Clients)
                                {
                                    // Only clients that ask for a heartbeat and have a publish
                                    // topic get one.
                                    if (mqc.EnableHeartbeat && (!string.IsNullOrEmpty(mqc.ClientInfos.GetPublishTopic())))
                                    {
                                        Connection.MqttClient.PublishAsync(mqc.ClientInfos.GetPublishTopic(), HeartbeatMessage);
                                    }                                
                                }
                                // Reset after the loop so the next heartbeat needs a full delay
                                // again.
                                Connection.HeartbeatCount = 0;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The main mqtt connection for a SchemaController
    /// </summary>
    public class MQTT_Connection
    {
        private IMqttClient _mqttClient;
        private long _lastReceivedTicks;
        private bool _started;
        private bool _isConnecting;
        private int _heartbeatCount;
        private X509Certificate2 _certificate;

        /// <summary>
        /// Create a new instance of this class
        /// </summary>
        public MQTT_Connection() { }

        /// <summary>
        /// Gets/Sets the instance of the physical MQTT connection
        /// </summary>
        public IMqttClient MqttClient { get => _mqttClient; set => _mqttClient = value; }
        /// <summary>
        /// A value copy of the ticker counter from application begin - current or last time
        /// </summary>
        public long LastReceivedTicks => _lastReceivedTicks;
        internal void SetLastReceivedTicks(long value) => _lastReceivedTicks = value;
        internal bool ReadStarted() => _started;
        internal void SetStarted(bool value) => _started = value;
        /// <summary>
        /// Gets/Sets a flag if the connection is just changing to be connected
        /// </summary>
        public bool IsConnecting { get => _isConnecting;
            set => _isConnecting = value; }
        /// <summary>
        /// The counter for handling the heartbeat delay
        /// </summary>
        public int HeartbeatCount
        {
            get => _heartbeatCount;
            set => _heartbeatCount = value;
        }
        /// <summary>
        /// Get/Set the x509 certificate
        /// </summary>
        public X509Certificate2 Certificate { get => _certificate; set => _certificate = value; }
    }
}
