using System;
using System.Globalization;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Linux;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// Pins of the controller's file system (e.g. /sys/class/gpio/gpioN/value): one connector 32
    /// and up a pin of Config. Input pins are read every GetValueInterval seconds and scaled from
    /// PinMin..PinMax (or the pin's scale list) onto Min..Max; output pins write their value back
    /// the same way. Boolean and GPIO pins are 0 or 1, String pins hold text.
    /// </summary>
    public class FilePortMfc : PortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        public const byte FirstPin = 32;

        public FilePortConfig Config = new FilePortConfig();
        public PortConnector[] Pins = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;

        public FilePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.File)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            ConnectorList.Add(Current);
            GetValueInterval = 1;
        }

        /// <summary>
        /// Takes the pins of a configuration and makes one connector a pin.
        /// </summary>
        public void LoadFilePortConfig(FilePortConfig fpc)
        {
            Config = fpc;
            CreatePins();
        }

        private void CreatePins()
        {
            DisposeConnectors(Pins);
            Pins = new PortConnector[Config.Items.Length];
            for (int i = 0; i < Pins.Length; i++)
            {
                FilePinHandle pin = Config.Items[i];
                bool output = pin.Direction == PinDirection.Output || pin.Direction == PinDirection.InputOutput;
                PortConnectorValues values = pin.MultiConfig == MultiPinConfig.String ? new PortConnectorValues(PortConnectorValueTypes.String)
                    : IsSwitch(pin) ? new PortConnectorValues(PortConnectorValueTypes.Boolean)
                    : new PortConnectorValues(PortConnectorValueTypes.Number, pin.DecimalPlaces, pin.Min, pin.Max);
                Pins[i] = new PortConnector(this, (byte)(FirstPin + i), output, !output, values);
                ConnectorList.Add(Pins[i]);
            }
        }

        private static bool IsSwitch(FilePinHandle pin)
        {
            return pin.MultiConfig == MultiPinConfig.GPIO || pin.MultiConfig == MultiPinConfig.Boolean;
        }

        public override bool IsTimedGetValue()
        {
            return true;
        }

        public override bool GetPortValue()
        {
            bool ok = true;
            for (int i = 0; i < Pins.Length; i++)
            {
                FilePinHandle pin = Config.Items[i];
                if (pin.Direction == PinDirection.Output || pin.Direction == PinDirection.Inactive)
                    continue;
                try
                {
                    string text = File.ReadAllText(pin.PinPath1).Trim();
                    if (pin.MultiConfig == MultiPinConfig.String)
                        Pins[i].SetValueFromPin(new DoubleN(text), false);
                    else if (IsSwitch(pin))
                        Pins[i].SetValueFromPin(long.Parse(text, CultureInfo.InvariantCulture) != 0 ? Pins[i].Max : Pins[i].Min, false);
                    else
                        Pins[i].SetValueFromPin(FromPin(pin, double.Parse(text, CultureInfo.InvariantCulture)), false);
                }
                catch (Exception exc)
                {
                    ok = false;
                    Pins[i].SetValueFromPin(NullReasons.NotAvailable, false);
                    if (Trace)
                        SendAndLogException("FilePortMfc.GetPortValue " + pin.PinPath1, exc);
                }
            }
            Current.Value = ok ? Current.Max : Current.Min;
            return ok;
        }

        private static double FromPin(FilePinHandle pin, double raw)
        {
            if (pin.ScaleList != null && pin.ScaleList.Values != null && pin.ScaleList.Values.Length > 1)
                return pin.ScaleList.ConvertLine(raw, pin.DecimalPlaces).GetValueOrDefault(0d);
            return MathMfc.RangeValue(raw, pin.Min, pin.Max, pin.PinMin, pin.PinMax, pin.DecimalPlaces);
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                int i = Array.IndexOf(Pins, connector);
                if (i >= 0 && connector.IsInput && FreigabeEuI && connector.Value.HasValue)
                {
                    FilePinHandle pin = Config.Items[i];
                    string text = pin.MultiConfig == MultiPinConfig.String ? connector.Value.ToString()
                        : IsSwitch(pin) ? (connector.Value.HasValueGT0 ? "1" : "0")
                        : Math.Round(MathMfc.ConvertLinear(connector.Value.Value, pin.Min, pin.Max, pin.PinMin, pin.PinMax)).ToString(CultureInfo.InvariantCulture);
                    File.WriteAllText(pin.PinPath1, text);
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
            DisposeConnectors(Pins);
            base.Dispose();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            serializer.Serialize(stream, Config);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("FilePortMfc: Version not supported: " + version.ToString());
            Config = new FilePortConfig();
            serializer.DeSerialize(stream, Config);
            CreatePins();
            base.DeSerialize(serializer, stream);
        }
    }
}
