using System;
using System.Collections.Generic;
using Velvodor.MQTTBase;

namespace Velvodor.MQTTPorts
{
    /// <summary>
    /// Base class containing the settings and methods to connect to the mqtt Schema Controller
    /// </summary>
    public class MQTTConOut : MQTTIODevice
    {
        private string _publishPath;
        private string _subscribePath;

        private DateTime _lastReceivedTime;

        private Dictionary<string, IMQTTIOItem> _inputProperties;
        private Dictionary<string, IMQTTIOItem> _outputProperties;

        /// <summary>
        /// Create a new instance of this class
        /// </summary>
        public MQTTConOut() : base() { }

        /// <summary>
        /// Gets or sets the hiveMQ weg ui path to publish item values of this device
        /// </summary>
        public override string PublishPath { get => _publishPath; set => _publishPath = value; }

        /// <summary>
        /// Gets or sets the hiveMQ MQTT WebUI path to receive item values of this device
        /// </summary>
        public override string SubscribePath { get => _subscribePath; set => _subscribePath = value; }

        /// <summary>
        /// Gets or sets the last received publish time of received item values (ID, TIME and DateTime timestamps of mqtt incomings messages)
        /// </summary>
        public override DateTime LastReceivedTime { get => _lastReceivedTime; protected set => _lastReceivedTime = value; }

        /// <summary>
        /// Get a list of MQTTIOItem instances using the mqtt importer and the outgoing path to publish values at mqtt
        /// </summary>
        public override Dictionary<string, IMQTTIOItem> InputProperties
        {
            get => _inputProperties;
            set => _inputProperties = value;
        }

        /// <summary>
        /// Get a list of MQTTIOItem instances using the mqtt exporter and the outgoing path to publish values to mqtt
        /// </summary>
        public override Dictionary<string, IMQTTIOItem> OutputProperties
        {
            get { return _outputProperties; }
            set { _outputProperties = value; }
        }

        /// <summary>
        /// Initialize the properties lists and start value recording over MQTT
        /// </summary>
        public void SchemaStarted()
        {
            base.SchemaStarted();
        }
        /// <summary>
        /// Dispose the properties lists and stop value recording over MQTT
        /// </summary>
        public void SchemaStopping()
        {
            base.SchemaStopping();
        }

        #region IO

        /// <summary>
        /// Returns the subscribe topic if available 
        /// </summary>
        /// <returns></returns>
        public override string GetSubscribeTopic()
        {
            // This device only sends, so it has no subscribe topic and is keyed by its publish
            // topic.
            return string.Empty;
        }

        /// <summary>
        /// Return the publish topic is available
        /// </summary>
        /// <returns></returns>
        public override string GetPublishTopic()
        {
            // Example: Topic "home" and DeviceID "d1" give "home/d1".
            if (string.IsNullOrEmpty(Topic) || string.IsNullOrEmpty(DeviceID))
            {
                return string.Empty;
            }
            return Topic + "/" + DeviceID;
        }
        #endregion IO

        #region HiveMQ Connection

        /// <summary>
        /// Create a new HiveMQ Client
        /// </summary>
        /// <param name="connectInfos">The metrics of the MQTT Connection</param>
        /// <param name="clientInfos">The Device specific settings</param>
        /// <returns>A new instance of the HiveMQ client of this device</returns>
        public override MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            return new MQTT_ConOutClient(connectInfos, clientInfos);
        }
        #endregion HiveMQ Connection

        /// <summary>
        /// Send all information
        /// </summary>
        public override void SendAllItems()
        {
            // Throws when OutputProperties has not been set.
            foreach(var item in OutputProperties.Values)
            {
                SendItem(item);
            }
        }

        /// <summary>
        /// Send a value
        /// </summary>
        /// <param name="item">The value to be sent</param>
        public override void SendItem(IMQTTIOItem item)
        {
            var client = Client as MQTT_ConOutClient;

            // Items are not sent while no client of the matching type is attached.
            if (client != null)
            {
                client.SendPropV(item.ItemName, item.GetValue());
            }
        }
    }
}
