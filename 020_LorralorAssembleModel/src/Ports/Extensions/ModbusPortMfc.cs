using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// A Modbus device: one connector per register of ModbusConfig (ConID 32 + index). Readable
    /// registers are polled (every ReadIntervalFactor-th timed read; a MultiReadBegin..MultiReadEnd
    /// group in one request), writable ones are written when their connector changes and again at
    /// each heart beat. Current is 100 while the device answers and 0 after a minute without.
    /// </summary>
    public class ModbusPortMfc : BasicPortBaseMfc, ITimedGetValue, IModbusPortConfig, ISerializeMfc
    {
        /// <summary>
        /// A register's connector; Config is its item.
        /// </summary>
        public class ModbusPortConnector : PortConnector
        {
            public ModbusPortConfigItem Config;

            public ModbusPortConnector(ModbusPortMfc port, byte conId, ModbusPortConfigItem config)
                : base(port, conId, config.FunctionWrite != WriteFunctions.None, config.FunctionRead != ReadFunctions.None,
                      ConfigConnectors.Values(config.FunctionRead == ReadFunctions.F1_Read_Coil || config.FunctionRead == ReadFunctions.F2_Read_Input
                          || config.FunctionWrite == WriteFunctions.F5_Write_Coil, config.DecimalPlaces, config.Min, config.Max))
            {
                Config = config;
                config.AssignedConnector = this;
            }
        }

        private const byte serVersion = 1;
        private ModbusPortConfig _modbusConfig = new ModbusPortConfig();
        private PortConnector[] _connectors = new PortConnector[0];
        private bool[] _readInGroup = new bool[0];
        private uint _readCycle;

        public ModbusPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Modbus)
        {
            InitModbusPortMfc();
        }

        public ModbusPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Modbus)
        {
            InitModbusPortMfc();
        }

        private void InitModbusPortMfc()
        {
            GetValueInterval = 5000;
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            ConnectorList.Add(Current);
        }

        public ModbusPortConfig ModbusConfig
        {
            get { return _modbusConfig; }
        }

        /// <summary>
        /// Takes a new register list and builds the connectors for it; with signal, ConfigChanged
        /// tells the views.
        /// </summary>
        public void LoadModbusConfig(ModbusPortConfig config, bool signal)
        {
            PortMonitorEnter();
            try
            {
                _modbusConfig = config;
                BuildConnectors();
            }
            finally
            {
                PortMonitorExit();
            }
            if (signal)
                SignalConfigChanged();
        }

        /// <summary>
        /// One connector per item; the first item of each read group gets the group's items in
        /// MultiConfigs, and the others are marked as read with it.
        /// </summary>
        private void BuildConnectors()
        {
            ModbusPortConfigItem[] items = _modbusConfig.Items;
            _connectors = ConfigConnectors.Replace(this, _connectors, items.Length, i => new ModbusPortConnector(this, (byte)(ConfigConnectors.FirstConID + i), items[i]));
            _readInGroup = new bool[items.Length];
            ModbusPortConfigItem groupStart = null;
            for (int i = 0; i < items.Length; i++)
            {
                items[i].MultiConfigs.Clear();
                if (items[i].MultiReadBegin && items[i].FunctionRead != ReadFunctions.None)
                    groupStart = items[i];
                if (groupStart != null)
                {
                    groupStart.MultiConfigs.Add(items[i]);
                    _readInGroup[i] = groupStart != items[i];
                }
                if (items[i].MultiReadEnd)
                    groupStart = null;
            }
        }

        public override bool GetPortValue()
        {
            if (FreigabeEIC == false || IsNotAvailable || FunctionBlock.FreigabeExt == false)
                return false;
            _readCycle++;
            bool ok = true;
            for (int i = 0; i < _connectors.Length; i++)
            {
                ModbusPortConfigItem item = _modbusConfig.Items[i];
                if (item.FunctionRead == ReadFunctions.None || _readInGroup[i] || _readCycle % Math.Max((byte)1, item.ReadIntervalFactor) != 0)
                    continue;
                ok &= GetPortValue(_connectors[i]);
            }
            if (ok)
                ProcessSuccessAndSetCurrent();
            else
                ProcessErrorAndSetCurrent();
            return ok;
        }

        /// <summary>
        /// Writes every writable register that has a value.
        /// </summary>
        public override bool SetPortValue()
        {
            bool ok = true;
            foreach (PortConnector connector in _connectors)
            {
                if (connector.IsInput && connector.Value.HasValue)
                    ok &= SetPortValue(connector);
            }
            return ok;
        }

        public override void DoHeartBeat()
        {
            SetPortValue();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector is ModbusPortConnector && connector.IsInput && FreigabeEuI)
                    SetPortValue(connector);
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
            DisposeConnectors(_connectors);
            base.Dispose();
        }

        /// <summary>
        /// Version byte and register list before the port data, so the connectors exist when
        /// their data is read.
        /// </summary>
        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            serializer.Serialize(stream, _modbusConfig);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("ModbusPortMfc: Version not supported: " + v.ToString());
            ModbusPortConfig config = new ModbusPortConfig();
            serializer.DeSerialize(stream, config);
            _modbusConfig = config;
            BuildConnectors();
            base.DeSerialize(serializer, stream);
        }
    }
}
