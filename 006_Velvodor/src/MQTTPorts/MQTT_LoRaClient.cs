/*
 * Routes each message to the running MQTTLoRaBase device whose key equals the message's
 * applicationName and passes it the whole parsed object. Unknown names are only reported in
 * StatusInfo.
 */
using Newtonsoft.Json.Linq;
using Velvodor.MQTTBase;

namespace Velvodor.MQTTPorts
{
    public class MQTT_LoRaClient : MQTT_ClientBase
    {
        public MQTT_LoRaClient(MQTT_ConnectInfos connectInfos, MQTTBase.MQTT_ClientInfos infos)
            : base(connectInfos, infos)
        { }

        public override void Received(string jsonMessage, string topic)
        {
            JObject rss = JObject.Parse(jsonMessage);
            // Devices are looked up by this field, not by the topic.
            string devicename = ((JToken)rss["applicationName"]).ToString();

            if (this.RunningDevices.ContainsKey(devicename))
            {
                ((MQTTLoRaBase)this.RunningDevices[devicename]).Received(rss);
            }
            else
            {
                this.StatusInfo = "Arrived data for not subscribed device: " + devicename + " (not created)";
            }
        }
    }
}
