/*
 * Exchanges named values with a device as JSON arrays of HiveMQPropV. Outgoing values are batched
 * as in MQTT_ConOutClient. SendPropV keeps each value under its Name in props, and the one-shot
 * sendTimer publishes the whole set at most about once per MessageDelay, clearing props only after
 * a successful publish. The constructor sets a heartbeat message for the connection. Each new
 * subscription queues a heartbeat value and flushes anything waiting. Incoming arrays are
 * deserialized and handed to the MQTTHiveMQ device that created the client.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velvodor.MQTTBase;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Velvodor.MQTTPorts
{
    public class MQTT_HiveMQClient : MQTT_ClientBase
    {
        /// <summary>
        /// The heartbeat name is also its props key, so a queued heartbeat replaces any earlier one
        /// not yet sent.
        /// </summary>
        public const string HeartbeatName = "Heartbeat";

        MQTT_ConnectInfos connectInfos;

        Dictionary<string, HiveMQPropV> props = new Dictionary<string, HiveMQPropV>();
        long nextSend = 0;
        Timer sendTimer;

        public MQTT_HiveMQClient(MQTT_ConnectInfos connectInfos, MQTTBase.MQTT_ClientInfos clientInfos) : base(connectInfos, clientInfos)
        {
            this.connectInfos = connectInfos;
            // The heartbeat payload is built from HeartbeatName with an empty value.
            this.connectInfos.HeartbeatMessage = "{N:\"" + HeartbeatName + "\",V:\"\"}";
            this.MessageDelay = 250;
            this.sendTimer = new Timer(OnSendTimer, null, Timeout.Infinite, Timeout.Infinite);
            this.EnableHeartbeat = true;
        }

        public override bool Subscribed
        {
            get { return base.Subscribed; }
            set
            {
                base.Subscribed = value;

                // When a subscription becomes active, a heartbeat with value 1 is queued if the
                // connection reports a heartbeat count. Then everything queued, including values
                // collected while disconnected, is sent at once instead of waiting for the timer.
                if (value)
                {
                    if (this.connectInfos.Connection.HeartbeatCount > 0)
                    {
                        HiveMQPropV heartbeat = new HiveMQPropV { Name = HeartbeatName, Value = JToken.FromObject(1) };
                        this.SendPropV(heartbeat);
                    }

                    if (this.props.Count > 0)
                    {
                        OnSendTimer(null);
                    }
                }
            }
        }

        public void SendPropV(HiveMQPropV eioProp)
        {
            if (!Monitor.TryEnter(props, 1000))
            {
                StatusInfo = "Error (SPP01)";
                return;
            }

            try
            {
                // The timer is armed only while connected, and only for the first value of a batch
                // or after the window has passed. Later values replace entries that have the same
                // Name.
                bool immediateStatus = ((props.Count == 0 || nextSend < DateTime.UtcNow.Ticks) && this.connectInfos.IsConnected);

                if (props.ContainsKey(eioProp.Name))
                {
                    props[eioProp.Name] = eioProp;
                }
                else
                {
                    props.Add(eioProp.Name, eioProp);
                }

                if (immediateStatus)
                {
                    StatusInfo = string.Empty;
                }

                if (this.MessageDelay > 0)
                {
                    if (immediateStatus)
                    {
                        // Converts milliseconds to ticks: 250 ms × 10,000 = 2,500,000 ticks.
                        this.nextSend = DateTime.UtcNow.Ticks + (this.MessageDelay * 1000L * 10L);
                        this.sendTimer.Change(this.MessageDelay, Timeout.Infinite);
                    }
                }
                else
                {
                    this.OnSendTimer(null);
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

        private void OnSendTimer(object arg)
        {
            if (!Monitor.TryEnter(props, 1000))
            {
                StatusInfo = "Error (SPP11)";
                return;
            }

            try
            {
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
                    this.StatusInfo = "No valid topic";
                    return;
                }

                if (props.Count < 1)
                {
                    return;
                }

                // The array is sized from props while the lock is held, so the loop fills it
                // exactly. The break only stops the loop at the array's length.
                HiveMQPropV[] data = new HiveMQPropV[props.Count];
                int n = 0;

                foreach (var kv in props)
                {
                    data[n] = kv.Value;
                    n++;

                    if (n >= data.Length)
                    {
                        break;
                    }
                }

                // Serialized with default settings, not with JsonTimeUtc.
                string jsonText = JsonConvert.SerializeObject(data);

                // When publishing fails, props are kept and the timer is still re-armed, so the
                // same set is retried after MessageDelay. StatusInfo reports the count in both
                // cases.
                if (MQTTDeviceManager.PublishValues(this, jsonText))
                {
                    this.props.Clear();
                }

                StatusInfo = "Values sended " + data.Length.ToString();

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

        public override void Received(string jsonMessage, string topic)
        {
            try
            {
                // An empty payload is reported and skipped before deserialization.
                if (string.IsNullOrEmpty(jsonMessage))
                {
                    StatusInfo = "Received for empty";
                    return;
                }

                List<HiveMQPropV> eioProps = JsonConvert.DeserializeObject<List<HiveMQPropV>>(jsonMessage);
                var eioDevice = this.ClientInfos.CreatorDevice as MQTTHiveMQ;

                if (eioDevice != null)
                {
                    eioDevice.Received(eioProps);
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
