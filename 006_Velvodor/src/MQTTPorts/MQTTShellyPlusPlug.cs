/*
 * Copies status objects decoded by MQTT_SPPLGClient into nullable properties for switch state,
 * current, voltage, power, energy totals, per-minute energy and temperature. After copying, it
 * raises OnDataReceived. Topic is subscribed as given with no wildcard added. CreateNewClient
 * fills the "{DeviceID}" placeholder to build the publish topic. Switch forwards on/off commands
 * to that client.
 */
using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    /// <summary>
    /// Qualified up to Firmware Version 1.2.4
    /// </summary>
    public class MQTTShellyPlusPlug : MQTTInputBase
    {
        private bool? outputSwitch;
        private double? current1;
        private double? voltage1;
        private double? activePower1;
        private double? activeEnergyOutput1;
        /// <summary>
        /// These hold the first three entries of aenergy.by_minute in list order, and each becomes
        /// null when the list is too short.
        /// </summary>
        private double? activeEnergyMinute1;
        private double? activeEnergyMinute2;
        private double? activeEnergyMinute3;
        private double? temperatureC;

        public bool? OutputSwitch { get => outputSwitch; private set => outputSwitch = value; }
        public double? Current1 { get => current1; private set => current1 = value; }
        public double? Voltage1 { get => voltage1; private set => voltage1 = value; }
        public double? ActivePower1 { get => activePower1; private set => activePower1 = value; }
        public double? ActiveEnergyOutput1 { get => activeEnergyOutput1; private set => activeEnergyOutput1 = value; }
        public double? ActiveEnergyMinute1 { get => activeEnergyMinute1; private set => activeEnergyMinute1 = value; }
        public double? ActiveEnergyMinute2 { get => activeEnergyMinute2; private set => activeEnergyMinute2 = value; }
        public double? ActiveEnergyMinute3 { get => activeEnergyMinute3; private set => activeEnergyMinute3 = value; }
        public double? TemperatureC { get => temperatureC; private set => temperatureC = value; }

        public MQTTShellyPlusPlug() : base()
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
            // No wildcard is appended, so Topic itself must name every topic to be received.
            return Topic;
        }

        /// <summary>
        /// A topic "{DeviceID}/rpc" with DeviceID "a1b2" gives the publish topic
        /// "shellyplusplugs-a1b2/rpc"; a topic without the placeholder is used unchanged.
        /// </summary>
        public override MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            // Replace Device with Device Name available if needed
            clientInfos.SetPublishTopic(clientInfos.GetTopic().Replace("{DeviceID}", "shellyplusplugs-" + DeviceID));
            return new MQTT_SPPLGClient(connectInfos, clientInfos);
        }

        public void Received(MQTT_SPPLGClient.Root root)
        {
            OutputSwitch = root.output;
            Current1 = root.current;
            Voltage1 = root.voltage;
            ActivePower1 = root.apower;
            // When aenergy is absent, the minute values are cleared but ActiveEnergyOutput1 keeps
            // its previous total.
            if (root.aenergy == null)
            {
                ActiveEnergyMinute1 = null;
                ActiveEnergyMinute2 = null;
                ActiveEnergyMinute3 = null;
            }
            else
            {
                ActiveEnergyOutput1 = root.aenergy.total;
                // by_minute must be present whenever aenergy is, because its Count is read
                // directly. The list [12.5, 11.0] gives Minute1 12.5, Minute2 11.0 and Minute3
                // null.
                if (root.aenergy.by_minute.Count > 0)
                    ActiveEnergyMinute1 = root.aenergy.by_minute[0];
                else
                    ActiveEnergyMinute1 = null;
                if (root.aenergy.by_minute.Count > 1)
                    ActiveEnergyMinute2 = root.aenergy.by_minute[1];
                else
                    ActiveEnergyMinute2 = null;
                if (root.aenergy.by_minute.Count > 2)
                    ActiveEnergyMinute3 = root.aenergy.by_minute[2];
                else
                    ActiveEnergyMinute3 = null;
            }
            // A missing temperature leaves TemperatureC at its last value instead of clearing it,
            // unlike the energy fields.
            if (root.temperature != null)
            {
                TemperatureC = root.temperature.tC;
            }
            OnDataReceived();
        }

        /// <summary>
        /// The cast expects Client to be an MQTT_SPPLGClient; any other client type throws
        /// InvalidCastException.
        /// </summary>
        public void Switch(bool onOff)
        {
            ((MQTT_SPPLGClient)Client).Switch(onOff);
        }
    }
}
