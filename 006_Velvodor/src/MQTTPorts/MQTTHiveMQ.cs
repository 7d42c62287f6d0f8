/*
 * Bridges named properties exchanged through an MQTT_HiveMQClient to the InputProperties and
 * OutputProperties item dictionaries. Topics are built by joining Topic with SubscribePath or
 * PublishPath using exactly one slash. Received stamps the receive time and resets the heartbeat
 * counter. It then copies each incoming value into the input item of the same name. SendAllItems
 * pushes every output item through SendItem, which wraps the item's text as a JSON value before
 * handing it to the client.
 */
using MQTTnet.Packets;
using Newtonsoft.Json.Linq;
using Velvodor.MQTTBase;
using System;
using System.Collections.Generic;

namespace Velvodor.MQTTPorts
{
    public class MQTTHiveMQ : MQTTIODevice
    {
        private string publishPath;
        private string subscribePath;
        private int heartbeatCount;
        private DateTime lastReceivedTime;
        /// <summary>
        /// Both dictionaries are keyed by item name; Received looks names up in the inputs, while
        /// SendAllItems walks the values of the outputs.
        /// </summary>
        private Dictionary<string, IMQTTIOItem> inputProperties;
        private Dictionary<string, IMQTTIOItem> outputProperties;

        // User properties:
        public override string PublishPath { get => publishPath; set => publishPath = value; }
        public override string SubscribePath { get => subscribePath; set => subscribePath = value; }

        public int HeartbeatCount { get => heartbeatCount; private set => heartbeatCount = value; }

        // Interface properties:
        public override DateTime LastReceivedTime { get => lastReceivedTime; protected set => lastReceivedTime = value; }
        public override Dictionary<string, IMQTTIOItem> InputProperties { get => inputProperties; set => inputProperties = value; }
        public override Dictionary<string, IMQTTIOItem> OutputProperties { get => outputProperties; set => outputProperties = value; }


        public MQTTHiveMQ()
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
            // Topic "site" with a path of "in" or "/in" gives "site/in" either way. Once Topic is
            // set, SubscribePath must not be null, because StartsWith is called on it.
            if (SubscribePath.StartsWith("/")) return Topic + SubscribePath;
            return Topic + "/" + SubscribePath;
        }

        public override string GetPublishTopic()
        {
            if (string.IsNullOrEmpty(Topic)) return string.Empty;
            if (PublishPath.StartsWith("/")) return Topic + PublishPath;
            return Topic + "/" + PublishPath;
        }

        public override MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            return new MQTT_HiveMQClient(connectInfos, clientInfos);
        }

        public void Received(IList<HiveMQPropV> propertyList)
        {
            // The receive time is taken in UTC and is stamped even when the list carries no known
            // property.
            LastReceivedTime = DateTime.UtcNow;
            HeartbeatCount = 0;

            foreach (HiveMQPropV prop in propertyList)
            {
                // "InternalProp0" only resets the heartbeat count and is never looked up among the
                // inputs. Names without a matching input item are skipped.
                if (prop.Name == "InternalProp0")
                    HeartbeatCount = 0;
                else if (InputProperties.ContainsKey(prop.Name))
                    InputProperties[prop.Name].SetValue(prop.Value.ToString());
            }
            OnDataReceived();
        }

        public override void SendAllItems()
        {
            foreach (var prop in OutputProperties.Values)
            {
                SendItem(prop);
            }
        }

        public override void SendItem(IMQTTIOItem item)
        {
            // When Client is not an MQTT_HiveMQClient, including when it is null, nothing is sent.
            if (Client is MQTT_HiveMQClient hiveClient)
            {
                HiveMQPropV hivePropV = new HiveMQPropV
                {
                    Name = item.ItemName
                };
                string value = item.GetValue();
                // A non-empty value must be valid JSON text, such as 42 or a quoted string,
                // because JToken.Parse throws on anything else. An empty value is sent as an empty
                // string.
                if (string.IsNullOrEmpty(value))
                    hivePropV.Value = string.Empty;
                else
                    hivePropV.Value = JToken.Parse(value);
                hiveClient.SendPropV(hivePropV);
            }
        }
    }
}
