using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.BECKHOFF;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Beckhoff
{
    /// <summary>
    /// Beckhoff bus coupler reached over ADS. Inputs are read from the index group of the
    /// BeckhoffPortE setting, outputs written to the one of BeckhoffPortA. The modules of the
    /// interface lie in the process image in the order of their address, the ports of a module in
    /// the order of their MAddress: a digital port takes one bit (a module's bits rounded up to
    /// whole bytes), every other port one 16-bit word.
    /// </summary>
    public class BeckhoffADSComPort : IComPortMfc
    {
        private CommunicationInterface _connectInfo;
        private BeckhoffAdsManager _manager;
        private bool _trace;
        /// <summary>Bit offset of each port in its process image (inputs and outputs apart).</summary>
        private Dictionary<BasicPortBaseMfc, uint> _bitOffsets = new Dictionary<BasicPortBaseMfc, uint>();

        public bool Trace
        {
            get { return _trace; }
            set { _trace = value; }
        }

        public CommunicationInterface ConnectInfo
        {
            get { return _connectInfo; }
            set { _connectInfo = value; }
        }

        public bool IsConnected
        {
            get { return _manager != null && _manager.IsConnected; }
        }

        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }

        /// <summary>
        /// The Address setting is the AMS Net ID of the coupler; the ADS port defaults to 300.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            _connectInfo = oConnectInfo;
            if (_connectInfo == null)
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "BeckhoffADSComPort" }, true);
            try
            {
                string amsNetId = _connectInfo.GetStringSetting(InterfaceSettingIndex.Address);
                int port = _connectInfo.GetIntSetting(InterfaceSettingIndex.Port, 300);
                if (_manager == null)
                    _manager = BeckhoffAdsRouter.Connect(_connectInfo.Name, amsNetId, port);
                else
                    _manager.Connect(_connectInfo.Name, amsNetId, port);
                if (_trace)
                    LogMfc.Debug("Beckhoff ADS connected to " + amsNetId + ":" + port);
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("BeckhoffADSComPort.Connect()", ex);
                return new ResultInfo(ex, new string[] { "BeckhoffADSComPort.Connect() " + _connectInfo.DetailName });
            }
        }

        public ResultInfo Disconnect()
        {
            if (_manager != null)
                _manager.Disconnect();
            return ResultInfo.OK;
        }

        public ResultInfo ReConnect()
        {
            if (IsConnected)
                return ResultInfo.OK;
            return Connect();
        }

        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            if (oConnectInfo == null)
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { "BeckhoffADSComPort" }, true);
            ResultInfo ri = Disconnect();
            return ResultInfo.Add(ri, Connect(oConnectInfo));
        }

        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Lays out the process images of all modules of this interface again, as a module added
        /// or moved shifts the ones behind it.
        /// </summary>
        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            if (modul.Schema == null)
                return ResultInfo.OK;
            var offsets = new Dictionary<BasicPortBaseMfc, uint>();
            uint inBits = 0, outBits = 0;
            foreach (AnyModulMfc m in modul.Schema.ModulesMfc.Values.Where(x => x.ConnectionObject == _connectInfo).OrderBy(x => x.Address))
            {
                uint inStart = inBits, outStart = outBits;
                foreach (BasicPortBaseMfc port in m.PortListMfc.Values.OfType<BasicPortBaseMfc>().OrderBy(p => p.MAddress))
                {
                    bool output = IsOutput(port);
                    uint size = IsDigital(port) ? 1u : 16u;
                    uint pos = output ? outBits : inBits;
                    if (size == 16)
                        pos = (pos + 7) / 8 * 8;
                    offsets[port] = pos;
                    if (output)
                        outBits = pos + size;
                    else
                        inBits = pos + size;
                }
                inBits = inStart + (inBits - inStart + 7) / 8 * 8;
                outBits = outStart + (outBits - outStart + 7) / 8 * 8;
            }
            _bitOffsets = offsets;
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        private static bool IsDigital(BasicPortBaseMfc port)
        {
            return port.AssignablePortType == AssignablePortTypes.DI || port.AssignablePortType == AssignablePortTypes.DO;
        }

        private static bool IsOutput(BasicPortBaseMfc port)
        {
            switch (port.AssignablePortType)
            {
                case AssignablePortTypes.DO:
                case AssignablePortTypes.AO010V:
                case AssignablePortTypes.AO420mA:
                case AssignablePortTypes.AOPWM:
                    return true;
                default:
                    return false;
            }
        }

        private uint IndexGroup(BasicPortBaseMfc port)
        {
            return (uint)_connectInfo.GetIntSetting(IsOutput(port) ? InterfaceSettingIndex.BeckhoffPortA : InterfaceSettingIndex.BeckhoffPortE);
        }

        private ResultInfo CheckPort(BasicPortBaseMfc port)
        {
            if (port.Modul == null || !_bitOffsets.ContainsKey(port))
                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[] { port.Name }, true);
            if (!ReConnect().CanContinue)
                return new ResultInfo(SystemMessageId.CantConnect, new string[] { _connectInfo.DetailName });
            return ResultInfo.OK;
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Digital ports read 100 or 0. Analog inputs map 0..0x7FFF onto the connector's range,
        /// temperatures come in tenths of a degree, other words are taken as they are.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            ResultInfo ri = CheckPort(port);
            if (!ri.CanContinue)
                return ri;
            try
            {
                uint bit = _bitOffsets[port];
                byte[] buffer = new byte[IsDigital(port) ? 1 : 2];
                _manager.Read(IndexGroup(port), bit / 8, buffer);
                double value;
                switch (port.AssignablePortType)
                {
                    case AssignablePortTypes.DI:
                    case AssignablePortTypes.DO:
                        value = Bits.IsBitSet(buffer[0], (int)(bit % 8)) ? 100 : 0;
                        break;
                    case AssignablePortTypes.AI010V:
                    case AssignablePortTypes.AI420mA:
                    case AssignablePortTypes.AO010V:
                    case AssignablePortTypes.AO420mA:
                        value = BitConverter.ToInt16(buffer, 0) / (double)0x7FFF * (connector.Max - connector.Min) + connector.Min;
                        break;
                    case AssignablePortTypes.RTD:
                    case AssignablePortTypes.Thermo:
                    case AssignablePortTypes.Resistence:
                        value = BitConverter.ToInt16(buffer, 0) / 10.0;
                        break;
                    default:
                        value = BitConverter.ToUInt16(buffer, 0);
                        break;
                }
                if (_trace || port.Trace)
                    LogMfc.Debug("Beckhoff ADS read " + port.Name + ": " + value);
                connector.SetValueFromPin((DoubleN)value, port.ReadBeforeWrite);
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("BeckhoffADSComPort.GetPortValue() " + port.Name, ex);
                return new ResultInfo(ex, "BeckhoffADSComPort.GetPortValue()");
            }
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// The inverse of GetPortValue; a digital port's byte is read first so that the other bits
        /// in it keep their state.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!IsOutput(port) || !connector.Value.HasValue)
                return ResultInfo.OK;
            ResultInfo ri = CheckPort(port);
            if (!ri.CanContinue)
                return ri;
            try
            {
                uint bit = _bitOffsets[port];
                uint group = IndexGroup(port);
                byte[] buffer;
                if (IsDigital(port))
                {
                    buffer = new byte[1];
                    MonitorExt.Enter(_connectInfo.LockObject);
                    try
                    {
                        _manager.Read(group, bit / 8, buffer);
                        buffer[0] = Bits.SetBit(buffer[0], (int)(bit % 8), connector.Value.Value > 0);
                        _manager.Write(group, bit / 8, buffer);
                    }
                    finally
                    {
                        MonitorExt.Exit(_connectInfo.LockObject);
                    }
                    return ResultInfo.OK;
                }
                double range = connector.Max - connector.Min;
                double raw = range == 0 ? 0 : (connector.Value.Value - connector.Min) / range * 0x7FFF;
                buffer = BitConverter.GetBytes((short)Math.Max(0, Math.Min(0x7FFF, Math.Round(raw))));
                _manager.Write(group, bit / 8, buffer);
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("BeckhoffADSComPort.SetPortValue() " + port.Name, ex);
                return new ResultInfo(ex, "BeckhoffADSComPort.SetPortValue()");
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
        // The coupler's terminals have no bus address to query, change or reset.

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
