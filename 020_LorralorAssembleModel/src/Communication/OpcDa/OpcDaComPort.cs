using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.OpcDa
{
    /// <summary>
    /// OPC DA interface. OPC DA servers are reached through Windows COM/DCOM, which this runtime
    /// has no client for: the interface never connects, and each port on it reports the missing
    /// connection (OPC UA and OPC XML are the interfaces that reach OPC servers here).
    /// </summary>
    public class OpcDaComPort : IComPortMfc
    {
        private CommunicationInterface _connectInfo;

        public bool Trace { get; set; }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return false; }
        }

        private ResultInfo NoServer()
        {
            return new ResultInfo(SystemMessageId.CantConnect, new string[] { "OPC DA " + (_connectInfo != null ? _connectInfo.DetailName : string.Empty) }, true);
        }

        public ResultInfo Connect()
        {
            return NoServer();
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            return NoServer();
        }

        public ResultInfo Disconnect()
        {
            return ResultInfo.OK;
        }

        public ResultInfo ReConnect()
        {
            return NoServer();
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

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return NoServer();
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return NoServer();
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return NoServer();
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return NoServer();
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
        // An OPC server has no bus address to query, change or reset.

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
