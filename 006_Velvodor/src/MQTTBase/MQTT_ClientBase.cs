using MQTTnet.Client;
using System;
using System.Collections.Generic;

namespace Velvodor.MQTTBase
{
    /// <summary>
    /// A base class for topic based message processing on a MQTT connection.
    /// Messages are received at the topic the input device wants to listen to.
    /// </summary>
    public abstract class MQTT_ClientBase
    {
        private MQTT_ConnectInfos _connectInfo;
        private MQTT_ClientInfos _clientInfos;

        private string _statusInfo;
        private bool _enableHeartbeat;
        private bool _subscribed;
        /// <summary>
        /// Devices served by this client, keyed by string; status changes are pushed to each of
        /// them.
        /// </summary>
        private Dictionary<string, IMQTTInputDevice> _runningDevices;
        private int _messageDelay;

        /// <summary>
        /// Create a new MQTT Client with a valid connection and client infos
        /// </summary>
        /// <param name="connection">The mqtt connection</param>
        /// <param name="clientInfos">The device specific client infos</param>
        public MQTT_ClientBase(MQTT_ConnectInfos connection, MQTT_ClientInfos clientInfos)
        {
            RunningDevices = new Dictionary<string, IMQTTInputDevice>();
            ConnectInfo = connection;
            ClientInfos = clientInfos;
        }

        /// <summary>
        /// The related connection for the client
        /// </summary>
        public MQTT_ConnectInfos ConnectInfo { get => _connectInfo; set => _connectInfo = value; }
        /// <summary>
        /// The clientinfos of the client
        /// </summary>
        public MQTT_ClientInfos ClientInfos { get => _clientInfos; set => _clientInfos = value; }
        /// <summary>
        /// Gets or sets the last status info for the client and all devices using that client
        /// </summary>
        public string StatusInfo
        {
            get => _statusInfo;

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _statusInfo = string.Empty;
                }
                else
                {
                    // Only a changed non-empty text is passed on, so devices are not told the same
                    // status twice.
                    if (string.IsNullOrEmpty(_statusInfo) || (!_statusInfo.Equals(value)))
                    {
                        _statusInfo = value;
                        foreach (var device in RunningDevices.Values)
                        {
                            // Each device raises its own StatusChanged only if its text actually
                            // differs.
                            device.StatusInfo = StatusInfo;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets a flag if a heartbeat message is needed for connection status check
        /// </summary>
        public bool EnableHeartbeat { get => _enableHeartbeat;
            protected set => _enableHeartbeat = value; }
        /// <summary>
        /// Gets or sets the status if the topic has been subscribed.
        /// </summary>
        public virtual bool Subscribed
        {
            get => _subscribed;
            set{
                // Only a real change pulls the connection status into the client and its devices.
                if(_subscribed != value)
                {                    
                    _subscribed = value;                  
                    // Needs ConnectInfo to be set; the constructor assigns it.
                    StatusInfo = ConnectInfo.StatusInfo;
                }
            }
        }

        /// <summary>
        /// Gets the list of running devices
        /// </summary>
        public Dictionary<string, IMQTTInputDevice> RunningDevices { get => _runningDevices; set => _runningDevices = value; }
        /// <summary>
        /// Gets or sets the minimum delay in msecs up to the next mqtt message can be received without losing messages
        /// </summary>
        public int MessageDelay { get => _messageDelay; set => _messageDelay = value; }

        /// <summary>
        /// A method for messages received after subscribe at the listing topic. 
        /// Here you can check if the message specifies for your device and then you can handle the content.
        /// </summary>
        /// <param name="jsonMessage">A included json message</param>
        /// <param name="topic">The listening topic - multiple devices can listen at a common topic - filtering is in your responsibility</param>
        public abstract void Received(string jsonMessage, string topic);
    }
}
