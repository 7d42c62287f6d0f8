using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.MQTT;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Velvodor.MQTTBase;
using Velvodor.MQTTPorts;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// An MQTT device (MQTTPortTypes: Shelly Pro 3EM, EnergyRadar, smart meter, Shelly Plus Plug,
    /// Shelly Plug) on the broker of its module's MQTT interface, named by DeviceID and Topic.
    /// While the schema runs the device's readings reach the outputs (power in W, energies,
    /// voltages and currents of the phases); a plug is switched by Switch. Current shows whether
    /// the device is connected.
    /// </summary>
    public class MQTTPortMfc : BasicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            DeviceID = 11,
            Topic = 12,
            Power = 13,
            EnergyInput = 14,
            EnergyOutput = 15,
            Voltage1 = 16,
            Voltage2 = 17,
            Voltage3 = 18,
            Current1 = 19,
            Current2 = 20,
            Current3 = 21,
            Switch = 22
        }

        public PortConnector DeviceID, Topic, Power, EnergyInput, EnergyOutput, Voltage1, Voltage2, Voltage3, Current1, Current2, Current3, Switch;

        private const byte SERIALIZE_VERSION = 1;
        private MQTTInputBase device;

        public MQTTPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.MQTT)
        {
            CreateConnectors();
        }

        public MQTTPortMfc(AnyModulMfc modul, ushort iMAddress)
            : base(modul, iMAddress, PortTypes.MQTT)
        {
            CreateConnectors();
        }

        private void CreateConnectors()
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            DeviceID = Text(Connectors.DeviceID);
            Topic = Text(Connectors.Topic);
            Power = Reading(Connectors.Power);
            EnergyInput = Reading(Connectors.EnergyInput);
            EnergyOutput = Reading(Connectors.EnergyOutput);
            Voltage1 = Reading(Connectors.Voltage1);
            Voltage2 = Reading(Connectors.Voltage2);
            Voltage3 = Reading(Connectors.Voltage3);
            Current1 = Reading(Connectors.Current1);
            Current2 = Reading(Connectors.Current2);
            Current3 = Reading(Connectors.Current3);
            Switch = new PortConnector(this, (byte)Connectors.Switch, true, true, PortConnectorValueTypes.Boolean);
            foreach (PortConnector connector in new[] { Current, DeviceID, Topic, Power, EnergyInput, EnergyOutput, Voltage1, Voltage2, Voltage3, Current1, Current2, Current3, Switch })
                ConnectorList.Add(connector);
        }

        private PortConnector Text(Connectors id)
        {
            var text = new PortConnector(this, (byte)id, false, false, PortConnectorValueTypes.String);
            text.Value = new DoubleN(string.Empty);
            text.Send2Flash = true;
            return text;
        }

        private PortConnector Reading(Connectors id)
        {
            return new PortConnector(this, (byte)id, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, -1e9, 1e12));
        }

        /// <summary>
        /// The device of the port's kind, or null for a kind without one.
        /// </summary>
        private MQTTInputBase CreateDevice()
        {
            switch ((MQTTPortTypes)ConfigType)
            {
                case MQTTPortTypes.ShellyPro3EM: return new MQTTShellypro3em();
                case MQTTPortTypes.EnergyRadar: return new MQTTEnergyRadarMeter();
                case MQTTPortTypes.SmartMeter: return new MQTTSmartMeter();
                case MQTTPortTypes.ShellyPlusPlug: return new MQTTShellyPlusPlug();
                case MQTTPortTypes.ShellyPlug: return new MQTTShellyPlug();
                default: return null;
            }
        }

        /// <summary>
        /// The device starts once the module has its com port, when the port is initialized at
        /// the schema's start.
        /// </summary>
        public override void OnInitializePort()
        {
            base.OnInitializePort();
            if (device != null || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                return;
            MQTTComPort comPort = Modul == null ? null : Modul.ComPort as MQTTComPort;
            device = CreateDevice();
            if (device == null || comPort == null)
            {
                Current.Value = NullReasons.NotAvailable;
                device = null;
                return;
            }
            device.DeviceID = DeviceID.Value.ToString();
            device.Topic = Topic.Value.ToString();
            var infos = new MQTT_ClientInfos();
            infos.SetDevice(device);
            device.DataReceived += OnDataReceived;
            device.StatusChanged += OnStatusChanged;
            device.SetClient(comPort.MqttConnectInfos, infos);
            device.SchemaStarted();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            StopDevice();
        }

        private void StopDevice()
        {
            MQTTInputBase stopping = device;
            device = null;
            if (stopping == null)
                return;
            stopping.DataReceived -= OnDataReceived;
            stopping.StatusChanged -= OnStatusChanged;
            stopping.SchemaStopping();
            stopping.Dispose();
        }

        private void OnStatusChanged(object sender, EventArgs e)
        {
            MQTTInputBase d = device;
            if (d != null && Current != null)
                Current.Value = d.IsConnected ? Current.Max : Current.Min;
        }

        private static void Set(PortConnector connector, double? value)
        {
            if (value.HasValue)
                connector.Value = value.Value;
        }

        /// <summary>
        /// Takes the device's readings onto the outputs.
        /// </summary>
        private void OnDataReceived(object sender, EventArgs e)
        {
            PortMonitorEnter();
            try
            {
                if (Current == null)
                    return;
                Current.Value = Current.Max;
                switch (sender)
                {
                    case MQTTShellypro3em em:
                        Set(Power, em.ActivePowerTotal);
                        Set(EnergyInput, em.ActiveEnergyInput);
                        Set(EnergyOutput, em.ActiveEnergyOutput);
                        Set(Voltage1, em.Voltage1);
                        Set(Voltage2, em.Voltage2);
                        Set(Voltage3, em.Voltage3);
                        Set(Current1, em.Current1);
                        Set(Current2, em.Current2);
                        Set(Current3, em.Current3);
                        break;
                    case MQTTEnergyRadarMeter radar:
                        Set(Power, radar.ActivePowerInput - radar.ActivePowerOutput);
                        Set(EnergyInput, radar.ActiveEnergyInput);
                        Set(EnergyOutput, radar.ActiveEnergyOutput);
                        Set(Voltage1, radar.Voltage1);
                        Set(Voltage2, radar.Voltage2);
                        Set(Voltage3, radar.Voltage3);
                        Set(Current1, radar.Current1);
                        Set(Current2, radar.Current2);
                        Set(Current3, radar.Current3);
                        break;
                    case MQTTSmartMeter meter:
                        MQTTSmartMeterRoot root = meter.Root;
                        if (root == null)
                            break;
                        if (root.ActivePowerInput != null && root.ActivePowerOutput != null)
                            Power.Value = root.ActivePowerInput.Value - root.ActivePowerOutput.Value;
                        if (root.ActiveEnergyInput != null)
                            EnergyInput.Value = root.ActiveEnergyInput.Value;
                        if (root.ActiveEnergyOutput != null)
                            EnergyOutput.Value = root.ActiveEnergyOutput.Value;
                        if (root.Voltage1 != null)
                            Voltage1.Value = root.Voltage1.Value;
                        if (root.Voltage2 != null)
                            Voltage2.Value = root.Voltage2.Value;
                        if (root.Voltage3 != null)
                            Voltage3.Value = root.Voltage3.Value;
                        if (root.Current1 != null)
                            Current1.Value = root.Current1.Value;
                        if (root.Current2 != null)
                            Current2.Value = root.Current2.Value;
                        if (root.Current3 != null)
                            Current3.Value = root.Current3.Value;
                        break;
                    case MQTTShellyPlusPlug plusPlug:
                        Set(Power, plusPlug.ActivePower1);
                        Set(EnergyOutput, plusPlug.ActiveEnergyOutput1);
                        Set(Voltage1, plusPlug.Voltage1);
                        Set(Current1, plusPlug.Current1);
                        if (plusPlug.OutputSwitch.HasValue)
                            Switch.Value = plusPlug.OutputSwitch.Value ? Switch.Max : Switch.Min;
                        break;
                    case MQTTShellyPlug plug:
                        Set(Power, plug.ActivePower1);
                        Set(EnergyOutput, plug.ActiveEnergyOutput1);
                        if (plug.OutputSwitch.HasValue)
                            Switch.Value = plug.OutputSwitch.Value ? Switch.Max : Switch.Min;
                        break;
                }
            }
            catch (Exception exc)
            {
                SendAndLogException("MQTTPortMfc.OnDataReceived", exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Switch && FreigabeEuI && Switch.Value.HasValue)
                {
                    bool on = Switch.Value.HasValueGT0;
                    if (device is MQTTShellyPlug plug && plug.OutputSwitch != on)
                        plug.Switch(on);
                    else if (device is MQTTShellyPlusPlug plusPlug && plusPlug.OutputSwitch != on)
                        plusPlug.Switch(on);
                }
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            StopDevice();
            foreach (PortConnector connector in new[] { DeviceID, Topic, Power, EnergyInput, EnergyOutput, Voltage1, Voltage2, Voltage3, Current1, Current2, Current3, Switch })
            {
                PortConnector c = connector;
                DisposeConnector(ref c);
            }
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("MQTTPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
