using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.Bacnet
{
    /// <summary>
    /// BACnet/IP through the BACnet stack. Interface settings: Port (our UDP port, 47808 by
    /// default), ID (our device instance), Custom1 (our network number), Send/ReceiveTimeout. A
    /// BACnet module's Address is the device's IP as a number, its UDP port comes from its
    /// settings (see AnyModulMfc.ID) and Custom2 holds the device instance. Values come in from
    /// the devices by subscription (ConnectBacnetBase.ProcessXML); writes go out per channel.
    /// </summary>
    public class BacnetComPort : IComPortMfc
    {
        private CommunicationInterface _connectInfo;
        private ConnectBacnetBase _bacnet;
        private ConnectionTypes _connectionType = ConnectionTypes.IP;
        private int _udpPort = ConnectBacnetBase.DEFAULT_PORT;

        public bool Trace { get; set; }

        public ConnectionTypes ConnectionType
        {
            get { return _connectionType; }
            set { _connectionType = value; }
        }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return _bacnet != null && _bacnet.IsOpen(); }
        }

        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            if (_connectInfo == null || _connectionType != ConnectionTypes.IP)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "BacnetComPort" }, true);
            try
            {
                Disconnect();
                _udpPort = _connectInfo.GetIntSetting(InterfaceSettingIndex.Port, ConnectBacnetBase.DEFAULT_PORT);
                ushort network = (ushort)_connectInfo.GetIntSetting(InterfaceSettingIndex.Custom1, 0);
                uint device = (uint)_connectInfo.GetIntSetting(InterfaceSettingIndex.ID, 0);
                _bacnet = new ConnectBacnetIP(_connectInfo, network, device, _udpPort,
                    _connectInfo.GetIntSetting(InterfaceSettingIndex.SendTimeout), _connectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout));
                _bacnet.Open();
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("BacnetComPort.Connect()", ex);
                return new ResultInfo(ex, new string[] { "BacnetComPort.Connect() " + _connectInfo.DetailName });
            }
        }

        public ResultInfo Disconnect()
        {
            if (_bacnet != null)
            {
                _bacnet.Close();
                _bacnet = null;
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

        private static string DeviceIP(AnyModulMfc modul)
        {
            return IPAddressFormatter.LongToIP((long)modul.Address);
        }

        private static int DevicePort(AnyModulMfc modul)
        {
            object port;
            if (!modul.Settings.TryGetValue(CustomSettingsType.UDPServerPort, out port))
                port = string.IsNullOrEmpty(modul.Custom1) ? (object)ConnectBacnetBase.DEFAULT_PORT : modul.Custom1;
            return Convert.ToInt32(port);
        }

        private static uint DeviceInstance(AnyModulMfc modul)
        {
            uint instance;
            return uint.TryParse(modul.Custom2, out instance) ? instance : 0;
        }

        /// <summary>
        /// Subscribes every BACnet port of the module with its device.
        /// </summary>
        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            ResultInfo ri = ReConnect();
            if (!ri.CanContinue)
                return ri;
            foreach (PortBaseMfc port in modul.PortListMfc.Values)
            {
                BacnetPortMfc bacnetPort = port as BacnetPortMfc;
                if (bacnetPort != null && !_bacnet.Subscribe(bacnetPort, DeviceIP(modul), DevicePort(modul), (uint)_udpPort, DeviceInstance(modul), Trace || port.Trace))
                    ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.InitializePortError, new string[] { port.Name }));
            }
            return ri;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// The subscribed devices send their values themselves; a read only checks the link.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!(port is BacnetPortMfc))
                return new ResultInfo(SystemMessageId.InvalidPortType);
            return IsConnected ? ResultInfo.OK : new ResultInfo(SystemMessageId.CantConnect, new string[] { _connectInfo.DetailName });
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            BacnetPortMfc bacnetPort = port as BacnetPortMfc;
            if (bacnetPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            ResultInfo ri = ResultInfo.OK;
            for (int i = 0; i < bacnetPort.Config.Items.Length; i++)
            {
                PortConnector connector = port.FindConnector((ushort)((byte)BacnetConnectors.Channel0 + i));
                if (connector != null && connector.IsInput)
                    ri = ResultInfo.Add(ri, SetPortValue(port, connector));
            }
            return ri;
        }

        /// <summary>
        /// Writes the channel of the connector (Channel0 onwards) to its object at the channel's
        /// priority.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            BacnetPortMfc bacnetPort = port as BacnetPortMfc;
            if (bacnetPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            int index = connector.ConID - (byte)BacnetConnectors.Channel0;
            if (index < 0 || index >= bacnetPort.Config.Items.Length || !connector.Value.HasValue)
                return ResultInfo.OK;
            ResultInfo ri = ReConnect();
            if (!ri.CanContinue)
                return ri;
            BacnetPortConfigItem item = bacnetPort.Config.Items[index];
            if (_bacnet.WriteValue(DeviceIP(port.Modul), DevicePort(port.Modul), item.ObjectID, (uint)item.ObjectType, (byte)item.Priority, (float)connector.Value.Value, Trace || port.Trace))
                return ResultInfo.OK;
            return new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { port.Name });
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
        // BACnet devices are found by their IP, not by a bus address to query, change or reset.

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
