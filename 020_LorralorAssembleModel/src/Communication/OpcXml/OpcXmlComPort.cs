using System;
using System.Globalization;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.OpcXml
{
    /// <summary>
    /// OPC XML-DA server at the URL of the IP setting. A port's output items are read from the
    /// server in one Read call, its input items written in one Write call; each item converts
    /// its value and hears of bad quality or a failed call itself (IOpcXmlItem).
    /// </summary>
    public class OpcXmlComPort : IComPortMfc
    {
        private CommunicationInterface _connectInfo;
        private Service _service;
        private bool _trace;

        public bool Trace
        {
            get { return _trace; }
            set
            {
                _trace = value;
                if (_service != null)
                    _service.Trace = value;
            }
        }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return _service != null; }
        }

        private int Timeout
        {
            get { return _connectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, 5000); }
        }

        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            if (_connectInfo == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "OpcXmlComPort" }, true);
            try
            {
                Disconnect();
                _service = new Service(_connectInfo.GetStringSetting(InterfaceSettingIndex.IP), null, false) { Trace = _trace };
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("OpcXmlComPort.Connect()", ex);
                return new ResultInfo(ex, new string[] { "OpcXmlComPort.Connect() " + _connectInfo.DetailName });
            }
        }

        public ResultInfo Disconnect()
        {
            if (_service != null)
            {
                _service.Dispose();
                _service = null;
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

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            OpcXmlPortMfc opcPort = port as OpcXmlPortMfc;
            if (opcPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            ResultInfo ri = ReConnect();
            if (!ri.CanContinue)
                return ri;
            OpcXmlPortConfigItem[] items = opcPort.Config.Items.Where(i => i.IsOutput).ToArray();
            if (items.Length == 0)
                return ResultInfo.OK;
            ReadRequestItemList list = new ReadRequestItemList
            {
                Items = items.Select((item, n) => new ReadRequestItem { ItemPath = item.ItemPath, ItemName = item.ItemName, ClientItemHandle = n.ToString(CultureInfo.InvariantCulture) }).ToArray()
            };
            try
            {
                ReplyItemList reply;
                OPCError[] errors;
                ReplyBase result = _service.Read(new RequestOptions(), list, Timeout, out reply, out errors);
                if (result == null || result.ServerState != serverState.running)
                {
                    foreach (IOpcXmlItem item in items)
                        item.CommunicationError();
                    return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { port.Name, result == null ? string.Empty : result.ServerState.ToString() }, true);
                }
                foreach (ItemValue value in reply.Items ?? new ItemValue[0])
                {
                    int n;
                    if (!int.TryParse(value.ClientItemHandle, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) || n < 0 || n >= items.Length)
                        continue;
                    IOpcXmlItem item = items[n];
                    if (value.ResultID != null && value.ResultID.Name.StartsWith(OpcErrorPrefix.Error))
                        item.CommunicationError();
                    else if (value.Quality != null && value.Quality.QualityField < qualityBits.uncertain)
                        item.QualityError(value.Quality.QualityField.ToString());
                    else
                    {
                        item.SetValue(value.Value);
                        if (value.TimestampSpecified)
                            item.TimeStamp = value.Timestamp;
                    }
                }
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                foreach (IOpcXmlItem item in items)
                    item.CommunicationError();
                LogMfc.DebugExc("OpcXmlComPort.GetPortValue() " + port.Name, ex);
                return new ResultInfo(ex, "OpcXmlComPort.GetPortValue()");
            }
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return GetPortValue(port);
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            OpcXmlPortMfc opcPort = port as OpcXmlPortMfc;
            if (opcPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            ResultInfo ri = ReConnect();
            if (!ri.CanContinue)
                return ri;
            OpcXmlPortConfigItem[] items = opcPort.Config.Items.Where(i => i.IsInput).ToArray();
            if (items.Length == 0)
                return ResultInfo.OK;
            WriteRequestItemList list = new WriteRequestItemList
            {
                Items = items.Select(item => new ItemValue { ItemPath = item.ItemPath, ItemName = item.ItemName, Value = item.GetValue() }).ToArray()
            };
            try
            {
                ReplyItemList reply;
                OPCError[] errors;
                ReplyBase result = _service.Write(new RequestOptions(), list, false, Timeout, out reply, out errors);
                if (result == null || result.ServerState != serverState.running || errors.Length > 0)
                    return new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { port.Name });
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("OpcXmlComPort.SetPortValue() " + port.Name, ex);
                return new ResultInfo(ex, "OpcXmlComPort.SetPortValue()");
            }
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return SetPortValue(port);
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
