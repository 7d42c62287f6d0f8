/*
 * Connects the program to a Modbus/TCP box of I/O modules and serves port reads and writes from
 * two register images that a background thread keeps current. Start launches CyclicExchange, which
 * reads the input window from register 8000 and the output window from register 9000 in blocks
 * into inputRegisters and outputRegisters; Stop ends that thread. ReConnect and InitializeModul
 * send configuration commands to the modules. Serial Modbus ports behind the box are tunnelled
 * through 20-byte frames written to output registers, and each answer is taken from inputRegisters
 * once it echoes the request byte. Values are scaled between raw counts and engineering units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.PHOENIX;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ZENVOTRO3V32;

namespace Lorralor.Assemble.Model.Communication.Phoenix
{
    /// <summary>
    /// Subclass of ModbusComPort that overrides connection start, stop and reconnect, module
    /// initialisation and the port value accessors; the base class supplies _modbus, ConnectInfo
    /// and IsConnected.
    /// </summary>
    public class PhoenixModbusComPort : ModbusComPort
    {
        /// <summary>
        /// Flags read from the state byte of tunnel answers. That state is cast from a single byte,
        /// so the 256 bit never comes from the device. GetState, SendData, FlushReceive and
        /// ReceiveFragment return it themselves when an exchange fails, and every wait loop in
        /// SendAndReceive stops on it.
        /// </summary>
        private const ComStatusbits StatusError = (ComStatusbits)256;
        /// <summary>
        /// Set while the module is still transmitting; SendAndReceive waits on it before and after
        /// sending.
        /// </summary>
        private const ComStatusbits StatusTxBusy = (ComStatusbits)64;
        /// <summary>
        /// Set while received bytes are waiting in the module; SendAndReceive flushes them before a
        /// request and reads fragments while the bit stays set.
        /// </summary>
        private const ComStatusbits StatusRxData = (ComStatusbits)1;

        /// <summary>
        /// Loop flag of CyclicExchange. Start sets it before starting the thread, and Stop clears
        /// it. The loop also clears it itself once _modbus is null.
        /// </summary>
        private bool _isCyclicThreadRun;
        /// <summary>
        /// The running polling thread, or null. Both StopCyclicExchange and the end of
        /// CyclicExchange clear it, so Start can tell whether a loop is still active.
        /// </summary>
        private Thread _cyclicThread;
        /// <summary>
        /// Lock object taken by ReadInputRegisters, ReadOutputRegisters, SetPortValue, GetPortValue
        /// and SendAndReceive, so block copies into the register images are serialized with port
        /// access and tunnel exchanges.
        /// </summary>
        private readonly TraceLockObject _monitor = new TraceLockObject(StringTable.Get(-1314681152));
        /// <summary>
        /// Modules whose configuration ResetModul has sent, held without duplicates; ReConnect
        /// replays ResetModul for each of them after a new connection. Only the two handled type
        /// groups are added.
        /// </summary>
        private List<AnyModulMfc> _modules = new List<AnyModulMfc>();
        /// <summary>
        /// Register index assignment for the box's modules. CreateIndexes fills it, and each
        /// polling cycle reads its maximum input and output index to size the windows.
        /// </summary>
        private IndexManager _indexManagerPhoenix = new IndexManager();
        /// <summary>
        /// Image of the box's input registers, indexed by absolute register address, so register
        /// 8005 is stored in slot 8005. Polling fills it, ToggleConnection overwrites it with a
        /// NullReasons value, and GetPortValue and ExchangeCommand read from it.
        /// </summary>
        internal DoubleNEventList inputRegisters = new DoubleNEventList(10000);
        /// <summary>
        /// Image of the output window as read back from the box, also indexed by absolute address.
        /// WriteCommand compares against it to confirm that a written frame has arrived.
        /// </summary>
        internal DoubleNEventList outputRegisters = new DoubleNEventList(10000);
        /// <summary>
        /// Pause in milliseconds between polling cycles; Start keeps it at 10 or more.
        /// </summary>
        private int mCyclicInterval = 10;
        /// <summary>
        /// Last receive-side toggle byte per module address, shared by ReceiveFragment and
        /// FlushReceive so that consecutive requests alternate. It is indexed by Modul.Address, so
        /// a module at address 10 or higher needs ResetModul to grow the array first.
        /// </summary>
        private byte[] mSequenceCounterInput = new byte[10];
        /// <summary>
        /// Last send-side toggle byte per module address, used by SendData; it is grown together
        /// with the input counters.
        /// </summary>
        private byte[] mSequenceCounterOutput = new byte[10];
        /// <summary>
        /// Shared buffer that CreateWriteMessage and CreateReadMessage fill with the serial Modbus
        /// frame before SendAndReceive passes it on. Every tunnelled read and write reuses it.
        /// </summary>
        private byte[] buffIn = new byte[255];

        /// <summary>
        /// Kommunikationscomponente Phoenix-Spezifisch, stellt Addresszuweisung von Ports an Register der Phoenix-Boxen bereit
        /// </summary>
        public PhoenixModbusComPort()
        {
            // Ethernet ist Default
            ConnectionType = ConnectionTypes.TCP;
        }
        /// <summary>
        /// Exposes the index manager that CreateIndexes fills and CyclicExchange reads.
        /// </summary>
        public IndexManager IndexManagerPhoenix
        {
            get { return _indexManagerPhoenix; }
        }
        /// <summary>
        /// Verbindung zur Box aufbauen
        /// </summary>
        protected override void Start()
        {
            LogMfc.Debug(StringTable.Get(-1314681117));
            // The base connection is opened first. The polling thread started below needs _modbus
            // to exist, or its loop ends on the first pass.
            base.Start();
            // Custom interface setting for the poll interval; int.MinValue is the fallback when
            // the setting is missing.
            int cyclicIntervall = ConnectInfo.GetIntSetting(InterfaceSettingIndex.Custom1, int.MinValue);

            // Only values above 10 ms are taken: a setting of 50 gives 50, while 5, 10 or a
            // missing setting give 10.
            if (cyclicIntervall > 10)
            {
                mCyclicInterval = cyclicIntervall;
            }
            else
            {
                mCyclicInterval = 10;
            }

            // A new thread is started only when no loop is marked running, or when the known
            // thread is gone or dead. A repeated Start while polling runs therefore starts nothing
            // here.
            if (_isCyclicThreadRun == false || _cyclicThread == null || _cyclicThread.IsAlive == false)
            {
                // An old thread that is still finishing gets time to end and is then interrupted,
                // all before the flag is raised again for the new loop.
                StopCyclicExchange(StringTable.Get(-1314681212));
                _isCyclicThreadRun = true;

                LogMfc.Debug(StringTable.Get(-1314681168));
                Thread thread = new Thread(new ThreadStart(CyclicExchange));
                thread.Name = StringTable.Get(-1314681272);
                thread.Start();
                // Stored after starting, so StopCyclicExchange and the next Start can check
                // IsAlive.
                _cyclicThread = thread;
            }
        }
        /// <summary>
        /// Waits up to 100 polls of 100 ms, about ten seconds, for the polling thread to leave its
        /// loop, then interrupts it. Callers clear _isCyclicThreadRun first when they want the loop
        /// to end on its own; otherwise the wait ends only by timeout or by the thread exiting.
        /// Exceptions while interrupting are swallowed, and the thread reference is cleared at the
        /// end.
        /// </summary>
        private void StopCyclicExchange(string comment)
        {
            if (_cyclicThread != null && _cyclicThread.IsAlive)
            {
                LogMfc.Debug(StringTable.Get(-1314681222) + comment + StringTable.Get(-1314681248));
                // _cyclicThread is checked on each pass because CyclicExchange sets it to null
                // itself when its loop ends.
                for (int i = 0; _cyclicThread != null && i < 100 && _cyclicThread.IsAlive; i++)
                {
                    Thread.Sleep(100);
                }
            }
            if (_cyclicThread != null)
            {
                try
                {
                    if (_cyclicThread.IsAlive)
                    {
                        LogMfc.Debug(StringTable.Get(-1314681222) + comment + StringTable.Get(-1314681340));
                        // Interrupt wakes a thread sleeping in Thread.Sleep with
                        // ThreadInterruptedException, which CyclicExchange catches before
                        // returning.
                        _cyclicThread.Interrupt();
                        // Join runs only when the thread is busy outside a wait, so the caller
                        // blocks until that pass finishes.
                        if (_cyclicThread.ThreadState != ThreadState.WaitSleepJoin)
                        {
                            _cyclicThread.Join();
                        }
                    }
                }
                catch (Exception)
                {
                }
                _cyclicThread = null;
            }
        }
        /// <summary>
        /// Verbindung zur Box beenden
        /// </summary>
        protected override void Stop()
        {
            LogMfc.Debug(StringTable.Get(-1314681298) + _isCyclicThreadRun.ToString());
            // The flag is cleared before waiting, so the loop leaves at its next check instead of
            // running into the ten-second timeout in StopCyclicExchange.
            if (_isCyclicThreadRun)
            {
                _isCyclicThreadRun = false;
                StopCyclicExchange(StringTable.Get(-1314680846));
            }
            // The base connection closes only after the polling thread has been stopped.
            base.Stop();
        }
        /// <summary>
        /// cyclic exchange
        /// </summary>
        private void CyclicExchange()
        {
            // Watchdog einschalten
            try
            {
                // Written once per thread start to unit 1, register 2006, value 2. A failure is
                // only logged, and polling still begins.
                _modbus.WriteRegister(1, 2006, 2, false);
                LogMfc.Debug(StringTable.Get(-1314680851));
            }
            catch (Exception)
            {
                LogMfc.Debug(StringTable.Get(-1314680899));
            }

            LogMfc.Debug(StringTable.Get(-1314681018) + mCyclicInterval.ToString() + StringTable.Get(-1314734670));
            // Counts consecutive timeouts; a cycle that completes both windows resets it.
            int counter = 0;
            while (_isCyclicThreadRun)
            {
                try
                {
                    // The general exception handler below sets _modbus to null, so the pass after
                    // a communication error ends the loop here.
                    if (_modbus == null)
                    {
                        _isCyclicThreadRun = false;
                        LogMfc.Debug(StringTable.Get(-1314681086));
                    }
                    else
                    {
                        // The output window from register 9000 is read in blocks of at most 120
                        // registers. With MaxOutputIndex 250 the reads are 9000/120, 9120/120 and
                        // 9240/10. The loop runs while more than one register remains, so a
                        // remainder of exactly 1 is not read.
                        ushort rest = (ushort)_indexManagerPhoenix.MaxOutputIndex;
                        ushort blocklength = rest;
                        ushort adress = 9000;
                        while (rest > 1)
                        {
                            // Bei ModbusTCP Frame geteilt durch 2, weil Adressen pro Byte vergeben werden, aber Registerrequest mehrer Registerwerte benötigt
                            if (rest > 120)
                            {
                                blocklength = 120;
                            }
                            else
                            {
                                blocklength = rest;
                            }

                            // While disconnected the read is skipped, but address and rest still
                            // advance, so the cycle finishes without bus traffic.
                            if (IsConnected)
                            {
                                ReadOutputRegisters(adress, blocklength);
                            }

                            // Zur nächsten Tranche springen
                            adress += blocklength;
                            rest -= blocklength;
                        }

                        // The input window from register 8000 uses the same block scheme, sized by
                        // MaxInputIndex.
                        rest = (ushort)_indexManagerPhoenix.MaxInputIndex;
                        blocklength = rest;
                        adress = 8000;
                        while (rest > 1)
                        {
                            // Bei ModbusTCP Frame geteilt durch 2, weil Adressen pro Byte vergeben werden, aber Registerrequest mehrer Registerwerte benötigt
                            if (rest > 120)
                            {
                                blocklength = 120;
                            }
                            else
                            {
                                blocklength = rest;
                            }

                            if (IsConnected)
                            {
                                ReadInputRegisters(adress, blocklength);
                            }

                            // Zur nächsten Tranche springen
                            adress += blocklength;
                            rest -= blocklength;
                        }

                        counter = 0;
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt from StopCyclicExchange makes the thread return at once, which
                    // skips the cleanup after the loop.
                    LogMfc.Debug(StringTable.Get(-1314682688));
                    return;
                }
                catch (TimeoutException)
                {
                    // Timeouts do not end the loop. The first two are silent and the third to
                    // tenth are logged. From the eleventh on, each further timeout also overwrites
                    // the input image with CommunicationError, until a full cycle succeeds and
                    // resets the counter.
                    counter++;
                    if (counter > 10)
                    {
                        LogMfc.Debug(StringTable.Get(-1314682727) + counter.ToString() + StringTable.Get(-1314682689));
                        ToggleConnection(NullReasons.CommunicationError);
                    }
                    else if (counter > 2)
                    {
                        LogMfc.Debug(StringTable.Get(-1314682788) + counter.ToString() + StringTable.Get(-1314682765));
                    }
                }
                catch (Exception exception)
                {
                    // Any other failure marks the input image, disconnects and pauses two seconds.
                    // With _modbus now null, the next pass ends the loop. If Disconnect throws,
                    // _modbus stays set and polling continues.
                    LogMfc.DebugExc(StringTable.Get(-1314682782), exception);
                    ToggleConnection(NullReasons.CommunicationError);
                    if (_modbus != null)
                    {
                        try
                        {
                            _modbus.Disconnect();
                            _modbus = null;
                        }
                        catch
                        {
                        }
                    }
                    Thread.Sleep(2000);
                }

                // Zyklusabstand bestimmen
                Thread.Sleep(mCyclicInterval);
            }
            // Reached once the loop flag has been cleared, either by Stop or by the null check
            // above. Clearing the reference lets Start launch a fresh thread, and the input image
            // is then set to the Initial reason.
            _cyclicThread = null;
            // Wird weder sauber abgeschaltet noch retriggert watchdog wird wieder aktiv
            ToggleConnection(NullReasons.Initial);
            LogMfc.Debug(StringTable.Get(-1314682819));
        }

        /// <summary>
        /// Reads quantity input registers with function 4 from unit 1 and copies them into
        /// inputRegisters at the same addresses, under _monitor so the copy is serialized with port
        /// access and tunnel exchanges. Exceptions pass up to CyclicExchange, whose handlers count
        /// timeouts or drop the connection.
        /// </summary>
        private void ReadInputRegisters(ushort address, ushort quantity)
        {
            MonitorExt.Enter(_monitor);

            try
            {
                DoubleN[] inputRegister = _modbus.ReadMulti(1, ReadFunctions.F4_Read_Input_Registers, address, quantity, false);
                inputRegisters.CopyFromArray(inputRegister, address, quantity);
            }
            finally
            {
                Monitor.Exit(_monitor);
            }
        }

        /// <summary>
        /// Copies an output window block into outputRegisters at the same addresses, using the same
        /// read function and lock as ReadInputRegisters. WriteCommand relies on this copy to verify
        /// its writes.
        /// </summary>
        private void ReadOutputRegisters(ushort address, ushort quantity)
        {
            MonitorExt.Enter(_monitor);// Nur eine Aktion auf Registerebene gleichzeitig

            try
            {
                DoubleN[] outputRegister = _modbus.ReadMulti(1, ReadFunctions.F4_Read_Input_Registers, address, quantity, false);
                outputRegisters.CopyFromArray(outputRegister, address, quantity);
            }
            finally
            {
                Monitor.Exit(_monitor);
            }
        }

        /// <summary>
        /// Writes the reason, cast to DoubleN, into every slot of inputRegisters, so GetPortValue
        /// and ExchangeCommand see that reason instead of stale register data until polling
        /// overwrites it. Failures are logged, not thrown.
        /// </summary>
        private void ToggleConnection(NullReasons reason)
        {
            try
            {
                for (int i = 0; i < inputRegisters.Length; i++)
                {
                    inputRegisters.SetValue(i, (DoubleN)reason);
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(StringTable.Get(-1314682409), exc);
            }
        }
        
        /// <summary>
        /// Verbindung zur Box aufbauen
        /// </summary>
        public override ResultInfo ReConnect()
        {
            // Stays null until base.ReConnect or the catch below assigns it.
            ResultInfo result = null;
            try
            {
                // When already connected, nothing is sent and OK is returned, so modules are
                // replayed only after a real reconnect.
                if (IsConnected == false)
                {
                    LogMfc.Debug(StringTable.Get(-1314682389) + _connectInfo.DetailName);
                    result = base.ReConnect();

                    if (result.CanContinue)
                    {
                        LogMfc.Debug(StringTable.Get(-1314682495));
                        // Each ResetModul call receives the running result and adds its own
                        // messages, so the returned value collects the outcome of every module.
                        foreach (AnyModulMfc modul in _modules)
                        {
                            result = ResetModul(modul, result);
                        }
                    }
                    else
                    {
                        // ConnectSkipped is not logged; any other failed result is.
                        if (result.MessageID != SystemMessageId.ConnectSkipped)
                        {
                            LogMfc.Debug(StringTable.Get(-1314682541));
                        }
                    }
                }
                else
                {
                    result = ResultInfo.OK;
                }
            }
            catch (Exception exception)
            {
                // A thrown exception is added to whatever result already exists, with the
                // connection info in its text.
                result = ResultInfo.Add(result, new ResultInfo(exception, new string[] { StringTable.Get(-1314682520) + _connectInfo?.ToString() }));
            }
            return result;
        }
        
        /// <summary>
        /// Setzt ein Modul zurück und loggt sich an die PhoenixBox an.
        /// </summary>
        public override ResultInfo InitializeModul(AnyModulMfc modul)
        {
            // Sends the configuration for this one module only. base.ReConnect is called directly,
            // so the other modules in _modules are not replayed. Without _modbus, or when the base
            // connection cannot continue, OK is returned without sending anything.
            ResultInfo result = ResultInfo.OK;
            if (_modbus != null && base.ReConnect().CanContinue)
            {
                result = ResetModul(modul, result);
            }
            return result;
        }
        private ResultInfo ResetModul(AnyModulMfc modul, ResultInfo result)
        {
            // The module's bus configuration string is the command payload, and the number from
            // GetPhoenixNumber picks how it is sent.
            string input = DriverRoutines.GetPhoenixDeviceBusconfig(modul, Trace);
            int type = ConstMfc.GetPhoenixNumber(modul.ModulType);
            // Only the listed numbers are handled; any other module gets no command and is not
            // added to _modules.
            switch (type)
            {
                case 1088128:
                    // Factorytype
                    if (_modules.Contains(modul) == false)
                    {
                        // Registered before parsing, so ReConnect replays this module even when
                        // parsing fails.
                        _modules.Add(modul);
                    }
                    int adrFactory;
                    int linesFactory;
                    int adrlength;
                    int inlength;
                    // The parser yields four numbers. Each is formatted with a format string from
                    // StringTable and sent as its own write command to indexes 1282 to 1285.
                    if (DriverRoutines.PhoenixDeviceFrsUniConfigParser(input, out adrFactory, out linesFactory, out adrlength, out inlength))
                    {
                        // The toggle arrays are indexed by module address. An address at or past
                        // their length replaces both arrays with address + 1 zero bytes, so
                        // address 12 gives length 13, and all earlier toggle states start over.
                        ushort count = (ushort)modul.Address;
                        if (mSequenceCounterInput.Length <= count)
                        {
                            mSequenceCounterInput = new byte[count + 1];
                            mSequenceCounterOutput = new byte[count + 1];
                        }
                        result = ResultInfo.Add(result, SendCommand(adrFactory.ToString(StringTable.Get(-1314755402)), 1282, 1, count, null));
                        result = ResultInfo.Add(result, SendCommand(linesFactory.ToString(StringTable.Get(-1314730860)), 1283, 1, count, null));
                        result = ResultInfo.Add(result, SendCommand(adrlength.ToString(StringTable.Get(-1314730860)), 1284, 1, count, null));
                        result = ResultInfo.Add(result, SendCommand(inlength.ToString(StringTable.Get(-1314730860)), 1285, 1, count, null));
                    }
                    break;
                case 2688064:
                case 2688077:
                case 2688556:
                case 2688666:
                case 2702072:
                    // DigitalIN
                    if (_modules.Contains(modul) == false)
                    {
                        _modules.Add(modul);
                    }
                    // The current value at index 128 is read first, with a 62-register answer. Its
                    // text becomes the version that SendCommand uses to fill the payload beyond
                    // the length of input.
                    result = ResultInfo.Add(result, ResetPhoenixModul((ushort)128, (ushort)1, (ushort)modul.Address, (ushort)62, out string errorCode));
                    // Sent even when the read failed; errorCode is then null, and only input is
                    // written.
                    result = ResultInfo.Add(result, SendCommand(input, (ushort)128, (ushort)1, (ushort)modul.Address, errorCode));
                    break;
            }


            return result;
        }

        /// <summary>
        /// Writes a payload of hex digits to one index of a module through the box's command window
        /// and checks the answer. The request goes to register 6000 + 10 × moduleFactoryAdress, and
        /// the 7-word answer is read 200 registers higher, so factory address 1 uses 6010 and 6210.
        /// Failures are added to the returned ResultInfo, not thrown.
        /// </summary>
        private ResultInfo SendCommand(string directoryCommand, ushort index, ushort moduleFactoryAdress, ushort moduleBoxAdress, string version)
        {
            ResultInfo info = ResultInfo.OK;

            StringBuilder indexes = new StringBuilder(directoryCommand);
            // A longer version supplies the characters past the command's length, so the command
            // overwrites only the start: command 1A2B with version 00FF00FF gives 1A2B00FF.
            if (version != null && version.Length > indexes.Length)
            {
                indexes.Append(version, indexes.Length, version.Length - indexes.Length);
            }
            // Reihe muss mind eine gerade Länge haben, damit auf 16-bit Register konvertiert werden kann
            if (indexes.Length % 2 > 0)
            {
                indexes.Append('0');
            }
            ushort offSet = (ushort)(6000 + moduleFactoryAdress * 10);
            // Leseinput (7 Words)
            ushort readinput = (ushort)(offSet + 200);
            // Two hex characters make one byte, so 1A2B00FF gives lineCount 4, and the array holds
            // 5 header words plus (4 + 1) / 2 = 2 data words.
            int lineCount = indexes.Length / 2;
            ushort[] instructionNumbers = new ushort[5 + ((lineCount + 1) / 2)];
            instructionNumbers[0] = 0x42;//Writebefehl
            instructionNumbers[1] = moduleBoxAdress;
            instructionNumbers[2] = 0;
            instructionNumbers[3] = index;//Adresse OutpusPin in Directory
            instructionNumbers[4] = (ushort)lineCount;//Länge des Pin-Indizes

            try
            {
                ushort adr = 5;
                // Text whose length is not a multiple of four characters is extended by a filler
                // from StringTable before it is cut into four-character words.
                if (indexes.Length % 4 > 0)
                {
                    indexes.Append(StringTable.Get(-1314726246));
                }
                string helpstring = indexes.ToString();
                for (ushort a = 0; a < helpstring.Length; a += 4)
                {
                    // Each four hex characters become one word, so 1A2B becomes 0x1A2B at index 5
                    // and 00FF becomes 0x00FF at index 6.
                    instructionNumbers[adr] = Convert.ToUInt16(helpstring.Substring(a, 4), 16);
                    adr++;
                }

                if (_modbus.WriteMultiRegister(1, offSet, instructionNumbers, Trace))
                {
                    // The answer is read from the command window's input side, 200 registers above
                    // the request.
                    DoubleN[] responseNumbers = _modbus.ReadMulti(1, ReadFunctions.F4_Read_Input_Registers, readinput, 7, Trace);

                    bool ok = true;
                    // The first word must be 32834, which is 0x8042, the write code with its top
                    // bit set. A shorter answer also fails.
                    if (responseNumbers.Length < 7 || responseNumbers[0] != (DoubleN)32834d)
                    {
                        ok = false;
                        info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314682601), index, moduleBoxAdress, responseNumbers.Length) }, false));
                    }
                    if (ok)
                    {
                        // Words 1 to 3 must echo box address, 0 and index; each mismatch adds its
                        // own message.
                        for (int a = 1; a < 4; a++)
                        {
                            if (responseNumbers[a] != (DoubleN)instructionNumbers[a])
                            {
                                ok = false;
                                info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314682172), index, moduleBoxAdress, a) }, false));
                            }
                        }
                        if (ok)
                        {
                            // Word 5 is the status, and a non-zero value in either of its bytes
                            // fails; word 6 is reported along with it.
                            ushort statusshi = (ushort)responseNumbers[5].Value;
                            byte statushi = (byte)(statusshi / 256);
                            byte statuslo = (byte)(statusshi % 256);
                            ushort errlow = (ushort)responseNumbers[6].Value;
                            if (statuslo != 0 || statushi != 0)
                            {
                                ok = false;
                                info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314682192), index, moduleBoxAdress, statushi, statuslo, errlow) }, false));
                            }
                        }
                    }
                }
                else
                {
                    info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314682337), index, moduleBoxAdress) }, false));
                }
            }
            catch (Exception exc)
            {
                info = ResultInfo.Add(info, new ResultInfo(exc, SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314681892), index, moduleBoxAdress) }, false));
            }

            return info;

        }

        /// <summary>
        /// Reads back the current text of one index with request code 0x41 through the same command
        /// window as SendCommand, and returns it in version as a string of formatted words. version
        /// stays null whenever the request, echo or status check fails. Every failure is added to
        /// the returned ResultInfo rather than thrown.
        /// </summary>
        private ResultInfo ResetPhoenixModul(ushort index, ushort moduleFactoryAdress, ushort moduleBoxAdress, ushort inputByteSize, out string version)
        {
            ResultInfo info = ResultInfo.OK;
            version = null;

            ushort offSet = (ushort)(6000 + moduleFactoryAdress * 10);
            ushort readinput = (ushort)(offSet + 200);
            DoubleN[] responseNumbers = null;
            bool ok;
            int linesLen = 0;
            ushort[] instructionNumbers = new ushort[5];//Info, Factory, Argument1, Argument2, Argument3
            instructionNumbers[0] = 0x41; //ReadBefehl
            instructionNumbers[1] = moduleBoxAdress;
            instructionNumbers[2] = 0;//Nicht benötigt
            instructionNumbers[3] = index;
            instructionNumbers[4] = 0;//Nicht benötigt
            try
            {
                ok = _modbus.WriteMultiRegister(1, offSet, instructionNumbers, Trace);// Sende Request

                if (ok)
                {
                    // Lese Answer
                    responseNumbers = _modbus.ReadMulti(1, ReadFunctions.F4_Read_Input_Registers, readinput, inputByteSize, Trace);
                    // A valid answer has at least 7 words and starts with 32833, which is 0x8041,
                    // the read code with its top bit set.
                    if (responseNumbers.Length < 7 || responseNumbers[0] != (DoubleN)32833d)
                    {
                        ok = false;
                        info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314681880), index, moduleBoxAdress, responseNumbers.Length) }, false));
                    }
                    if (ok)
                    {
                        // Words 1 to 3 must echo the request; the first mismatch stops the check.
                        for (int a = 1; a < 4; a++)
                        {
                            if (responseNumbers[a] != (DoubleN)instructionNumbers[a])
                            {
                                ok = false;
                                info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314681948), index, moduleBoxAdress, a) }, false));
                                break;
                            }
                        }
                        if (ok)
                        {
                            ushort errorshi = (ushort)responseNumbers[4].Value;
                            // The low byte of word 4 is the payload length in bytes, and it sets
                            // how many data words are converted below.
                            linesLen = (byte)(errorshi % 256);
                            ushort statusshi = (ushort)responseNumbers[5].Value;
                            byte statushi = (byte)(statusshi / 256);
                            byte statuslo = (byte)(statusshi % 256);
                            if (statuslo != 0 || statushi != 0)
                            {
                                ushort errlow = (ushort)responseNumbers[6].Value;
                                ok = false;
                                info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314682081), index, moduleBoxAdress, statushi, statuslo, errlow) }, false));
                            }
                        }
                    }
                }
                else
                {
                    ok = false;
                    info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314683651), index, moduleBoxAdress) }, false));
                }
            }
            catch (Exception exc)
            {
                ok = false;
                info = ResultInfo.Add(info, new ResultInfo(exc, SystemMessageId.InitializePortError, new string[] { string.Format(StringTable.Get(-1314683719), index, moduleBoxAdress) }, false));
            }

            if (ok)
            {
                // Aufbau des Rückkanal nach Modbus-Spec.
                // 2 Byte Funktionscode
                // 8 Byte Modulname
                // 16 Byte Option
                // 20 Byte Revisionslevel
                // 8 Byte AutoConfigFlags (enthält ADR_FACTORY & Co.)
                
                StringBuilder retStr = new StringBuilder();

                // Data starts at word 6, with one word per two bytes, so linesLen 5 converts words
                // 6, 7 and 8. Each word is formatted with a format string from StringTable.
                int endIndex = 6 + ((linesLen + 1) / 2);
                for (int a = 6; a < endIndex; a++)
                {
                    string value = ((ushort)responseNumbers[a].Value).ToString(StringTable.Get(-1314742906));
                    retStr.Append(value);
                }
                // When the text is longer than two characters per byte, the last two characters
                // are dropped: with linesLen 5 and 12 characters, 10 remain.
                if (retStr.Length > linesLen + linesLen)
                {
                    retStr.Remove(retStr.Length - 2, 2);
                }

                version = retStr.ToString();
            }
            return info;
        }

        /// <summary>
        /// Nothing is sent, and the module stays in _modules, so a later ReConnect still configures
        /// it.
        /// </summary>
        public override ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }
        public override ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            return base.SetPortConfig(port);
        }

        /// <summary>
        /// Writes the port's current connector.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }
        /// <summary>
        /// Fails fast without taking the lock when disconnected. ModbusPortMfc ports go through the
        /// serial tunnel; every other port is written directly to its output register, using its
        /// first config item.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (IsConnected == false)
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { StringTable.Get(-1314746052) });
            }

            MonitorExt.Enter(_monitor);
            try
            {
                if (port is ModbusPortMfc)
                {
                    return SetModbusPortValue((ModbusPortMfc.ModbusPortConnector)connector);
                }

                IModbusPortConfig configPort = (IModbusPortConfig)port;
                // Stays 0 for the ports that reach this point, so item 0 of the config is used.
                int conId = 0;
                if (port is ModbusPortMfc)
                {
                    conId = connector.ConID - 32;
                }

                ModbusPortConfigItem conf = configPort.ModbusConfig.Items[conId];

                // The original RegisterID is kept and put back on every exit, including by the
                // finally, so the port's config item is left as it was.
                ushort optionRegister = conf.RegisterID;
                try
                {
                    // During the write, the item's RegisterID holds the output register index.
                    conf.RegisterID = conf.RegisterIDWagoOutput;

                    // A config without a write function, or a connector without a value, returns
                    // OK without writing.
                    if (conf.FunctionWrite > 0)
                    {
                        if (connector.Value.HasValue)
                        {
                            double modbusValue = ConvertDoubleNToModbusValue(connector.Value, conf, connector, port);

                            try
                            {
                                // The module address is the unit id of the write. On success the
                                // raw value is stored as the pin value.
                                if (_modbus.Write((byte)port.Modul.Address, conf, modbusValue, port.Trace))
                                {
                                    if (port != null)
                                    {
                                        port.Current.PinValue = (DoubleN)modbusValue;
                                    }
                                    conf.RegisterID = optionRegister;
                                    return ResultInfo.OK;
                                }
                            }
                            catch (TimeoutException)
                            {
                                // A timeout is logged and any other exception is swallowed; both
                                // end in ComPortCommandError below.
                                LogMfc.Debug(string.Format(StringTable.Get(-1314683820), port.Modul.Address, conf.Name, conf.RegisterID, conf.FunctionRead));
                            }
                            catch (Exception)
                            {
                            }
                            conf.RegisterID = optionRegister;
                            return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { StringTable.Get(-1314758803) + conf.RegisterID + StringTable.Get(-1314745672) + port.Modul.Address }, true);
                        }
                    }
                }
                finally
                {
                    conf.RegisterID = optionRegister;
                }
                return ResultInfo.OK;
            }
            catch (Exception exc)
            {
                return new ResultInfo(exc, new string[] { StringTable.Get(-1314745688) });
            }
            finally
            {
                MonitorExt.Exit(_monitor);
            }
        }

        /// <summary>
        /// Reads into the port's current connector.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }
        /// <summary>
        /// Ports other than ModbusPortMfc are served from the polled input image without bus
        /// traffic, so their values are only as fresh as the last polling cycle.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (IsConnected == false)
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { StringTable.Get(-1314746052) });
            }

            MonitorExt.Enter(_monitor);
            try
            {
                if (port is ModbusPortMfc)
                {
                    return GetModbusPortValue((ModbusPortMfc.ModbusPortConnector)connector);
                }

                IModbusPortConfig config = (IModbusPortConfig)port;
                int conId = 0;
                if (port is ModbusPortMfc)
                {
                    conId = connector.ConID - 32;
                }
                ModbusPortConfigItem conf = config.ModbusConfig.Items[conId];


                if (conf.FunctionRead > 0)
                {
                    // Copies Quantity words starting at the input register index and decodes them
                    // together; for example, index 8010 with Quantity 2 takes slots 8010 and 8011.
                    DoubleN[] tempDoubleN = new DoubleN[conf.Quantity];
                    for (int a = conf.RegisterIDWagoInput; a < conf.RegisterIDWagoInput + conf.Quantity; a++)
                    {
                        tempDoubleN[a - conf.RegisterIDWagoInput] = inputRegisters.GetValue(a);
                    }
                    DoubleN portValueNoKali = _modbus.Decode(conf, tempDoubleN);
                    // On non-digital modules, a decoded value below -32765 is passed on as
                    // CommunicationError without calibration. Otherwise the port's calibration
                    // offset is applied in _SetValueFromPin.
                    if (portValueNoKali < (DoubleN)(-32765d) && port.Modul.Options.HasFlag(ModulSettings.IsDigital) == false)
                    {
                        portValueNoKali = (DoubleN)NullReasons.CommunicationError;
                        _SetValueFromPin(portValueNoKali, conf, connector, port, null);
                    }
                    else
                    {
                        DoubleN portValue = port.GetKalibri();
                        _SetValueFromPin(portValueNoKali, conf, connector, port, portValue);
                    }
                }
                return ResultInfo.OK;
            }
            catch (Exception exc)
            {
                return new ResultInfo(exc, new string[] { StringTable.Get(-1314745393) });
            }
            finally
            {
                MonitorExt.Exit(_monitor);
            }
        }
        /// <summary>
        /// Builds a serial Modbus write frame in buffIn and sends it through SendAndReceive while
        /// holding the port's own monitor. Success needs a 7-byte answer whose first byte is the
        /// slave address and whose second is the write function code; port.Current.Value then reads
        /// 100. A wrong answer sets it to 0 and returns ComPortCommandError. An exception instead
        /// sets the current connector to 0 through SetConnectorValue and returns OK.
        /// </summary>
        private ResultInfo SetModbusPortValue(ModbusPortMfc.ModbusPortConnector connector)
        {
            ModbusPortMfc port = (ModbusPortMfc)connector.Port;
            byte[] tmpRecv;
            ModbusPortConfigItem conf;
            ResultInfo info = ResultInfo.OK;
            uint responseDataLength;

            try
            {
                conf = connector.Config;
                if (conf.FunctionWrite > 0)
                {
                    if (connector.Value.HasValue)
                    {
                        tmpRecv = null;

                        byte slaveAddress = (byte)port.MAddress;
                        int LENGTH_WRITE = 7;

                        port.PortMonitorEnter();// muss noch die Character-Pause abwarten!
                        try
                        {
                            double modbusValue = ConvertDoubleNToModbusValue(connector.Value, conf, connector, port);
                            ConnectModbusBase.CreateWriteMessage(1, slaveAddress, conf, modbusValue, port.Trace, buffIn, out responseDataLength);
                            if (Trace)
                            {
                                LogMfc.Debug(StringTable.Get(-1314683846) + port.Name + StringTable.Get(-1314683428) + connector.Value.Value.ToString() + StringTable.Get(-1314745672) + slaveAddress.ToString(StringTable.Get(-1314743516)) + StringTable.Get(-1314683446) + LENGTH_WRITE.ToString() + StringTable.Get(-1314724683) + conf.RegisterID.ToString(StringTable.Get(-1314742906)));
                            }
                            // No frame is sent when CreateWriteMessage reports a response length
                            // of zero; tmpRecv then stays null, and the write counts as failed.
                            if (responseDataLength > 0)
                            {
                                bool aa;
                                tmpRecv = SendAndReceive(connector, buffIn, responseDataLength, LENGTH_WRITE, out aa);
                            }
                        }
                        finally
                        {
                            port.PortMonitorExit();
                        }
                        if (tmpRecv != null && tmpRecv.Length == LENGTH_WRITE && tmpRecv[0] == slaveAddress && tmpRecv[1] == (byte)conf.FunctionWrite)
                        {
                            if (Trace)
                            {
                                LogMfc.TraceBytes(tmpRecv, StringTable.Get(-1314683450));
                            }

                            port.Current.Value = (DoubleN)100d;
                            return ResultInfo.OK;
                        }
                        // Wenn falsche byte[] response, Fehler setzen
                        LogMfc.TraceBytes(tmpRecv, StringTable.Get(-1314683401));
                        port.Current.Value = (DoubleN)0d;
                        return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { StringTable.Get(-1314683493) + conf.RegisterID + StringTable.Get(-1314745672) + port.Modul.Address }, true);
                    }
                }
            }
            catch (Exception)
            {
                SetConnectorValue(port.Current, 0d, info);
            }
            return info;
        }
        /// <summary>
        /// Builds a serial Modbus read frame and sends it through SendAndReceive under the port's
        /// monitor. The answer is decoded into one connector or, for grouped items, into each
        /// item's assigned connector. A bad answer sets port.Current.Value to 0 and returns
        /// ComPortCommandError; success sets it to 100.
        /// </summary>
        private ResultInfo GetModbusPortValue(ModbusPortMfc.ModbusPortConnector connector)
        {
            ModbusPortConfigItem conf;
            ModbusPortMfc port = (ModbusPortMfc)connector.Port;
            byte[] tmpRecv;
            int expLen;
            ushort address;
            ResultInfo res = ResultInfo.OK;

            try
            {
                conf = connector.Config;
                uint responseDataLength = 0;

                if (conf.FunctionRead > 0)
                {
                    tmpRecv = null;
                    bool result = false;
                    ushort theReadQuantity = conf.Quantity;
                    // Grouped items are read in one request spanning the first to the last
                    // register: first 100 and last 104 with Quantity 2 give 6 registers.
                    if (conf.MultiConfigs.Count > 0)
                    {
                        // falls mehrere configitems zu einem datahex gehören
                        ModbusPortConfigItem temp = conf.MultiConfigs.Last();
                        theReadQuantity = (ushort)((temp.RegisterID - conf.MultiConfigs.First().RegisterID) + temp.Quantity);
                    }

                    byte slaveAddress = (byte)port.MAddress;
                    // The expected answer holds address, function, byte count, two bytes per
                    // register and a two-byte CRC, so 6 registers give 17 bytes.
                    expLen = (theReadQuantity * 2) + 5;

                    port.PortMonitorEnter();// muss noch die Character-Pause abwarten!
                    try
                    {
                        ConnectModbusBase.CreateReadMessage(1, slaveAddress, conf.RegisterID, (byte)conf.FunctionRead, theReadQuantity, buffIn, out responseDataLength);
                        if (responseDataLength > 0)
                        {
                            tmpRecv = SendAndReceive(connector, buffIn, responseDataLength, expLen, out result);
                        }
                    }
                    finally
                    {
                        port.PortMonitorExit();
                    }

                    // The answer must be complete, come from the right slave and function, and
                    // pass the CRC check.
                    if (result == false || tmpRecv == null || tmpRecv.Length < expLen || tmpRecv[0] != slaveAddress || tmpRecv[1] != (byte)conf.FunctionRead || !CrcHelper.CheckCrc(ref tmpRecv, expLen))
                    {
                        if (Trace)
                        {
                            LogMfc.TraceBytes(tmpRecv, StringTable.Get(-1314683617));
                        }

                        port.Current.Value = (DoubleN)0d;
                        res = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { StringTable.Get(-1314683646) + conf.RegisterID + StringTable.Get(-1314745672) + port.Modul.Address }, true);
                        return res;
                    }
                    try
                    {
                        DoubleN[] portValue;
                        if (conf.MultiConfigs.Count > 0)
                        {
                            portValue = ConnectModbusBase.DecodeMultiValue(tmpRecv, expLen, 1, (byte)port.MAddress, conf, theReadQuantity);
                            // Values are matched to MultiConfigs by position, so DecodeMultiValue
                            // must return no more values than there are items. Items without an
                            // assigned connector are skipped.
                            for (address = 0; address < portValue.Length; address++)
                            {
                                ModbusPortConfigItem mConfig = conf.MultiConfigs[address];
                                PortConnector itemCon = mConfig.AssignedConnector;
                                if (itemCon != null)
                                {
                                    DoubleN portValueNoKali = portValue[address];

                                    // Grouped values, like single values, are set without
                                    // calibration.
                                    _SetValueFromPin(portValueNoKali, mConfig, itemCon, port, null);
                                    if (Trace)
                                    {
                                        LogMfc.TraceBytes(tmpRecv, StringTable.Get(-1314683480) + address.ToString() + StringTable.Get(-1314683428) + portValueNoKali.ToString());
                                    }
                                }
                            }
                        }
                        else
                        {
                            DoubleN portDouble = ConnectModbusBase.DecodeValue(tmpRecv, expLen, 1, (byte)port.MAddress, conf, Trace);

                            _SetValueFromPin(portDouble, conf, connector, port, null);
                            if (Trace)
                            {
                                LogMfc.TraceBytes(tmpRecv, StringTable.Get(-1314683482) + portDouble.ToString());
                            }

                        }
                        port.Current.Value = (DoubleN)100d;
                    }
                    catch (Exception exc)
                    {
                        port.Current.Value = (DoubleN)0d;
                        res = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { StringTable.Get(-1314683574) + exc.Message + StringTable.Get(-1314683540) + conf.RegisterID + StringTable.Get(-1314745672) + port.Modul.Address }, true);
                        return res;
                    }
                }
            }
            catch (Exception)
            {
                SetConnectorValue(port.Current, 0d, res);
            }
            return res;
        }
        /// <summary>
        /// Tunnels one serial Modbus request through the module's 20-byte command frames and
        /// collects the answer. It waits until the module is not transmitting, discards pending
        /// received data, sends the request, and waits for transmission to end. It then gathers
        /// fragments until an exception reply or expectedAnswerlength bytes have arrived. result is
        /// true only when that sequence finishes without the error flag; on a timeout or error
        /// flag, the bytes gathered so far come back with result false.
        /// </summary>
        public byte[] SendAndReceive(ModbusPortMfc.ModbusPortConnector connector, byte[] message, uint messageLen, int expectedAnswerlength, out bool result)
        {
            // Two budgets of 600 ms each: timeOut for the send side and status exchanges,
            // timeOutDbg for the first status read and the receive side. WaitCounter and
            // ExchangeCommand spend them through ref.
            int timeOut = 600;
            int timeOutDbg = 600;
            byte[] ret;
            result = false;
            var phoenixPort = (ModbusPortMfc)connector.Port;
            var portConfig = connector.Config;

            MonitorExt.Enter(_monitor);
            try
            {
                // Lese Eingangsaktivbit
                ComStatusbits inputByte = GetState(portConfig.RegisterIDWagoInput, portConfig.RegisterIDWagoOutput, phoenixPort.Trace, StringTable.Get(-1314683169), ref timeOutDbg);
                // Each wait step spends 60 ms, so a full 600 ms budget allows ten waits.
                int waitInterval = 60;

                // Warten, solange noch gesendet wird
                while ((inputByte & StatusError) != StatusError && (inputByte & StatusTxBusy) == StatusTxBusy)
                {
                    Log.Warn(string.Format(StringTable.Get(-1314683193)));
                    if (!WaitCounter(ref timeOut, waitInterval))
                    {
                        Log.Error(string.Format(StringTable.Get(-1314683235)));
                        return null;
                    }
                    inputByte = GetState(portConfig.RegisterIDWagoInput, portConfig.RegisterIDWagoOutput, phoenixPort.Trace, StringTable.Get(-1314683203), ref timeOut);
                }

                // Vorhandene Empfangsdaten verwerfen
                while ((inputByte & StatusError) != StatusError && (inputByte & StatusRxData) == StatusRxData)
                {
                    // Each flush exchange answers with the new state, which the loop then tests
                    // again.
                    inputByte = FlushReceive(connector, StringTable.Get(-1314683203), ref timeOut);
                    if (!WaitCounter(ref timeOut, waitInterval))
                    {
                        Log.Error(string.Format(StringTable.Get(-1314683227)));
                        return null;
                    }
                }

                // Request senden
                inputByte = SendData(connector, message, messageLen, StringTable.Get(-1314683323), ref timeOut);
                // SendData splits the request into chunks of up to 17 bytes and returns the state
                // of the last chunk's answer. An error there ends the exchange before anything is
                // read.
                if ((inputByte & StatusError) == StatusError)
                {
                    if (Trace)
                    {
                        Log.Debug(string.Format(StringTable.Get(-1314683283)));
                    }
                    return null;
                }

                // Warten bis gesendet
                while ((inputByte & StatusError) != StatusError && (inputByte & StatusTxBusy) == StatusTxBusy)
                {
                    if (Trace)
                    {
                        Log.Debug(string.Format(StringTable.Get(-1314683381)));
                    }
                    if (!WaitCounter(ref timeOut, waitInterval))
                    {
                        Log.Error(string.Format(StringTable.Get(-1314683359)));
                        return null;
                    }
                    inputByte = GetState(portConfig.RegisterIDWagoInput, portConfig.RegisterIDWagoOutput, phoenixPort.Trace, StringTable.Get(-1314683323), ref timeOut);
                }
                if ((inputByte & StatusError) == StatusError)
                {
                    if (Trace)
                    {
                        Log.Debug(string.Format(StringTable.Get(-1314682943)));
                    }
                    return null;
                }

                // Antwort lesen
                bool moreData;
                // The first fragment is read before the loop, so an answer that is already waiting
                // needs no further wait.
                ret = ReceiveFragment(connector, ref timeOutDbg, out inputByte, StringTable.Get(-1314682897), out moreData);
                // Keeps gathering until the error flag appears, CheckAnswerMsg recognises a
                // complete exception reply, or the expected length is reached.
                while ((inputByte & StatusError) != StatusError && !CheckAnswerMsg(ret, connector.Port.Trace) && ret.Length < expectedAnswerlength)
                {
                    // Waits while the module has neither announced more data nor reported received
                    // data.
                    while ((inputByte & StatusError) != StatusError && !moreData && (inputByte & StatusRxData) != StatusRxData)
                    {
                        if (!WaitCounter(ref timeOutDbg, waitInterval))
                        {
                            if (Trace)
                            {
                                LogMfc.TraceBytes(ret, StringTable.Get(-1314683000) + inputByte.ToString() + StringTable.Get(-1314682972) + expectedAnswerlength.ToString() + (moreData ? StringTable.Get(-1314683051) : string.Empty) + StringTable.Get(-1314683067) + waitInterval.ToString());
                            }
                            return ret;
                        }
                        inputByte = GetState(portConfig.RegisterIDWagoInput, portConfig.RegisterIDWagoOutput, phoenixPort.Trace, StringTable.Get(-1314682897), ref timeOut);
                    }

                    // Drains fragments while more data is announced or the module reports received
                    // data.
                    while ((inputByte & StatusError) != StatusError && (moreData || (inputByte & StatusRxData) == StatusRxData))
                    {
                        byte[] fragment = ReceiveFragment(connector, ref timeOutDbg, out inputByte, StringTable.Get(-1314682897), out moreData);
                        if ((inputByte & StatusError) != StatusError)
                        {
                            ret = ArrayExt.AddByteArrays(ret, fragment);
                        }
                    }
                }

                if ((inputByte & StatusError) == StatusError)
                {
                    if (Trace)
                    {
                        Log.Debug(string.Format(StringTable.Get(-1314683021)));
                    }
                    return ret;
                }

                if (Trace)
                {
                    // The elapsed times are the 600 ms budgets minus what remains of them.
                    LogMfc.TraceBytes(ret, StringTable.Get(-1314683124) + (600 - timeOut).ToString() + StringTable.Get(-1314684714) + (600 - timeOutDbg).ToString());
                }
                result = true;
                return ret;
            }
            catch (Exception exc)
            {
                Log.Error(StringTable.Get(-1314683021), exc);
                return null;
            }
            finally
            {
                MonitorExt.Exit(_monitor);
                if (Trace)
                {
                    Log.Debug(string.Concat(StringTable.Get(-1314684678), result ? StringTable.Get(-1314737087) : StringTable.Get(-1314722304), StringTable.Get(-1314684770), (600 - timeOut).ToString(), StringTable.Get(-1314684752), (600 - timeOutDbg).ToString(), StringTable.Get(-1314742304)));
                }
            }

        }
        /// <summary>
        /// Returns true only for a Modbus exception reply: at least 5 bytes, with bit 0x80 set in
        /// the function byte, as the Modbus standard frames such replies. Normal replies return
        /// false, so SendAndReceive keeps reading until their expected length. Byte 2 holds the
        /// exception code, and codes 1, 2, 3 and 6 get their own log text.
        /// </summary>
        private bool CheckAnswerMsg(byte[] data, bool trace)
        {
            if (data == null)
            {
                return false;
            }

            if (data.Length < 5)
            {
                return false;
            }

            if ((data[1] & 0x80) == 0x80)
            {
                if (trace)
                {
                    string errText;
                    switch (data[2])
                    {
                        case 1:
                            errText = StringTable.Get(-1314684762);
                            break;
                        case 2:
                            errText = StringTable.Get(-1314684832);
                            break;
                        case 3:
                            errText = StringTable.Get(-1314684544);
                            break;
                        case 6:
                            errText = StringTable.Get(-1314684548);
                            break;
                        default:
                            errText = StringTable.Get(-1314746094);
                            break;
                    }
                    Log.Debug(StringTable.Get(-1314684628) + data[2].ToString() + StringTable.Get(-1314742391) + errText);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the module for its next block of received bytes. Byte 0 alternates between 0x30 and
        /// 0x70 per module, so an answer can be told apart from the previous one. The answer
        /// carries the echo in byte 0, the state in byte 1, the length in byte 2 and the data from
        /// byte 3 on. A null return always comes with state StatusError, so callers check the state
        /// before using the array.
        /// </summary>
        private byte[] ReceiveFragment(ModbusPortMfc.ModbusPortConnector connector, ref int timeOut, out ComStatusbits state, string comment, out bool moreData)
        {
            byte[] received = new byte[0];
            state = StatusError;
            moreData = false;
            ModbusPortMfc comPort = (ModbusPortMfc)connector.Port;
            int indM = (int)comPort.Modul.Address;
            ModbusPortConfigItem connectConfig = connector.Config;

            byte[] request = new byte[20];
            // Toggle Request Bit
            if (mSequenceCounterInput[indM] == 0x30)
            {
                request[0] = 0x70;
            }
            else
            {
                request[0] = 0x30;
            }
            // Stored before the exchange, so a failed exchange still advances the toggle.
            mSequenceCounterInput[indM] = request[0];
            request[1] = 0;

            byte[] response;
            if (!ExchangeCommand(connectConfig.RegisterIDWagoInput, connectConfig.RegisterIDWagoOutput, comPort.Trace, comment + StringTable.Get(-1314684193), ref timeOut, request, out response))
            {
                return null;
            }
            if (response[0] != request[0])
            {
                Log.Error(string.Format(string.Concat(comment, StringTable.Get(-1314684219), response[0].ToString(), StringTable.Get(-1314767857), request[0].ToString())));
                return null;
            }

            state = (ComStatusbits)response[1];
            int length = response[2];
            // Bit 0x80 of the length announces more data: 0x85 means 5 bytes now, with more to
            // follow.
            if ((length & 0x80) == 0x80)
            {
                length -= 0x80;
                moreData = true;
            }
            if (length > 0)
            {
                received = new byte[length];
                for (int a = 0; a < length; a++)
                {
                    received[a] = response[a + 3];
                }
            }
            return received;
        }

        /// <summary>
        /// Sends a message in frames of up to 17 data bytes, each carrying the toggle byte, 0, the
        /// chunk length and the data; a 25-byte message goes as 17 bytes and then 8. Returns the
        /// state from the last frame's answer, or StatusError on any failed exchange or echo. When
        /// messageLen is 0, nothing is sent and StatusError is returned.
        /// </summary>
        private ComStatusbits SendData(ModbusPortMfc.ModbusPortConnector connector, byte[] message, uint messageLen, string comment, ref int timeOut)
        {
            uint sent = 0;
            ComStatusbits state = StatusError;
            byte[] request = new byte[20];
            request[1] = 0;
            ModbusPortMfc comPort = (ModbusPortMfc)connector.Port;
            int indM = (int)comPort.Modul.Address;
            ModbusPortConfigItem connectConfig = connector.Config;

            while (messageLen > 0)
            {
                // Toggle Request Bit
                if (mSequenceCounterOutput[indM] == 0x10)
                {
                    request[0] = 0x50;
                }
                else
                {
                    request[0] = 0x10;
                }
                // Stored per module, so the next send frame alternates between 0x10 and 0x50.
                mSequenceCounterOutput[indM] = request[0];

                uint blockLength = messageLen > 17 ? 17u : messageLen;
                messageLen -= blockLength;
                request[2] = (byte)blockLength;
                for (int a = 0; a < blockLength; a++)
                {
                    request[a + 3] = message[a + sent];
                }
                sent += blockLength;

                byte[] response;
                if (!ExchangeCommand(connectConfig.RegisterIDWagoInput, connectConfig.RegisterIDWagoOutput, comPort.Trace, comment + StringTable.Get(-1314684259), ref timeOut, request, out response))
                {
                    return StatusError;
                }
                if (response[0] != request[0])
                {
                    Log.Error(string.Format(string.Concat(comment, StringTable.Get(-1314684288), response[0].ToString(), StringTable.Get(-1314767857), request[0].ToString())));
                    return StatusError;
                }
                state = (ComStatusbits)response[1];
            }
            return state;
        }

        /// <summary>
        /// Sends the same receive request as ReceiveFragment, sharing its toggle, but ignores the
        /// returned bytes and returns only the state. In SendAndReceive this discards data left
        /// over from an earlier exchange.
        /// </summary>
        private ComStatusbits FlushReceive(ModbusPortMfc.ModbusPortConnector connector, string comment, ref int timeOut)
        {
            ModbusPortMfc comPort = (ModbusPortMfc)connector.Port;
            int indM = (int)comPort.Modul.Address;
            ModbusPortConfigItem connectConfig = connector.Config;

            byte[] request = new byte[20];
            // Toggle Request Bit
            if (mSequenceCounterInput[indM] == 0x30)
            {
                request[0] = 0x70;
            }
            else
            {
                request[0] = 0x30;
            }
            mSequenceCounterInput[indM] = request[0];

            byte[] response;
            if (!ExchangeCommand(connectConfig.RegisterIDWagoInput, connectConfig.RegisterIDWagoOutput, comPort.Trace, comment + StringTable.Get(-1314684251), ref timeOut, request, out response))
            {
                return StatusError;
            }
            if (response[0] != request[0])
            {
                Log.Error(string.Format(string.Concat(comment, StringTable.Get(-1314684330), response[0].ToString(), StringTable.Get(-1314767857), request[0].ToString())));
                return StatusError;
            }

            int length = response[2];
            ComStatusbits state = (ComStatusbits)response[1];
            if (connector.Port.Trace)
            {
                if (length > 0 || state != default(ComStatusbits))
                {
                    Log.Debug(string.Concat(comment, StringTable.Get(-1314684311), state.ToString(), StringTable.Get(-1314684394), length.ToString()));
                }
            }
            return state;
        }

        /// <summary>
        /// Liest den Status des Inputbuffers aus.
        /// </summary>
        private ComStatusbits GetState(ushort inputPhoenixIndex, ushort outputPhoenixIndex, bool trace, string comment, ref int txTimeOut)
        {
            byte[] request = new byte[20];
            FillArray(request, 0);
            request[0] = 0;

            byte[] response;
            if (!ExchangeCommand(inputPhoenixIndex, outputPhoenixIndex, trace, comment + StringTable.Get(-1314684360), ref txTimeOut, request, out response))
            {
                return StatusError;
            }
            if (response[0] != 0)
            {
                Log.Error(string.Format(string.Concat(comment, StringTable.Get(-1314684375), response[0].ToString(), StringTable.Get(-1314767857), request[0].ToString())));
                return StatusError;
            }

            int length = (response[2] << 8) + response[3];
            ComStatusbits retVal = (ComStatusbits)response[1];
            if (Trace)
            {
                if (length > 0 || retVal != default(ComStatusbits))
                {
                    Log.Debug(string.Concat(comment, StringTable.Get(-1314683956), retVal.ToString(), StringTable.Get(-1314683927), length.ToString()));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes one 20-byte frame to the output registers and waits until the polled input image
        /// echoes its first byte. Writing is retried every 15 ms while budget remains; after that,
        /// up to ten words are read from inputRegisters every 15 ms. Both stages spend the caller's
        /// budget through timeOut, so the several exchanges inside SendAndReceive share one limit.
        /// </summary>
        private bool ExchangeCommand(ushort inputPhoenixIndex, ushort outputPhoenixIndex, bool trace, string comment, ref int timeOut, byte[] request, out byte[] response)
        {
            response = new byte[20];
            // Preset to 255, which no request byte here uses, so after a successful write the echo
            // loop always waits and reads the image at least once.
            response[0] = 255;
            bool ok = WriteCommand(outputPhoenixIndex, trace, request);
            int waited = 0;
            int retries = 0;

            while (!ok && WaitCounter(ref timeOut, 15))
            {
                waited += 15;
                retries++;
                // Retries are always logged when trace is on, and otherwise from the third retry
                // on.
                if (trace || retries > 2)
                {
                    Log.Error(comment + StringTable.Get(-1314684004) + retries.ToString());
                }
                ok = WriteCommand(outputPhoenixIndex, trace, request);
            }

            // Warten bis die Antwort das Request-Byte spiegelt
            while (ok && request[0] != response[0])
            {
                if (WaitCounter(ref timeOut, 15))
                {
                    waited += 15;
                    // Each word yields two bytes, high byte first: word 0x3005 gives response[0] =
                    // 0x30 and response[1] = 0x05. Copying stops at the first missing register,
                    // and also after word 0 while its echo does not match yet.
                    for (int r = 0; r < 10; r++)
                    {
                        DoubleN registerValue = inputRegisters.GetValue(inputPhoenixIndex + r);
                        if (!registerValue.HasValue)
                        {
                            break;
                        }
                        int pos = r + r;
                        ushort word = (ushort)registerValue.Value;
                        response[pos + 1] = (byte)word;
                        response[pos] = (byte)(word >> 8);
                        if (r == 0 && request[0] != response[0])
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // The budget ran out before the echo appeared.
                    ok = false;
                    Log.Error(comment + StringTable.Get(-1314683980));
                }
            }

            if (ok && Trace && waited > 15)
            {
                LogMfc.TraceBytes(response, comment + StringTable.Get(-1314684065) + waited.ToString() + StringTable.Get(-1314742304));
            }
            return ok;
        }

        /// <summary>
        /// Packs the 20 request bytes into 10 big-endian words and writes them from
        /// outputPhoenixIndex. After a successful write, it waits until all 10 words show up in
        /// outputRegisters, which only polling fills. Any mismatch restarts the comparison from
        /// word 0, within its own 100 ms budget in 15 ms steps, and running out returns false. data
        /// must have an even length of at most 20 bytes.
        /// </summary>
        private bool WriteCommand(ushort outputPhoenixIndex, bool trace, byte[] data)
        {
            int count = 0;
            ushort[] words = new ushort[10];
            for (int a = 0; a < data.Length; a += 2)
            {
                words[count] = (ushort)((data[a] << 8) + data[a + 1]);
                count++;
            }

            if (_modbus.WriteMultiRegister(1, outputPhoenixIndex, words, trace))
            {
                int index = 0;
                int timeOut = 100;
                while (index < 10)
                {
                    if ((DoubleN)words[index] != outputRegisters.GetValue(index + outputPhoenixIndex))
                    {
                        if (WaitCounter(ref timeOut, 15))
                        {
                            index = 0;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        index++;
                    }
                }
            }
            return true;
        }

        private void FillArray(byte[] data, byte value)
        {
            for (int a = 0; a < data.Length; a++)
            {
                data[a] = value;
            }
        }

        /// <summary>
        /// Sleeps for the interval, or only for the rest of the budget when less remains, then
        /// subtracts the full interval. Once the budget is 0 or below, it returns false without
        /// sleeping. A budget of 600 with interval 60 allows ten calls; 100 with interval 15 allows
        /// seven, the last of which sleeps 10 ms.
        /// </summary>
        private static bool WaitCounter(ref int timeOut, int interval)
        {
            if (timeOut > interval)
            {
                Thread.Sleep(interval);
            }
            else if (timeOut > 0)
            {
                Thread.Sleep(timeOut);
            }
            else
            {
                return false;
            }
            timeOut = timeOut - interval;
            return true;
        }

        /// <summary>
        /// Reads 64 input registers from 8240 and returns their values as strings in a 125-slot
        /// array. Reading stops at the first missing or non-positive value, and all later slots
        /// stay null.
        /// </summary>
        public override string[] GetAllModules()
        {
            string[] modules = new string[125];
            DoubleN[] values = _modbus.ReadMulti(1, ReadFunctions.F4_Read_Input_Registers, 8240, 64, false);
            for (int a = 0; a < values.Length; a++)
            {
                if (values[a] == null || !values[a].HasValueGT0)
                {
                    break;
                }
                modules[a] = values[a].Value.ToString();
            }
            return modules;
        }

        /// <summary>
        /// Turns an engineering value into the raw register value for a write. The value is first
        /// multiplied by the item's divisor. Digital modules then become the module's whole output
        /// word, and analog modules are scaled from Min..Max to 0..range. Other modules keep the
        /// multiplied value.
        /// </summary>
        protected override double ConvertDoubleNToModbusValue(DoubleN value, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port)
        {
            value = (DoubleN)(value.Value * config.Divisor);
            if (port.Modul.Options.HasFlag(ModulSettings.IsDigital))
            {
                if (port.Trace)
                {
                    LogMfc.Debug(StringTable.Get(-1314684093) + value.ToString() + StringTable.Get(-1314684053));
                }
                // A digital write sends the whole output word, with any value above 0 meaning on.
                value = (DoubleN)(double)GetDigitalOutputWord(value > (DoubleN)0d, port, config);
                if (port.Trace)
                {
                    LogMfc.Debug(StringTable.Get(-1314684140) + value.Value.ToString());
                }
            }
            else if (port.Modul.Options.HasFlag(ModulSettings.IsAnalog))
            {
                double range;
                switch ((ModulTypes)port.Modul.ModulType)
                {
                    // The range is chosen by module type; unlisted analog types use 10000.
                    case ModulTypes.PhoenixAXLFAI8:
                    case ModulTypes.PhoenixAXLFAI2AO2:
                        range = 30000d;
                        break;
                    case ModulTypes.PhoenixAXLSEAO4I420:
                        range = 16000d;
                        break;
                    case ModulTypes.PhoenixAXLSEAI4U010:
                    case ModulTypes.PhoenixAXLSEAO4U010:
                    default:
                        range = 10000d;
                        break;
                }
                // With range 10000, Min 0 and Max 10, the factor is 1000, so 2.5 becomes 2500.
                double factor = range / (connector.Max - connector.Min);
                if (port.Trace)
                {
                    LogMfc.Debug(StringTable.Get(-1314684093) + value.ToString() + StringTable.Get(-1314684098) + factor.ToString());
                }
                value = (DoubleN)((value.Value - connector.Min) * factor);
                if (port.Trace)
                {
                    LogMfc.Debug(StringTable.Get(-1314684140) + value.Value.ToString());
                }
            }
            return value.Value;
        }

        /// <summary>
        /// Reverses the write scaling for a raw register value. Digital modules give 100 or 0 for
        /// the port's pin, chosen by module type number. Analog modules map 0..range back onto
        /// Min..Max, and RTD values are divided by 10. The divisor is applied last, after the
        /// scaling.
        /// </summary>
        protected override DoubleN ConvertModbusValueToDoubleN(DoubleN value, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port)
        {
            if (port.Modul.Options.HasFlag(ModulSettings.IsDigital))
            {
                if (port.Modul.ModulType == 18035)
                {
                    value = (DoubleN)(double)Get32PinState(value, port.TempMAddress);
                }
                else if (port.Modul.ModulType == 21916 || port.Modul.ModulType == 22071)
                {
                    value = (DoubleN)(double)Get8PinState(value, port.TempMAddress);
                }
                else if (port.Modul.ModulType == 8127 || port.Modul.ModulType == 8129)
                {
                    value = (DoubleN)(double)Get16PinState(value, port.TempMAddress);
                }
                else if (port.Modul.ModulType == 5562 || port.Modul.ModulType == 8497)
                {
                    value = (DoubleN)(double)Get2PinState(value, port.TempMAddress);
                }
                else
                {
                    // Unknown digital types are logged, and the raw value goes on to the divisor
                    // step unchanged.
                    LogMfc.Debug(StringTable.Get(-1314669359) + port.Modul.ModulType.ToString());
                }
            }
            else if (port.Modul.Options.HasFlag(ModulSettings.IsAnalog))
            {
                double factor;
                if (port.Modul.ModulType == 8062)
                {
                    factor = 16000d / (connector.Max - connector.Min);
                    value = value / (DoubleN)factor + (DoubleN)connector.Min;
                }
                else if (port.Modul.ModulType == 8104)
                {
                    factor = 10000d / (connector.Max - connector.Min);
                    value = value / (DoubleN)factor + (DoubleN)connector.Min;
                }
                else
                {
                    // With range 30000, Min 0 and Max 10, the factor is 3000, so raw 15000 gives
                    // 5.
                    factor = 30000d / (connector.Max - connector.Min);
                    value = value / (DoubleN)factor + (DoubleN)connector.Min;
                }
            }
            else if (port.Modul.Options.HasFlag(ModulSettings.IsRTD))
            {
                value /= (DoubleN)10d;
            }
            return value / (DoubleN)(double)config.Divisor;
        }

        /// <summary>
        /// Converts a raw value and stores it on the connector with range handling. Temperature
        /// ports with at least two scale points are mapped through ScaleList; with fewer they get
        /// ConversionError. The calibration offset, when given, is added before the range check.
        /// Inside Min..Max the value is stored; beyond the limits but within the port's tolerances
        /// it is clamped to the nearer limit; further out, OutOfRange is stored.
        /// </summary>
        private void _SetValueFromPin(DoubleN pinValue, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port, DoubleN kalibri)
        {
            if (pinValue.HasValue)
            {
                DoubleN value = ConvertModbusValueToDoubleN(pinValue, config, connector, port);
                TemperaturePortCustomMfc temperaturePort = port as TemperaturePortCustomMfc;
                if (temperaturePort != null && value.HasValue)
                {
                    if (temperaturePort.ScaleList.Count > 1)
                    {
                        DoubleN scaled = temperaturePort.ScaleList.ConvertLine(value.Value, port.Current.DecimalPlaces);
                        if (port.Trace)
                        {
                            MsgMfc.SendTraceMessage(this, StringTable.Get(-1314735867) + scaled.Value.ToString() + StringTable.Get(-1314735827) + value.ToString() + StringTable.Get(-1314748001));
                        }
                        value = scaled;
                    }
                    else
                    {
                        value = (DoubleN)NullReasons.ConversionError;
                        connector.SetValueFromPin(value, port.ReadBeforeWrite, true);
                        return;
                    }
                }
                if (port.Trace)
                {
                    LogMfc.Debug(string.Format(StringTable.Get(-1314760285), port.Modul.Address, config.RegisterIDWagoInput, config.FunctionRead, pinValue, connector.Min, connector.Max, value));
                }
                if (kalibri != null && kalibri.HasValue)
                {
                    value += (DoubleN)kalibri.Value;
                }
                // With Min 0, Max 100 and an upper tolerance of 5, a value of 103 is stored as 100
                // and 106 as OutOfRange.
                if (value > (DoubleN)connector.Max || value < (DoubleN)connector.Min)
                {
                    if (value < (DoubleN)(connector.Min - connector.Port.OutOfRangeToleranceDown) || value > (DoubleN)(connector.Max + connector.Port.OutOfRangeToleranceUp))
                    {
                        connector.SetValueFromPin((DoubleN)NullReasons.OutOfRange, port.ReadBeforeWrite);
                        return;
                    }
                    if (value < (DoubleN)connector.Min)
                    {
                        value = (DoubleN)connector.Min;
                        connector.SetValueFromPin(value, port.ReadBeforeWrite, true);
                        return;
                    }
                    if (value > (DoubleN)connector.Max)
                    {
                        value = (DoubleN)connector.Max;
                        connector.SetValueFromPin(value, port.ReadBeforeWrite, true);
                        return;
                    }
                }
                else
                {
                    connector.SetValueFromPin(value, port.ReadBeforeWrite, true);
                    return;
                }
            }
            else if (connector != null)
            {
                // Without a value, the raw pin value is stored unchanged, provided a connector is
                // given.
                connector.SetValueFromPin(pinValue, port.ReadBeforeWrite, true);
            }
        }

        /// <summary>
        /// Stores a fallback value on the connector after an exception in the tunnel paths. When
        /// info.MustStop is set, CommunicationError is stored. A value within Min..Max is stored as
        /// it is; a value beyond the tolerances stores OutOfRange and adds ValueOutOfRange to the
        /// result. A value outside Min..Max but within tolerance leaves the connector unchanged.
        /// </summary>
        private ResultInfo SetConnectorValue(PortConnector connector, double value, ResultInfo info)
        {
            if (info.MustStop)
            {
                connector.SetValueFromPin((DoubleN)NullReasons.CommunicationError, false);
                return info;
            }
            if (value < connector.Min || value > connector.Max)
            {
                if (value < connector.Min - connector.Port.OutOfRangeToleranceDown || value > connector.Max + connector.Port.OutOfRangeToleranceUp)
                {
                    connector.SetValueFromPin((DoubleN)NullReasons.OutOfRange, false);
                    info = ResultInfo.Add(info, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { value.ToString(), connector.Port.GetModulInfo() }, true));
                }
            }
            else
            {
                connector.SetValueFromPin((DoubleN)value, false);
            }
            return info;
        }

        /// <summary>
        /// Collects the modules of this interface whose HWSerie matches and lets
        /// IndexManagerPhoenix generate their register indexes, logging each cache line.
        /// CyclicExchange reads MaxInputIndex and MaxOutputIndex from this same manager on every
        /// cycle. Nothing is generated when no module matches.
        /// </summary>
        public override void CreateIndexes(CommunicationInterface interf)
        {
            List<AnyModulMfc> modules = new List<AnyModulMfc>();
            foreach (AnyModulMfc modul in interf.Schema.ModulesMfc.Values)
            {
                if (modul != null && modul.ConnectionObject.ID == interf.ID && modul.HWSerie == HWSeries.PhoenixAxioline)
                {
                    modules.Add(modul);
                }
            }
            if (modules.Count > 0)
            {
                LogMfc.Debug(StringTable.Get(-1314669424) + modules.Count.ToString() + StringTable.Get(-1314669395));
                IndexManagerPhoenix.GenerateIndexes(modules);
                LogMfc.Debug(StringTable.Get(-1314669473) + IndexManagerPhoenix.Cache.Count.ToString() + StringTable.Get(-1314669441));
                foreach (string line in IndexManagerPhoenix.Cache)
                {
                    LogMfc.Debug(line);
                }
            }
        }

        /// <summary>
        /// Returns 100 when the bit for pin 1 or 2 is set in the raw value, and 0 otherwise,
        /// including for any other pin number.
        /// </summary>
        private int Get2PinState(DoubleN value, ushort pin)
        {
            bool isSet = false;
            PinFlags flags = (PinFlags)(uint)(int)value.Value;
            switch (pin)
            {
                case 1:
                    isSet = (flags & PinFlags.Pin1) == PinFlags.Pin1;
                    break;
                case 2:
                    isSet = (flags & PinFlags.Pin2) == PinFlags.Pin2;
                    break;
            }
            if (isSet)
            {
                return 100;
            }
            return 0;
        }

        /// <summary>
        /// Works the same way for pins 1 to 8, each mapped to the bit with the same number.
        /// </summary>
        private int Get8PinState(DoubleN value, ushort pin)
        {
            bool isSet = false;
            PinFlags flags = (PinFlags)(uint)(int)value.Value;
            switch (pin)
            {
                case 1:
                    isSet = (flags & PinFlags.Pin1) == PinFlags.Pin1;
                    break;
                case 2:
                    isSet = (flags & PinFlags.Pin2) == PinFlags.Pin2;
                    break;
                case 3:
                    isSet = (flags & PinFlags.Pin3) == PinFlags.Pin3;
                    break;
                case 4:
                    isSet = (flags & PinFlags.Pin4) == PinFlags.Pin4;
                    break;
                case 5:
                    isSet = (flags & PinFlags.Pin5) == PinFlags.Pin5;
                    break;
                case 6:
                    isSet = (flags & PinFlags.Pin6) == PinFlags.Pin6;
                    break;
                case 7:
                    isSet = (flags & PinFlags.Pin7) == PinFlags.Pin7;
                    break;
                case 8:
                    isSet = (flags & PinFlags.Pin8) == PinFlags.Pin8;
                    break;
            }
            if (isSet)
            {
                return 100;
            }
            return 0;
        }

        /// <summary>
        /// Pin numbers and bits are crossed by eight: pins 9 to 16 test Pin1 to Pin8, and pins 1 to
        /// 8 test Pin9 to Pin16. Any other pin gives 0.
        /// </summary>
        private int Get16PinState(DoubleN value, ushort pin)
        {
            bool isSet = false;
            PinFlags flags = (PinFlags)(uint)(int)value.Value;
            switch (pin)
            {
                case 9:
                    isSet = (flags & PinFlags.Pin1) == PinFlags.Pin1;
                    break;
                case 10:
                    isSet = (flags & PinFlags.Pin2) == PinFlags.Pin2;
                    break;
                case 11:
                    isSet = (flags & PinFlags.Pin3) == PinFlags.Pin3;
                    break;
                case 12:
                    isSet = (flags & PinFlags.Pin4) == PinFlags.Pin4;
                    break;
                case 13:
                    isSet = (flags & PinFlags.Pin5) == PinFlags.Pin5;
                    break;
                case 14:
                    isSet = (flags & PinFlags.Pin6) == PinFlags.Pin6;
                    break;
                case 15:
                    isSet = (flags & PinFlags.Pin7) == PinFlags.Pin7;
                    break;
                case 16:
                    isSet = (flags & PinFlags.Pin8) == PinFlags.Pin8;
                    break;
                case 1:
                    isSet = (flags & PinFlags.Pin9) == PinFlags.Pin9;
                    break;
                case 2:
                    isSet = (flags & PinFlags.Pin10) == PinFlags.Pin10;
                    break;
                case 3:
                    isSet = (flags & PinFlags.Pin11) == PinFlags.Pin11;
                    break;
                case 4:
                    isSet = (flags & PinFlags.Pin12) == PinFlags.Pin12;
                    break;
                case 5:
                    isSet = (flags & PinFlags.Pin13) == PinFlags.Pin13;
                    break;
                case 6:
                    isSet = (flags & PinFlags.Pin14) == PinFlags.Pin14;
                    break;
                case 7:
                    isSet = (flags & PinFlags.Pin15) == PinFlags.Pin15;
                    break;
                case 8:
                    isSet = (flags & PinFlags.Pin16) == PinFlags.Pin16;
                    break;
            }
            if (isSet)
            {
                return 100;
            }
            return 0;
        }

        /// <summary>
        /// Groups of eight are crossed in pairs: pins 9-16 test Pin1-Pin8, 1-8 test Pin9-Pin16,
        /// 25-32 test Pin17-Pin24 and 17-24 test Pin25-Pin32.
        /// </summary>
        private int Get32PinState(DoubleN value, ushort pin)
        {
            bool isSet = false;
            PinFlags flags = (PinFlags)(uint)(int)value.Value;
            switch (pin)
            {
                case 9:
                    isSet = (flags & PinFlags.Pin1) == PinFlags.Pin1;
                    break;
                case 10:
                    isSet = (flags & PinFlags.Pin2) == PinFlags.Pin2;
                    break;
                case 11:
                    isSet = (flags & PinFlags.Pin3) == PinFlags.Pin3;
                    break;
                case 12:
                    isSet = (flags & PinFlags.Pin4) == PinFlags.Pin4;
                    break;
                case 13:
                    isSet = (flags & PinFlags.Pin5) == PinFlags.Pin5;
                    break;
                case 14:
                    isSet = (flags & PinFlags.Pin6) == PinFlags.Pin6;
                    break;
                case 15:
                    isSet = (flags & PinFlags.Pin7) == PinFlags.Pin7;
                    break;
                case 16:
                    isSet = (flags & PinFlags.Pin8) == PinFlags.Pin8;
                    break;
                case 1:
                    isSet = (flags & PinFlags.Pin9) == PinFlags.Pin9;
                    break;
                case 2:
                    isSet = (flags & PinFlags.Pin10) == PinFlags.Pin10;
                    break;
                case 3:
                    isSet = (flags & PinFlags.Pin11) == PinFlags.Pin11;
                    break;
                case 4:
                    isSet = (flags & PinFlags.Pin12) == PinFlags.Pin12;
                    break;
                case 5:
                    isSet = (flags & PinFlags.Pin13) == PinFlags.Pin13;
                    break;
                case 6:
                    isSet = (flags & PinFlags.Pin14) == PinFlags.Pin14;
                    break;
                case 7:
                    isSet = (flags & PinFlags.Pin15) == PinFlags.Pin15;
                    break;
                case 8:
                    isSet = (flags & PinFlags.Pin16) == PinFlags.Pin16;
                    break;
                case 25:
                    isSet = (flags & PinFlags.Pin17) == PinFlags.Pin17;
                    break;
                case 26:
                    isSet = (flags & PinFlags.Pin18) == PinFlags.Pin18;
                    break;
                case 27:
                    isSet = (flags & PinFlags.Pin19) == PinFlags.Pin19;
                    break;
                case 28:
                    isSet = (flags & PinFlags.Pin20) == PinFlags.Pin20;
                    break;
                case 29:
                    isSet = (flags & PinFlags.Pin21) == PinFlags.Pin21;
                    break;
                case 30:
                    isSet = (flags & PinFlags.Pin22) == PinFlags.Pin22;
                    break;
                case 31:
                    isSet = (flags & PinFlags.Pin23) == PinFlags.Pin23;
                    break;
                case 32:
                    isSet = (flags & PinFlags.Pin24) == PinFlags.Pin24;
                    break;
                case 17:
                    isSet = (flags & PinFlags.Pin25) == PinFlags.Pin25;
                    break;
                case 18:
                    isSet = (flags & PinFlags.Pin26) == PinFlags.Pin26;
                    break;
                case 19:
                    isSet = (flags & PinFlags.Pin27) == PinFlags.Pin27;
                    break;
                case 20:
                    isSet = (flags & PinFlags.Pin28) == PinFlags.Pin28;
                    break;
                case 21:
                    isSet = (flags & PinFlags.Pin29) == PinFlags.Pin29;
                    break;
                case 22:
                    isSet = (flags & PinFlags.Pin30) == PinFlags.Pin30;
                    break;
                case 23:
                    isSet = (flags & PinFlags.Pin31) == PinFlags.Pin31;
                    break;
                case 24:
                    isSet = (flags & PinFlags.Pin32) == PinFlags.Pin32;
                    break;
            }
            if (isSet)
            {
                return 100;
            }
            return 0;
        }

        /// <summary>
        /// Builds the full output word for a digital module, since several pins share one output
        /// register. Every port of the module with FreigabeEuI set, whose first config item uses
        /// the same output register, contributes its current value above 0, with the setter picked
        /// by PinCount. The port being written then applies on, with the setter picked by module
        /// type number. The flags are cast to ushort for the register write.
        /// </summary>
        private ushort GetDigitalOutputWord(bool on, BasicPortBaseMfc port, ModbusPortConfigItem config)
        {
            PinFlags flags = PinFlags.None;
            foreach (PortBaseMfc item in port.Modul.PortListMfc.Values)
            {
                BasicPortBaseMfc other = (BasicPortBaseMfc)item;
                if (other != null && other.FreigabeEuI)
                {
                    // Only item 0 of each other port is compared, so ports are grouped by the
                    // output register of their first item.
                    ModbusPortConfigItem otherConfig = ((IModbusPortConfig)other).ModbusConfig.Items[0];
                    if (config.RegisterIDWagoOutput == otherConfig.RegisterIDWagoOutput)
                    {
                        if (port.Modul.PinCount == 2)
                        {
                            flags = Set2PinState(flags, other.TempMAddress, other.Current.Value.HasValueGT0, port.Trace);
                        }
                        if (port.Modul.PinCount == 8)
                        {
                            flags = Set8PinState(flags, other.TempMAddress, other.Current.Value.HasValueGT0, port.Trace);
                        }
                        if (port.Modul.PinCount == 16)
                        {
                            flags = Set16PinState(flags, other.TempMAddress, other.Current.Value.HasValueGT0, port.Trace);
                        }
                        if (port.Modul.PinCount == 32)
                        {
                            flags = Set32PinState(flags, other.TempMAddress, other.Current.Value.HasValueGT0, port.Trace);
                        }
                        if (port.Trace)
                        {
                            LogMfc.Debug(string.Concat(StringTable.Get(-1314669457), other.Name, StringTable.Get(-1314778315), other.Modul.Address.ToString(), StringTable.Get(-1314669540), other.TempMAddress.ToString(), StringTable.Get(-1314669558), other.Current.Value.HasValueGT0.ToString(), StringTable.Get(-1314669511), flags.ToString()));
                        }
                    }
                }
            }

            if (port.Modul.ModulType == 18035)
            {
                flags = Set32PinState(flags, port.TempMAddress, on, port.Trace);
            }
            else if (port.Modul.ModulType == 21916 || port.Modul.ModulType == 22071)
            {
                flags = Set8PinState(flags, port.TempMAddress, on, port.Trace);
            }
            else if (port.Modul.ModulType == 8127 || port.Modul.ModulType == 8129)
            {
                flags = Set16PinState(flags, port.TempMAddress, on, port.Trace);
            }
            else if (port.Modul.ModulType == 5562 || port.Modul.ModulType == 8497)
            {
                flags = Set2PinState(flags, port.TempMAddress, on, port.Trace);
            }
            else
            {
                // For an unknown type, the port's own state is not applied, and only the other
                // ports' bits are returned.
                LogMfc.Debug(StringTable.Get(-1314669527) + port.Modul.ModulType.ToString());
            }

            if (port.Trace)
            {
                LogMfc.Debug(StringTable.Get(-1314669457) + port.Name + StringTable.Get(-1314778315) + port.Modul.Address.ToString() + StringTable.Get(-1314669540) + port.TempMAddress.ToString() + StringTable.Get(-1314669558) + on.ToString() + StringTable.Get(-1314669069) + flags.ToString());
            }
            return (ushort)flags;
        }

        /// <summary>
        /// Maps pin 1 or 2 to its bit and sets that bit when on is true; other pin numbers map to
        /// None and set nothing.
        /// </summary>
        private PinFlags Set2PinState(PinFlags flags, ushort pin, bool on, bool trace)
        {
            PinFlags bit = PinFlags.None;
            switch (pin)
            {
                case 1:
                    bit = PinFlags.Pin1;
                    break;
                case 2:
                    bit = PinFlags.Pin2;
                    break;
            }
            if (on)
            {
                flags |= bit;
            }
            else
            {
                flags |= flags & bit;
            }
            return flags;
        }

        /// <summary>
        /// Maps pins 1 to 8 to the bits of the same number and sets the bit when on is true.
        /// </summary>
        private PinFlags Set8PinState(PinFlags flags, ushort pin, bool on, bool trace)
        {
            PinFlags bit = PinFlags.None;
            switch (pin)
            {
                case 1:
                    bit = PinFlags.Pin1;
                    break;
                case 2:
                    bit = PinFlags.Pin2;
                    break;
                case 3:
                    bit = PinFlags.Pin3;
                    break;
                case 4:
                    bit = PinFlags.Pin4;
                    break;
                case 5:
                    bit = PinFlags.Pin5;
                    break;
                case 6:
                    bit = PinFlags.Pin6;
                    break;
                case 7:
                    bit = PinFlags.Pin7;
                    break;
                case 8:
                    bit = PinFlags.Pin8;
                    break;
            }
            if (on)
            {
                flags |= bit;
            }
            else
            {
                flags |= flags & bit;
            }
            return flags;
        }

        /// <summary>
        /// Uses the same crossed mapping as Get16PinState, so a read and a write of one pin address
        /// the same bit.
        /// </summary>
        private PinFlags Set16PinState(PinFlags flags, ushort pin, bool on, bool trace)
        {
            PinFlags bit = PinFlags.None;
            switch (pin)
            {
                case 9:
                    bit = PinFlags.Pin1;
                    break;
                case 10:
                    bit = PinFlags.Pin2;
                    break;
                case 11:
                    bit = PinFlags.Pin3;
                    break;
                case 12:
                    bit = PinFlags.Pin4;
                    break;
                case 13:
                    bit = PinFlags.Pin5;
                    break;
                case 14:
                    bit = PinFlags.Pin6;
                    break;
                case 15:
                    bit = PinFlags.Pin7;
                    break;
                case 16:
                    bit = PinFlags.Pin8;
                    break;
                case 1:
                    bit = PinFlags.Pin9;
                    break;
                case 2:
                    bit = PinFlags.Pin10;
                    break;
                case 3:
                    bit = PinFlags.Pin11;
                    break;
                case 4:
                    bit = PinFlags.Pin12;
                    break;
                case 5:
                    bit = PinFlags.Pin13;
                    break;
                case 6:
                    bit = PinFlags.Pin14;
                    break;
                case 7:
                    bit = PinFlags.Pin15;
                    break;
                case 8:
                    bit = PinFlags.Pin16;
                    break;
            }
            if (on)
            {
                flags |= bit;
            }
            else
            {
                flags |= flags & bit;
            }
            return flags;
        }

        /// <summary>
        /// Uses the same crossed mapping as Get32PinState, so reads and writes of one pin agree.
        /// </summary>
        private PinFlags Set32PinState(PinFlags flags, ushort pin, bool on, bool trace)
        {
            PinFlags bit = PinFlags.None;
            switch (pin)
            {
                case 9:
                    bit = PinFlags.Pin1;
                    break;
                case 10:
                    bit = PinFlags.Pin2;
                    break;
                case 11:
                    bit = PinFlags.Pin3;
                    break;
                case 12:
                    bit = PinFlags.Pin4;
                    break;
                case 13:
                    bit = PinFlags.Pin5;
                    break;
                case 14:
                    bit = PinFlags.Pin6;
                    break;
                case 15:
                    bit = PinFlags.Pin7;
                    break;
                case 16:
                    bit = PinFlags.Pin8;
                    break;
                case 1:
                    bit = PinFlags.Pin9;
                    break;
                case 2:
                    bit = PinFlags.Pin10;
                    break;
                case 3:
                    bit = PinFlags.Pin11;
                    break;
                case 4:
                    bit = PinFlags.Pin12;
                    break;
                case 5:
                    bit = PinFlags.Pin13;
                    break;
                case 6:
                    bit = PinFlags.Pin14;
                    break;
                case 7:
                    bit = PinFlags.Pin15;
                    break;
                case 8:
                    bit = PinFlags.Pin16;
                    break;
                case 25:
                    bit = PinFlags.Pin17;
                    break;
                case 26:
                    bit = PinFlags.Pin18;
                    break;
                case 27:
                    bit = PinFlags.Pin19;
                    break;
                case 28:
                    bit = PinFlags.Pin20;
                    break;
                case 29:
                    bit = PinFlags.Pin21;
                    break;
                case 30:
                    bit = PinFlags.Pin22;
                    break;
                case 31:
                    bit = PinFlags.Pin23;
                    break;
                case 32:
                    bit = PinFlags.Pin24;
                    break;
                case 17:
                    bit = PinFlags.Pin25;
                    break;
                case 18:
                    bit = PinFlags.Pin26;
                    break;
                case 19:
                    bit = PinFlags.Pin27;
                    break;
                case 20:
                    bit = PinFlags.Pin28;
                    break;
                case 21:
                    bit = PinFlags.Pin29;
                    break;
                case 22:
                    bit = PinFlags.Pin30;
                    break;
                case 23:
                    bit = PinFlags.Pin31;
                    break;
                case 24:
                    bit = PinFlags.Pin32;
                    break;
            }
            if (on)
            {
                flags |= bit;
            }
            else
            {
                flags |= flags & bit;
            }
            return flags;
        }
    }
}
