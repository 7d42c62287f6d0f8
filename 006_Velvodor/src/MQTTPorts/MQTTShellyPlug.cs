/*
 * Represents a plug whose switch state, power and energy readings are assigned through public
 * setters, each assignment raising OnDataReceived. The subscription covers everything below Topic
 * plus DeviceID. CreateNewClient derives the publish topic from that subscription topic and
 * returns an MQTT_SHPLGClient. Switch passes on/off commands to that client.
 */
using Newtonsoft.Json;
using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    public class MQTTShellyPlug : MQTTInputBase
    {
        public const string RelayTopic = "/relay/0";

        private bool? outputSwitch;
        private double? activePower1;
        private double? activeEnergyOutput1;

        /// <summary>
        /// Each setter raises OnDataReceived on its own, so updating all three readings fires it
        /// three times.
        /// </summary>
        public bool? OutputSwitch { get=> outputSwitch; set { outputSwitch = value; OnDataReceived(); } }
        public double? ActivePower1 { get => activePower1; set { activePower1 = value; OnDataReceived(); } }
        public double? ActiveEnergyOutput1 { get => activeEnergyOutput1; set { activeEnergyOutput1 = value; OnDataReceived(); } }

        public MQTTShellyPlug() : base()
        {
        }

        public void SchemaStarted()
        {
            base.SchemaStarted();
        }

        public void SchemaStopping()
        {
            base.SchemaStopping();
        }

        public override string GetSubscribeTopic()
        {
            if (string.IsNullOrEmpty(Topic)) return string.Empty;
            string subscribeTopic = Topic;
            // Topic "home" with DeviceID "ab" gives "home/ab/#". Topic "home/ab" gives the same
            // result, because DeviceID is not added twice.
            if (!Topic.EndsWith(DeviceID))
                subscribeTopic += "/" + DeviceID;
            subscribeTopic += "/#";
            return subscribeTopic;
        }

        public override MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            // The subscribe topic ends in the "/#" wildcard, which a publish topic must not hold:
            // the relay's command topic takes its place, e.g. "home/ab/#" gives "home/ab/relay/0/command".
            clientInfos.SetPublishTopic(clientInfos.GetTopic().Replace("/#", RelayTopic + "/command"));
            return new MQTT_SHPLGClient(connectInfos, clientInfos);
        }

        /// <summary>
        /// The cast expects Client to be an MQTT_SHPLGClient; any other client type throws
        /// InvalidCastException.
        /// </summary>
        public void Switch(bool onOff)
        {
            ((MQTT_SHPLGClient)Client).Switch(onOff);
        }
    }
}
