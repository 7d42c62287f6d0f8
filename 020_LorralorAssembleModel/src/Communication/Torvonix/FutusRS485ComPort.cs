/*
 * Drives Futus modules over a single RS-485 link. Connect reads the COM name and baud rate from a
 * CommunicationInterface and opens the link through OpenPort. The remaining public methods
 * configure, read and write single module ports by passing that shared IConnectRS485 to the static
 * PortIO and ModulIO helpers. GetPortValue turns raw readings into connector values using sentinel
 * readings, ranges, calibration and running totals, while SetPortConfig, SetPortValue and
 * SetPidValues write codes and values and record on each port what the module now holds. Results
 * are ResultInfo values merged with ResultInfo.Add, and most public methods catch exceptions and
 * return them as results instead of throwing.
 */
namespace Lorralor.Assemble.Model.Communication.Torvonix
{
    using System;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Communication;
    using Lorralor.Assemble.Model.Communication.Interfaces;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Modules;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.Model.Ports.Futus;

    /// <summary>
    /// One instance wraps the IConnectRS485 given to its constructor. Every module and port handled
    /// through it shares that link, the reconnect timing, the configuration-written flag and the
    /// two PID poll counters declared below.
    /// </summary>
    public class FutusRS485ComPort : IComPortMfc
    {
        /// <summary>
        /// Mirrored into the link by the constructor and by the Trace setter. SetPortConfig and
        /// GetPortMode also read it through the property to decide whether to send trace messages.
        /// </summary>
        private bool _trace;
        /// <summary>
        /// Time at which OpenPort forces a reconnect. DateTime.MaxValue means no retry is pending.
        /// A failed setup or open sets it to one minute after the failure, and a successful Open
        /// sets it back to MaxValue. While it holds MaxValue, OpenPort uses the 30-second rule on
        /// LastSuccessFullCommand instead.
        /// </summary>
        private DateTime _retryAfter = DateTime.MaxValue;
        /// <summary>
        /// True only after Connect read a non-empty COM name. While it is false, ReConnect returns
        /// ComPortMissing without touching the link.
        /// </summary>
        protected bool _comPortFound;
        /// <summary>
        /// The COM name and baud rate that Connect stored. ReConnect and the one-argument OpenPort
        /// reuse them; CanConnect opens with its own arguments and leaves them unchanged.
        /// </summary>
        protected string _comPortName = string.Empty;
        protected int _baudRate = 9600;
        /// <summary>
        /// The only link this object uses; it is assigned once in the constructor. OpenPort
        /// reconfigures the same object with SetSerial instead of replacing it.
        /// </summary>
        private IConnectRS485 _rs485;
        private CommunicationInterface _connectInfo;
        /// <summary>
        /// Set by the first successful non-PID SetPortConfig on any port of this instance, and not
        /// cleared anywhere in this class. Once it is set, SetPortValue pulls an over-range
        /// ConfigType 2 analog value back to Min before writing it.
        /// </summary>
        private bool _configWritten;
        /// <summary>
        /// Poll counters for the two CPU PID slots: MAddress 6 uses _pid1Cycle and MAddress 7 uses
        /// _pid2Cycle. Because they belong to the instance, every PID port at the same MAddress
        /// that is polled through this object advances the same counter.
        /// </summary>
        private int _pid1Cycle;
        private int _pid2Cycle;

        /// <summary>
        /// The argument must not be null, because its Trace is set right away. _trace is still
        /// false at this point, so the link starts with tracing off until the Trace property is
        /// assigned.
        /// </summary>
        public FutusRS485ComPort(IConnectRS485 rs485Instance)
        {
            this._comPortFound = false;
            this._comPortName = string.Empty;
            this._rs485 = rs485Instance;
            this._rs485.Trace = this._trace;
        }

        /// <summary>
        /// A static value shared by all instances; the AskFirmware overload without a timeout reads
        /// it. Assigning the property also copies the value into PortIO.NormalTimeout and
        /// ModulIO.NormalTimeout, so one assignment changes the default timeout for every instance
        /// and both helpers.
        /// </summary>
        private static int _normalTimeout = 200;
        public static int NormalTimeout
        {
            get
            {
                return _normalTimeout;
            }
            set
            {
                _normalTimeout = value;
                PortIO.NormalTimeout = _normalTimeout;
                ModulIO.NormalTimeout = _normalTimeout;
            }
        }
        /// <summary>
        /// Setting Trace updates this object and the link together, so tracing on the link and the
        /// trace messages sent from here stay in step.
        /// </summary>
        public bool Trace
        {
            get
            {
                return this._trace;
            }
            set
            {
                this._trace = value;
                if (this._rs485 != null)
                {
                    this._rs485.Trace = value;
                }
            }
        }
        public IConnectRS485 Rs485Instance
        {
            get
            {
                return this._rs485;
            }
        }
        /// <summary>
        /// Connect() with no arguments uses this value, and Connect(info) overwrites it with the
        /// argument before reading it.
        /// </summary>
        public CommunicationInterface ConnectInfo
        {
            get
            {
                return this._connectInfo;
            }
            set
            {
                this._connectInfo = value;
            }
        }

        /// <summary>
        /// Uses the baud rate stored by Connect. Because ReConnect calls this overload, a reconnect
        /// keeps the rate chosen when Connect ran.
        /// </summary>
        private ResultInfo OpenPort(string portName)
        {
            return this.OpenPort(portName, this._baudRate);
        }

        /// <summary>
        /// Decides among three paths. With no serial set up yet, it sets one up. If the port name
        /// changed, the retry time has passed, or no retry is pending and the link has been silent
        /// for over 30 seconds, it tears the link down and sets it up again. Otherwise it only
        /// reopens the link if it is closed. A failed SetSerial or any exception schedules the next
        /// retry and turns the LED red.
        /// </summary>
        private ResultInfo OpenPort(string portName, int baudRate)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                bool needSetup = false;
                bool needOpen = false;
                bool serialOk = true;
                // Here && binds tighter than ||, so the 30-second silence test applies only while
                // _retryAfter is MaxValue. Example: the last success was at 10:00:00, it is now
                // 10:00:31 and no retry is pending, so the link is torn down. At 10:00:29 on the
                // same name, only IsOpen is checked.
                if (!this._rs485.HasSerial)
                    needSetup = true;
                else if (this._rs485.PortName != portName || this._retryAfter < DateTime.UtcNow || this._retryAfter == DateTime.MaxValue && this._rs485.LastSuccessFullCommand.AddSeconds(30.0) < DateTime.UtcNow)
                {
                    // The log text names the trigger: "SilenceTimeout" when the scheduled retry
                    // time has passed, and "CommandTimeout" for every other reason, including a
                    // change of port name.
                    string[] message = new string[5]
                    {
                  "ComTask.CheckRefresh  Port ",
                  portName,
                  " disconnect :" + (this._retryAfter < DateTime.UtcNow ? "SilenceTimeout - " : "CommandTimeout - "),
                  "Last communication:",
                  this._rs485.LastSuccessFullCommand.ToString("yyyy-MM-dd hh:mm:ss.fff")
                };
                    LogMfc.Debug(string.Concat(message));
                    // The link is closed and disposed before SetSerial runs again, so a forced
                    // reconnect always takes the full setup path. The Disconnect result is merged
                    // so a close error still appears in the returned result.
                    result = ResultInfo.Add(result, this.Disconnect());
                    this.Dispose();
                    needSetup = true;
                }
                else
                    needOpen = !this._rs485.IsOpen;
                if (needSetup)
                {
                    // The boolean returned by SetSerial alone decides success. The
                    // ComPortConnected message is added before that is known, but when serialOk is
                    // false the method returns a new CantConnect result instead, which drops the
                    // message.
                    serialOk = this._rs485.SetSerial(portName, baudRate);
                    needOpen = !this._rs485.IsOpen;
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortConnected, new string[1]
                    {
            this._rs485.PortName
                    }, true));
                }
                // Open runs only when the link reports closed. A successful Open clears any
                // pending retry, so the 30-second silence rule applies again. An Open that throws
                // ends in the catch block below, which schedules a retry.
                if (needOpen)
                {
                    this._rs485.Open();
                    this._retryAfter = DateTime.MaxValue;
                }
                if (serialOk)
                    return result;
                // Setup failed without an exception. The retry becomes due one minute from now, so
                // an OpenPort call after that takes the teardown path again.
                this._retryAfter = DateTime.UtcNow.AddMinutes(1.0);
                LED.SetState(LEDState.Red);
                return new ResultInfo(SystemMessageId.CantConnect, new string[1]
                {
          this._rs485.PortName
                }, true);
            }
            catch (Exception ex)
            {
                // The same one-minute retry and red LED as a failed SetSerial. Any result gathered
                // earlier, such as a Disconnect message, is replaced by CantConnect.
                this._retryAfter = DateTime.UtcNow.AddMinutes(1.0);
                LogMfc.Debug("ComTask.CheckRefresh  Can't open port " + portName + " - " + ex.Message);
                result = new ResultInfo(SystemMessageId.CantConnect, new string[1]
                {
          this._rs485.PortName
                }, true);
                LED.SetState(LEDState.Red);
            }
            return result;
        }

        /// <summary>
        /// Thin wrappers that bind ModulIO calls to this link. They reorder the arguments, because
        /// ModulIO expects the out parameters before the timeout.
        /// </summary>
        private ResultInfo AskType(ulong address, int timeout, out int modulType)
        {
            return ModulIO.AskType(this._rs485, address, out modulType, timeout);
        }

        /// <summary>
        /// Uses the static NormalTimeout instead of a timeout from the caller.
        /// </summary>
        private ResultInfo AskFirmware(ulong address, out string firmware, out string fullFirmware)
        {
            return ModulIO.AskFirmware(this._rs485, address, out firmware, out fullFirmware, FutusRS485ComPort.NormalTimeout);
        }

        private ResultInfo AskFirmware(ulong address, out string firmware, out string fullFirmware, int timeout)
        {
            return ModulIO.AskFirmware(this._rs485, address, out firmware, out fullFirmware, timeout);
        }

        private ResultInfo SearchModul(out ulong address, out int modulType, int timeout)
        {
            return ModulIO.SearchModul(this._rs485, out address, out modulType, timeout);
        }

        public ResultInfo Connect()
        {
            return this.Connect(this.ConnectInfo);
        }

        /// <summary>
        /// Stores the interface, the COM name, the baud rate and whether a name was found, then
        /// lets CanConnect open the link. It returns CanConnect's result, ComPortMissing when no
        /// name was configured, or an exception result.
        /// </summary>
        public ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            this._connectInfo = oConnectInfo;
            ResultInfo result = null;
            try
            {
                string stringSetting = oConnectInfo.GetStringSetting(InterfaceSettingIndex.COM);
                int num = 9600;
                // The baud rate stays 9600 unless the settings dictionary contains key 3. In that
                // case the BaudRate setting is read, with int.MinValue given as its fallback.
                if (oConnectInfo.Settings.ContainsKey((byte)3))
                    num = oConnectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, int.MinValue);
                this._comPortName = stringSetting;
                this._baudRate = num;
                // A null or empty COM name leaves result null. The check below turns that into
                // ComPortMissing, and the link is not opened.
                this._comPortFound = !this._comPortName.IsNullOrEmpty();
                // CanConnect reads the COM name and baud rate again from the same settings and
                // opens the link with those values.
                if (this._comPortFound)
                    result = this.CanConnect(oConnectInfo);
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "Connect " + this._comPortName
                }));
            }
            if (result == null)
                result = new ResultInfo(SystemMessageId.ComPortMissing, new string[1]
                {
          "Connect"
                }, true);
            return result;
        }

        /// <summary>
        /// True only while the link exists and reports itself open. It says nothing about whether
        /// any module answers.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this._rs485 != null && this._rs485.IsOpen;
            }
        }

        /// <summary>
        /// Returns OK at once while the link is open. Otherwise it reopens the link with the name
        /// and baud rate stored by Connect. If Connect never found a name, it returns
        /// ComPortMissing carrying the empty stored name.
        /// </summary>
        public ResultInfo ReConnect()
        {
            ResultInfo result = null;
            try
            {
                if (this.IsConnected)
                    return ResultInfo.OK;
                if (this._comPortFound)
                    result = this.OpenPort(this._comPortName);
                else
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[1]
                    {
            this._comPortName
                    }, true);
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "ReConnect " + this._comPortName
                }));
            }
            return result;
        }

        /// <summary>
        /// Closes the link only if it is open, and reports ComPortDisconnected with the link's port
        /// name. It leaves _retryAfter unchanged, so the next OpenPort applies the same timing
        /// rules as before.
        /// </summary>
        public ResultInfo Disconnect()
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                if (this._rs485.IsOpen)
                {
                    this._rs485.Close();
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortDisconnected, new string[1]
                    {
            this._rs485.PortName
                    }));
                }
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "Disconnect " + this._comPortName
                }));
            }
            return result;
        }

        /// <summary>
        /// Exceptions from the link's Dispose are logged with the stored port name and not
        /// rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._rs485.Dispose();
            }
            catch (Exception ex)
            {
                LogMfc.Debug("Error on Disposing RS485 Instance (" + this._comPortName + "): " + ex.Message);
            }
        }

        /// <summary>
        /// Returns OK in every case; the schema argument is not read.
        /// </summary>
        public ResultInfo Initialize(SchemaMfc schema)
        {
            try
            {
                return ResultInfo.OK;
            }
            catch (Exception)
            {
                return ResultInfo.OK;
            }
        }

        /// <summary>
        /// Both address commands go straight to ModulIO on this link. Only an exception changes the
        /// result, into one tagged with the command name and the port.
        /// </summary>
        public ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                result = ModulIO.ChangeAddress(this._rs485, iOldAddress, iNewAddress);
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "ChangeAddress " + this._comPortName
                }));
            }
            return result;
        }

        public ResultInfo ResetModul(ulong iAddress)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                result = ModulIO.ResetModul(this._rs485, iAddress);
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "ResetModul " + this._comPortName
                }));
            }
            return result;
        }

        /// <summary>
        /// Prepares a module in three steps. Each port first fetches its fixed module address. A
        /// type 11 module has both PID controllers stopped. Types 71, 72, 16 and 17, and type 12
        /// with firmware above 7, get the frequency from their settings. Outcomes of the last two
        /// steps go out as messages through MsgMfc, so the returned result is OK unless an
        /// exception occurred.
        /// </summary>
        public ResultInfo InitializeModul(AnyModulMfc modul)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                // Port entries are cast to BasicPortBaseMfc and null entries are skipped. An entry
                // of another type throws InvalidCastException, which ends in the catch block, and
                // the PID and frequency steps are then skipped.
                for (int index = 0; index < modul.PortListMfc.Count; ++index)
                {
                    BasicPortBaseMfc portListMfc = (BasicPortBaseMfc)modul.PortListMfc.Values[index];
                    if (portListMfc != null)
                        portListMfc.GetFixedModulAddress();
                }
                // For each PID the closed-link test comes first, so StopPid is not called on a
                // closed link and that PID is reported as InitializePortError. If StopPid runs and
                // its result must stop, the error is also reported; otherwise InitializePort is
                // reported. PID1 and PID2 are handled independently.
                if (modul.ModulType == 11)
                {
                    if (!this.Rs485Instance.IsOpen || ModulIO.StopPid(this._rs485, modul.Address, ModulIO.PidID.PID1, false).MustStop)
                        MsgMfc.SendMessage((object)modul, SystemMessageId.InitializePortError, new string[1]
                        {
                "PID1"
                        }, true);
                    else
                        MsgMfc.SendMessage((object)modul, SystemMessageId.InitializePort, new string[1]
                        {
                "PID1"
                        });
                    if (!this.Rs485Instance.IsOpen || ModulIO.StopPid(this._rs485, modul.Address, ModulIO.PidID.PID2, false).MustStop)
                        MsgMfc.SendMessage((object)modul, SystemMessageId.InitializePortError, new string[1]
                        {
                "PID2"
                        }, true);
                    else
                        MsgMfc.SendMessage((object)modul, SystemMessageId.InitializePort, new string[1]
                        {
                "PID2"
                        });
                }
                // The firmware condition applies only to type 12. Example: a type 12 module with
                // FirmwareID 7 is skipped, while FirmwareID 8 gets the frequency. A type 71 module
                // is handled at any firmware level.
                if (modul.ModulType == 71 || modul.ModulType == 72 || modul.ModulType == 16 || modul.ModulType == 17 || modul.ModulType == 12 && modul.FirmwareID > 7)
                {
                    // A closed link and a missing frequency setting, key 0, both produce the same
                    // InitializePortError message, and no frequency command is sent in either
                    // case.
                    if (this.Rs485Instance.IsOpen && modul.Settings.ContainsKey((Lorralor.Assemble.Model.Modules.CustomSettingsType)(byte)0))
                    {
                        // The setting value is converted with Convert.ToInt32. A value that cannot
                        // be converted throws, and the catch block records the exception.
                        int num = Convert.ToInt32(modul.Settings[(Lorralor.Assemble.Model.Modules.CustomSettingsType)(byte)0]);
                        if (ModulIO.SetFrequence(this._rs485, modul.Address, num, false).MustStop)
                            MsgMfc.SendMessage((object)modul, SystemMessageId.InitializePortError, new string[1]
                            {
                  "Frequenzeinstellung des Moduls"
                            }, true);
                        else
                            MsgMfc.SendMessage((object)modul, SystemMessageId.InitializePort, new string[1]
                            {
                  "Frequenzeinstellung des Moduls"
                            });
                    }
                    else
                        MsgMfc.SendMessage((object)modul, SystemMessageId.InitializePortError, new string[1]
                        {
                "Frequenzeinstellung des Moduls"
                        }, true);
                }
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "InitializeModul " + this._comPortName
                }));
            }
            return result;
        }

        /// <summary>
        /// Returns OK; nothing is sent to the module.
        /// </summary>
        public ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Opens the link straight from the given settings, using the same COM name and baud rules
        /// as Connect. A null interface yields CantConnect with the text "missing connect info".
        /// </summary>
        public ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                if (oConnectInfo != null)
                {
                    string stringSetting = oConnectInfo.GetStringSetting(InterfaceSettingIndex.COM);
                    int num = 9600;
                    if (oConnectInfo.Settings.ContainsKey((byte)3))
                        num = oConnectInfo.GetIntSetting(InterfaceSettingIndex.BaudRate, int.MinValue);
                    // Unlike Connect, this does not store the name or baud rate, so a later
                    // ReConnect still uses whatever Connect saved.
                    result = this.OpenPort(stringSetting, num);
                }
                else
                    result = new ResultInfo(SystemMessageId.CantConnect, new string[1]
                    {
            "missing connect info"
                    }, true);
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "Can't reach " + oConnectInfo.DetailName
                }));
            }
            return result;
        }

        /// <summary>
        /// The out values are set to 0 and empty strings first, so callers receive those whenever a
        /// step fails. The firmware is asked only if the type query allows continuing, and both
        /// results are merged.
        /// </summary>
        public ResultInfo GetModulType(int timeout, ulong iModulAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            iFutusType = 0;
            strFirmware = string.Empty;
            strFullFirmware = string.Empty;
            ResultInfo result = null;
            try
            {
                result = this.AskType(iModulAddress, timeout, out iFutusType);
                if (result.CanContinue)
                    result = ResultInfo.Add(result, this.AskFirmware(iModulAddress, out strFirmware, out strFullFirmware, timeout));
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "GetModulType " + this._comPortName
                }));
            }
            return result;
        }

        /// <summary>
        /// Searches the bus for any module, then asks the firmware at the address it found, using
        /// the same timeout. The out values start at 0 and empty so a failed search leaves them
        /// defined.
        /// </summary>
        public ResultInfo GetFirstModulType(int timeout, out ulong address, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            address = 0UL;
            iFutusType = 0;
            strFirmware = string.Empty;
            strFullFirmware = string.Empty;
            ResultInfo result = null;
            try
            {
                result = this.SearchModul(out address, out iFutusType, timeout);
                if (result.CanContinue)
                    result = ResultInfo.Add(result, this.AskFirmware(address, out strFirmware, out strFullFirmware, timeout));
            }
            catch (TimeoutException)
            {
                // A TimeoutException becomes ComPortTimeout with the timeout in milliseconds and
                // "no module found". Example: a timeout of 500 gives "500ms". Other exceptions
                // become an exception result tagged "GetModulType".
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortTimeout, new string[2]
                {
                  timeout.ToString() + "ms",
                  "no module found"
                }));
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
                  "GetModulType"
                }));
            }
            return result;
        }

        /// <summary>
        /// Writes a port's configuration. CPU PID ports always get their channel codes and all PID
        /// values. Other ports first have the module's configuration read back, and a new code is
        /// written only if it differs from the requested ConfigType or the read failed. An input
        /// port whose configuration already matches gets a zero value written instead.
        /// </summary>
        public ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[1]
                    {
            "Port "
                    }, true);
                }
                else
                {
                    // A PID port at MAddress 6 uses channels 1, 2 and 6, and a CpuPID010V port
                    // there also uses channel 8. MAddress 7 uses channels 3, 4 and 7. valveChannel
                    // is assigned only on the MAddress 6 path. Any other MAddress returns
                    // AddressOutOfRange before anything is written.
                    if (port.PortType == PortTypes.CpuPID || port.PortType == PortTypes.CpuPID010V)
                    {
                        ResultInfo pidResult = ResultInfo.OK;
                        ushort valveChannel = 0;
                        ushort tempChannel;
                        ushort flowChannel;
                        ushort outputChannel;
                        if (port.MAddress == 6)
                        {
                            tempChannel = 1;
                            flowChannel = 2;
                            outputChannel = 6;
                            if (port.PortType == PortTypes.CpuPID010V)
                                valveChannel = 8;
                        }
                        else
                        {
                            if (port.MAddress != 7)
                            {
                                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[1]
                                {
                                  "Die Schalterkonfiguration konnte nicht zugeordnet werden."
                                });
                            }
                            tempChannel = 3;
                            flowChannel = 4;
                            outputChannel = 7;
                        }
                        // ConfigType picks one code for the temperature channel and one for the
                        // output channel. Example: ConfigType 3 at MAddress 7 writes code 34 on
                        // channel 3, then 16/34 on channel 7. For a ConfigType outside 1 to 4,
                        // neither is written, but the flow channel, the valve channel and the PID
                        // values below are still sent.
                        switch (port.ConfigType)
                        {
                            case 1:
                                if (Trace)
                                    MsgMfc.SendTraceMessage((object)port, "Set Config Stellgroesse - Intern Aktiv");
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 34, tempChannel));
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 16, 33, outputChannel));
                                break;
                            case 2:
                                if (Trace)
                                    MsgMfc.SendTraceMessage((object)port, "Set Config Stellgroesse - Extern Aktiv");
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 33, tempChannel));
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 16, 33, outputChannel));
                                break;
                            case 3:
                                if (Trace)
                                    MsgMfc.SendTraceMessage((object)port, "Set Config Stellgroesse - Intern kalibriert");
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 34, tempChannel));
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 16, 34, outputChannel));
                                break;
                            case 4:
                                if (Trace)
                                    MsgMfc.SendTraceMessage((object)port, "Set Config Stellgroesse - Intern zwischenwert");
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 33, tempChannel));
                                pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 16, 34, outputChannel));
                                break;
                        }
                        // The flow channel always gets code 36, whatever the ConfigType. The valve
                        // channel is configured only for CpuPID010V ports.
                        pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 36, flowChannel));
                        if (port.PortType == PortTypes.CpuPID010V)
                        {
                            pidResult = ResultInfo.Add(pidResult, PortIO.SetConfiguration(this._rs485, port, 32, valveChannel));
                        }
                        // PinFreigabe is set to the opposite of FreigabeInt, so SetPidValues
                        // always sees the two differ and sends the Freigabe command on every
                        // configuration pass.
                        CpuPIDPortMfc cpuPidPortMfc = (CpuPIDPortMfc)port;
                        bool flag = !cpuPidPortMfc.FreigabeInt;
                        cpuPidPortMfc.PinFreigabe = flag;
                        // SetPidValues may stop the controller and return early, for example when
                        // no temperature value is set. Its result is merged with the results of
                        // the channel writes.
                        pidResult = ResultInfo.Add(pidResult, this.SetPidValues(port));
                        return pidResult;
                    }
                    else
                    {
                        // ConfigType is saved because GetPortConfig overwrites it with what the
                        // module reports. Example: the request is 3 and the module reports 128,
                        // which maps back to 3; nothing is rewritten. If the module reports 112,
                        // it maps to 1, differs from 3, and ConfigType is restored to 3 before
                        // code 128 is written.
                        ResultInfo result = ResultInfo.OK;
                        byte configType = port.ConfigType;
                        ResultInfo configResult = this.GetPortConfig(port);
                        if (configType != port.ConfigType || configResult.MustStop)
                        {
                            // Restores the requested type before the port-type switches below,
                            // which read port.ConfigType to choose the code.
                            port.ConfigType = configType;
                            // These codes are the inverse of GetPortConfig's analog table, so a
                            // value written here reads back as the same ConfigType. A ConfigType
                            // outside 1 to 7 writes nothing and leaves result OK.
                            if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                            {
                                switch (port.ConfigType)
                                {
                                    case 1:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Analog 010V");
                                        result = PortIO.SetConfiguration(this._rs485, port, 112);
                                        break;
                                    case 2:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Analog Out 010V");
                                        result = PortIO.SetConfiguration(this._rs485, port, 32);
                                        break;
                                    case 3:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Analog 420mA");
                                        result = PortIO.SetConfiguration(this._rs485, port, 128);
                                        break;
                                    case 4:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Analog Impuls");
                                        result = PortIO.SetConfiguration(this._rs485, port, 36);
                                        break;
                                    case 5:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Analog Impuls Reset");
                                        result = PortIO.SetConfiguration(this._rs485, port, 37);
                                        break;
                                    case 6:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Analog PWM");
                                        result = PortIO.SetConfiguration(this._rs485, port, 144);
                                        break;
                                    case 7:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Analog PWM Out");
                                        result = PortIO.SetConfiguration(this._rs485, port, 145);
                                        break;
                                }
                            }
                            else if (port.PortType == PortTypes.Temperature || port.PortType == PortTypes.TemperatureCustom || (port.PortType == PortTypes.Impuls || port.PortType == PortTypes.Wmz) || port.PortType == PortTypes.Mixing)
                            {
                                switch (port.ConfigType)
                                {
                                    case 0:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp Digital");
                                        return new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                        {
                        TemperaturePortType.None.ToString()
                                        }, true);
                                    case 1:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp THERM16");
                                        result = PortIO.SetConfiguration(this._rs485, port, 34);
                                        break;
                                    case 2:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp PT1KA");
                                        result = PortIO.SetConfiguration(this._rs485, port, 33);
                                        break;
                                    case 3:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp RADIAT");
                                        result = PortIO.SetConfiguration(this._rs485, port, 35);
                                        break;
                                    case 4:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp STROEMUNG");
                                        result = PortIO.SetConfiguration(this._rs485, port, 36);
                                        break;
                                    case 5:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp IMPULS");
                                        result = PortIO.SetConfiguration(this._rs485, port, 37);
                                        break;
                                    case 6:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config VFD_IL");
                                        result = PortIO.SetConfiguration(this._rs485, port, 39);
                                        break;
                                    case 7:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config WIDERSTAND");
                                        result = PortIO.SetConfiguration(this._rs485, port, 40);
                                        break;
                                }
                            }
                            else if (port.PortType == PortTypes.RaumTA)
                            {
                                switch (port.ConfigType)
                                {
                                    case 0:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp Digital");
                                        return new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                        {
                        TemperaturePortType.None.ToString()
                                        }, true);
                                    case 1:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Temp THERM16");
                                        result = PortIO.SetConfiguration(this._rs485, port, 41);
                                        break;
                                }
                            }
                            else if (port.PortType == PortTypes.Phase || port.PortType == PortTypes.TimePhase)
                            {
                                switch (port.ConfigType)
                                {
                                    case 0:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Phase Analog 010V");
                                        result = PortIO.SetConfiguration(this._rs485, port, 16, 33, port.MAddress);
                                        break;
                                    case 1:
                                        if (Trace)
                                            MsgMfc.SendTraceMessage((object)port, "Set Config Phase Relay");
                                        result = PortIO.SetConfiguration(this._rs485, port, 16, 34, port.MAddress);
                                        break;
                                }
                            }
                        }
                        else if (port.Current.IsInput)
                            result = PortIO.SetValue(this._rs485, port, 0.0, 6);
                        // After any successful path, the instance flag is set and PinValue is
                        // reset to 0. A later SetPortValue that is not told to ignore equal values
                        // therefore skips a requested 0 but writes any other value. Input ports
                        // then call their own SetPortValue.
                        if (result.CanContinue)
                        {
                            this._configWritten = true;
                            port.Current.PinValue = (DoubleN)0.0;
                            if (port.Current.IsInput)
                                port.SetPortValue();
                        }
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[1]
                {
          "Set Port Config"
                });
            }
        }

        /// <summary>
        /// Reads the active configuration code from the module and maps it back to port.ConfigType.
        /// Analog, FastDI, temperature-group and RaumTA ports use register 80, and phase ports use
        /// register 96. A code missing from the table adds ComPortCommandError quoting the value
        /// and leaves ConfigType unchanged. CPU PID ports instead have their P, I, D, mode, extra
        /// parameters and temperature loaded.
        /// </summary>
        public ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, true);
                }
                else
                {
                    int configValue;
                    // The analog mapping is 112 to 1, 32 to 2, 128 to 3, 36 to 4, 37 to 5, 144 to
                    // 6 and 145 to 7, which matches what SetPortConfig writes for those types.
                    if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                    {
                        configValue = -1;
                        result = ResultInfo.Add(result, PortIO.GetConfiguration(this._rs485, port, 80, out configValue));
                        switch (configValue)
                        {
                            case 36:
                                port.ConfigType = 4;
                                break;
                            case 37:
                                port.ConfigType = 5;
                                break;
                            case 112:
                                port.ConfigType = 1;
                                break;
                            case 128:
                                port.ConfigType = 3;
                                break;
                            case 32:
                                port.ConfigType = 2;
                                break;
                            case 144:
                                port.ConfigType = 6;
                                break;
                            case 145:
                                port.ConfigType = 7;
                                break;
                            default:
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new string[1]
                                {
                  "Die Anfrage hat den Wert: " + configValue.ToString() + " geliefert."
                                }, true));
                                break;
                        }
                    }
                    else if (port.PortType == PortTypes.Phase || port.PortType == PortTypes.TimePhase)
                    {
                        configValue = -1;
                        result = ResultInfo.Add(result, PortIO.GetConfiguration(this._rs485, port, 96, out configValue));
                        switch (configValue)
                        {
                            case 33:
                                port.ConfigType = 0;
                                break;
                            case 34:
                                port.ConfigType = 1;
                                break;
                            default:
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new string[1]
                                {
                   "Die Anfrage hat den Wert: " + configValue.ToString() + " geliefert."
                                }, true));
                                break;
                        }
                    }
                    else if (port.PortType == PortTypes.Temperature || port.PortType == PortTypes.TemperatureCustom || (port.PortType == PortTypes.Impuls || port.PortType == PortTypes.Wmz) || port.PortType == PortTypes.Mixing)
                    {
                        // Code 32 maps to ConfigType 0, which SetPortConfig refuses to write and
                        // GetPortValue treats as a configuration error. A module reporting 32
                        // therefore leads the next SetPortConfig to try writing the requested code
                        // again.
                        configValue = -1;
                        result = ResultInfo.Add(result, PortIO.GetConfiguration(this._rs485, port, 80, out configValue));
                        switch (configValue)
                        {
                            case 32:
                                port.ConfigType = 0;
                                break;
                            case 33:
                                port.ConfigType = 2;
                                break;
                            case 34:
                                port.ConfigType = 1;
                                break;
                            case 35:
                                port.ConfigType = 3;
                                break;
                            case 36:
                                port.ConfigType = 4;
                                break;
                            case 37:
                                port.ConfigType = 5;
                                break;
                            case 39:
                                port.ConfigType = 6;
                                break;
                            case 40:
                                port.ConfigType = 7;
                                break;
                            default:
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new string[1]
                                {
                  "Die Anfrage hat den Wert: " + configValue.ToString() + " geliefert."
                                }, true));
                                break;
                        }
                    }
                    else if (port.PortType == PortTypes.RaumTA)
                    {
                        configValue = -1;
                        result = ResultInfo.Add(result, PortIO.GetConfiguration(this._rs485, port, 80, out configValue));
                        switch (configValue)
                        {
                            case 32:
                                port.ConfigType = 0;
                                break;
                            case 41:
                                port.ConfigType = 1;
                                break;
                            default:
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new string[1]
                                {
                  "Die Anfrage hat den Wert: " + configValue.ToString() + " geliefert."
                                }, true));
                                break;
                        }
                    }
                     else if (port.PortType == PortTypes.CpuPID || port.PortType == PortTypes.CpuPID010V)
                    {
                        // The PID slot follows the port's MAddress, 6 for PID1 and 7 for PID2,
                        // just as in SetPortConfig and SetPidValues. Any other address returns
                        // AddressOutOfRange without reading anything.
                        ModulIO.PidID pidId;
                        if (port.MAddress == 6)
                            pidId = ModulIO.PidID.PID1;
                        else if (port.MAddress == 7)
                        {
                            pidId = ModulIO.PidID.PID2;
                        }
                        else
                        {
                            return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[1]
                            {
                "Die Schalterkonfiguration konnte nicht zugeordnet werden."
                            });
                        }
                        CpuPIDPortMfc cPid = (CpuPIDPortMfc)port;
                        int val = 0;
                        // Each parameter is read on its own. Its value is stored only if that
                        // single read can continue, while its result is merged into the total
                        // either way, so one failed read does not block the others.
                        ResultInfo statusP = ModulIO.GetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.P, out val, port.Trace);
                        if (statusP.CanContinue)
                            cPid.ParaP.SetValueFromPin((DoubleN)(double)val, port.ReadBeforeWrite);
                        result = ResultInfo.Add(result, statusP);
                        ResultInfo statusI = ModulIO.GetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.I, out val, port.Trace);
                        if (statusI.CanContinue)
                            cPid.ParaI.SetValueFromPin((DoubleN)(double)val, port.ReadBeforeWrite);
                        result = ResultInfo.Add(result, statusI);
                        ResultInfo statusD = ModulIO.GetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.D, out val, port.Trace);
                        if (statusD.CanContinue)
                            cPid.ParaD.SetValueFromPin((DoubleN)(double)val, port.ReadBeforeWrite);
                        result = ResultInfo.Add(result, statusD);
                        ResultInfo statusMode;
                        if ((statusMode = ModulIO.GetPidMode(this._rs485, port.Modul.Address, pidId, out val, port.Trace)).CanContinue)
                            cPid.PinPortMode = (CpuPIDPortModes)val;
                        result = ResultInfo.Add(result, statusMode);
                        CpuPID010VPortMfc pid010vPortMfc = port as CpuPID010VPortMfc;
                        if (pid010vPortMfc != null)
                        {
                            // The interval arrives in tenths and is divided by 10 in integer
                            // arithmetic before the conversion to double. Example: a raw 125
                            // becomes 12.0. SetPidValues multiplies by 10 again, so writing 12
                            // sends 120.
                            ResultInfo status = ModulIO.GetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.Interval, out val, port.Trace);
                            if (status.CanContinue)
                                pid010vPortMfc.Interval.SetValueFromPin((DoubleN)(double)(val / 10), port.ReadBeforeWrite);
                            result = ResultInfo.Add(result, status);
                            ResultInfo statusRuntime = ModulIO.GetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.Runtime, out val, port.Trace);
                            if (statusRuntime.CanContinue)
                                pid010vPortMfc.Runtime.SetValueFromPin((DoubleN)(double)val, port.ReadBeforeWrite);
                            result = ResultInfo.Add(result, statusRuntime);
                        }
                        else if (cPid.Mindestdrehzahl != null)
                        {
                            // A plain PID port reads Mindestdrehzahl only when that connector
                            // exists; a CpuPID010V port reads interval and runtime instead.
                            ResultInfo statusMin = ModulIO.GetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.Mindestdrehzahl, out val, port.Trace);
                            if (statusMin.CanContinue)
                                cPid.Mindestdrehzahl.SetValueFromPin((DoubleN)(double)val, port.ReadBeforeWrite);
                            result = ResultInfo.Add(result, statusMin);
                        }
                        bool freigabe = false;
                        byte nr = 0;
                        // The temperature is stored only if the merged result, including all
                        // earlier reads and this state read, can continue. The out values freigabe
                        // and nr are not used afterwards.
                        if (ResultInfo.Add(result, ModulIO.GetPidState(this._rs485, port.Modul.Address, pidId, out freigabe, out nr, out val, port.Trace)).CanContinue)
                            cPid.Temperatur.SetValueFromPin((DoubleN)(double)val, port.ReadBeforeWrite);
                        result = ResultInfo.Add(result, statusD);
                        return result;
                    }
                    else
                    {
                        // Port types without a configuration register here, such as Relais or
                        // Thermo, get InvalidPortType naming the type.
                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                        {
            port.PortType.ToString()
                        }, true));
                    }
                }
            }
            catch (Exception ex)
            {
                result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                {
          "Get Port Config"
                }));
            }
            return result;
        }

        /// <summary>
        /// Only1Of2 sends mode 41 with the partner's MAddress; every other mode sends 40 with
        /// address 0. On success both ports' PinValue is reset to 0, so their next SetPortValue
        /// compares against 0.
        /// </summary>
        public ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[1]
                    {
            "Connect"
                    }, true);
                }
                else
                {
                    ResultInfo result = null;
                    if (port.CurrentPortMode == KombiPortModes.Only1Of2)
                        result = PortIO.SetKombiMode(this._rs485, port, 41, port.CurrentKombiMAddress);
                    else
                        result = PortIO.SetKombiMode(this._rs485, port, 40, 0);
                    if (result.CanContinue)
                    {
                        port.Current.PinValue = (DoubleN)0.0;
                        if (port.KombiPort != null)
                            port.KombiPort.Current.PinValue = (DoubleN)0.0;
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[1]
                {
          "Set Port Mode"
                });
            }
        }

        /// <summary>
        /// Reads the combination mode and partner address, then translates the partner address into
        /// this model's MAddress numbering. Examples: on a type 71 module with FirmwareID 0, a
        /// partner of 2 becomes 26. With FirmwareID 1, 2 becomes 14 and 5 stays 5. On type 72, 2
        /// becomes 14. A partner of 0 is never shifted.
        /// </summary>
        public ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[1]
                    {
            "Connect"
                    }, true);
                }
                else
                {
                    int mode;
                    int kombiAddress;
                    ResultInfo info = PortIO.GetKombiMode(this._rs485, port, out mode, out kombiAddress);
                    if (info.CanContinue)
                    {
                        if (port.Modul.ModulType == 71 && kombiAddress > 0)
                        {
                            if (port.Modul.FirmwareID < 1)
                                kombiAddress = kombiAddress + 24;
                            else if (kombiAddress < 3)
                                kombiAddress = kombiAddress + 12;
                        }
                        if (port.Modul.ModulType == 72 && kombiAddress > 0)
                            kombiAddress = kombiAddress + 12;
                        // The found port is cast to KombiPortBaseMfc. A null result is skipped,
                        // and a port of another type throws an exception that the catch block
                        // returns as a result.
                        KombiPortBaseMfc kombiPortBaseMfc = (KombiPortBaseMfc)port.Modul.FindMAddress(kombiAddress);
                        if (kombiPortBaseMfc != null)
                        {
                            // Only a partner different from the recorded one changes state. The
                            // mode is cleared, and it becomes Only1Of2 with the new partner only
                            // when the module reported mode 41. The same partner leaves both
                            // fields as they were.
                            if ((int)kombiPortBaseMfc.MAddress != (int)port.CurrentKombiMAddress)
                            {
                                port.CurrentPortMode = KombiPortModes.Clear;
                                if (mode == 41)
                                {
                                    if (Trace)
                                        MsgMfc.SendTraceMessage((object)kombiPortBaseMfc, "RS485.GetPortMode MAddress=" + port.Modul.Address.ToString() + " determined Port=" + port.MAddress.ToString());
                                    port.CurrentKombiMAddress = kombiPortBaseMfc.MAddress;
                                    port.CurrentPortMode = KombiPortModes.Only1Of2;
                                }
                            }
                        }
                    }
                    return info;
                }
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[1]
                {
          "Get Port Mode"
                });
            }
        }

        /// <summary>
        /// Writes port.Current. The two-argument overload receives the connector but reads and
        /// writes port.Current for the value.
        /// </summary>
        public ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return this.SetPortValue(port, port.Current);
        }

        public ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[1]
                    {
            "Connect"
                    }, true);
                }
                else
                {
                    ResultInfo readResult = null;
                    // With ReadBeforeWrite, the module value is read first, so PinValue reflects
                    // the module. A failed read is only reported through MsgMfc, and the write
                    // still goes ahead.
                    if (port.ReadBeforeWrite)
                    {
                        readResult = this.GetPortValue(port);
                        if (!readResult.CanContinue)
                            MsgMfc.SendResult((object)port, readResult);
                    }
                    // A missing value falls back to the connector's Min, so later comparisons and
                    // writes always have a number.
                    DoubleN value = port.Current.Value;
                    if (!value.HasValue)
                        value = (DoubleN)port.Current.Min;
                    if (port.PortType == PortTypes.Phase || port.PortType == PortTypes.TimePhase)
                    {
                        // Unless IgnoreSameValue is set, a value equal to the last written
                        // PinValue returns OK without sending. PinValue changes only after a write
                        // that can continue.
                        if (!port.IgnoreSameValue && value == port.Current.PinValue)
                            return ResultInfo.OK;
                        ResultInfo writeResult = PortIO.SetValue(this._rs485, port, value.Value, 6);
                        if (writeResult.CanContinue)
                            port.Current.PinValue = value;
                        if (port.Trace)
                            port.SendCurrentPortValueMessage(value.ToString());
                        return writeResult;
                    }
                    else if (port.PortType == PortTypes.Relais || port.PortType == PortTypes.TimeRelais)
                    {
                        if (!port.IgnoreSameValue && value == port.Current.PinValue)
                            return ResultInfo.OK;
                        // Relais ports send only 0 or 100: Min sends 0 and any other value sends
                        // 100. Example: with Min 0 and Max 1, value 1 sends 100. PinValue keeps
                        // the logical value 1, not 100.
                        ResultInfo writeResult = value != (DoubleN)port.Current.Min ? PortIO.SetValue(this._rs485, port, 100.0, 6) : PortIO.SetValue(this._rs485, port, 0.0, 6);
                        if (writeResult.CanContinue)
                            port.Current.PinValue = value;
                        if (port.Trace)
                            port.SendCurrentPortValueMessage(value.ToString());
                        return writeResult;
                    }
                    else
                    {
                        if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                        {
                            if (!port.IgnoreSameValue && value == port.Current.PinValue)
                                return ResultInfo.OK;
                            ResultInfo result;
                            switch (port.ConfigType)
                            {
                                case 2:
                                    // Once any configuration has been written, a ConfigType 2
                                    // value above Max is replaced by Min before it is sent.
                                    // Example: with Min 0 and Max 10, a request of 12 writes 0,
                                    // and PinValue records 0.
                                    if (this._configWritten && value.HasValue && value.Value > port.Current.Max)
                                        value = (DoubleN)port.Current.Min;
                                    result = PortIO.SetValueAnalog(this._rs485, port, value.Value, 6);
                                    if (result.CanContinue)
                                        port.Current.PinValue = value;
                                    if (port.Trace)
                                        port.SendCurrentPortValueMessage(value.ToString());
                                    return result;
                                case 7:
                                    result = PortIO.SetValue(this._rs485, port, value.Value, 6);
                                    if (result.CanContinue)
                                        port.Current.PinValue = value;
                                    if (port.Trace)
                                        port.SendCurrentPortValueMessage(value.ToString());
                                    return result;
                                // Only analog ConfigTypes 2 and 7 are writable; any other returns
                                // InvalidPortType naming the ConfigType.
                                default:
                                    return new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                    {
                    port.ConfigType.ToString()
                                    });
                            }
                        }
                        // PID ports skip the equal-value check, because SetPidValues compares each
                        // parameter on its own.
                        if (port.PortType == PortTypes.CpuPID || port.PortType == PortTypes.CpuPID010V)
                        {
                            return this.SetPidValues(port);
                        }
                        else
                        {
                            return new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                            {
              port.PortType.ToString()
                            }, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[1]
                {
          "Set Port Value"
                });
            }
        }

        /// <summary>
        /// Pushes a PID port's settings to its slot and then starts it. Without a temperature
        /// value, or while FreigabeExt is false, the slot is stopped and nothing else is sent. P,
        /// I, D, interval and runtime go out only when set and different from their PinValue. Mode
        /// always goes out, Freigabe only when it changed. A step whose result must stop ends the
        /// sequence before StartPID.
        /// </summary>
        private ResultInfo SetPidValues(BasicPortBaseMfc port)
        {
            ModulIO.PidID pidId;
            if (port.MAddress == 6)
                pidId = ModulIO.PidID.PID1;
            else if (port.MAddress == 7)
            {
                pidId = ModulIO.PidID.PID2;
            }
            else
            {
                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[1]
                {
          "Die Schalterkonfiguration konnte nicht zugeordnet werden."
                });
            }
            ResultInfo total = ResultInfo.OK;
            CpuPIDPortMfc cpuPidPortMfc = (CpuPIDPortMfc)port;
            if (!cpuPidPortMfc.Temperatur.Value.HasValue || !cpuPidPortMfc.FreigabeExt)
                return ModulIO.StopPid(this._rs485, port.Modul.Address, pidId, cpuPidPortMfc.Trace);
            CpuPID010VPortMfc pid010vPortMfc = port as CpuPID010VPortMfc;
            // startMode is 100 for CpuPID010V ports and 0 otherwise, plus 50 when P is negative. P
            // itself is sent as its absolute value. Example: a CpuPID010V port with P of -20 sends
            // P 20, then StartPID with mode 150.
            int startMode = 0;
            if (pid010vPortMfc != null)
                startMode = 100;
            double paraP = 0.0;
            if (cpuPidPortMfc.ParaP.Value.HasValue)
            {
                paraP = cpuPidPortMfc.ParaP.Value.Value;
                if (paraP < 0.0)
                {
                    startMode = startMode + 50;
                    paraP = -paraP;
                }
            }
            // ParaP.PinValue holds the absolute value that was sent, so comparing it against paraP
            // rather than ParaP.Value avoids resending a negative P on every call.
            if (cpuPidPortMfc.ParaP.Value.HasValue && cpuPidPortMfc.ParaP.PinValue != (DoubleN)paraP)
            {
                ResultInfo result = ModulIO.SetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.P, (int)paraP, cpuPidPortMfc.Trace);
                if (result.CanContinue)
                    cpuPidPortMfc.ParaP.PinValue = (DoubleN)paraP;
                total = ResultInfo.Add(total, result);
                if (total.MustStop)
                    return total;
            }
            if (cpuPidPortMfc.ParaI.Value.HasValue && cpuPidPortMfc.ParaI.PinValue != cpuPidPortMfc.ParaI.Value)
            {
                ResultInfo result = ModulIO.SetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.I, (int)cpuPidPortMfc.ParaI.Value.Value, cpuPidPortMfc.Trace);
                if (result.CanContinue)
                    cpuPidPortMfc.ParaI.PinValue = cpuPidPortMfc.ParaI.Value;
                total = ResultInfo.Add(total, result);
                if (total.MustStop)
                    return total;
            }
            if (cpuPidPortMfc.ParaD.Value.HasValue && cpuPidPortMfc.ParaD.PinValue != cpuPidPortMfc.ParaD.Value)
            {
                ResultInfo result = ModulIO.SetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.D, (int)cpuPidPortMfc.ParaD.Value.Value, cpuPidPortMfc.Trace);
                if (result.CanContinue)
                    cpuPidPortMfc.ParaD.PinValue = cpuPidPortMfc.ParaD.Value;
                total = ResultInfo.Add(total, result);
                if (total.MustStop)
                    return total;
            }
            ResultInfo modeResult;
            // The mode is sent on every call without comparing against PinPortMode, and a failed
            // mode write does not end the sequence early.
            if ((modeResult = ModulIO.SetPidMode(this._rs485, port.Modul.Address, pidId, (byte)cpuPidPortMfc.CurrentPortMode, cpuPidPortMfc.Trace)).CanContinue)
                cpuPidPortMfc.PinPortMode = cpuPidPortMfc.CurrentPortMode;
            total = ResultInfo.Add(total, modeResult);
            if (pid010vPortMfc != null)
            {
                if (pid010vPortMfc.Interval.Value.HasValue && pid010vPortMfc.Interval.PinValue != pid010vPortMfc.Interval.Value)
                {
                    // The interval is truncated to an int before being multiplied by 10. Example:
                    // 12.7 becomes 12, then 120 is sent.
                    ResultInfo result = ModulIO.SetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.Interval, (int)pid010vPortMfc.Interval.Value.Value * 10, pid010vPortMfc.Trace);
                    if (result.CanContinue)
                        pid010vPortMfc.Interval.PinValue = pid010vPortMfc.Interval.Value;
                    total = ResultInfo.Add(total, result);
                    if (total.MustStop)
                        return total;
                }
                if (pid010vPortMfc.Runtime.Value.HasValue && pid010vPortMfc.Runtime.PinValue != pid010vPortMfc.Runtime.Value)
                {
                    ResultInfo result = ModulIO.SetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.Runtime, (int)pid010vPortMfc.Runtime.Value.Value, pid010vPortMfc.Trace);
                    if (result.CanContinue)
                        pid010vPortMfc.Runtime.PinValue = pid010vPortMfc.Runtime.Value;
                    total = ResultInfo.Add(total, result);
                    if (total.MustStop)
                        return total;
                }
            }
            else if (cpuPidPortMfc.Mindestdrehzahl != null && cpuPidPortMfc.Mindestdrehzahl.Value.HasValue)
            {
                // Mindestdrehzahl is sent whenever it has a value, with no PinValue comparison,
                // and only for PID ports that are not CpuPID010V.
                ResultInfo result = ModulIO.SetPidPar(this._rs485, port.Modul.Address, pidId, ModulIO.PidPar.Mindestdrehzahl, (int)cpuPidPortMfc.Mindestdrehzahl.Value.Value, cpuPidPortMfc.Trace);
                if (result.CanContinue)
                    cpuPidPortMfc.Mindestdrehzahl.PinValue = cpuPidPortMfc.Mindestdrehzahl.Value;
                total = ResultInfo.Add(total, result);
                if (total.MustStop)
                    return total;
            }
            if (cpuPidPortMfc.FreigabeInt != cpuPidPortMfc.PinFreigabe)
            {
                ResultInfo result = ModulIO.SetPidFreigabe(this._rs485, port.Modul.Address, pidId, cpuPidPortMfc.FreigabeInt, cpuPidPortMfc.Trace);
                if (result.CanContinue)
                    cpuPidPortMfc.PinFreigabe = cpuPidPortMfc.FreigabeInt;
                total = ResultInfo.Add(total, result);
                if (total.MustStop)
                    return total;
            }
            // The start setpoint is the temperature truncated to an int; for example, 21.7 starts
            // the controller at 21. The StartPID result is merged even after earlier non-stopping
            // errors.
            return ResultInfo.Add(total, ModulIO.StartPID(this._rs485, port.Modul.Address, pidId, (int)cpuPidPortMfc.Temperatur.Value.Value, startMode, cpuPidPortMfc.Trace));
        }

        /// <summary>
        /// Turns a raw input reading into the connector value. A result that must stop marks a
        /// communication error. The sentinels -272 and -273 mark a missing sensor and a missing
        /// input result. Calibration is then added, values just outside the range are clamped to
        /// Min or Max, and values beyond the port's tolerance are marked out of range. All null
        /// markings go through the two-step SetNullValue.
        /// </summary>
        private ResultInfo ApplyInputValue(PortConnector connector, double value, ResultInfo result, bool readBeforeWrite, DoubleN calibration)
        {
            if (result.MustStop)
            {
                SetNullValue(connector, NullReasons.CommunicationError, readBeforeWrite);
                return result;
            }
            else
            {
                // The sentinels are checked on the raw reading, before calibration. The message is
                // added only when the reason changes, so repeated polls with an unplugged sensor
                // do not repeat it.
                if (value == -272.0)
                {
                    if (connector.NullReason != NullReasons.NoInputSensor)
                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.SensorNotConnected, true));
                    SetNullValue(connector, NullReasons.NoInputSensor, readBeforeWrite);
                }
                else if (value == -273.0)
                {
                    if (connector.NullReason != NullReasons.NoInputResult)
                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.InputNotConnected, true));
                    SetNullValue(connector, NullReasons.NoInputResult, readBeforeWrite);
                }
                else
                {
                    // Calibration is added before the range test, so it can move a value into or
                    // out of range. Example: a raw 99 with calibration +2 becomes 101, and with
                    // Max 100 that is clamped to 100.
                    if (calibration != (DoubleN)(DummyClass)null && calibration.HasValue)
                        value = value + calibration.Value;
                    if (value < connector.Min || value > connector.Max)
                    {
                        // Tolerances widen the accepted band only for clamping. Example: with Min
                        // 0, Max 100 and an upward tolerance of 5, 103 is stored as 100, while 106
                        // is marked OutOfRange and reported.
                        if (value < connector.Min - connector.Port.OutOfRangeToleranceDown || value > connector.Max + connector.Port.OutOfRangeToleranceUp)
                        {
                            SetNullValue(connector, NullReasons.OutOfRange, readBeforeWrite);
                            result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[2]
                            {
                value.ToString(),
                connector.Port.GetModulInfo()
                            }, true));
                        }
                        else if (value < connector.Min)
                        {
                            // A clamped value counts as valid, so the pending-null flag is cleared
                            // and a later failure again needs two polls before the value is
                            // nulled.
                            connector.SetNull = false;
                            value = connector.Min;
                            connector.SetValueFromPin((DoubleN)value, readBeforeWrite);
                        }
                        else if (value > connector.Max)
                        {
                            connector.SetNull = false;
                            value = connector.Max;
                            connector.SetValueFromPin((DoubleN)value, readBeforeWrite);
                        }
                    }
                    else
                    {
                        // A valid reading clears SetNull, so the next failure only arms the flag
                        // again instead of nulling the value at once.
                        connector.SetValueFromPin((DoubleN)value, readBeforeWrite);
                        connector.SetNull = false;
                    }

                }

            }
            return result;
        }

        /// <summary>
        /// Nulling takes two consecutive failures. The first call only sets SetNull and keeps the
        /// old value. A second call while the flag is still set writes the reason. A valid reading
        /// in between clears the flag, so one failed poll does not blank the value.
        /// </summary>
        private static void SetNullValue(PortConnector connector, NullReasons reason, bool readBeforeWrite)
        {
            if (connector.SetNull)
                connector.SetValueFromPin((DoubleN)reason, readBeforeWrite);
            else
                connector.SetNull = true;
        }

        /// <summary>
        /// Turns an output readback into the connector value. Unlike inputs, it nulls at once
        /// without the two-step flag. -1 marks NoOutputResult, and any value outside Min and Max is
        /// marked OutOfRange with no tolerance band and no clamping.
        /// </summary>
        private ResultInfo ApplyOutputValue(PortConnector connector, double value, ResultInfo result, bool readBeforeWrite)
        {
            if (result.MustStop)
            {
                connector.SetValueFromPin((DoubleN)NullReasons.CommunicationError, readBeforeWrite);
                return result;
            }
            // The NoOutputResult message is added only on the change into that state. The
            // OutOfRange case below reports on every poll.
            if (value == -1.0)
            {
                if (connector.NullReason != NullReasons.NoOutputResult)
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.OutputNotConnected, true));
                connector.SetValueFromPin((DoubleN)NullReasons.NoOutputResult, readBeforeWrite);
            }
            else if (value < connector.Min || value > connector.Max)
            {
                connector.SetValueFromPin((DoubleN)NullReasons.OutOfRange, readBeforeWrite);
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[2]
                {
          value.ToString(),
          connector.Port.GetModulInfo()
                }, true));
            }
            else
                connector.SetValueFromPin((DoubleN)value, readBeforeWrite);
            return result;
        }

        /// <summary>
        /// Reads into port.Current. The two-argument overload receives the connector but reads into
        /// port.Current, or into the port's own extra connectors.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return this.GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Reads one port and stores the value on its connectors, choosing the read command by
        /// PortType and then by ConfigType. A port without a module returns ComPortMissing. Every
        /// branch that reads input values passes them through ApplyInputValue, ApplyOutputValue or
        /// its own sentinel and range checks. Exceptions are merged into the result, and with Trace
        /// on, the final current value is sent as a message.
        /// </summary>
        public ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (port.Modul == null)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[1]
                {
          "Connect"
                }, true);
            }
            else
            {
                ResultInfo result = (ResultInfo)null;
                try
                {
                    double value = 0.0;
                    double total = 0.0;
                    double counter = 0.0;
                    // Temperature, Impuls and Wmz ports share this table. TemperatureCustom and
                    // Mixing are handled further down even though SetPortConfig groups them with
                    // these.
                    if (port.PortType == PortTypes.Temperature || port.PortType == PortTypes.Impuls || port.PortType == PortTypes.Wmz)
                    {
                        switch (port.ConfigType)
                        {
                            case 0:
                                // A configuration error is reported only on the first poll, while
                                // NullReason is not yet ConfigError. Later polls return a null
                                // result and only set the value again.
                                result = port.Current.NullReason != NullReasons.ConfigError ? new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                {
                  TemperaturePortType.None.ToString()
                                }) : (ResultInfo)null;
                                port.Current.SetValueFromPin((DoubleN)NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            case 1:
                            case 2:
                                // ConfigTypes 1 and 2 read a temperature and add the port's
                                // Kalibri value. This needs the port to be a TemperaturePortMfc,
                                // and the cast throws otherwise.
                                result = PortIO.GetValueTemperatur(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, ((TemperaturePortMfc)port).Kalibri.Value);
                                break;
                            case 3:
                                result = PortIO.GetValueStrahlung(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                break;
                            case 4:
                                result = PortIO.GetValueStroemung(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                break;
                            case 5:
                                result = PortIO.GetValueImpuls(this._rs485, port, out value, out counter);
                                ImpulsPortMfc impulsPortMfc = (ImpulsPortMfc)port;
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                // Impulse ports pass the result and the raw counter to CalcTotal. Reset
                                // here sends config 37 again, and Resetted records whether that
                                // write succeeded.
                                impulsPortMfc.CalcTotal(result, counter);
                                // The reset request is recognised when Reset.Value sits exactly at
                                // Reset.Max.
                                if (impulsPortMfc.Reset.Value == (DoubleN)impulsPortMfc.Reset.Max)
                                {
                                    ResultInfo resetResult = PortIO.SetConfiguration(this._rs485, port, 37);
                                    impulsPortMfc.Resetted = resetResult.CanContinue;
                                }
                                break;
                            case 6:
                                result = PortIO.GetValueWiderstand(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                break;
                            case 7:
                                // Wmz reads two counters, the impulse counter into Current with
                                // Total and TotStart, and the flow counter into DFCurrent with
                                // DFTotal and DFTotStart, each scaled by Liter when it is set. A
                                // reading that cannot continue stops the case before its totals
                                // are updated, and a failed first reading also skips the flow
                                // reading.
                                WmzPortMfc wmzPortMfc = (WmzPortMfc)port;
                                result = PortIO.GetValueImpuls(this._rs485, port, out value, out counter);
                                if (wmzPortMfc.Liter.Value.HasValue)
                                {
                                    value = value * wmzPortMfc.Liter.Value.Value;
                                    counter = counter * wmzPortMfc.Liter.Value.Value;
                                }
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                if (!result.CanContinue)
                                    break;
                                // After a reset, the module counter becomes the new total.
                                // Otherwise the total grows by the rise since the previous
                                // counter, or by the whole counter when it fell below the previous
                                // one. Example: Total 500 and TotStart 120 with counter 150 give
                                // 530. A counter of 30 also gives 530. TotStart then holds 30.
                                if (wmzPortMfc.Resetted)
                                {
                                    total = counter;
                                    if (port.Trace)
                                        MsgMfc.SendTraceMessage((object)port, "TotalStart=" + total.ToString(), false);
                                }
                                else
                                {
                                    total = 0.0;
                                    if (wmzPortMfc.Total.Value.HasValue)
                                        total = wmzPortMfc.Total.Value.Value;
                                    if (wmzPortMfc.TotStart.Value.HasValue)
                                    {
                                        if (wmzPortMfc.TotStart.Value.Value > counter)
                                        {
                                            total = total + counter;
                                            if (port.Trace)
                                                MsgMfc.SendTraceMessage((object)port, "Total vorher:" + total.ToString() + " TotalStart vorher:" + wmzPortMfc.TotStart.Value.Value.ToString() + " TotalStart:" + counter.ToString(), false);
                                        }
                                        else
                                        {
                                            total = total + (counter - wmzPortMfc.TotStart.Value.Value);
                                            if (port.Trace)
                                                MsgMfc.SendTraceMessage((object)port, "Total nachher:" + total.ToString() + " TotalStart vorher:" + wmzPortMfc.TotStart.Value.Value.ToString() + " TotalStart:" + counter.ToString(), false);
                                        }
                                    }
                                    else
                                    {
                                        total += counter;
                                        if (port.Trace)
                                        {
                                            string text = "TotalStart undefiniert Total:" + total.ToString() + " TotalStart:" + counter.ToString();
                                            MsgMfc.SendTraceMessage((object)port, text, false);
                                        }
                                    }
                                }
                                wmzPortMfc.Total.SetValueFromPin((DoubleN)total, port.ReadBeforeWrite);
                                wmzPortMfc.TotStart.SetValueFromPin((DoubleN)counter, port.ReadBeforeWrite);
                                result = PortIO.GetValueDurchfluss(this._rs485, port, out value, out counter);
                                if (wmzPortMfc.Liter.Value.HasValue)
                                {
                                    value = value * wmzPortMfc.Liter.Value.Value;
                                    counter = counter * wmzPortMfc.Liter.Value.Value;
                                }
                                result = this.ApplyInputValue(wmzPortMfc.DFCurrent, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                if (!result.CanContinue)
                                    break;
                                // Resetted and Reset are cleared only here, in the second block.
                                // Clearing them after the first block would stop the flow totals
                                // from seeing the reset.
                                if (wmzPortMfc.Resetted)
                                {
                                    wmzPortMfc.Resetted = false;
                                    total = counter;
                                    wmzPortMfc.Reset.Value = (DoubleN)wmzPortMfc.Reset.Min;
                                    if (port.Trace)
                                        MsgMfc.SendTraceMessage((object)port, "DF_TotalStart=" + total.ToString(), false);
                                }
                                else
                                {
                                    total = 0.0;
                                    if (wmzPortMfc.DFTotal.Value.HasValue)
                                        total = wmzPortMfc.DFTotal.Value.Value;
                                    if (wmzPortMfc.DFTotStart.Value.HasValue)
                                    {
                                        if (wmzPortMfc.DFTotStart.Value.Value > counter)
                                        {
                                            total = total + counter;
                                            if (port.Trace)
                                                MsgMfc.SendTraceMessage((object)port, "DF_Total vorher:" + total.ToString() + " TotalStart vorher:" + wmzPortMfc.DFTotStart.Value.Value.ToString() + " TotalStart:" + counter.ToString(), false);
                                        }
                                        else
                                        {
                                            total = total + (counter - wmzPortMfc.DFTotStart.Value.Value);
                                            if (port.Trace)
                                                MsgMfc.SendTraceMessage((object)port, "DF_Total nachher:" + total.ToString() + " TotalStart vorher:" + wmzPortMfc.DFTotStart.Value.Value.ToString() + " TotalStart:" + counter.ToString(), false);
                                        }
                                    }
                                    else
                                    {
                                        total += counter;
                                        if (port.Trace)
                                        {
                                            string text = "DF_TotalStart undefiniert Total:" + total.ToString() + " TotalStart:" + counter.ToString();
                                            MsgMfc.SendTraceMessage((object)port, text, false);
                                        }
                                    }
                                }
                                wmzPortMfc.DFTotal.SetValueFromPin((DoubleN)total, port.ReadBeforeWrite);
                                wmzPortMfc.DFTotStart.SetValueFromPin((DoubleN)counter, port.ReadBeforeWrite);
                                // The Wmz reset sends code 40, and Resetted records whether that
                                // write succeeded. The next poll then restarts both totals from
                                // the module counters.
                                if (wmzPortMfc.Reset.Value == (DoubleN)wmzPortMfc.Reset.Max)
                                {
                                    ResultInfo resetResult = PortIO.SetConfiguration(this._rs485, port, 40);
                                    wmzPortMfc.Resetted = resetResult.CanContinue;
                                }
                                break;
                            default:
                                // Any other ConfigType gets the same first-time-only
                                // InvalidPortType message as ConfigType 0, naming the number.
                                result = port.Current.NullReason != NullReasons.ConfigError ? new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                {
                  port.ConfigType.ToString()
                                }) : (ResultInfo)null;
                                port.Current.SetValueFromPin((DoubleN)NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                        }
                    }
                    else if (port.PortType == PortTypes.TemperatureCustom)
                    {
                        // TemperatureCustom reads a resistance and converts it through the port's
                        // scale list. It has no ConfigType switch and no two-step nulling: a
                        // communication error nulls at once and returns, and the -272 and -273
                        // sentinels set their reasons at once, with a message only on the change.
                        TemperaturePortCustomMfc temperatureCustomMfc = (TemperaturePortCustomMfc)port;
                        result = PortIO.GetValueWiderstand(this._rs485, port, out value);
                        if (result.MustStop)
                        {
                            port.Current.SetValueFromPin((DoubleN)NullReasons.CommunicationError, port.ReadBeforeWrite);
                            return result;
                        }
                        if (value == -272.0)
                        {
                            if (port.Current.NullReason != NullReasons.NoInputSensor)
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.SensorNotConnected, true));
                            port.Current.SetValueFromPin((DoubleN)NullReasons.NoInputSensor, port.ReadBeforeWrite);
                        }
                        else if (value == -273.0)
                        {
                            if (port.Current.NullReason != NullReasons.NoInputResult)
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.InputNotConnected, true));
                            port.Current.SetValueFromPin((DoubleN)NullReasons.NoInputResult, port.ReadBeforeWrite);
                        }
                        else if (temperatureCustomMfc.ScaleList.Count > 1U)
                        {
                            // ConvertLine needs at least two scale points; with fewer, the value
                            // is marked ConversionError. The trace text shows both the scaled and
                            // the raw value.
                            DoubleN scaled = temperatureCustomMfc.ScaleList.ConvertLine(value, port.Current.DecimalPlaces);
                            if (port.Trace)
                                MsgMfc.SendTraceMessage((object)this, "Scalewert=" + scaled.Value.ToString() + " Wert=" + value.ToString() + " nicht umgerechnet.");
                            DoubleN calibration = temperatureCustomMfc.Kalibri.Value;
                            // Kalibri is added after scaling, so it is in the converted unit.
                            // Example: a scaled 20.0 with calibration -0.5 gives 19.5.
                            if (calibration != (DoubleN)(DummyClass)null && calibration.HasValue)
                                scaled += (DoubleN)calibration.Value;
                            // There is no tolerance band here: any scaled value outside Min and
                            // Max is marked OutOfRange and reported on every poll.
                            if (scaled < (DoubleN)port.Current.Min || scaled > (DoubleN)port.Current.Max)
                            {
                                port.Current.SetValueFromPin((DoubleN)NullReasons.OutOfRange, port.ReadBeforeWrite);
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[2]
                                { scaled.ToString(), port.GetModulInfo() }, true));
                            }
                            else
                                port.Current.SetValueFromPin(scaled, port.ReadBeforeWrite);
                        }
                        else
                            port.Current.SetValueFromPin((DoubleN)NullReasons.ConversionError, port.ReadBeforeWrite);
                    }
                    else if (port.PortType == PortTypes.RaumTA)
                    {
                        // RaumTA works only with ConfigType 1. Any other ConfigType is reported on
                        // the change into ConfigError and nulled.
                        if (port.ConfigType == 1)
                        {
                            result = PortIO.GetValueTemperatur(this._rs485, port, out value);
                            if (result.MustStop)
                            {
                                port.Current.SetValueFromPin((DoubleN)NullReasons.CommunicationError, port.ReadBeforeWrite);
                                return result;
                            }
                            RaumTAPortMfc raumTaPortMfc = (RaumTAPortMfc)port;
                            // The reading carries a mode band as well as the temperature. From 0
                            // to 50 it is mode 4 with the value as read, above 50 up to 100 it is
                            // mode 3 minus 50, and above 100 up to 150 it is mode 2 minus 100.
                            // Anything else, sentinels included, is mode 1 with NoInputResult.
                            // Example: 72.5 gives mode 3 and 22.5 before calibration.
                            if (value == -272.0 || value == -273.0 || (value < 0.0 || value > 150.0))
                            {
                                raumTaPortMfc.Modus.SetValueFromPin((DoubleN)1.0, port.ReadBeforeWrite);
                                raumTaPortMfc.Current.SetValueFromPin((DoubleN)NullReasons.NoInputResult, port.ReadBeforeWrite);
                            }
                            else if (value <= 50.0)
                            {
                                raumTaPortMfc.Modus.SetValueFromPin((DoubleN)4.0, port.ReadBeforeWrite);
                                if (raumTaPortMfc.Kalibri.Value.HasValue)
                                    value = value + raumTaPortMfc.Kalibri.Value.Value;
                                raumTaPortMfc.Current.SetValueFromPin((DoubleN)value, port.ReadBeforeWrite);
                            }
                            else if (value <= 100.0)
                            {
                                // Kalibri is added after the band offset is removed, and the
                                // result has no Min or Max check.
                                value = value - 50.0;
                                raumTaPortMfc.Modus.SetValueFromPin((DoubleN)3.0, port.ReadBeforeWrite);
                                if (raumTaPortMfc.Kalibri.Value.HasValue)
                                    value = value + raumTaPortMfc.Kalibri.Value.Value;
                                raumTaPortMfc.Current.SetValueFromPin((DoubleN)value, port.ReadBeforeWrite);
                            }
                            else if (value <= 150.0)
                            {
                                value = value - 100.0;
                                raumTaPortMfc.Modus.SetValueFromPin((DoubleN)2.0, port.ReadBeforeWrite);
                                if (raumTaPortMfc.Kalibri.Value.HasValue)
                                    value = value + raumTaPortMfc.Kalibri.Value.Value;
                                raumTaPortMfc.Current.SetValueFromPin((DoubleN)value, port.ReadBeforeWrite);
                            }
                        }
                        else
                        {
                            if (port.Current.NullReason != NullReasons.ConfigError)
                                result = new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                {
                  port.ConfigType.ToString()
                                });
                            port.Current.SetValueFromPin((DoubleN)NullReasons.ConfigError, port.ReadBeforeWrite);
                        }
                    }
                    else if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                    {
                        // Analog and FastDI reads follow the ConfigType numbers that SetPortConfig
                        // writes. Types 2 and 7 are outputs read back through ApplyOutputValue,
                        // and the others are inputs.
                        switch (port.ConfigType)
                        {
                            case 0:
                                result = port.Current.NullReason != NullReasons.ConfigError ? new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                {
                  AnalogPortType.None.ToString()
                                }) : (ResultInfo)null;
                                port.Current.SetValueFromPin((DoubleN)NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            case 1:
                                result = PortIO.GetValueEingang_010V(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                break;
                            case 2:
                                result = PortIO.GetValueAusgang_010V(this._rs485, port, out value);
                                result = this.ApplyOutputValue(port.Current, value, result, port.ReadBeforeWrite);
                                break;
                            case 3:
                                result = PortIO.GetValueEingang_420MA(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                break;
                            case 4:
                                result = PortIO.GetValueStroemung(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                break;
                            case 5:
                                result = PortIO.GetValueImpuls(this._rs485, port, out value, out counter);
                                AnalogPortMfc analogPortMfc = (AnalogPortMfc)port;
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                // Totals are kept the same way as for Wmz. The only differences
                                // are that a reset is written with code 37 and that Resetted and
                                // Reset are cleared in this single block.
                                if (result.CanContinue)
                                {
                                    if (analogPortMfc.Resetted)
                                    {
                                        analogPortMfc.Resetted = false;
                                        total = counter;
                                        analogPortMfc.Reset.Value = (DoubleN)analogPortMfc.Reset.Min;
                                        if (port.Trace)
                                            MsgMfc.SendTraceMessage((object)port, "TotalStart=" + total.ToString(), false);
                                    }
                                    else
                                    {
                                        total = 0.0;
                                        if (analogPortMfc.Total.Value.HasValue)
                                            total = analogPortMfc.Total.Value.Value;
                                        if (analogPortMfc.TotStart.Value.HasValue)
                                        {
                                            if (analogPortMfc.TotStart.Value.Value > counter)
                                            {
                                                total = total + counter;
                                                if (port.Trace)
                                                    MsgMfc.SendTraceMessage((object)port, "Total vorher:" + total.ToString() + " TotalStart vorher:" + analogPortMfc.TotStart.Value.Value.ToString() + " TotalStart:" + counter.ToString(), false);
                                            }
                                            else
                                            {
                                                total = total + (counter - analogPortMfc.TotStart.Value.Value);
                                                if (port.Trace)
                                                    MsgMfc.SendTraceMessage((object)port, "Total nachher:" + total.ToString() + " TotalStart vorher:" + analogPortMfc.TotStart.Value.Value.ToString() + " TotalStart:" + counter.ToString(), false);
                                            }
                                        }
                                        else
                                        {
                                            total += counter;
                                            if (port.Trace)
                                            {
                                                string text = "TotalStart undefiniert Total:" + total.ToString() + " TotalStart:" + counter.ToString();
                                                MsgMfc.SendTraceMessage((object)port, text, false);
                                            }
                                        }
                                    }
                                    analogPortMfc.Total.SetValueFromPin((DoubleN)total, port.ReadBeforeWrite);
                                    analogPortMfc.TotStart.SetValueFromPin((DoubleN)counter, port.ReadBeforeWrite);
                                    // A successful reset write sets Resetted, and the next poll
                                    // then sets Total to the module counter.
                                    if (analogPortMfc.Reset.Value == (DoubleN)analogPortMfc.Reset.Max)
                                    {
                                        ResultInfo resetResult = PortIO.SetConfiguration(this._rs485, port, 37);
                                        analogPortMfc.Resetted = resetResult.CanContinue;
                                        break;
                                    }
                                    break;
                                }
                                else
                                    break;
                            case 6:
                                result = PortIO.GetValueEingang_PWM(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                                break;
                            case 7:
                                result = PortIO.GetValueAusgang_PWM(this._rs485, port, out value);
                                result = this.ApplyOutputValue(port.Current, value, result, port.ReadBeforeWrite);
                                break;
                            default:
                                result = port.Current.NullReason != NullReasons.ConfigError ? new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                {
                  port.ConfigType.ToString()
                                }) : (ResultInfo)null;
                                port.Current.SetValueFromPin((DoubleN)NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                        }
                    }
                    else if (port.PortType == PortTypes.Mixing)
                    {
                        // Mixing ports add the port's Kalibri value for every reading kind.
                        // ConfigTypes 1, 2 and 5 read a temperature, 3 reads the same value as
                        // temperature ConfigType 3, and 4 reads a 0-10V input. The port must be a
                        // MixingPortMfc, or the cast throws.
                        MixingPortMfc mixingPortMfc = (MixingPortMfc)port;
                        switch (port.ConfigType)
                        {
                            case 0:
                                result = port.Current.NullReason != NullReasons.ConfigError ? new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                {
                  MixingPortType.None.ToString()
                                }) : (ResultInfo)null;
                                port.Current.SetValueFromPin((DoubleN)NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            case 1:
                            case 2:
                            case 5:
                                result = PortIO.GetValueTemperatur(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, mixingPortMfc.Kalibri.Value);
                                break;
                            case 3:
                                result = PortIO.GetValueStrahlung(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, mixingPortMfc.Kalibri.Value);
                                break;
                            case 4:
                                result = PortIO.GetValueEingang_010V(this._rs485, port, out value);
                                result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, mixingPortMfc.Kalibri.Value);
                                break;
                            default:
                                result = port.Current.NullReason != NullReasons.ConfigError ? new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                                {
                  port.ConfigType.ToString()
                                }) : (ResultInfo)null;
                                port.Current.SetValueFromPin((DoubleN)NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                        }
                    }
                    else if (port.PortType == PortTypes.Thermo)
                    {
                        // Thermo ports read a temperature without any ConfigType check or
                        // calibration.
                        result = PortIO.GetValueTemperatur(this._rs485, port, out value);
                        result = this.ApplyInputValue(port.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                    }
                    else if (port.PortType == PortTypes.CpuPID || port.PortType == PortTypes.CpuPID010V)
                    {
                        // The channel numbers match SetPortConfig. The temperature is read every
                        // poll; outputs are read only when the slot's cycle is even, and the flow
                        // only when the cycle is a multiple of 3.
                        ushort valveChannel = 0;
                        ushort tempChannel;
                        ushort flowChannel;
                        ushort outputChannel;
                        int cycle;
                        if (port.MAddress == 6)
                        {
                            tempChannel = 1;
                            flowChannel = 2;
                            outputChannel = 6;
                            if (port.PortType == PortTypes.CpuPID010V)
                                valveChannel = 8;
                            cycle = this._pid1Cycle;
                        }
                        else
                        {
                            if (port.MAddress != 7)
                            {
                                return new ResultInfo(SystemMessageId.AddressOutOfRange, new string[1]
                                {
                  "Die Schalterkonfiguration konnte nicht zugeordnet werden."
                                });
                            }
                            tempChannel = 3;
                            flowChannel = 4;
                            outputChannel = 7;
                            cycle = this._pid2Cycle;
                        }
                        CpuPIDPortMfc cpuPidPortMfc = (CpuPIDPortMfc)port;
                        result = PortIO.GetValueTemperatur(this._rs485, port, tempChannel, out value);
                        result = this.ApplyInputValue(cpuPidPortMfc.Current, value, result, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                        // Any early return because a result must stop skips the counter update
                        // below, so the same cycle is tried again on the next poll.
                        if (result.MustStop)
                            return result;
                        // Trace of the counter starting at 0: poll 0 reads everything. After that,
                        // cycles 1 to 6 repeat, with outputs on 2, 4 and 6 and flow on 3 and 6. At
                        // 6 the counter drops to 0 and is then advanced to 1.
                        if (cycle % 2 == 0)
                        {
                            ResultInfo phaseResult = PortIO.GetValueBaseAusgang(this._rs485, port, outputChannel, out value);
                            phaseResult = this.ApplyOutputValue(cpuPidPortMfc.Phase, value, phaseResult, port.ReadBeforeWrite);
                            result = ResultInfo.Add(result, phaseResult);
                            if (result.MustStop)
                                return result;
                            CpuPID010VPortMfc pid010vPortMfc = port as CpuPID010VPortMfc;
                            if (pid010vPortMfc != null)
                            {
                                ResultInfo valveResult = PortIO.GetValueAusgang_010V(this._rs485, port, valveChannel, out value);
                                valveResult = this.ApplyOutputValue(pid010vPortMfc.Ventil, value, valveResult, port.ReadBeforeWrite);
                                result = ResultInfo.Add(result, valveResult);
                                if (result.MustStop)
                                    return result;
                            }
                        }
                        if (cycle % 3 == 0)
                        {
                            ResultInfo flowResult = PortIO.GetValueStroemung(this._rs485, port, flowChannel, out value);
                            flowResult = this.ApplyInputValue(cpuPidPortMfc.Stroemung, value, flowResult, port.ReadBeforeWrite, (DoubleN)(DummyClass)null);
                            result = ResultInfo.Add(result, flowResult);
                            if (result.MustStop)
                                return result;
                            // The reset happens inside the flow branch, so it only happens on
                            // cycles that are multiples of 3, which includes 6.
                            if (cycle >= 6)
                                cycle = 0;
                        }
                        // The counter is stored back by MAddress, so ports at 6 and 7 keep
                        // separate rhythms.
                        int nextCycle = cycle + 1;
                        if (port.MAddress == 6)
                            this._pid1Cycle = nextCycle;
                        else if (port.MAddress == 7)
                            this._pid2Cycle = nextCycle;
                    }
                    else if (port.PortType == PortTypes.Phase || port.PortType == PortTypes.TimePhase)
                    {
                        // Phase outputs are read back with no tolerance: -1 and out-of-range
                        // values null the value at once.
                        result = PortIO.GetValueBaseAusgang(this._rs485, port, out value);
                        result = this.ApplyOutputValue(port.Current, value, result, port.ReadBeforeWrite);
                    }
                    else if (port.PortType == PortTypes.Relais || port.PortType == PortTypes.TimeRelais)
                    {
                        // Relais readback maps 100 to Max and 0 to Min. Any other value is marked
                        // OutOfRange, with the message sent only on the change into that state. A
                        // failed read marks a communication error at once.
                        result = PortIO.GetValueBaseAusgang(this._rs485, port, out value);
                        if (result.CanContinue)
                        {
                            if (value == 100.0)
                                port.Current.SetValueFromPin((DoubleN)port.Current.Max, port.ReadBeforeWrite);
                            else if (value == 0.0)
                            {
                                port.Current.SetValueFromPin((DoubleN)port.Current.Min, port.ReadBeforeWrite);
                            }
                            else
                            {
                                if (port.Current.NullReason != NullReasons.OutOfRange)
                                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[2]
                                    { value.ToString(), port.GetModulInfo() }, true));
                                port.Current.SetValueFromPin((DoubleN)NullReasons.OutOfRange, port.ReadBeforeWrite);
                            }
                        }
                        else
                            port.Current.SetValueFromPin((DoubleN)NullReasons.CommunicationError, port.ReadBeforeWrite);
                    }
                    else
                    {
                        // Any port type not handled above, such as a combination port, returns
                        // InvalidPortType naming the type.
                        result = new ResultInfo(SystemMessageId.InvalidPortType, new string[1]
                        {
            port.PortType.ToString()
                        }, true);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any branch is merged with the partial result. Connector
                    // values already stored stay as they are.
                    result = ResultInfo.Add(result, new ResultInfo(ex, new string[1]
                    {
            "Fehler beim Lesen der Ports des Moduls"
                    }));
                }
                // Runs after every branch that does not return early, so with Trace on, each
                // completed poll reports port.Current even when only secondary connectors changed.
                if (port.Trace)
                {
                    BasicPortBaseMfc portBaseMfc = port;
                    DoubleN currentValue = port.Current.Value;
                    string text = currentValue.ToString();
                    portBaseMfc.SendCurrentPortValueMessage(text);
                }
                return result;
            }
        }
    }
}
