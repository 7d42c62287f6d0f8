using System;

namespace Velvodor.MQTTBase
{
    /// <summary>
    /// Generic information for a MQTT Client
    /// </summary>
    public class MQTT_ClientInfos 
    {
        /// <summary>
        /// Owning device; it chooses the client class created by CreateNewClient.
        /// </summary>
        private IMQTTInputDevice _device;
        private string _subscribeTopic;
        private string _heartbeatTopic;

        /// <summary>
        /// Create a new MQTTClientInfo instance with device specific informations
        /// </summary>
        public MQTT_ClientInfos() { }

        /// <summary>
        /// Return the device that this client hosts
        /// </summary>
        public IMQTTInputDevice CreatorDevice => _device;

        /// <summary>
        /// Internal method to host the creator device
        /// </summary>
        /// <param name="device">The MQTT Input device hosting this client</param>
        private void SetCreatorDevice(IMQTTInputDevice device)
        {
            _device = device;
        }

        internal string GetTopic() => _subscribeTopic;
        internal void SetTopic(string value) => _subscribeTopic = value;
        internal string GetPublishTopic() => _heartbeatTopic;
        internal void SetPublishTopic(string value) => _heartbeatTopic = value;

        /// <summary>
        /// Null and empty count as equal, so two infos with only the same subscribe topic match.
        /// </summary>
        internal bool MatchesTopics(MQTT_ClientInfos infos)
        {
            return (infos.GetTopic() ?? string.Empty).Equals(GetTopic() ?? string.Empty) && 
                (infos.GetPublishTopic() ?? string.Empty).Equals(GetPublishTopic() ?? string.Empty);
        }

        /// <summary>
        /// Subscribe topic wins; output-only devices fall back to the publish topic.
        /// </summary>
        internal string GetEffectiveTopic()
        {
            if (string.IsNullOrEmpty(GetTopic()))
            {
                return GetPublishTopic() ?? string.Empty;
            }
            else
            {
                return GetTopic();
            }
        }

        /// <summary>
        /// Set the client to the Client Infos
        /// </summary>
        /// <param name="client">The MQTT Client</param>
        public void SetDevice(IMQTTInputDevice client)
        {
            SetCreatorDevice(client);
        }

        /// <summary>
        /// Create a new MQTT Client inside the device using this type of client
        /// </summary>
        /// <param name="connectInfos">The main MQTT Connection and its environment infos</param>
        /// <returns>The new MQTT Client</returns>
        public MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos)
        {
            // Throws when SetDevice has not been called, since no creator device exists.
            return CreatorDevice.CreateNewClient(connectInfos, this);
        }
    }
}
