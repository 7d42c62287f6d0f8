/*
 * Splits a message that lists several meters and hands each meter's measurement to the running
 * MQTTEnergyRadarMeter registered under its device number.
 */
using Newtonsoft.Json.Linq;
using Velvodor.MQTTBase;
using System;
using System.Linq;

namespace Velvodor.MQTTPorts
{
    public class MQTT_ERMClient : MQTT_ClientBase
    {
        public MQTT_ERMClient(MQTT_ConnectInfos connectInfos, MQTTBase.MQTT_ClientInfos infos)
            : base(connectInfos, infos)
        { }

        public override void Received(string jsonMessage, string topic)
        {
            JObject rss = JObject.Parse(jsonMessage);

            JToken meterInfos = rss["meters"];

            for (int n = 0; n < meterInfos.Count(); n++)
            {
                string devicename = (string)meterInfos[n]["deviceNumber"];

                if (this.RunningDevices.ContainsKey(devicename))
                {
                    JToken meterMeasurement = meterInfos[n]["measurement"];
                    ((MQTTEnergyRadarMeter)this.RunningDevices[devicename]).Received(meterMeasurement);
                }
                else
                {
                    // Meters with no matching device are skipped. StatusInfo keeps only the last
                    // such device number, because each one overwrites it.
                    this.StatusInfo = "Arrived data for not subscribed device: " + devicename + " (not created)";
                }
            }
        }
    }
}
