/*
 * Keeps the most recent smart meter reading received over MQTT. MQTTSmartMeter subscribes to its
 * Topic exactly as configured and creates an MQTT_SMClient. Each call to Received replaces Root
 * with the reading passed in and then raises OnDataReceived. MQTTSmartMeterRoot is the JSON shape
 * of one reading. Each of its properties is bound by JsonProperty to a payload key and holds a
 * wrapper object, so a key missing from the payload leaves that property null.
 */
using Newtonsoft.Json;
using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    public class MQTTSmartMeter : MQTTInputBase
    {
        #region Running

        public MQTTSmartMeter()
            : base()
        { }

        #endregion Running

        #region Variables

        /// <summary>
        /// Root is null until the first Received call. After that it is the last reading passed in,
        /// held by reference.
        /// </summary>
        MQTTSmartMeterRoot root = null;

        public MQTTSmartMeterRoot Root
        {
            get { return root; }
        }

        private void SetRoot(MQTTSmartMeterRoot value)
        {
            this.root = value;
        }

        #endregion Variables

        #region Methods

        /// <summary>
        /// Unlike MQTTShellypro3em, no wildcard is appended, so only messages on Topic itself
        /// arrive. A null Topic becomes an empty string.
        /// </summary>
        public override string GetSubscribeTopic()
        {
            if (string.IsNullOrEmpty(this.Topic))
            {
                return String.Empty;
            }
            return this.Topic;
        }

        public override MQTT_ClientBase CreateNewClient(MQTTBase.MQTT_ConnectInfos connectInfos, MQTTBase.MQTT_ClientInfos clientInfos)
        {
            MQTT_ClientBase client = new MQTT_SMClient(connectInfos, clientInfos);
            return client;
        }

        /// <summary>
        /// Root is swapped for the passed object, not merged with the previous one, so handlers of
        /// OnDataReceived see only the new reading's values.
        /// </summary>
        public void Received(MQTTSmartMeterRoot root)
        {
            SetRoot(root);
            OnDataReceived();
        }
        #endregion Methods


    }

    public class MQTTSmartMeterRoot
    {
        private MQTTSMRootStringValue meterID = null;
        [JsonProperty("0-0:96.1.0")]
        public MQTTSMRootStringValue MeterID
        {
            get { return this.meterID; }
            set { this.meterID = value; }
        }

        private MQTTSMRootIntValueWithTime firmwareVersion = null;
        [JsonProperty("0-0:2.0.1")]
        public MQTTSMRootIntValueWithTime FirmwareVersion
        {
            get { return this.firmwareVersion; }
            set { this.firmwareVersion = value; }
        }

        private MQTTSMRootIntValueWithTime meterTime = null; // with Time
        [JsonProperty("0-0:1.0.0")]
        public MQTTSMRootIntValueWithTime Timestamp
        {
            get { return this.meterTime; }
            set { this.meterTime = value; }
        }

        /// <summary>
        /// Energy and power values use the long-valued wrapper, and voltages, currents and power
        /// factor use the double-valued one. The meter ID, firmware version, timestamp and message
        /// number use the string or int wrappers. The wrapper type decides how Json.NET converts
        /// each payload value.
        /// </summary>
        private MQTTSMRootLongValueWithTime activeEnergyInput = null;
        [JsonProperty("1-0:1.8.0")]
        public MQTTSMRootLongValueWithTime ActiveEnergyInput
        {
            get { return this.activeEnergyInput; }
            set { this.activeEnergyInput = value; }
        }

        private MQTTSMRootLongValueWithTime activeEnergyOutput = null;
        [JsonProperty("1-0:2.8.0")]
        public MQTTSMRootLongValueWithTime ActiveEnergyOutput
        {
            get { return this.activeEnergyOutput; }
            set { this.activeEnergyOutput = value; }
        }

        private MQTTSMRootLongValueWithTime activePowerInput = null;
        [JsonProperty("1-0:1.7.0")]
        public MQTTSMRootLongValueWithTime ActivePowerInput
        {
            get { return this.activePowerInput; }
            set { this.activePowerInput = value; }
        }

        private MQTTSMRootLongValueWithTime activePowerOutput = null;
        [JsonProperty("1-0:2.7.0")]
        public MQTTSMRootLongValueWithTime ActivePowerOutput
        {
            get { return this.activePowerOutput; }
            set { this.activePowerOutput = value; }
        }

        private MQTTSMRootDoubleValueWithTime voltage1 = null;
        [JsonProperty("1-0:32.7.0")]
        public MQTTSMRootDoubleValueWithTime Voltage1
        {
            get { return this.voltage1; }
            set { this.voltage1 = value; }
        }

        private MQTTSMRootDoubleValueWithTime voltage2 = null;
        [JsonProperty("1-0:52.7.0")]
        public MQTTSMRootDoubleValueWithTime Voltage2
        {
            get { return this.voltage2; }
            set { this.voltage2 = value; }
        }

        private MQTTSMRootDoubleValueWithTime voltage3 = null;
        [JsonProperty("1-0:72.7.0")]
        public MQTTSMRootDoubleValueWithTime Voltage3
        {
            get { return this.voltage3; }
            set { this.voltage3 = value; }
        }

        private MQTTSMRootDoubleValueWithTime current1 = null;
        [JsonProperty("1-0:31.7.0")]
        public MQTTSMRootDoubleValueWithTime Current1
        {
            get { return this.current1; }
            set { this.current1 = value; }
        }

        private MQTTSMRootDoubleValueWithTime current2 = null;
        [JsonProperty("1-0:51.7.0")]
        public MQTTSMRootDoubleValueWithTime Current2
        {
            get { return this.current2; }
            set { this.current2 = value; }
        }

        private MQTTSMRootDoubleValueWithTime current3 = null;
        [JsonProperty("1-0:71.7.0")]
        public MQTTSMRootDoubleValueWithTime Current3
        {
            get { return this.current3; }
            set { this.current3 = value; }
        }


        /// <summary>
        /// This is a single power factor covering all phases, read from one key.
        /// </summary>
        private MQTTSMRootDoubleValueWithTime powerFactor = null;
        [JsonProperty("1-0:13.7.0")]
        public MQTTSMRootDoubleValueWithTime PowerFactorTotal
        {
            get { return this.powerFactor; }
            set { this.powerFactor = value; }
        }

        private MQTTSMRootIntValueWithTime messageNumber = null;
        [JsonProperty("0-0:2.0.0")]
        public MQTTSMRootIntValueWithTime MessageNumber
        {
            get { return this.messageNumber; }
            set { this.messageNumber = value; }
        }


        /// <summary>
        /// The last three properties hold plain values rather than wrappers. ApiVersion and
        /// DeviceID are strings read from "api_version" and "name".
        /// </summary>
        private string apiVersion = null;
        [JsonProperty("api_version")]
        public string ApiVersion
        {
            get { return this.apiVersion; }
            set { this.apiVersion = value; }
        }

        private string deviceId = null;
        [JsonProperty("name")]
        public string DeviceID
        {
            get { return this.deviceId; }
            set { this.deviceId = value; }
        }

        /// <summary>
        /// SmaTime defaults to 0 rather than null, so a payload without "sma_time" looks the same
        /// as one that sends 0.
        /// </summary>
        private double smaTime = 0;
        [JsonProperty("sma_time")]
        public double SmaTime
        {
            get { return this.smaTime; }
            set { this.smaTime = value; }
        }
    }
}
