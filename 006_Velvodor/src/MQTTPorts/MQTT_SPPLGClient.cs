/*
 * Handles JSON status messages from a Shelly Plus plug and hands the parsed Root to the
 * MQTTShellyPlusPlug that created this client. A message is used only if it has a source, energy
 * data and temperature data; otherwise StatusInfo explains why it was dropped. The nested classes
 * mirror the JSON so Json.NET can fill them, and Switch publishes plain on/off commands through
 * the device manager.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using static Velvodor.MQTTBase.MQTTDeviceManager;
using static Velvodor.MQTTPorts.MQTT_SPPLGClient;

namespace Velvodor.MQTTPorts
{
    public class MQTT_SPPLGClient : MQTTBase.MQTT_ClientBase
    {
        public MQTT_SPPLGClient(MQTTBase.MQTT_ConnectInfos connectInfos,
                                MQTTBase.MQTT_ClientInfos clientInfos) :
                                base(connectInfos, clientInfos)
        {

        }

        public override void Received(string jsonMessage, string topic)
        {
            var data = JsonConvert.DeserializeObject<Root>(jsonMessage);
            // The source is only checked to be present; routing below does not use it.
            if (data == null || // inavlid json message
                string.IsNullOrEmpty(data.source) || // no source found -> dont know which device is source of message
                (data.aenergy == null || data.temperature == null)) // no aenergy data or temp data found
            {
                if (data == null || string.IsNullOrEmpty(data.source))
                {
                    StatusInfo = "Shelly invalid json message received or no source found.";
                }
                else
                {
                    // With aenergy missing but temperature present, this gives "No aenergy data
                    // found. Message not used in the shelly Plus device."; with both missing, both
                    // notes come first.
                    StatusInfo = (data.aenergy == null ? "No aenergy data found." : string.Empty) +
                                 (data.temperature == null ? "No temperature data found." : string.Empty) +
                                 " Message not used in the shelly Plus device.";
                }

                return;
            }

            // The JSON id is the switch channel (usually 0), not the device: the message goes to
            // the device that created this client, whose topic it came in on.
            string id = ClientInfos.CreatorDevice.DeviceID;
            if (RunningDevices.ContainsKey(id))
            {
                // A running device of another type under this ID gets nothing, and StatusInfo is
                // not set.
                if (RunningDevices[id] is MQTTShellyPlusPlug shellyPlusPlug)
                {
                    shellyPlusPlug.Received(data);
                    return;
                }               
            }
            else
            {
                StatusInfo = " Received a message from unknown shelly with id: " + id + " ";
            }           
        }

        /// <summary>
        /// Sends "on" or "off" as the payload, the same way as the Shelly plug client.
        /// </summary>
        public void Switch(bool onOff)
        {
            // Switch the output based on the boolean value
            string command = onOff ? "on" : "off";
            MQTTBase.MQTTDeviceManager.PublishValues(this, command);
        }

        /// <summary>
        /// by_minute and minute_ts are filled but not read in this method.
        /// </summary>
        public class Aenergy
        {
            public double total { get; set; }
            public List<double> by_minute { get; set; }
            public int minute_ts { get; set; }
        }
        public class Temperature
        {
            public double tC { get; set; }
            public double tF { get; set; }
        }
        /// <summary>
        /// Member names match the JSON keys exactly, so missing numeric fields stay 0 rather than
        /// null.
        /// </summary>
        public class Root
        {
            public int id { get; set; }
            public string source { get; set; }
            public bool output { get; set; }
            public double apower { get; set; }
            public double voltage { get; set; }
            public double current { get; set; }
            public Aenergy aenergy { get; set; }
            public Temperature temperature { get; set; }
        }
    }
}
