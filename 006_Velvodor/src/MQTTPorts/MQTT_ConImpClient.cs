/*
 * Turns each received JSON message into a RenvatroIO and passes it to the MQTTConImp device that
 * created this client. The topic argument is not used.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    public class MQTT_ConImpClient : MQTT_ClientBase
    {
        MQTT_ConnectInfos connectInfos;

        public MQTT_ConImpClient(MQTT_ConnectInfos connectInfos, MQTTBase.MQTT_ClientInfos clientInfos)
            : base(connectInfos, clientInfos)
        {
            this.connectInfos = connectInfos;
        }

        public override bool Subscribed
        {
            get { return base.Subscribed; }
            set
            {
                base.Subscribed = value;
            }
        }

        public override void Received(string jsonMessage, string topic)
        {
            try
            {
                // Uses the same serializer settings as MQTT_ConOutClient, so timestamps are read
                // as UTC in the format that client writes. Malformed JSON ends in the catch below,
                // which only updates StatusInfo.
                RenvatroIO eioMessage = JsonConvert.DeserializeObject<RenvatroIO>(jsonMessage, MQTT_ConOutClient.JsonTimeUtc);

                var eio = this.ClientInfos.CreatorDevice as MQTTConImp;

                if (eio != null)
                {
                    eio.Received(eioMessage);
                }
                else
                {
                    StatusInfo = "Received for not creating device";
                }
            }
            catch (Exception e)
            {
                StatusInfo = MQTTDeviceManager.GetExceptionInfo("Error in Message Handling", e);
            }
        }
    }
}
