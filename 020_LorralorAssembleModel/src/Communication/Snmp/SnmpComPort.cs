using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using SnmpSharpNet;

namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>
    /// SNMP v1/v2c agent at the IP and Port (161) settings; Custom1 is the community ("public"),
    /// Custom2 "1" selects SNMP v1 (v2c otherwise). A port's items are OIDs (ItemPath, connectors
    /// 32 onwards): its output items are read in one GET, an input item is written by a SET when
    /// its connector is written. Values are scaled by the item's divisor.
    /// </summary>
    public class SnmpComPort : IComPortMfc
    {
        public const int DefaultPort = 161;

        private CommunicationInterface _connectInfo;
        private UdpClient _udpClient;
        private AgentParameters _agent;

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
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "SnmpComPort" }, true);
            try
            {
                Disconnect();
                string community = _connectInfo.GetStringSetting(InterfaceSettingIndex.Custom1);
                SnmpVersion version = _connectInfo.GetStringSetting(InterfaceSettingIndex.Custom2) == "1" ? SnmpVersion.Ver1 : SnmpVersion.Ver2;
                _agent = new AgentParameters(version, new OctetString(string.IsNullOrEmpty(community) ? "public" : community));
                _udpClient = new UdpClient();
                _udpClient.Client.ReceiveTimeout = _connectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, 2000);
                _udpClient.Connect(_connectInfo.GetStringSetting(InterfaceSettingIndex.IP), _connectInfo.GetIntSetting(InterfaceSettingIndex.Port, DefaultPort));
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("SnmpComPort.Connect()", ex);
                return new ResultInfo(ex, new string[] { "SnmpComPort.Connect() " + _connectInfo.DetailName });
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
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Sends the request and returns the agent's response to it.
        /// </summary>
        private Pdu Request(Pdu pdu, bool trace)
        {
            SnmpPacket packet = _agent.Version == SnmpVersion.Ver1 ? (SnmpPacket)new SnmpV1Packet() : new SnmpV2Packet();
            _agent.InitializePacket(packet);
            packet.Pdu = pdu;
            byte[] request = packet.encode();
            if (trace)
                LogMfc.TraceBytes(request, "SNMP request");
            _udpClient.Send(request, request.Length);
            while (true)
            {
                IPEndPoint sender = null;
                byte[] response = _udpClient.Receive(ref sender);
                if (trace)
                    LogMfc.TraceBytes(response, "SNMP response");
                packet.decode(response, response.Length);
                if (packet.Pdu.RequestId == pdu.RequestId)
                    return packet.Pdu;
            }
        }

        private static double Divisor(SnmpPortConfigItem item)
        {
            return item.Divisor == 0 ? 1 : item.Divisor;
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            SnmpPortMfc snmpPort = port as SnmpPortMfc;
            if (snmpPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            ResultInfo ri = ReConnect();
            if (!ri.CanContinue)
                return ri;
            SnmpPortConfigItem[] items = snmpPort.Config.Items;
            int[] outputs = Enumerable.Range(0, items.Length).Where(i => items[i].IsOutput).ToArray();
            if (outputs.Length == 0)
                return ResultInfo.OK;
            try
            {
                Pdu pdu = new Pdu(SnmpSharpNet.PduType.Get);
                foreach (int i in outputs)
                    pdu.VbList.Add(new Oid(items[i].ItemPath));
                Pdu response = Request(pdu, Trace || port.Trace);
                if (response.ErrorStatus != 0)
                    return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { port.Name, "SNMP error " + response.ErrorStatus }, true);
                for (int v = 0; v < outputs.Length && v < response.VbList.Count; v++)
                {
                    PortConnector connector = port.FindConnector((ushort)(32 + outputs[v]));
                    if (connector == null)
                        continue;
                    AsnType value = response.VbList[v].Value;
                    double number;
                    if (value is OctetString && !(value is IpAddress))
                        connector.SetValueFromPin(new DoubleN(value.ToString()), port.ReadBeforeWrite);
                    else if (double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        connector.SetValueFromPin((DoubleN)(number / Divisor(items[outputs[v]])), port.ReadBeforeWrite);
                    else
                        connector.SetValueFromPin(DoubleN.GetNull(NullReasons.Missing), port.ReadBeforeWrite);
                }
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("SnmpComPort.GetPortValue() " + port.Name, ex);
                return new ResultInfo(ex, "SnmpComPort.GetPortValue()");
            }
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            return GetPortValue(port);
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            SnmpPortMfc snmpPort = port as SnmpPortMfc;
            if (snmpPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            ResultInfo ri = ResultInfo.OK;
            for (int i = 0; i < snmpPort.Config.Items.Length; i++)
            {
                PortConnector connector = port.FindConnector((ushort)(32 + i));
                if (connector != null)
                    ri = ResultInfo.Add(ri, SetPortValue(port, connector));
            }
            return ri;
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            SnmpPortMfc snmpPort = port as SnmpPortMfc;
            if (snmpPort == null)
                return new ResultInfo(SystemMessageId.InvalidPortType);
            int index = connector.ConID - 32;
            if (index < 0 || index >= snmpPort.Config.Items.Length || !snmpPort.Config.Items[index].IsInput || !connector.Value.HasValue)
                return ResultInfo.OK;
            ResultInfo ri = ReConnect();
            if (!ri.CanContinue)
                return ri;
            SnmpPortConfigItem item = snmpPort.Config.Items[index];
            try
            {
                double raw = connector.Value.IsString ? 0 : connector.Value.Value * Divisor(item);
                AsnType value;
                switch (item.ItemType)
                {
                    case SnmpDataTypes.SMI_STRING: value = new OctetString(connector.Value.ToString()); break;
                    case SnmpDataTypes.SMI_OBJECTID: value = new Oid(connector.Value.ToString()); break;
                    case SnmpDataTypes.SMI_COUNTER32:
                    case SnmpDataTypes.SMI_GAUGE32:
                    case SnmpDataTypes.SMI_TIMETICKS: value = new UInteger32((byte)item.ItemType, (uint)raw); break;
                    case SnmpDataTypes.SMI_COUNTER64: value = new Counter64((ulong)raw); break;
                    default: value = new Integer32((int)raw); break;
                }
                Pdu pdu = new Pdu(SnmpSharpNet.PduType.Set);
                pdu.VbList.Add(new Oid(item.ItemPath), value);
                Pdu response = Request(pdu, Trace || port.Trace);
                if (response.ErrorStatus != 0)
                    return new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { port.Name, "SNMP error " + response.ErrorStatus });
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("SnmpComPort.SetPortValue() " + port.Name, ex);
                return new ResultInfo(ex, "SnmpComPort.SetPortValue()");
            }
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
        // An SNMP agent has no bus address to query, change or reset.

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
