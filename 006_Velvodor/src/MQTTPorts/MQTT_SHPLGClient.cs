/*
 * Turns single-value MQTT messages from a plug into properties on the device that created this
 * client, and publishes on/off commands back. Received picks the target field by the topic's
 * ending, so one client handles the energy, power and output topics of one plug. Values are parsed
 * with the invariant culture, and input that does not parse or match is ignored, so the device
 * keeps its last value.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using static Velvodor.MQTTBase.MQTTDeviceManager;
using System.Globalization;

namespace Velvodor.MQTTPorts
{
    public class MQTT_SHPLGClient : MQTTBase.MQTT_ClientBase
    {
        public MQTT_SHPLGClient(MQTTBase.MQTT_ConnectInfos connectInfos,
                                MQTTBase.MQTT_ClientInfos clientInfos) :
                                base(connectInfos, clientInfos)
        {

        }

        public override void Received(string topicValue, string topic)
        {
            if (RunningDevices[ClientInfos.CreatorDevice.DeviceID] is MQTTShellyPlug shellyPlug)
            {
                // EndsWith matches on the suffix only, so any topic path ending in "aenergy/total"
                // lands here whatever precedes it.
                if (topic.EndsWith("aenergy/total"))
                {
                    // Parse as double with invariant culture to handle decimal points
                    if (double.TryParse(topicValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double energyValue))
                    {
                        shellyPlug.ActiveEnergyOutput1 = energyValue;
                    }
                }
                else if (topic.EndsWith("apower"))
                {
                    // Parse as double with invariant culture to handle decimal points
                    if (double.TryParse(topicValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double powerValue))
                    {
                        shellyPlug.ActivePower1 = powerValue;
                    }
                }
                else if (topic.EndsWith("output"))
                {
                    // Convert topicValue to boolean
                    string value = topicValue.ToLower();
                    // ToLower makes "ON" and "On" count as well; any other text, such as an empty
                    // payload, leaves OutputSwitch unchanged.
                    if (value == "on")
                    {
                        shellyPlug.OutputSwitch = true;
                    }
                    else if (value == "off")
                    {
                        shellyPlug.OutputSwitch = false;
                    }
                }
            }
        }

        public void Switch(bool onOff)
        {
            // Switch the output based on the boolean value
            string command = onOff ? "on" : "off";
            // Only the bare word "on" or "off" is sent; the manager decides the topic from this
            // client.
            MQTTBase.MQTTDeviceManager.PublishValues(this, command);
        }
    }
}
