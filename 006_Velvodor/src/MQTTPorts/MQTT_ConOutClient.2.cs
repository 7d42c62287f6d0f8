/*
 * Batches named JSON values and publishes them together as one RenvatroIO message, at most about
 * once per MessageDelay milliseconds. SendPropV stores each value under its name in props, so a
 * newer value for a name replaces one not yet sent. It also arms a one-shot timer when the batch
 * is new or the last window has passed. OnSendTimer copies props into a message stamped with the
 * current UTC time and device id, publishes it, and clears props only on success. Both methods
 * lock props, the state they share.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velvodor.MQTTBase;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Velvodor.MQTTPorts
{
    public class MQTT_ConOutClient : MQTT_ClientBase
    {
        /// <summary>
        /// DateTime values are handled as UTC and written with second precision and a literal
        /// trailing Z. MQTT_ConImpClient reads with these same settings.
        /// </summary>
        public static JsonSerializerSettings JsonTimeUtc = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc, DateFormatString = "yyyy-MM-ddTHH:mm:ssZ" };

        MQTT_ConnectInfos connectInfos;

        Dictionary<string, JToken> props = new Dictionary<string, JToken>();
        long nextSend = 0;
        Timer sendTimer;

        public MQTT_ConOutClient(MQTT_ConnectInfos connectInfos, MQTTBase.MQTT_ClientInfos clientInfos)
            : base(connectInfos, clientInfos)
        {
            this.connectInfos = connectInfos;
            this.MessageDelay = 250;
            // The timer is created disarmed. Each Change arms a single tick, because the period is
            // Timeout.Infinite.
            sendTimer = new Timer(OnSendTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void SendPropV(string name, string text)
        {
            // If the lock is not free within one second, the value is dropped and only StatusInfo
            // reports it.
            if (!Monitor.TryEnter(props, 1000))
            {
                StatusInfo = "Error (SPP01)";
                return;
            }

            try
            {
                JToken jtok; 

                // A null or empty text is stored as an empty string token. Any other text must be
                // valid JSON, otherwise JToken.Parse throws and the catch leaves the value
                // unstored.
                if(string.IsNullOrEmpty(text))
                {
                    jtok = string.Empty;
                }
                else
                {
                    jtok = JToken.Parse(text);
                }
                               
                // This is decided before the value is added, so an empty batch counts as new.
                // While disconnected it stays false, and the value waits in props with no timer
                // armed.
                bool immediateStatus = ((props.Count == 0 || nextSend < DateTime.UtcNow.Ticks) && this.connectInfos.IsConnected);

                if (props.ContainsKey(name))
                {
                    props[name] = jtok;
                }
                else
                {
                    props.Add(name, jtok);
                }

                if (immediateStatus)
                {
                    StatusInfo = string.Empty;
                }

                if (this.MessageDelay > 0)
                {
                    if (immediateStatus)
                    {
                        // MessageDelay is in milliseconds and a tick is 100 ns, so the delay is
                        // multiplied by 10,000; for example, 250 ms becomes 2,500,000 ticks.
                        this.nextSend = DateTime.UtcNow.Ticks + (this.MessageDelay * 1000L * 10L);
                        this.sendTimer.Change(this.MessageDelay, Timeout.Infinite);
                    }
                }
                else
                {
                    // With no delay, the batch is sent at once on this thread. Monitor locks are
                    // re-entrant, so OnSendTimer can take the lock already held here.
                    OnSendTimer(null);
                }
            }
            catch
            {
                StatusInfo = "Error (SPP02)";
            }
            finally
            {
                Monitor.Exit(props);
            }
        }

        void OnSendTimer(object arg)
        {
            if (!Monitor.TryEnter(props, 1000))
            {
                StatusInfo = "Error (SPP11)";
                return;
            }

            try
            {
                // These early returns do not re-arm the timer, so pending values stay in props
                // until a later SendPropV schedules a send.
                if (this.connectInfos.Connection == null || this.connectInfos.Connection.MqttClient == null || !this.connectInfos.Connection.MqttClient.IsConnected)
                {
                    StatusInfo = "No Connection.";

                    if (this.connectInfos.Connection == null || this.connectInfos.Connection.MqttClient == null)
                    {
                        StatusInfo += " Internal Error";
                    }
                    else if (!this.connectInfos.Connection.MqttClient.IsConnected)
                    {
                        StatusInfo += " MQTT-Client not connected";
                    }

                    return;
                }

                if (string.IsNullOrEmpty(this.ClientInfos.GetPublishTopic()))
                {
                    StatusInfo = "No valid topic";
                    return;
                }

                if (this.props.Count < 1)
                {
                    return;
                }

                RenvatroIO eioMessage = new RenvatroIO
                {
                    Time = DateTime.UtcNow,
                    Device = ClientInfos.CreatorDevice.DeviceID,
                    Variables = new Dictionary<string, JToken>(props.Count),
                };

                foreach (var kv in props)
                {
                    eioMessage.Variables.Add(kv.Key, kv.Value);
                }

                string jsonText = JsonConvert.SerializeObject(eioMessage, JsonTimeUtc);

                // On failure, props keep their values and the timer below re-arms, so the send is
                // retried every MessageDelay. After a success, the next tick finds props empty and
                // returns, which ends the chain.
                if (MQTTDeviceManager.PublishValues(this, jsonText))
                {
                    this.props.Clear();
                    StatusInfo = "Values published " + eioMessage.Variables.Count;
                }
                else
                {
                    StatusInfo = "Could not publish " + eioMessage.Variables.Count;
                }

                this.sendTimer.Change(this.MessageDelay, Timeout.Infinite);
            }
            catch (Exception e)
            {
                StatusInfo = MQTTDeviceManager.GetExceptionInfo("Error in Message Handling", e);
            }
            finally
            {
                Monitor.Exit(props);
            }
        }

        /// <summary>
        /// This client only publishes, so incoming messages are ignored.
        /// </summary>
        public override void Received(string jsonMessage, string topic)
        {
        }
    }
}
