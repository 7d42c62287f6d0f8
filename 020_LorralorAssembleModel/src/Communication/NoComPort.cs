using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Stands for the COM port of an interface whose device was not there when the schema
    /// started: it is never connected and every operation reports the missing port, so the
    /// ports on it count as failed. The runtime checks from time to time whether the real port
    /// can be built now (framework.CheckInterfaces).
    /// </summary>
    public class NoComPort : IComPortMfc
    {
        public NoComPort(CommunicationInterface connectInfo)
        {
            ConnectInfo = connectInfo;
        }

        public bool Trace { get; set; }

        public CommunicationInterface ConnectInfo { get; set; }

        public bool IsConnected
        {
            get { return false; }
        }

        private ResultInfo Missing()
        {
            return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { ConnectInfo != null ? ConnectInfo.DetailName : string.Empty }, false);
        }

        public ResultInfo Connect()
        {
            return Missing();
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            ConnectInfo = oConnectInfo;
            return Missing();
        }

        public ResultInfo Disconnect()
        {
            return ResultInfo.OK;
        }

        public ResultInfo ReConnect()
        {
            return Missing();
        }

        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            return Missing();
        }

        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
        }

        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            return Missing();
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            return Missing();
        }

        public ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            iFutusType = 0;
            strFirmware = string.Empty;
            strFullFirmware = string.Empty;
            return Missing();
        }

        public ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            iAddress = 0;
            return GetModulType(timeout, 0, out iFutusType, out strFirmware, out strFullFirmware);
        }

        public ResultInfo ResetModul(ulong iAddress)
        {
            return Missing();
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return Missing();
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return Missing();
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return Missing();
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return Missing();
        }

        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            return Missing();
        }

        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            return Missing();
        }

        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            return Missing();
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            return Missing();
        }
    }
}
