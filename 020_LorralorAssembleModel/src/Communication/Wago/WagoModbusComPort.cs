/*
 * Talks to a Modbus TCP device that carries I/O modules. A thread started by Start polls holding
 * registers into two 512-slot caches: inputValues holds registers from 0 and outputValues holds
 * registers from 512. GetPortValue decodes port values from those caches, not from the bus, while
 * writes go straight to _modbus. Serial devices behind a module are reached by a toggle-bit
 * handshake: SendAndReceive copies a Modbus RTU telegram into output registers, and ReadRegister
 * collects the reply from the cached inputs, so that path needs the poll thread running. DALI and
 * M-Bus modules keep a connector object in the module's Parameter, and their replies arrive
 * through event handlers.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using Lorralor.Assemble.Model;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Dali;
using Lorralor.Assemble.Model.Communication.MBus;
using Lorralor.Assemble.Model.Communication.Phoenix;
using Lorralor.Assemble.Model.Ports.Wago;
using Lorralor.Assemble.Model.WAGO.Dali;
using MbxRcvMessage = Wago.DaliConfiguration.Communication.MbxRcvMessage;
using MBusTunnel = Wago.MBusConnector.MBusTunnelProtocol.MBusTunnel;
using IMBusTunnel = Wago.MBusConnector.MBusTunnelProtocol.IMBusTunnel;
using MbtMessageReceivedEventArgs = Wago.MBusConnector.MBusTunnelProtocol.MbtMessageReceivedEventArgs;
using MbtIncomingMBusFragment = Wago.MBusConnector.MBusTunnelProtocol.Messages.MbtIncomingMBusFragment;
using IMailbox = Wago.MBusConnector.MBusTunnelProtocol.Mailbox.IMailbox;
using MBusConnectionType = Wago.MBusConnector.MBusTunnelProtocol.Enumerations.ConnectionType;
using MBusArrayExtensions = Wago.MBusConnector.MBusTunnelProtocol.Extensions.ArrayExtensions;

namespace Lorralor.Assemble.Model.Communication.Wago {
    /// <summary>
    /// Port for one Modbus TCP connection. Many caller-side bus steps take ConnectInfo.LockObject,
    /// but the poll thread's block reads do not. Methods that read the caches see values that are
    /// up to one poll pass old.
    /// </summary>
    public class WagoModbusComPort : ModbusComPort {
        /// <summary>
        /// Loop condition for ReadLoop. Start sets it before launching the thread, and Stop or an
        /// interrupt clears it. The loop only notices at the top of its next pass, which can be a
        /// full pass plus pollInterval later.
        /// </summary>
        bool isRunning;
        /// <summary>
        /// The current poll thread. ReadLoop sets it to null on exit, and Start waits for that
        /// before launching a new one.
        /// </summary>
        Thread readThread;
        /// <summary>
        /// Counts ReadRegister calls in a row that ran out of time. Any successful read resets it
        /// to 0. From the second miss in a row onward, each further miss re-initializes the module.
        /// </summary>
        byte missedReadFigures;
        /// <summary>
        /// Serializes the bit-packing helpers FillRBGbyte and FillRBGbool. Bus traffic is guarded
        /// by ConnectInfo.LockObject, not by this lock.
        /// </summary>
        TraceLockObject bitLock = new TraceLockObject(ck.yj(-1314709665));
        /// <summary>
        /// Filled by CreateIndexes. Its MaxOutputIndex and MaxInputIndex decide how many
        /// 120-register blocks ReadLoop fetches on each pass.
        /// </summary>
        IndexManager indexManager = new IndexManager();
        /// <summary>
        /// Slot i holds holding register i as last polled. GetPortValue, BitIsSet, GetComLength and
        /// ReadRegister all read from here.
        /// </summary>
        internal DoubleNEventList inputValues = new DoubleNEventList(512);
        /// <summary>
        /// Slot i holds holding register i + 512, so ReadOutputRegister subtracts 512 from the
        /// absolute register address it is given.
        /// </summary>
        internal DoubleNEventList outputValues = new DoubleNEventList(512);
        /// <summary>
        /// Milliseconds ReadLoop sleeps between passes. Start overwrites it with a value of at
        /// least 10. ReadRegister uses half of it as its idle step, and FillBuffer and the final
        /// acknowledgement wait use twice it.
        /// </summary>
        int pollInterval = 50;
        /// <summary>
        /// Pause in ReadPowerValues between writing the measurement selectors and reading the
        /// results.
        /// </summary>
        int measureWait = 50;
        /// <summary>
        /// Shared scratch buffer that CreateReadMessage and the write builders fill with a Modbus
        /// RTU request. Each user builds and sends it while holding ConnectInfo.LockObject, so two
        /// requests do not overwrite each other.
        /// </summary>
        byte[] telegramBuffer = new byte[255];
        object syncObject = new object();
        /// <summary>
        /// Collects M-Bus tunnel fragments, keyed by the first payload byte, until a fragment marks
        /// the message complete.
        /// </summary>
        private Dictionary<byte, byte[]> mbusFragments = new Dictionary<byte, byte[]>();
        /// <summary>
        /// Sets TCP transport and keeps the connection open after timeouts. The cast covers only a
        /// ConnectModbusTCP transport; for one, it reconnects before each I/O.
        /// </summary>
        public WagoModbusComPort() {
            ConnectionType = Modbus.ConnectionTypes.TCP;
            DisconnectAtTimeout = false;
            // _modbus comes from the base class. When it is another transport type, the as-cast
            // yields null and the reconnect flag is left alone.
            ConnectModbusTCP mc = _modbus as ConnectModbusTCP;
            if(mc != null) {
                mc.ReconnectBeforeIO = true;
            }
        }
        public IndexManager IndexManagerWago {
            get {
                return indexManager;
            }
        }
        /// <summary>
        /// Reads the poll interval from the connection settings, makes sure no earlier poll thread
        /// is still alive, and then starts ReadLoop on a new thread.
        /// </summary>
        protected override void Start() {
            LogMfc.Debug(ck.yj(-1314709633));
            base.Start();
            // A missing setting returns int.MinValue. Any value of 10 or less falls to 10, so a
            // setting of 5 gives 10 and 11 gives 11.
            int waitTime = ConnectInfo.GetIntSetting(InterfaceSettingIndex.Custom1, int.MinValue);
            if(waitTime > 10) {
                pollInterval = waitTime;
            } else {
                pollInterval = 10;
            }
            // If the loop is still flagged as running, nothing is restarted; only the interval
            // above is updated.
            if(!isRunning) {
                LogMfc.Debug(ck.yj(-1314709744));
                int i;
                // Waits up to 100 × 100 ms, that is 10 s, for an earlier ReadLoop to clear
                // readThread on its own way out.
                for(i = 0; readThread != null && i < 100; i++)
                {
                    Thread.Sleep(100);
                }
                // If the old thread is still there after that wait, it is interrupted. A sleeping
                // ReadLoop then gets ThreadInterruptedException and leaves its loop.
                if(readThread != null && readThread.IsAlive) {
                    try {
                        LogMfc.Debug(ck.yj(-1314709713));
                        readThread.Interrupt();
                        // A thread that is not blocked in sleep or wait is joined, so this call
                        // blocks until the thread ends. Exceptions from either step are swallowed.
                        if(readThread.ThreadState != System.Threading.ThreadState.WaitSleepJoin) {
                            LogMfc.Debug(ck.yj(-1314711303));
                            readThread.Join();
                        }
                    } catch(Exception ) {
                    }
                    readThread = null;
                }
                // Set before the thread starts so that ReadLoop's first check of the loop
                // condition passes.
                isRunning = true;
                LogMfc.Debug(ck.yj(-1314711394));
                Thread mainThread = new Thread(new ThreadStart(ReadLoop));
                mainThread.Name = ck.yj(-1314711381);
                mainThread.Start();
                readThread = mainThread;
            }
        }
        /// <summary>
        /// Only clears the flag and lets the base class stop. The poll thread is not joined, and it
        /// resets the input cache itself when it exits.
        /// </summary>
        protected override void Stop() {
            LogMfc.Debug(ck.yj(-1314711462));
            isRunning = false;
            base.Stop();
        }
        /// <summary>
        /// Each pass refreshes the output cache first and then the input cache, in 120-register
        /// blocks, and then sleeps pollInterval. An interrupt ends the loop. After more than 10
        /// other failures in a row, the input cache is marked CommunicationError on every further
        /// failure until a pass succeeds.
        /// </summary>
        private void ReadLoop() {
            LogMfc.Debug(ck.yj(-1314711481) + pollInterval.ToString() + ck.yj(-1314734670));
            int tryCount = 0;
            while(isRunning) {
                try {
                    // Block k, starting at register 120·k, is read only when the highest index is
                    // above 120·k. With MaxOutputIndex 130, blocks 0 and 120 are read, that is
                    // absolute registers 512 to 751.
                    ReadOutputs((UInt16)0, 120);
                    if(IndexManagerWago.MaxOutputIndex > 120) {
                        ReadOutputs((UInt16)120, 120);
                    }
                    if(IndexManagerWago.MaxOutputIndex > 240) {
                        ReadOutputs((UInt16)240, 120);
                    }
                    if(IndexManagerWago.MaxOutputIndex > 360) {
                        ReadOutputs((UInt16)360, 120);
                    }
                    if(IndexManagerWago.MaxOutputIndex > 480) {
                        ReadOutputs((UInt16)480, 120);
                    }
                    // Same block scheme for inputs, starting at register 0 and gated by
                    // MaxInputIndex.
                    ReadInputs((UInt16)0, 120);
                    if(IndexManagerWago.MaxInputIndex > 120) {
                        ReadInputs((UInt16)120, 120);
                    }
                    if(IndexManagerWago.MaxInputIndex > 240) {
                        ReadInputs((UInt16)240, 120);
                    }
                    if(IndexManagerWago.MaxInputIndex > 360) {
                        ReadInputs((UInt16)360, 120);
                    }
                    if(IndexManagerWago.MaxInputIndex > 480) {
                        ReadInputs((UInt16)480, 120);
                    }
                    // tryCount is reset only after a full pass and its sleep, so it counts
                    // consecutive failing passes.
                    Thread.Sleep(pollInterval);
                    tryCount = 0;
                } catch(ThreadInterruptedException ) {
                    LogMfc.Debug(ck.yj(-1314711545));
                    isRunning = false;
                } catch(Exception exc) {
                    LogMfc.Debug(ck.yj(-1314711077) + exc.Message);
                    tryCount++;
                    // From the 11th consecutive failure onward, every input slot reads
                    // CommunicationError, so ports show an error instead of stale values.
                    if(tryCount > 10) {
                        ResetValues(NullReasons.CommunicationError);
                    }
                }
            }
            // Clears the reference Start waits on, then marks every input slot NoValue because the
            // cache is no longer being refreshed.
            readThread = null;
            ResetValues(NullReasons.NoValue);
            LogMfc.Debug(ck.yj(-1314711064));
        }
        /// <summary>
        /// Reads quantity holding registers at address 1 and stores them in inputValues at the same
        /// index as the register number.
        /// </summary>
        void ReadInputs(UInt16 registerAdress, ushort quantity) {
            DoubleN[] values = _modbus.ReadMulti(1, ReadFunctions.F3_Read_Holding_Registers, registerAdress, quantity, false);
            inputValues.CopyFromArray(values, registerAdress, quantity);
        }
        /// <summary>
        /// Output registers live 512 above the inputs on the device. The read adds 512, but the
        /// values are stored from cache index registerAdress.
        /// </summary>
        void ReadOutputs(UInt16 registerAdress, ushort quantity) {
            DoubleN[] values = _modbus.ReadMulti(1, ReadFunctions.F3_Read_Holding_Registers, (UInt16)(registerAdress + 512), quantity, false);
            outputValues.CopyFromArray(values, registerAdress, quantity);
        }
        /// <summary>
        /// Overwrites every input slot with the reason. outputValues is not touched.
        /// </summary>
        void ResetValues(NullReasons reason) {
            for(int i = 0; i < inputValues.Length; i++)
            {
                inputValues.SetValue(i, (DoubleN)reason);
            }
        }
        /// <summary>
        /// Runs only when a transport exists and reconnecting allows work to go on. Each branch
        /// depends on the module type, and the method returns OK whatever happens inside.
        /// ReadRegister also calls it to recover a module after repeated timeouts.
        /// </summary>
        public override ResultInfo InitializeModul(AnyModulMfc modul) {
            if(_modbus != null && ReConnect().CanContinue) {
                // For type 652, the first WagoWrite port's output register is written 4 and then
                // 0. After each write the method waits for the initialize bit in the cached input
                // register.
                if(modul.ModulType == 652) {
                    BasicPortBaseMfc port = (BasicPortBaseMfc)modul.PortListMfc.Values.FirstOrDefault(p => p.PortType == PortTypes.WagoWrite);
                    if(port != null) {
                        ModbusPortConfigItem cfg = ((IModbusPortConfig)port).ModbusConfig.Items[0];
                        // The acknowledgement is read from inputValues, which only ReadLoop
                        // refreshes. That is why there is a 50 ms pause and then up to 1000
                        // one-millisecond retries.
                        _modbus.WriteRegister(1, cfg.RegisterIDWagoOutput, (UInt16)0x04, false);
                        Thread.Sleep(50);
                        int i = 0;
                        bool b = AcknowledgeRBG(cfg.RegisterIDWagoInput);
                        for(; i < 1000 && !b; i++)
                        {
                            Thread.Sleep(1);
                            b = AcknowledgeRBG(cfg.RegisterIDWagoInput);
                        }
                        // Clearing the register again and waiting for the same bit finishes the
                        // sequence. If no acknowledgement comes, the method moves on without any
                        // error.
                        _modbus.WriteRegister(1, cfg.RegisterIDWagoOutput, (UInt16)0, false);
                        Thread.Sleep(50);
                        i = 0;
                        b = AcknowledgeRBG(cfg.RegisterIDWagoInput);
                        for(; i < 1000 && !b; i++)
                        {
                            Thread.Sleep(1);
                            b = AcknowledgeRBG(cfg.RegisterIDWagoInput);
                        }
                    }
                } else if(modul.ModulType == 649) {
                    // Types 649 and 647 build an M-Bus tunnel or a DALI mailbox connector and
                    // store it in the module's Parameter.
                    InitMBusWago(modul);
                } else if(modul.ModulType == 647) {
                    InitDaliWago(modul);
                }
            }
            return ResultInfo.OK;
        }
        /// <summary>
        /// Undoes what InitMBusWago or InitDaliWago attached. It detaches the event handler, closes
        /// the tunnel or stops the mailbox, and clears Parameter so a later init starts fresh.
        /// Other module types are left alone, and the method returns OK in every case.
        /// </summary>
        public override ResultInfo UnInitializeModul(AnyModulMfc modul) {
            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                // The init methods call this first when Parameter is already set, so a re-init
                // does not leave two handlers subscribed.
                if(modul.ModulType == 649) {
                    if(modul.Parameter != null) {
                        WagoMTConnector mtc = (WagoMTConnector)modul.Parameter;
                        mtc.WMbusTunnel.OnMbtMessageReceived -= WMbusTunnel_OnMbtMessageReceived;
                        mtc.WMbusTunnel.CloseMBusTunnnel(true);
                        modul.Parameter = null;
                    }
                    return ResultInfo.OK;
                } else if(modul.ModulType == 647) {
                    if(modul.Parameter != null) {
                        WagoDaliConnector mtc = (WagoDaliConnector)modul.Parameter;
                        mtc.OnMailBoxMessageRcvd -= DaliWago_OnMailBoxMessageRcvd;
                        mtc.StopMailBox();
                        modul.Parameter = null;
                    }
                    return ResultInfo.OK;
                }
            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
            return ResultInfo.OK;
        }
        /// <summary>
        /// Sends per-port configuration. RBG ports get a value derived from a device register, and
        /// analog ports on module type 511 get a register sequence that carries the Speed setting.
        /// Every other case is passed to the base class. The whole method runs under
        /// ConnectInfo.LockObject.
        /// </summary>
        public override ResultInfo SetPortConfig(BasicPortBaseMfc port) {
            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                // Reads one input register at 0xC from the device behind the tunnel, XORs it with
                // 0xAFDE, and writes the result to register 38. A read of 0x1234 gives 0xBDEA. A
                // missing value or a failed write is reported as InitializePortError.
                if(port.PortType == PortTypes.WagoRBG) {
                    try {
                        ModbusPortConfigItem cfg = ((IModbusPortConfig)port).ModbusConfig.Items[0];
                        int speed = Convert.ToInt32(port.Modul.Settings[CustomSettingsType.Speed]);
                        // The Speed setting is passed on as the wait budget for the reply. A
                        // missing setting throws and ends up in the catch below.
                        DoubleN t = ReadAnalogValue(port.Modul, speed, (byte)port.MAddress
                            , 0xc, cfg.RegisterIDWagoInput, cfg.RegisterIDWagoOutput
                            , ReadFunctions.F4_Read_Input_Registers, 1, port.Trace, DataTypes.Register, false, ByteOrders.High_Reg_High_Byte);
                        if(t.HasValue) {
                            int data = (int)t.Value ^ 0xAFDE;
                            if(!WriteTRConfig(port, 38, (UInt16)data, port.Trace).CanContinue) {
                                return new ResultInfo(SystemMessageId.InitializePortError, ck.yj(-1314760034));
                            }
                        } else {
                            return new ResultInfo(SystemMessageId.InitializePortError, ck.yj(-1314760034));
                        }
                    } catch(Exception exc) {
                        LogMfc.DebugExc(ck.yj(-1314711162), exc);
                        return new ResultInfo(SystemMessageId.InitializePortError, ck.yj(-1314760034));
                    }
                } else if(port.PortType == PortTypes.Analog || port.ConfigType == 7) {
                    if(port.Modul.ModulType == 511) {
                        try {
                            if(port.Modul.Settings.ContainsKey(CustomSettingsType.Speed)) {
                                ModbusPortConfigItem cfg = ((IModbusPortConfig)port).ModbusConfig.Items[0];
                                UInt16 speed = Convert.ToUInt16(port.Modul.Settings[CustomSettingsType.Speed]);
                                UInt16 registerValue;
                                byte lowByte, hightByte;
                                // The low byte 0b1100_0011 with a zero high byte gives the
                                // register value 0x00C3 (195). Later, 0b0000_0011 gives 3.
                                lowByte = 0b1100_0011;
                                hightByte = 0b00000000;
                                registerValue = lowByte;
                                registerValue += (UInt16)(hightByte << 8);
                                bool ok = true;
                                // addy is the register just below the output register, so addy + 1
                                // is the output register itself.
                                ushort addy = (UInt16)(cfg.RegisterIDWagoOutput - 1);

                                // The four writes run in order, each only if the previous one
                                // succeeded: addy gets 195, the output register gets 195, the
                                // output register gets the speed, and addy gets 3.
                                ok = _modbus.WriteRegister(1, addy, registerValue, port.Trace);
                                if(ok) {
                                    ok = _modbus.WriteRegister(1, cfg.RegisterIDWagoOutput, registerValue, port.Trace);
                                }
                                if(ok) {
                                    ok = _modbus.WriteRegister(1, (UInt16)(addy + 1), speed, port.Trace);
                                }
                                if(ok) {
                                    lowByte = 0b0000_0011;
                                    hightByte = 0b00000000;
                                    registerValue = lowByte;
                                    registerValue += (UInt16)(hightByte << 8);
                                    ok = _modbus.WriteRegister(1, addy, registerValue, port.Trace);
                                }
                                if(ok) {
                                    return ResultInfo.OK;
                                } else {
                                    return new ResultInfo(SystemMessageId.InitializePortError, ck.yj(-1314724616));
                                }
                            }
                        } catch(Exception exc) {
                            LogMfc.DebugExc(ck.yj(-1314711162), exc);
                            return new ResultInfo(SystemMessageId.InitializePortError, ck.yj(-1314724616));
                        }

                    }
                }
                return base.SetPortConfig(port);
            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
        }

        /// <summary>
        /// Writes the value of the port's current connector.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port) {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Writes one connector value directly to the device rather than through the caches. The
        /// write fails at once when the transport is closed. A connector without a value, or a
        /// config with no write function, leaves the device untouched and returns OK.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector) {
            if(!_modbus.IsOpen()) {
                LogMfc.Debug(ck.yj(-1314711205));
                return new ResultInfo(SystemMessageId.PortSetValueFailed, ck.yj(-1314746052));
            }
            try {
                IModbusPortConfig cc = (IModbusPortConfig)port;
                int itemNr = 0;
                // Connector IDs of Modbus ports start at 32 for config item 0, so connector 33
                // uses item 1.
                if(port is ModbusPortMfc) {
                    itemNr = connector.ConID - 32;
                }
                ModbusPortConfigItem cfg = cc.ModbusConfig.Items[itemNr];
                // _modbus.Write addresses by RegisterID, so the output register is swapped in for
                // the write. The saved ID is restored on every path, the finally block included.
                ushort saveRegisterID = cfg.RegisterID;
                try {
                    cfg.RegisterID = cfg.RegisterIDWagoOutput;
                    if(cfg.FunctionWrite > 0) {
                        if(connector.Value.HasValue) {
                            double value;
                            value = ConvertDoubleNToModbusValue(connector.Value, cfg, connector, port);
                            MonitorExt.Enter(ConnectInfo.LockObject);
                            try {
                                // The write goes to the module's own address. On success, the raw
                                // converted value, not the user value, is stored as the current
                                // pin value.
                                if(_modbus.Write((byte)port.Modul.Address, cfg, value, port.Trace)) {
                                    if(port != null) {
                                        port.Current.PinValue = (DoubleN)value;
                                    }
                                    cfg.RegisterID = saveRegisterID;
                                    return ResultInfo.OK;
                                }
                            } catch(TimeoutException ) {
                                LogMfc.Debug(String.Format(ck.yj(-1314711199), port.Modul.Address, cfg.Name, cfg.RegisterID, cfg.FunctionRead));
                            } catch(Exception exc) {
                                LogMfc.DebugExc(ck.yj(-1314710846) + port.Modul.Address + ck.yj(-1314748001), exc);
                            } finally {
                                MonitorExt.Exit(ConnectInfo.LockObject);
                            }
                            // Both a timeout and any other write exception end here as a command
                            // error that names the register and module address.
                            cfg.RegisterID = saveRegisterID;
                            return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { ck.yj(-1314758803) + cfg.RegisterID + ck.yj(-1314745672) + port.Modul.Address }, true);
                        }
                    } else {
                        if(port.Trace) {
                            LogMfc.Debug(ck.yj(-1314710882) + port.Name + ck.yj(-1314710860));
                        }
                    }
                } finally {
                    cfg.RegisterID = saveRegisterID;
                }
                return ResultInfo.OK;
            } catch(Exception exc) {
                LogMfc.DebugExc(ck.yj(-1314710958) + port.Modul.Address + ck.yj(-1314748001), exc);
                return new ResultInfo(exc, ck.yj(-1314745688));
            }
        }

        /// <summary>
        /// Reads the value of the port's current connector.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port) {
            return GetPortValue(port, port.Current);
        }
        /// <summary>
        /// Takes its value from inputValues rather than a fresh bus read, so the result is at most
        /// one poll pass old. It applies sensor-error checks and calibration, then range-checks and
        /// stores the value through SetValueFromCache.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector) {
            if(!_modbus.IsOpen()) {
                LogMfc.Debug(ck.yj(-1314710942));
                return new ResultInfo(SystemMessageId.PortGetValueFailed, ck.yj(-1314746052));
            }
            try {
                IModbusPortConfig cc = (IModbusPortConfig)port;
                int itemNr = 0;
                if(port is ModbusPortMfc) {
                    itemNr = connector.ConID - 32;
                }
                ModbusPortConfigItem cfg = cc.ModbusConfig.Items[itemNr];
                if(cfg.FunctionRead > 0) {
                    DoubleN t;
                    // Collects Quantity consecutive cached registers starting at the input
                    // register, so a two-register value at register 10 uses slots 10 and 11.
                    DoubleN[] val = new DoubleN[cfg.Quantity];
                    for(int i = cfg.RegisterIDWagoInput; i < (cfg.RegisterIDWagoInput + cfg.Quantity); i++)
                    {
                        val[i - cfg.RegisterIDWagoInput] = inputValues.GetValue(i);
                    }
                    t = _modbus.Decode(cfg, val);
                    DoubleN kalibri = (DoubleN)(DummyClass)null;
                    PortConnector basis = null;
                    // For temperature sensor configs, a reading that WagoRTDHelper flags is
                    // replaced by its NullReasons code. It then passes through SetValueFromCache
                    // as a reason instead of a number.
                    if(port.PortType == PortTypes.Temperature && TemperatureUtils.IsTemperatureSensor(port.ConfigType)) {
                        basis = ((TemperaturePortMfc)port).Kalibri;
                        NullReasons errorReason = WagoRTDHelper.CheckSensorValueByType((TemperaturePortType)port.ConfigType, t);
                        if(errorReason != NullReasons.HasValue) {
                            t = (DoubleN)errorReason;
                        }
                    }
                    // Custom temperature ports only take a calibration offset; no sensor check is
                    // done.
                    if(port.PortType == PortTypes.TemperatureCustom) {
                        basis = ((TemperaturePortCustomMfc)port).Kalibri;
                    }
                    if(port.PortType == PortTypes.Mixing) {
                        basis = ((MixingPortMfc)port).Kalibri;
                        NullReasons errorReason = WagoRTDHelper.CheckSensorValueByType((TemperaturePortType)port.ConfigType, t);
                        if(errorReason != NullReasons.HasValue) {
                            t = (DoubleN)errorReason;
                        }
                    }
                    // The calibration connector's value, if set, is added after unit conversion in
                    // SetValueFromCache.
                    if(basis != null) {
                        kalibri = basis.Value;
                    }
                    SetValueFromCache(t, cfg, connector, port, kalibri);
                } else {
                    if(port.Trace) {
                        LogMfc.Debug(ck.yj(-1314711000) + port.Name + ck.yj(-1314710578));
                    }
                }
                return ResultInfo.OK;
            } catch(Exception exc) {
                LogMfc.DebugExc(ck.yj(-1314710549) + port.Modul.Address.ToString() + ck.yj(-1314748001), exc);
                return new ResultInfo(exc, ck.yj(-1314745393));
            }
        }

        /// <summary>
        /// Reads 64 holding registers from 0x2030, where the device lists its modules, under
        /// ConnectInfo.LockObject. Listing stops at the first missing or non-positive entry.
        /// </summary>
        public override string[] GetAllModules() {
            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                // The array has 125 slots, but at most 64 are filled. Unfilled slots stay null, so
                // callers must stop at the first null.
                string[] modules = new string[125];
                DoubleN[] vals = _modbus.ReadMulti(1, ReadFunctions.F3_Read_Holding_Registers, 0x2030, 64, false);
                for(int i = 0; i < vals.Length; i++)
                {
                    if(vals[i] != (DoubleN)(DummyClass)null && vals[i].HasValueGT0) {
                        modules[i] = vals[i].Value.ToString();
                    } else {
                        break;
                    }
                }
                return modules;
            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
        }

        /// <summary>
        /// Turns a user value into the raw register value for the output module. It first
        /// multiplies by Divisor, then either builds a digital pin mask or scales linearly over the
        /// connector's Min..Max range into the module's raw span. Analog scaling assumes Max
        /// differs from Min.
        /// </summary>
        protected override double ConvertDoubleNToModbusValue(
            DoubleN inValue, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port) {
            double uitReutrn = inValue.Value * config.Divisor;
            double oneValueIsUnitX = 0;
            // Digital output module types share one register for several pins. PortExt rebuilds
            // the whole 16-bit mask from every output port on that register.
            if(port.Modul.ModulType == 523 ||
                port.Modul.ModulType == 516 ||
                port.Modul.ModulType == 502 ||
                port.Modul.ModulType == 508) {
                uitReutrn = PortExt(uitReutrn > 0, port, config);
            } else if(port.Modul.ModulType == 511) {
                // Type 511 maps the range to 0..0x7FE0 and keeps only bits 5 to 14. With Min 0,
                // Max 10 and value 5, the factor is 3273.6, the product is 16368 (0x3FF0), and
                // masking gives 16352 (0x3FE0).
                oneValueIsUnitX = (UInt16)(0x7fe0) / (connector.Max - connector.Min);
                uitReutrn = (uitReutrn - connector.Min) * oneValueIsUnitX;
                Int32 i = (int)uitReutrn & 0b111_1111_1110_0000;
                if(i < 0) {
                    uitReutrn = (UInt16)(Int16)i;
                } else {
                    uitReutrn = (UInt16)i;
                }
            } else if(port.Modul.ModulType == 563) {
                oneValueIsUnitX = (UInt16)(0xffff) / (connector.Max - connector.Min);
                uitReutrn = (uitReutrn - connector.Min) * oneValueIsUnitX;
            } else if(port.Modul.ModulType == 562) {
                oneValueIsUnitX = (UInt16)(0xfff0) / (connector.Max - connector.Min);
                uitReutrn = (uitReutrn - connector.Min) * oneValueIsUnitX;
            } else if(port.Modul.ModulType == 597) {
                oneValueIsUnitX = (UInt16)(0x8000) / (connector.Max - connector.Min);
                uitReutrn = (uitReutrn - connector.Min) * oneValueIsUnitX;
                if(uitReutrn == 0x8000) {
                    uitReutrn = 0x7fff;
                }
            }
            // With tracing on, logs the module type, the input value, the scaling factor when one
            // was used, and the raw result.
            if(port.Trace) {
                LogMfc.Debug(
                    ck.yj(-1314710597) + ((ModulTypes)port.Modul.ModulType).ToString()
                    + ck.yj(-1314710690) + inValue.ToString()
                    + (oneValueIsUnitX == 0 ? String.Empty : ck.yj(-1314710711) + oneValueIsUnitX.ToString())
                    + ck.yj(-1314710714) + uitReutrn.ToString());
            }
            return uitReutrn;
        }
        /// <summary>
        /// Turns a raw register value into a user value. Depending on the module type, it forms a
        /// digital 100/0 value, keeps an impulse total, extracts a pin bit, scales linearly back
        /// over Min..Max, or divides temperature readings by a fixed step. Divisor is always
        /// applied last.
        /// </summary>
        protected override DoubleN ConvertModbusValueToDoubleN(
            DoubleN inValue, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port) {
            double oneValueIsUnitX = 0;
            double dValue = inValue.Value;
            // For type 523, any positive raw value reads as 100 and anything else as 0.
            if(port.Modul.ModulType == 523) {
                dValue = dValue > 0 ? 100 : 0;
            }
            // Type 4041 keeps a running total through CalcTotal. When the Reset connector sits at
            // its Max, bit 5 (0x20) is pulsed in the register just below the output register for
            // 30 ms, and the port is flagged Resetted.
            if(port.Modul.ModulType == 4041) {
                ImpulsPortMfc p = (ImpulsPortMfc)port;
                double saveValue = dValue;
                dValue = p.CalcTotal(ResultInfo.OK, saveValue);
                if(p.Reset.Value == (DoubleN)p.Reset.Max) {
                    MonitorExt.Enter(ConnectInfo.LockObject);
                    try {
                        byte b1 = Common.Bits.SetBit((byte)0, 5, true);
                        _modbus.WriteRegister((byte)port.Modul.Address, (ushort)(config.RegisterIDWagoOutput - 1), b1, port.Trace);
                        Thread.Sleep(30);
                        _modbus.WriteRegister((byte)port.Modul.Address, (ushort)(config.RegisterIDWagoOutput - 1), 0, port.Trace);
                        p.Resetted = true;
                    } finally {
                        MonitorExt.Exit(ConnectInfo.LockObject);
                    } 
                }
            }
            // Digital input types pack up to 16 pins in one register. ExtractPortValue picks the
            // bit for this port's pin and yields 100 or 0.
            if(port.Modul.ModulType == 408 ||
                port.Modul.ModulType == 404 ||
                port.Modul.ModulType == 424 ||
                port.Modul.ModulType == 416) {
                dValue = ExtractPortValue((DoubleN)dValue, port.TempMAddress);
            }
            // Inverse of the output scaling: raw / (0x7FFF / range) + Min. With Min 0 and Max 100,
            // a raw 32767 gives 100 and 0 gives 0.
            if(port.Modul.ModulType == 468 || port.Modul.ModulType == 497) {
                oneValueIsUnitX = (UInt16)(0x7fff) / (connector.Max - connector.Min);
                dValue = dValue / oneValueIsUnitX + connector.Min;
            }
            if(port.Modul.ModulType == 455 || port.Modul.ModulType == 496) {
                oneValueIsUnitX = (UInt16)(0x7ff8) / (connector.Max - connector.Min);
                dValue = dValue / oneValueIsUnitX + connector.Min;
            }
            if(port.Modul.ModulType == 562) {
                oneValueIsUnitX = (UInt16)(0x7ff8) / (connector.Max - connector.Min);
                dValue = dValue / oneValueIsUnitX + connector.Min;
            }
            if(port.Modul.ModulType == 562) {
                oneValueIsUnitX = (UInt16)(0x7ffe) / (connector.Max - connector.Min);
                dValue = dValue / oneValueIsUnitX + connector.Min;
            }
            // Type 563 inverts the full 0..0xFFFF scaling used for writing.
            if(port.Modul.ModulType == 563) {
                oneValueIsUnitX = (UInt16)(0xffff) / (connector.Max - connector.Min);
                dValue = dValue / oneValueIsUnitX + connector.Min;
            }
            // On types 450 and 451, temperature and mixing configs 2, 55 and 53 report hundredths
            // of a degree, so 2150 becomes 21.5. The configs in the next group report tenths, and
            // temperature config 6 reports twentieths.
            if(port.Modul.ModulType == 450 ||
                port.Modul.ModulType == 451) {
                if((port.PortType == PortTypes.Temperature &&
                    (port.ConfigType == 2 ||
                    port.ConfigType == 55 ||
                    port.ConfigType == 53))
                    || (port.PortType == PortTypes.Mixing &&
                    (port.ConfigType == 2 ||
                    port.ConfigType == 55 ||
                    port.ConfigType == 53))) {
                    dValue /= 100.0;
                } else if((port.PortType == PortTypes.Temperature &&
                    (port.ConfigType == 58 ||
                    port.ConfigType == 57 ||
                    port.ConfigType == 59 ||
                    port.ConfigType == 56 ||
                    port.ConfigType == 51 ||
                    port.ConfigType == 54 ||
                    port.ConfigType == 52 ||
                    port.ConfigType == 50)
                   )
                   || (port.PortType == PortTypes.Mixing &&
                    (port.ConfigType == 58 ||
                    port.ConfigType == 57 ||
                    port.ConfigType == 59 ||
                    port.ConfigType == 56 ||
                    port.ConfigType == 51 ||
                    port.ConfigType == 54 ||
                    port.ConfigType == 52 ||
                    port.ConfigType == 50)
                   )) {
                    dValue /= 10.0;
                } else if(port.PortType == PortTypes.Temperature && port.ConfigType == 6) {
                    oneValueIsUnitX = 20;
                    dValue /= oneValueIsUnitX;
                }
            }
            // Dividing by Divisor here mirrors the multiplication done first in
            // ConvertDoubleNToModbusValue.
            dValue /= config.Divisor;
            if(port.Trace) {
                LogMfc.Debug(
                                ck.yj(-1314710670) + ((ModulTypes)port.Modul.ModulType).ToString()
                                + ck.yj(-1314710690) + inValue.ToString()
                                + (oneValueIsUnitX == 0 ? String.Empty : ck.yj(-1314710711) + oneValueIsUnitX.ToString())
                                + ck.yj(-1314710714) + dValue.ToString());
            }
            return (DoubleN)dValue;
        }
        /// <summary>
        /// Converts a raw value, adds any calibration offset, and stores the result on the
        /// connector with a tolerance band. Values inside Min..Max are stored as they are, values
        /// just outside are clamped, and values beyond the tolerance become OutOfRange. A raw value
        /// that is already a null reason is passed on unchanged.
        /// </summary>
        private void SetValueFromCache(DoubleN inValue, ModbusPortConfigItem config, PortConnector connector,
            BasicPortBaseMfc port, DoubleN kalibri) {
            if(inValue.HasValue) {
                DoubleN valueToSet = ConvertModbusValueToDoubleN(inValue, config, connector, port);
                if(port.Trace) {
                    LogMfc.Debug(String.Format(ck.yj(-1314760285),
                        port.Modul.Address, config.RegisterIDWagoInput, config.FunctionRead, inValue, connector.Min, connector.Max, valueToSet));
                }
                // Calibration is added after unit conversion, so it is in user units, not raw
                // counts.
                if(kalibri != (DoubleN)(DummyClass)null && kalibri.HasValue) {
                    valueToSet += (DoubleN)kalibri.Value;
                }
                // With Min 0, Max 100 and a lower tolerance of 2, a value of -1 is stored as 0,
                // while -3 becomes OutOfRange.
                if(valueToSet > (DoubleN)connector.Max || valueToSet < (DoubleN)connector.Min) {
                    if(valueToSet < (DoubleN)(connector.Min - connector.Port.OutOfRangeToleranceDown) ||
                        valueToSet > (DoubleN)(connector.Max + connector.Port.OutOfRangeToleranceUp)) {
                        connector.SetValueFromPin((DoubleN)NullReasons.OutOfRange, port.ReadBeforeWrite);
                        return;
                    } else if(valueToSet < (DoubleN)connector.Min) {
                        valueToSet = (DoubleN)connector.Min;
                        connector.SetValueFromPin(valueToSet, port.ReadBeforeWrite, true);
                        return;
                    } else if(valueToSet > (DoubleN)connector.Max) {
                        valueToSet = (DoubleN)connector.Max;
                        connector.SetValueFromPin(valueToSet, port.ReadBeforeWrite, true);
                        return;
                    }
                } else {
                    connector.SetValueFromPin(valueToSet, port.ReadBeforeWrite, true);
                    return;
                }
            } else {
                // Error reasons, such as the sensor codes set by GetPortValue, reach the connector
                // without conversion.
                connector.SetValueFromPin(inValue, port.ReadBeforeWrite, true);
            }
        }
        /// <summary>
        /// Collects the modules attached to this interface and lets the index manager derive the
        /// register layout, which sets how far ReadLoop polls.
        /// </summary>
        public override void CreateIndexes(CommunicationInterface interf) {
            List<AnyModulMfc> wagoModules = new List<AnyModulMfc>();
            foreach(AnyModulMfc module in interf.Schema.ModulesMfc.Values) {
                if(module != null) {
                    if(module.ConnectionObject.ID == interf.ID) {
                        // Schemas below version 24 have no hardware series check, so every module
                        // on the interface is taken. Newer ones take only Wago750 series modules.
                        if(interf.Schema.VersionNumber < 24 || module.HWSerie == HWSeries.Wago750) {
                            wagoModules.Add(module);
                        }

                    }
                }
            }
            if(wagoModules.Count > 0) {
                LogMfc.Debug(ck.yj(-1314710763) + wagoModules.Count.ToString() + ck.yj(-1314669395));
                IndexManagerWago.GenerateIndexes(wagoModules);
                LogMfc.Debug(ck.yj(-1314710743) + IndexManagerWago.Cache.Count.ToString() + ck.yj(-1314669441));
                foreach(string s in IndexManagerWago.Cache)
                {
                    LogMfc.Debug(s);
                }
            }
        }
        /// <summary>
        /// Returns 100 when the bit for pin 1 to 16 is set in the raw register and 0 otherwise. Pin
        /// numbers outside 1 to 16 always give 0. The raw value is truncated to 16 bits first.
        /// </summary>
        private int ExtractPortValue(DoubleN inValue, ushort pin) {
            bool pinIsSet = false;
            WagoPorts data = (WagoPorts)(UInt16)inValue.Value;
            if(pin == (ushort)1) {
                pinIsSet = (data & WagoPorts.Pin1) == WagoPorts.Pin1;
            } else if(pin == (ushort)2) {
                pinIsSet = (data & WagoPorts.Pin2) == WagoPorts.Pin2;
            } else if(pin == (ushort)3) {
                pinIsSet = (data & WagoPorts.Pin3) == WagoPorts.Pin3;
            } else if(pin == (ushort)4) {
                pinIsSet = (data & WagoPorts.Pin4) == WagoPorts.Pin4;
            } else if(pin == (ushort)5) {
                pinIsSet = (data & WagoPorts.Pin5) == WagoPorts.Pin5;
            } else if(pin == (ushort)6) {
                pinIsSet = (data & WagoPorts.Pin6) == WagoPorts.Pin6;
            } else if(pin == (ushort)7) {
                pinIsSet = (data & WagoPorts.Pin7) == WagoPorts.Pin7;
            } else if(pin == (ushort)8) {
                pinIsSet = (data & WagoPorts.Pin8) == WagoPorts.Pin8;
            } else if(pin == (ushort)9) {
                pinIsSet = (data & WagoPorts.Pin9) == WagoPorts.Pin9;
            } else if(pin == (ushort)10) {
                pinIsSet = (data & WagoPorts.Pin10) == WagoPorts.Pin10;
            } else if(pin == (ushort)11) {
                pinIsSet = (data & WagoPorts.Pin11) == WagoPorts.Pin11;
            } else if(pin == (ushort)12) {
                pinIsSet = (data & WagoPorts.Pin12) == WagoPorts.Pin12;
            } else if(pin == (ushort)13) {
                pinIsSet = (data & WagoPorts.Pin13) == WagoPorts.Pin13;
            } else if(pin == (ushort)14) {
                pinIsSet = (data & WagoPorts.Pin14) == WagoPorts.Pin14;
            } else if(pin == (ushort)15) {
                pinIsSet = (data & WagoPorts.Pin15) == WagoPorts.Pin15;
            } else if(pin == (ushort)16) {
                pinIsSet = (data & WagoPorts.Pin16) == WagoPorts.Pin16;
            }
            // 100 and 0 are the on and off levels the digital connectors use throughout this
            // class.
            if(pinIsSet) {
                return 100;
            }
            return 0;
        }
        /// <summary>
        /// Builds the full output word for a shared register. It starts from no pins and ORs in the
        /// pin of every output port on the same output register whose current value is positive,
        /// then adds this port's pin from the new value.
        /// </summary>
        private UInt16 PortExt(bool currentValue, BasicPortBaseMfc port, ModbusPortConfigItem config) {
            WagoPorts newValue = WagoPorts.None;
            foreach(BasicPortBaseMfc p in ConnectInfo.OutputPorts.Values)
            {
                if(p != null) {
                    ModbusPortConfigItem pcfg = ((IModbusPortConfig)p).ModbusConfig.Items[0];
                    // Ports are matched by the output register of config item 0, so every port on
                    // one output module contributes to the same word.
                    if(config.RegisterIDWagoOutput == pcfg.RegisterIDWagoOutput) {
                        newValue = PortExt(newValue, p.TempMAddress, p.Current.Value.HasValueGT0, port.Trace);
                        if(port.Trace) {
                            LogMfc.Debug(ck.yj(-1314669457) + p.Name + ck.yj(-1314778315) + p.Modul.Address.ToString() +
                                ck.yj(-1314669540) + p.TempMAddress.ToString() +
                                ck.yj(-1314669558) + p.Current.Value.HasValueGT0.ToString() + ck.yj(-1314669511) + newValue.ToString());
                        }
                    }
                }
            }
            // This port is applied last, with the value being written rather than its stored
            // current value.
            newValue = PortExt(newValue, port.TempMAddress, currentValue, port.Trace);
            if(port.Trace) {
                LogMfc.Debug(ck.yj(-1314669457) + port.Name + ck.yj(-1314778315) + port.Modul.Address.ToString() +
                    ck.yj(-1314669540) + port.TempMAddress.ToString() +
                    ck.yj(-1314669558) + currentValue.ToString() + ck.yj(-1314669069) + newValue.ToString());
            }
            return (UInt16)newValue;
        }
        /// <summary>
        /// Maps pin 1 to 16 to its flag and ORs it into data when onNotOff is true. Other pin
        /// numbers add nothing.
        /// </summary>
        private WagoPorts PortExt(WagoPorts data, UInt16 pin, bool onNotOff, bool trace) {
            WagoPorts wagoPort = WagoPorts.None;
            if(pin == (ushort)1) {
                wagoPort = WagoPorts.Pin1;
            } else if(pin == (ushort)2) {
                wagoPort = WagoPorts.Pin2;
            } else if(pin == (ushort)3) {
                wagoPort = WagoPorts.Pin3;
            } else if(pin == (ushort)4) {
                wagoPort = WagoPorts.Pin4;
            } else if(pin == (ushort)5) {
                wagoPort = WagoPorts.Pin5;
            } else if(pin == (ushort)6) {
                wagoPort = WagoPorts.Pin6;
            } else if(pin == (ushort)7) {
                wagoPort = WagoPorts.Pin7;
            } else if(pin == (ushort)8) {
                wagoPort = WagoPorts.Pin8;
            } else if(pin == (ushort)9) {
                wagoPort = WagoPorts.Pin9;
            } else if(pin == (ushort)10) {
                wagoPort = WagoPorts.Pin10;
            } else if(pin == (ushort)11) {
                wagoPort = WagoPorts.Pin11;
            } else if(pin == (ushort)12) {
                wagoPort = WagoPorts.Pin12;
            } else if(pin == (ushort)13) {
                wagoPort = WagoPorts.Pin13;
            } else if(pin == (ushort)14) {
                wagoPort = WagoPorts.Pin14;
            } else if(pin == (ushort)15) {
                wagoPort = WagoPorts.Pin15;
            } else if(pin == (ushort)16) {
                wagoPort = WagoPorts.Pin16;
            }
            if(onNotOff) {
                data = data | wagoPort;
            } else {
                // When onNotOff is false, the expression leaves data as it was. A pin ends up off
                // only when no port in the rebuild that starts from WagoPorts.None sets it.
                data = data | (data & wagoPort);
            }
            return data;
        }

        /// <summary>
        /// Reads twelve electrical quantities for one phase in three rounds. Each round writes four
        /// selector registers and then reads four 32-bit results through ReadPowerValues. The
        /// current connector gets 100 after all three rounds and 0 if anything throws.
        /// </summary>
        public void GetThreePowerMeasureValues(ThreePowerMeasurePortMfc port) {
            ushort[] registers;
            byte phase;
            ResultInfo ri = ResultInfo.OK;
            try {
                registers = new ushort[4];
                bool useFactor;
                ushort outputRegister, inputRegister;
                MonitorExt.Enter(ConnectInfo.LockObject);
                try {
                    // Configs 2 and 3 multiply current-like and power-like results by 5 in
                    // ReadPowerValues.
                    useFactor = port.ConfigType == 2 || port.ConfigType == 3;
                    // Phase is MAddress - 1, so MAddress 2 gives phase 1 and registers[0] = 257.
                    phase = (byte)(port.MAddress - 1);
                    registers[0] = (ushort)(256 + phase);
                    // The second selector word depends on the module type. Any type other than 495
                    // gets 2304.
                    if(port.Modul.ModulType == 494) {
                        registers[1] = 2304;
                    } else if(port.Modul.ModulType == 495) {
                        registers[1] = 2560;
                    } else {
                        registers[1] = 2304;
                    }
                    // Each selector word packs two measurement IDs shifted by the phase. Which
                    // connector each of the four results goes to is set by ReadPowerValues.
                    registers[2] = MakeRegisterValue(MetIds.Strom, MetIds.Spannung, phase);
                    registers[3] = MakeRegisterValue(MetIds.Blindleistung, MetIds.CosPhi, phase);
                    // The lock covers only the selector write. ReadPowerValues takes it again for
                    // its read, so other traffic can run between selecting and reading.
                    outputRegister = port.ModbusConfig.Items[0].RegisterIDWagoOutput;
                    // Results start four registers above the configured input register.
                    inputRegister = (ushort)(port.ModbusConfig.Items[0].RegisterIDWagoInput + 4);
                    _modbus.WriteMultiRegister(1, outputRegister, registers, port.Trace);
                } finally {
                    MonitorExt.Exit(ConnectInfo.LockObject);
                }
                // Round one covers Strom, Spannung, Blindleistung and cosphi.
                ReadPowerValues(port, inputRegister, ri, port.Strom, useFactor, port.Spannung, false, port.Blindleistung, useFactor, port.cosphi, false);
                // Round two selects Frequenz, Leistungsfaktor, Scheinleistung and Wirkenergie
                // using the same four-register layout.
                MonitorExt.Enter(ConnectInfo.LockObject);
                try {
                    registers[2] = MakeRegisterValue(MetIds.Frequenz, MetIds.Leistungsfaktor, phase);
                    registers[3] = MakeRegisterValue(MetIds.Scheinleistung, MetIds.Wirkenergie, phase);
                    _modbus.WriteMultiRegister(1, outputRegister, registers, port.Trace);
                } finally {
                    MonitorExt.Exit(ConnectInfo.LockObject);
                }
                ReadPowerValues(port, inputRegister, ri, port.Frequenz, false, port.Leistungsfaktor, false, port.Scheinleistung, useFactor, port.Wirkenergie, false);
                // Round three ends with cosphi, or with StromNullleiter for configs 1 and 3, which
                // then also uses the factor.
                PortConnector lastConnector = port.cosphi;
                bool lastFactor = false;
                MonitorExt.Enter(ConnectInfo.LockObject);
                try {
                    MetIds lastMetId = MetIds.CosPhi;
                    if(port.ConfigType == 1 || port.ConfigType == 3) {
                        lastFactor = useFactor;
                        lastMetId = MetIds.StromNullleiter;
                        lastConnector = port.StromNullleiter;
                    }
                    registers[2] = MakeRegisterValue(MetIds.WirkenergieBezug, MetIds.WirkenergieLieferung, phase);
                    registers[3] = MakeRegisterValue(MetIds.Wirkleistung, lastMetId, phase);
                    _modbus.WriteMultiRegister(1, outputRegister, registers, port.Trace);
                } finally {
                    MonitorExt.Exit(ConnectInfo.LockObject);
                }
                ReadPowerValues(port, inputRegister, ri, port.WirkenergieBezug, false, port.WirkenergieLieferung, false, port.Wirkleistung, useFactor, lastConnector, lastFactor);
                // 100 marks the port as read successfully.
                ConnectorValueSetInput(port.Current, 100, ri);
            } catch(Exception ) {
                // 0 marks the read as failed. Connectors already set in earlier rounds keep their
                // values.
                if(port.Current != null) {
                    ConnectorValueSetInput(port.Current, 0, ri);
                }
            }
        }

        /// <summary>
        /// Waits measureWait, reads eight registers, and forms four little-endian 32-bit integers
        /// from register pairs, low word first. Each integer is divided by 10^DecimalPlaces of its
        /// connector, multiplied by 5 where a factor applies, and stored.
        /// </summary>
        private void ReadPowerValues(ThreePowerMeasurePortMfc port, ushort register, ResultInfo ri,
            PortConnector first, bool firstFactor, PortConnector second, bool secondFactor,
            PortConnector third, bool thirdFactor, PortConnector fourth, bool fourthFactor) {
            Thread.Sleep(measureWait);
            DoubleN[] values;
            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                // Read at address 1 under ConnectInfo.LockObject.
                values = _modbus.ReadMulti(1, ReadFunctions.F3_Read_Holding_Registers, register, 8, port.Trace);
            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
            byte factorFirst = 1;
            byte factorSecond = 1;
            byte factorThird = 1;
            byte factorFourth = 1;
            // A factor of 5 applies only to the quantities the caller flags.
            if(firstFactor) {
                factorFirst = 5;
            }
            if(secondFactor) {
                factorSecond = 5;
            }
            if(thirdFactor) {
                factorThird = 5;
            }
            if(fourthFactor) {
                factorFourth = 5;
            }
            // Registers 0x0010 and 0x0001 give the bytes 10 00 01 00, that is 65552. With
            // DecimalPlaces 2, this is stored as 655.52.
            byte[] bytes = new byte[] { (byte)(values[0].Value % 256), (byte)(values[0].Value / 256), (byte)(values[1].Value % 256), (byte)(values[1].Value / 256) };
            // The first pair belongs to the ID in the low byte of the selector word, which is the
            // second ID passed to MakeRegisterValue. That is why pairs go to second, first, fourth
            // and third in that order.
            ConnectorValueSetInput(second, BitConverter.ToInt32(bytes, 0) / Math.Pow(10, second.DecimalPlaces) * factorSecond, ri);
            bytes = new byte[] { (byte)(values[2].Value % 256), (byte)(values[2].Value / 256), (byte)(values[3].Value % 256), (byte)(values[3].Value / 256) };
            ConnectorValueSetInput(first, BitConverter.ToInt32(bytes, 0) / Math.Pow(10, first.DecimalPlaces) * factorFirst, ri);
            bytes = new byte[] { (byte)(values[4].Value % 256), (byte)(values[4].Value / 256), (byte)(values[5].Value % 256), (byte)(values[5].Value / 256) };
            ConnectorValueSetInput(fourth, BitConverter.ToInt32(bytes, 0) / Math.Pow(10, fourth.DecimalPlaces) * factorFourth, ri);
            bytes = new byte[] { (byte)(values[6].Value % 256), (byte)(values[6].Value / 256), (byte)(values[7].Value % 256), (byte)(values[7].Value / 256) };
            ConnectorValueSetInput(third, BitConverter.ToInt32(bytes, 0) / Math.Pow(10, third.DecimalPlaces) * factorThird, ri);
        }

        /// <summary>
        /// Places metId2 + phase in the low byte and metId1 + phase in the high byte on a
        /// little-endian host. IDs 3 and 5 with phase 1 give 0x0406. Byte sums above 255 wrap.
        /// </summary>
        protected ushort MakeRegisterValue(MetIds metId1, MetIds metId2, byte phase) {
            return BitConverter.ToUInt16(new byte[] { (byte)((byte)metId2 + phase), (byte)((byte)metId1 + phase) }, 0);
        }

        /// <summary>
        /// Stores a numeric reading on a connector with the same clamp-or-OutOfRange band as
        /// SetValueFromCache, and returns ri with any new message added. Callers that drop the
        /// return value lose that message.
        /// </summary>
        protected ResultInfo ConnectorValueSetInput(PortConnector pcon, double dValue, ResultInfo ri) {
            // When the running result already says stop, the connector is marked
            // CommunicationError instead of taking the value.
            if(ri.MustStop) {
                pcon.SetValueFromPin((DoubleN)NullReasons.CommunicationError, false);
                return ri;
            }
            if(dValue < pcon.Min || dValue > pcon.Max) {
                // Only values beyond the tolerance band add a ValueOutOfRange message. Values just
                // outside Min..Max are clamped without a message.
                if(dValue < pcon.Min - pcon.Port.OutOfRangeToleranceDown || dValue > pcon.Max + pcon.Port.OutOfRangeToleranceUp) {
                    pcon.SetValueFromPin((DoubleN)NullReasons.OutOfRange, false);
                    ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { dValue.ToString(), pcon.Port.GetModulInfo() }, true));
                } else if(dValue < pcon.Min) {
                    dValue = pcon.Min;
                    pcon.SetValueFromPin((DoubleN)dValue, false);
                } else if(dValue > pcon.Max) {
                    dValue = pcon.Max;
                    pcon.SetValueFromPin((DoubleN)dValue, false);
                }
            } else {
                pcon.SetValueFromPin((DoubleN)dValue, false);
            }
            return ri;
        }

        /// <summary>
        /// Creates a DALI connector on a mailbox carried over the module's input and output
        /// registers and stores it in the module's Parameter. Every DALI send method casts
        /// Parameter back to this connector. Nothing is created when the module has no WagoDali
        /// port.
        /// </summary>
        internal void InitDaliWago(AnyModulMfc module) {
            // Tears down any earlier connector first so its handler and mailbox do not linger.
            if(module.Parameter != null) {
                UnInitializeModul(module);
            }
            BasicPortBaseMfc op = (BasicPortBaseMfc)module.PortListMfc.Values.FirstOrDefault(p => p.PortType == PortTypes.WagoDali);
            if(op != null) {
                UInt16 registerTimeout = 10;
                ModbusPortConfigItem cfg = ((IModbusPortConfig)op).ModbusConfig.Items[0];
                LogMfc.Debug(String.Format(ck.yj(-1314712368), module.Address, registerTimeout));
                WagoDaliConnector dc = new WagoDaliConnector(
                    new MailboxOverModbusTCP(
                        module, cfg.RegisterIDWagoInput, cfg.RegisterIDWagoOutput
                        , 1, 100, module.Address),
                        registerTimeout
                       );
                // The handler is attached before the mailbox starts, so replies to the first
                // commands are not lost.
                dc.OnMailBoxMessageRcvd += new EventHandler<MbxRcvMessage>(DaliWago_OnMailBoxMessageRcvd);
                module.Parameter = dc;
                dc.StartMailBox();
            }
        }

        /// <summary>
        /// Receives asynchronous DALI replies. It matches each reply to the connector that sent the
        /// command by protocol and sequence ID, then stores the first response byte as a level,
        /// state, error flag or raw value. Voltage measurements and replies without response data
        /// take the later branches.
        /// </summary>
        private void DaliWago_OnMailBoxMessageRcvd(object sender, MbxRcvMessage message) {
            WagoDaliConnector dc = (WagoDaliConnector)sender;
            PortConnector pc = dc.GetConnectorForSequenceId(message.ProtocolId, message.SequenceId);
            // Replies that match no connector, or that carry no response data, skip to the
            // branches below.
            if(pc != null && message.ResponseData != null && message.ResponseData.Length > 0) {
                BasicPortBaseMfc port = (BasicPortBaseMfc)pc.Port;
                DaliPortMfc dp = (DaliPortMfc)port;
                byte values = message.ResponseData[0];
                if(port.Trace || dc.Trace) {
                    LogMfc.Debug(String.Format(ck.yj(-1314712431), values,
                    port.Modul.Address, dp.MAddress, port.Name, (DaliPortType)port.ConfigType, message.ProtocolId, message.SequenceId));
                }
                // Config 4 ports send configured commands, so the byte goes to the requesting
                // connector as it is.
                if(dp.ConfigType == 4) {
                    pc.SetValueFromPin((DoubleN)(double)values, port.ReadBeforeWrite, true);
                } else {
                    switch(DetermineDaliCommandFromConnector(dp, pc)) {
                        case DaliCommandNumber.QueryStatus:
                            dp.State.SetValueFromPin((DoubleN)(double)values, port.ReadBeforeWrite, true);
                            // Bits 0, 1 and 7 of the status byte set Error to 100. Any other
                            // status leaves it at 0, while State gets the whole byte.
                            if(Common.Bits.IsBitSet(values, 0) || Common.Bits.IsBitSet(values, 1) || Common.Bits.IsBitSet(values, 7)) {
                                dp.Error.SetValueFromPin((DoubleN)100, port.ReadBeforeWrite, true);
                            } else {
                                dp.Error.SetValueFromPin((DoubleN)0, port.ReadBeforeWrite, true);
                            }
                            break;

                        case DaliCommandNumber.QueryActualLevel:
                            // Connector 14 takes the level itself. For other connectors, the level
                            // goes to State unless the port's config is 1.
                            if(pc.ConID == 14) {
                                pc.SetValueFromPin((DoubleN)(double)values, port.ReadBeforeWrite, true);
                            } else if(dp.ConfigType != 1) {
                                dp.State.SetValueFromPin((DoubleN)(double)values, port.ReadBeforeWrite, true);
                            }
                            break;
                        case DaliCommandNumber.QueryLampFailure:
                            if(values > 0) {
                                pc.SetValueFromPin((DoubleN)100, port.ReadBeforeWrite, true);
                            } else {
                                pc.SetValueFromPin((DoubleN)0, port.ReadBeforeWrite, true);
                            }
                            break;
                    }
                }
            } else if(message.ProtocolId == ProtocolId.DaliMeasureVoltage) {
                // Reached only when no connector matched or no response data was present.
                dc.CollectBusVoltage(message.ResponseData);
            } else if(pc != null) {
                // Without response data, byte 1 of the raw frame is used. Config 4 ports store it
                // through SetValueFromPin, and connector 15 gets it assigned directly.
                if(pc != null && message.RawValue.Length > 1) {
                    if(pc.Port.ConfigType == 4) {
                        pc.SetValueFromPin((DoubleN)(double)message.RawValue[1], false, true);
                    } else if(pc.ConID == 15) {
                        pc.Value = (DoubleN)(double)message.RawValue[1];
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as the two-argument version, without the special-command variant.
        /// </summary>
        private AddressType ConvPortDaliAddressTypeToWagoAddressType(DaliPortType portType) {
            return ConvPortDaliAddressTypeToWagoAddressType(portType, false);
        }

        /// <summary>
        /// Maps the port's DALI type to the connector's address type. Special commands get the
        /// Special variants: broadcast and group map to their own types, while individual, actor,
        /// scene and unknown types share the indirect types.
        /// </summary>
        private AddressType ConvPortDaliAddressTypeToWagoAddressType(DaliPortType portType, bool special) {
            switch(portType) {
                case DaliPortType.Broadcast:
                    if(special) {
                        return AddressType.DirectSpecialCmds;
                    } else {
                        return AddressType.Broadcast;
                    }
                case DaliPortType.Individual:
                case DaliPortType.Actor:
                case DaliPortType.Scene:
                    if(special) {
                        return AddressType.IndirectSpecialCmds;
                    } else {
                        return AddressType.IndirectArco;
                    }
                case DaliPortType.Group:
                    if(special) {
                        return AddressType.IndirectSpecialCmdsGroup;
                    } else {
                        return AddressType.IndirectArcoGroup;
                    }
                default:
                    if(special) {
                        return AddressType.IndirectSpecialCmds;
                    } else {
                        return AddressType.IndirectArco;
                    }
            }
        }

        /// <summary>
        /// The gear ID passed along with generic DALI commands is always 0.
        /// </summary>
        private byte CalculateDaliGearIDForArco() {
            return 0;
        }

        /// <summary>
        /// Converts the port's MAddress to a DALI address. Scene ports then subtract 16, so a
        /// helper result of 19 becomes scene 3. Byte subtraction wraps below 16.
        /// </summary>
        private byte CalculateDaliGearIDForSpecialCmd(DaliPortType daliType, DaliPortMfc port, byte mAddress) {
            byte returnValue = DaliCommandGenerator.GetDaliAdressFromMAdress(port, mAddress);
            if(daliType == DaliPortType.Scene) {
                returnValue -= 16;
            }
            return returnValue;
        }

        /// <summary>
        /// Sends the query that matches the connector and returns once the send succeeds. The value
        /// itself arrives later in DaliWago_OnMailBoxMessageRcvd. A config item missing for a
        /// config 4 port marks the connector ConfigError and returns OK.
        /// </summary>
        internal ResultInfo GetPortValueDALI(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                DaliPortType daliType = (DaliPortType)port.ConfigType;
                byte addyDaliID = (byte)port.MAddress;
                addyDaliID = CalculateDaliGearIDForSpecialCmd(daliType, port, addyDaliID);
                DaliCommandNumber cmd = DaliCommandNumber.QueryActualLevel;
                if(port.ConfigType == 4) {
                    // Connector IDs from 32 index the port's configured DALI items, as with the
                    // Modbus items.
                    if(connector.ConID - 32 < port.Config.Items.Length) {
                        DaliPortConfigItem daliConfig = port.Config.Items[connector.ConID - 32];
                        if(daliConfig != null) {
                            cmd = daliConfig.Command;
                        } else {
                            connector.SetValueFromPin((DoubleN)NullReasons.ConfigError, true);
                            return ResultInfo.OK;
                        }
                    } else {
                        connector.SetValueFromPin((DoubleN)NullReasons.ConfigError, true);
                        return ResultInfo.OK;
                    }
                } else {
                    // Value, State and Error connectors query the actual level, the status and
                    // lamp failure. Any other connector yields None, which sends nothing and
                    // reports an error.
                    cmd = DetermineDaliCommandFromConnector(port, connector);
                }
                try {
                    bool isOk = false;
                    // A successful send sets the port's current connector to 100.
                    isOk = DaliSendCmdToAddress(connector, dc, daliType, cmd, addyDaliID, isOk);
                    if(isOk) {
                        ConnectorValueSetInput(port.Current, 100, ri);
                        return ri;
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { String.Format(ck.yj(-1314712469), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, addyDaliID, cmd) }, true);
                } catch(TimeoutException ) {
                    LogMfc.Debug(String.Format(ck.yj(-1314712099), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, addyDaliID, cmd));
                    // The connector is marked CommunicationError only after its third timeout, or
                    // when the connection has already needed more than two retries.
                    connector.TimeoutCount++;
                    if(connector.TimeoutCount > 2 || ConnectRetries > 2) {
                        connector.SetValueFromPin((DoubleN)NullReasons.CommunicationError, true);
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { String.Format(ck.yj(-1314712469), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, addyDaliID, cmd) }, true);
                }
            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314712136));
            }
        }

        /// <summary>
        /// Picks the DALI query for a connector. The same mapping is used when a reply comes back,
        /// so the reply reaches the matching State, Error or level connector.
        /// </summary>
        private DaliCommandNumber DetermineDaliCommandFromConnector(DaliPortMfc p, PortConnector pc) {
            DaliCommandNumber returnValue = DaliCommandNumber.QueryActualLevel;
            switch((DaliPortMfc.Connectors)pc.ConID) {
                case DaliPortMfc.Connectors.Value:
                    returnValue = DaliCommandNumber.QueryActualLevel;
                    break;
                case DaliPortMfc.Connectors.State:
                    returnValue = DaliCommandNumber.QueryStatus;
                    break;
                case DaliPortMfc.Connectors.Error:
                    returnValue = DaliCommandNumber.QueryLampFailure;
                    break;
                // Unknown connectors return None, which DaliSendCmdToAddress does not send.
                default:
                    returnValue = DaliCommandNumber.None;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Reads one status register and sets State, and for non-broadcast ports also Error, from a
        /// pair of adjacent bits. Scene ports (config 3) are skipped entirely. Success sets Current
        /// to 100, and any exception sets it to 0.
        /// </summary>
        internal void ReadStatesFromModuls(DaliPortMfc port) {
            ResultInfo ri = ResultInfo.OK;
            try {
                if(port.ConfigType != 3) {
                    DoubleN[] res;
                    int byteNo;
                    int bitNo = 0;
                    int errorBitNo = 1;
                    MonitorExt.Enter(ConnectInfo.LockObject);
                    try {
                        ModbusPortConfigItem cfg = ((IModbusPortConfig)port).ModbusConfig.Items[0];
                        // CalculateRegisterOutput is built from the configured input register, so
                        // the status is read from the module's input side.
                        ushort register = CalculateRegisterOutput(port, cfg);
                        byteNo = CalculateByteNo(port, cfg, register);
                        // Actors and groups use two bits each, four per byte. An actor at MAddress
                        // 7 gives (5 % 4) × 2 = bit 2 for state and bit 3 for error.
                        if(port.ConfigType == 1) {
                            bitNo = (port.MAddress - 2) % 4 * 2;
                        }
                        if(port.ConfigType == 2) {
                            bitNo = (port.MAddress - 66) % 4 * 2;
                        }
                        if(port.ConfigType == 3) {
                            bitNo = (port.MAddress - 82) % 8;
                        }
                        // Config 0 uses bit 2 for state. Its error bit is never read, because
                        // Error is skipped for config 0.
                        if(port.ConfigType == 0) {
                            bitNo = 2;
                        }
                        errorBitNo = bitNo + 1;
                        // One register is read directly from the bus, not from the cache.
                        res = _modbus.ReadMulti(1, ReadFunctions.F3_Read_Holding_Registers, register, 1, port.Trace);
                    } finally {
                        MonitorExt.Exit(ConnectInfo.LockObject);
                    }
                    // The register is split into low and high bytes, and CalculateByteNo chooses
                    // between them.
                    byte[] val = new byte[] {
                        (byte)(res[0].Value % 256),
                        (byte)(res[0].Value / 256),
                    };
                    if(Common.Bits.GetBool(val[byteNo], bitNo)) {
                        ConnectorValueSetInput(port.State, 100, ri);
                    } else {
                        ConnectorValueSetInput(port.State, 0, ri);
                    }
                    if(port.ConfigType != 0) {
                        if(Common.Bits.GetBool(val[byteNo], errorBitNo)) {
                            ConnectorValueSetInput(port.Error, 100, ri);
                        } else {
                            ConnectorValueSetInput(port.Error, 0, ri);
                        }
                    }
                    ConnectorValueSetInput(port.Current, 100, ri);
                }
            } catch(Exception ) {
                ConnectorValueSetInput(port.Current, 0, ri);
            }
        }

        /// <summary>
        /// Translates a connector write into a DALI command and sends it to the port's address.
        /// Momentary connectors send only on a positive value, so their release does nothing.
        /// Connectors without a value also send nothing and return OK. Success sets Current to 100,
        /// and failures become ComPortCommandError.
        /// </summary>
        internal ResultInfo SetPortValueDALI(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                DaliPortMfc p = port;
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                DaliPortType daliType = (DaliPortType)port.ConfigType;
                DaliCommandNumber cmd = DaliCommandNumber.DirectArcPower;
                // Config 4 ports use configured commands. A boolean connector going false is
                // ignored, so only the rising edge triggers.
                if(p.ConfigType == 4) {
                    if(connector.ValueType == PortConnectorValueTypes.Boolean && !connector.Value.HasValueGT0) {
                        return ResultInfo.OK;
                    }
                    if(connector.ConID - 32 < p.Config.Items.Length) {
                        DaliPortConfigItem daliConfig = p.Config.Items[connector.ConID - 32];
                        if(daliConfig != null) {
                            cmd = daliConfig.Command;
                        } else {
                            connector.SetValueFromPin((DoubleN)NullReasons.ConfigError, true);
                            return ResultInfo.OK;
                        }
                    } else {
                        connector.SetValueFromPin((DoubleN)NullReasons.ConfigError, true);
                        return ResultInfo.OK;
                    }
                } else {
                    // Connectors not listed keep the default DirectArcPower, which sends the
                    // connector value as a level.
                    switch((DaliPortMfc.Connectors)connector.ConID) {
                        case DaliPortMfc.Connectors.OnDimmUp:
                            cmd = DaliCommandNumber.Cmd254;
                            break;
                        case DaliPortMfc.Connectors.OffDimmDown:
                            cmd = DaliCommandNumber.Off;
                            break;
                        // These step commands fire only while the value is positive.
                        case DaliPortMfc.Connectors.OnAndStepUp:
                            if(connector.Value.HasValueGT0) {
                                cmd = DaliCommandNumber.OnAndStepUp;
                            } else {
                                return ResultInfo.OK;
                            }
                            break;
                        case DaliPortMfc.Connectors.StepDownAndOff:
                            if(connector.Value.HasValueGT0) {
                                cmd = DaliCommandNumber.StepDownAndOff;
                            } else {
                                return ResultInfo.OK;
                            }
                            break;
                        // One connector switches on with Cmd254 and off with Off, following the
                        // value.
                        case DaliPortMfc.Connectors.OnOff:
                            if(connector.Value.HasValueGT0) {
                                cmd = DaliCommandNumber.Cmd254;
                            } else {
                                cmd = DaliCommandNumber.Off;
                            }
                            break;
                        case DaliPortMfc.Connectors.Percentage:
                            cmd = DaliCommandNumber.DirectArcPower;
                            break;
                        // Switch recalls scene 0 on a positive value. DaliSendCmdToAddress adds
                        // the scene address to that scene.
                        case DaliPortMfc.Connectors.Switch:
                            if(connector.Value.HasValueGT0) {
                                cmd = DaliCommandNumber.GoToScene0;
                            } else {
                                return ResultInfo.OK;
                            }
                            break;
                    }
                }
                byte addyDaliID = (byte)port.MAddress;
                if(connector.Value.HasValue) {
                    try {
                        // For scene ports, the address becomes the scene number that
                        // DaliSendCmdToAddress adds to GoToScene0.
                        addyDaliID = CalculateDaliGearIDForSpecialCmd(daliType, p, addyDaliID);
                        if(p.Trace) {
                            LogMfc.Debug(String.Format(ck.yj(-1314712148), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, addyDaliID, cmd));
                        }
                        bool isOk = false;
                        isOk = DaliSendCmdToAddress(connector, dc, daliType, cmd, addyDaliID, isOk);
                        if(isOk) {
                            ConnectorValueSetInput(port.Current, 100, ri);
                            return ri;
                        }
                    } catch(TimeoutException ) {
                        LogMfc.Debug(String.Format(ck.yj(-1314712310), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, addyDaliID, cmd));
                    } catch(Exception ) {
                    }
                    // Timeouts and other exceptions from the send reach this same error result;
                    // only timeouts are logged.
                    return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { String.Format(ck.yj(-1314711818), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, addyDaliID, cmd) }, true);
                } else {
                    return ResultInfo.OK;
                }
            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314711975));
            }
        }

        /// <summary>
        /// Reconnects, then sends the chosen command. Generic commands go with gear ID 0 and the
        /// port's mapped address type. Commands not handled here return isOk unchanged, and callers
        /// pass false. A closed connection returns false before anything is sent.
        /// </summary>
        private bool DaliSendCmdToAddress(PortConnector connector, WagoDaliConnector dc, DaliPortType daliType, DaliCommandNumber cmd, byte addyDaliID, bool isOk) {
            dc.Reconnect();
            if(!dc.IsOpen) {
                return false;
            }
            switch(cmd) {
                case DaliCommandNumber.DirectArcPower:
                    // Group addresses above 15 are virtual groups handled by the connector itself.
                    // Other DAPC levels use the special-command address type. The level is the
                    // connector value cast to a byte and passed through GetDaliValue.
                    if(daliType == DaliPortType.Group && addyDaliID > 15) {
                        isOk = dc.VirtualGroupDapcCommand(connector, addyDaliID, DaliCommandGenerator.GetDaliValue((byte)connector.Value.Value));
                    } else {
                        isOk = dc.DirectArcPowerGear(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType, true), DaliCommandGenerator.GetDaliValue((byte)connector.Value.Value));
                    }
                    break;
                case DaliCommandNumber.Off:
                    isOk = dc.SwitchGearOnOff(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), false);
                    break;
                case DaliCommandNumber.Cmd254:
                    isOk = dc.SwitchGearOnOff(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), true);
                    break;
                case DaliCommandNumber.StepUp:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.StepUp);
                    break;
                case DaliCommandNumber.StepDown:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.StepDown);
                    break;
                case DaliCommandNumber.Up:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.Up);
                    break;
                case DaliCommandNumber.Down:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.Down);
                    break;
                case DaliCommandNumber.OnAndStepUp:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.OnAndStepUp);
                    break;
                case DaliCommandNumber.StepDownAndOff:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.StepDownAndOff);
                    break;
                case DaliCommandNumber.RecallMaxLevel:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.RecallMaxLevel);
                    break;
                case DaliCommandNumber.RecallMinLevel:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.RecallMinLevel);
                    break;
                // All scene commands broadcast GoToScene0 plus the address. For a scene port the
                // address is the scene number, so address 3 gives scene 3.
                case DaliCommandNumber.GoToScene0:
                case DaliCommandNumber.GoToScene1:
                case DaliCommandNumber.GoToScene2:
                case DaliCommandNumber.GoToScene3:
                case DaliCommandNumber.GoToScene4:
                case DaliCommandNumber.GoToScene5:
                case DaliCommandNumber.GoToScene6:
                case DaliCommandNumber.GoToScene7:
                case DaliCommandNumber.GoToScene8:
                case DaliCommandNumber.GoToScene9:
                case DaliCommandNumber.GoToScene10:
                case DaliCommandNumber.GoToScene11:
                case DaliCommandNumber.GoToScene12:
                case DaliCommandNumber.GoToScene13:
                case DaliCommandNumber.GoToScene14:
                case DaliCommandNumber.GoToScene15:
                    // Broadcast with address 0 and gear 0, regardless of the port's own address
                    // type.
                    isOk = dc.SendDaliCommand(connector, 0, AddressType.Broadcast, 0, (GearCommand)((int)GearCommand.GoToScene0 + addyDaliID));
                    break;
                case DaliCommandNumber.AddToGroup0:
                case DaliCommandNumber.AddToGroup1:
                case DaliCommandNumber.AddToGroup2:
                case DaliCommandNumber.AddToGroup3:
                case DaliCommandNumber.AddToGroup4:
                case DaliCommandNumber.AddToGroup5:
                case DaliCommandNumber.AddToGroup6:
                case DaliCommandNumber.AddToGroup7:
                case DaliCommandNumber.AddToGroup8:
                case DaliCommandNumber.AddToGroup9:
                case DaliCommandNumber.AddToGroup10:
                case DaliCommandNumber.AddToGroup11:
                case DaliCommandNumber.AddToGroup12:
                case DaliCommandNumber.AddToGroup13:
                case DaliCommandNumber.AddToGroup14:
                case DaliCommandNumber.AddToGroup15:
                    // The group number comes from the connector value. A value of 4 sends
                    // AddToGroup0 + 4, and nothing is sent without a value.
                    if(connector.Value.HasValue) {
                        isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), (GearCommand)((int)GearCommand.AddToGroup0 + (byte)connector.Value.Value));
                    }
                    break;
                case DaliCommandNumber.RemoveFromGroup0:
                case DaliCommandNumber.RemoveFromGroup1:
                case DaliCommandNumber.RemoveFromGroup2:
                case DaliCommandNumber.RemoveFromGroup3:
                case DaliCommandNumber.RemoveFromGroup4:
                case DaliCommandNumber.RemoveFromGroup5:
                case DaliCommandNumber.RemoveFromGroup6:
                case DaliCommandNumber.RemoveFromGroup7:
                case DaliCommandNumber.RemoveFromGroup8:
                case DaliCommandNumber.RemoveFromGroup9:
                case DaliCommandNumber.RemoveFromGroup10:
                case DaliCommandNumber.RemoveFromGroup11:
                case DaliCommandNumber.RemoveFromGroup12:
                case DaliCommandNumber.RemoveFromGroup13:
                case DaliCommandNumber.RemoveFromGroup14:
                case DaliCommandNumber.RemoveFromGroup15:
                    if(connector.Value.HasValue) {
                        isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), (GearCommand)((int)GearCommand.RemoveFromGroup0 + (byte)connector.Value.Value));
                    }
                    break;
                case DaliCommandNumber.QueryStatus:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.QueryStatus);
                    break;
                case DaliCommandNumber.QueryLampFailure:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.QueryLampFailure);
                    break;
                case DaliCommandNumber.QueryActualLevel:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.QueryActualLevel);
                    break;
                case DaliCommandNumber.Cmd200:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.Cmd200);
                    break;
                case DaliCommandNumber.Cmd205:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.Cmd205);
                    break;
                case DaliCommandNumber.Cmd206:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.Cmd206);
                    break;
                case DaliCommandNumber.Cmd210:
                    isOk = dc.SendDaliCommand(connector, addyDaliID, ConvPortDaliAddressTypeToWagoAddressType(daliType), CalculateDaliGearIDForArco(), GearCommand.Cmd210);
                    break;
            }
            // Stays false when the command has no case here, for example None.
            return isOk;
        }

        /// <summary>
        /// Starts dimming the gear at MAddress - 2. Connector 17 dims up and any other connector
        /// dims down. A connector without a value sends nothing.
        /// </summary>
        internal ResultInfo SetPortValueDALI_Dimm_Up_Down(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                bool up = connector.ConID == 17;
                DimmCondition condition = DimmCondition.Standard;
                byte physicalAddress = (byte)port.MAddress;
                if(connector.Value.HasValue) {
                    try {
                        // Ports address gear from MAddress 2, so MAddress 2 is physical gear 0.
                        // The same offset is used by the stop, blink and group methods below.
                        physicalAddress -= 2;
                        if(port.Trace) {
                            LogMfc.Debug(String.Format(ck.yj(-1314711987), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, up));
                        }
                        bool isOk = false;
                        dc.Reconnect();
                        if(dc.IsOpen) {
                            isOk = dc.StartDimming(connector, physicalAddress, true, true, up, condition);
                        }
                        if(isOk) {
                            return ri;
                        }
                    } catch(TimeoutException ) {
                        LogMfc.Debug(String.Format(ck.yj(-1314712310), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314712011)));
                    } catch(Exception ) {
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError,
                        new string[] { String.Format(ck.yj(-1314711818), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314712011)) }, true);
                }
                return ResultInfo.OK;
            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314727693));
            }
        }

        /// <summary>
        /// Stops dimming on the gear at MAddress - 2, following the same pattern as the dimming
        /// start.
        /// </summary>
        internal ResultInfo SetPortValueDALI_Dimm_Stop(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                byte physicalAddress = (byte)port.MAddress;
                if(connector.Value.HasValue) {
                    try {
                        physicalAddress -= 2;
                        if(port.Trace) {
                            LogMfc.Debug(String.Format(ck.yj(-1314712026), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress));
                        }
                        bool isOk = false;
                        dc.Reconnect();
                        if(dc.IsOpen) {
                            isOk = dc.StopDimming(connector, physicalAddress);
                        }
                        if(isOk) {
                            return ri;
                        }
                    } catch(TimeoutException ) {
                        LogMfc.Debug(String.Format(ck.yj(-1314712310), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314711660)));
                    } catch(Exception ) {
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError,
                        new string[] { String.Format(ck.yj(-1314711818), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314711660)) }, true);
                }
                return ResultInfo.OK;
            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314727706));
            }
        }

        /// <summary>
        /// Starts blinking the gear at MAddress - 2. It succeeds only when the connection is open
        /// and the connector accepts the command.
        /// </summary>
        internal ResultInfo ConnectorValueSetInput_BlinkStart(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                byte physicalAddress = (byte)port.MAddress;
                if(connector.Value.HasValue) {
                    try {
                        physicalAddress -= 2;
                        bool isOk = false;
                        dc.Reconnect();
                        if(dc.IsOpen) {
                            isOk = dc.StartBlink(connector, physicalAddress);
                        }
                        if(isOk) {
                            return ri;
                        }
                    } catch(TimeoutException ) {
                        LogMfc.Debug(String.Format(ck.yj(-1314712310), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314711676)));
                    } catch(Exception ) {
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError,
                        new string[] { String.Format(ck.yj(-1314711818), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314711676)) }, true);
                }
                return ResultInfo.OK;
            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314727814));
            }
        }

        /// <summary>
        /// Stops blinking the gear at MAddress - 2. Unlike the others, it returns OK as soon as no
        /// exception was thrown, even when the connection did not open.
        /// </summary>
        internal ResultInfo ConnectorValueSetInput_BlinkStop(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                byte physicalAddress = (byte)port.MAddress;
                if(connector.Value.HasValue) {
                    try {
                        physicalAddress -= 2;
                        dc.Reconnect();
                        if(dc.IsOpen) {
                            dc.StopBlink(connector, physicalAddress);
                        }
                        // The StopBlink result is not checked.
                        return ri;
                    } catch(TimeoutException ) {
                        LogMfc.Debug(String.Format(ck.yj(-1314712310), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314711626)));
                    } catch(Exception ) {
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError,
                        new string[] { String.Format(ck.yj(-1314711818), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314711626)) }, true);
                }
                return ResultInfo.OK;
            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314727826));
            }
        }

        /// <summary>
        /// Adds the gear at MAddress - 2 to the group given by the connector value. Groups 0 to 15
        /// use the standard assignment with the last flag true, and higher values use a virtual
        /// group.
        /// </summary>
        internal ResultInfo ConnectorValueSetInput_AddDaliToGroup(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                byte physicalAddress = (byte)port.MAddress;
                if(connector.Value.HasValue) {
                    try {
                        physicalAddress -= 2;
                        bool isOk = false;
                        dc.Reconnect();
                        if(dc.IsOpen) {
                            // Only the standard assignment sets isOk. After a virtual group
                            // assignment isOk stays false, and the method goes on to the error
                            // result.
                            if(connector.Value.Value < 16) {
                                isOk = dc.GroupAssignementStandard(connector, KindOfControl.Standard,
                                    physicalAddress, AddressType.IndirectArco, (byte)connector.Value.Value, true);
                            } else {
                                dc.VirtualGroupAssignment(connector, physicalAddress, (byte)connector.Value.Value, true, false);
                            }
                        }
                        if(isOk) {
                            return ri;
                        }
                    } catch(TimeoutException ) {
                        LogMfc.Debug(String.Format(ck.yj(-1314712310), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314727919)));
                    } catch(Exception ) {
                    }
                    return new ResultInfo(SystemMessageId.ComPortCommandError,
                        new string[] { String.Format(ck.yj(-1314711818), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314727919)) }, true);
                }
                return ResultInfo.OK;
            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314727919));
            }
        }

        /// <summary>
        /// Same assignment with the group given explicitly and the last flag false. isOk starts
        /// true here, so a virtual group assignment, or a connection that did not open, returns OK.
        /// </summary>
        internal ResultInfo ConnectorValueSetInput_AddDaliToGroup(DaliPortMfc port, PortConnector connector, double value) {
            ResultInfo ri = ResultInfo.OK;
            try {
                WagoDaliConnector dc = (WagoDaliConnector)port.Modul.Parameter;
                byte physicalAddress = (byte)port.MAddress;
                try {
                    physicalAddress -= 2;
                    bool isOk = true;
                    dc.Reconnect();
                    if(dc.IsOpen) {
                        if(value < 16) {
                            isOk = dc.GroupAssignementStandard(connector, KindOfControl.Standard, physicalAddress, AddressType.IndirectArco, (byte)value, false);
                        } else {
                            dc.VirtualGroupAssignment(connector, physicalAddress, (byte)value, false, false);
                        }
                    }
                    if(isOk) {
                        return ri;
                    }
                } catch(TimeoutException ) {
                    LogMfc.Debug(String.Format(ck.yj(-1314712310), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314727934)));
                } catch(Exception ) {
                }
                return new ResultInfo(SystemMessageId.ComPortCommandError,
                    new string[] { String.Format(ck.yj(-1314711818), port.Modul.Address, port.Name, (DaliPortType)port.ConfigType, physicalAddress, ck.yj(-1314727934)) }, true);

            } catch(Exception exc) {
                return new ResultInfo(exc, ck.yj(-1314727934));
            }
        }

        /// <summary>
        /// Read-modify-write of one bit in the control register: reads the register, sets or clears
        /// the chosen bit from whether the value is positive, and writes it back. The read and
        /// write run in the same lock hold. Current becomes 100 on success and 0 on any exception.
        /// </summary>
        internal void SetPortValueDALI_ON_OFF(DaliPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                MonitorExt.Enter(ConnectInfo.LockObject);
                try {
                    ModbusPortConfigItem cfg = ((IModbusPortConfig)port).ModbusConfig.Items[0];
                    // CalculateRegisterInput is built from the configured output register, so the
                    // bit is written to the module's output side.
                    ushort register = CalculateRegisterInput(port, cfg);
                    int byteNo = CalculateByteNo(port, cfg, register);
                    int bitNo = 0;
                    // For config 0, a positive value sets bit 0, while a non-positive value clears
                    // bit 1. Other ports default to bit 0 unless the connector matches below.
                    if(port.ConfigType == 0 && !connector.Value.HasValueGT0) {
                        bitNo = 1;
                    }
                    // Actors and groups on connector 13 use the even state bit of their pair.
                    // Scenes on connector 12 use one bit each, eight per byte.
                    if(port.ConfigType == 1 && connector.ConID == 13) {
                        bitNo = (port.MAddress - 2) % 4 * 2;
                    }
                    if(port.ConfigType == 2 && connector.ConID == 13) {
                        bitNo = (port.MAddress - 66) % 4 * 2;
                    }
                    if(port.ConfigType == 3 && connector.ConID == 12) {
                        bitNo = (port.MAddress - 82) % 8;
                    }
                    DoubleN[] res = _modbus.ReadMulti(1, ReadFunctions.F3_Read_Holding_Registers, register, 1, port.Trace);
                    byte[] val = new byte[] {
                        (byte)(res[0].Value % 256),
                        (byte)(res[0].Value / 256),
                    };
                    // Only the addressed bit changes. The other bits keep what was just read.
                    val[byteNo] = Common.Bits.SetBit(val[byteNo], bitNo, connector.Value.HasValueGT0);
                    // Reassembled low byte first. The bytes 0x05 and 0x01 give 0x0105.
                    ushort registerValue = (ushort)(val[1] * 256 + val[0]);
                    _modbus.WriteRegister(1, register, registerValue, port.Trace);
                } finally {
                    MonitorExt.Exit(ConnectInfo.LockObject);
                }
                ConnectorValueSetInput(port.Current, 100, ri);
            } catch(Exception ) {
                ConnectorValueSetInput(port.Current, 0, ri);
            }
        }

        /// <summary>
        /// Chooses the low (0) or high (1) byte of a status or control register. Actors and groups
        /// switch to byte 1 once their offset from the first address is 4 or more. Scenes switch
        /// once it is 8 or more. Broadcast and unknown types use byte 0.
        /// </summary>
        private int CalculateByteNo(DaliPortMfc port, ModbusPortConfigItem cfg, ushort inReg) {
            switch((DaliPortType)port.ConfigType) {
                case DaliPortType.Broadcast:
                    return 0;
                case DaliPortType.Actor:
                    // An actor at MAddress 5 (offset 3) uses byte 0, and one at MAddress 6 (offset
                    // 4) uses byte 1.
                    if((port.MAddress - 2) / 4 >= 1) {
                        return 1;
                    }
                    return 0;
                case DaliPortType.Group:
                    if((port.MAddress - 66) / 4 >= 1) {
                        return 1;
                    }
                    return 0;
                case DaliPortType.Scene:
                    if((port.MAddress - 82) / 8 >= 1) {
                        return 1;
                    }
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Register holding a DALI port's state bits, counted from the configured input register.
        /// Broadcast uses the base register, actors follow at one register per eight, groups start
        /// at base + 9, and scenes use base + 11. Unknown types return 0.
        /// </summary>
        private UInt16 CalculateRegisterOutput(DaliPortMfc port, ModbusPortConfigItem cfg) {
            switch((DaliPortType)port.ConfigType) {
                case DaliPortType.Broadcast:
                    return cfg.RegisterIDWagoInput;
                case DaliPortType.Actor:
                    // Actor MAddress 11 gives base + 9 / 8 + 1 = base + 2.
                    return (UInt16)(cfg.RegisterIDWagoInput + (port.MAddress - 2) / 8 + 1);
                case DaliPortType.Group:
                    // Group MAddress 75 gives base + 9 / 8 + 9 = base + 10.
                    return (UInt16)(cfg.RegisterIDWagoInput + (port.MAddress - 66) / 8 + 9);
                case DaliPortType.Scene:
                    return (UInt16)(cfg.RegisterIDWagoInput + 11);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Same layout as CalculateRegisterOutput, but counted from the configured output register.
        /// </summary>
        private UInt16 CalculateRegisterInput(DaliPortMfc port, ModbusPortConfigItem cfg) {
            switch((DaliPortType)port.ConfigType) {
                case DaliPortType.Broadcast:
                    return cfg.RegisterIDWagoOutput;
                case DaliPortType.Actor:
                    return (UInt16)(cfg.RegisterIDWagoOutput + (port.MAddress - 2) / 8 + 1);
                case DaliPortType.Group:
                    return (UInt16)(cfg.RegisterIDWagoOutput + (port.MAddress - 66) / 8 + 9);
                case DaliPortType.Scene:
                    return (UInt16)(cfg.RegisterIDWagoOutput + 11);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Tests the initialize bit of the module's status byte in the cached input register.
        /// </summary>
        private bool AcknowledgeRBG(UInt16 addr) {
            return BitIsSet(0, RS485Bits.InitializeBit, addr);
        }

        private bool MotorMoving(UInt16 addr) {
            return BitIsSet(0, RS485Bits.TransmitBit, addr);
        }

        private bool ToggleRBG(UInt16 addr) {
            return BitIsSet(0, RS485Bits.ReceiveBit, addr);
        }

        /// <summary>
        /// Reads from inputValues, so the bit is only as fresh as the last poll pass. The register
        /// value is converted to a byte before the bit is tested.
        /// </summary>
        private bool BitIsSet(int bank, RS485Bits bit, UInt16 addr) {
            return Common.Bits.GetBit((byte)(double)inputValues.GetValue(addr + bank), (byte)bit) > 0;
        }

        /// <summary>
        /// Returns the cached input register as a byte.
        /// </summary>
        private byte ReadPortValue(UInt16 addr) {
            return (byte)(double)inputValues.GetValue(addr);
        }

        /// <summary>
        /// Decodes the number of reply bytes waiting in the module: bits 3 to 5 of the low byte
        /// count 1, 2 and 4, and bits 0 to 2 of the high byte count 8, 16 and 32, for a range of 0
        /// to 63. A low byte of 0x18 and a high byte of 0x01 give 1 + 2 + 8 = 11.
        /// </summary>
        private int GetComLength(UInt16 addr) {
            int comLen = 0;
            UInt16 value = (UInt16)(double)inputValues.GetValue(addr);
            byte LSB = (byte)value;
            byte MSB = (byte)(value >> 8);
            if(Common.Bits.IsBitSet(LSB, 3)) {
                comLen += 1;
            }
            if(Common.Bits.IsBitSet(LSB, 4)) {
                comLen += 2;
            }
            if(Common.Bits.IsBitSet(LSB, 5)) {
                comLen += 4;
            }
            if(Common.Bits.IsBitSet(MSB, 0)) {
                comLen += 8;
            }
            if(Common.Bits.IsBitSet(MSB, 1)) {
                comLen += 16;
            }
            if(Common.Bits.IsBitSet(MSB, 2)) {
                comLen += 32;
            }
            return comLen;
        }

        /// <summary>
        /// Splits the cached output register into bytes. addr is the absolute register, 512 or
        /// above, because the cache index is addr - 512. Returns false with both bytes 0 when the
        /// slot has no value.
        /// </summary>
        private bool ReadOutputRegister(UInt16 addr, out byte low, out byte high) {
            low = 0;
            high = 0;
            DoubleN value = outputValues.GetValue(addr - 512);
            if(value != (DoubleN)(DummyClass)null && value.HasValue) {
                UInt16 registerValue = (UInt16)value.Value;
                low = (byte)registerValue;
                high = (byte)(registerValue >> 8);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Byte overloads test bits in a control byte already in hand instead of the input cache.
        /// </summary>
        private bool AcknowledgeRBG(byte addr) {
            return BitIsSet(0, RS485Bits.InitializeBit, addr, (byte)0);
        }

        private bool MotorMoving(byte addr) {
            return BitIsSet(0, RS485Bits.TransmitBit, addr, (byte)0);
        }

        private bool ToggleRBG(byte addr) {
            return BitIsSet(0, RS485Bits.ReceiveBit, addr, (byte)0);
        }

        /// <summary>
        /// Bank 0 tests data1 and bank 1 tests data2. Any other bank returns false.
        /// </summary>
        private bool BitIsSet(int bank, RS485Bits bit, byte data1, byte data2) {
            if(bank == 0) {
                return Common.Bits.GetBit(data1, (byte)bit) > 0;
            }
            if(bank == 1) {
                return Common.Bits.GetBit(data2, (byte)bit) > 0;
            }
            return false;
        }

        /// <summary>
        /// Encodes a length of up to 63 into six bits by taking the largest weights first. 32, 16
        /// and 8 go to data bits 2, 1 and 0, and 4, 2 and 1 go to ack bits 6, 5 and 4. A length of
        /// 22 (16 + 4 + 2) sets data bit 1 and ack bits 6 and 5.
        /// </summary>
        private void FillRBGbyte(ref byte ack, ref byte data, int AK) {
            MonitorExt.Enter(bitLock);
            try {
                int tmpAK = AK;
                // tmpAK is shared across the six calls and shrinks as each weight is taken, which
                // gives the binary expansion.
                data = FillRBGbyte(ref tmpAK, data, 32, (byte)2);
                data = FillRBGbyte(ref tmpAK, data, 16, (byte)1);
                data = FillRBGbyte(ref tmpAK, data, 8, (byte)0);
                ack = FillRBGbyte(ref tmpAK, ack, 4, (byte)6);
                ack = FillRBGbyte(ref tmpAK, ack, 2, (byte)5);
                ack = FillRBGbyte(ref tmpAK, ack, 1, (byte)4);
            } finally {
                MonitorExt.Exit(bitLock);
            }
        }
        /// <summary>
        /// Sets or clears one control bit in place.
        /// </summary>
        private void FillRBGbool(ref byte data, RS485Bits bit, bool b) {
            MonitorExt.Enter(bitLock);
            try {
                data = Common.Bits.SetBit(data, (int)bit, b);
            } finally {
                MonitorExt.Exit(bitLock);
            }

        }

        /// <summary>
        /// Writes the two bytes, low first, to register at address 1 under ConnectInfo.LockObject,
        /// and returns the transport's result.
        /// </summary>
        private bool WriteData(byte byteLow, byte byteHight, UInt16 Register) {
            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                UInt16 data = (UInt16)(byteLow + (ushort)(byteHight << 8));
                return _modbus.WriteRegister((byte)1, Register, data, false);

            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
        }

        /// <summary>
        /// Sets the bit at shift and subtracts wert when the remaining count covers it. Otherwise
        /// it clears the bit and leaves the count as it is.
        /// </summary>
        private byte FillRBGbyte(ref int wertAKuSB, byte wertIn, int wert, byte shift) {
            MonitorExt.Enter(bitLock);
            try {
                if(wertAKuSB >= wert) {
                    wertIn = Common.Bits.SetBit(wertIn, (int)shift, true);
                    wertAKuSB = wertAKuSB - wert;
                } else {
                    wertIn = Common.Bits.SetBit(wertIn, (int)shift, false);
                }
            } finally {
                MonitorExt.Exit(bitLock);
            }
            return wertIn;
        }

        /// <summary>
        /// Reads countValues registers from a serial device behind the module. It builds a Modbus
        /// RTU read request, pushes it through the tunnel, and decodes the reply. Any failure,
        /// including exceptions, returns an empty DoubleN.
        /// </summary>
        private DoubleN ReadAnalogValue(
            AnyModulMfc module, int speed, byte physicalAddress, ushort startRegister, UInt16 registerIn,
            UInt16 regiserOut, ReadFunctions readFunction, ushort countValues, bool trace, DataTypes dataType, bool signed, ByteOrders order) {
            DoubleN t = (DoubleN)(DummyClass)null;
            bool isOk = false;

            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                UInt32 readlen = 0;
                // Building and sending happen in one lock hold because both use the shared
                // telegramBuffer.
                ConnectModbusBase.CreateReadMessage(1, physicalAddress, startRegister, (byte)readFunction, countValues,
                   telegramBuffer, out readlen);
                if(readlen > 0) {
                    isOk = SendAndReceive(module, telegramBuffer, readlen, physicalAddress, regiserOut, registerIn, trace);
                }
            } catch(Exception ) {
            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
            if(isOk) {
                try {
                    // An RTU read reply is address, function, byte count, 2 bytes per register and
                    // a 2-byte CRC, so one register gives 7 bytes.
                    int expectedLen = countValues * 2 + 5;
                    t = ReadRegisterValue(module, speed, expectedLen, registerIn, regiserOut, physicalAddress
                       , readFunction, countValues, dataType, signed, order, trace);
                } catch(Exception ) { }
            }
            return t;
        }

        /// <summary>
        /// Reads a Modbus RTU device behind the module for the connector's config, or for its whole
        /// group of multi-configs in one request. It sends through the tunnel and hands the reply
        /// to SetValueFromTunnel. With tracing on, it logs the time each stage took.
        /// </summary>
        internal ResultInfo ReadTemperatur_Portzugriff(ModbusPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            Stopwatch sw = new Stopwatch();
            try {
                if(!_modbus.IsOpen()) {
                    return new ResultInfo(SystemMessageId.PortGetValueFailed, ck.yj(-1314746052));
                }
                ModbusPortConfigItem cfg = ((ModbusPortMfc.ModbusPortConnector)connector).Config;
                UInt32 readlen = 0;
                if(cfg.FunctionRead > 0) {
                    bool isOk = false;
                    ushort registerCount = cfg.Quantity;
                    MonitorExt.Enter(ConnectInfo.LockObject);
                    try {
                        // A group covers from the first config's register to the end of the last
                        // one: first 100, last 104 with quantity 2 gives 6 registers.
                        if(cfg.MultiConfigs.Count > 0) {
                            ModbusPortConfigItem c = cfg.MultiConfigs.Last();
                            registerCount = (ushort)((c.RegisterID - cfg.MultiConfigs.First().RegisterID) + c.Quantity);
                        }
                        // The request uses the device register RegisterID and the port's MAddress.
                        // The module's own registers only carry the tunnel.
                        ConnectModbusBase.CreateReadMessage(1, (byte)port.MAddress, cfg.RegisterID, (byte)cfg.FunctionRead, registerCount, telegramBuffer, out readlen);
                        if(Trace || port.Trace) {
                            LogMfc.Debug(ck.yj(-1314711641) + sw.ElapsedMilliseconds.ToString());
                            sw.Restart();
                        }
                        if(readlen > 0) {
                            isOk = SendAndReceive(port.Modul, telegramBuffer, readlen, (byte)port.MAddress, cfg.RegisterIDWagoOutput,
                                cfg.RegisterIDWagoInput, port.Trace);
                            if(Trace || port.Trace) {
                                LogMfc.Debug(ck.yj(-1314711722) + sw.ElapsedMilliseconds.ToString());
                                sw.Restart();
                            }
                        }
                    } catch(Exception ) {
                    } finally {
                        MonitorExt.Exit(ConnectInfo.LockObject);
                    }
                    // Only a fully sent request is followed by a read. A failed send becomes a
                    // command error naming the output register.
                    if(isOk) {
                        // 6 registers give an expected reply of 17 bytes.
                        int expectedLen = registerCount * 2 + 5;
                        // The module's Speed setting is passed on as the wait budget that
                        // ReadRegister counts against.
                        int speed = Convert.ToInt32(port.Modul.Settings[CustomSettingsType.Speed]);
                        ri = ResultInfo.Add(ri, SetValueFromTunnel(port.Modul, speed, cfg.RegisterIDWagoInput
                            , cfg.RegisterIDWagoOutput, expectedLen, cfg, connector, (BasicPortBaseMfc)port, port.Trace));
                    } else {
                        ri = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { ck.yj(-1314711740) + cfg.RegisterIDWagoOutput + ck.yj(-1314745672) + port.Modul.Address }, true);
                    }
                    if(Trace || port.Trace) {
                        LogMfc.Debug(ck.yj(-1314711707) + sw.ElapsedMilliseconds.ToString());
                        sw.Restart();
                    }
                }
            } catch(Exception ) {
                ConnectorValueSetInput(port.Current, 0, ri);
            } finally {
                sw.Stop();
            }
            return ri;
        }

        /// <summary>
        /// Writes one register on the serial device through the tunnel with a write-single-register
        /// request. It then waits for a 7-byte echo carrying the port address and function 6.
        /// Current becomes 100 on success and 0 otherwise.
        /// </summary>
        private ResultInfo WriteTRConfig(BasicPortBaseMfc port, ushort register, ushort value, bool trace) {
            ResultInfo ri = ResultInfo.OK;
            try {
                ModbusPortConfigItem cfg = ((IModbusPortConfig)port).ModbusConfig.Items[0];
                int speed = Convert.ToInt32(port.Modul.Settings[CustomSettingsType.Speed]);
                UInt32 readlen = 0;
                bool isOk = false;
                MonitorExt.Enter(ConnectInfo.LockObject);
                try {
                    try {
                        // Build and send share one lock hold because of telegramBuffer. A timeout
                        // here only leaves isOk false.
                        ConnectModbusBase.CreateWriteRegisterMessage(1, (byte)port.MAddress, register, value, telegramBuffer, out readlen);
                        if(readlen > 0) {
                            isOk = SendAndReceive(port.Modul, telegramBuffer, readlen, (byte)port.MAddress, cfg.RegisterIDWagoOutput,
                                              cfg.RegisterIDWagoInput, port.Trace);
                        }
                    } catch(TimeoutException ) {
                    }
                } finally {
                    MonitorExt.Exit(ConnectInfo.LockObject);
                }
                // The echo is checked only after the whole request went out.
                if(isOk) {
                    isOk = WriteHandshake3(port.Modul, speed, cfg.RegisterIDWagoInput, cfg.RegisterIDWagoOutput, (byte)port.MAddress, (byte)6, port.Trace);
                }
                if(isOk) {
                    ConnectorValueSetInput(port.Current, 100, ri);
                } else {
                    ri = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { ck.yj(-1314711740) + cfg.RegisterIDWagoOutput + ck.yj(-1314745672) + port.Modul.Address }, true);
                    ConnectorValueSetInput(port.Current, 0, ri);
                }


            } catch(Exception ) {
                ConnectorValueSetInput(port.Current, 0, ri);
            }
            return ri;
        }

        /// <summary>
        /// Writes a converted connector value to the serial device through the tunnel and waits for
        /// the echo of the write function. Nothing is sent when the config has no write function or
        /// the connector has no value.
        /// </summary>
        internal ResultInfo SetPortValueRBG(ModbusPortMfc port, PortConnector connector) {
            ResultInfo ri = ResultInfo.OK;
            try {
                if(!_modbus.IsOpen()) {
                    return new ResultInfo(SystemMessageId.PortSetValueFailed, ck.yj(-1314746052));
                }

                ModbusPortConfigItem cfg = ((ModbusPortMfc.ModbusPortConnector)connector).Config;
                int speed = Convert.ToInt32(port.Modul.Settings[CustomSettingsType.Speed]);
                UInt32 readlen = 0;
                if(cfg.FunctionWrite > 0) {
                    if(connector.Value.HasValue) {
                        bool isOk = false;
                        MonitorExt.Enter(ConnectInfo.LockObject);
                        try {
                            // Converted with the same module-type scaling as direct writes.
                            double data = ConvertDoubleNToModbusValue(
                                connector.Value, cfg, connector, (BasicPortBaseMfc)port);
                            ConnectModbusBase.CreateWriteMessage(1, (byte)port.MAddress, cfg, data, port.Trace, telegramBuffer, out readlen);
                            if(readlen > 0) {
                                isOk = SendAndReceive(port.Modul, telegramBuffer, readlen, (byte)port.MAddress, cfg.RegisterIDWagoOutput,
                                    cfg.RegisterIDWagoInput, port.Trace);
                            }
                        } finally {
                            MonitorExt.Exit(ConnectInfo.LockObject);
                        }
                        if(isOk) {
                            isOk = WriteHandshake3(port.Modul, speed, cfg.RegisterIDWagoInput,
                            cfg.RegisterIDWagoOutput, (byte)port.MAddress, (byte)cfg.FunctionWrite, port.Trace);
                        }
                        if(!isOk) {
                            ri = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { ck.yj(-1314711740) + cfg.RegisterIDWagoOutput + ck.yj(-1314745672) + port.Modul.Address }, true);
                        }
                    }

                }
            } catch(Exception ) {
                ConnectorValueSetInput(port.Current, 0, ri);
            }
            return ri;
        }

        /// <summary>
        /// Sends a telegram through the module's output registers. FillBuffer first acknowledges
        /// any pending reply. Each pass then writes the next 22 bytes and toggles the transmit bit
        /// in the control register, which carries the total length. The loop ends when every byte
        /// is out or a step fails.
        /// </summary>
        private bool SendAndReceive(AnyModulMfc module, byte[] bytes, UInt32 bytesLen, byte physicalAddress, UInt16 OutputPC, UInt16 InputPC, bool trace) {
            Stopwatch sw = new Stopwatch();
            // Aligns the receive bit with the module so ReadRegister later sees only the reply to
            // this telegram.
            FillBuffer(module, InputPC, OutputPC);
            if(trace) {
                LogMfc.Debug(ck.yj(-1314711789) + sw.ElapsedMilliseconds.ToString());
                sw.Restart();
            }
            int tryCounter = 0;
            bool ok = true;
            if(trace) {
                string s = String.Empty;
                for(int i = 0; i < (long)bytesLen; i++)
                {
                    s += ck.yj(-1314742512) + string.Format(ck.yj(-1314726304), bytes[i]);
                }
                LogMfc.Debug(ck.yj(-1314711745) + s);
            }
            bool ackValue = false;
            // tryCounter is advanced by WritePackage, so the loop counts bytes sent, not attempts.
            // A 30-byte telegram takes two passes, 22 and 8 bytes.
            while(tryCounter < (long)bytesLen && ok) {
                WritePackage(bytes, bytesLen, physicalAddress, OutputPC, trace, ref tryCounter, ref ok);
                if(trace) {
                    LogMfc.Debug(ck.yj(-1314713382) + sw.ElapsedMilliseconds.ToString());
                    sw.Restart();
                }
                byte low, high;
                // The control byte comes from outputValues, the cache ReadLoop fills, not from a
                // fresh bus read.
                ok = ReadOutputRegister(OutputPC, out low, out high);
                if(ok) {
                    // The length field encodes bytesLen, the whole telegram, not the size of this
                    // chunk.
                    FillRBGbyte(ref low, ref high, (int)bytesLen);
                    // The transmit bit is inverted from its cached state. Each new chunk is
                    // signalled by a change of that bit, not by its level.
                    ackValue = !MotorMoving(low);
                    FillRBGbool(ref low, RS485Bits.TransmitBit, ackValue);
                    ok = WriteData(low, high, OutputPC);
                } else {
                    ok = false;
                }
            }
            if(trace) {
                LogMfc.Debug(ck.yj(-1314713348) + sw.ElapsedMilliseconds.ToString());
                sw.Restart();
            }
            sw.Stop();

            return ok;
        }

        /// <summary>
        /// Packs up to 22 telegram bytes into 11 registers, low byte first, and writes them from
        /// OutputPC + 1 in one multi-register write to physicalAddress. Slots after the last byte
        /// stay 0. tryCounter is advanced past every byte packed.
        /// </summary>
        internal void WritePackage(byte[] bytes, UInt32 bytesLen, byte physicalAddress, UInt16 OutputPC, bool trace, ref int tryCounter, ref bool ok) {
            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                ushort[] block = new ushort[11];
                UInt16 pos = 1;
                while(pos < 12) {
                    if(tryCounter < (long)bytesLen) {
                        // Bytes 0x01 0x03 become register 0x0301. An odd final byte fills only the
                        // low half.
                        block[pos - 1] = bytes[tryCounter];
                        tryCounter++;
                        if(tryCounter < (long)bytesLen) {
                            block[pos - 1] += (UInt16)(bytes[tryCounter] << 8);
                            tryCounter++;
                        }
                    }
                    pos++;
                }
                ok = _modbus.WriteMultiRegister(physicalAddress, (UInt16)(OutputPC + 1), block, false);
            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
        }

        /// <summary>
        /// Writes the same chunk one register at a time and stops at the first failed write. Slots
        /// after the last byte are not written at all.
        /// </summary>
        private void WritePackage_2(byte[] bytes, UInt32 bytesLen, byte physicalAddress, UInt16 OutputPC, bool trace, ref int tryCounter, ref bool ok) {
            MonitorExt.Enter(ConnectInfo.LockObject);
            try {
                UInt16 pos = 1;
                while(pos < 12) {
                    if(tryCounter < (long)bytesLen) {
                        UInt16 val = bytes[tryCounter];
                        tryCounter++;
                        if(tryCounter < (long)bytesLen) {
                            val += (UInt16)(bytes[tryCounter] << 8);
                            tryCounter++;
                        }
                        ok = _modbus.WriteRegister(physicalAddress, (UInt16)(OutputPC + pos), val, trace);
                        if(!ok) {
                            return;
                        }
                    }
                    pos++;
                }
            } finally {
                MonitorExt.Exit(ConnectInfo.LockObject);
            }
        }

        /// <summary>
        /// Reads the device's reply from the tunnel and decodes it into the connector, or into each
        /// multi-config connector. The reply is accepted only if it passes the check below. No
        /// calibration is applied, and a decode exception becomes a command error carrying its
        /// message.
        /// </summary>
        private ResultInfo SetValueFromTunnel(AnyModulMfc module, int timeout, UInt16 registerIn, UInt16 registerOut,
                                    int expectedLen, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port, bool trace) {
            ResultInfo ri = ResultInfo.OK;
            int readlen;
            // The Speed value passed in as timeout is the wait budget ReadRegister counts against.
            byte[] val = ReadRegister(module, registerIn, registerOut, timeout, expectedLen, trace, out readlen);
            // The answer is accepted only at the exact length, from this port's address, with the
            // requested function, and when the checksum agrees.
            if(readlen == expectedLen && val[0] == (byte)port.MAddress && val[1] == (byte)config.FunctionRead && CrcHelper.CheckCrc(ref val, readlen)) {
                try {
                    if(config.MultiConfigs.Count > 0) {
                        ModbusPortConfigItem lastC = config.MultiConfigs.Last();
                        // Same register span as the request, so the decoder can place each
                        // multi-config's value.
                        UInt16 maxIndex = (UInt16)((lastC.RegisterID - config.MultiConfigs.First().RegisterID) + lastC.Quantity);
                        DoubleN[] ds = ConnectModbusBase.DecodeMultiValue(val, readlen, 1, (byte)port.MAddress, config, maxIndex);
                        for(UInt16 i = 0; i < ds.Length; i++)
                        {
                            ModbusPortConfigItem mc = config.MultiConfigs[i];
                            PortConnector t = mc.AssignedConnector;
                            if(t != null) {
                                DoubleN d = ds[i];
                                // Multi-configs without an assigned connector are skipped, but
                                // their values still occupy a position in ds.
                                SetValueFromCache(d, mc, t, port, (DoubleN)(DummyClass)null);
                            }
                        }
                    } else {
                        DoubleN d = ConnectModbusBase.DecodeValue(val, readlen, 1, (byte)port.MAddress, config, trace);
                        SetValueFromCache(d, config, connector, port, (DoubleN)(DummyClass)null);
                    }
                } catch(Exception exc) {
                    ri = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { ck.yj(-1314683574) + exc.Message + ck.yj(-1314683540) + config.RegisterID + ck.yj(-1314745672) + port.Modul.Address }, true);
                }
            } else {
                ri = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { ck.yj(-1314711740) + config.RegisterID + ck.yj(-1314745672) + port.Modul.Address }, true);
            }
            return ri;
        }

        /// <summary>
        /// Reads the reply to ReadAnalogValue's request and decodes it. Only the length, the
        /// function, a non-zero address byte and the CRC are checked here, not the exact address.
        /// </summary>
        private DoubleN ReadRegisterValue(AnyModulMfc module, int timeout, int expectedLen, ushort registerIn, ushort registerOut, byte physicalAddress, ReadFunctions readFunction, ushort countValues, DataTypes dataType, bool signed, ByteOrders order, bool trace) {
            DoubleN t = (DoubleN)(DummyClass)null;
            int readlen = 0;
            byte[] val = ReadRegister(module, registerIn, registerOut, timeout, expectedLen, trace, out readlen);
            if(readlen == expectedLen && val[0] != 0 && val[1] == (byte)readFunction && CrcHelper.CheckCrc(ref val, readlen)) {
                t = ConnectModbusBase.DecodeValue(val, readlen, 1, physicalAddress, readFunction, countValues, dataType, signed, order, trace);
            }
            return t;
        }

        /// <summary>
        /// Waits for a 7-byte reply whose first two bytes echo the device address and function. No
        /// CRC is checked.
        /// </summary>
        private bool WriteHandshake3(AnyModulMfc module, int timeout, ushort registerIn, ushort registerOut
            , byte physicalAddress, byte function, bool trace) {
            int buffLen = 7;
            int readlen = 0;
            byte[] val = ReadRegister(module, registerIn, registerOut, timeout, buffLen, trace, out readlen);
            if(readlen == buffLen && val[0] == physicalAddress && val[1] == function) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects up to expectedLen reply bytes from the cached input registers using a toggle
        /// handshake on the receive bit. Idle steps of pollInterval / 2 ms are counted against
        /// timeout. The returned buffer is always expectedLen long, and readlen says how much of it
        /// was filled.
        /// </summary>
        private byte[] ReadRegister(AnyModulMfc module, UInt16 registerIn, UInt16 registerOut, int timeout, int expectedLen, bool trace, out int readlen) {
            // With pollInterval 50, each idle step is 25 ms, so a timeout of 2400 allows about 96
            // idle steps.
            int timeOutValue = pollInterval / 2;
            readlen = 0;
            int index;
            byte[] handshake = new byte[expectedLen];
            byte ackValue, ackHigh;
            bool isAck, isAckBefore, handShakeAck;
            int gotData, checkAckCounter;

            // isAckBefore is the receive bit this side last wrote, and isAck is the module's
            // receive bit. The module flips its bit when new data is ready.
            ReadOutputRegister(registerOut, out ackValue, out ackHigh);
            isAckBefore = ToggleRBG(ackValue);
            isAck = ToggleRBG(registerIn);
            gotData = 0;
            checkAckCounter = 0;
            // handShakeAck remembers the last state acknowledged, so data is taken only after that
            // acknowledgement has shown up in the output cache.
            handShakeAck = isAckBefore;
            while(readlen < expectedLen && gotData < timeout) {
                if(trace) {
                    LogMfc.Debug(ck.yj(-1314713443) + isAck.ToString() + ck.yj(-1314713418) + isAckBefore.ToString() + ck.yj(-1314713507) + handShakeAck.ToString());
                }
                // New data means the module's bit differs from ours, and ours already reflects the
                // last acknowledgement. This keeps one chunk from being read twice.
                if(isAck != isAckBefore && isAckBefore == handShakeAck) {
                    int comLen = GetComLength(registerIn);
                    if(trace) {
                        LogMfc.Debug(ck.yj(-1314713529) + comLen.ToString());
                    }
                    if(comLen > 0) {
                        // Reply bytes are packed two per register from registerIn + 1, low byte
                        // first, so 11 bytes span 6 registers.
                        int words = comLen / 2 + comLen % 2;
                        for(int j = 0; j < words; j++)
                        {
                            UInt16 ui = (UInt16)inputValues.GetValue(registerIn + j + 1).Value;
                            byte b0 = (byte)ui;
                            byte b1 = (byte)(ui >> 8);
                            // Bytes beyond expectedLen are dropped.
                            if(readlen < expectedLen) {
                                handshake[readlen] = b0;
                                readlen++;
                                comLen--;
                            }
                            if(readlen < expectedLen && comLen > 0) {
                                handshake[readlen] = b1;
                                readlen++;
                                comLen--;
                            }
                        }
                        // Copying the module's bit into our receive bit acknowledges the chunk so
                        // the module can present the next one.
                        handShakeAck = isAck;
                        FillRBGbool(ref ackValue, RS485Bits.ReceiveBit, isAck);
                        WriteData(ackValue, ackHigh, registerOut);
                        checkAckCounter++;
                    } else {
                        // A signal with no length counts as an idle step.
                        gotData += timeOutValue;
                        checkAckCounter += timeOutValue;
                        Thread.Sleep(timeOutValue);
                    }
                } else {
                    gotData += timeOutValue;
                    checkAckCounter += timeOutValue;
                    Thread.Sleep(timeOutValue);
                }
                // The cache is re-read each time round, so progress depends on ReadLoop refreshing
                // both caches.
                ReadOutputRegister(registerOut, out ackValue, out ackHigh);
                isAckBefore = ToggleRBG(ackValue);
                isAck = ToggleRBG(registerIn);
            }
            if(trace) {
                string s = String.Empty;
                for(index = 0; index < handshake.Length; index++)
                {
                    s += ck.yj(-1314742512) + string.Format(ck.yj(-1314726304), handshake[index]);
                }
                LogMfc.Debug(ck.yj(-1314713584) + s + ck.yj(-1314713538) + checkAckCounter.ToString());
            }
            // Waits up to pollInterval × 2 one-millisecond steps for the final acknowledgement to
            // appear in the output cache.
            ReadOutputRegister(registerOut, out ackValue, out ackHigh);
            isAckBefore = ToggleRBG(ackValue);
            for(index = 0; isAckBefore != handShakeAck && index < pollInterval * 2; index++)
            {
                ReadOutputRegister(registerOut, out ackValue, out ackHigh);
                isAckBefore = ToggleRBG(ackValue);
                Thread.Sleep(1);
            }
            // Only running out of budget counts as a miss. A reply that was short but ended within
            // the budget resets the counter.
            if(gotData >= timeout) {
                missedReadFigures++;
                LogMfc.Debug(ck.yj(-1314713563) + missedReadFigures.ToString());
                // The second miss in a row, and every one after it, re-initializes the module.
                if(missedReadFigures > 1) {
                    LogMfc.Debug(ck.yj(-1314713113));
                    InitializeModul(module);
                }
            } else {
                missedReadFigures = 0;
            }
            return handshake;
        }

        /// <summary>
        /// Before sending, acknowledges a reply still pending from the module by copying its
        /// receive bit into ours. It waits pollInterval × 2 ms between tries, for at most 1000 ms
        /// in total, so with pollInterval 50 that is 10 tries of 100 ms.
        /// </summary>
        private void FillBuffer(AnyModulMfc module, UInt16 registerIn, UInt16 registerOut) {
            byte readValue, high;
            ReadOutputRegister(registerOut, out readValue, out high);
            bool oldAck = ToggleRBG(readValue);
            bool ack = ToggleRBG(registerIn);
            int lg = pollInterval * 2;
            int wMove = 0;
            while(ack != oldAck && wMove < 1000) {
                FillRBGbool(ref readValue, RS485Bits.ReceiveBit, ack);
                WriteData(readValue, high, registerOut);
                Thread.Sleep(lg);
                ReadOutputRegister(registerOut, out readValue, out high);
                ack = ToggleRBG(registerIn);
                oldAck = ToggleRBG(readValue);
                wMove += lg;
            }
        }

        /// <summary>
        /// Creates an M-Bus tunnel on a mailbox over the module's registers, subscribes to its
        /// messages and starts it. The connector is stored in Parameter for GetPortValueMBus and
        /// UnInitializeModul. Nothing is created without an MBus port.
        /// </summary>
        internal void InitMBusWago(AnyModulMfc module) {
            if(module.Parameter != null) {
                UnInitializeModul(module);
            }
            BasicPortBaseMfc op = (BasicPortBaseMfc)module.PortListMfc.Values.FirstOrDefault(p => p.PortType == PortTypes.MBus);
            if(op != null) {
                // The baud rate defaults to 2400 when the module has no Speed setting.
                UInt16 registerTimeout = 10;
                int speed = 2400;
                if(module.Settings.ContainsKey(CustomSettingsType.Speed)) {
                    speed = Convert.ToInt32(module.Settings[CustomSettingsType.Speed]);
                }
                ModbusPortConfigItem cfg = ((IModbusPortConfig)op).ModbusConfig.Items[0];
                LogMfc.Debug(String.Format(ck.yj(-1314713153), module.Address, speed, registerTimeout));
                MBusTunnel tunnel = new MBusTunnel(
                    (IMailbox)new MailboxOverModbusTCP(
                        module, cfg.RegisterIDWagoInput, cfg.RegisterIDWagoOutput
                        , 2, 100, module.Address),
                    MBusConnectionType.MBus, registerTimeout);
                ((IMBusTunnel)tunnel).OnMbtMessageReceived += new EventHandler<MbtMessageReceivedEventArgs>(WMbusTunnel_OnMbtMessageReceived);
                // The handler is attached before Start, so no early reply is lost.
                WagoMTConnector mtc = new WagoMTConnector(tunnel, speed);
                module.Parameter = mtc;
                mtc.Start();
            }
        }

        /// <summary>
        /// Reassembles M-Bus telegrams from tunnel fragments. Payloads are grouped by their first
        /// byte, with the first two bytes stripped. When a fragment marks the message complete, the
        /// joined telegram is processed for the mailbox's module. Failure types are only logged,
        /// and exceptions are logged and swallowed.
        /// </summary>
        private void WMbusTunnel_OnMbtMessageReceived(object sender, MbtMessageReceivedEventArgs e) {
            MailboxOverModbusTCP mailbox = (MailboxOverModbusTCP)((MBusTunnel)sender).Mailbox;
            try {
                MbtIncomingMBusFragment fragment = e.Message as MbtIncomingMBusFragment;
                if(fragment != null) {
                    // A fragment whose decline type is Unknown is only logged.
                    if(fragment.TransactionDeclineType != MbtIncomingMBusFragment.MBusTransactionRequestDeclineType.Unknown) {
                        switch(fragment.FailureType) {
                            case MbtIncomingMBusFragment.MBusFailureType.None:
                                // Empty payloads carry no key and are skipped.
                                if(fragment.Payload.Length == 0) {
                                    break;
                                }
                                byte key = fragment.Payload[0];
                                LogMfc.Debug(String.Format(ck.yj(-1314713242), fragment.IsMessageComplete ? ck.yj(-1314712871) : ck.yj(-1314713298), key, MBusArrayExtensions.ToHexString(fragment.Payload)));
                                // The first two bytes are not part of the M-Bus data, so a 10-byte
                                // payload adds 8 bytes.
                                byte[] data = ArrayExt.CopyFromByteArray(fragment.Payload, 2, fragment.Payload.Length - 2);
                                if(!mbusFragments.ContainsKey(key)) {
                                    mbusFragments.Add(key, data);
                                } else {
                                    mbusFragments[key] = ArrayExt.AddByteArrays(mbusFragments[key], data);
                                }
                                // The key's entry is removed once the telegram is handed on, so
                                // the next message with the same key starts empty.
                                if(fragment.IsMessageComplete) {
                                    byte[] telegram = mbusFragments[key];
                                    mbusFragments.Remove(key);
                                    ProcessMBusTelegram(mailbox.Klemme, telegram);
                                }
                                break;
                            case MbtIncomingMBusFragment.MBusFailureType.ChecksumError:
                                LogMfc.Debug(ck.yj(-1314712877));
                                break;
                            case MbtIncomingMBusFragment.MBusFailureType.FrameError:
                                LogMfc.Debug(ck.yj(-1314712943));
                                break;
                            case MbtIncomingMBusFragment.MBusFailureType.NoResponse:
                                LogMfc.Debug(ck.yj(-1314712996));
                                break;
                        }
                    } else {
                        LogMfc.Debug(ck.yj(-1314712987));
                    }
                }
            } catch(Exception exc) {
                LogMfc.DebugExc(ck.yj(-1314712600), exc);
            }
        }

        /// <summary>
        /// Parses an M-Bus telegram and drops it on a parse error, a single-character frame or a
        /// device type above 8. Records are gathered across follow-up requests until the meter
        /// reports no more. The configured values are then extracted and written to the port's
        /// inputs. Exceptions are logged and swallowed.
        /// </summary>
        private void ProcessMBusTelegram(AnyModulMfc module, byte[] telegram) {
            try {
                ResultInfo ri = ResultInfo.OK;
                LPDU lpdu = new LPDU(telegram);
                // Parse returns text. Anything other than the constant it is compared to is logged
                // and drops the telegram.
                string parseResult = lpdu.Parse();
                if(parseResult != ck.yj(-1314737087)) {
                    LogMfc.Debug(ck.yj(-1314712651) + parseResult);
                    return;
                }
                // Single-character frames carry no data records.
                if(lpdu.GetMsgType() == LPDU.MSG_TYPE.SIMPLE_CHAR) {
                    return;
                }
                if(ri.CanContinue && telegram.Length > 5) {
                    // Byte 5 of the telegram is passed to VariableDataResponse's constructor.
                    // Shorter telegrams are only logged.
                    VariableDataResponse response = new VariableDataResponse(telegram[5]);
                    if(response.DeviceType > 8) {
                        LogMfc.Debug(ck.yj(-1314712728) + response.DeviceType.ToString() + ck.yj(-1314712771));
                        return;
                    }
                    response.Parse(lpdu.GetAPDU());
                    if(Trace) {
                        LogMfc.Debug(ck.yj(-1314714412) + response.ToString());
                    }
                    // The port is found by the response's address among the module's ports. An
                    // unknown address is only logged.
                    MBusPortMfc port = module.FindMAddress(response.Address) as MBusPortMfc;
                    if(port != null) {
                        if(port.Trace && !Trace) {
                            LogMfc.Debug(ck.yj(-1314714412) + response.ToString());
                        }
                        // Partial responses accumulate on the port until the last one arrives.
                        if(port.MultiMessagePart == null) {
                            port.MultiMessagePart = response;
                        } else {
                            port.MultiMessagePart.Append(response);
                        }
                        // While the meter has more records, the next request alternates between
                        // CF7B and CF5B, and this telegram stops here.
                        if(response.ReadMoreDataRecords) {
                            if(port.Trace) {
                                LogMfc.Debug(ck.yj(-1314714385) + port.Modul.Address.ToString() + ck.yj(-1314714491));
                            }
                            if(port.MultiMessageNextCommand == CFields.CF7B) {
                                SendMBusShortFrame(port, CFields.CF7B);
                                port.MultiMessageNextCommand = CFields.CF5B;
                            } else {
                                SendMBusShortFrame(port, CFields.CF5B);
                                port.MultiMessageNextCommand = CFields.CF7B;
                            }
                            return;
                        }
                        // The accumulated response is taken and cleared so the next cycle starts
                        // fresh.
                        response = port.MultiMessagePart;
                        port.MultiMessagePart = null;
                        VariableDataBlock[] blocks = response.GetVariableDataBlocks();
                        // Each block's parsed text goes to the trace. A block that fails to parse
                        // abandons the whole telegram before any values are stored.
                        for(int i = 0; i < blocks.Length; i++)
                        {
                            try {
                                string blockText = blocks[i].Parse(port.Trace);
                                if(blockText != string.Empty) {
                                    MsgMfc.SendTraceMessage((object)null, blockText);
                                }
                            } catch(Exception exc) {
                                MsgMfc.SendTraceMessage((object)null, ck.yj(-1314782665) + exc.Message);
                                return;
                            }
                        }
                        MBusMeterData meterData = new MBusMeterData();
                        if(port.Trace) {
                            LogMfc.Debug(ck.yj(-1314714460));
                        }
                        // Each configured item picks a data block by its 1-based ID. Missing or
                        // unreadable blocks yield -1.
                        double[] meterValues = GetMeterValues(response, port.Config, port.Trace);
                        meterData.MeterAdress = response.Address.ToString();
                        meterData.MeterID = response.GetMeterIDString();
                        meterData.MeterMedium = response.DeviceType.ToString();
                        meterData.MeterValues = meterValues;
                        if(meterData.MeterValues != null && meterData.MeterValues.Length != 0) {
                            if(port.Trace) {
                                LogMfc.Debug(ck.yj(-1314714513));
                            }
                            // Inputs beyond the number of values, or null ones, are skipped. A
                            // scalable input with a scale other than 1 has its value divided, so
                            // 1500 with scale 1000 gives 1.5.
                            for(int g = 0; g < port.MultiInputs.Length; g++)
                            {
                                if(port.MultiInputs[g] != null && g < meterData.MeterValues.Length) {
                                    double value = meterData.MeterValues[g];
                                    if(port.MultiInputs[g].CanScale && port.MultiInputs[g].Scale != 1) {
                                        value /= port.MultiInputs[g].Scale;
                                    }
                                    ri = ConnectorValueSetInput(port.MultiInputs[g], value, ri);
                                }
                            }
                        }
                        if(port.Trace) {
                            LogMfc.Debug(ck.yj(-1314714570));
                        }
                    } else {
                        LogMfc.Debug(ck.yj(-1314714161) + response.Address.ToString() + ck.yj(-1314714218));
                    }
                } else {
                    LogMfc.Debug(ck.yj(-1314714184));
                }
            } catch(Exception exc) {
                LogMfc.DebugExc(ck.yj(-1314714301), exc);
            }
        }

        /// <summary>
        /// Takes the configured item IDs, in order, and extracts the matching block values.
        /// </summary>
        private double[] GetMeterValues(VariableDataResponse response, MBusPortConfig config, bool trace) {
            int[] ids = new int[config.Array.Length];
            for(int i = 0; i < config.Array.Length; i++)
            {
                ids[i] = config.Items[i].Id;
            }
            return GetMeterValues(response, ids, trace);
        }

        /// <summary>
        /// Returns one value per ID, in ID order. ID n reads block n - 1, so IDs {3, 1} against two
        /// blocks give {-1, block 0}.
        /// </summary>
        private double[] GetMeterValues(VariableDataResponse response, int[] ids, bool trace) {
            double[] values = new double[ids.Length];
            VariableDataBlock[] blocks = response.GetVariableDataBlocks();
            for(int h = 0; h < ids.Length; h++)
            {
                int index = ids[h] - 1;
                if(blocks.Length > index) {
                    try {
                        values[h] = Convert.ToDouble(blocks[index].OutputData);
                        if(trace) {
                            LogMfc.Debug(values[h].ToString());
                        }
                    } catch {
                        // A block whose data does not convert to a number also yields -1, and that
                        // -1 then goes through the inputs' range check.
                        values[h] = -1;
                        if(trace) {
                            LogMfc.Debug(values[h].ToString());
                        }
                    }
                } else {
                    values[h] = -1;
                    if(trace) {
                        LogMfc.Debug(values[h].ToString());
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Sends the M-Bus request frames configured for the port through the tunnel; the readings
        /// arrive later through WMbusTunnel_OnMbtMessageReceived. Current becomes 100 once the
        /// requests are sent, not when data arrives, and 0 when the tunnel is down or a send
        /// throws.
        /// </summary>
        internal ResultInfo GetPortValueMBus(MBusPortMfc port) {
            ResultInfo ri = ResultInfo.OK;
            try {
                if(!_modbus.IsOpen()) {
                    return new ResultInfo(SystemMessageId.PortGetValueFailed, ck.yj(-1314746052));
                }
                WagoMTConnector mtc = port.Modul.Parameter as WagoMTConnector;
                // Requires both an open Modbus connection and an established tunnel.
                if(mtc != null && mtc.WMbusTunnel.IsTunnelEstablished) {
                    CFields[] cfields = port.Config.GetCFields();
                    for(int i = 0; i < cfields.Length; i++)
                    {
                        // Zero entries in the configured C fields are skipped.
                        if((byte)cfields[i] != 0) {
                            // CFMU is followed by a CF7B request, and the next follow-up is set to
                            // CF5B, so ProcessMBusTelegram continues the alternation.
                            if(cfields[i] == CFields.CFMU) {
                                SendMBusShortFrame(port, CFields.CFMU);
                                SendMBusShortFrame(port, CFields.CF7B);
                                port.MultiMessageNextCommand = CFields.CF5B;
                            } else {
                                SendMBusShortFrame(port, cfields[i]);
                            }
                        }
                    }
                    ConnectorValueSetInput(port.Current, 100, ri);
                } else {
                    if(port.Trace) {
                        LogMfc.Debug(ck.yj(-1314714355));
                    }
                    ConnectorValueSetInput(port.Current, 0, ri);
                }
            } catch(Exception exc) {
                ConnectorValueSetInput(port.Current, 0, ri);
                if(port.Trace) {
                    LogMfc.Debug(ck.yj(-1314713877) + exc.Message);
                }
            }
            return ri;
        }

        /// <summary>
        /// Builds an M-Bus short frame: start byte 0x10, the control field, the port's address, a
        /// checksum equal to the control field plus the address modulo 256, and stop byte 0x16. It
        /// then hands the frame to the module's tunnel connector.
        /// </summary>
        private void SendMBusShortFrame(MBusPortMfc port, CFields cField) {
            byte[] frame = new byte[5];
            frame[0] = 0x10;
            frame[1] = (byte)cField;
            frame[2] = (byte)port.MAddress;
            // Control field 0x5B with address 5 gives a checksum of 0x60. Sums above 255 wrap.
            frame[3] = (byte)((byte)cField + (byte)port.MAddress);
            frame[4] = 0x16;
            if(port.Trace) {
                LogMfc.Debug(ck.yj(-1314713947) + port.Modul.Address.ToString() + ck.yj(-1314714046) + MBusArrayExtensions.ToHexString(frame));
            }
            ((WagoMTConnector)port.Modul.Parameter).SendFrame(frame);
        }

        /// <summary>
        /// Joins the two bytes, low first, on a little-endian host, so 0x34 and 0x12 give 0x1234.
        /// </summary>
        private ushort MakeUInt16(byte low, byte high) {
            return BitConverter.ToUInt16(new byte[] { low, high }, 0);
        }
    }
}
