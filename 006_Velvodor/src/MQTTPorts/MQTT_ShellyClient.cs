/*
 * Parses JSON-RPC style notifications from a three-phase Shelly energy meter and passes the live
 * readings and energy totals to the matching MQTTShellypro3em. The target device ID is cut out of
 * the message's dst field, unlike the plug clients, which use the creator device. A message needs
 * a src and at least one of the "em:0" or "emdata:0" blocks; others are dropped, and StatusInfo is
 * set only when the JSON or src is missing. The nested classes give Json.NET the shape of the
 * message, with JsonProperty attributes for keys that are not valid C# names.
 */
using System;
using System.Linq;
using static Velvodor.MQTTBase.MQTTDeviceManager;
using Newtonsoft.Json;
using static Velvodor.MQTTPorts.MQTT_ShellyClient;

namespace Velvodor.MQTTPorts
{
    public class MQTT_ShellyClient : MQTTBase.MQTT_ClientBase
    {
        public MQTT_ShellyClient(MQTTBase.MQTT_ConnectInfos connectInfos,
                                 MQTTBase.MQTT_ClientInfos clientInfos) :
                                 base(connectInfos, clientInfos)
        {

        }

        public override void Received(string jsonMessage, string topic)
        {
            var data = JsonConvert.DeserializeObject<Root>(jsonMessage);
            // Either block alone is enough, so Received on the device can get one of em0 or
            // emdata0 as null.
            if (data == null || // inavlid json message
                string.IsNullOrEmpty(data.src) || // no source found -> dont know which device is source of message
                (data.@params == null || // no parameters found
                (data.@params.em0 == null && data.@params.emdata0 == null))) // no energy meter data found
            {
                // A message without params or energy blocks returns silently and keeps the
                // previous StatusInfo.
                if (data == null || string.IsNullOrEmpty(data.src))
                {
                    StatusInfo = "Shelly invalid json message received or no source found.";
                }

                return;
            }
            
            // For dst "shellyspectrum-X1" this yields "X1"; text without the prefix is used
            // unchanged as the ID.
            string id = data.dst.Replace("shellyspectrum-", string.Empty); // device dst is in the form "shellyspectrum-<id>"
            if (RunningDevices.ContainsKey(id))
            {
                // A running device with this ID but of another type is ignored without a status
                // message.
                if (RunningDevices[id] is MQTTShellypro3em shellypro3Em)
                {                    
                    shellypro3Em.Received(data.@params.em0, data.@params.emdata0);
                    return;
                }
            }
            else
            {
                StatusInfo = " Received a message from unknown shelly with id: " + id + " ";
            }
        }

        /// <summary>
        /// Live per-phase readings for phases a, b, c and neutral; the doubles are nullable so a
        /// field missing from the JSON stays null instead of reading as 0.
        /// </summary>
        public class Em
        {
            public double id { get; set; }
            public double? a_current { get; set; }
            public double? a_voltage { get; set; }
            public double? a_act_power { get; set; }
            public double? a_aprt_power { get; set; }
            public double? a_pf { get; set; }
            public double? a_freq { get; set; }
            public string[] a_errors { get; set; }
            public double? b_current { get; set; }
            public double? b_voltage { get; set; }
            public double? b_act_power { get; set; }
            public double? b_aprt_power { get; set; }
            public double? b_pf { get; set; }
            public double? b_freq { get; set; }
            public string[] b_errors { get; set; }
            public double? c_current { get; set; }
            public double? c_voltage { get; set; }
            public double? c_act_power { get; set; }
            public double? c_aprt_power { get; set; }
            public double? c_pf { get; set; }
            public double? c_freq { get; set; }
            public string[] c_errors { get; set; }
            public double? n_current { get; set; }
            public string[] n_errors { get; set; }
            public double? total_current { get; set; }
            public double? total_act_power { get; set; }
            public double? total_aprt_power { get; set; }
            public string[] user_calibrated_phase { get; set; }
            public string[] errors { get; set; }
        }

        /// <summary>
        /// Cumulative active and returned energy per phase and in total; these are plain doubles,
        /// so absent fields become 0.
        /// </summary>
        public class EmData
        {
            public double id { get; set; }
            public double a_total_act_ret_energy { get; set; }
            public double b_total_act_energy { get; set; }
            public double a_total_act_energy { get; set; }
            public double b_total_act_ret_energy { get; set; }
            public double c_total_act_energy { get; set; }
            public double c_total_act_ret_energy { get; set; }
            public double total_act { get; set; }
            public double total_act_ret { get; set; }
            public string[] errors { get; set; }
        }

        public class Params
        {
            public double ts { get; set; }
            /// <summary>
            /// The JSON key "em:0" contains a colon, so the attribute maps it to the em0 property.
            /// </summary>
            [JsonProperty("em:0")]
            public Em em0 { get; set; }

            [JsonProperty("emdata:0")]
            public EmData emdata0 { get; set; }
        }

        public class Root
        {
            public string src { get; set; }
            public string dst { get; set; }
            public string method { get; set; }
            /// <summary>
            /// The @ lets the JSON key "params" be used as a member name, since params is a C#
            /// keyword.
            /// </summary>
            public Params @params { get; set; }
        }
    }
}
