using System;
using MQTTnet.Client;
namespace Velvodor.MQTTBase
{
    /// <summary>
    /// Base classes for MQTT Input classes
    /// </summary>
    public abstract class MQTTInputBase : IMQTTInputDevice
    {
        /// <summary>
        /// Only a change to a non-empty value raises StatusChanged; setting null or empty clears
        /// the text silently.
        /// </summary>
        private string _statusInfo;

        /// <summary>
        /// Holds the device ID both before start and while running; before start it is stored
        /// without any client update.
        /// </summary>
        private string _tempDeviceID = string.Empty;
        /// <summary>
        /// Deadline for IsConnected in UTC: MinValue reads as disconnected until the first message,
        /// MaxValue means no deadline.
        /// </summary>
        private DateTime _lastReceived = DateTime.MinValue;

        protected bool _started;

        protected MQTT_ClientBase _client;
        private string _dateTimestamp;
        private string _topic;
        private MQTT_ConnectInfos _connectInfo;
        protected MQTT_ClientInfos _clientInfos;

        event EventHandler DataReceivedEventHandler;
        event EventHandler StatusChangedEventHandler;

        /// <summary>
        /// Creates an input base instance
        /// </summary>
        protected MQTTInputBase() : base() { }

        /// <summary>
        /// Returns the topic to subscribe for this input device
        /// </summary>
        /// <returns>The subscribe topic or an empty string</returns>
        public abstract string GetSubscribeTopic();

        /// <summary>
        /// Gets or sets the status info.
        /// </summary>
        /// <value>
        /// The status info.
        /// </value>
        public override string StatusInfo
        {
            get => _statusInfo;
            set
            {
                // Clearing never raises StatusChanged, so a listener only sees non-empty status
                // texts.
                if (string.IsNullOrEmpty(value))
                {
                    _statusInfo = string.Empty;
                }
                else
                {
                    // Repeating the same text raises no event, so a repeated error does not flood
                    // listeners.
                    if (string.IsNullOrEmpty(_statusInfo) || (!_statusInfo.Equals(value)))
                    {
                        _statusInfo = value;
                        OnStatusChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the client used for this input device
        /// </summary>
        public override MQTT_ClientBase Client { get => _client; set => _client = value; }

        /// <summary>
        /// Gets or sets the device ID of the input device for subscription and a client identification
        /// </summary>
        public override string DeviceID { get => _tempDeviceID; set {
                try
                {
                    // Before the schema starts there is no running subscription, so the ID is only
                    // stored.
                    if (!_started)
                    {
                        _tempDeviceID = value;
                        return;
                    }
                    else
                    {
                        // While running, null or empty is ignored so a live subscription never
                        // loses its device ID.
                        if (!string.IsNullOrEmpty(value))
                        {
                            if ((string.IsNullOrEmpty(_tempDeviceID) || (value != _tempDeviceID)))
                            {
                                string oldValue = _tempDeviceID;
                                _tempDeviceID = value;

                                if (Client != null)
                                {
                                    // The manager gets the old ID so it can move the device from
                                    // the old key to the new one.
                                    MQTTDeviceManager.DeviceIdChanged(this, oldValue);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the new ID is still kept and the exception text goes to
                    // StatusInfo.
                    StatusInfo = MQTTDeviceManager.GetExceptionInfo("Exception in setting DeviceID", ex);
                    _tempDeviceID = value;
                    return;
                }
            } 
        }

        /// <summary>
        /// Returns the connection status for the input device
        /// </summary>
        public bool IsConnected
        {
            // A connected broker alone is not enough: a message must have arrived before the
            // deadline set in OnDataReceived.
            get => _client != null && _client.ConnectInfo != null && _client.ConnectInfo.IsConnected
                && DateTime.UtcNow < _lastReceived;

        }
        /// <summary>
        /// Return the subscription status for the input device
        /// </summary>
        public bool Subscribed
        { 
            get 
            {
                if (_client == null) return false;
                return _client.Subscribed;
            }
        }
        /// <summary>
        /// Gets or sets the timestamp of the latest received message 
        /// </summary>
        public string DateTimestamp { get => _dateTimestamp; protected set => _dateTimestamp = value; }
        
        /// <summary>
        /// Gets the current version number
        /// </summary>
        public string Version => "5.4.00";

        ///<inheritdoc cref="MQTTIODevice.Topic"/>
        public string Topic { get => _topic; set{
                // Null, empty or unchanged topics are ignored, so the client is rebuilt only on a
                // real change.
                if (!string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(_topic) || (!value.Equals(_topic)))
                    {
                        _topic = value;
                        SetSubscribeTopicAndAddClient();
                    }
                }
            } 
        }
        /// <summary>
        /// Set the mqtt client and the connection into this input device
        /// </summary>
        /// <param name="connectInfos">The <see cref="MQTT_ConnectInfos"/> for the main mqtt connection</param>
        /// <param name="clientInfos">The <see cref="MQTT_ClientInfos"/> of the input device</param>
        public bool SetClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            // Without a physical connection nothing is stored, so a later topic change cannot
            // build a client.
            if(connectInfos.Connection == null)
            {
                StatusInfo = "No MQTT connection available";
                return false;
            }
            _connectInfo = connectInfos;
            _clientInfos = clientInfos;

            return SetSubscribeTopicAndAddClient();
        }

        /// <summary>
        /// Set the subscribe topic, create a new client and start it
        /// </summary>
        protected virtual bool SetSubscribeTopicAndAddClient()
        {
            try
            {
                // Returns false until SetClient has supplied client infos, e.g. when Topic is set
                // first.
                if (_clientInfos == null) return false;

                _clientInfos.SetTopic(GetSubscribeTopic());

                // With no subscribe topic the device can never receive, so IsConnected waits only
                // on the broker; otherwise it waits for a first message.
                if (string.IsNullOrEmpty(_clientInfos.GetTopic()))
                {
                    _lastReceived = DateTime.MaxValue;
                }
                else
                {
                    _lastReceived = DateTime.MinValue;
                }

                // The effective topic is the client key, so a device with neither subscribe nor
                // publish topic gets no client.
                if (string.IsNullOrEmpty(_clientInfos.GetEffectiveTopic()))
                {
                    StatusInfo = "No unique check string for client creation found";
                    return false;
                }
                // The manager may return an existing client whose topics match, shared by several
                // devices.
                var newClient = MQTTDeviceManager.AddClient(_connectInfo, _clientInfos);

                // A running device is stopped on the old client before the swap and started on the
                // new one, so it is never subscribed twice.
                if(_client == null || _client != newClient || newClient.ConnectInfo.IsConnected)
                {
                    if (_started)
                    {
                        MQTTDeviceManager.Stop(this);
                        // set new Client
                        _client = newClient;
                        // and subscribe
                        MQTTDeviceManager.Start(this);
                    }
                    else
                    {
                        // set new Client
                        _client = newClient;
                    }
                }
                
                return true;
            }
            catch(Exception ex)
            {
                StatusInfo = MQTTDeviceManager.GetExceptionInfo("Exception in MQTTInputBase.SetSubscribeAndCreateClient", ex);
                return false;
            }
        }

        /// <inheritdoc cref="IMQTTInputDevice.SchemaStarted"/>
        public virtual void SchemaStarted()
        {
            // Set the flag first so DeviceID changes made during start already update the manager.
            _started = true;
            MQTTDeviceManager.Start(this);
        }

        /// <inheritdoc cref="IMQTTInputDevice.SchemaStopping"/>
        public virtual void SchemaStopping()
        {
            // Cleared before Stop so DeviceID changes during stopping are only stored.
            _started = false;
            MQTTDeviceManager.Stop(this);
        }

        #region Eventhandling

        /// <summary>
        /// A event handler for receiving new data received (from Devices OR derived Items)
        /// </summary>
        public event EventHandler DataReceived
        {
            add => DataReceivedEventHandler += value;

            remove => DataReceivedEventHandler -= value;
        }
        /// <summary>
        /// Activate the event - data received
        /// </summary>
        protected void OnDataReceived()
        {
            // Local time with a two-digit year, e.g. 240315 14:05:09, for display only.
            DateTimestamp = DateTime.Now.ToString("yyMMdd HH:mm:ss");

            // The deadline only moves when someone listens, so a device without DataReceived
            // handlers reads as disconnected until it has one.
            if (DataReceivedEventHandler != null)
            {
                // Example: ConnectTimeout 10 and HeartbeatDelay 60 give a deadline 70 seconds
                // after this message; with no heartbeat the deadline never expires.
                if (_client.ConnectInfo.HeartbeatDelay > 0)
                {
                    // Connect timeout plus heartbeat delay to adress time drift, lost messages and handling gaps
                    _lastReceived = DateTime.UtcNow.AddSeconds(_client.ConnectInfo.ConnectTimeout + _client.ConnectInfo.HeartbeatDelay);
                }
                else
                {
                    _lastReceived = DateTime.MaxValue;
                }
                DataReceivedEventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// An event handler for status changes
        /// </summary>
        public event EventHandler StatusChanged
        {
            add => StatusChangedEventHandler += value;

            remove => StatusChangedEventHandler -= value;
        }

        /// <inheritdoc cref="IMQTTInputDevice.OnStatusChanged"/>
        public override void OnStatusChanged()
        {
            if (StatusChangedEventHandler != null)
            {
                StatusChangedEventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Dispose the handler - end of object lifetime
        /// </summary>
        public override void Dispose()
        {
            // Handlers are dropped first so stopping raises no events to a disposed owner.
            DataReceivedEventHandler = null;
            StatusChangedEventHandler = null;

            // Devices that never got a client have nothing to stop or release.
            if(Client != null)
            {
                _started = false;
                MQTTDeviceManager.Stop(this);
                MQTTDeviceManager.DisposeConnection(_connectInfo);
            }
        }
        #endregion Eventhandling
    }
}
