/*
 * Drives SMI motor modules over one serial connection. doConnect builds a
 * SerialPortProtocolConnector from the settings of a CommunicationInterface. Each SMI module on
 * that same connection gets one SmiProcessor, kept with the module in 16-slot arrays indexed by
 * module address. Processors report motor data back through onStatusCallback, which maps motor
 * numbers onto the module's ports and writes position, rotation, cycle, status and a ready flag.
 * SetPortValue turns connector writes into motor actions, and GetPortValue pulls status on demand.
 * Initialize must supply the schema, and a connection must exist, before InitializeModul,
 * AutoAddressModul or LoadSettings do any work.
 */
using System;
using System.IO.Ports;
using Lorralor.Assemble.Model;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.SMI
{
    /// <summary>
    /// Implements IComPortMfc for SMI modules; one instance serves one CommunicationInterface and
    /// module addresses 0 to 15.
    /// </summary>
    public class SmiComPort : IComPortMfc
    {
        private Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterface _iConnectInfo = null;//the connect info
        private IProtocolConnector _iConnector = null;//the serial port
        private SchemaMfc _iSchema = null; //the schema

        /// <summary>
        /// Modules indexed by their address, set by InitializeModul, AutoAddressModul and
        /// LoadSettings and cleared by UnInitializeModul; the status callback looks the module up
        /// here, so an empty slot makes it drop the report.
        /// </summary>
        AnyModulMfc[] _aModuls = new Lorralor.Assemble.Model.Modules.AnyModulMfc[16];


        /// <summary>
        /// Processors parallel to _aModuls; a null slot means the module is inactive, and
        /// GetPortValue and SetPortValue then do nothing for its ports.
        /// </summary>
        SmiProcessor[] _aSmiProc = new SmiProcessor[16];
        private bool _bTrace = false;

        public SmiComPort()
        {
        }

        public bool Trace
        {
            get
            {
                return _bTrace;
            }
            // Copies the flag to the processors present at the moment of the set; processors
            // created afterwards are not touched here.
            set
            {
                _bTrace = value;
                for (byte ui = 0; ui < 16; ui++)
                {
                    if (_aSmiProc[ui] != null)
                    {
                        _aSmiProc[ui].Trace = value;
                    }
                }
            }
        }
        #region IComPortMfc Members
        /// <summary>
        /// Uses whatever ConnectInfo currently holds; if it is null, doConnect returns a
        /// ComPortMissing result instead of throwing.
        /// </summary>
        public ResultInfo Connect()
        {
            return Connect(ConnectInfo);
        }


        /// <summary>
        /// Createste einen neuen Protokoll-Connector 
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            if (Trace)
            {
                LogMfc.Debug("SmiComPort.Connect");
            }

            // Stored before connecting, because ConnectInfo, ReConnect and the ID check in the
            // module methods all read this field.
            _iConnectInfo = oConnectInfo;
            return doConnect();
        }

        /// <summary>
        /// Each call creates a new connector and replaces _iConnector; ReConnect and CanConnect
        /// call Disconnect on the old one first.
        /// </summary>
        private ResultInfo doConnect()
        {
            

            ResultInfo result = ResultInfo.OK;



            try
            {
                if (_iConnectInfo != null)
                {
                    // Define parameters, Default BaudRate : 19200 , parity : none, stop bit : 1
                    string sCom = _iConnectInfo.GetStringSetting(Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.COM);
                    int iBaud = 19200;
                    Parity oParity = Parity.None;
                    StopBits oStopBit = StopBits.One;

                    // If one setting fails, the values read before it stay and the rest keep their
                    // defaults. Example: baud reads as 9600, then the parity text does not parse,
                    // so the port opens with 9600, Parity.None and StopBits.One.
                    try
                    {
                        iBaud = _iConnectInfo.GetIntSetting(Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.BaudRate, int.MinValue);
                        // Enum.Parse ignores case here, so "even" and "EVEN" both give
                        // Parity.Even; an unknown name throws into the catch below.
                        oParity = (Parity)Enum.Parse(typeof(Parity), _iConnectInfo.GetStringSetting(Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.Parity), true);
                        oStopBit = (StopBits)Enum.Parse(typeof(StopBits), _iConnectInfo.GetStringSetting(Lorralor.Assemble.Model.Communication.Interfaces.InterfaceSettingIndex.StopBits), true);
                    }
                    catch(Exception ex)
                    {
                        LogMfc.Debug("SmiComPort.Connect. Can not connect information for:" + _iConnectInfo.DetailName + " error: " + ex.Message);
                    }
                    // Create connection and define the connection : port ,  baud rate , parity , stop bits.
                    _iConnector = new SerialPortProtocolConnector(sCom, iBaud, oParity, oStopBit);
                    // The connector gets the same connect info that was used to build it.
                    _iConnector.ConnectInfo = _iConnectInfo;

                    // The connector's own Connect result is what the caller receives.
                    result = _iConnector.Connect();
                }
                else
                {
                    // No connector is created in this branch, so _iConnector keeps whatever it
                    // held before.
                    result = new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "No connect info" }, true);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or opening the connector is reported and turned into
                // the same ComPortMissing result as missing connect info.
                MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "SmiComPort.Connect mit:" + ConnectInfo.ToString() + ", Fehler: " + ex.Message, ex);
                result = new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "No connect info" }, true);
            }


            return result;
        }
        #endregion IComPortMfc Members


        /// <summary>
        /// Passed to each SmiProcessor as its status delegate. It receives the module address and
        /// motor data indexed by motor number, and expects at least 16 entries. Each motor number
        /// is converted to an M-address, and the matching port is updated only if it is an enabled
        /// SmiPortMfc.
        /// </summary>
        private void onStatusCallback(byte iModulAddress, SmiProcessor.SmiMotorData[] aDatas)
        {
            AnyModulMfc modul = _aModuls[iModulAddress];

            // Reports for an address whose module was never registered or was already
            // uninitialized are ignored.
            if (modul == null) return;

            for (byte i = 0; i < 16; i++)
            {
                byte motoraddress = SmiProcessor.Motornr2MAddress(i);
                PortBaseMfc iPort = modul.FindMAddress(motoraddress);
                if (iPort != null && iPort is SmiPortMfc)
                {
                    if (iPort.FreigabeEuI)
                    {
                        onStatusCallback((SmiPortMfc)iPort, aDatas[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Current works as a two-level ready flag: Min when the motor is ready, Max when it is
        /// present but not ready. An absent motor gets NotAvailable and Undefined markers instead
        /// of numbers. Status is written in both branches.
        /// </summary>
        static private void onStatusCallback(SmiPortMfc port, SmiProcessor.SmiMotorData aData)
        {
            if (aData.MotorPresent)
            {
                port.Current.Value = aData.MotorReady ? port.Current.Min : port.Current.Max;
                port.OutPosition.Value = (DoubleN)aData.Position;
                port.OutRotation.Value = (DoubleN)aData.Rotation;
                port.OutZyklus.Value = (DoubleN)aData.Zyklus;
                port.OutStatus.Value = (DoubleN)(int)aData.Status;
            }
            else
            {
                port.Current.Value = (DoubleN)NullReasons.NotAvailable;
                port.OutPosition.Value = (DoubleN)NullReasons.Undefined;
                port.OutRotation.Value = (DoubleN)NullReasons.Undefined;
                port.OutZyklus.Value = (DoubleN)NullReasons.Undefined;
                port.OutStatus.Value = (DoubleN)(int)aData.Status;
            }
        }

        /// <summary>
        /// Fills the teach positions only while the port has no value yet and the motor reports
        /// one, so a value already on the port is never overwritten.
        /// </summary>
        static private void doOnDigitalState(SmiPortMfc port, SmiProcessor.SmiMotorData aData)
        {
            if (aData.MotorPresent)
            {
                if (!port.IOPosition1.Value.HasValue && aData.MotorPos1.HasValue)
                {
                    port.IOPosition1.Value = (DoubleN)aData.Position1;
                }
                if (!port.IOPosition2.Value.HasValue && aData.MotorPos2.HasValue)
                {
                    port.IOPosition2.Value = (DoubleN)aData.Position2;
                }
            }
        }



        #region IComPortMfc Members

        /// <summary>
        /// Only stores the schema and always returns OK; the module methods later use it to set the
        /// module ID.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema)
        {
            _iSchema = schema;

            if (Trace)
            {
                LogMfc.Debug("SmiComPort.Initialize mit:" + schema.ControlSystemGuid.ToString());
            }

            return ResultInfo.OK;
        }

        /// <summary>
        /// Closes the connector but keeps it and every processor; IsConnected then reflects the
        /// connector's IsOpen state.
        /// </summary>
        public ResultInfo Disconnect()
        {
            if (_iConnector != null)
            {
                _iConnector.Disconnect();
            }

            return ResultInfo.OK;
        }


        /// <summary>
        /// False until a connector has been created by a connect call.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (_iConnector != null)
                {
                    return _iConnector.IsOpen();
                }
                return false;
            }
        }


        /// <summary>
        /// Does nothing while the port is open. Otherwise it disconnects and reconnects with the
        /// stored info, merging both results through ResultInfo.Add, starting from null.
        /// </summary>
        public ResultInfo ReConnect()
        {
            ResultInfo result = null;

            try
            {
                if (!IsConnected)
                {
                    LogMfc.Debug("SmiComPort.Reconnect mit:" + ConnectInfo.DetailName);
                    result = ResultInfo.Add(result, Disconnect());
                    result = ResultInfo.Add(result, doConnect());
                }
                else
                {
                    result = ResultInfo.OK;
                }
            }
            catch (Exception ex)
            {
                // Exceptions become part of the returned result rather than propagating to the
                // caller.
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[] { "SmiComPort.Reconnect mit:" + _iConnectInfo?.ToString() }));
            }
            return result;
        }

        public CommunicationInterface ConnectInfo{ get { return _iConnectInfo; } set { _iConnectInfo = value; } }

        /// <summary>
        /// Unlike ReConnect, this always replaces the stored info and reconnects, even when already
        /// connected; a failed attempt still leaves the new info stored.
        /// </summary>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            ResultInfo result = ResultInfo.OK;

            try
            {
                if (oConnectInfo != null)
                {
                    _iConnectInfo = oConnectInfo;
                    result = ResultInfo.Add( result,  Disconnect());
                    result = ResultInfo.Add( result, doConnect());
                }
                else
                {
                    // With null info nothing is changed, and the existing connection stays as it
                    // was.
                    result = new ResultInfo(SystemMessageId.CantConnect, new string[] { "Communication info missing." }, true);
                }
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[] { "SmiComPort.CanConnect mit:" + oConnectInfo.DetailName }));
            }
            return result;
        }

        #endregion

        #region port handling
        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Reads the motor status from the processor of the port's module and writes it through the
        /// same path as the callback. Non-SMI ports, inactive modules and disabled ports are
        /// skipped, and the result is always OK.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            ResultInfo result = ResultInfo.OK;

            // The slot is indexed by the module address before the type check, so the module
            // address must lie within 0 to 15.
            SmiProcessor _oSmiProc = _aSmiProc[port.Modul.Address];

            if (port is SmiPortMfc && _oSmiProc != null)
            {
                if (port.FreigabeEuI)
                {
                    SmiPortMfc iport = (SmiPortMfc)port;

                    SmiProcessor.SmiMotorData data = _oSmiProc.GetStatus(iport.MAddress);

                    onStatusCallback(iport, data);
                }
            }
            return result;

        }

        
        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }


        /// <summary>
        /// Translates a write on one of the port's connectors into one SmiProcessor action;
        /// unlisted connector IDs are ignored, and the result is always OK.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            ResultInfo result = ResultInfo.OK;

            SmiProcessor _oSmiProc = _aSmiProc[port.Modul.Address];
            if (port is SmiPortMfc && _oSmiProc != null)
            {
                SmiPortMfc oPort = port as SmiPortMfc;

                // Forward and backward run the motor while the value is greater than zero; any
                // other value sends Stop to the same motor.
                switch (connector.ConID)
                {
                    case VLConnectorId_SmiPort.ActFw: //12
                        if (connector.Value.HasValueGT0)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.MoveUp, connector.Value.Value);
                        }
                        else
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.Stop, connector.Value.Value);
                        }
                        break;
                    case VLConnectorId_SmiPort.ActBw:   //11
                        if (connector.Value.HasValueGT0)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.MoveDown, connector.Value.Value);
                        }
                        else
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.Stop, connector.Value.Value);
                        }
                        break;
                    // For step moves the connector only triggers the action; the step count comes
                    // from PSteps2Move. Example: Moveto is written 1 and PSteps2Move holds 200, so
                    // StepUp with 200 is sent; with PSteps2Move at 0 nothing is sent.
                    case VLConnectorId_SmiPort.Moveto:  //15
                        if (connector.Value.HasValueGT0)
                        {
                            if (oPort.PSteps2Move.Value.HasValueGT0)
                            {
                                _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.StepUp, oPort.PSteps2Move.Value.Value);
                            }
                        }
                        break;
                    case VLConnectorId_SmiPort.Movefrom:    //14
                        if (connector.Value.HasValueGT0)
                        {
                            if (oPort.PSteps2Move.Value.HasValueGT0)
                            {
                                _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.StepDown, oPort.PSteps2Move.Value.Value);
                            }
                        }
                        break;
                    // MoveToTeach, MoveToSoll, RotationTo and RotationTeachRight act on any
                    // present value including zero, while RotationTeachLeft and Cycle need a value
                    // above zero.
                    case VLConnectorId_SmiPort.MoveToTeach: // 16
                        if (connector.Value.HasValue)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.ToPos1, connector.Value.Value);
                        }
                        break;
                    case VLConnectorId_SmiPort.MoveToSoll: // 17
                        if (connector.Value.HasValue)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.Position, connector.Value.Value);
                        }
                        break;
                    case VLConnectorId_SmiPort.RotationTo: // 20
                        if (connector.Value.HasValue)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.Rotation, connector.Value.Value);
                        }
                        break;
                    // The teach connectors store positions (left as Pos1, right as Pos2), while
                    // MoveToTeach and Cycle drive to Pos1 and Pos2 respectively.
                    case VLConnectorId_SmiPort.RotationTeachLeft: // 18
                        if (connector.Value.HasValueGT0)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.SetPos1, connector.Value.Value);
                        }

                        break;
                    case VLConnectorId_SmiPort.RotationTeachRight: // 21
                        if (connector.Value.HasValue)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.SetPos2, connector.Value.Value);
                        }
                        break;
                    case VLConnectorId_SmiPort.Cycle: // 19
                        if (connector.Value.HasValueGT0)
                        {
                            _oSmiProc.Action(port.MAddress, SmiProcessor.SmiMotorActions.ToPos2, connector.Value.Value);
                        }
                        break;
                }
            }
            return result;
        }

        #endregion

        #region modul handling
        /// <summary>
        /// Handles only SMI modules on this connection. It always registers the module, but creates
        /// a processor only once a connector exists. A new processor that initializes sets the
        /// module ID in the schema and pulls the status of all enabled ports. An existing processor
        /// is re-initialized and refreshed without setting the ID again. The result is always OK.
        /// </summary>
        public ResultInfo InitializeModul(AnyModulMfc modul)
        {


            if (IsSmiModul(modul) && modul.ConnectionObject.ID == ConnectInfo.ID)
            {
                _aModuls[modul.Address] = modul;

                if (_iConnector != null && modul != null && modul.Address < 16)
                {
                    SmiProcessor oSmiProc = _aSmiProc[modul.Address];
                    if (oSmiProc == null)
                    {
                        // The method group resolves to the onStatusCallback overload that takes an
                        // address and a motor-data array, matching the processor's delegate.
                        oSmiProc = new SmiProcessor(_iConnector, (byte)modul.Address, onStatusCallback);
                        _aSmiProc[modul.Address] = oSmiProc;

                        if (oSmiProc.Initialize(modul.ExtraList))
                        {
                            _iSchema.schSetzeModulID(modul);
                            onStatusCallback(modul, oSmiProc);
                        }
                    }
                    else
                    {
                        if (oSmiProc.Initialize(modul.ExtraList))
                        {
                            onStatusCallback(modul, oSmiProc);
                        }
                    }
                }

            }



            return ResultInfo.OK;
        }

        /// <summary>
        /// Every enabled port is cast to SmiPortMfc and gets both its status outputs and its teach
        /// positions; disabled ports are left untouched.
        /// </summary>
        static private void onStatusCallback(AnyModulMfc modul, SmiProcessor oSmiProc)
        {
            foreach (PortBaseMfc port in modul.PortListMfc.Values)
            {
                if (port.FreigabeEuI)
                {
                    // Abfragen des Status
                    SmiProcessor.SmiMotorData data = oSmiProc.GetStatus(port.MAddress);
                    onStatusCallback((SmiPortMfc)port, data);
                    doOnDigitalState((SmiPortMfc)port, data);
                }
            }
        }

        /// <summary>
        /// If no processor exists yet, a temporary one is created with Initialize(null) and removed
        /// again in the finally block, so a module reached only this way is not left active. A
        /// processor that already existed is reused and kept. Successful addressing sets the module
        /// ID and refreshes the ports.
        /// </summary>
        public ResultInfo AutoAddressModul(AnyModulMfc modul)
        {

            if (IsSmiModul(modul) && modul.ConnectionObject.ID == ConnectInfo.ID && _iConnector != null)
            {
                bool AutoAdress = false;
                if (_aSmiProc[modul.Address] == null)
                {
                    _aModuls[modul.Address] = modul;
                    _aSmiProc[modul.Address] = new SmiProcessor(_iConnector, (byte)modul.Address, onStatusCallback);
                    _aSmiProc[modul.Address].Initialize(null);
                    AutoAdress = true;
                }
                try
                {
                    if (_aSmiProc[modul.Address].AutoAddressMotors(modul.ExtraList))
                    {
                        _iSchema.schSetzeModulID(modul);
                        onStatusCallback(modul, _aSmiProc[modul.Address]);
                    }
                }
                finally
                {
                    if (AutoAdress == true)
                    {
                        UnInitializeModul(modul);
                    }
                }
            }

            return ResultInfo.OK;
        }
        /// <summary>
        /// Uses the same temporary-processor pattern as AutoAddressModul. The module ID is set
        /// after LoadSettings whatever that call does with the settings, unless it throws.
        /// </summary>
        public ResultInfo LoadSettings(AnyModulMfc modul)
        {
            if (IsSmiModul(modul) && modul.ConnectionObject.ID == ConnectInfo.ID && _iConnector != null)
            {
                bool LoadSettings = false;
                if (_aSmiProc[modul.Address] == null)
                {
                    _aModuls[modul.Address] = modul;
                    _aSmiProc[modul.Address] = new SmiProcessor(_iConnector, (byte)modul.Address, onStatusCallback);
                    _aSmiProc[modul.Address].Initialize(null);
                    LoadSettings = true;
                }
                try
                {
                    _aSmiProc[modul.Address].LoadSettings(modul.ExtraList);
                    _iSchema.schSetzeModulID(modul);
                }
                finally
                {
                    if (LoadSettings == true)
                    {
                        UnInitializeModul(modul);
                    }
                }
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// Stops the processor if one exists, then clears both slots; for an empty slot only the
        /// clearing happens. Later status reports for this address are then dropped.
        /// </summary>
        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            if (_aSmiProc[modul.Address] != null)
            {
                _aSmiProc[modul.Address].Stop();
            }
            _aSmiProc[modul.Address] = null;

            _aModuls[modul.Address] = null;



            return ResultInfo.OK;
        }


        /// <summary>
        /// Address changes, resets and module type queries are not supported on SMI connections,
        /// and callers get NotSupportedException.
        /// </summary>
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


        #region port config

        /// <summary>
        /// Accepts the port configuration without sending anything, while GetPortConfig throws.
        /// </summary>
        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            return ResultInfo.OK;
        }

        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region kombi port

        /// <summary>
        /// Port modes do not apply to SMI modules; both mode calls throw NotSupportedException.
        /// </summary>
        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            throw new NotSupportedException();
        }

        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            throw new NotSupportedException();

        }
        #endregion

        /// <summary>
        /// Recognizes SMI modules by exactly three ModulType values; every module method here
        /// ignores any other module type.
        /// </summary>
        public static bool IsSmiModul(AnyModulMfc modul)
        {
            if (modul.ModulType == 1630 || modul.ModulType == 1631 || modul.ModulType == 107)
            {
                return true;
            }

            return false;
        }
    }
}
