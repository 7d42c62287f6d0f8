using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.OpcUa
{
    /// <summary>
    /// OPC UA server at the endpoint URL of the IP setting; Custom1 is the namespace to locate,
    /// Custom2 and Custom3 user name and password (anonymous without). Each OPC port gets an item
    /// manager for its output items, read from the server, and one for its input items, written
    /// to it; the items take their values and errors themselves (IOpcXmlItem).
    /// </summary>
    public class OpcUaComPort : IComPortMfc
    {
        private CommunicationInterface _connectInfo;
        private OPC_UA _opcUA;
        private bool _trace;
        private readonly Dictionary<BasicPortBaseMfc, OpcUaItemMgr[]> _itemManagers = new Dictionary<BasicPortBaseMfc, OpcUaItemMgr[]>();

        public bool Trace
        {
            get { return _trace; }
            set
            {
                _trace = value;
                if (_opcUA != null)
                    _opcUA.Trace = value;
            }
        }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return _opcUA != null && _opcUA.IsConnected; }
        }

        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            if (_connectInfo == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "OpcUaComPort" }, true);
            try
            {
                Disconnect();
                _opcUA = new OPC_UA { Trace = _trace };
                _opcUA.Connect(_connectInfo.GetStringSetting(InterfaceSettingIndex.IP), _connectInfo.GetStringSetting(InterfaceSettingIndex.Custom1), _connectInfo.Name,
                    _connectInfo.GetStringSetting(InterfaceSettingIndex.Custom2), _connectInfo.GetStringSetting(InterfaceSettingIndex.Custom3));
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("OpcUaComPort.Connect()", ex);
                return new ResultInfo(ex, new string[] { "OpcUaComPort.Connect() " + _connectInfo.DetailName });
            }
        }

        public ResultInfo Disconnect()
        {
            _itemManagers.Clear();
            if (_opcUA != null)
            {
                _opcUA.Disconnect();
                _opcUA = null;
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

        /// <summary>
        /// The port's item managers: [0] for its output items, [1] for its input items.
        /// </summary>
        private OpcUaItemMgr[] GetItemManagers(OpcXmlPortMfc port)
        {
            OpcUaItemMgr[] managers;
            if (!_itemManagers.TryGetValue(port, out managers))
            {
                int interval = (int)Math.Max(port.GetValueInterval, 100);
                managers = new[]
                {
                    new OpcUaItemMgr(_opcUA, port.Name, port.Config.Items.Where(i => i.IsOutput).Cast<IOpcXmlItem>().ToArray(), interval, interval),
                    new OpcUaItemMgr(_opcUA, port.Name, port.Config.Items.Where(i => i.IsInput).Cast<IOpcXmlItem>().ToArray(), interval, interval)
                };
                _itemManagers.Add(port, managers);
            }
            return managers;
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            OpcXmlPortMfc opcPort = port as OpcXmlPortMfc;
            if (opcPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            ResultInfo ri = ReConnect();
            if (!ri.CanContinue)
                return ri;
            OpcUaItemMgr manager = GetItemManagers(opcPort)[0];
            return manager.ItemList.Count == 0 ? ResultInfo.OK : manager.OPC_UA_ReadItems();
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
            OpcUaItemMgr manager = GetItemManagers(opcPort)[1];
            return manager.ItemList.Count == 0 ? ResultInfo.OK : manager.OPC_UA_WriteItems();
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
