using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// A connector of an EnOcean port with the meaning the EEP gives it.
    /// </summary>
    public class EnoceanPortConnector : PortConnector
    {
        public EnoceanPortConnectorTypes EnoceanType;
        public EnoceanPortConnectorUnits EnoceanUnit;
        public byte EnoceanSuffix;
        public FixedNames FixedName;

        public EnoceanPortConnector(EnoceanPortMfc port, byte conId, bool isInput, EnoceanPortConnectorTypes type, EnoceanPortConnectorUnits unit, byte suffix, PortConnectorValues values)
            : base(port, conId, isInput, !isInput, values)
        {
            EnoceanType = type;
            EnoceanUnit = unit;
            EnoceanSuffix = suffix;
        }
    }

    /// <summary>
    /// An EnOcean sensor or actor with the sender ID SenderID; ConfigType is its EEP
    /// (EnoceanPortTypes), which decides the connectors (Current, MultiCons from ConID 32) and the
    /// parser (EEPParser) that writes the received telegrams to them. Timestamp (ConID 3) is the
    /// minute of the day of the last telegram. Only the EEPs the tree has parsers for get one.
    /// </summary>
    public class EnoceanPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte serVersion = 1;
        private PortConnector[] _multiCons = new PortConnector[0];
        private int _builtFor = -1;

        public EnoceanId SenderID = EnoceanId.Empty;
        public byte SendChannelThermokon;
        public PortConnector Timestamp;
        public EEPParser EEPParser { get; private set; }

        public EnoceanPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Enocean)
        {
            InitEnoceanPortMfc();
        }

        public EnoceanPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Enocean)
        {
            InitEnoceanPortMfc();
        }

        private void InitEnoceanPortMfc()
        {
            GetValueInterval = 0;
            CanChangeConfig = true;
            InitializeTimestampConnector();
            ConfigChanged += OnConfigChanged;
            AddConfigChangedFbHandler(OnConfigChanged);
            BuildConnectors();
        }

        public PortConnector[] MultiCons
        {
            get { return _multiCons; }
        }

        /// <summary>The sensor answers teach-in through smart acknowledge (battery valve actuators).</summary>
        public bool SMACK
        {
            get { return IsSMACK(ConfigType); }
        }

        public static bool IsSMACK(byte configType)
        {
            EnoceanPortTypes eep = (EnoceanPortTypes)configType;
            return eep == EnoceanPortTypes.A52001 || eep == EnoceanPortTypes.A52003 || eep == EnoceanPortTypes.A52012;
        }

        /// <summary>The actor is taught in by a telegram of the controller (D2-01 actors).</summary>
        public static bool IsTEACHIN(byte configType)
        {
            EnoceanPortTypes eep = (EnoceanPortTypes)configType;
            return eep >= EnoceanPortTypes.D20100 && eep <= EnoceanPortTypes.D20111 || eep == EnoceanPortTypes.D201FF;
        }

        public void InitializeTimestampConnector()
        {
            if (Timestamp != null)
                return;
            Timestamp = new PortConnector(this, 3, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 1440d));
            ConnectorList.Add(Timestamp);
        }

        /// <summary>
        /// A new EEP (set in the designer, or read while loading before the connectors) gets its
        /// connectors.
        /// </summary>
        private void OnConfigChanged(object sender)
        {
            if (_builtFor != ConfigType)
                BuildConnectors();
        }

        private EnoceanPortConnector Con(byte conId, EnoceanPortConnectorTypes type, EnoceanPortConnectorUnits unit, byte suffix, PortConnectorValues values)
        {
            return new EnoceanPortConnector(this, conId, false, type, unit, suffix, values);
        }

        private static PortConnectorValues Number(byte decimalPlaces, double min, double max)
        {
            return new PortConnectorValues(PortConnectorValueTypes.Number, decimalPlaces, min, max);
        }

        /// <summary>
        /// Current, MultiCons and the parser of the configured EEP.
        /// </summary>
        private void BuildConnectors()
        {
            EnoceanPortTypes eep = (EnoceanPortTypes)ConfigType;
            List<EnoceanPortConnector> multi = new List<EnoceanPortConnector>();
            PortConnectorValues bit = new PortConnectorValues(PortConnectorValueTypes.Boolean);
            EnoceanPortConnector current;
            if (eep == EnoceanPortTypes.D50001)
                current = Con(1, EnoceanPortConnectorTypes.Switch, EnoceanPortConnectorUnits.OpenClose, 0, bit);
            else if (eep == EnoceanPortTypes.A50501)
            {
                current = Con(1, EnoceanPortConnectorTypes.Barometer, EnoceanPortConnectorUnits.HPA, 0, Number(0, 500d, 1150d));
                multi.Add(Con(32, EnoceanPortConnectorTypes.EventTriggered, EnoceanPortConnectorUnits.OnOff, 0, bit));
            }
            else if (eep >= EnoceanPortTypes.A51200 && eep <= EnoceanPortTypes.A51205)
            {
                current = Con(1, EnoceanPortConnectorTypes.Current, EnoceanPortConnectorUnits.NONE, 0, Number(3, 0d, int.MaxValue));
                if (eep == EnoceanPortTypes.A51205)
                {
                    for (byte i = 0; i < AutoMeterReadingParser_A512.LOCATIONS; i++)
                        multi.Add(Con((byte)(32 + i), EnoceanPortConnectorTypes.Locations, EnoceanPortConnectorUnits.OnOff, i, bit));
                }
                else if (eep == EnoceanPortTypes.A51204)
                {
                    multi.Add(Con(32, EnoceanPortConnectorTypes.Temperature, EnoceanPortConnectorUnits.DegreeCelsius, 0, Number(1, -40d, 40d)));
                    multi.Add(Con(33, EnoceanPortConnectorTypes.BatteryLevels, EnoceanPortConnectorUnits.NONE, 0, Number(0, 0d, 3d)));
                }
                else
                {
                    multi.Add(Con(32, EnoceanPortConnectorTypes.Total, EnoceanPortConnectorUnits.KWh, 0, Number(3, 0d, int.MaxValue)));
                    multi.Add(Con(33, EnoceanPortConnectorTypes.Tariff, EnoceanPortConnectorUnits.NONE, 0, Number(0, 0d, 15d)));
                }
            }
            else if (eep >= EnoceanPortTypes.A53001 && eep <= EnoceanPortTypes.A53005)
            {
                current = Con(1, EnoceanPortConnectorTypes.Switch, EnoceanPortConnectorUnits.OnOff, 0, bit);
                int inputs = eep == EnoceanPortTypes.A53003 ? 4 : eep == EnoceanPortTypes.A53004 ? 2 : 0;
                for (byte i = 0; i < inputs; i++)
                    multi.Add(Con((byte)(32 + i), EnoceanPortConnectorTypes.Switch, EnoceanPortConnectorUnits.OnOff, (byte)(i + 1), bit));
                multi.Add(Con((byte)(32 + inputs), EnoceanPortConnectorTypes.Counter, EnoceanPortConnectorUnits.Counter, 0, Number(0, 0d, int.MaxValue)));
            }
            else
                current = Con(1, EnoceanPortConnectorTypes.Number, EnoceanPortConnectorUnits.NONE, 0, Number(2, int.MinValue, int.MaxValue));

            DisposeConnector(ref Current);
            Current = current;
            ConnectorList.Add(Current);
            _multiCons = ConfigConnectors.Replace(this, _multiCons, multi.Count, i => multi[i]);
            EEPParser = CreateParser(eep);
            _builtFor = ConfigType;
        }

        private EEPParser CreateParser(EnoceanPortTypes eep)
        {
            if (eep == EnoceanPortTypes.D50001)
                return new ContactSwitchParser_D500(ContactSwitchParser_D500.DeviceTypes.SingleInput_01, Current);
            if (eep == EnoceanPortTypes.A50501)
                return new BarometricParser_A505(BarometricParser_A505.DeviceTypes.Range_01, Current, _multiCons[0]);
            if (eep >= EnoceanPortTypes.A51200 && eep <= EnoceanPortTypes.A51205)
                return new AutoMeterReadingParser_A512((AutoMeterReadingParser_A512.DeviceTypes)(eep - EnoceanPortTypes.A51200), Current, _multiCons);
            if (eep >= EnoceanPortTypes.A53001 && eep <= EnoceanPortTypes.A53005)
                return new DigitalInputParser_A530((DigitalInputParser_A530.DeviceTypes)(eep - EnoceanPortTypes.A53001 + 1), Current, _multiCons);
            return null;
        }

        public override void Dispose()
        {
            ConfigChanged -= OnConfigChanged;
            RemoveConfigChangedFbHandler(OnConfigChanged);
            DisposeConnectors(_multiCons);
            DisposeConnector(ref Timestamp);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            stream.Write(serializer.SerializeUint(SenderID.ToUint()));
            stream.WriteByte(SendChannelThermokon);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("EnoceanPortMfc: Version not supported: " + v.ToString());
            SenderID = EnoceanId.FromUint(serializer.DeSerializeUint(stream));
            SendChannelThermokon = (byte)stream.ReadByte();
            base.DeSerialize(serializer, stream);
        }
    }
}
