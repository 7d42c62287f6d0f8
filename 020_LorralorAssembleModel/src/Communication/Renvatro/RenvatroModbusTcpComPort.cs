/*
 * Opens a Modbus TCP link to a Renvatro device and then enables its configuration. Connect reads
 * the timeouts, the IP and an optional port from the connection settings, and builds a new
 * ConnectModbusTCP on each call. It then connects the link, calls Start and finally calls
 * EnableConfiguration. Connection exceptions are passed to ConnectFailed and returned as a
 * ComPortMissing result rather than thrown.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.Renvatro
{
    /// <summary>
    /// Modbus TCP connection to the Renvatro device; the Modbus link itself is created on each
    /// Connect call.
    /// </summary>
    public class RenvatroModbusTcpComPort : RenvatroModbusBase
    {
        #region private declerations
        private string _renvatroIP;
        private int _renvatroSendTimeout;
        private int _renvatroRecieveTimeout;
        #endregion


        public RenvatroModbusTcpComPort()
        {
            MODBUS_GENERAL_COM_ADDRESS = 230;
            ConnectionType = ConnectionTypes.TCP;
        }


      
        public override bool Trace
        {
            get { return base.Trace; }
            set { base.Trace = value; }
        }

        /// <summary>
        /// Empty in this class, but Connect still calls it after the link opens.
        /// </summary>
        protected override  void Start()
        {
        }

        public override ResultInfo Connect()
        {
            string txt;
            ResultInfo result = ResultInfo.OK;
                        
            //****************  Connect Renvatro Ethernet Relay  *****************
            _renvatroSendTimeout = ConnectInfo.GetIntSetting(InterfaceSettingIndex.SendTimeout, int.MinValue);
            _renvatroRecieveTimeout = ConnectInfo.GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, int.MinValue);
            _renvatroIP = _connectInfo.GetStringSetting(InterfaceSettingIndex.IP);
            // The port defaults to 502, the standard Modbus TCP port, and is overridden only when
            // the settings contain a Port entry.
            int port = (502);
            if ( ( _connectInfo.Settings.ContainsKey((byte)InterfaceSettingIndex.Port)) == true )
            {
                port = _connectInfo.GetIntSetting(InterfaceSettingIndex.Port, int.MinValue);
            }

            // This "ip:port" text labels every failure message below.
            txt = _renvatroIP + ":" + (port.ToString());
            // Each Connect replaces _modbus with a new link, so nothing from an earlier link is
            // reused.
            _modbus = new ConnectModbusTCP(ConnectInfo, _renvatroIP, port, _renvatroSendTimeout, _renvatroRecieveTimeout);
        
            try
            {
                _modbus.Connect();   
            }
            catch (TimeoutException tx)  // no device connected
            {
                // A timeout is treated as no device being present, and the returned text asks the
                // user to check cables and power.
                ConnectFailed(tx,txt);
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Failed connecting " + txt + " Error:" + tx.Message + "Please connect cables, and switch on the device" }, true);
            }
            catch (Exception ex)
            {
                // Any other exception is also sent as a message that includes the current retry
                // count before the failure result is returned.
                ConnectFailed(ex,txt);
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "Error while connecting to " + ConnectionType.ToString() + " " + txt + " Retry # " + _connectRetries.ToString() + " Error: " + ex.Message, ex);
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] {"Failed connecting device "}, true);
            }// not connected
    
            // Reached only when _modbus.Connect returned without throwing.
            Start();

            //**********************************************************************    
            if (result.CanContinue)
            {
                // At this point result still holds ResultInfo.OK, so the value from
                // EnableConfiguration becomes the return value.
                result = EnableConfiguration();
            }
            return result;
        }

        public override ResultInfo Disconnect()
        {
            return base.Disconnect();
        }
    }
}
