/*
 * Opens a serial Modbus RTU link with settings read from the connection info, falling back to
 * defaults for timeouts, baud rate, data bits and sleep time. After the port opens it runs Start
 * and EnableConfiguration and, when the test-connection setting is "enoceanmodbustcp", creates a
 * gateway on port 502 that is started with the same RTU connection. Disconnect stops and drops the
 * gateway before the base disconnect, and the Trace setter passes its value on to the gateway.
 * Open failures come back as ComPortMissing results rather than as exceptions.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Bus;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Modbus;

namespace Lorralor.Assemble.Model.Communication.Velvenex
{
    public class VelvenexModbusComPort : VelvenexModbusBase
    {
        public VelvenexModbusComPort()
        {
            // Serial links use Modbus address 1, which is also handed to the gateway.
            MODBUS_GENERAL_COM_ADDRESS = 01;
            ConnectionType            = ConnectionTypes.RTU;
        }

        /// <summary>
        /// Only created in Connect; null means no gateway, which both the Trace setter and
        /// Disconnect check for.
        /// </summary>
        private VelvenexModbusGateway _Gateway;

        public override bool Trace
        {
            get { return base.Trace; }
            set
            {
                base.Trace = value;
                if (_Gateway != null) _Gateway.Trace = value;
            }
        }

        protected override void Start() { }


        public override ResultInfo Connect()
        {
            String    propertyName;
            ResultInfo resultInfo = ResultInfo.OK;
            propertyName = ConnectInfo.GetStringSetting(Interfaces.InterfaceSettingIndex.TestConnection);

            int     sendTimeout    = ConnectInfo.GetIntSetting(Interfaces.InterfaceSettingIndex.SendTimeout, 200);
            int     receiveTimeout = ConnectInfo.GetIntSetting(Interfaces.InterfaceSettingIndex.ReceiveTimeout, 200);
            int     baudRate       = ConnectInfo.GetIntSetting(Interfaces.InterfaceSettingIndex.BaudRate, 115200);
            // Enum.Parse throws if the parity or stop-bits setting is missing or is not a member
            // name, and this runs before the try block, so that exception reaches the caller.
            Parity  parity         = (Parity) (Enum.Parse(typeof(Parity), ConnectInfo.GetStringSetting(Interfaces.InterfaceSettingIndex.Parity)));
            StopBits stopBits       = (StopBits) (Enum.Parse(typeof(StopBits), ConnectInfo.GetStringSetting(Interfaces.InterfaceSettingIndex.StopBits)));
            int     dataBits       = ConnectInfo.GetIntSetting(Interfaces.InterfaceSettingIndex.DataBits, 8);
            int     sleepTime      = ConnectInfo.GetIntSetting(Interfaces.InterfaceSettingIndex.SleepTime, 5);

            _modbus = new ConnectModbusRTU(ConnectInfo, propertyName, baudRate, dataBits, stopBits, parity, sleepTime, sendTimeout, receiveTimeout);
            // The cast holds because _modbus was just created as a ConnectModbusRTU; manual RTS is
            // only switched on when the schema asks for it.
            if (_connectInfo.Schema != null && _connectInfo.Schema.ModbusSlaveManualRTS) ((ConnectModbusRTU) _modbus).ManualRTS = true;

            try
            {
                _modbus.Connect();
            }
            catch (TimeoutException ex)
            {
                // A timeout returns a message with the port name and sends no exception message;
                // other failures are also reported through MsgMfc.
                return new ResultInfo(SystemMessageId.ComPortMissing, new String[] {"open Modbus port: " + propertyName + " fails" + " (" + ex.Message + ")"}, true);
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, this.GetType().Name + ": open " + ConnectionType.ToString() + " port: " + propertyName + " fails: " + ex.Message, ex);
                return new ResultInfo(SystemMessageId.ComPortMissing, new String[] {"connection fails"}, true);
            }

            Start();

            if (resultInfo.CanContinue)
            {
                resultInfo = EnableConfiguration();
                // A gateway left from an earlier Connect without Disconnect is reused rather than
                // recreated, but Start is called again on each Connect with the new RTU
                // connection.
                if (propertyName == "enoceanmodbustcp" && _Gateway == null)
                {
                    _Gateway       = new VelvenexModbusGateway(MODBUS_GENERAL_COM_ADDRESS, 502);
                    _Gateway.Trace = Trace;
                }

                if (_Gateway != null) _Gateway.Start((ConnectModbusRTU) _modbus);
            }

            return resultInfo;
        }


        public override ResultInfo Disconnect()
        {
            if (_Gateway != null)
            {
                // Stopped and cleared first, so a later Connect builds a fresh gateway.
                _Gateway.Stop();
                _Gateway = null;
            }

            return base.Disconnect();
        }



    }
}
