/*
 * Opens a Modbus TCP connection to the IP and optional port from the connection info, using 502
 * when no port setting exists, then runs Start and EnableConfiguration once connected. Failures
 * call ConnectFailed with the host:port text and come back as ComPortMissing results; failures
 * other than timeouts are also reported through MsgMfc together with the retry count. This
 * transport uses Modbus address 230.
 */
using System;
using Lorralor.Assemble.Model.Bus;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;

namespace Lorralor.Assemble.Model.Communication.Velvenex
{
    public class VelvenexModbusTcpComPort : VelvenexModbusBase
    {
        private string _ip;
        private int _receiveTimeout;
        private int _sendTimeout;

        public override bool Trace
        {
            get { return base.Trace; }
            set { base.Trace = value; }
        }

        public VelvenexModbusTcpComPort()
        {
            MODBUS_GENERAL_COM_ADDRESS = 230;
            ConnectionType             = ConnectionTypes.TCP;
        }

        protected override void Start() { }



        public override ResultInfo Connect()
        {
            String p;
            ResultInfo resultInfo = ResultInfo.OK;
            // Int32.MinValue is the fallback when a timeout setting is absent, and it is passed on
            // to ConnectModbusTCP unchanged.
            _sendTimeout    = ConnectInfo.GetIntSetting(Interfaces.InterfaceSettingIndex.SendTimeout, Int32.MinValue);
            _receiveTimeout = ConnectInfo.GetIntSetting(Interfaces.InterfaceSettingIndex.ReceiveTimeout, Int32.MinValue);

            _ip = _connectInfo.GetStringSetting(InterfaceSettingIndex.IP);
            int port = 502;
            // The port is only read when the Settings dictionary holds that key; p is the
            // "host:port" text used in failure messages.
            if (_connectInfo.Settings.ContainsKey((byte)InterfaceSettingIndex.Port)) port = _connectInfo.GetIntSetting(InterfaceSettingIndex.Port, Int32.MinValue); // IP:502
            p = _ip + ":" + port.ToString();
            _modbus = new ConnectModbusTCP(ConnectInfo, _ip, port, _sendTimeout, _receiveTimeout);

            try
            {
                _modbus.Connect();
            }
            catch (TimeoutException ex)
            {
                // Both catch paths call ConnectFailed before returning, so it runs for timeouts
                // and other errors alike.
                ConnectFailed(ex, p);
                return new ResultInfo(SystemMessageId.ComPortMissing, new String[] {"Open Modbus port: " + p + " fails" + " (" + ex.Message + ")"}, true);
            }
            catch (Exception ex)
            {
                ConnectFailed(ex, p);
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, this.GetType().Name + ": open " + ConnectionType.ToString() + " port: " + p + " in attempt:" + _connectRetries.ToString() + " fails" + " (" + ex.Message, ex);
                return new ResultInfo(SystemMessageId.ComPortMissing, new String[] {"connection fails"}, true);
            }

            Start();

            if (resultInfo.CanContinue)
            {
                resultInfo = EnableConfiguration();
            }

            return resultInfo;
        }


        public override ResultInfo Disconnect()
        {
            return base.Disconnect();
        }


    }

}
