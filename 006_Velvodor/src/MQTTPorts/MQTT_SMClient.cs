/*
 * Forwards JSON smart-meter messages to the running MQTTSmartMeter whose ID is carried inside the
 * message, not taken from the client's creator device.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using static Velvodor.MQTTBase.MQTTDeviceManager;

namespace Velvodor.MQTTPorts
{
    public class MQTT_SMClient : MQTTBase.MQTT_ClientBase
    {
        public MQTT_SMClient(MQTTBase.MQTT_ConnectInfos connectInfos,
                             MQTTBase.MQTT_ClientInfos infos) :
                      base(connectInfos, infos)
        {

        }

        public override void Received(string jsonMessage, string topic)
        {
            try
            {
                // A null result (for example from an empty payload) makes the DeviceID access
                // throw, which the catch below reports.
                MQTTSmartMeterRoot devMessage = JsonConvert.DeserializeObject<MQTTSmartMeterRoot>(jsonMessage);
                if (RunningDevices.ContainsKey(devMessage.DeviceID))
                {
                    ((MQTTSmartMeter)RunningDevices[devMessage.DeviceID]).Received(devMessage);
                }
                else
                {
                    StatusInfo = " Received a message from unknown device with id: " + devMessage.DeviceID + " ";
                }
            }
            catch (Exception e)
            {
                // A cast failure, when the ID belongs to a device of another type, also ends here.
                StatusInfo = MQTTBase.MQTTDeviceManager.GetExceptionInfo(" Received a message from an unknown device type", e);
            }

        }
    }
}
