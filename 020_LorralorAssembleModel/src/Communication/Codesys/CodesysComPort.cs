using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.CodesysNetVars;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.Codesys
{
    /// <summary>
    /// CODESYS network variables over UDP with the PLC at the IP setting, on the Port setting
    /// (1202 by default) at both ends. A CODESYS module is one variable list, its address the
    /// list's COB-ID. The port's output items (IsOutput, connectors 32 onwards) are what the PLC
    /// sends: the last telegram received for the list is read into them. Its input items are sent
    /// to the PLC, all in one telegram, whenever one of them is written.
    /// </summary>
    public class CodesysComPort : IComPortMfc
    {
        public const int DefaultPort = 1202;

        private CommunicationInterface _connectInfo;
        private UdpClient _udpClient;
        private IPEndPoint _plc;
        private readonly Dictionary<ushort, byte[]> _received = new Dictionary<ushort, byte[]>();
        private readonly Dictionary<AnyModulMfc, SRCodesysNetVars> _lists = new Dictionary<AnyModulMfc, SRCodesysNetVars>();

        public bool Trace { get; set; }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return _udpClient != null; }
        }

        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            if (_connectInfo == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "CodesysComPort" }, true);
            try
            {
                Disconnect();
                int port = _connectInfo.GetIntSetting(InterfaceSettingIndex.Port, DefaultPort);
                _plc = new IPEndPoint(IPAddress.Parse(_connectInfo.GetStringSetting(InterfaceSettingIndex.IP)), port);
                _udpClient = new UdpClient(port);
                _udpClient.BeginReceive(ReceiveCallback, _udpClient);
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("CodesysComPort.Connect()", ex);
                return new ResultInfo(ex, new string[] { "CodesysComPort.Connect() " + _connectInfo.DetailName });
            }
        }

        /// <summary>
        /// Keeps the last telegram of each list that came from the PLC.
        /// </summary>
        private void ReceiveCallback(IAsyncResult res)
        {
            UdpClient client = (UdpClient)res.AsyncState;
            try
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = client.EndReceive(res, ref sender);
                if (sender.Address.Equals(_plc.Address) && data.Length >= SRCodesysNetVars.HeaderLength)
                {
                    lock (_received)
                        _received[BitConverter.ToUInt16(data, 8)] = data;
                }
                client.BeginReceive(ReceiveCallback, client);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("CodesysComPort.ReceiveCallback()", ex);
                if (client == _udpClient)
                    client.BeginReceive(ReceiveCallback, client);
            }
        }

        public ResultInfo Disconnect()
        {
            if (_udpClient != null)
            {
                _udpClient.Close();
                _udpClient = null;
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
            _lists[modul] = new SRCodesysNetVars { CobID = (ushort)modul.Address };
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            _lists.Remove(modul);
            return ResultInfo.OK;
        }

        private ResultInfo GetList(BasicPortBaseMfc port, out SRCodesysNetVars list)
        {
            list = null;
            if (!(port is CodesysPortMfc))
                return new ResultInfo(SystemMessageId.InvalidPortType);
            if (port.Modul == null || !_lists.TryGetValue(port.Modul, out list))
                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[] { port.Name }, true);
            return ReConnect();
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            SRCodesysNetVars list;
            ResultInfo ri = GetList(port, out list);
            if (!ri.CanContinue)
                return ri;
            byte[] telegram;
            lock (_received)
                _received.TryGetValue(list.CobID, out telegram);
            if (telegram == null)
                return ResultInfo.OK;
            CodesysPortConfigItem[] items = ((CodesysPortMfc)port).Config.Items;
            CodesysPortConfigItem[] outputs = items.Where(i => i.IsOutput).ToArray();
            DoubleN[] values = list.Decode(telegram, outputs);
            if (values == null)
                return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { port.Name }, true);
            for (int i = 0, v = 0; i < items.Length; i++)
            {
                if (!items[i].IsOutput)
                    continue;
                PortConnector connector = port.FindConnector((ushort)(32 + i));
                if (connector != null)
                    connector.SetValueFromPin(values[v], port.ReadBeforeWrite);
                v++;
            }
            return ResultInfo.OK;
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return GetPortValue(port);
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            SRCodesysNetVars list;
            ResultInfo ri = GetList(port, out list);
            if (!ri.CanContinue)
                return ri;
            CodesysPortConfigItem[] items = ((CodesysPortMfc)port).Config.Items;
            List<CodesysPortConfigItem> inputs = new List<CodesysPortConfigItem>();
            List<DoubleN> values = new List<DoubleN>();
            for (int i = 0; i < items.Length; i++)
            {
                if (!items[i].IsInput)
                    continue;
                PortConnector connector = port.FindConnector((ushort)(32 + i));
                inputs.Add(items[i]);
                values.Add(connector != null ? connector.Value : DoubleN.GetNull(NullReasons.Missing));
            }
            if (inputs.Count == 0)
                return ResultInfo.OK;
            try
            {
                byte[] telegram = list.Encode(inputs.ToArray(), values.ToArray());
                _udpClient.Send(telegram, telegram.Length, _plc);
                if (Trace || port.Trace)
                    LogMfc.TraceBytes(telegram, "CodesysComPort.SetPortValue " + port.Name);
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("CodesysComPort.SetPortValue() " + port.Name, ex);
                return new ResultInfo(ex, "CodesysComPort.SetPortValue()");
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
        // A variable list has no bus address to query, change or reset.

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
