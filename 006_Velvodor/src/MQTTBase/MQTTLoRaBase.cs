using MQTTnet.Packets;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

using Velvodor.MQTTPorts;

namespace Velvodor.MQTTBase
{
    /// <summary>
    /// Base class for SchemaController and CockpitEditor LoRa Device receiving data - use only here value subscription
    /// </summary>
    public abstract class MQTTLoRaBase : MQTTInputBase
    {
        /// <summary>
        /// The receiving method for the inherited class
        /// </summary>
        protected abstract void Received(DateTime timstamp, byte port, byte[] payload);

        /// <summary>
        /// Create a new LoRa MQTT Client
        /// </summary>
        protected MQTTLoRaBase() : base() { }

        /// <summary>
        /// Set the topic, create the client infos for this device and set the client
        /// </summary>
        /// <param name="connectionInfos">The mqtt connection info for main connection</param>
        /// <param name="topic">The topic to subscribe</param>
        public virtual bool SetClientForPlugins(MQTT_ConnectInfos connectionInfos, string topic)
        {
            // Setting Topic may already try to build a client; it returns false while no client
            // infos exist.
            Topic = topic;

            MQTT_ClientInfos infos = new MQTT_ClientInfos();
            infos.SetTopic(topic);

            var clientInfos = infos;

            clientInfos.SetDevice(this);

            // This instance is not kept; SetClient obtains the client through the manager.
            MQTT_LoRaClient dummy = new MQTT_LoRaClient(connectionInfos, clientInfos);

            return SetClient(connectionInfos,clientInfos);
        }

        /// <summary>
        /// Create a new LoRa client
        /// </summary>
        /// <param name="connectInfos">The mqtt connection info for main connection</param>
        /// <param name="clientInfos">The Device specific ClientInfos</param>
        /// <returns>The MQTT_LoRaClient instance</returns>
        public override MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            return new MQTT_LoRaClient(connectInfos, clientInfos);
        }

        ///<inheritdoc cref="MQTTInputBase.GetSubscribeTopic"/>
        public override string GetSubscribeTopic()
        {
            if(string.IsNullOrEmpty(Topic))
            {
                return string.Empty;
            }
            // Topics ending in QOS0 are used as given; others get /phyPayload, e.g. a/b becomes
            // a/b/phyPayload.
            string pathEnd = "QOS0";
            string rtt = Topic;

            if (!Topic.EndsWith(pathEnd))
            {
                rtt = rtt + "/phyPayload";
            }

            return rtt;
        }

        /// <summary>
        /// Received and decode the LoRa message and send to the event like DataReceived
        /// </summary>
        /// <param name="msg"></param>
        public void Received(JObject msg)
        {
            try
            {
                // An unparsable timestamp leaves DateTime.MinValue instead of failing the message.
                DateTime.TryParse(msg["timestamp"].ToString(), out DateTime timestamp);

                // A missing field or a port outside 0 to 255 throws and ends up in StatusInfo, and
                // no data event is raised.
                byte port = Convert.ToByte(msg["port"]);
                string hexString = msg["hexPayload"].ToString();

                Received(timestamp, port, MQTTTools.HexStringToByteArray(hexString));
                // Raised only after the subclass has handled the payload, so listeners see the
                // decoded values.
                OnDataReceived();
                return;
            }
            catch (Exception ex)
            {
                StatusInfo = "Exception: " + ex.Message + " Stack: " + ex.StackTrace;
                return;
            }
        }
    }
}
