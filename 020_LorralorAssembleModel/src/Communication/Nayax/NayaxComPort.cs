using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Nayax
{
    /// <summary>
    /// Nayax cashless reader on a serial port. The Nayax port talks to the reader itself through
    /// the Marshall SDK, on the COM port and baud rate of this interface; the driver only holds
    /// them and accepts Nayax ports.
    /// </summary>
    public class NayaxComPort : IComPortMfc
    {
        private CommunicationInterface _connectInfo;
        private bool _connected;

        public bool Trace { get; set; }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return _connected; }
        }

        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }

        /// <summary>
        /// Without a COM port setting there is no reader to reach.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            _connected = _connectInfo != null && !string.IsNullOrEmpty(_connectInfo.GetStringSetting(InterfaceSettingIndex.COM));
            if (!_connected)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "NayaxComPort" }, true);
            return ResultInfo.OK;
        }

        public ResultInfo Disconnect()
        {
            _connected = false;
            return ResultInfo.OK;
        }

        public ResultInfo ReConnect()
        {
            return Connect();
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

        private static ResultInfo CheckPort(BasicPortBaseMfc port)
        {
            return port.PortType == PortTypes.Nayax ? ResultInfo.OK : new ResultInfo(SystemMessageId.InvalidPortType);
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return CheckPort(port);
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return CheckPort(port);
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return CheckPort(port);
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return CheckPort(port);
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

        #region Module addressing
        // A reader has no bus address to query, change or reset.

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

        #endregion
    }
}
