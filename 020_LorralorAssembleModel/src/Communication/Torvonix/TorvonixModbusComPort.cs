/*
 * Drives a serial Modbus RTU bus of I/O modules for the port model by turning each port's type and
 * config into holding-register reads and writes. Start can scan every supported baud rate and
 * parity to broadcast line settings, can probe for interrupt support over two GPIO pins, and can
 * start a background thread. On the Pin41 signal that thread asks the bus which module raised an
 * interrupt and updates that module's enabled ports. InitializeModul records each module by
 * address in a dictionary that Start empties, so only modules initialised after Start can receive
 * interrupts. The port config, mode and value methods build each register as a base address plus
 * an offset through the gPnPPort overloads, then check readings against the connector's range.
 * Shared state is the torvonixRTU connection cast in Start, the Initialized flag and the ioNum
 * refresh counter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Linux;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Compatibility; /*VmcIncludes // do not remove this line it will be replaced by the program */
using System.IO.Ports; /*VmcIncludes // do not remove this line it will be replaced by the program */
using static Lorralor.Assemble.Model.Communication.Modbus.ConnectModbusRTU; /*VmcIncludes // do not remove this line it will be replaced by the program */

namespace Lorralor.Assemble.Model.Communication.Torvonix
{
    /// <summary>
    /// Subclass of ModbusComPort that handles the module's own port types itself. Ports of
    /// PortTypes.Modbus are passed to the base implementation in each of the port config, mode and
    /// value methods, so only non-Modbus ports reach the register logic below.
    /// </summary>
    public class FutusModbusComPort : ModbusComPort
    {
        #region Enume

        /// <summary>
        /// Supported line speeds in hundreds of baud. Start multiplies each value by 100 before
        /// ModifyCommPort, so B9600 = 96 becomes 9600 and B115200 = 1152 becomes 115200. The same
        /// hundreds unit is what gets broadcast into MODBUS_MODULE_BAUDRATE.
        /// </summary>
        public enum SupportedBaudrates : ushort
        {
            B1200 = 12,
            B2400 = 24,
            B4800 = 48,
            B9600 = 96,
            B19200 = 192,
            B38400 = 384,
            B57600 = 576,
            B115200 = 1152,
        }
        #endregion
        #region consts

        /// <summary>
        /// Every broadcast in this class targets MODBUS_BROADCAST_ADDRESS (255). The interrupt
        /// probes test reply bytes 0 and 3 against that same value before interrupt mode is used.
        /// </summary>
        public const byte MODBUS_GENERAL_BROADCAST_ADDRESS = 0;
        public const byte MODBUS_BROADCAST_ADDRESS = 255;
        public const byte MODBUS_BROADCAST_REQUEST_ADDRESS_BYTE = 3;
        /// <summary>
        /// Register 0 is where the interrupt query starts. The multi-register broadcast writes
        /// BroadcastRequestData there, and the interrupting module is then read out of the returned
        /// bytes.
        /// </summary>
        public const byte MODBUS_BROADCAST_REQUEST_INTERRUPT_REGISTER = 0;

        /// <summary>
        /// Module-wide holding registers with no per-port offset. Type (1), firmware (2), address
        /// (4), baud rate (5) and parity (6) are read or written directly at the module address or
        /// the broadcast address.
        /// </summary>
        public const ushort MODBUS_MODULE_TYPE = 1;
        public const ushort MODBUS_MODULE_FIRMWARE = 2;
        public const ushort MODBUS_COMMUNICATION_TYPE = 3;
        public const ushort MODBUS_MODULE_ADDRESS = 4;
        public const ushort MODBUS_MODULE_BAUDRATE = 5;
        public const ushort MODBUS_MODULE_PARITY = 6;

        /// <summary>
        /// InitializeModul writes the PWM frequency in hundreds of Hz, so a setting of 2000 goes
        /// out as 20. SetPortConfig writes register 8 with a WmzPortMfc's litres per pulse times
        /// ten.
        /// </summary>
        public const ushort MODBUS_PWM_FREQUENCY_HZ = 7;
        public const ushort MODBUS_IMPULSE_LITER = 8;

        // Modbus registers for PID 0-10V

        public const ushort MODBUS_PID_MODE = 10;
        /// <summary>
        /// setPID010Port writes these PID registers only when the connector's value differs from
        /// its PinValue. GetPortConfig reads them back one by one into the PID010VPortMfc.
        /// </summary>
        public const ushort MODBUS_PID_P = 11;
        public const ushort MODBUS_PID_I = 12;
        public const ushort MODBUS_PID_D = 13;
        public const ushort MODBUS_PID_TEMPERATUR = 14;
        public const ushort MODBUS_PID_DOWNPOS = 15;
        public const ushort MODBUS_PID_FREIGABEINT = 16;
        public const ushort MODBUS_PID_BEI_AP_START = 17;
        public const ushort MODBUS_PID_AUSGANG_MIN = 18;
        public const ushort MODBUS_PID_AUSGANG_MAX = 19;
        public const ushort MODBUS_PID_EINGANG_MIN = 20;
        public const ushort MODBUS_PID_EINGANG_MAX = 21;
        public const ushort MODBUS_PID_FREQUENZ = 22;


        /// <summary>
        /// Per-port value registers are base 100 plus the port's MAddress, so MAddress 4 reads or
        /// writes register 104. gPnPPort uses MODBUS_EA_BASIS_VALUE1 as its default base for both
        /// reads and writes.
        /// </summary>
        public const ushort MODBUS_EA_BASIS_VALUE1 = 100;
        public const ushort MODBUS_EA_1_VALUE1 = 101;
        public const ushort MODBUS_EA_2_VALUE1 = 102;
        public const ushort MODBUS_EA_3_VALUE1 = 103;
        public const ushort MODBUS_EA_4_VALUE1 = 104;
        public const ushort MODBUS_EA_5_VALUE1 = 105;
        public const ushort MODBUS_EA_6_VALUE1 = 106;
        public const ushort MODBUS_EA_7_VALUE1 = 107;
        public const ushort MODBUS_EA_8_VALUE1 = 108;
        public const ushort MODBUS_EA_9_VALUE1 = 109;
        public const ushort MODBUS_EA_10_VALUE1 = 110;
        public const ushort MODBUS_EA_11_VALUE1 = 111;
        public const ushort MODBUS_EA_12_VALUE1 = 112;

        // here we can read count sum
        public const ushort MODBUS_EA_BASIS_VALUE1_SUM = 1100;
        // count of analog port 1
        public const ushort MODBUS_EA_1_VALUE1_SUM = 1101;
        /// <summary>
        /// Each port's sum takes two registers, hence the step of 2. GetPortValue addresses it as
        /// MODBUS_EA_1_VALUE1_SUM + (MAddress - 1) * 2, so MAddress 3 gives 1105, and reads it as a
        /// two-register Integer.
        /// </summary>
        public const ushort MODBUS_EA_2_VALUE1_SUM = 1103;
        public const ushort MODBUS_EA_3_VALUE1_SUM = 1105;
        public const ushort MODBUS_EA_4_VALUE1_SUM = 1107;
        public const ushort MODBUS_EA_5_VALUE1_SUM = 1109;
        public const ushort MODBUS_EA_6_VALUE1_SUM = 1111;
        public const ushort MODBUS_EA_7_VALUE1_SUM = 1113;
        public const ushort MODBUS_EA_8_VALUE1_SUM = 1115;
        public const ushort MODBUS_EA_9_VALUE1_SUM = 1117;
        public const ushort MODBUS_EA_10_VALUE1_SUM = 1119;
        public const ushort MODBUS_EA_11_VALUE1_SUM = 1121;
        public const ushort MODBUS_EA_12_VALUE1_SUM = 1123;

        /// <summary>
        /// Second value bank, base 200 plus MAddress. GetPortValue reads it for
        /// TemperaturePortType.WmzLiter before it reads bank 100 for the flow value scaled by
        /// Liter.
        /// </summary>
        public const ushort MODBUS_EA_BASIS_VALUE2 = 200;
        public const ushort MODBUS_EA_1_VALUE2 = 201;
        public const ushort MODBUS_EA_2_VALUE2 = 202;
        public const ushort MODBUS_EA_3_VALUE2 = 203;
        public const ushort MODBUS_EA_4_VALUE2 = 204;
        public const ushort MODBUS_EA_5_VALUE2 = 205;
        public const ushort MODBUS_EA_6_VALUE2 = 206;
        public const ushort MODBUS_EA_7_VALUE2 = 207;
        public const ushort MODBUS_EA_8_VALUE2 = 208;
        public const ushort MODBUS_EA_9_VALUE2 = 209;
        public const ushort MODBUS_EA_10_VALUE2 = 210;
        public const ushort MODBUS_EA_11_VALUE2 = 211;
        public const ushort MODBUS_EA_12_VALUE2 = 212;

        // here we can read count sum
        public const ushort MODBUS_EA_BASIS_VALUE2_SUM = 1200;
        // count of analog port 1
        public const ushort MODBUS_EA_1_VALUE2_SUM = 1201;
        /// <summary>
        /// Same two-register layout as the first sum bank: MAddress 5 maps to 1201 + 8 = 1209.
        /// </summary>
        public const ushort MODBUS_EA_2_VALUE2_SUM = 1203;
        public const ushort MODBUS_EA_3_VALUE2_SUM = 1205;
        public const ushort MODBUS_EA_4_VALUE2_SUM = 1207;
        public const ushort MODBUS_EA_5_VALUE2_SUM = 1209;
        public const ushort MODBUS_EA_6_VALUE2_SUM = 1211;
        public const ushort MODBUS_EA_7_VALUE2_SUM = 1213;
        public const ushort MODBUS_EA_8_VALUE2_SUM = 1215;
        public const ushort MODBUS_EA_9_VALUE2_SUM = 1217;
        public const ushort MODBUS_EA_10_VALUE2_SUM = 1219;
        public const ushort MODBUS_EA_11_VALUE2_SUM = 1221;
        public const ushort MODBUS_EA_12_VALUE2_SUM = 1223;

        /// <summary>
        /// Config register per port, at 2100 plus MAddress. It holds the numeric code from
        /// getPITgWmzPortConfig. SetPortMode and GetPortMode reuse the same register to store the
        /// partner port's MAddress, or 0 for none.
        /// </summary>
        public const ushort MODBUS_EA_BASIS_CONFIG = 2100;
        public const ushort MODBUS_EA_1_CONFIG = 2101;
        public const ushort MODBUS_EA_2_CONFIG = 2102;
        public const ushort MODBUS_EA_3_CONFIG = 2103;
        public const ushort MODBUS_EA_4_CONFIG = 2104;
        public const ushort MODBUS_EA_5_CONFIG = 2105;
        public const ushort MODBUS_EA_6_CONFIG = 2106;
        public const ushort MODBUS_EA_7_CONFIG = 2107;
        public const ushort MODBUS_EA_8_CONFIG = 2108;
        public const ushort MODBUS_EA_9_CONFIG = 2109;
        public const ushort MODBUS_EA_10_CONFIG = 2110;
        public const ushort MODBUS_EA_11_CONFIG = 2111;
        public const ushort MODBUS_EA_12_CONFIG = 2112;

        // 1 = yes, else no
        public const ushort MODBUS_EA_BASIS_INTERRUPT_CONFIG = 3100;
        /// <summary>
        /// SetPortConfig writes 1 or 0 at 3100 + MAddress from the port's InterruptActive
        /// connector. InitializeModul clears 3101 to 3106 in one multi-register write for V24
        /// modules.
        /// </summary>
        public const ushort MODBUS_EA_1_INTERRUPT_CONFIG = 3101;
        public const ushort MODBUS_EA_2_INTERRUPT_CONFIG = 3102;
        public const ushort MODBUS_EA_3_INTERRUPT_CONFIG = 3103;
        public const ushort MODBUS_EA_4_INTERRUPT_CONFIG = 3104;
        public const ushort MODBUS_EA_5_INTERRUPT_CONFIG = 3105;
        public const ushort MODBUS_EA_6_INTERRUPT_CONFIG = 3106;
        public const ushort MODBUS_EA_7_INTERRUPT_CONFIG = 3107;
        public const ushort MODBUS_EA_8_INTERRUPT_CONFIG = 3108;
        public const ushort MODBUS_EA_9_INTERRUPT_CONFIG = 3109;
        public const ushort MODBUS_EA_10_INTERRUPT_CONFIG = 3110;
        public const ushort MODBUS_EA_11_INTERRUPT_CONFIG = 3111;
        public const ushort MODBUS_EA_12_INTERRUPT_CONFIG = 3112;

        // write 1 to reset sum of port x
        public const ushort MODBUS_EA_ALL_RESET_SUM = 9100;
        /// <summary>
        /// GetPortValue writes 1 at 9100 + MAddress once the port's Reset connector reaches its
        /// Max. The returned success flag is stored in Resetted, and the next read uses it to
        /// restart the totals from the module's sum.
        /// </summary>
        public const ushort MODBUS_EA_1_RESET_SUM = 9101;
        public const ushort MODBUS_EA_2_RESET_SUM = 9102;
        public const ushort MODBUS_EA_3_RESET_SUM = 9103;
        public const ushort MODBUS_EA_4_RESET_SUM = 9104;
        public const ushort MODBUS_EA_5_RESET_SUM = 9105;
        public const ushort MODBUS_EA_6_RESET_SUM = 9106;
        public const ushort MODBUS_EA_7_RESET_SUM = 9107;
        public const ushort MODBUS_EA_8_RESET_SUM = 9108;
        public const ushort MODBUS_EA_9_RESET_SUM = 9109;
        public const ushort MODBUS_EA_10_RESET_SUM = 9110;
        public const ushort MODBUS_EA_11_RESET_SUM = 9111;
        public const ushort MODBUS_EA_12_RESET_SUM = 9112;

        /// <summary>
        /// Start broadcasts 1 here before the interrupt probe.
        /// </summary>
        public const ushort MODBUS_INTERRUPTS_RESET = 9300;

        /// <summary>
        /// ResetModul writes 1 here at the module's own address.
        /// </summary>
        public const ushort MODBUS_FACTORY_RESET = 9999;

        #endregion //consts
        #region TorvonixMbVariables

        /// <summary>
        /// Set by SetPortConfig after the first configuration whose result can continue. It is
        /// instance-wide, and from then on SetPortValue replaces a Voltage10V value above Max by
        /// Min instead of sending it.
        /// </summary>
        bool Initialized;
        /// <summary>
        /// Refresh counter shared by every PID010V port on this instance. GetPortValue uses it to
        /// read Ventil on some calls and Stroemung on others instead of on every poll.
        /// </summary>
        int ioNum;
        /// <summary>
        /// Modules keyed by bus address, filled by InitializeModul and cleared by Start. The
        /// interrupt thread looks up the reporting address here; an address that was never added is
        /// only logged.
        /// </summary>
        Dictionary<ushort, AnyModulMfc> dicTorvonixModul = new Dictionary<ushort, AnyModulMfc>();
        /// <summary>
        /// The single value 1 sent with each interrupt query broadcast to register 0.
        /// </summary>
        ushort[] BroadcastRequestData = new ushort[] { 1 };
        /// <summary>
        /// GPIO access used for the interrupt handshake. Pin40 is driven high once during the probe
        /// in Start, and Pin41 is read or waited on as the interrupt signal.
        /// </summary>
        protected FileConnectionDriver GpioDriver = new Lorralor.Assemble.Model.Communication.Linux.FileConnectionDriver();
        FilePinHandle Pin40 = new FilePinHandle { Name = "Maschinengroesse-18", Gpio = 40 };
        FilePinHandle Pin41 = new FilePinHandle { Name = "Maschinengroesse-9", Gpio = 41 };
        /// <summary>
        /// True only after a broadcast query answered with 255 at bytes 0 and 3. InitializeModul
        /// clears it before each per-module enable and sets it again only if the repeated query
        /// passes.
        /// </summary>
        bool UseInterruptServer;
        /// <summary>
        /// Loop flag for the interrupt thread. Start sets it before creating the thread, so a
        /// second Start while it runs creates no second thread. Stop, or a
        /// ThreadInterruptedException, clears it to end the loop.
        /// </summary>
        bool ThreadTorvonixInterruptRunning;
        /// <summary>
        /// The base _modbus cast to ConnectModbusRTU in Start. It is null until Start runs, and
        /// InitializeModul returns early while it is null or the line is not open.
        /// </summary>
        ConnectModbusRTU torvonixRTU;

        #endregion
        #region Init
        /// <summary>
        /// Only fixes ConnectionType to RTU. The connection object itself is taken from _modbus
        /// later, in Start.
        /// </summary>
        public FutusModbusComPort()
        {
            ConnectionType = Lorralor.Assemble.Model.Communication.Modbus.ConnectionTypes.RTU;
        }

        /// <summary>
        /// Runs the optional baud and parity scan (Custom2), then the optional interrupt probe
        /// (Custom1). It starts the interrupt thread when the controller supports interrupts, and
        /// calls base.Start last, after all these bus writes. The dictionary is emptied first so
        /// the InitializeModul calls that follow rebuild it.
        /// </summary>
        protected override void Start()
        {
            // Emptied so addresses from a previous run cannot match an interrupt, and so
            // InitializeModul can Add the same addresses again without a duplicate-key exception.
            dicTorvonixModul.Clear();

            // An explicit cast, so a connection of another type throws InvalidCastException here.
            // The cast result is used by every register method for the rest of the session.
            torvonixRTU = (ConnectModbusRTU)_modbus;

            if (_connectInfo.GetBoolSetting(InterfaceSettingIndex.Custom2))
            {
                try
                {
                    LogMfc.Debug("Searching modul");
                    // Tries 8 baud rates times 3 parities (None, Odd, Even), 24 line settings in
                    // all. The port is disconnected and reconfigured before each, so a module
                    // listening on any of those settings can receive the broadcasts.
                    foreach (SupportedBaudrates supbaudrate in Enum.GetValues(typeof(SupportedBaudrates)))
                    {
                        foreach (Parity parity in Enum.GetValues(typeof(Parity)))
                        {
                            if (parity == Parity.Mark || parity == Parity.Space) continue; // not supported by torvonix

                            torvonixRTU.Disconnect();
                            // The enum value times 100 is the baud rate, e.g. B19200 = 192 gives
                            // 19200. The two 20 arguments are passed to ModifyCommPort unchanged.
                            torvonixRTU.ModifyCommPort((int)supbaudrate * 100, parity, 20, 20);

                            try
                            {
                                LogMfc.Debug($"Try baudrate {((int)supbaudrate * 100).ToString()}, parity {Enum.GetName(typeof(System.IO.Ports.Parity), parity)}, current baudrate {(int)(torvonixRTU.Baudrate / 100)}, current parity {(int)torvonixRTU.Parity}");
                                // Broadcasts register 5 with torvonixRTU.Baudrate / 100, in the
                                // same hundreds unit as SupportedBaudrates, and then register 6
                                // with the parity as a byte. Both use the no-answer broadcast
                                // call, and the 30 ms pause spaces the two frames apart.
                                torvonixRTU.TorvonixWriteBroadcastRegisterWithoutAnswer(MODBUS_BROADCAST_ADDRESS, MODBUS_MODULE_BAUDRATE, (ushort)(torvonixRTU.Baudrate / 100), Trace);
                                Thread.Sleep(30);

                                torvonixRTU.TorvonixWriteBroadcastRegisterWithoutAnswer(MODBUS_BROADCAST_ADDRESS, MODBUS_MODULE_PARITY, (byte)torvonixRTU.Parity, Trace);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    // Final pause after the last broadcast, before the finally block disconnects.
                    Thread.Sleep(30);
                }
                catch (Exception exc)
                {
                    LogMfc.DebugExc("Error:", exc);
                }
                finally
                {
                    // Runs whether or not the scan threw. The line is disconnected and connected
                    // again, so the connection is reopened after the scan's last ModifyCommPort
                    // call.
                    LogMfc.Debug("Modul gefunden");
                    torvonixRTU.Disconnect();
                    torvonixRTU.Connect();
                }
            }

            if (_connectInfo.GetBoolSetting(InterfaceSettingIndex.Custom1)) // Torvonix with interrupt
            {
                try
                {
                    // Probe sequence: reset interrupts (9300), broadcast 255 into the address
                    // register, raise Pin40, and send the interrupt query only if Pin41 then reads
                    // high. The 100 ms waits separate the broadcasts.
                    if (GlobalsMfc.ControllerHasInterruptSupport)
                    {
                        LogMfc.Debug("Interrupts auf allen Modulen freigeben");
                        LogMfc.Debug("Torvonix Interruptabfrage starten");
                        torvonixRTU.TorvonixWriteBroadcastRegisterWithoutAnswer(MODBUS_BROADCAST_ADDRESS, MODBUS_INTERRUPTS_RESET, 1, Trace);
                        Thread.Sleep(100);
                        LogMfc.Debug("Requesting interrupts on all modules");
                        torvonixRTU.TorvonixWriteBroadcastRegisterWithoutAnswer(MODBUS_BROADCAST_ADDRESS, MODBUS_MODULE_ADDRESS, MODBUS_BROADCAST_ADDRESS, Trace);
                        Thread.Sleep(100);
                        GpioDriver.WriteGpio(Pin40, true);
                        // A GPIO read with no value counts as low. That skips the query and leaves
                        // UseInterruptServer false.
                        if (GpioDriver.ReadGpio(Pin41).GetValueOrDefault(false))
                        {
                            LogMfc.Debug($"Reading interrupts on all modules");
                            // The reply array is indexed directly. A short reply throws
                            // IndexOutOfRangeException, which the catch below logs, and interrupt
                            // mode stays off.
                            byte[] data = torvonixRTU.TorvonixWriteBroadcastMultiRegister(MODBUS_BROADCAST_ADDRESS, MODBUS_BROADCAST_REQUEST_INTERRUPT_REGISTER, BroadcastRequestData, Trace);
                            LogMfc.Debug($"Interruptmodul={data[0].ToString()}");
                            // Both byte 0 and byte 3 must equal 255 for interrupt mode to be used.
                            // InitializeModul repeats this same test for each module.
                            if (data[0] == MODBUS_BROADCAST_ADDRESS && data[3] == MODBUS_BROADCAST_ADDRESS)
                            {
                                UseInterruptServer = true;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogMfc.DebugExc("???:", exc);
                }
                finally
                {
                    LogMfc.Debug("Torvonix Interruptabfrage inaktiv");
                }
            }

            // The thread is started whenever the controller supports interrupts, even when Custom1
            // is off or the probe failed. The thread waits on Pin41 without looking at
            // UseInterruptServer.
            if (GlobalsMfc.ControllerHasInterruptSupport)
            {
                if (!ThreadTorvonixInterruptRunning)
                {
                    ThreadTorvonixInterruptRunning = true;
                    Thread thTorvonix = new Thread(TorvonixInterruptThread);
                    thTorvonix.Name = "Torvonix Interrups";
                    thTorvonix.Start();
                }
            }

            base.Start();
        }

        /// <summary>
        /// Only clears the loop flag. The thread leaves after its current wait or sleep returns, so
        /// a query already under way still finishes.
        /// </summary>
        protected override void Stop()
        {
            LogMfc.Debug("Thread stop, disabling");
            ThreadTorvonixInterruptRunning = false;
            base.Stop();
        }

        /// <summary>
        /// Background loop. It sleeps in 2 s steps until the schema is running and its start has
        /// completed, then waits on Pin41. Under the connection lock it broadcasts the interrupt
        /// query and sets the enabled FastDI and custom-temperature ports of the reporting module
        /// to 100 or 0. Exceptions other than ThreadInterruptedException are logged and the loop
        /// continues.
        /// </summary>
        private void TorvonixInterruptThread()
        {
            bool first = true;
            LogMfc.Debug("Thread start");
            while (ThreadTorvonixInterruptRunning)
            {
                try
                {
                    if (_connectInfo.Schema.IsRunning && !_connectInfo.Schema.IsStarting && _connectInfo.Schema.StartCompleted)
                    {
                        // The first pass after the schema becomes ready adds a one-second delay
                        // before any GPIO wait.
                        if (first)
                        {
                            LogMfc.Debug("Starting interrupting");
                            first = false;
                            Thread.Sleep(1000);
                        }
                        bool interrupted = false;
                        // A true result means the interrupt line was seen. On false the loop goes
                        // around again and re-checks the schema state.
                        if (GpioDriver.WaitGpio(Pin41, true, 1000, 2, ref interrupted, Trace))
                        {
                            // Taken so this query and the port updates do not interleave with
                            // other code holding _connectInfo.LockObject. The finally releases it
                            // even if the reply is short or a port setter throws.
                            MonitorExt.Enter(_connectInfo.LockObject);
                            try
                            {
                                if (Trace) LogMfc.Debug($"Interruptabfrage");
                                byte[] data = torvonixRTU.TorvonixWriteBroadcastMultiRegister(MODBUS_BROADCAST_ADDRESS, MODBUS_BROADCAST_REQUEST_INTERRUPT_REGISTER, BroadcastRequestData, Trace);
                                // Byte 3 of the reply is read as the address of the module that
                                // raised the interrupt and is used as the dictionary key.
                                byte modaddr = data[3];
                                if (Trace) LogMfc.Debug($"Interruptmodul={modaddr.ToString()}");
                                if (dicTorvonixModul.ContainsKey(modaddr))
                                {
                                    AnyModulMfc modul = dicTorvonixModul[modaddr];
                                    // Only ports with FreigabeEuI true are updated, and only if
                                    // they are of type FastDI or are Temperature ports configured
                                    // as TemperaturePortType.Custom. All other ports of the module
                                    // are left untouched.
                                    for (byte i = 0; i < modul.PortListMfc.Count; i++)
                                    {
                                        PortBaseMfc port = modul.PortListMfc.Values[i];
                                        if (port.FreigabeEuI == true)
                                        {
                                            if (port.PortType == PortTypes.FastDI || (port.PortType == PortTypes.Temperature && port.ConfigType == (byte)TemperaturePortType.Custom))
                                            {
                                                // Index of this port's flag in the reply, MAddress *
                                                // 2 + 3. MAddress 1 reads byte 5 and MAddress 4
                                                // reads byte 11.
                                                byte pos = (byte)(((port.MAddress * 2) + 2) + 1);
                                                if (Trace) LogMfc.Debug($"Freigabepin={port.MAddress} modulindex={pos} freigabe={data[pos]}");
                                                try
                                                {
                                                    // SendImmediately is raised only for this assignment
                                                    // and reset in finally, so a throwing setter cannot
                                                    // leave it set. Any nonzero flag byte becomes 100
                                                    // and zero becomes 0.
                                                    port.Current.SendImmediately = true;
                                                    port.Current.Value = (DoubleN)(double)((data[pos] > 0) ? 100 : 0);
                                                }
                                                finally
                                                {
                                                    port.Current.SendImmediately = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    LogMfc.Debug($"Modul {modaddr.ToString()} not in dicTorvonixModul");
                                }
                            }
                            finally
                            {
                                MonitorExt.Exit(_connectInfo.LockObject);
                            }
                        }
                    }
                    else
                    {
                        // Schema not ready: sleep 2 s and re-check instead of waiting on the pin.
                        Thread.Sleep(2000);
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt on the thread ends the loop by clearing the flag, and the
                    // thread then logs its stop.
                    ThreadTorvonixInterruptRunning = false;
                }
                catch (Exception exc)
                {
                    LogMfc.Debug("Torvonix interrupt exc " + exc.Message);
                }
            }
            LogMfc.Debug("Thread stop");
        }

        /// <summary>
        /// Registers the module for interrupts and, when enabled, turns interrupts on for it. Then,
        /// if the line is open, it writes PWM frequency, PID mode and interrupt defaults by module
        /// type. Each write reports success or failure through MsgMfc and leaves the returned
        /// result unchanged. Only an exception changes the result, e.g. a duplicate address or a
        /// Frequency setting that does not fit a ushort.
        /// </summary>
        public override ResultInfo InitializeModul(AnyModulMfc modul)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                LogMfc.Debug("torvonix modul " + ((ModulTypes)(modul.ModulType)).ToString() + " address=" + ((ushort)modul.Address).ToString());
                // Dictionary.Add throws on an address already added since the last Start. That
                // skips everything below for this module and returns the communication error.
                dicTorvonixModul.Add((ushort)modul.Address, modul);

                // Enables interrupts for this module by broadcasting its address into register 4,
                // then repeats the broadcast query. UseInterruptServer stays false unless that
                // query again returns 255 at bytes 0 and 3, so one failed check turns this step
                // off for all later modules.
                if (_connectInfo.GetBoolSetting(InterfaceSettingIndex.Custom1) && GlobalsMfc.ControllerHasInterruptSupport && UseInterruptServer)
                {
                    Thread.Sleep(30);
                    LogMfc.Debug("Freigabe für Interrups auf Modul " + ((ushort)modul.Address).ToString());
                    ConnectModbusRTU modbus = (ConnectModbusRTU)_modbus;
                    modbus.TorvonixWriteBroadcastRegisterWithoutAnswer(MODBUS_BROADCAST_ADDRESS, MODBUS_MODULE_ADDRESS, (ushort)modul.Address, Trace);
                    UseInterruptServer = false;
                    Thread.Sleep(30);
                    if (GpioDriver.ReadGpio(Pin41).GetValueOrDefault(false))
                    {
                        LogMfc.Debug($"Reading interrupts on all modules");
                        byte[] data = modbus.TorvonixWriteBroadcastMultiRegister(MODBUS_BROADCAST_ADDRESS, MODBUS_BROADCAST_REQUEST_INTERRUPT_REGISTER, BroadcastRequestData, Trace);
                        if (data[0] == MODBUS_BROADCAST_ADDRESS && data[3] == MODBUS_BROADCAST_ADDRESS)
                        {
                            LogMfc.Debug($"Interruptmodul={data[0].ToString()}");
                            UseInterruptServer = true;
                        }
                    }
                }

                // Before Start, or with the line closed, the module counts as initialised without
                // any register writes.
                if (torvonixRTU == null || !torvonixRTU.IsOpen())
                {
                    return result;
                }
                // Frequency goes to V24 modules and to WM modules with FirmwareID above 7. A
                // module of either kind without a Frequency setting gets an InitializePortError
                // message instead.
                if (modul.ModulType == (byte)ModulTypes.V24 || (modul.ModulType == (byte)ModulTypes.WM && modul.FirmwareID > 7))
                {
                    if (modul.Settings.ContainsKey(CustomSettingsType.Frequency))
                    {
                        // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535.
                        // The setting is then divided by 100 with integer division, so 2550 is
                        // written as 25.
                        ushort fd = Convert.ToUInt16(modul.Settings[CustomSettingsType.Frequency]);
                        if (torvonixRTU.TorvonixWriteRegisterDouble((byte)modul.Address, MODBUS_PWM_FREQUENCY_HZ, (ushort)(fd / 100), Trace))
                        {
                            MsgMfc.SendMessage(modul, SystemMessageId.InitializePort, new[] { "Frequence=" + fd.ToString() });
                        }
                        else
                        {
                            MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, new[] { "Frequence=" + fd.ToString() });
                        }
                    }
                    else
                    {
                        MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, new[] { "Unknown frequency" });
                    }
                }
                if (modul.ModulType == (byte)ModulTypes.V24)
                {
                    // Writes 0xFFFF into the PID mode register. setPID010Port writes the same
                    // value when Temperatur has no value or FreigabeExt is false.
                    if (torvonixRTU.TorvonixWriteRegisterDouble((byte)modul.Address, MODBUS_PID_MODE, 0xFFFF, Trace))
                    {
                        MsgMfc.SendMessage(modul, SystemMessageId.InitializePort, new[] { "PID_MODE" });
                    }
                    else
                    {
                        MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, new[] { "PID_MODE" });
                    }
                }
                if (modul.ModulType == (byte)ModulTypes.V24)
                {
                    // Six zero values starting at 3101 clear the interrupt config registers of
                    // ports 1 to 6 in one request.
                    if (torvonixRTU.TorvonixWriteMultiRegisterDouble((byte)modul.Address, MODBUS_EA_1_INTERRUPT_CONFIG, new ushort[] { 0, 0, 0, 0, 0, 0 }, Trace))
                    {
                        MsgMfc.SendMessage(modul, SystemMessageId.InitializePort, new[] { "Interrupt off" });
                    }
                    else
                    {
                        MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, new[] { "Interrupt off" });
                    }
                }
            }
            catch (Exception exc)
            {
                // The message carries the connection's DetailName, so the error can be matched to
                // its interface.
                result = ResultInfo.Add(result, new ResultInfo(exc, new[] { "Kommunikationsfehler" + " - " + _connectInfo.DetailName }));
            }
            return result;
        }

        /// <summary>
        /// Nothing is undone on the module. It stays in dicTorvonixModul until the next Start
        /// clears it.
        /// </summary>
        public override ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Writes the new address into register 4 of the module at the old address. Both addresses
        /// are cast to byte, so only their low 8 bits are used: an address of 300 becomes 44.
        /// </summary>
        public override ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress)
        {
            if (_modbus.WriteRegister((byte)iOldAddress, MODBUS_MODULE_ADDRESS, (ushort)((byte)iNewAddress), Trace))
            {
                return ResultInfo.OK;
            }
            return new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + iOldAddress + " - register " + MODBUS_MODULE_ADDRESS + " new address=" + iNewAddress });
        }

        /// <summary>
        /// Reads address, type and firmware from the broadcast address 255, so the answer comes
        /// from whichever module replies there. The timeout argument is not passed to the reads and
        /// appears only in the timeout message. strFullFirmware is always returned empty, and on
        /// failure the out values keep their zero or empty defaults.
        /// </summary>
        public override ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iTorvonixType, out string strFirmware, out string strFullFirmware)
        {
            iAddress = 0;
            iTorvonixType = 0;
            strFirmware = String.Empty;
            strFullFirmware = String.Empty;
            ResultInfo error = null;
            try
            {
                DoubleN res0 = _modbus.Read(MODBUS_BROADCAST_ADDRESS, (ushort)MODBUS_MODULE_ADDRESS, ReadFunctions.F3_Read_Holding_Registers, (ushort)1, Trace, DataTypes.Integer, true, ByteOrders.High_Reg_High_Byte);
                DoubleN res1 = _modbus.Read(MODBUS_BROADCAST_ADDRESS, (ushort)MODBUS_MODULE_TYPE, ReadFunctions.F3_Read_Holding_Registers, (ushort)1, Trace, DataTypes.Integer, true, ByteOrders.High_Reg_High_Byte);
                DoubleN res2 = _modbus.Read(MODBUS_BROADCAST_ADDRESS, (ushort)MODBUS_MODULE_FIRMWARE, ReadFunctions.F3_Read_Holding_Registers, (ushort)1, Trace, DataTypes.Integer, true, ByteOrders.High_Reg_High_Byte);
                iAddress = Convert.ToUInt64(res0.Value);
                iTorvonixType = Convert.ToInt32(res1.Value);
                // The firmware register is formatted with X4, four uppercase hex digits.
                strFirmware = res2.Value.ToString("X4");
                return ResultInfo.OK;
            }
            catch (TimeoutException)
            {
                error = ResultInfo.Add(error, new ResultInfo(SystemMessageId.ComPortTimeout, new[] { timeout + "Ticks overall", "Modbus.ReadFirstModulType" }));
            }
            catch (Exception exc)
            {
                error = ResultInfo.Add(error, new ResultInfo(exc, new[] { "Modbus.ReadFirstModulType" }));
            }
            return error;
        }

        /// <summary>
        /// Same as GetFirstModulType but addressed to iAddress, which is cast to byte, and without
        /// the address read.
        /// </summary>
        public override ResultInfo GetModulType(int timeout, ulong iAddress, out int iTorvonixType, out string strFirmware, out string strFullFirmware)
        {
            iTorvonixType = 0;
            strFirmware = String.Empty;
            strFullFirmware = String.Empty;
            ResultInfo error = null;
            try
            {
                DoubleN res1 = _modbus.Read((byte)iAddress, (ushort)MODBUS_MODULE_TYPE, ReadFunctions.F3_Read_Holding_Registers, (ushort)1, Trace, DataTypes.Integer, true, ByteOrders.High_Reg_High_Byte);
                DoubleN res2 = _modbus.Read((byte)iAddress, (ushort)MODBUS_MODULE_FIRMWARE, ReadFunctions.F3_Read_Holding_Registers, (ushort)1, Trace, DataTypes.Integer, true, ByteOrders.High_Reg_High_Byte);
                iTorvonixType = Convert.ToInt32(res1.Value);
                strFirmware = res2.Value.ToString("X4");
                return ResultInfo.OK;
            }
            catch (TimeoutException)
            {
                error = ResultInfo.Add(error, new ResultInfo(SystemMessageId.ComPortTimeout, new[] { timeout + "Ticks overall", "Modbus.ReadModulType" }));
            }
            catch (Exception exc)
            {
                error = ResultInfo.Add(error, new ResultInfo(exc, new[] { "Modbus.ReadModulType" }));
            }
            return error;
        }

        /// <summary>
        /// Writes 1 to register 9999. A false return from WriteRegister becomes a
        /// ComPortCommandError, and an exception becomes an error result.
        /// </summary>
        public override ResultInfo ResetModul(ulong iAddress)
        {
            ResultInfo result = ResultInfo.OK;
            try
            {
                if (_modbus.WriteRegister((byte)iAddress, MODBUS_FACTORY_RESET, 1, Trace))
                {
                    return result;
                }
                return new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + iAddress + " - register " + MODBUS_FACTORY_RESET + " value=" + 1 });
            }
            catch (Exception exc)
            {
                result = ResultInfo.Add(result, new ResultInfo(exc, new[] { "Modulmsg=" + iAddress.ToString() }));
            }
            return result;
        }

        #endregion
        #region SetPortConfig

        /// <summary>
        /// Writes a port's configuration to its module. PID010V ports get fixed codes on the
        /// module's ports 2, 5 and 6, followed by setPID010Port. Other ports compare the requested
        /// ConfigType with what GetPortConfig reads back and write the mapped code only when they
        /// differ or the read failed. After a result that can continue, inputs are refreshed and
        /// IInterruptMfc ports get their interrupt enable register.
        /// </summary>
        public override ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            ResultInfo result;
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new[] { "SetPortConfig" }, true);
                }
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.SetPortConfig(port);
                }
                if (port.PortType == PortTypes.PID010V)
                {
                    PID010VPortMfc p = (PID010VPortMfc)port;
                    result = ResultInfo.OK;
                    // The PID010V setup uses the module's ports 5, 6 and 2 whatever the port's own
                    // MAddress. It writes 0x21 to 2105, 0x24 to 2106, and 0x91 or 0x20 to 2102
                    // depending on whether ConfigType is 2.
                    ushort addrPortMode = MODBUS_EA_5_CONFIG;
                    ushort addrPwm = MODBUS_EA_6_CONFIG;
                    ushort addrModbus = MODBUS_EA_2_CONFIG;
                    if (!torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, addrPortMode, 0x21, port.Trace || Trace))
                    {
                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + addrPortMode + " value=" + 0x21 }));
                    }
                    if (!torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, addrPwm, 0x24, port.Trace || Trace))
                    {
                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + addrPwm + " value=" + 0x24 }));
                    }
                    if (p.ConfigType == 2)
                    {
                        if (!torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, addrModbus, 0x91, port.Trace || Trace))
                        {
                            result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + addrModbus + " value=" + 0x91 }));
                        }
                    }
                    else
                    {
                        if (!torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, addrModbus, 0x20, port.Trace || Trace))
                        {
                            result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + addrModbus + " value=" + 0x20 }));
                        }
                    }
                    // Setting PinFreigabe to the opposite of FreigabeInt makes setPID010Port see a
                    // difference, so the FREIGABEINT register is always sent during configuration.
                    p.PinFreigabe = !p.FreigabeInt;
                    result = ResultInfo.Add(result, setPID010Port(port));
                    return result;
                }
                result = ResultInfo.OK;
                byte config = port.ConfigType;
                // GetPortConfig overwrites port.ConfigType with the module's current setting, so
                // the requested value is saved first and restored before writing.
                ResultInfo resultPortConfig = GetPortConfig(port);
                if (config != port.ConfigType || resultPortConfig.MustStop)
                {
                    port.ConfigType = config;
                    ushort addr = (ushort)(MODBUS_EA_BASIS_CONFIG + port.MAddress);
                    // A code of 0 means the type and config pair has no mapping. It is reported as
                    // InitializePortError without any bus write.
                    int pconfig = getPITgWmzPortConfig(port.PortType, port.ConfigType);
                    if (pconfig != 0)
                    {
                        if (torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, addr, (ushort)pconfig, port.Trace || Trace))
                        {
                            if (port.PortType == PortTypes.Wmz) // Liter/Impuls abgleich
                            {
                                WmzPortMfc p = (WmzPortMfc)port;
                                if (p.Liter.Value.HasValue)
                                {
                                    // Litres per pulse are sent in tenths, so 2.5 becomes 25. They
                                    // go to the fixed register 8, not offset by MAddress.
                                    ushort rliter = (ushort)((double)(p.Liter.Value * 10));
                                    if (!torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, MODBUS_IMPULSE_LITER, rliter, port.Trace || Trace))
                                    {
                                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + MODBUS_IMPULSE_LITER + " value=" + rliter.ToString() }));
                                    }
                                }
                            }
                        }
                        else
                        {
                            result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + addr + " value=" + pconfig.ToString() }));
                        }
                    }
                    else
                    {
                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.InitializePortError, new[] { "Module=" + port.Modul.Address + " - register " + addr + " value=" + pconfig.ToString() }));
                    }
                }
                else if (port.Current.IsInput)
                {
                    // Config already matches: an input port has 0 written to its value register,
                    // 100 + MAddress.
                    result = ResultInfo.Add(result, gPnPPort(port, (ushort)0));
                }

                if (result.CanContinue)
                {
                    Initialized = true;
                    // The pin state is set to 0 after every configuration that can continue, also
                    // when no config write was needed.
                    port.Current.PinValue = 0;
                    if (port.Current.IsInput)
                    {
                        port.SetPortValue();
                    }
                    if (port is IInterruptMfc)
                    {
                        PortConnector portInterruptActive = ((IInterruptMfc)port).InterruptActive;
                        if (portInterruptActive.Value.HasValue)
                        {
                            // InterruptActive above 0 writes 1 at 3100 + MAddress and any other
                            // value writes 0. With no value, 0 is written, so interrupts on that
                            // port are turned off.
                            result = ResultInfo.Add(result, gPnPPort(port, (ushort)(portInterruptActive.Value.Value > 0 ? 1 : 0), (ushort)MODBUS_EA_BASIS_INTERRUPT_CONFIG));
                        }
                        else
                        {
                            result = ResultInfo.Add(result, gPnPPort(port, (ushort)0, (ushort)MODBUS_EA_BASIS_INTERRUPT_CONFIG));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result = new ResultInfo(exc, new[] { "Modbus.SetPortConfig" });
            }
            return result;
        }

        /// <summary>
        /// Writes PID parameters in a fixed order, stopping at the first result that MustStop.
        /// Without a Temperatur value, or with FreigabeExt false, the mode register gets 65535 and
        /// nothing else is sent. FREIGABEINT is sent only when it differs from PinFreigabe, while
        /// the mode is sent on every call. The Pin fields change only after a successful write, so
        /// failed writes are retried on the next call.
        /// </summary>
        private ResultInfo setPID010Port(BasicPortBaseMfc port)
        {
            ResultInfo result = ResultInfo.OK;
            PID010VPortMfc p = (PID010VPortMfc)port;
            if (!p.Temperatur.Value.HasValue || p.FreigabeExt == false)
            {
                if (torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, MODBUS_PID_MODE, 65535, port.Trace || Trace))
                {
                    return new ResultInfo(SystemMessageId.InitializePort, new[] { "PID PortMode=FFFF" });
                }
                else
                {
                    return new ResultInfo(SystemMessageId.InitializePortError, new[] { "PID PortMode=FFFF" });
                }
            }
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_P, p.ParaP, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_I, p.ParaI, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_D, p.ParaD, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_AUSGANG_MIN, p.OutputMin, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_AUSGANG_MAX, p.OutputMax, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_EINGANG_MIN, p.ProcessValueMin, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_EINGANG_MAX, p.ProcessValueMax, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_DOWNPOS, p.DownPos, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_BEI_AP_START, p.StartAtDownPosition, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_FREQUENZ, p.Frequence, port.Trace || Trace));
            if (result.MustStop) return result;
            result = ResultInfo.Add(result, writePIDParam((byte)port.Modul.Address, MODBUS_PID_TEMPERATUR, p.Temperatur, port.Trace || Trace));
            if (result.MustStop) return result;
            if (p.FreigabeInt != p.PinFreigabe)
            {
                if (torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, MODBUS_PID_FREIGABEINT, (ushort)(p.FreigabeInt ? 1 : 0), port.Trace || Trace))
                {
                    p.PinFreigabe = p.FreigabeInt;
                }
                else
                {
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + MODBUS_PID_FREIGABEINT + " value=" + (p.FreigabeInt ? 1 : 0) }));
                }
                if (result.MustStop) return result;
            }
            // CurrentPortMode is cast to byte and then to ushort, so only its low 8 bits reach the
            // register.
            if (torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, MODBUS_PID_MODE, (ushort)(byte)p.CurrentPortMode, port.Trace || Trace))
            {
                p.PinPortMode = p.CurrentPortMode;
            }
            else
            {
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + port.Modul.Address + " - register " + MODBUS_PID_MODE + " value=" + (ushort)(byte)p.CurrentPortMode }));
            }
            return result;
        }

        /// <summary>
        /// Sends one PID parameter only when the connector has a value that differs from PinValue.
        /// PinValue is updated after a successful write, so unchanged parameters are skipped on
        /// later calls. A connector without a value sends nothing and returns OK.
        /// </summary>
        private ResultInfo writePIDParam(byte address, ushort commandToSend, PortConnector fc, bool traceOn)
        {
            ResultInfo result = ResultInfo.OK;
            if (fc.Value.HasValue && fc.PinValue != fc.Value)
            {
                // ConvertDoubleNToModbusValue from the base class produces the register value, and
                // the ushort cast keeps its low 16 bits.
                ushort value = (ushort)ConvertDoubleNToModbusValue(fc.Value, fc);
                if (torvonixRTU.TorvonixWriteRegisterDouble(address, commandToSend, value, traceOn))
                {
                    fc.PinValue = fc.Value;
                }
                else
                {
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + address + " - register " + commandToSend + " value=" + value }));
                }
            }
            return result;
        }
        #endregion
        #region GetPortConfig
        /// <summary>
        /// Reads a port's configuration from the module and stores the decoded ConfigType on the
        /// port, plus each parameter for PID010V. The numeric codes are the reverse of
        /// getPITgWmzPortConfig, and the two must change together. An unknown code, including the 0
        /// left after a failed read, adds a ComPortCommandError.
        /// </summary>
        public override ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            // When IsConnected is false this returns at once, reporting a pending connection on
            // another thread, without touching the bus.
            if (!IsConnected)
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new[] { "pin connection by different thread pending" });
            }
            ResultInfo result = ResultInfo.OK;
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, true);
                }
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.GetPortConfig(port);
                }
                if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                {
                    double regConfig = -1;
                    // Read through the delimiter overload: one register at 2100 + MAddress,
                    // converted against port.Current like a normal value. A failed read leaves
                    // regConfig at 0.
                    result = gPnPPort(port, out regConfig, (ushort)MODBUS_EA_BASIS_CONFIG);
                    int config = (int)regConfig;
                    switch (config)
                    {
                        case 32: { port.ConfigType = (byte)(AnalogPortType.Voltage10V); break; }
                        case 112: { port.ConfigType = (byte)(AnalogPortType.Current20mA); break; }
                        case 128: { port.ConfigType = (byte)(AnalogPortType.Current10V); break; }
                        case 145: { port.ConfigType = (byte)(AnalogPortType.Resistance2000); break; }
                        case 144: { port.ConfigType = (byte)(AnalogPortType.Resistance3000); break; }
                        case 36: { port.ConfigType = (byte)(AnalogPortType.DI); break; }
                        case 37: { port.ConfigType = (byte)(AnalogPortType.DI2); break; }
                        default:
                            {
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { $"Reg Modbus.MODBUS_EA_BASIS_CONFIG={regConfig}" }, true));
                                break;
                            }
                    }
                    return result;
                }
                // Relay ports have no config register to read.
                if (port.PortType == PortTypes.Relais || port.PortType == PortTypes.TimeRelais)
                {
                    return result;
                }
                if (port.PortType == PortTypes.Temperature || port.PortType == PortTypes.TemperatureCustom || port.PortType == PortTypes.Impuls || port.PortType == PortTypes.Wmz || port.PortType == PortTypes.Mixing)
                {
                    double regConfig = -1;
                    result = gPnPPort(port, out regConfig, (ushort)MODBUS_EA_BASIS_CONFIG);
                    int config = (int)regConfig;
                    switch (config)
                    {
                        // Code 40 also reads the litres per pulse through the delimiter overload,
                        // which adds MAddress to register 8. The value is stored in the port's
                        // Liter only when that read can continue.
                        case 40: 
                            port.ConfigType = (byte)(TemperaturePortType.WmzLiter);
                            double liter = -1;
                            ResultInfo resultLiter = gPnPPort(port, out liter, (ushort)MODBUS_IMPULSE_LITER);
                            if (resultLiter.CanContinue)
                            {
                                ((WmzPortMfc)port).Liter.SetValueFromPin(liter, port.ReadBeforeWrite);
                            }
                            result = ResultInfo.Add(result, resultLiter);
                            break;
                        case 37: { port.ConfigType = (byte)(TemperaturePortType.Impuls); break; }
                        case 34: { port.ConfigType = (byte)(TemperaturePortType.Resistance); break; }
                        case 33: { port.ConfigType = (byte)(TemperaturePortType.Temperatur3000R); break; }
                        case 35: { port.ConfigType = (byte)(TemperaturePortType.DI); break; }
                        case 36: { port.ConfigType = (byte)(TemperaturePortType.Custom); break; }
                        // Here 32 means no temperature function, while for Analog ports 32 is
                        // Voltage10V. The meaning of a code depends on the port type.
                        case 32: { port.ConfigType = (byte)(TemperaturePortType.None); break; }
                        case 39: { port.ConfigType = (byte)(TemperaturePortType.Current4_20000R); break; }
                        default:
                            {
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { $"Reg Modbus.MODBUS_EA_BASIS_CONFIG={regConfig}" }, true));
                                break;
                            }
                    }
                    return result;
                }
                if (port.PortType == PortTypes.PID010V)
                {
                    // Each PID parameter is read separately. A failed read leaves that parameter
                    // unchanged on the port while its result is still merged, so one bad register
                    // does not stop the others.
                    PID010VPortMfc p = (PID010VPortMfc)port;
                    double value = 0;
                    ResultInfo result1 = gPnPPort(port, out value, (ushort)MODBUS_PID_P);
                    if (result1.CanContinue)
                    {
                        p.ParaP.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result1);
                    ResultInfo result2 = gPnPPort(port, out value, (ushort)MODBUS_PID_I);
                    if (result2.CanContinue)
                    {
                        p.ParaI.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result2);
                    ResultInfo result3 = gPnPPort(port, out value, (ushort)MODBUS_PID_D);
                    if (result3.CanContinue)
                    {
                        p.ParaD.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result3);
                    ResultInfo result4 = gPnPPort(port, out value, (ushort)MODBUS_PID_MODE);
                    if (result4.CanContinue)
                    {
                        // The mode value is cast through byte into CpuPIDPortModes and stored only
                        // as PinPortMode.
                        p.PinPortMode = (CpuPIDPortModes)(byte)value;
                    }
                    result = ResultInfo.Add(result, result4);
                    ResultInfo result5 = gPnPPort(port, out value, (ushort)MODBUS_PID_AUSGANG_MIN);
                    if (result5.CanContinue)
                    {
                        p.OutputMin.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result5);
                    ResultInfo result6 = gPnPPort(port, out value, (ushort)MODBUS_PID_AUSGANG_MAX);
                    if (result6.CanContinue)
                    {
                        p.OutputMax.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result6);
                    ResultInfo result7 = gPnPPort(port, out value, (ushort)MODBUS_PID_EINGANG_MIN);
                    if (result7.CanContinue)
                    {
                        p.ProcessValueMin.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result7);
                    ResultInfo result8 = gPnPPort(port, out value, (ushort)MODBUS_PID_EINGANG_MAX);
                    if (result8.CanContinue)
                    {
                        p.ProcessValueMax.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result8);
                    ResultInfo result9 = gPnPPort(port, out value, (ushort)MODBUS_PID_DOWNPOS);
                    if (result9.CanContinue)
                    {
                        p.DownPos.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result9);
                    ResultInfo result10 = gPnPPort(port, out value, (ushort)MODBUS_PID_FREQUENZ);
                    if (result10.CanContinue)
                    {
                        p.Frequence.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result10);
                    ResultInfo result11 = gPnPPort(port, out value, (ushort)MODBUS_PID_BEI_AP_START);
                    if (result11.CanContinue)
                    {
                        p.StartAtDownPosition.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result11);
                    ResultInfo result12 = gPnPPort(port, out value, (ushort)MODBUS_PID_TEMPERATUR);
                    if (result12.CanContinue)
                    {
                        p.Temperatur.SetValueFromPin(value, port.ReadBeforeWrite);
                    }
                    result = ResultInfo.Add(result, result12);
                    return result;
                }
                // Any port type not handled above is reported as InvalidPortType.
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.InvalidPortType, new[] { port.PortType.ToString() }, true));
                return result;
            }
            catch (Exception exc)
            {
                result = ResultInfo.Add(result, new ResultInfo(exc, new[] { "Modbus.ConfigPit" }));
            }
            return result;
        }
        #endregion
        #region SetPortMode
        /// <summary>
        /// Writes the kombi state into the port's config register: in Only1Of2 the partner port's
        /// MAddress, otherwise 0. After a successful write, the pin values of the port and of its
        /// KombiPort are set to 0.
        /// </summary>
        public override ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            if (!IsConnected)
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, new[] { "pin connection by different thread pending" });
            }
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new[] { "FutusModbusComPort.SetMode" }, true);
                }
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.SetPortMode(port);
                }
                ResultInfo result = null;
                if (port.CurrentPortMode == KombiPortModes.Only1Of2)
                {
                    result = gPnPPort(port, (ushort)port.CurrentKombiMAddress, (ushort)MODBUS_EA_BASIS_CONFIG);
                }
                else
                {
                    result = gPnPPort(port, (ushort)0, (ushort)MODBUS_EA_BASIS_CONFIG);
                }
                if (result.CanContinue)
                {
                    port.Current.PinValue = 0;
                    if (port.KombiPort != null)
                    {
                        port.KombiPort.Current.PinValue = 0;
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                return new ResultInfo(exc, new[] { "Modbus.SetPortMode" });
            }
        }

        /// <summary>
        /// Reads the config register. A value above 0 is the MAddress of the partner port that
        /// currently holds the pair. When the found partner differs from CurrentKombiMAddress, the
        /// mode is cleared and, for a nonzero value, set to Only1Of2 with that partner. Equal
        /// addresses leave the mode as it is.
        /// </summary>
        public override ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            if (!IsConnected)
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new[] { "pin connection by different thread pending" });
            }
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new[] { "Modbus.GetMode" }, true);
                }
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.GetPortMode(port);
                }
                int config = (int)EANormalModeEnum.ONLY_0_OF_2;
                double maddr = -1;
                ResultInfo result = gPnPPort(port, out maddr, (ushort)MODBUS_EA_BASIS_CONFIG);
                // A failed read leaves maddr at 0, so config stays ONLY_0_OF_2.
                if (maddr > 0)
                {
                    config = (int)EANormalModeEnum.ONLY_1_OF_2;
                }
                if (result.CanContinue)
                {
                    // The FindMAddress result is cast to KombiPortBaseMfc. A null result leaves
                    // the mode untouched.
                    KombiPortBaseMfc p = (KombiPortBaseMfc)port.Modul.FindMAddress((int)maddr);
                    if (p != null)
                    {
                        if (p.MAddress != port.CurrentKombiMAddress)
                        {
                            port.CurrentPortMode = KombiPortModes.Clear;
                            if (config == (int)EANormalModeEnum.ONLY_1_OF_2)
                            {
                                if (Trace)
                                {
                                    MsgMfc.SendTraceMessage(p, "Somebody other (Modul/Port=" + port.Modul.Address + "/" + port.MAddress);
                                }
                                port.CurrentKombiMAddress = p.MAddress;
                                port.CurrentPortMode = KombiPortModes.Only1Of2;
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                return new ResultInfo(exc, new[] { "Modbus.GetMode" });
            }
        }
        #endregion

        /// <summary>
        /// Returns 125 null entries without asking the bus.
        /// </summary>
        public override string[] GetAllModules()
        {
            return new string[125];
        }

        #region Set, GetPortValue
        public override ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Writes one output value. With ReadBeforeWrite the current state is read first, and a
        /// failure of that read is only reported, not returned. A missing value falls back to
        /// Current.Min. Relais ports write 0 or 100, Analog and FastDI write by ConfigType, PID010V
        /// goes to setPID010Port, and any other type is InvalidPortType. The value always comes
        /// from port.Current; the connector argument is used only for Modbus ports.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!IsConnected)
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, new[] { "pin connection by different thread pending" });
            }
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new[] { "Modbus.SetValue" }, true);
                }
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.SetPortValue(port, connector);
                }
                ResultInfo result = null;
                if (port.ReadBeforeWrite)
                {
                    result = GetPortValue(port);
                    if (!result.CanContinue)
                    {
                        MsgMfc.SendResult(port, result);
                    }
                }
                DoubleN iValue = port.Current.Value;
                if (!iValue.HasValue)
                {
                    iValue = port.Current.Min;
                }
                if (port.PortType == PortTypes.Relais || port.PortType == PortTypes.TimeRelais)
                {
                    // Unchanged values are skipped unless IgnoreSameValue is set. PinValue is the
                    // last value the module acknowledged.
                    if (!port.IgnoreSameValue && iValue == port.Current.PinValue)
                    {
                        return ResultInfo.OK;
                    }
                    // Only the exact Min value switches off (0), and every other value switches on
                    // (100). With Min 0, a value of 1 and a value of 0.5 both write 100.
                    if (iValue == port.Current.Min)
                    {
                        result = ResultInfo.Add(result, gPnPPort(port, (ushort)0));
                    }
                    else
                    {
                        result = ResultInfo.Add(result, gPnPPort(port, (ushort)100));
                    }
                    if (result.CanContinue)
                    {
                        port.Current.PinValue = iValue;
                    }
                    if (port.Trace) port.SendCurrentPortValueMessage(iValue.ToString());
                    return result;
                }
                else if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                {
                    if (!port.IgnoreSameValue && iValue == port.Current.PinValue)
                    {
                        return ResultInfo.OK;
                    }
                    switch (port.ConfigType)
                    {
                        case (byte)AnalogPortType.Voltage10V:
                            {
                                // After the first successful SetPortConfig, values above Max are
                                // replaced by Min. The value is then scaled by 10, so 7.5 is
                                // passed to ConvertDoubleNToModbusValue as 75.
                                if (Initialized && iValue.HasValue && iValue.Value > port.Current.Max)
                                {
                                    iValue = port.Current.Min;
                                }
                                iValue *= 10;
                                result = ResultInfo.Add(result, gPnPPort(port, iValue));
                                if (result.CanContinue)
                                {
                                    port.Current.PinValue = iValue;
                                }
                                if (port.Trace) port.SendCurrentPortValueMessage(iValue.ToString());
                                return result;
                            }
                        case (byte)AnalogPortType.Resistance2000:
                            {
                                // The value is cast straight to ushort without scaling, so 1500.7
                                // is written as 1500.
                                result = ResultInfo.Add(result, gPnPPort(port, (ushort)((double)iValue)));
                                if (result.CanContinue)
                                {
                                    port.Current.PinValue = iValue;
                                }
                                if (port.Trace) port.SendCurrentPortValueMessage(iValue.ToString());
                                return result;
                            }
                        default:
                            return new ResultInfo(SystemMessageId.InvalidPortType, new[] { port.ConfigType.ToString() });
                    }
                }
                else if (port.PortType == PortTypes.PID010V)
                {
                    // PID010V values are written through the same change-only parameter logic used
                    // during configuration.
                    return setPID010Port(port);
                }
                return new ResultInfo(SystemMessageId.InvalidPortType, new[] { port.PortType.ToString() }, true);
            }
            catch (Exception exc)
            {
                return new ResultInfo(exc, new[] { "Modbus.SetValue" });
            }
        }

        /// <summary>
        /// Write helpers that all end in the four-argument overload, which writes the value at
        /// delimiter + addition, by default 100 + MAddress. This one converts a DoubleN with
        /// ConvertDoubleNToModbusValue against the port's Current connector before casting to
        /// ushort.
        /// </summary>
        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, DoubleN value)
        {
            return gPnPPort(thisport, (ushort)ConvertDoubleNToModbusValue(value, thisport.Current));
        }

        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, ushort value)
        {
            return gPnPPort(thisport, value, MODBUS_EA_BASIS_VALUE1, thisport.MAddress);
        }

        /// <summary>
        /// Register = delimiter + MAddress, e.g. 3100 with MAddress 3 gives 3103.
        /// </summary>
        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, ushort value, ushort delimeter)
        {
            return gPnPPort(thisport, value, delimeter, thisport.MAddress);
        }

        /// <summary>
        /// Does the write. A false return becomes a ComPortCommandError naming the module, register
        /// and value. The final 100 argument is passed to TorvonixWriteRegisterDouble as it stands.
        /// </summary>
        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, ushort value, ushort delimeter, ushort addition)
        {
            ResultInfo result = ResultInfo.OK;
            ushort reg = (ushort)((delimeter) + addition);
            if (!torvonixRTU.TorvonixWriteRegisterDouble((byte)thisport.Modul.Address, reg, value, thisport.Trace || Trace, 100))
            {
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Module=" + thisport.Modul.Address + " - register " + reg + " value=" + value.ToString() }));
            }
            return result;
        }
        #endregion
        #region Get PortValue

        public override ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Reads a port's current value by PortType and ConfigType and stores it on its connectors
        /// through the two validation overloads; counter configurations also keep running totals. A
        /// type or config with no handling is nulled with ConfigError, and exceptions are merged
        /// into the result. With Trace on, the final Current value is sent as a message even after
        /// an error.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!IsConnected)
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new[] { "pin connection by different thread pending" });
            }
            // These checks sit outside the try, so an exception from the base call for Modbus
            // ports is not turned into a result here.
            if (port.Modul == null)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new[] { "never" }, true);
            }
            if (port.PortType == PortTypes.Modbus)
            {
                return base.GetPortValue(port, connector);
            }
            ResultInfo result = null;
            try
            {
                double iValue = 0;
                double iTotCounter = 0;
                double iHoursCounter = 0;

                if (port.PortType == PortTypes.Temperature || port.PortType == PortTypes.Impuls || port.PortType == PortTypes.Wmz)
                {
                    switch (port.ConfigType)
                    {
                        // Resistance readings get the port's Kalibri offset added before the range
                        // check. The other temperature configs below pass null and use the reading
                        // as converted.
                        case (byte)TemperaturePortType.Resistance:
                        case (byte)TemperaturePortType.Temperatur3000R:
                            {
                                result = gPnPPort(port, out  iValue);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, ((TemperaturePortMfc)port).Kalibri.Value);
                                break;
                            }
                        case (byte)TemperaturePortType.Current4_20000R:
                            {
                                result = gPnPPort(port, out iValue);
                                // The converted reading is multiplied by 10 before validation,
                                // e.g. 42.5 becomes 425.
                                iValue *= 10;
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                break;
                            }

                        case (byte)TemperaturePortType.DI:
                            {
                                result = gPnPPort(port, out iValue);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                break;
                            }
                        case (byte)TemperaturePortType.Custom:
                            {
                                result = gPnPPort(port, out iValue);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                break;
                            }
                        case (byte)TemperaturePortType.Impuls:
                            {
                                // Impulse counting reads the current count raw at 100 + MAddress,
                                // then the 32-bit sum at 1101 + (MAddress - 1) * 2, so MAddress 2
                                // gives 1103. The second read's result replaces the first, and
                                // that result is what the validation and CalcTotal receive.
                                result = gPnPPort(port, out iValue, (ushort)MODBUS_EA_BASIS_VALUE1/*100*/, port.MAddress, port.Current, (ushort)1 /*lowword*/, false/*no overflow adjustment*/, true/*impulsport*/);
                                result = gPnPPort(port, out iTotCounter, (ushort)MODBUS_EA_1_VALUE1_SUM/*1101*/, (ushort)((port.MAddress - 1) * 2), port.Current, (ushort)2/*hiword*/, false/*no overflow adjustment*/, true /*impulsport*/);
                                ImpulsPortMfc p = (ImpulsPortMfc)port;
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                p.CalcTotal(result, iTotCounter);
                                // When Reset reaches its maximum, 1 is written to 9100 + MAddress
                                // to clear the counter on the module. CalcTotal receives the
                                // result through Resetted.
                                if (p.Reset.Value == p.Reset.Max)
                                {
                                    ushort addr = (ushort)(MODBUS_EA_ALL_RESET_SUM + port.MAddress);
                                    bool res = _modbus.WriteRegister((byte)port.Modul.Address, addr, 1, port.Trace || Trace);
                                    p.Resetted = res;
                                }
                                break;
                            }
                        // Two passes with the same total logic. First, the counter at 200 +
                        // MAddress and its sum at 1201 + (MAddress - 1) * 2 update Current, Total
                        // and TotStart. Then the counter at 100 + MAddress and its sum at 1101 +
                        // (MAddress - 1) * 2, multiplied by Liter when set, update DFCurrent,
                        // DFTotal and DFTotStart. Either pass ends the case when its validation
                        // cannot continue.
                        case (byte)TemperaturePortType.WmzLiter:
                            {
                                WmzPortMfc p = (WmzPortMfc)port;
                                result = gPnPPort(port, out iValue, (ushort)MODBUS_EA_BASIS_VALUE2/*200*/, port.MAddress, port.Current, (ushort)1 /*lowword*/, false/*no overflow adjustment*/, true/*impulsport*/);
                                result = gPnPPort(port, out iHoursCounter, (ushort)MODBUS_EA_1_VALUE2_SUM/*1201*/, (ushort)((port.MAddress - 1) * 2), port.Current, (ushort)2/*hiword*/, false/*no overflow adjustment*/, true /*impulsport*/);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                if (!result.CanContinue)
                                {
                                    break;
                                }
                                // After a module-side reset, the module's sum is taken as the new
                                // total. Resetted is left set here and cleared only in the second
                                // pass, so both totals restart from the same read.
                                if (p.Resetted)
                                {
                                    iTotCounter = iHoursCounter;
                                    if (port.Trace) MsgMfc.SendTraceMessage(port, "TCounter reset resetted" + iTotCounter.ToString(), false);
                                }
                                else
                                {
                                    // Without a reset, the total grows by how far the module sum
                                    // moved since the last read. With Total 500, TotStart 120 and
                                    // sum 150 the result is 530. If the sum is below TotStart, the
                                    // whole sum is added, so 500 + 20 = 520. With no TotStart yet,
                                    // the sum is added to Total, or to 0.
                                    iTotCounter = 0;
                                    if (p.Total.Value.HasValue)
                                    {
                                        iTotCounter = p.Total.Value.Value;
                                    }
                                    // with overflow compensation (get current corrected overflow value)
                                    if (p.TotStart.Value.HasValue)
                                    {
                                        if (p.TotStart.Value.Value > iHoursCounter)
                                        { // should never happen unless manual adjustment or interface problem
                                            iTotCounter += (double)iHoursCounter;
                                            if (port.Trace) MsgMfc.SendTraceMessage(port, "TCounter reset totst>hrs " + iTotCounter.ToString() + " start=" + p.TotStart.Value.Value.ToString() + " hrs=" + iHoursCounter.ToString(), false);
                                        }
                                        else
                                        {
                                            iTotCounter += (double)(((double)iHoursCounter) - p.TotStart.Value.Value);
                                            if (port.Trace) MsgMfc.SendTraceMessage(port, "TCounter reset totst<=hrs " + iTotCounter.ToString() + " start=" + p.TotStart.Value.Value.ToString() + " hrs=" + iHoursCounter.ToString(), false);
                                        }

                                    }
                                    else
                                    { // at start of program without presetting totcounter
                                        iTotCounter += iHoursCounter;
                                        if (port.Trace) MsgMfc.SendTraceMessage(port, "TCounter reset with " + iTotCounter.ToString() + " hrs=" + iHoursCounter.ToString(), false);
                                    }

                                }
                                // TotStart always takes the latest module sum, so the next call
                                // adds only the difference.
                                p.Total.SetValueFromPin(iTotCounter, port.ReadBeforeWrite);
                                p.TotStart.SetValueFromPin(iHoursCounter, port.ReadBeforeWrite);
                                result = gPnPPort(port, out iValue, (ushort)MODBUS_EA_BASIS_VALUE1/*100*/, port.MAddress, port.Current, (ushort)1 /*lowword*/, false/*no overflow adjustment*/, true/*impulsport*/);
                                result = gPnPPort(port, out iHoursCounter, (ushort)MODBUS_EA_1_VALUE1_SUM/*1101*/, (ushort)((port.MAddress - 1) * 2), port.Current, (ushort)2/*hiword*/, false/*no overflow adjustment*/, true /*impulsport*/);
                                if (p.Liter.Value.HasValue)
                                {
                                    // Liter scales both the counter and the sum, e.g. 40 pulses
                                    // times 2.5 gives 100.
                                    iValue *= p.Liter.Value.Value;
                                    iHoursCounter *= p.Liter.Value.Value;
                                }
                                result = gPnPPort(p.DFCurrent, iValue, result, port.ReadBeforeWrite, null);
                                if (!result.CanContinue)
                                {
                                    break;
                                }
                                if (p.Resetted)
                                {
                                    // Resetted is cleared and Reset returned to Min, so the reset
                                    // request is not repeated on the next read.
                                    p.Resetted = false;
                                    iTotCounter = iHoursCounter;
                                    p.Reset.Value = p.Reset.Min;
                                    if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset resetted" + iTotCounter.ToString(), false);
                                }
                                else
                                {
                                    iTotCounter = 0;
                                    if (p.DFTotal.Value.HasValue)
                                    {
                                        iTotCounter = p.DFTotal.Value.Value;
                                    }
                                    // with overflow compensation (get current corrected overflow value)
                                    if (p.DFTotStart.Value.HasValue)
                                    {
                                        if (p.DFTotStart.Value.Value > iHoursCounter)
                                        { // should never happen unless manual adjustment or interface problem
                                            iTotCounter += (double)iHoursCounter;
                                            if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset totst>counter " + iTotCounter.ToString() + " start=" + p.DFTotStart.Value.Value.ToString() + " counter=" + iHoursCounter.ToString(), false);
                                        }
                                        else
                                        {
                                            iTotCounter += (double)(((double)iHoursCounter) - p.DFTotStart.Value.Value);
                                            if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset totst<=counter " + iTotCounter.ToString() + " start=" + p.DFTotStart.Value.Value.ToString() + " counter=" + iHoursCounter.ToString(), false);
                                        }

                                    }
                                    else
                                    { // at start of program without presetting totcounter
                                        iTotCounter += iHoursCounter;
                                        if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset with " + iTotCounter.ToString() + " hrs=" + iHoursCounter.ToString(), false);
                                    }

                                }
                                p.DFTotal.SetValueFromPin(iTotCounter, port.ReadBeforeWrite);
                                p.DFTotStart.SetValueFromPin(iHoursCounter, port.ReadBeforeWrite);
                                // Reset at Max sends 1 to 9100 + MAddress. The returned flag lets
                                // the next read restart both totals.
                                if (p.Reset.Value == p.Reset.Max)
                                {
                                    ushort addr = (ushort)(MODBUS_EA_ALL_RESET_SUM + port.MAddress);
                                    bool res = torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, addr, 1, port.Trace || Trace);
                                    p.Resetted = res;
                                }
                                break;
                            }
                        case (byte)TemperaturePortType.None:
                            {
                                // The InvalidPortType message is added only when the null reason
                                // changes, so repeated reads of a misconfigured port report it
                                // once.
                                if (port.Current.NullReason != NullReasons.ConfigError)
                                {
                                    result = new ResultInfo(SystemMessageId.InvalidPortType, new[] { TemperaturePortType.None.ToString() });
                                }
                                port.Current.SetValueFromPin(NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            }
                        default:
                            {
                                if (port.Current.NullReason != NullReasons.ConfigError)
                                {
                                    result = new ResultInfo(SystemMessageId.InvalidPortType, new[] { port.ConfigType.ToString() });
                                }
                                port.Current.SetValueFromPin(NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            }
                    }
                }
                else if (port.PortType == PortTypes.TemperatureCustom)
                {
                    // ret starts as ConversionError and is stored unchanged if
                    // ScaleList.ConvertLine returns no value.
                    DoubleN ret = NullReasons.ConversionError;
                    TemperaturePortCustomMfc p = (TemperaturePortCustomMfc)port;
                    result = gPnPPort(port, out iValue);
                    // A read that must stop nulls the value with CommunicationError at once,
                    // without the two-step null used by the shared validator.
                    if (result.MustStop)
                    {
                        port.Current.SetValueFromPin(NullReasons.CommunicationError, port.ReadBeforeWrite);
                        return result;
                    }
                    else
                    {
                        // The values -272 and -273 are compared after ConvertModbusValueToDoubleN
                        // and map to NoInputSensor and NoInputResult. Each message is added only
                        // when the null reason changes.
                        if (iValue == -272)
                        {
                            if (port.Current.NullReason != NullReasons.NoInputSensor)
                            {
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.SensorNotConnected, true));
                            }
                            port.Current.SetValueFromPin(NullReasons.NoInputSensor, port.ReadBeforeWrite);
                        }
                        else if (iValue == -273)
                        {
                            if (port.Current.NullReason != NullReasons.NoInputResult)
                            {
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.InputNotConnected, true));
                            }
                            port.Current.SetValueFromPin(NullReasons.NoInputResult, port.ReadBeforeWrite);
                        }
                        else if (p.ScaleList.Count > 1)
                        {
                            // At least two scale points are needed. The reading is multiplied by
                            // 10 before ConvertLine, which also gets the port's DecimalPlaces.
                            // Kalibri is then added, and the result is checked against Min and Max
                            // with no tolerance band.
                            iValue *= 10;
                            ret = p.ScaleList.ConvertLine(iValue, port.Current.DecimalPlaces);
                            if (ret.HasValue)
                            {
                                if (port.Trace) MsgMfc.SendTraceMessage(this, "getPort converted " + iValue.ToString() + " to " + ret);
                                DoubleN kalibri = p.Kalibri.Value;
                                if (kalibri != null)
                                {
                                    if (kalibri.HasValue)
                                    {
                                        ret += kalibri.Value;
                                    }
                                }
                                if (ret < port.Current.Min || ret > port.Current.Max)
                                {
                                    port.Current.SetValueFromPin(NullReasons.OutOfRange, port.ReadBeforeWrite);
                                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new[] { ret.ToString(), port.GetModulInfo() }, true));
                                }
                                else
                                {
                                    port.Current.SetValueFromPin(ret, port.ReadBeforeWrite);
                                }
                            }
                            else
                            {
                                if (port.Trace) MsgMfc.SendTraceMessage(this, $"getPort converted {iValue} to null");
                                port.Current.SetValueFromPin(ret, port.ReadBeforeWrite);
                            }
                        }
                        else
                        {
                            // With fewer than two scale points nothing can be converted, so the
                            // value is nulled with ConversionError.
                            port.Current.SetValueFromPin(NullReasons.ConversionError, port.ReadBeforeWrite);
                        }
                    }
                }
                else if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                {
                    switch (port.ConfigType)
                    {
                        case (byte)AnalogPortType.Voltage10V:
                            {
                                result = gPnPPort(port, out iValue);
                                // The module reports tenths of a volt, so 75 becomes 7.5. This
                                // case and Resistance2000 use the four-argument validator, which
                                // treats -1 as no output and has no tolerance band or Kalibri.
                                iValue /= 10;
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite);
                                break;
                            }
                        case (byte)AnalogPortType.Resistance3000:
                            {
                                result = gPnPPort(port, out iValue);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                break;
                            }
                        case (byte)AnalogPortType.Resistance2000:
                            {
                                result = gPnPPort(port, out iValue);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite);
                                break;
                            }
                        case (byte)AnalogPortType.Current20mA:
                            {
                                result = gPnPPort(port, out iValue);
                                // Tenths again, e.g. 123 becomes 12.3, but checked with the
                                // tolerant validator.
                                iValue /= 10;
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                break;
                            }
                        case (byte)AnalogPortType.Current10V:
                            {
                                result = gPnPPort(port, out iValue);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                break;
                            }
                        case (byte)AnalogPortType.DI:
                            {
                                result = gPnPPort(port, out iValue);
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                break;
                            }
                        case (byte)AnalogPortType.DI2:
                            {
                                // DI2 counts pulses like TemperaturePortType.Impuls, with the
                                // count at 100 + MAddress and the 32-bit sum at 1101 + (MAddress -
                                // 1) * 2. It keeps Total and TotStart with the same arithmetic as
                                // the Wmz totals.
                                result = gPnPPort(port, out iValue, (ushort)MODBUS_EA_BASIS_VALUE1/*100*/, port.MAddress, port.Current, (ushort)1 /*lowword*/, false/*no overflow adjustment*/, true/*impulsport*/);
                                result = gPnPPort(port, out iHoursCounter, (ushort)MODBUS_EA_1_VALUE1_SUM/*1101*/, (ushort)((port.MAddress - 1) * 2), port.Current, (ushort)2/*hiword*/, false/*no overflow adjustment*/, true /*impulsport*/);
                                AnalogPortMfc p = (AnalogPortMfc)port;
                                result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, null);
                                if (!result.CanContinue)
                                {
                                    break;
                                }
                                // A reset acknowledged on the previous read restarts Total from
                                // the module's sum and returns Reset to Min.
                                if (p.Resetted)
                                {
                                    p.Resetted = false;
                                    iTotCounter = iHoursCounter;
                                    p.Reset.Value = p.Reset.Min;
                                    if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset resetted" + iTotCounter.ToString(), false);
                                }
                                else
                                {
                                    iTotCounter = 0;
                                    if (p.Total.Value.HasValue)
                                    {
                                        iTotCounter = p.Total.Value.Value;
                                    }
                                    // with overflow compensation (get current corrected overflow value)
                                    if (p.TotStart.Value.HasValue)
                                    {
                                        if (p.TotStart.Value.Value > iHoursCounter)
                                        { // should never happen unless manual adjustment or interface problem
                                            iTotCounter += (double)iHoursCounter;
                                            if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset totst>hrs " + iTotCounter.ToString() + " start=" + p.TotStart.Value.Value.ToString() + " hrs=" + iHoursCounter.ToString(), false);
                                        }
                                        else
                                        {
                                            iTotCounter += (double)(((double)iHoursCounter) - p.TotStart.Value.Value);
                                            if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset totst<=hrs " + iTotCounter.ToString() + " start=" + p.TotStart.Value.Value.ToString() + " hrs=" + iHoursCounter.ToString(), false);
                                        }

                                    }
                                    else
                                    { // at start of program without presetting totcounter
                                        iTotCounter += iHoursCounter;
                                        if (port.Trace) MsgMfc.SendTraceMessage(port, "Counter reset with " + iTotCounter.ToString() + " hrs=" + iHoursCounter.ToString(), false);
                                    }

                                }
                                p.Total.SetValueFromPin(iTotCounter, port.ReadBeforeWrite);
                                p.TotStart.SetValueFromPin(iHoursCounter, port.ReadBeforeWrite);
                                // Reset at Max writes 1 to 9100 + MAddress, and the returned flag
                                // becomes Resetted for the next read.
                                if (p.Reset.Value == p.Reset.Max)
                                {
                                    ushort addr = (ushort)(MODBUS_EA_ALL_RESET_SUM + port.MAddress);
                                    bool res = torvonixRTU.TorvonixWriteRegisterDouble((byte)port.Modul.Address, addr, 1, port.Trace || Trace);
                                    p.Resetted = res;
                                }
                                break;
                            }
                        case (byte)AnalogPortType.None:
                            {
                                if (port.Current.NullReason != NullReasons.ConfigError)
                                {
                                    result = new ResultInfo(SystemMessageId.InvalidPortType, new[] { AnalogPortType.None.ToString() });
                                }
                                port.Current.SetValueFromPin(NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            }
                        default:
                            {
                                if (port.Current.NullReason != NullReasons.ConfigError)
                                {
                                    result = new ResultInfo(SystemMessageId.InvalidPortType, new[] { port.ConfigType.ToString() });
                                }
                                port.Current.SetValueFromPin(NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            }
                    }
                }
                else if (port.PortType == PortTypes.Mixing)
                {
                    // Each configured mixing type reads 100 + MAddress and applies the port's
                    // Kalibri offset through the tolerant validator. None and unknown types null
                    // the value with ConfigError.
                    MixingPortMfc p = (MixingPortMfc)port;
                    switch (port.ConfigType)
                    {
                        case (byte)MixingPortType.Temperature: { result = gPnPPort(port, out iValue); result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, p.Kalibri.Value); break; }
                        case (byte)MixingPortType.Temperature3000: { result = gPnPPort(port, out iValue); result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, p.Kalibri.Value); break; }
                        case (byte)MixingPortType.Temperature4_20000: { result = gPnPPort(port, out iValue); result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, p.Kalibri.Value); break; }
                        case (byte)MixingPortType.VoltageValve: { result = gPnPPort(port, out iValue); result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, p.Kalibri.Value); break; }
                        case (byte)MixingPortType.Current4_20mA: { result = gPnPPort(port, out iValue); result = gPnPPort(port.Current, iValue, result, port.ReadBeforeWrite, p.Kalibri.Value); break; }
                        case (byte)MixingPortType.None:
                            {
                                if (port.Current.NullReason != NullReasons.ConfigError)
                                {
                                    result = new ResultInfo(SystemMessageId.InvalidPortType, new[] { MixingPortType.None.ToString() });
                                }
                                port.Current.SetValueFromPin(NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            }
                        default:
                            {
                                if (port.Current.NullReason != NullReasons.ConfigError)
                                {
                                    result = new ResultInfo(SystemMessageId.InvalidPortType, new[] { port.ConfigType.ToString() });
                                }
                                port.Current.SetValueFromPin(NullReasons.ConfigError, port.ReadBeforeWrite);
                                break;
                            }
                    }
                }
                else if (port.PortType == PortTypes.PID010V)
                {
                    // PID010V reads its process value on every call, and Ventil (102) and
                    // Stroemung (106) on a cycle of ioNum. Starting at 0, successive calls read
                    // both, none, Ventil, Stroemung, Ventil, none. At 6 both are read again and
                    // the counter wraps to 0, so 1 is stored.
                    int iNumRefreshReg = ioNum;
                    PID010VPortMfc p = (PID010VPortMfc)port;
                    if (p.Trace) LogMfc.Debug("port=PID010V");
                    // Fixed addition 5, so register 105 whatever the port's MAddress.
                    result = gPnPPort(port, out  iValue, (ushort)MODBUS_EA_BASIS_VALUE1, (ushort)5); //ADC Check CIO-Bits
                    result = gPnPPort(p.Current, iValue, result, port.ReadBeforeWrite, null);
                    if (result.MustStop) return result;
                    if ((iNumRefreshReg % 2) == 0)
                    {
                        if (p.Trace) LogMfc.Debug("Check Ventil");
                        ResultInfo res2 = gPnPPort(port, out iValue, (ushort)MODBUS_EA_BASIS_VALUE1, (ushort)2, p.Ventil); //Ventil
                        res2 = gPnPPort(p.Ventil, iValue, res2, port.ReadBeforeWrite);
                        result = ResultInfo.Add(result, res2);
                        if (result.MustStop) return result;
                    }
                    if ((iNumRefreshReg % 3) == 0)
                    {
                        if (p.Trace) LogMfc.Debug("Check Flow");
                        ResultInfo res3 = gPnPPort(port, out iValue, (ushort)MODBUS_EA_BASIS_VALUE1, (ushort)6, p.Stroemung); //Strömung
                        res3 = gPnPPort(p.Stroemung, iValue, res3, port.ReadBeforeWrite, null);
                        result = ResultInfo.Add(result, res3);
                        if (result.MustStop) return result;
                        // Checked only inside the %3 branch, so the counter wraps at 6, a multiple
                        // of both 2 and 3.
                        if (iNumRefreshReg >= 6) iNumRefreshReg = 0;
                    }
                    iNumRefreshReg++;
                    ioNum = iNumRefreshReg;
                }
                else if (port.PortType == PortTypes.Relais || port.PortType == PortTypes.TimeRelais)
                {
                    result = gPnPPort(port, out iValue);
                    if (result.CanContinue)
                    {
                        // The module reports a relay as exactly 100 (on) or 0 (off). Anything else
                        // nulls the value as OutOfRange, with the message added only when the null
                        // reason changes.
                        if (iValue == 100)
                        {
                            port.Current.SetValueFromPin(port.Current.Max, port.ReadBeforeWrite);
                        }
                        else if (iValue == 0)
                        {
                            port.Current.SetValueFromPin(port.Current.Min, port.ReadBeforeWrite);
                        }
                        else
                        {
                            if (port.Current.NullReason != NullReasons.OutOfRange)
                            {
                                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new[] { iValue.ToString(), port.GetModulInfo() }, true));
                            }
                            port.Current.SetValueFromPin(NullReasons.OutOfRange, port.ReadBeforeWrite);
                        }
                    }
                    else
                    {
                        port.Current.SetValueFromPin(NullReasons.CommunicationError, port.ReadBeforeWrite);
                    }
                }
                else
                {
                    result = new ResultInfo(SystemMessageId.InvalidPortType, new[] { port.PortType.ToString() }, true);
                }
            }
            catch (Exception exc)
            {
                result = ResultInfo.Add(result, new ResultInfo(exc, new[] { "Modbus.GetPort" }));
            }
            if (port.Trace)
            {
                port.SendCurrentPortValueMessage(port.Current.Value.ToString());
            }
            return result;
        }

        /// <summary>
        /// Read helpers that all end in the eight-argument overload, which reads at delimiter +
        /// addition, by default 100 + MAddress. Each variant converts the reading against the
        /// port's Current connector, except the PortConnector variant, which converts against the
        /// connector it is given.
        /// </summary>
        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, out double value)
        {
            return gPnPPort(thisport, out value, (ushort)MODBUS_EA_BASIS_VALUE1);
        }

        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, out double value, ushort delimeter)
        {
            return gPnPPort(thisport, out value, delimeter, thisport.MAddress);
        }

        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, out double value, ushort delimeter, ushort addition)
        {
            return gPnPPort(thisport, out value, delimeter, addition, (ushort)1);
        }

        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, out double value, ushort delimeter, ushort addition, PortConnector outputConnector)
        {
            return gPnPPort(thisport, out value, delimeter, addition, outputConnector, (ushort)1, true, false);
        }

        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, out double value, ushort delimeter, ushort addition, ushort registerCount)
        {
            return gPnPPort(thisport, out value, delimeter, addition, thisport.Current, (ushort)1, true, false);
        }

        /// <summary>
        /// Performs the read. registerCount 2 selects DataTypes.Integer, 4 selects Integer64, and
        /// anything else a single Register. Impulse ports keep the raw value; others are converted
        /// by ConvertModbusValueToDoubleN, except the sentinels -32768 and -32767, which pass
        /// through so the validator can map them to null reasons. Any exception yields value 0 and
        /// a ComPortCommandError.
        /// </summary>
        private ResultInfo gPnPPort(BasicPortBaseMfc thisport, out double value, ushort delimeter, ushort addition, PortConnector outputConnector, ushort registerCount, bool addMaddr, bool impulsPort)
        {
            ResultInfo result = ResultInfo.OK;
            DoubleN iValue;
            ushort reg = (ushort)((delimeter) + addition);
            try
            {
                DataTypes dtype = DataTypes.Register;
                if (registerCount == 2)
                {
                    dtype = DataTypes.Integer;
                }
                else if (registerCount == 4)
                {
                    dtype = DataTypes.Integer64;
                }
                // throws exception on false response
                iValue = torvonixRTU.TorvonixReadDouble((byte)thisport.Modul.Address, reg, ReadFunctions.F3_Read_Holding_Registers, registerCount, thisport.Trace || Trace, dtype, true, ByteOrders.High_Reg_High_Byte);
                if (!impulsPort)
                {
                    if (iValue != -32768 && iValue != -32767)
                    {
                        iValue = ConvertModbusValueToDoubleN(iValue, outputConnector);
                    }
                }
                value = iValue.Value;
            }
            catch (Exception)
            {
                iValue = NullReasons.CommunicationError;
                value = 0;
            }
            // Only the CommunicationError null reason set in the catch produces the error result.
            if (iValue.NullReason == NullReasons.CommunicationError) // hw error
            {
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ComPortCommandError, new[] { " Module=" + thisport.Modul.Address + " undefined return value at register " + reg + " value=" + value.ToString() }));
            }
            return result;
        }

        /// <summary>
        /// Public helpers for direct register access. Each returns null or false when not
        /// connected, without touching the line. ReadRegister reads count holding registers
        /// starting at register.
        /// </summary>
        public DoubleN[] ReadRegister(byte address, ushort register, ushort count)
        {
            if (!IsConnected)
            {
                return null;
            }
            return torvonixRTU.TorvonixReadMultiDouble(address, ReadFunctions.F3_Read_Holding_Registers, register, count, true);
        }

        /// <summary>
        /// Reads two registers at register as one Integer.
        /// </summary>
        public DoubleN ReadInteger(byte address, ushort register)
        {
            if (!IsConnected)
            {
                return null;
            }
            return torvonixRTU.TorvonixReadDouble(address, register, ReadFunctions.F3_Read_Holding_Registers, 2, true, DataTypes.Integer, false, ByteOrders.High_Reg_High_Byte);
        }

        /// <summary>
        /// Writes one register with tracing on and returns the success flag.
        /// </summary>
        public bool WriteRegister(byte address, ushort register, ushort value)
        {
            if (!IsConnected)
            {
                return false;
            }
            return torvonixRTU.TorvonixWriteRegisterDouble(address, register, value, true);
        }

        /// <summary>
        /// Validator used for most readings. Sentinels become null reasons, Kalibri is added, and
        /// values slightly outside Min/Max are clamped. With Min 0, Max 100 and
        /// OutOfRangeToleranceUp 5, a reading of 103 is stored as 100, while 106 goes to OutOfRange
        /// and adds a message on every read. Nulling goes through gPort, so a single failed or
        /// out-of-band read keeps the old value.
        /// </summary>
        private ResultInfo gPnPPort(PortConnector finder, double iValue, ResultInfo result, bool ReadBeforeWrite, DoubleN kalibri)
        {
            if (result.MustStop)
            {
                gPort(finder, NullReasons.CommunicationError, ReadBeforeWrite);
                return result;
            }
            if (iValue == -32768)
            {
                if (finder.NullReason != NullReasons.NoInputSensor)
                {
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.SensorNotConnected, true));
                }
                gPort(finder, NullReasons.NoInputSensor, ReadBeforeWrite);
            }
            else if (iValue == -32767)
            {
                if (finder.NullReason != NullReasons.NoInputResult)
                {
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.InputNotConnected, true));
                }
                gPort(finder, NullReasons.NoInputResult, ReadBeforeWrite);
            }
            else
            {
                if (kalibri != null)
                {
                    if (kalibri.HasValue)
                    {
                        iValue += kalibri.Value;
                    }
                }
                if (iValue < finder.Min || iValue > finder.Max)
                {
                    if (iValue < finder.Min - finder.Port.OutOfRangeToleranceDown || iValue > finder.Max + finder.Port.OutOfRangeToleranceUp) // to large out of range go to errorstate
                    {
                        gPort(finder, NullReasons.OutOfRange, ReadBeforeWrite);
                        result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new[] { iValue.ToString(), finder.Port.GetModulInfo() }, true));
                    }
                    else if (iValue < finder.Min)
                    {
                        finder.SetNull = false;
                        iValue = finder.Min;
                        finder.SetValueFromPin(iValue, ReadBeforeWrite);
                    }
                    else if (iValue > finder.Max)
                    {
                        finder.SetNull = false;
                        iValue = finder.Max;
                        finder.SetValueFromPin(iValue, ReadBeforeWrite);
                    }
                }
                else
                {
                    finder.SetValueFromPin(iValue, ReadBeforeWrite);
                    finder.SetNull = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Two-step null. The first bad read only sets SetNull and keeps the last value; a second
        /// bad read in a row stores the null reason. Any accepted value clears SetNull again, so
        /// one isolated error never nulls the port.
        /// </summary>
        private static void gPort(PortConnector finder, NullReasons value, bool ReadBeforeWrite)
        {
            if (finder.SetNull)
            {
                finder.SetValueFromPin(value, ReadBeforeWrite);
            }
            else
            {
                finder.SetNull = true;
            }
        }

        /// <summary>
        /// Stricter validator without Kalibri or tolerance. A failed read nulls with
        /// CommunicationError at once, -1 means no output result, and any value outside Min/Max is
        /// nulled as OutOfRange with a message.
        /// </summary>
        private ResultInfo gPnPPort(PortConnector finder, double iValue, ResultInfo result, bool ReadBeforeWrite)
        {
            if (result.MustStop)
            {
                finder.SetValueFromPin(NullReasons.CommunicationError, ReadBeforeWrite);
                return result;
            }

            if (iValue == -1)
            {
                if (finder.NullReason != NullReasons.NoOutputResult)
                {
                    result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.OutputNotConnected, true));
                }
                finder.SetValueFromPin(NullReasons.NoOutputResult, ReadBeforeWrite);

            }
            else if (iValue < finder.Min || iValue > finder.Max)
            {
                finder.SetValueFromPin(NullReasons.OutOfRange, ReadBeforeWrite);
                result = ResultInfo.Add(result, new ResultInfo(SystemMessageId.ValueOutOfRange, new[] { iValue.ToString(), finder.Port.GetModulInfo() }, true));
            }
            else
            {
                finder.SetValueFromPin(iValue, ReadBeforeWrite);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Maps a port type and config enum to the module's config code. It returns 0 for
        /// combinations not listed, which SetPortConfig treats as not configurable. The values must
        /// mirror the decoding switches in GetPortConfig, and the codes 36 and 37 appear under
        /// different enum names for Analog and temperature ports.
        /// </summary>
        private int getPITgWmzPortConfig(PortTypes portType, byte iPortConfig)
        {
            if (portType == PortTypes.Analog || portType == PortTypes.FastDI)
            {
                switch (iPortConfig)
                {
                    case (byte)AnalogPortType.Voltage10V: { return 32; }
                    case (byte)AnalogPortType.Current20mA: { return 112; }
                    case (byte)AnalogPortType.Current10V: { return 128; }
                    case (byte)AnalogPortType.Resistance2000: { return 145; }
                    case (byte)AnalogPortType.Resistance3000: { return 144; }
                    case (byte)AnalogPortType.DI2: { return 37; }
                    case (byte)AnalogPortType.DI: { return 36; }
                }
            }
            else if (portType == PortTypes.Temperature || portType == PortTypes.TemperatureCustom || portType == PortTypes.Impuls || portType == PortTypes.Wmz || portType == PortTypes.Mixing)
            {
                switch (iPortConfig)
                {
                    case (byte)TemperaturePortType.WmzLiter: { return 40; }
                    case (byte)TemperaturePortType.Impuls: { return 37; }
                    case (byte)TemperaturePortType.Resistance: { return 34; }
                    case (byte)TemperaturePortType.Temperatur3000R: { return 33; }
                    case (byte)TemperaturePortType.DI: { return 35; }
                    case (byte)TemperaturePortType.Custom: { return 36; }
                    case (byte)TemperaturePortType.Current4_20000R: { return 39; }
                }
            }
            else if (portType == PortTypes.PID010V)
            {
                // PID010V always maps to 15.
                return 15;
            }
            return 0;
        }
    }
}
