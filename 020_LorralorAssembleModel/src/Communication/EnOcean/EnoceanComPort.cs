/*
 * Connects the model's port layer to an EnOcean gateway on a serial line, using an ESP3 processor
 * or an EVC processor depending on the connection type given at construction. Initialize stores
 * the schema. Connect then reads serial settings from the connection info, builds a
 * SerialPortProtocolConnector, creates a processor that is handed the portList dictionary, and
 * starts it listening. Ports enter that dictionary per module for EVC, or for ESP3 by one walk of
 * the schema's function block tree that repeats only after UnInitializeModul. Reads and writes go
 * through each port's EEP parser, and any answer packet it returns is sent via the processor.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Common;
using System.IO.Ports;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP;

namespace Lorralor.Assemble.Model.Communication.EnOcean
{
    /// <summary>
    /// Implements IComPortMfc for one EnOcean gateway; most operations depend on _processor, which
    /// exists only after connect() has run.
    /// </summary>
    public class EnoceanComPort : IComPortMfc
    {
        private CommunicationInterface connectInfo;
        /// <summary>
        /// Stays null until connect() creates an ESP3Processor or EVCProcessor; most public methods
        /// test for null before using it.
        /// </summary>
        private IProcessor _processor;
        /// <summary>
        /// Keyed by sender ID plus radio type, so one sender ID registered with two radio types
        /// gives two entries. The dictionary is passed to the processor when it is created.
        /// </summary>
        private IDictionary<EnoceanIdOrg, EnoceanPortMfc> portList = new Dictionary<EnoceanIdOrg, EnoceanPortMfc>();

        /// <summary>
        /// Set only on the ESP3 path of connect().
        /// </summary>
        private EnoceanId _controllerID;
        private SchemaMfc schema;
        // Timer for TeachIn
        private TimerMfc teachInTimer;

        /// <summary>
        /// Set only by the constructor, so the ESP3/EVC choice is fixed for the object's lifetime.
        /// </summary>
        private ConnectionTypes _type;
        private bool trace = false;


        /// <summary>
        /// The teach-in timer is created here but only started after a successful teach-in.
        /// </summary>
        public EnoceanComPort(ConnectionTypes connectionType)
        {
            this.SetConnectionType(connectionType);
            this.teachInTimer = new TimerMfc(new System.Threading.TimerCallback(this.teachInTimerCallback), null);
        }
        public EnoceanId ControllerID
        {
            get { return _controllerID; }
        }

        private void SetControllerID(EnoceanId id)
        {
            _controllerID = id;
        }

        public ConnectionTypes ConnectionType
        {
            get { return _type; }
        }
        private void SetConnectionType(ConnectionTypes value)
        {
            _type = value;
        }

        /// <summary>
        /// Builds the key from the port's sender ID and parser radio type. A second port with an
        /// equal key is only logged, so the first registered port stays in the dictionary.
        /// </summary>
        public void AddPort(EnoceanPortMfc ePort)
        {
            EnoceanIdOrg id = new EnoceanIdOrg(ePort.SenderID, ePort.EEPParser.RadioType);
            if (!portList.ContainsKey(id))
            {
                this.portList.Add(id, ePort);
                LogMfc.Debug(String.Format("EnoceanComPort.AddPort:added port '{0}'", id));
            }
            else
            {
                LogMfc.Debug(String.Format("EnoceanComPort.AddPort: porte '{0}' already added", id));
            }
        }
        /// <summary>
        /// The key is rebuilt from the port, so removal only works if SenderID and RadioType still
        /// match the values used when the port was added; a missing key just leaves the dictionary
        /// unchanged.
        /// </summary>
        public void RemovePort(EnoceanPortMfc ePort)
        {
            EnoceanIdOrg id = new EnoceanIdOrg(ePort.SenderID, ePort.EEPParser.RadioType);
            this.portList.Remove(id);
            LogMfc.Debug("EnoceanComPort.RemovePort: porte '" + id + "' removed");
        }

        /// <summary>
        /// The setter also forwards the flag to _processor, so it relies on connect() having
        /// created a processor first.
        /// </summary>
        public bool Trace
        {
            get { return this.trace; }
            set
            {
                this.trace = value;
                this._processor.Trace = value;
            }
        }
        #region COMPORT FUNCTIONS

        /// <summary>
        /// Reuses the connection info already stored, for example through the ConnectInfo property.
        /// </summary>
        public ResultInfo Connect()
        {
            return this.Connect(this.ConnectInfo);
        }
        /// <summary>
        /// Clears portList before connecting, so ports must be registered again afterwards through
        /// InitializeModul, InitializePort or AddEnoceanPorts.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            if (this.Trace)
            {
                LogMfc.Debug("EnoceanComPort.Connect()");

            }
            this.connectInfo = oConnectInfo;
            this.portList.Clear();
            return this.connect();

        }

        /// <summary>
        /// Builds the serial connector and processor from connectInfo. ESP3 keeps the serial
        /// defaults and reads only a hex controller ID. Other types read baud rate, parity and stop
        /// bits from the settings.
        /// </summary>
        private ResultInfo connect()
        {
            try
            {
                if (this.connectInfo != null)
                {
                    string strPort = this.connectInfo.GetStringSetting(InterfaceSettingIndex.COM);
                    // Defaults of 57600 baud, no parity and one stop bit are kept on the ESP3 path
                    // and on any setting that failed to parse.
                    int iBaudRate = 57600;
                    Parity parity = Parity.None;
                    StopBits stopBits = StopBits.One;
                    try
                    {
                        // Read outside the ESP3 check, so a failure here also skips the serial
                        // settings of the other connection types.
                        string strId = this.connectInfo.GetStringSetting(InterfaceSettingIndex.ID);
                        if (this.ConnectionType == ConnectionTypes.ESP3)
                        {
                            uint iId = 1;
                            // An unparsable ID falls back to controller ID 1 and is logged instead
                            // of stopping the connection.
                            if (!ConvertExt.TryParseHexUInt(strId, out iId))
                            {
                                // if no Id given use Gateway ID 1 as default
                                iId = 1;
                                LogMfc.Debug("Invalid Controller ID Parameter in Connect Info '" + this.connectInfo.DetailName + "': '" + strId + "'");
                            }
                            this.SetControllerID(EnoceanId.FromUint(iId));
                            LogMfc.Debug("EnoceanComPort.connect Controller Id=" + this.ControllerID?.ToString());
                        }
                        else
                        {
                            // A missing baud rate setting yields int.MinValue, which is passed to
                            // the connector unchanged.
                            iBaudRate = this.connectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, int.MinValue);
                            // Enum.Parse ignores case here, so "even" and "Even" both give
                            // Parity.Even.
                            parity = (Parity)Enum.Parse(typeof(Parity), this.connectInfo.GetStringSetting(InterfaceSettingIndex.Parity), true);
                            stopBits = (StopBits)Enum.Parse(typeof(StopBits), this.connectInfo.GetStringSetting(InterfaceSettingIndex.StopBits), true);

                        }

                    }
                    catch (Exception ex1)
                    {
                        // Setting errors are only logged. Connecting goes on with whatever values
                        // were read before the exception.
                        LogMfc.Debug("Invalid COM Port Parameter in Connect Info '" + this.connectInfo.DetailName + "': " + ex1.Message);
                    }
                    // The connector also gets the full connection info, besides the parsed serial
                    // values.
                    SerialPortProtocolConnector serialConn = new SerialPortProtocolConnector(strPort, iBaudRate, parity, stopBits);
                    serialConn.ConnectInfo = this.connectInfo;
                    if (this.ConnectionType == ConnectionTypes.ESP3)
                    {
                        // Reads schema.ControlSystemGuid, so on the ESP3 path Initialize must be
                        // called before connecting.
                        LogMfc.Debug("EnoceanComPort.connect Create ESP3Processor id=" + this.ControllerID.ToString() + " ControlSystemGuid=" + this.schema.ControlSystemGuid.ToString());
                        this._processor = new ESP3Processor(serialConn, this.portList, this.ControllerID);
                    }
                    else
                    {
                        this._processor = new EVCProcessor(serialConn, this.portList);
                    }
                    // The processor is connected first and only then set listening, matching
                    // Disconnect, which stops listening before disconnecting.
                    this._processor.Connect();
                    this._processor.StartListen();
                }
                else
                {
                    // A null connectInfo produces a ComPortMissing result instead of an exception.
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "ENOCEAN.1" }, true);
                }
            }
            catch (Exception ex)
            {
                // Every exception during setup is reported through MsgMfc and turned into the same
                // ComPortMissing result. _processor may already hold the newly created processor
                // at this point.
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "-- Fehler beim Starten der EnOcean-Schnittstelle\r\n\r\nInfo:ComPort: " + this.ConnectInfo.ToString() + "\r\nGeneriert:" + ex.Message, ex);
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[1] { "ENOCEAN.1" }, true);
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// Only stores the schema; it is used later by connect() on the ESP3 path and by
        /// InitializeModul for the function block walk.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema)
        {
            this.schema = schema;
            LogMfc.Debug("EnoceanComPort.Initialize schema.ControlSystemGuid=" + schema.ControlSystemGuid.ToString());
            return ResultInfo.OK;
        }

        /// <summary>
        /// Does nothing without a processor. The processor reference is kept, so IsConnected
        /// afterwards depends on the processor's IsOpen.
        /// </summary>
        public ResultInfo Disconnect()
        {
            if (this._processor != null)
            {
                this._processor.StopListen();
                this._processor.Disconnect();
            }
            return ResultInfo.OK;
        }

        public bool IsConnected
        {
            // False both when no processor was created and when the existing processor reports it
            // is not open.
            get { return this._processor != null && this._processor.IsOpen(); }
        }


        /// <summary>
        /// Reconnects only when not connected. Unlike Connect, it calls connect() directly, so
        /// portList and its registered ports are kept.
        /// </summary>
        public ResultInfo ReConnect()
        {
            ResultInfo retExt = null;
            try
            {
                if (!IsConnected)
                {
                    LogMfc.Debug("EnoceanRfComPort.ReconnectPort ReConnect ConnectInfo.ID=" + this.connectInfo.DetailName);
                    // ResultInfo.Add merges results, starting from null, so the returned result
                    // covers both the disconnect and the connect.
                    retExt = ResultInfo.Add(retExt, this.Disconnect());
                    retExt = ResultInfo.Add(retExt, this.connect());
                }
                else
                {
                    retExt = ResultInfo.OK;
                }
            }
            catch (Exception ex1)
            {
                retExt = ResultInfo.Add(retExt, new ResultInfo(ex1, new string[]{"EnoceanRfComPort.ReConnect " + this.connectInfo?.ToString()}));
            }
            return retExt;
        }

        public CommunicationInterface ConnectInfo
        {
            get { return this.connectInfo; }
            set { this.connectInfo = value; }
        }

        /// <summary>
        /// Despite its name, this replaces the stored connection info and really disconnects and
        /// reconnects; portList is not cleared.
        /// </summary>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            ResultInfo retExt = ResultInfo.OK;
            try
            {
                if (oConnectInfo != null)
                {
                    this.connectInfo = oConnectInfo;
                    retExt = ResultInfo.Add(retExt, this.Disconnect());
                    retExt = ResultInfo.Add(retExt, this.connect());
                }
                else
                {
                    // A null connection info gives a CantConnect result without touching the
                    // current connection.
                    retExt = new ResultInfo(SystemMessageId.CantConnect, new string[] { "LANRERO.1" }, true);
                }
            }
            catch (Exception ex1)
            {
                retExt = ResultInfo.Add(retExt, new ResultInfo(ex1, new string[]{"EnoceanRfComPort.CanConnect " + oConnectInfo.DetailName}));
            }
            return retExt;
        }
        #endregion

        #region PORT FUNCTION



        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }
        /// <summary>
        /// Only output connectors of EnOcean ports whose parser implements IEnoceanGetValue are
        /// handled; every other case returns OK without action. The connector is cast to
        /// EnoceanPortConnector, so it must be of that type.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            ResultInfo retExt = ResultInfo.OK;
            if (port is EnoceanPortMfc && connector.IsOutput)
            {
                EnoceanPortMfc ePort = port as EnoceanPortMfc;
                if (ePort.EEPParser is IEnoceanGetValue && this._processor != null)
                {
                    AnswerPacket ret;
                    retExt = (ePort.EEPParser as IEnoceanGetValue).GetValue((EnoceanPortConnector)connector, out ret);
                    // The parser may produce an answer packet alongside its result; only a
                    // non-null packet is sent to the gateway.
                    if (ret != null)
                    {
                        this.SendAnswer(ret, ePort);
                    }
                }
            }
            return retExt;
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Unlike GetPortValue, there is no output-connector check here; any connector of an
        /// EnOcean port whose parser implements IEnoceanSetValue is passed on.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            ResultInfo retExt = ResultInfo.OK;
            if (port is EnoceanPortMfc && this._processor != null)
            {
                EnoceanPortMfc ePort = port as EnoceanPortMfc;
                if (ePort.EEPParser is IEnoceanSetValue)
                {
                    AnswerPacket ret;
                    retExt = (ePort.EEPParser as IEnoceanSetValue).SetValue((EnoceanPortConnector)connector, out ret);
                    if (ret != null)
                    {
                        this.SendAnswer(ret, ePort);
                    }
                }
            }
            return retExt;
        }



        #endregion
        /// <summary>
        /// The ESP3 path addresses the answer by sender ID only. The EVC path also passes the
        /// module address truncated to a byte and the port's SendChannelThermokon. If the processor
        /// is not of the expected type, the 'as' cast yields null and nothing is sent.
        /// </summary>
        private void SendAnswer(AnswerPacket ret, EnoceanPortMfc ePort)
        {
            if (this.ConnectionType == ConnectionTypes.ESP3)
            {

                (this._processor as ESP3Processor)?.SendAnswer(ret, ePort.SenderID);
            }
            else
            {
                (this._processor as EVCProcessor)?.SendAnswer(ret, ePort.SenderID, (byte)ePort.Modul.Address, ePort.SendChannelThermokon);
            }

        }
        #region IModulFunctionBase

        /// <summary>
        /// EVC registers the given module's ports and initializes the gateway at that module's
        /// address on every call. ESP3 ignores the module and, on the first call only, collects
        /// every matching port from the whole schema and initializes the gateway once.
        /// </summary>
        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            if (ConnectionType == ConnectionTypes.EVC)
            {
                if (this._processor != null)
                {
                    var list = AddEnoceanPorts(modul);
                    (this._processor as EVCProcessor)?.InitializeGateway((byte)modul.Address, list);
                }
            }
            else if (ConnectionType == ConnectionTypes.ESP3 && teachInFirstStart)
            {
                // teachInFirstStart=false means the function blocks were already called with a EnocecanPort
                if (this._processor != null)
                {
                    List<EnoceanPortMfc> list = new List<EnoceanPortMfc>();

                    if (this.Trace) LogMfc.Debug("EnoceanComPort.InitializeModul check FlowItems");
                    this.InitializeGatewayWalkThrouthEnoceanPorts(this.schema.FunctionBlock, list);

                    if (this.Trace) LogMfc.Debug("EnoceanComPort.InitializeModul initialize GatewayID");

                    (this._processor as ESP3Processor)?.InitializeGateway(list);
                    // Cleared only when a processor existed, so calls made before connecting do
                    // not use up the one ESP3 initialization.
                    this.teachInFirstStart = false;
                }
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// Only ports with FreigabeExt set are registered. Port-level and parser initialization run
        /// only for an EVC processor; on ESP3 the port is only added to portList.
        /// </summary>
        public ResultInfo InitializePort(EnoceanPortMfc enoPort)
        {
            if (enoPort.FreigabeExt)
            {
                this.AddPort(enoPort);
                if (this._processor is EVCProcessor pro)
                {
                    pro.InitializePort(enoPort);
                    enoPort.EEPParser.Initialize();
                }
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// Reset to true by UnInitializeModul, which allows the ESP3 schema walk in InitializeModul
        /// to run again.
        /// </summary>
        bool teachInFirstStart = true;
        /// <summary>
        /// Depth-first walk of a function block and its nested blocks. Ports are collected only
        /// when they are EnoceanPortMfc, belong to an EnOcean module and use the same connection ID
        /// as this port's ConnectInfo. Each match is added to portList and to the caller's list.
        /// </summary>
        private void InitializeGatewayWalkThrouthEnoceanPorts(FunctionBlockMfc fb, List<EnoceanPortMfc> managedPortList2)
        {
            if (fb == null || fb.PortListMfc == null)
            {
                if (this.Trace) LogMfc.Debug("EnoceanRfComPort.InitializeGateway FlowItem with missing PortList");
                return;
            }
            if (this._processor == null)
            {
                if (this.Trace) LogMfc.Debug("EnoceanRfComPort.InitializeGateway no Processor FlowItem=" + fb.Name);
                return;
            }
            foreach (PortBaseMfc port in fb.PortListMfc.Values)
            {
                if (port != null && port.PortType == PortTypes.Enocean && port is EnoceanPortMfc)
                {
                    EnoceanPortMfc ePort = (EnoceanPortMfc)port;
                    // Ports of other gateways are skipped here; with tracing on, the reason is
                    // logged.
                    if (EnoceanComPort.IsEnoceanModul(ePort.Modul) && ePort.Modul.ConnectionObject.ID == this.ConnectInfo.ID)
                    {
                        LogMfc.Debug("EnoceanRfComPort.InitializeGatewayWalkThrouthEnoceanPorts Found Port=" + port.Name + " SenderID=" + ePort.SenderID.ToString());
                        this.AddPort(ePort);
                        managedPortList2.Add(ePort);
                    }
                    else
                    {
                        if (this.Trace) LogMfc.Debug("EnoceanComPort.InitializeGatewayWalkThrouthEnoceanPorts fb.Name=" + fb.Name + " port.Name=" + port.Name + " IsEnoceanModul=" + EnoceanComPort.IsEnoceanModul(ePort.Modul).ToString() + " ePort.Modul.ConnectionObject.ID=" + ePort.Modul.ConnectionObject.ID.ToString() + " ComPort.ConnectInfo.ID=" + this.ConnectInfo.ID.ToString());
                    }
                }
            }
            // Nested function blocks are walked with the same list, so the result gathers ports
            // from every level.
            if (fb.FunctionBlockList != null && fb.FunctionBlockList.Count > 0)
            {
                if (this.Trace) LogMfc.Debug($"EnoceanRfComPort.InitializeGateway fb.FlowItemList.Count= {fb.FunctionBlockList.Count} > 0");
                // get enocean ports recursive from device groups (containeritems)

                foreach (FunctionBlockMfc fb2 in fb.FunctionBlockList.Values)
                {
                    if (fb2 != null)
                    {
                        this.InitializeGatewayWalkThrouthEnoceanPorts(fb2, managedPortList2);
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when there is no processor or the module is not an EnOcean module on this
        /// connection. Otherwise it returns a list, possibly empty, of the enabled EnOcean ports it
        /// just registered.
        /// </summary>
        public List<EnoceanPortMfc> AddEnoceanPorts(AnyModulMfc modul)
        {
            if (this._processor == null)
            {
                return null;
            }
            if (this.Trace)
            {
                LogMfc.Debug("EnoceanComPort.AddToFunctionBlock modul=" + modul.ID.ToString());
            }
            List<EnoceanPortMfc> managedPortList = null;

            if (EnoceanComPort.IsEnoceanModul(modul) && modul.ConnectionObject.ID == this.ConnectInfo.ID)
            {
                managedPortList = new List<EnoceanPortMfc>();
                // Walks PortListMfc.Values by index and skips null, disabled and non-EnOcean
                // ports.
                for (int n = 0; n < modul.PortListMfc.Count; n++)
                {
                    PortBaseMfc port = modul.PortListMfc.Values[n];
                    if (port != null && port.FreigabeExt && port is EnoceanPortMfc)
                    {
                        EnoceanPortMfc ePort = (EnoceanPortMfc)port;
                        this.AddPort(ePort);
                        managedPortList.Add(ePort);
                    }
                }
            }
            return managedPortList;
        }



        /// <summary>
        /// Starts a general teach-in with no specific port and no callback.
        /// </summary>
        public bool SmackTeachInAny(byte gatewayaddress)
        {
            return this.TeachInOneEVC(gatewayaddress, null, null);
        }
        /// <summary>
        /// Tries an EVC teach-in at the gateway address first, then an ESP3 teach-in, which does
        /// not use the address. Listening is paused during setup and resumed in the finally block,
        /// even when setup throws. Exceptions are only logged and give false.
        /// </summary>
        public bool TeachInOneEVC(byte gatewayaddress, EnoceanPortMfc port, RssEventHandler callback)
        {
            bool ret = false;
            try
            {
                if (this._processor != null && this._processor.IsOpen())
                {
                    this._processor.StopListen();
                    try
                    {

                        if (this._processor is EVCProcessor pro && pro.InitializeTeachIn(gatewayaddress, port, callback))
                        {
                            LogMfc.Debug("EnoceanRfComPort.SmackTeachIn EVC[" + gatewayaddress.ToString() + "] teach-in initialized");
                            ret = true;
                        }
                        else if (this._processor is ESP3Processor p && p.InitializeTeachIn(port, callback))
                        {
                            LogMfc.Debug("EnoceanRfComPort.SmackTeachIn ESP3 teach-in initialized");
                            ret = true;
                        }
                        else
                        {
                            LogMfc.Debug("EnoceanRfComPort.SmackTeachIn EVC[" + gatewayaddress.ToString() + "] teach-in error no ESP3 no EVC procesor=" + this._processor.ToString());

                        }
                    }
                    finally
                    {
                        this._processor.StartListen();
                    }
                }
                else
                {
                    LogMfc.Debug("EnoceanRfComPort.SmackTeachIn EVC[" + gatewayaddress.ToString() + "] teach-in error processor not running or exists");
                }
            }
            catch (Exception)
            {
                LogMfc.Debug("EnoceanRfComPort.SmackTeachIn EVC[" + gatewayaddress.ToString() + "] teach-in error");
            }
            if (ret)
            {
                // Stopping before StartMs restarts the 60000 ms (60 second) window on every
                // successful teach-in instead of keeping the earlier deadline.
                teachInTimer.Stop();
                teachInTimer.StartMs(60000);
            }
            return ret;
        }
        /// <summary>
        /// Only asks a ProcessorBase-derived processor whether teach-in has expired, and logs when
        /// it has; exceptions are swallowed so the callback never throws.
        /// </summary>
        private void teachInTimerCallback(object state)
        {
            try
            {
                if (this._processor != null && this._processor is ProcessorBase pr)
                {
                    if (pr.TeachInExpired())
                    {
                        LogMfc.Debug("EnoceanRfComPort.teachInTimerCallback TeachIn-ended");

                    }
                }
            }
            catch (Exception)
            {
                LogMfc.Debug("EnoceanRfComPort.teachInTimerCallback TeachIn-ended Exception");
            }
        }
        /// <summary>
        /// Supported only on an EVC processor that is open. Returning true inside the try still
        /// runs the finally block, so listening resumes on every path.
        /// </summary>
        public bool SmackTeachOutAllEVC(byte gatewayaddress)
        {
            if (this._processor != null && this._processor.IsOpen() && this._processor is EVCProcessor pro1)
            {
                this._processor.StopListen();
                try
                {
                    if (pro1.SmackClearAll(gatewayaddress))
                    {
                        LogMfc.Debug("EnoceanRfComPort.SmackTeachOutAllEVC [" + gatewayaddress.ToString() + "] SUCCESSFULL");

                        return true;
                    }
                    else
                    {
                        LogMfc.Debug("EnoceanRfComPort.SmackTeachOutAllEVC [" + gatewayaddress.ToString() + "] NO SUCCESS");

                    }


                }
                finally
                {
                    this._processor.StartListen();
                }
            }
            else
            {
                LogMfc.Debug("EnoceanRfComPort.SmackTeachOutAllEVC [" + gatewayaddress.ToString() + "] processor");
            }
            return false;
       }
        /// <summary>
        /// Clears a single sender ID from an EVC gateway, with the same pause-and-resume listening
        /// pattern as SmackTeachOutAllEVC. The port must be non-null, because its SenderID is read.
        /// </summary>
        public bool TeachOutOneSmackEVC(byte gatewayaddress, EnoceanPortMfc port)
        {
            if (this._processor != null && this._processor.IsOpen() && this._processor is EVCProcessor pro1)
            {
                this._processor.StopListen();
                try
                {
                    if (pro1.SmackClearOne(gatewayaddress, port.SenderID))
                    {
                        LogMfc.Debug("EnoceanRfComPort.SmackTeachOutAllEVC ID[" + port.SenderID?.ToString() + "] EVC[" + gatewayaddress.ToString() + "] SUCCESSFULL");

                        return true;
                    }
                    else
                    {
                        LogMfc.Debug("EnoceanRfComPort.SmackTeachOutAllEVC ID[" + port.SenderID?.ToString() + "] EVC[" + gatewayaddress.ToString() + "] NO SUCCESS");

                    }


                }
                finally
                {
                    this._processor.StartListen();
                }
            }
            else
            {
                LogMfc.Debug("EnoceanRfComPort.SmackTeachOutAllEVC [" + gatewayaddress.ToString() + "] processor");
            }
            return false;
        }


        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            throw new NotImplementedException();
        }

        public ResultInfo ResetModul(ulong iAddress)
        {
            throw new NotImplementedException();
        }

        public ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new NotImplementedException();
        }

        public ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            throw new NotImplementedException();
        }

        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            throw new NotImplementedException();
        }

        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            throw new NotImplementedException();
        }

        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            throw new NotImplementedException();
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resets the processor's port list and re-arms the one-time ESP3 schema walk. This
        /// object's own portList is not cleared here.
        /// </summary>
        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            if (this._processor != null)
            {
                this._processor.ResetPortList();
            }
            teachInFirstStart = true;
            return ResultInfo.OK;
        }

        /// <summary>
        /// A module counts as EnOcean only for three fixed ModulType values; any other type gives
        /// false.
        /// </summary>
        public static bool IsEnoceanModul(AnyModulMfc modul)
        {
            if ((modul.ModulType == 0x61) || (modul.ModulType == 0x69)|| (modul.ModulType == 0xD93))
                return true;
            return false;
        }

        #endregion

    }
}
