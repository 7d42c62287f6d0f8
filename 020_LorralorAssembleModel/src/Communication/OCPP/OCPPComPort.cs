/*
 * Implements IComPortMfc for an OCPP connection whose connect path only reads the interface
 * settings and optionally traces them, then reports success or a missing port. Connect and
 * CanConnect store the CommunicationInterface in the shared connectInfo field, and ReConnect
 * reuses it; all three then call OCPPInit, which returns ComPortMissing when no interface is set
 * or when reading the settings throws. The port read and write methods check only that the port is
 * an OCPPClientPortMfc and return InvalidPortType otherwise. The config, mode, module and
 * disconnect methods return OK without acting, and the module-addressing calls throw
 * NotSupportedException.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.OCPP
{
    public partial class OCPPComPort : IComPortMfc
    {
        #region private members
        /// <summary>
        /// Holds the interface whose settings OCPPInit reads. It is null until Connect, CanConnect
        /// or the ConnectInfo setter assigns it.
        /// </summary>
        CommunicationInterface connectInfo;
        /// <summary>
        /// When true, OCPPInit logs the connection settings, and SetPortValue logs its exceptions;
        /// SetPortValue also logs when the port's own Trace is set.
        /// </summary>
        bool trace = false;
        #endregion

        #region constructor

        public OCPPComPort()
        {
        }

        #endregion

        #region properties
        public bool Trace
        {
            get => trace;
            set => trace = value;
        }


        #endregion
        #region public methods

        public ResultInfo Connect()
        {
            // Passes the stored interface on again. If none has been set, it passes null and the
            // result is ComPortMissing.
            return Connect(ConnectInfo);
        }

        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            // The field is assigned before init even when the argument is null, so Connect(null)
            // clears a previously stored interface and returns ComPortMissing.
            connectInfo = oConnectInfo;
            return OCPPInit();
        }

        ResultInfo OCPPInit()
        {
            try
            {
                // get the connect info strings
                if (connectInfo != null)
                {
                    // get the connect param
                    string id = connectInfo.GetStringSetting(InterfaceSettingIndex.ID);
                    // Custom1 and Custom2 are read as address and port, but they appear only in
                    // the trace message; no socket is opened here.
                    string ip = connectInfo.GetStringSetting(InterfaceSettingIndex.Custom1);
                    string port = connectInfo.GetStringSetting(InterfaceSettingIndex.Custom2);

                    if (trace)
                    {
                        LogMfc.Debug("OCPP Client connected to ChargePointID: " + id + ":" + ip + ":" + port);
                    }
                }
                else
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "OCPPComPortMfc" }, true);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and sent as a message to the schema, then reported with
                // the same ComPortMissing id as the null case. Callers therefore cannot tell the
                // two failures apart by id.
                string msg = "Communication Interface:'" + ConnectInfo.DetailName.ToString() +
                             "' couldn't be opened";
                LogMfc.DebugExc("UARTComPort.CreateNewCommPort() ", ex);
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, msg + "<br>" + ex.Message, ex);
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "OCPPComPortMfc" }, true);
            }

            //nothing happened-good
            return ResultInfo.OK;
        }

        public ResultInfo Disconnect()
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Returns true whether or not Connect has run or succeeded, and Disconnect does not change
        /// it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return true;
            }
        }

        public ResultInfo ReConnect()
        {
            ResultInfo ri = ResultInfo.OK;
            try
            {
                // Reuses the stored connectInfo without replacing it. OCPPInit already converts
                // its own exceptions into a result, so this catch only wraps what escapes it,
                // merged with ResultInfo.Add.
                ri = OCPPInit();
            }
            catch (Exception e)
            {
                ri = ResultInfo.Add(ri, new ResultInfo(e, new string[] { "OCPPComPort.ReConnect() connectInfo:" + connectInfo?.ToString() }));
                LogMfc.DebugExc("OCPPComPortMfc.ReConnect()", e);
            }
            return ri;
        }

        public CommunicationInterface ConnectInfo
        {
            get
            {
                return connectInfo;
            }
            set
            {
                connectInfo = value;
            }
        }

        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            var ri = ResultInfo.OK;
            try
            {
                if (oConnectInfo != null)
                {
                    //save it
                    connectInfo = oConnectInfo;

                    //first disconnect
                    ri = ResultInfo.Add(ri, Disconnect());
                    // Disconnect returns OK, so the merged result comes down to what OCPPInit
                    // reports.
                    ri = ResultInfo.Add(ri, OCPPInit());
                }
                else
                {
                    // A null argument leaves the stored connectInfo untouched. The detail name
                    // passed here is always null because oConnectInfo is null on this branch.
                    ri = new ResultInfo(SystemMessageId.CantConnect, new string[] { oConnectInfo?.DetailName }, true);
                }
            }
            catch (Exception e)
            {
                ri = ResultInfo.Add(ri, new ResultInfo(e, new string[] { "OCPPComPort.CanConnect() oConnectInfo:" + oConnectInfo?.DetailName }));
                LogMfc.DebugExc("OCPPComPort.CanConnect()", e);
            }
            return ri;
        }

        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            // The connector is ignored and the call is handled like the single-argument overload.
            return GetPortValue(port);
        }

        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            ResultInfo ri = ResultInfo.OK;

            // A null port also fails this check, since 'is' yields false for null, and it gets
            // InvalidPortType.
            if (port is OCPPClientPortMfc)
            {
                var p = port.GetClientId();
            }
            else
            {
                ri = new ResultInfo(SystemMessageId.InvalidPortType);
            }

            return ri;
        }



        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            ResultInfo ri = ResultInfo.OK;

            if (port is OCPPClientPortMfc)
            {
                try
                {
                    var clientPort = (OCPPClientPortMfc)port;
                }
                catch (Exception e)
                {
                    if (trace || port.Trace)
                    {
                        LogMfc.Debug("OCPPComPort.SetPortValue() Exception: " + e.Message);
                    }
                    ri = new ResultInfo(e, "OCPPComPortMfc.SetPortValue()");
                }
            }
            else
            {
                ri = new ResultInfo(SystemMessageId.InvalidPortType);
            }

            return ri;
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            // Only the type is checked, so a null port or a non-OCPP port is rejected and every
            // OCPPClientPortMfc gets OK.
            if (!(port is OCPPClientPortMfc))
            {
                return new ResultInfo(SystemMessageId.InvalidPortType);
            }

            return ResultInfo.OK;
        }

        /// <summary>
        /// Schema initialization, port configuration and port mode calls succeed without touching
        /// the schema or the port.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema)
        {
            return ResultInfo.OK;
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
        #endregion

        #region Module addressing
        // The bus has no addressable modules to query, readdress or reset.

        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            throw new NotSupportedException();
        }

        public ResultInfo ResetModul(ulong iAddress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The out parameters are never assigned because the method throws first. Callers must
        /// catch NotSupportedException here rather than inspect a ResultInfo.
        /// </summary>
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
