using System;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// SMS through a GSM modem on a serial interface, to or from the numbers in PhoneNumber
    /// (separated by ';'). As Send, a change of a value connector (ConID 32 and up) as chosen by
    /// the port mode (SmsPortModes) sends Message, with {0}, {1}, ... replaced by the values. As
    /// Read, a received "name=value" sets the value connector named by its number (1 = the
    /// first).
    /// </summary>
    public class SmsPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        public static readonly char[] SplitCommandChars = { ';', '\n' };
        public static readonly char[] SplitValueChars = { '=', ':' };

        private const byte serVersion = 1;
        private PortConnector[] _values = new PortConnector[0];

        public PortConnector PhoneNumber;
        public string Message = string.Empty;

        /// <summary>The text to send next; the driver clears it once sent.</summary>
        public string SmsOutput = string.Empty;

        /// <summary>Time of the newest message taken in.</summary>
        public long LastMessageReceivedTicks;

        public SmsPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Sms)
        {
            InitSmsPortMfc();
        }

        public SmsPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Sms)
        {
            InitSmsPortMfc();
        }

        private void InitSmsPortMfc()
        {
            GetValueInterval = 60000;
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            PhoneNumber = new PortConnector(this, 11, true, false, PortConnectorValueTypes.String);
            PhoneNumber.Send2Flash = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(PhoneNumber);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConfigChanged += OnConnectorCountChanged;
            ConnectorCount = 1;
        }

        private bool IsSend
        {
            get { return ConfigType == (byte)SmsPortTypes.Send; }
        }

        public string[] PhoneNumbers
        {
            get
            {
                string numbers = PhoneNumber.Value.HasValue || PhoneNumber.Value.IsString ? PhoneNumber.Value.ToString() : string.Empty;
                return numbers.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToArray();
            }
        }

        private void OnConnectorCountChanged(object sender)
        {
            if (_values.Length == ConnectorCount && (_values.Length == 0 || _values[0].IsInput == IsSend))
                return;
            _values = ConfigConnectors.Replace(this, _values, ConnectorCount,
                i => new PortConnector(this, (byte)(ConfigConnectors.FirstConID + i), IsSend, !IsSend, PortConnectorValueTypes.Number));
        }

        /// <summary>
        /// A received value: name is the number of the value connector.
        /// </summary>
        public void SetValue(string name, double value, long ticks)
        {
            int index;
            if (int.TryParse(name.Trim(), out index) && index >= 1 && index <= _values.Length)
                _values[index - 1].ChangeValue(value, ticks);
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (!IsSend || !FreigabeEuI || connector.ConID < ConfigConnectors.FirstConID)
                    return;
                SmsPortModes mode = (SmsPortModes)GetCurrentPortMode();
                bool on = connector.Value.HasValueGT0;
                if (mode == SmsPortModes.Both || (mode == SmsPortModes.Active) == on)
                {
                    SmsOutput = string.Format(Message, _values.Select(v => (object)v.Value.ToString()).ToArray());
                    SetPortValue();
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            ConfigChanged -= OnConnectorCountChanged;
            DisposeConnectors(_values);
            DisposeConnector(ref PhoneNumber);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            stream.Write(serializer.SerializeString(Message));
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("SmsPortMfc: Version not supported: " + v.ToString());
            Message = serializer.DeSerializeString(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
