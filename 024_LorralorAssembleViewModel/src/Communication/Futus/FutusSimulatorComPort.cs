/*
 * Simulates a Futus COM interface entirely in memory, so modules and ports can be driven without
 * hardware attached. Connection calls only compare the selected interface ID and set flags. Module
 * queries return fixed firmware strings, with types taken from the address or drawn at random.
 * Port writes store values as strings in a dictionary with one key per port. Port reads continue
 * from those stored values, advance counters, or draw random values within the port's range, and
 * push the result back with SetValueFromPin. Config and mode setters use the same dictionary, so a
 * read returns what an earlier write stored. Every port and module operation first asks
 * IsInitialized and stops when the result says MustStop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Communication.Futus
{
    /// <summary>
    /// All simulated device state is held in instance fields, so GetInstance and GetTempInstance
    /// each keep their own memory and connection flags.
    /// </summary>
    public class FutusSimulatorComPort : IComPortMfc
    {
        /// <summary>
        /// isInitialized sets this true on every connect and reconnect; only Disconnect clears it,
        /// and IsConnected reports it.
        /// </summary>
        private bool _isConnected = false;
        /// <summary>
        /// ReConnect sets this from its result, and Disconnect clears it.
        /// </summary>
        private bool _connectExecuted = false;
        /// <summary>
        /// While this is true, IsInitialized returns OK and every port and module call goes ahead.
        /// When it is false, IsInitialized returns COMPORT_ALREADY_INITIALIZED, and callers stop on
        /// that result's MustStop.
        /// </summary>
        private bool _offlinePrompt = true;
        /// <summary>
        /// The last interface ID that isInitialized accepted. Comparing a new ID against it decides
        /// whether a connect goes to a different port.
        /// </summary>
        private string _connectInfo = string.Empty;
        /// <summary>
        /// One shared generator supplies module addresses, counter increments, simulated analog
        /// values and default config types.
        /// </summary>
        private Random random = new Random();
        /// <summary>
        /// Simulated device memory. Values are stored as strings under keys built by
        /// GetForIndividualPortMemory. StringDictionary keys are case-insensitive, so suffixes that
        /// differ only in case share one entry.
        /// </summary>
        private StringDictionary _memory = new StringDictionary();
        /// <summary>
        /// Field initializers run before the constructor body, so the constructor's settings go
        /// into this object. The as cast gives a null schema when TempSchemaInstance is not a
        /// SchemaMfc.
        /// </summary>
        private CommunicationInterface _oConnectInfo = new CommunicationInterface(Globals.TempSchemaInstance as SchemaMfc);
        private Random randomMixing = new Random();

        public bool Trace { get; set; }

        /// <summary>
        /// Preloads the ID setting and a baud rate of 9600. Because _connectInfo starts empty, the
        /// first CanConnect with a non-empty ID takes the port-change branch of isInitialized.
        /// </summary>
        public FutusSimulatorComPort()
        {
            this.ConnectInfo.AddOrUpdateSetting(InterfaceSettingIndex.ID, Strings.ComPort);
            this.ConnectInfo.AddOrUpdateSetting(InterfaceSettingIndex.BaudRate, 9600);
            this.ConnectInfo.ID = 0;
            _connectInfo = string.Empty;
        }

        #region Props

        public CommunicationInterface ConnectInfo
        {
            get { return _oConnectInfo; }
            set { _oConnectInfo = value; }
        }


        #endregion

        #region . Public Methods .

        #region Public


        /// <summary>
        /// Both lazily created instances share this lock object.
        /// </summary>
        private static Object lockThis = new Object();
        private static FutusSimulatorComPort _oInstance = null;
        /// <summary>
        /// Creates the shared simulator on first access and returns the same object afterwards. It
        /// is independent of GetTempInstance.
        /// </summary>
        public static FutusSimulatorComPort GetInstance
        {
            get
            {
                if (_oInstance == null)
                {
                    lock (lockThis)
                    {
                        _oInstance = new FutusSimulatorComPort();
                    }
                }
                return _oInstance;
            }
        }
        private static FutusSimulatorComPort _oTempInstance = null;
        /// <summary>
        /// A second lazily created simulator with its own memory. Values written through one
        /// instance are not visible through the other.
        /// </summary>
        public static FutusSimulatorComPort GetTempInstance
        {
            get
            {
                if (_oTempInstance == null)
                {
                    lock (lockThis)
                    {
                        _oTempInstance = new FutusSimulatorComPort();
                    }
                }
                return _oTempInstance;
            }
        }
        /// <summary>
        /// Returns the Futus Modul type with the given iAddress
        /// </summary>
        /// <param name="iAddress">The address of the Modul to check</param>
        /// <returns>Type of the Modul with iAddress</returns>
        private ulong GetModulTypeSim(ulong iAddress, int timeout)
        {

            // Only addresses 10 to 16 are known. For example, address 12 gives index 2 and type
            // 20, while 9 or 17 gives 0, which GetModulType reports as MODUL_UNKNOWN. The timeout
            // parameter is not read.
            if (iAddress > 16 || iAddress < 10) return 0;
            int result = 0;
            result = (int)iAddress - 10; //Modul 0 => Index 10, Modul1 => Index 11, Modul2 => Index 12, Modul3 => Index 13
            switch (result)
            {
                case 0: return 30;
                case 1: return 31;
                case 2: return 20;
                case 3: return 21;
                case 4: return 23;
                case 5: return 24;
                case 6: return 22;
                default: return 20;

            }
        }
        /// <summary>
        /// Get Firmware values of the given Futus Modul
        /// </summary>
        /// <param name="iAddress">The address of the Modul to check</param>
        /// <param name="strFirmware">The returned short version of the Firmware</param>
        /// <param name="strFullFirmware">The returned full version of the Firmware</param>
        private void GetModulFirmwareSim(ulong iAddress, out string strFirmware, out string strFullFirmware)
        {
            // Every address gets the same short and full firmware strings.
            strFirmware = "VER01.00E";
            strFullFirmware = "VER01.00E/04";
        }

        /// <summary>
        /// Compares the requested ID with _connectInfo. On a change it disconnects, stores the new
        /// ID and marks itself connected. With the same ID it only marks itself connected if it was
        /// not already. In both cases _isConnected is true afterwards, and the returned result
        /// comes from IsInitialized. Example: ID "B" after "A" clears both flags, stores "B" and
        /// sets _isConnected true.
        /// </summary>
        private Lorralor.Assemble.Model.Common.ResultInfo isInitialized(string new_ConnectInfo)
        {
            bool needConnect = false;
            bool needInit = false;

            if (_connectInfo != new_ConnectInfo)  // Other ComPort
            {
                // The flags are cleared before the new ID is stored, so switching ports also
                // resets _connectExecuted.
                Disconnect();
                Dispose();

                needConnect = true; //Other COmPort selected
            }
            else
            {
                needInit = !_isConnected;
            }

            if (needConnect)
            {
                _connectInfo = new_ConnectInfo;
                needInit = true;
            }

            if (needInit)
                _isConnected = true; //No real connection, isConnected means envoked Connect method, till Disconnect envoked

            return IsInitialized();

        }

        /// <summary>
        /// Reports only the _offlinePrompt state. It does not look at _isConnected, so port calls
        /// can proceed even before Connect.
        /// </summary>
        private Lorralor.Assemble.Model.Common.ResultInfo IsInitialized()
        {
            if (!_offlinePrompt)
            {
                return new Lorralor.Assemble.Model.Common.ResultInfo(SystemMessageId.COMPORT_ALREADY_INITIALIZED, new string[] { "Futus Simulator" });
            }

            return Lorralor.Assemble.Model.Common.ResultInfo.OK;
        }


        /// <summary>
        /// Simulates a bus scan. The address is drawn from 10 to 254 and the type from 20 to 23,
        /// because Next's upper bound is exclusive. Values are drawn only when IsInitialized lets
        /// the call continue; otherwise both out values stay 0.
        /// </summary>
        private Lorralor.Assemble.Model.Common.ResultInfo Initialize(out ulong ModulAddress, out int ModulType)
        {
            Lorralor.Assemble.Model.Common.ResultInfo _pErr;
            ModulAddress = 0;
            ModulType = 0;

            _pErr = IsInitialized();

            if (_pErr.CanContinue)
            {
                //search for Connected Moduls
                ModulAddress = (ushort)random.Next(10, 255);
                Random rnd = new Random();
                ModulType = rnd.Next(20, 24);
            }

            return _pErr;
        }

        #endregion


        #region . InterfaceMethods .

        #region Connection

        /// <summary>
        /// Accepts any schema and changes no state.
        /// </summary>
        public Lorralor.Assemble.Model.Common.ResultInfo Initialize(SchemaMfc schema)
        {
            return Lorralor.Assemble.Model.Common.ResultInfo.OK;
        }

        /// <summary>
        /// Connects the Futus Class with task to connect it to interface
        /// </summary>
        /// <returns>Success if Interface could be found</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo Connect()
        {
            // Reuses the settings stored by the constructor or by the last Connect(oConnectInfo).
            return Connect(this.ConnectInfo);
        }
        /// <summary>
        /// Connects the Futus Class with connectInfo from CommunicationInterface
        /// </summary>
        /// <param name="oConnectInfo">The Connectingsettings from CommunicationInterface</param>
        /// <returns>Success if Interface could be found</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo Connect(CommunicationInterface oConnectInfo)
        {
            // The settings are stored before checking, so a later Connect() or ReConnect uses them
            // even if this check fails.
            _oConnectInfo = oConnectInfo;

            return CanConnect(oConnectInfo);
        }
        /// <summary>
        /// Returns if the Futus Class is Conneted
        /// </summary>
        /// <returns>True if a connection to an Interface/ComPort is established</returns>

        public bool IsConnected { get { return _isConnected; } }
        /// <summary>
        /// Reconnects the Futus Class to the previous Interface
        /// </summary>
        public Lorralor.Assemble.Model.Common.ResultInfo ReConnect()
        {
            // Passing the stored ID makes isInitialized take the same-port branch, so nothing is
            // disconnected.
            Lorralor.Assemble.Model.Common.ResultInfo _pErr = isInitialized(_connectInfo);

            // Records whether the reconnect succeeded. Disconnect clears this again.
            _connectExecuted = _pErr.CanContinue;

            return _pErr;
        }
        /// <summary>
        /// Disconnects the Futus Class from ComPort/Interface
        /// </summary>
        /// <returns>Message if Disconnect succeeded or not</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo Disconnect()
        {
            // Only the flags are cleared. _connectInfo is kept, so ReConnect returns to the same
            // ID.
            _isConnected = false;
            _connectExecuted = false;

            return Lorralor.Assemble.Model.Common.ResultInfo.OK;
        }
        /// <summary>
        /// Disposes the Futus Class *Future Use*
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Address

        /// <summary>
        /// Sets a new Futus Modul address
        /// </summary>
        /// <param name="OldAddress">The current address</param>
        /// <param name="NewAddress">The new address to the current Futus Module</param>
        public Lorralor.Assemble.Model.Common.ResultInfo ChangeAddress(ulong OldAddress, ulong NewAddress)
        {
            // No address is stored anywhere, so only the IsInitialized result is returned.
            // ResetModul, InitializeModul and UnInitializeModul behave the same way.
            return IsInitialized();
        }

        #endregion

        #region Modul

        /// <summary>
        /// Starts the reseting process of the Futus Modul to use it as new(no data)
        /// </summary>
        /// <param name="iAddress">The unique Futus Modul address to reset</param>
        public Lorralor.Assemble.Model.Common.ResultInfo ResetModul(ulong iAddress)
        {
            return IsInitialized();
        }

        /// <summary>
        /// Initializes the given FutusModul
        /// </summary>
        /// <param name="modul">The FutusModul to initialize</param>
        public Lorralor.Assemble.Model.Common.ResultInfo InitializeModul(Lorralor.Assemble.Model.Modules.AnyModulMfc modul)
        {
            return IsInitialized();
        }

        /// <summary>
        /// Uninitializes the Schema from the FutusModuls, so LEDs are no longer set
        /// </summary>
        /// <param name="Modul">The FutusModul to Uninitialize</param>
        public Lorralor.Assemble.Model.Common.ResultInfo UnInitializeModul(Lorralor.Assemble.Model.Modules.AnyModulMfc modul)
        {
            return IsInitialized();
        }


        #endregion

        #endregion

        #region Futus 
        /// <summary>
        /// Reads the ID setting, switches to that ID through isInitialized, then merges in the
        /// simulated scan result with ResultInfo.Add. Checking a port therefore also marks it
        /// connected. Any exception, for example from reading the settings, becomes a ResultInfo
        /// tagged "Futus / CanConnect".
        /// </summary>
        public Lorralor.Assemble.Model.Common.ResultInfo CanConnect(CommunicationInterface oConnectInfo)
        {
            Lorralor.Assemble.Model.Common.ResultInfo result;
            string connectInfo = oConnectInfo.GetStringSetting(InterfaceSettingIndex.ID);

            try
            {
                result = isInitialized(connectInfo); //Otherwise we can't check plugged COM-Interfaces as lonag, as something not connected!!

                if (result.CanContinue)
                {
                    ulong ModulAddress;
                    int ModulType;

                    // The scanned address and type are discarded. Only the merged result matters
                    // here.
                    result = Lorralor.Assemble.Model.Common.ResultInfo.Add(result, Initialize(out ModulAddress, out ModulType));
                }
            }
            catch (Exception ex)
            {
                result = new Lorralor.Assemble.Model.Common.ResultInfo(ex, "Futus / CanConnect");
            }

            return result;

        }
        /// <summary>
        /// Gets the Type of a Futus Modul with a specified Timeout and Address
        /// Timeout not used
        /// </summary>
        /// <param name="timeout">The Max time the method should take to get the Modul type</param>
        /// <param name="iModulAddress">The Futus Modul Address to get the Type of</param>
        /// <param name="strFirmware">The returned short version of the Modul Firmware</param>
        /// <param name="strFullFirmware">The returned full version of the Modul Firmware</param>
        /// <param name="iFutusType">The returend Type of the Modul</param>
        /// <returns>Message if the ModulType could be found or not</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo GetModulType(int timeout, ulong iModulAddress, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            // The out values are cleared first, so they are defined on every return path,
            // including the exception path.
            strFirmware = string.Empty;
            strFullFirmware = string.Empty;
            iFutusType = 0;

            try
            {
                // The type comes from the fixed address table, so the same address always gives
                // the same type.
                iFutusType = (int)GetModulTypeSim(iModulAddress, timeout);

                if (iFutusType > 0)
                {
                    GetModulFirmwareSim(iModulAddress, out strFirmware, out strFullFirmware);
                    return Lorralor.Assemble.Model.Common.ResultInfo.OK;
                }
                else
                {
                    // For example, address 9 maps to type 0 and is reported with the text "Futus
                    // Type: 0".
                    return new Lorralor.Assemble.Model.Common.ResultInfo(SystemMessageId.MODUL_UNKNOWN, new string[] { "Futus Type: " + iFutusType.ToString() });
                }
            }
            catch (Exception ex)
            {
                return new Lorralor.Assemble.Model.Common.ResultInfo(ex, "Futus / GetModulType");
            }
        }
        /// <summary>
        /// Gets the first FutusModul of the connected connected Futus Modul
        /// </summary>
        /// <param name="timeout">The Max time the method should take to get the Modul type</param>
        /// <param name="address">The Futus Modul Address*that was found first*</param>
        /// <param name="strFirmware">The returned short version of the Modul Firmware</param>
        /// <param name="strFullFirmware">The returned full version of the Modul Firmware</param>
        /// <param name="iFutusType">The returend Type of the Modul</param>
        /// <returns>Message if a Futus Modul could be found or not</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo GetFirstModulType(int timeout, out ulong address, out int iFutusType, out string strFirmware, out string strFullFirmware)
        {
            address = 0;
            strFirmware = string.Empty;
            strFullFirmware = string.Empty;
            iFutusType = 0;

            try
            {
                // Unlike GetModulType, address and type come from the random scan, so repeated
                // calls can report different modules. The timeout parameter is not read.
                Lorralor.Assemble.Model.Common.ResultInfo _pErr = Initialize(out address, out iFutusType);
                if (_pErr.CanContinue)
                {
                    GetModulFirmwareSim(address, out strFirmware, out strFullFirmware);

                    return Lorralor.Assemble.Model.Common.ResultInfo.OK;
                }
                else
                {
                    return _pErr;
                }
            }
            catch (Exception ex)
            {
                return new Lorralor.Assemble.Model.Common.ResultInfo(ex, "Futus / GetFirstModulType");
            }
        }
        #endregion

        #region Port

        /// <summary>
        /// Sets the physical Port value according to the Port type and Port connector
        /// </summary>
        /// <param name="port">The Port to set the value from</param>
        /// <returns>Message if the port value could be set</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo SetPortValue(Lorralor.Assemble.Model.Ports.BasicPortBaseMfc port)
        {
            // Delegates using the port's Current connector.
            return SetPortValue(port, port.Current);
        }
        /// <summary>
        /// Sets the physical Port value according to the Port type and Port connector
        /// </summary>
        /// <param name="port">The Port to set the value from</param>
        /// <param name="connector">The Port connector which should be used to set the Port value</param>
        /// <returns>Message if the port value could be set</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo SetPortValue(Lorralor.Assemble.Model.Ports.BasicPortBaseMfc port, Lorralor.Assemble.Model.Connect.PortConnector connector)
        {
            // The connector parameter is not read; the body works on port.Current throughout.
            // Exceptions are logged and reported as OK.
            try
            {
                Lorralor.Assemble.Model.Common.ResultInfo _pErr = IsInitialized();

                if (_pErr.MustStop) return _pErr;
                // PID ports store no value here. Their parameters are written by
                // SetCpuPidPortConfig, and the method returns without touching the value memory.
                if (port.PortType == PortTypes.CpuPID || port.PortType == PortTypes.CpuPID010V)
                {
                    SetCpuPidPortConfig(port);
                    return _pErr;
                }
                if (port.PortType == PortTypes.Sms)
                {
                    // SMS ports only log the phone number and output text. Nothing is stored.
                    LogMfc.Debug("?****SMS-Nr." + ((SmsPortMfc)port).PhoneNumber.Value.ToString() + " => " + ((SmsPortMfc)port).SmsOutput + " ALMWERT-035*********");
                    return _pErr;
                }

                // The read's result replaces _pErr and is returned at the end, unless the value
                // turns out unchanged. A failing read is sent to the port through
                // MsgMfc.SendResult, but the write still goes ahead.
                if (port.ReadBeforeWrite)
                {
                    _pErr = this.GetPortValue(port);

                    if (_pErr.CanContinue == false)
                    {
                        MsgMfc.SendResult(port, _pErr);
                    }
                }

                DoubleN value = port.Current.Value;
                // A null value falls back to Min, so an unset switch writes its minimum.
                if (!value.HasValue) value = port.Current.Min;
                // PinValue holds the last value written, so returning here leaves memory and the
                // Kombi partner untouched.
                if (value == port.Current.PinValue) return Lorralor.Assemble.Model.Common.ResultInfo.OK; //Don't write the same value twice

                string key = GetForIndividualPortMemory(port, "val");
                // GetPortValue reads this string back. Updating PinValue makes the next identical
                // write return early.
                _memory[key] = value.ToString();
                port.Current.PinValue = value;

                if (port is KombiPortBaseMfc) //if KombiModus Digital => isport2
                {
                    KombiPortBaseMfc kPort = (KombiPortBaseMfc)port;
                    // In Only1Of2 mode with a partner address and a partner port, writing anything
                    // other than the minimum stores this port's Min for the partner. For example,
                    // writing 1 with Min 0 stores "0" under the partner's key, and the partner's
                    // next GetPortValue picks that up.
                    if ((kPort.CurrentPortMode == KombiPortModes.Only1Of2) && (kPort.CurrentKombiMAddress > 0) && (kPort.KombiPort != null))
                    {
                        if (kPort.Current.Value != kPort.Current.Min)
                        {
                            string anotherkey = GetForIndividualPortMemory((BasicPortBaseMfc)kPort.KombiPort, "val");
                            _memory[anotherkey] = kPort.Current.Min.ToString(); //do not allow Kombiport to be open/close same time
                        }
                    }

                }
                return _pErr;
            }
            catch (Exception ex)
            {
                Log.Error("Error in FutusSimulatorComport.setPortValue", ex);
                // Errors are only logged, and callers see OK.
                return Lorralor.Assemble.Model.Common.ResultInfo.OK;
            }
        }
        /// <summary>
        /// Gets the physical Port value according to the Port type and Port connector
        /// </summary>
        /// <param name="port">The Port to set the value in</param>
        /// <returns>Message if the port value could be read</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo GetPortValue(Lorralor.Assemble.Model.Ports.BasicPortBaseMfc port)
        {
            // Delegates using the port's Current connector.
            return GetPortValue(port, port.Current);
        }
        /// <summary>
        /// Gets the physical Port value according to the Port type and Port connector
        /// </summary>
        /// <param name="port">The Port to set the value in</param>
        /// <param name="connector">The Port connector which should be used to get the Port value</param>
        /// <returns>Message if the port value could be read</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo GetPortValue(Lorralor.Assemble.Model.Ports.BasicPortBaseMfc port, Lorralor.Assemble.Model.Connect.PortConnector connector)
        {
            // Nothing changes on the port unless its resolved BasicPort implements ISimulate with
            // Simulate switched on. In that case the presence of a stored value decides the path.
            // Exceptions are logged and reported as OK.
            try
            {
                Lorralor.Assemble.Model.Common.ResultInfo _pErr = IsInitialized();

                if (_pErr.MustStop) return _pErr;

                // For RSS schemas, a missing BasicPort is looked up through the function block by
                // FBAddress and cached on the port, so later reads skip the lookup.
                if (port.BasicPort == null)
                {
                    if (port.Modul.Schema is SchemaRss)
                    {
                        port.BasicPort = ((SchemaRss)port.Modul.Schema).FunctionBlock.FindPortRecursive(port.FBAddress, port.FunctionBlock.Guid);
                    }
                }

                if ((port.BasicPort is Lorralor.Assemble.ViewModel.Ports.ISimulate) && ((Lorralor.Assemble.ViewModel.Ports.ISimulate)port.BasicPort).Simulate)
                {
                    Lorralor.Assemble.ViewModel.Ports.ISimulate pSim = (Lorralor.Assemble.ViewModel.Ports.ISimulate)port.BasicPort;

                    // PID ports are left to SetCpuPidPortConfig and get no simulated value here.
                    if (port.PortType != PortTypes.CpuPID && port.PortType != PortTypes.CpuPID010V)
                    {
                        string key = GetForIndividualPortMemory(port, "val");
                        // With a stored value the simulation continues from it. Without one, the
                        // else branch below generates a first value.
                        if (_memory.ContainsKey(key))
                        {
                            double value = Convert.ToDouble(_memory[key]);

                            
                            //Wmz x² Kalkulation im Simulationsmodus
                            if (((port is WmzPortMfc) && (port.ConfigType == 7)))
                            {
                                double ValueTotStart = Convert.ToDouble(_memory[key + "DF"]);

                                WmzPortMfc impuls = (WmzPortMfc)port;

                                // Each read adds increments between 0 and 99 to the counters.
                                double current = this.random.Next(100);
                                double dfCurrent = this.random.Next(100);

                                // After a reset the total restarts from this increment instead of
                                // accumulating.
                                if (impuls.Resetted)
                                {
                                    impuls.Total.SetValueFromPin(current,port.ReadBeforeWrite);
                                }
                                else
                                { 
                                    impuls.Total.SetValueFromPin(impuls.Total.Value + current, port.ReadBeforeWrite);
                                }

                                // Draws of 95 to 99 restart TotStart from the draw itself; smaller
                                // draws add to the stored value. For example, stored 200 with draw
                                // 40 gives 240, and draw 97 gives 97.
                                if (current < 95) //95 is max random number
                                {
                                    impuls.TotStart.SetValueFromPin(value + current, port.ReadBeforeWrite);
                                }
                                else
                                {
                                    impuls.TotStart.SetValueFromPin(current, port.ReadBeforeWrite);
                                }


                                impuls.Current.SetValueFromPin(current, port.ReadBeforeWrite);
                                

                                // Resetted is consumed here and Reset is lowered to Min, so one
                                // reset request affects only the read that follows it.
                                if (impuls.Resetted)
                                {
                                    impuls.Resetted = false;

                                    impuls.DFTotal.SetValueFromPin(dfCurrent, port.ReadBeforeWrite);
                                    impuls.Reset.Value = impuls.Reset.Min;
                                }
                                else
                                {
                                    impuls.DFTotal.SetValueFromPin(impuls.DFTotal.Value + dfCurrent, port.ReadBeforeWrite);
                                }

                                // The DF start total is decided by the same current draw as
                                // TotStart, so both restart together.
                                if (current < 95) //95 is max random number
                                {
                                    impuls.DFTotStart.SetValueFromPin(ValueTotStart + dfCurrent, port.ReadBeforeWrite);
                                }
                                else
                                {
                                    impuls.DFTotStart.SetValueFromPin(dfCurrent, port.ReadBeforeWrite);
                                }
                                impuls.DFCurrent.SetValueFromPin(dfCurrent, port.ReadBeforeWrite);

                                //Reset Value when port is resetted
                                if (impuls.Reset.Value == impuls.Reset.Max)
                                {
                                    impuls.Resetted = true;
                                    _memory[key] = "0";
                                    _memory[key + "DF"] = "0";
                                }
                                else
                                {
                                    _memory[key] = impuls.TotStart.Value.ToString();
                                    _memory[key + "DF"] = impuls.DFTotStart.Value.ToString();
                                }


                            }
                            else if ((port is ImpulsPortMfc) && (port.ConfigType == 5))
                            {
                                ImpulsPortMfc impuls = (ImpulsPortMfc)port;

                                // The increment is drawn from 0 to 99, as in the branch above.
                                double current = this.random.Next(100);

                                if (current < 95) //95 is max random number
                                {
                                    impuls.TotStart.SetValueFromPin(value + current, port.ReadBeforeWrite);
                                }
                                else
                                {
                                    impuls.TotStart.SetValueFromPin(current, port.ReadBeforeWrite);
                                }

                                // The reset flag is consumed before the new Reset value is
                                // checked, so the reset takes effect on the following read.
                                if (impuls.Resetted)
                                {
                                    impuls.Resetted = false;
                                    impuls.Total.SetValueFromPin(current, port.ReadBeforeWrite);
                                    impuls.Reset.Value = impuls.Reset.Min;
                                }
                                else
                                {
                                    impuls.Total.SetValueFromPin(impuls.Total.Value + current, port.ReadBeforeWrite);
                                }
    

                                ((PortBaseMfc)impuls).Current.SetValueFromPin(current, port.ReadBeforeWrite);

                                // A Reset at Max zeroes the stored start total; otherwise TotStart
                                // is stored for the next read to build on.
                                if (impuls.Reset.Value == impuls.Reset.Max)
                                {
                                    impuls.Resetted = true;
                                    _memory[key] = "0";
                                }
                                else
                                {
                                    _memory[key] = impuls.TotStart.Value.ToString();
                                }

                            }
                            else if (port.PortType == PortTypes.CpuPID)
                            {
                                MixingPortMfc mix = port as MixingPortMfc;
                                if (mix != null)
                                {
                                    if (mix.Kaelter.Value.HasValue && mix.Kaelter.Value.Value == 100)
                                    {
                                        if (mix.Invers.Value.HasValue && mix.Invers.Value.Value == 100)
                                        {
                                            if ((value + 2) >= port.Current.Max)
                                            {
                                                _memory[key] = port.Current.Max.ToString();
                                                value = port.Current.Max;
                                            }
                                            else
                                            {
                                                _memory[key] = (value + 2).ToString();
                                                value += 2;
                                            }
                                        }
                                        else
                                        {
                                            if ((value - 2) <= port.Current.Min)
                                            {
                                                _memory[key] = port.Current.Min.ToString();
                                                value = port.Current.Min;
                                            }
                                            else
                                            {
                                                _memory[key] = (value - 2).ToString();
                                                value -= 2;
                                            }
                                        }
                                    }
                                    else if (mix.Waermer.Value.HasValue && mix.Waermer.Value.Value == 100)
                                    {
                                        if (mix.Invers.Value.HasValue && mix.Invers.Value.Value == 100)
                                        {
                                            if ((value - 2) <= port.Current.Min)
                                            {
                                                _memory[key] = port.Current.Min.ToString();
                                                value = port.Current.Min;
                                            }
                                            else
                                            {
                                                _memory[key] = (value - 2).ToString();
                                                value -= 2;
                                            }
                                        }
                                        else
                                        {
                                            if ((value + 2) >= port.Current.Max)
                                            {
                                                _memory[key] = port.Current.Max.ToString();
                                                value = port.Current.Max;
                                            }
                                            else
                                            {
                                                _memory[key] = (value + 2).ToString();
                                                value += 2;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        value += (randomMixing.Next(-1, 1) / 10.0);
                                    }
                                }
                                port.Current.SetValueFromPin(value, port.ReadBeforeWrite);
                            }
                            else if (port.Current.ValueType == PortConnectorValueTypes.OnOff)
                            {
                                // On/off ports simply return the value stored by the last
                                // SetPortValue.
                                port.Current.SetValueFromPin(value, port.ReadBeforeWrite);
                            }
                            else
                            {
                                // Other ports with a stored value get a fresh value from
                                // simulatePort, which may build on Current.Value when raise or
                                // fall is set. Memory is not updated here, so the stored string
                                // keeps the last written value.
                                double value2 = simulatePort(port.Current, pSim); //Current = aktueller aktiver/berechneter Wert
                                port.Current.SetValueFromPin(value2, port.ReadBeforeWrite);
                            }
                        }
                        else
                        {
                            // Counter ports with no stored start total are left unchanged on this
                            // read.
                            if ((port is WmzPortMfc) && (port.ConfigType == 7))
                            {
                            }
                            else if ((port is ImpulsPortMfc) && (port.ConfigType == 5))
                            {
                            }
                            else if (port is TemperaturePortMfc && port.ConfigType == 0)//Temeraturportconfig 0, so no simulation required
                            {
                                return new Lorralor.Assemble.Model.Common.ResultInfo(SystemMessageId.UNKOWN_PORTCONFIG, new string[] { TemperaturePortType.None.ToString() });

                            }
                            else if (port.PortType == PortTypes.Analog && port.ConfigType == 0)//Analoqports Analoqportconfig 0, so no simulation required
                            {
                                return new Lorralor.Assemble.Model.Common.ResultInfo(SystemMessageId.UNKOWN_PORTCONFIG, new string[] { AnalogPortType.None.ToString() });

                            }
                            else if (port.PortType == PortTypes.RaumTA && port.ConfigType == 0)//RaumTaport Raumtaportconfig 0, so no simulation required
                            {
                                return new Lorralor.Assemble.Model.Common.ResultInfo(SystemMessageId.UNKOWN_PORTCONFIG, new string[] { RaumTAPortType.None.ToString() });
                            }
                            else
                            {
                                // Every other port type gets a first value drawn within its range.
                                double value = simulatePort(port.Current, pSim);
                                if (port.Current.ValueType == PortConnectorValueTypes.OnOff)
                                {
                                    // The threshold is half of Max minus Min. For example, with
                                    // Min 0 and Max 1, a draw above 0.5 gives Max and anything
                                    // else gives Min. Nothing is stored, so each read draws again.
                                    if (value > (port.Current.Max - port.Current.Min) / 2)
                                    {
                                        port.Current.SetValueFromPin(port.Current.Max, port.ReadBeforeWrite);
                                    }
                                    else
                                    {
                                        port.Current.SetValueFromPin(port.Current.Min, port.ReadBeforeWrite);
                                    }
                                }
                                else
                                {
                                    port.Current.SetValueFromPin(value, port.ReadBeforeWrite);
                                    // Storing the value sends the next read into the stored-value
                                    // branch above.
                                    _memory[key] = port.Current.PinValue.ToString();
                                }
                            }
                        }
                    }
                }
                // This is the IsInitialized result, also when no simulation was applied.
                return _pErr;
            }
            catch (Exception ex)
            {
                Log.Error("Error in FutusSimulatorComport.getPortValue", ex);
                return Lorralor.Assemble.Model.Common.ResultInfo.OK;
            }
        }

        /// <summary>
        /// Unpacks the connector's current value, range and DecimalPlaces for the overload below.
        /// </summary>
        private double simulatePort(Lorralor.Assemble.Model.Connect.PortConnector connector, Lorralor.Assemble.ViewModel.Ports.ISimulate simInterface)
        {
            return simulatePort(connector.Value, connector.Min, connector.Max, (int)connector.DecimalPlaces, simInterface);
        }
        /// <summary>
        /// Draws a random value in steps of 10^-decimalPlaces between the range limits, using the
        /// ISimulate overrides where set. It then applies fall and raise and clamps the result back
        /// into the range.
        /// </summary>
        private double simulatePort(DoubleN existValue, double minValue, double maxValue, int decimalPlaces, Lorralor.Assemble.ViewModel.Ports.ISimulate simInterface)
        {
            double maxShow;
            double minShow;

            // For example, 2 decimal places give 100, so values are drawn in steps of 0.01.
            double powValue = Math.Pow(10, decimalPlaces);
            minShow = minValue;
            maxShow = maxValue;

            if (simInterface.SimulateMax.HasValue)
                maxShow = simInterface.SimulateMax.Value;

            if (simInterface.SimulateMin.HasValue)
                minShow = simInterface.SimulateMin.Value;

            SimulatePortHelper(minShow, maxShow, powValue, out int iMinValue, out int iMaxValue);

            double showValue = 0.0;

            // Random.Next excludes its upper bound. Example: Min 0, Max 100 and 1 decimal place
            // give integers 0 to 999, so values 0.0 to 99.9; Max itself is reached only through
            // clamping.
            showValue = random.Next(iMinValue, iMaxValue) / powValue;

            // Fall subtracts from the existing value when there is one, and otherwise from the
            // random draw.
            if (simInterface.SimulateFall && simInterface.SimulateFallValue.HasValue)
            {
                if (existValue.HasValue)
                    showValue = existValue.Value - simInterface.SimulateFallValue.Value;
                else
                    showValue = showValue - simInterface.SimulateFallValue.Value;
            }

            // Raise runs after fall. With an existing value it starts again from that value, so
            // when both are enabled the fall result is replaced. For example, existing 20, fall 1
            // and raise 0.5 give 20.5.
            if (simInterface.SimulateRaise && simInterface.SimulateRaiseValue.HasValue)
            {
                if (existValue.HasValue)
                    showValue = existValue.Value + simInterface.SimulateRaiseValue.Value;
                else
                    showValue = showValue + simInterface.SimulateRaiseValue.Value;
            }

            // Clamping keeps raise and fall inside the shown range. For example, 99.8 plus 0.5
            // becomes 100 with Max 100.
            if (showValue > maxShow)
                showValue = maxShow;

            if (showValue < minShow)
                showValue = minShow;

            return showValue;
        }

        /// <summary>
        /// Scales the limits to integers for Random.Next. A scaled minimum below int.MinValue or a
        /// scaled maximum above int.MaxValue is clamped to that limit.
        /// </summary>
        private static void SimulatePortHelper(double minShow, double maxShow, double powValue, out int iMinValue, out int iMaxValue)
        {
            double dMinValue = minShow * powValue;//Prevent Overflow
            double dMaxValue = maxShow * powValue;//Prevent Overflow
            if (dMinValue < int.MinValue)
                iMinValue = int.MinValue;
            else
                iMinValue = (int)dMinValue;

            if (dMaxValue > int.MaxValue)//Maxwert auf MAX-INT32 begrenzen!
                iMaxValue = int.MaxValue;
            else
                iMaxValue = (int)dMaxValue;

            // Random.Next throws when its minimum exceeds its maximum, so inverted limits are
            // swapped. For example, SimulateMin 50 with Max 10 draws from 10 to 50.
            if (iMinValue > iMaxValue)
            {
                int temp = iMinValue;
                iMinValue = iMaxValue;
                iMaxValue = temp;
            }
        }


        #endregion

        #region Port Config

        /// <summary>
        /// Sets the physical Port configuration according to the Port type
        /// </summary>
        /// <param name="port">The Port to set the value in</param>
        /// <returns>Message if the port configuration could be set</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo SetPortConfig(Lorralor.Assemble.Model.Ports.BasicPortBaseMfc port)
        {
            // PID ports have their parameters stored. Other ports store their ConfigType and lose
            // their stored value.
            Lorralor.Assemble.Model.Common.ResultInfo _pErr = IsInitialized();

            if (_pErr.MustStop) return _pErr;

            if (port.PortType == PortTypes.CpuPID || port.PortType == PortTypes.CpuPID010V)
            {
                SetCpuPidPortConfig(port);
                return _pErr;
            }
            else
            {
                // Removing the stored value and its DF companion sends the next GetPortValue into
                // the no-stored-value branch, which restarts counters and draws a new value.
                string key = GetForIndividualPortMemory(port, "val");

                if (_memory.ContainsKey(key))
                {
                    _memory.Remove(key);
                    if (_memory.ContainsKey(key + "DF")) _memory.Remove(key + "DF");
                }

                // A new value is drawn when the last pin value exceeds Max, for example after the
                // range shrank. This only happens when the port itself implements ISimulate.
                if (port.Current.PinValue > port.Current.Max && port is Lorralor.Assemble.ViewModel.Ports.ISimulate)
                    port.Current.SetValueFromPin(simulatePort(port.Current, (Lorralor.Assemble.ViewModel.Ports.ISimulate)port), port.ReadBeforeWrite);

                string key2 = GetForIndividualPortMemory(port, "valcfg");
                // GetPortConfig returns this stored type instead of choosing a default.
                _memory[key2] = port.ConfigType.ToString();
            }

            return _pErr;
        }

        /// <summary>
        /// Casts to CpuPIDPortMfc. Values are written only when the temperature has a value and
        /// FreigabeExt, FreigabeErr and FreigabeInt are all set; otherwise nothing is stored or
        /// mirrored.
        /// </summary>
        private void SetCpuPidPortConfig(BasicPortBaseMfc port)
        {
            CpuPIDPortMfc pidPort = (CpuPIDPortMfc)port;
            if (pidPort.Temperatur.Value.HasValue && pidPort.FreigabeExt && pidPort.FreigabeErr)
            {
                if (pidPort.FreigabeInt)
                {
                    string key = GetForIndividualPortMemory(port, "cfg");
                    // Each parameter is stored and copied to its PinValue, so the port shows it as
                    // written to the device.
                    _memory[key] = pidPort.ParaP.Value.ToString();
                    pidPort.ParaP.PinValue = pidPort.ParaP.Value;


                    string key2 = GetForIndividualPortMemory(port, "val2");
                    _memory[key2] = pidPort.ParaI.Value.ToString();
                    pidPort.ParaI.PinValue = pidPort.ParaI.Value;

                    // This key ends in " : DF", which is a different entry from the "valDF"
                    // companion used by the counter ports.
                    string key3 = GetForIndividualPortMemory(port, "DF");
                    _memory[key3] = pidPort.ParaD.Value.ToString();
                    pidPort.ParaD.PinValue = pidPort.ParaD.Value;

                    // The 0–10 V variant stores runtime and interval. Other PID ports store
                    // Mindestdrehzahl instead.
                    CpuPID010VPortMfc pidPort0_10v = port as CpuPID010VPortMfc;

                    if (pidPort0_10v != null)
                    {
                        string key4 = GetForIndividualPortMemory(port, "PIDTSum");
                        _memory[key4] = pidPort0_10v.Runtime.Value.ToString();
                        pidPort0_10v.Runtime.PinValue = pidPort0_10v.Runtime.Value;

                        string key5 = GetForIndividualPortMemory(port, "dt");
                        _memory[key5] = pidPort0_10v.Interval.Value.ToString();
                        pidPort0_10v.Interval.PinValue = pidPort0_10v.Interval.Value;
                    }
                    else
                    {
                        string key9 = GetForIndividualPortMemory(port, "min");
                        _memory[key9] = pidPort.Mindestdrehzahl.Value.ToString();
                        pidPort.Mindestdrehzahl.PinValue = pidPort.Mindestdrehzahl.Value;
                    }

                    //value
                    string key7 = GetForIndividualPortMemory(port, "valcfg");
                    // The temperature goes into the valcfg slot, which GetPortConfig and
                    // GetPortMode also read for this port.
                    _memory[key7] = pidPort.Temperatur.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the physical Port configuration according to the Port type
        /// </summary>
        /// <param name="port">The Port to set the value in</param>
        /// <returns>Message if the port configuration could be read</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo GetPortConfig(Lorralor.Assemble.Model.Ports.BasicPortBaseMfc port)
        {
            Lorralor.Assemble.Model.Common.ResultInfo _pErr = IsInitialized();

            if (_pErr.MustStop) return _pErr;

            string key = GetForIndividualPortMemory(port, "valcfg");

            // A stored config always wins. Defaults below are not written back, so Analog, RaumTA
            // and CpuPID ports can get a different random type on each call until SetPortConfig
            // stores one.
            if (_memory.ContainsKey(key))
            {
                port.ConfigType = Convert.ToByte(_memory[key]);
            }
            else
            {
                // With no stored config a default is chosen per port type. Ranges come from
                // Random.Next's exclusive upper bound, e.g. Analog 0..2, RaumTA 0..3,
                // CpuPID 1..3.
                if (port.PortType == PortTypes.IsPort2) port.ConfigType = 7;  //default
                else if (port.PortType == PortTypes.Wmz) port.ConfigType = 5;  //default
                else if (port.PortType == PortTypes.Analog) port.ConfigType = (byte)random.Next(0, 3);  //default
                else if (port.PortType == PortTypes.RaumTA) port.ConfigType = (byte)random.Next(0, 4);  //default
                else if (port.PortType == PortTypes.CpuPID) port.ConfigType = (byte)random.Next(1, 4);
                else return new Lorralor.Assemble.Model.Common.ResultInfo(SystemMessageId.UNKOWN_PORTCONFIG, new string[] { port.PortType.ToString() });
            }

            return _pErr;
        }
        #endregion

        #region Port Mode

        /// <summary>
        /// Sets the physical Port mode according to the Port type
        /// </summary>
        /// <param name="port">The Port to set the value in</param>
        /// <returns>Message if the port mode could be set</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo SetPortMode(Lorralor.Assemble.Model.Ports.KombiPortBaseMfc port)
        {
            // Stores the mode and partner address, then rewrites the port value under the new
            // mode.
            Lorralor.Assemble.Model.Common.ResultInfo _pErr = IsInitialized();

            if (_pErr.MustStop) return _pErr;

            string key = GetForIndividualPortMemory(port, "valcfg");
            // The mode uses the same valcfg slot that SetPortConfig uses for this port, so
            // whichever ran last is what GetPortMode and GetPortConfig read.
            _memory[key] = ((int)port.CurrentPortMode).ToString();

            string key2 = GetForIndividualPortMemory(port, "cfg");
            _memory[key2] = port.CurrentKombiMAddress.ToString();

            // Rewriting the value applies the Only1Of2 partner rule straight away. Its result is
            // discarded, and the IsInitialized result is returned.
            SetPortValue(port);
            return _pErr;
        }
        /// <summary>
        /// Gets the physical Port mode according to the Port type
        /// </summary>
        /// <param name="port">The Port to set the value in</param>
        /// <returns>Message if the port mode could be read</returns>
        public Lorralor.Assemble.Model.Common.ResultInfo GetPortMode(Lorralor.Assemble.Model.Ports.KombiPortBaseMfc port)
        {
            Lorralor.Assemble.Model.Common.ResultInfo _pErr = IsInitialized();

            if (_pErr.MustStop) return _pErr;

            string key = GetForIndividualPortMemory(port, "valcfg");

            string key2 = GetForIndividualPortMemory(port, "cfg");

            // Both values are restored only if a mode was stored. A missing cfg entry converts
            // from null to 0.
            if (_memory.ContainsKey(key))
            {
                port.CurrentPortMode = (KombiPortModes)Convert.ToByte(_memory[key]);
                port.CurrentKombiMAddress = Convert.ToUInt16(_memory[key2]);
            }

            return _pErr;
        }

        #endregion


        #region DevTools: Hilfsmethode(n)

        /// <summary>
        /// Builds keys such as "12^3 : val" for module address 12, port MAddress 3 and suffix
        /// "val". Ports with the same MAddress on different modules therefore get separate entries.
        /// </summary>
        private string GetForIndividualPortMemory(Lorralor.Assemble.Model.Ports.BasicPortBaseMfc port, string str)
        {
            return port.Modul.Address.ToString() + "^" + port.MAddress.ToString() + " : " + str;
        }


        #endregion

        #endregion
    }
}
