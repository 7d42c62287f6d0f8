/*
 * Turns a JSON array of meter readings received over MQTT into nullable voltage, current, power
 * and energy properties. CreateNewClient supplies an MQTT_ERMClient as this input's client.
 * GetSubscribeTopic subscribes to everything below the configured Topic. Received walks each
 * message and scales voltage and current by a power of ten taken from the message's "exponent"
 * field. It uses "score" to pick the phase and stores power and energy values as unscaled
 * integers. A failing message is recorded in StatusInfo and the loop moves on, and OnDataReceived
 * fires once after all messages.
 */
using Newtonsoft.Json.Linq;
using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    public class MQTTEnergyRadarMeter : MQTTInputBase
    {
        /// <summary>
        /// Each phase value stays null until a message with a matching identifier and score
        /// arrives, and then keeps its last value, because nothing here resets it.
        /// </summary>
        private double? voltage1;
        private double? voltage2;
        private double? voltage3;
        private double? current1;
        private double? current2;
        private double? current3;
        /// <summary>
        /// Power and energy are stored as whole numbers with no exponent scaling, unlike the
        /// voltage and current fields above.
        /// </summary>
        private long? activePowerInput;
        private long? activePowerOutput;
        private long? activeEnergyInput;
        private long? activeEnergyOutput;
        private long? reactiveEnergyInput;
        private long? reactiveEnergyOutput;

        public MQTTEnergyRadarMeter() : base()
        {
        }

        public double? Voltage1 { get => voltage1; private set => voltage1 = value; }
        public double? Voltage2 { get => voltage2; private set => voltage2 = value; }
        public double? Voltage3 { get => voltage3; private set => voltage3 = value; }
        public double? Current1 { get => current1; private set => current1 = value; }
        public double? Current2 { get => current2; private set => current2 = value; }
        public double? Current3 { get => current3; private set => current3 = value; }

        public long? ActivePowerInput { get => activePowerInput; private set => activePowerInput = value; }
        public long? ActivePowerOutput { get => activePowerOutput; private set => activePowerOutput = value; }
        public long? ActiveEnergyInput { get => activeEnergyInput; private set => activeEnergyInput = value; }
        public long? ActiveEnergyOutput { get => activeEnergyOutput; private set => activeEnergyOutput = value; }
        public long? ReactiveEnergyInput { get => reactiveEnergyInput; private set => reactiveEnergyInput = value; }
        public long? ReactiveEnergyOutput { get => reactiveEnergyOutput; private set => reactiveEnergyOutput = value; }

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
            // With no Topic set, an empty string is returned rather than a bare "/#" wildcard.
            if (string.IsNullOrEmpty(Topic)) return string.Empty;
            string subscribeTopic = Topic;
            // The wildcard is appended only once: "meter/1" becomes "meter/1/#", while "meter/1/#"
            // is kept as is.
            if (!Topic.EndsWith("/#"))
                subscribeTopic += "/#";
            return subscribeTopic;
        }

        public override MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            return new MQTT_ERMClient(connectInfos, clientInfos);
        }

        /// <summary>
        /// datas is enumerated as a sequence of message objects, each read for "identifier",
        /// "exponent", "score" and "channels".
        /// </summary>
        public void Received(JToken datas)
        {
            foreach (JToken message in datas)
            {
                try
                {
                    string id = (string)message["identifier"];
                    // decimal exponent conversion
                    int expo = Convert.ToInt32(message["exponent"]);
                    // fact starts at 1 and is divided or multiplied by 10 once per exponent step.
                    // An exponent of -2 makes two passes of the first loop, giving 0.01, so a raw
                    // value of 23012 becomes 230.12. A missing exponent converts to 0 and leaves
                    // fact at 1.
                    double fact = 1.0;
                    while (expo < 0)
                    {
                        expo++;
                        fact /= 10.0;
                    }
                    while (expo > 0)
                    {
                        expo--;
                        fact *= 10.0;
                    }
                    // The score 0, 1 or 2 selects the phase 1, 2 or 3 for voltage and current, and
                    // any other score drops those values without error.
                    int sco = Convert.ToInt32(message["score"]);
                    // Every channel of a message writes the same property, so when a message lists
                    // several channels the last one wins.
                    foreach (JToken msg in message["channels"])
                    {
                        switch (id)
                        {
                            case "voltage":
                                switch (sco)
                                {
                                    case 0:
                                        Voltage1 = Convert.ToDouble(msg["value"]) * fact;
                                        break;
                                    case 1:
                                        Voltage2 = Convert.ToDouble(msg["value"]) * fact;
                                        break;
                                    case 2:
                                        Voltage3 = Convert.ToDouble(msg["value"]) * fact;
                                        break;
                                }
                                break;
                            case "current":
                                switch (sco)
                                {
                                    case 0:
                                        Current1 = Convert.ToDouble(msg["value"]) * fact;
                                        break;
                                    case 1:
                                        Current2 = Convert.ToDouble(msg["value"]) * fact;
                                        break;
                                    case 2:
                                        Current3 = Convert.ToDouble(msg["value"]) * fact;
                                        break;
                                }
                                break;
                            case "powerAbsorbed":
                                // Power and energy ignore both score and fact; Convert.ToInt64
                                // takes the raw value.
                                ActivePowerInput = Convert.ToInt64(msg["value"]);
                                break;
                            case "powerDelivered":
                                ActivePowerOutput = Convert.ToInt64(msg["value"]);
                                break;
                            case "energyAbsorbed":
                                ActiveEnergyInput = Convert.ToInt64(msg["value"]);
                                break;
                            case "energyDelivered":
                                ActiveEnergyOutput = Convert.ToInt64(msg["value"]);
                                break;
                            case "reactiveAbsorbed":
                                ReactiveEnergyInput = Convert.ToInt64(msg["value"]);
                                break;
                            case "reactiveDelivered":
                                ReactiveEnergyOutput = Convert.ToInt64(msg["value"]);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends only the current message, and values it already assigned
                    // stay set. StatusInfo is overwritten by each failing message, so only the
                    // last error remains.
                    StatusInfo = "ErrorReceive:" + ex.Message + "\r\n" + ex.StackTrace;
                }
            }
            // This raises once per call, even when every message failed or datas was empty.
            OnDataReceived();
        }

    }
}
