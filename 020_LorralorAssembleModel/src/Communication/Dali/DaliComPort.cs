using System;
using System.IO.Ports;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Wago;

namespace Lorralor.Assemble.Model.Communication.Dali
{
    /// <summary>
    /// DALI gateway driver, over Modbus TCP (ConnectDaliTCP) or a serial gateway
    /// (ConnectDaliRS232). A module is one DALI line (its address); a port addresses an actor,
    /// group, scene or the broadcast through its MAddress and ConfigType, and its value is the
    /// light level in percent.
    /// </summary>
    public class DaliComPort : IComPortMfc
    {
        private CommunicationInterface _connectInfo;
        private ConnectDaliBase _dali;

        public ConnectionTypes ConnectionType { get; set; }

        public bool Trace { get; set; }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return _dali != null && _dali.IsOpen(); }
        }

        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            if (_connectInfo == null)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "" }, true);
            }
            try
            {
                Disconnect();
                int sendTimeout = _connectInfo.GetIntSetting(InterfaceSettingIndex.SendTimeout);
                int receiveTimeout = _connectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout);
                switch (ConnectionType)
                {
                    case ConnectionTypes.TCP:
                        _dali = new ConnectDaliTCP(_connectInfo, _connectInfo.GetStringSetting(InterfaceSettingIndex.IP), sendTimeout, receiveTimeout);
                        break;
                    case ConnectionTypes.RS232:
                        StopBits stopBits = _connectInfo.Settings.ContainsKey((byte)InterfaceSettingIndex.StopBits)
                            ? (StopBits)Enum.Parse(typeof(StopBits), _connectInfo.GetStringSetting(InterfaceSettingIndex.StopBits), true)
                            : StopBits.One;
                        Parity parity = _connectInfo.Settings.ContainsKey((byte)InterfaceSettingIndex.Parity)
                            ? (Parity)Enum.Parse(typeof(Parity), _connectInfo.GetStringSetting(InterfaceSettingIndex.Parity), true)
                            : Parity.None;
                        _dali = new ConnectDaliRS232(_connectInfo, _connectInfo.GetStringSetting(InterfaceSettingIndex.COM),
                            _connectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, 9600), _connectInfo.GetIntSetting(InterfaceSettingIndex.DataBits, 8),
                            stopBits, parity, _connectInfo.GetIntSetting(InterfaceSettingIndex.SleepTime, 5), sendTimeout, receiveTimeout);
                        break;
                    default:
                        return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { ConnectionType.ToString() }, true);
                }
                _dali.Connect();
                return ResultInfo.OK;
            }
            catch (Exception e)
            {
                LogMfc.DebugExc("DaliComPort.Connect " + _connectInfo.DetailName, e);
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { _connectInfo.DetailName }, true);
            }
        }

        public ResultInfo Disconnect()
        {
            if (_dali != null)
            {
                _dali.Disconnect();
                _dali = null;
            }
            return ResultInfo.OK;
        }

        public ResultInfo ReConnect()
        {
            return IsConnected ? ResultInfo.OK : Connect();
        }

        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            return Connect(oConnectInfo);
        }

        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
        }

        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        private static byte BusAddress(BasicPortBaseMfc port)
        {
            return DaliCommandGenerator.GetDaliAdressFromMAdress(port, (byte)port.MAddress);
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// A level above 0 is sent as direct arc power, 0 (or no value) switches off.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!IsConnected)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { port.Name }, false);
            }
            DoubleN value = connector.Value;
            DaliPortType type = (DaliPortType)port.ConfigType;
            DaliCommand command = value != null && value.HasValue && value.Value > 0
                ? DaliCommandGenerator.Create(DaliProtocolTypes.DALIStandard16Bit, DaliCommandNumber.DirectArcPower, type, BusAddress(port), (byte)Math.Min(100, Math.Round(value.Value)))
                : DaliCommandGenerator.Create(DaliProtocolTypes.DALIStandard16Bit, DaliCommandNumber.Off, type, BusAddress(port));
            if (_dali.Write((byte)port.Modul.Address, command, port.Trace || Trace))
            {
                return ResultInfo.OK;
            }
            return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { port.Name }, false);
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Inputs read the actual level of their actor back, in percent.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!connector.IsInput)
            {
                return ResultInfo.OK;
            }
            if (!IsConnected)
            {
                connector.SetValueFromPin((DoubleN)NullReasons.CommunicationError, true);
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { port.Name }, false);
            }
            DaliCommand query = DaliCommandGenerator.Create(DaliProtocolTypes.DALIStandard16Bit, DaliCommandNumber.QueryActualLevel, (DaliPortType)port.ConfigType, BusAddress(port));
            DoubleN level = _dali.Read((byte)port.Modul.Address, query, port.Trace || Trace);
            if (!level.HasValue)
            {
                connector.SetValueFromPin(level, true);
                return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { port.Name }, false);
            }
            connector.SetValueFromPin(new DoubleN(level.Value > 0 ? DaliCommandGenerator.GetPercentageValue((byte)level.Value) : 0), true);
            return ResultInfo.OK;
        }

        #region Module addressing and port configuration
        // A DALI line has no modules to query, readdress or reset, and its ports no configuration.

        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            throw new NotSupportedException();
        }

        public ResultInfo ResetModul(ulong iAddress)
        {
            throw new NotSupportedException();
        }

        public ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new NotSupportedException();
        }

        public ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new NotSupportedException();
        }

        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        #endregion
    }
}
