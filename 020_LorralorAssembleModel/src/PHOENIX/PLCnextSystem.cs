/*
 * Maps the modules of an assembly onto PLC process-data contexts and moves port values between
 * those contexts and the model. InitializeAndLoad must run first: under the shared lock it clears
 * both static dictionaries and generates files for each module through XmlModule. InitializeModul
 * then builds one or more ArpPlcIoContext objects for each module or port and files them under an
 * integer key made from the module address, port address and connector ID. GetPortValue reads from
 * plcOutDict into a connector, and SetPortValue writes a connector value into a context from
 * plcInpDict. Module inputs therefore land in the first dictionary and module outputs in the
 * second, with serial ports in both. All state is static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.PHOENIX
{
    public class PLCnextSystem
    {
        /// <summary>
        /// Lock object passed to MonitorExt. InitializeAndLoad and InitializeModul hold it for
        /// their whole body; the value read and write paths below do not take it.
        /// </summary>
        private static TraceLockObject ipcEngineWork = new TraceLockObject("IPCEngine.GetPortValue");
        /// <summary>
        /// Contexts that GetPortValue reads from, keyed by GetPortHashMfc. It is filled with what a
        /// module delivers: digital and analog inputs, temperatures, the counter and serial
        /// responses.
        /// </summary>
        private static Dictionary<int, ArpPlcIoContext> plcOutDict = new Dictionary<int, ArpPlcIoContext>();
        /// <summary>
        /// Contexts that SetPortValue writes to, under the same key scheme. It is filled with
        /// digital outputs, relays, analog outputs and serial requests. A serial port has an entry
        /// under the same key in both dictionaries.
        /// </summary>
        private static Dictionary<int, ArpPlcIoContext> plcInpDict = new Dictionary<int, ArpPlcIoContext>();
        /// <summary>
        /// Backing field of Trace. When it is true, InitializeModul and SetPortValue log regardless
        /// of the per-port Trace flag.
        /// </summary>
        private static bool trace;
        /// <summary>
        /// Zero pointer handed to every ArpPlcIoContext constructor call in this class for its
        /// pointer arguments.
        /// </summary>
        private static readonly IntPtr ZERO = new IntPtr(0);
        private static byte[] conf = new byte[255];
    
        /// <summary>
        /// Runs once before any static member is used, so the application name is set before
        /// InitializeAndLoad calls XmlModule.CreateTicFiles.
        /// </summary>
        static PLCnextSystem()
        {
            XmlModule.SetApplicationName("PLCnext");
        }      

        public PLCnextSystem()
        {
            
        }

        public static bool Trace { get { return trace; } set { trace = value; } }

        /// <summary>
        /// Must run before InitializeModul, because it empties both dictionaries: contexts created
        /// earlier are dropped and their keys can be added again. Each module gets a device name
        /// and a hardware number. It is then passed to CreateTicFiles with its 1-based position and
        /// the total module count, so the third of five modules is passed as 3 and 5.
        /// </summary>
        public static void InitializeAndLoad(AnyModulMfc[] myModules)
        {
            // Held until the finally block so InitializeModul cannot add to the dictionaries while
            // they are being cleared and rebuilt.
            MonitorExt.Enter(ipcEngineWork);
            try
            {
                LogMfc.Trace2Debug = true;
                LogMfc.Debug("------ X - - InitializeAndLoad - - X ------");
                // Clearing here is what lets InitializeModul use Dictionary.Add, which throws on a
                // key that is already present.
                plcOutDict.Clear();
                plcInpDict.Clear();
                // Exceptions from the loop, including the one thrown for a failed CreateTicFiles,
                // are logged by type in the handlers below and not rethrown. The method therefore
                // returns normally even when the loop stopped early.
                try
                {
                    for (int index = 0; index < myModules.Length; index++)
                    {
                        AnyModulMfc modul = myModules[index];
                        string deviceName = PhoenixDeviceNames.GetDeviceNameMfc(modul, Trace);
                        int hwId = ConstMfc.GetPhoenixNumber(modul.ModulType);
                        LogMfc.Debug(index + " " + hwId.ToString() + " " + modul.PortListMfc.Values.Length.ToString() + " " + deviceName);
                        // A false result is turned into an exception, so the loop stops at the
                        // first module whose files cannot be created and later modules are not
                        // processed.
                        if (!XmlModule.CreateTicFiles(modul.Address, index + 1, hwId, myModules.Length, deviceName.ToString(), out string errorMessage))
                        {
                            throw new InvalidOperationException("CreateTicFiles" + errorMessage);
                        }
                    }
                }
                catch(ApplicationException ax)
                {
                    LogMfc.DebugExc("ApplicationException", ax);
                }
                catch(ArgumentNullException ax)
                {
                    LogMfc.DebugExc("ArgumentNullException", ax);
                }
                catch(InvalidOperationException ix)
                {
                    LogMfc.DebugExc("InvalidOperationException", ix);
                }
                catch (Exception x)
                {
                    LogMfc.DebugExc("Exception", x);
                }
            }
            finally
            {
                MonitorExt.Exit(ipcEngineWork);
            }
        }

        /// <summary>
        /// Constant results: IsRunning is false, and Stop, Start and Restart return true. None of
        /// them touches the dictionaries.
        /// </summary>
        public bool IsRunning
        {
            get {
                return false;
            }
        }

        public bool Stop()
        {
            return true;
        }

        public bool Start()
        {
            return true;
        }

        public bool Restart()
        {
            return true;
        }

        /// <summary>
        /// Key for one connector of one port. The module address sits in bits 16 and up, the port
        /// address in bits 8 to 15, and the connector ID is added in the low byte. Example: module
        /// address 3, MAddress 2 and ConID 1 give 196608 + 512 + 1 = 197121. The port must be a
        /// BasicPortBaseMfc, or the cast throws.
        /// </summary>
        private static int GetPortHashMfc(PortConnector port)
        {
            return ((int)((BasicPortBaseMfc)port.Port).Modul.Address << 16) + (port.Port.MAddress << 8) + port.ConID;
        }

        /// <summary>
        /// Module-level key used by DI16 and FDI32, where one context covers the whole module. It
        /// is the address in the high bits with 255 in the low byte, so address 3 gives 196608 |
        /// 255 = 196863.
        /// </summary>
        private static int GetPortHashMfc(AnyModulMfc modul)
        {
            return (int)modul.Address << 16 | 255;
        }

        /// <summary>
        /// Creates a context with explicit input and output ranges. For PLC_PD_NONE only the name
        /// and the output range reach the constructor, and byteLen, bitLen and the input range are
        /// not used. Any other type passes all values on. Every call returns a new context.
        /// </summary>
        private static ArpPlcIoContext CreateNewIoContext(string name, ArpPlcDataTypes dataType, int byteLen, int bitLen, double inpMin, double inpMax, double outMin, double outMax)
        {
            ArpPlcIoContext ioCtx = null;
            if (ioCtx == null) // not yet instantiated
            {
                LogMfc.Debug("CreateIoContext for " + name + " " + dataType.ToString() + " " + byteLen.ToString() + " instantiated.");
                if (dataType == ArpPlcDataTypes.PLC_PD_NONE)
                {
                    ioCtx = new ArpPlcIoContext(name, ZERO, ZERO, ZERO, outMin, outMax);
                }
                else
                {
                    ioCtx = new ArpPlcIoContext(name, ZERO, ZERO, dataType, byteLen, bitLen,
                                                        inpMin, inpMax, outMin, outMax);
                }
            }
            return ioCtx;
        }

        /// <summary>
        /// Overload for bit and octet-string data with a signed flag. PLC_PD_NONE yields a context
        /// with the fixed range 0 to 100 and ignores the lengths and the flag. For other types the
        /// constructor receives bitLen before byteLen, so a call with (0, 20, true) reaches it as
        /// 20 then 0.
        /// </summary>
        private static ArpPlcIoContext CreateNewIoContext(string name, ArpPlcDataTypes dataType, int byteLen, int bitLen, bool isSigned)
        {
            ArpPlcIoContext ioCtx = null;
            if (ioCtx == null) // not yet instantiated
            {
                LogMfc.Debug("CreateIoContext for " + name + " " + dataType.ToString() + " " + byteLen.ToString() + " instantiated.");
                if (dataType == ArpPlcDataTypes.PLC_PD_NONE)
                {
                    ioCtx = new ArpPlcIoContext(name, ZERO, ZERO, ZERO, 0, 100);
                }
                else
                {
                    ioCtx = new ArpPlcIoContext(name, ZERO, ZERO, dataType, bitLen, byteLen, isSigned);
                 
                }
            }
            return ioCtx;
        }

        /// <summary>
        /// Builds the contexts for one module and stores them by key; it must follow
        /// InitializeAndLoad. DI16 and FDI32 get a single module-level context and return before
        /// the port loop. All other types walk the port list and create contexts per port according
        /// to module type, port address and ConfigType. Ports outside the handled address range are
        /// skipped, and ConfigTypes without a mapping are only logged. An exception from parsing or
        /// from Add leaves the method after finally releases the lock.
        /// </summary>
        public static void InitializeModul(AnyModulMfc modul)
        {
            MonitorExt.Enter2(ipcEngineWork, modul);
            try
            {
                if (trace)
                {
                    LogMfc.Debug("----- InitializeModul ModulTypes." + (ModulTypes)modul.ModulType);
                }
                // Prefix of every context name. Module address 3 gives "3_", so port 2 of an AI8
                // module becomes "3_AXL_AI8_2".
                string rSAbbr = modul.Address.ToString() + "_";
                switch ((ModulTypes)modul.ModulType)
                {
                    case ModulTypes.PhoenixAXLSEDI161:
                        string modulDI16Name = rSAbbr + "AXL_DI16";
                        // Keyed by module, not port; GetPortValue computes the same key for these
                        // two types. No ContainsKey check precedes this Add, so a second call for
                        // the same module without InitializeAndLoad in between makes it throw.
                        int hash = GetPortHashMfc(modul);
                        ArpPlcIoContext plcIoModulDI16 = CreateNewIoContext(modulDI16Name, ArpPlcDataTypes.PLC_PD_STRUCTURE_DI, 1, 0, 0, 1, 0, 100);
                        plcOutDict.Add(hash, plcIoModulDI16);
                        // Uses return rather than break because these modules have no per-port
                        // contexts.
                        return;
                    case ModulTypes.PhoenixAXLFDI32:
                        string modulFDI32Name = rSAbbr + "AXL_FDI32";
                        int hash2 = GetPortHashMfc(modul);
                        ArpPlcIoContext plcIoModulFDI32 = CreateNewIoContext(modulFDI32Name, ArpPlcDataTypes.PLC_PD_STRUCTURE_DI32, 1, 0, 0, 1, 0, 100);
                        plcOutDict.Add(hash2, plcIoModulFDI32);
                        return;
                }
                for (int i = 0; i < modul.PortListMfc.Values.Length; i++)
                {
                    BasicPortBaseMfc port = (BasicPortBaseMfc)modul.PortListMfc.Values[i];
                    // Key of the port's current connector, the same key GetPortValue and
                    // SetPortValue compute.
                    var hash = GetPortHashMfc(port.Current);
                    // The check covers both dictionaries. On a hit the method returns, so the
                    // remaining ports of this module are not processed either.
                    if (plcOutDict.ContainsKey(hash) || plcInpDict.ContainsKey(hash))
                    {
                        // Bei IGN-Port ist ConnectorID benutzt und deshalb hash doppelt
                        return;
                    }
                    if (trace || port.Trace) LogMfc.Debug("IPCEngine.InitializeModul hash: " + hash.ToString());
                    switch ((ModulTypes)modul.ModulType)
                    {
                        case ModulTypes.PhoenixAXLSESCA:
                            break;
                        case ModulTypes.PhoenixAXLFAI2AO2:
                            // Ports 1 and 2 are analog inputs named by their port address. Ports 3
                            // and 4 are outputs renumbered to 1 and 2 by subtracting 2, so port 4
                            // becomes "AXL_AO2_2".
                            if (port.MAddress < 3)
                            {
                                string modulAb234 = rSAbbr + "AXL_AI2_" + port.MAddress.ToString();
                                // ConfigType 1 and 3 select between two pairs of input and output
                                // ranges. Any other value is only logged and no context is
                                // created, so reads of that port hit the not-found branch in
                                // GetPortValue.
                                if (port.ConfigType == 1)
                                {
                                    ArpPlcIoContext plcIoModul = CreateNewIoContext(modulAb234, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 32512, 0, 10.837);
                                    plcIoModul.Check8000 = true;
                                    plcOutDict.Add(hash, plcIoModul);
                                    if (trace || port.Trace) LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " " + modulAb234 + ".V");
                                }
                                else if (port.ConfigType == 3)
                                {
                                    ArpPlcIoContext plcIoModul = CreateNewIoContext(modulAb234, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 32512, 4, 21.3397);
                                    plcIoModul.Check8000 = true;
                                    plcOutDict.Add(hash, plcIoModul);
                                    if (trace || port.Trace) LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " " + modulAb234 + ".I");
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            else if (port.MAddress < 5)
                            {
                                string modul234 = rSAbbr + "AXL_AO2_" + (port.MAddress - 2).ToString();
                                // Outputs go to plcInpDict so SetPortValue finds them. ConfigType
                                // 2 and 8 differ in bit length and ranges, and unlike the inputs
                                // these contexts do not get Check8000 set.
                                if (port.ConfigType == 2)
                                {
                                    ArpPlcIoContext plcIoModul = CreateNewIoContext(modul234, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 0, 0, 32512, 0, 10.837);
                                    plcInpDict.Add(hash, plcIoModul);
                                    if (trace || port.Trace) LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " " + modul234 + ".V");
                                }
                                else if (port.ConfigType == 8)
                                {
                                    ArpPlcIoContext plcIoModul = CreateNewIoContext(modul234, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 32512, 4, 21.3397);
                                    plcInpDict.Add(hash, plcIoModul);
                                    if (trace || port.Trace) LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " " + modul234 + ".I");
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            break;
                        case ModulTypes.PhoenixAXLFAI8:
                            string modulAB8_ = rSAbbr + "AXL_AI8_" + port.MAddress.ToString();
                            if (port.ConfigType == 1)
                            {
                                ArpPlcIoContext plcIoModul = CreateNewIoContext(modulAB8_, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 32512, 0, 10.837);
                                plcIoModul.Check8000 = true;
                                plcOutDict.Add(hash, plcIoModul);
                                if (trace || port.Trace) LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " " + modulAB8_ + ".V");
                            }
                            else if (port.ConfigType == 3)
                            {
                                ArpPlcIoContext plcIoModul = CreateNewIoContext(modulAB8_, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 32512, 4, 21.3397);
                                plcIoModul.Check8000 = true;
                                plcOutDict.Add(hash, plcIoModul);
                                if (trace || port.Trace) LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " " + modulAB8_ + ".I");
                            }
                            else
                            {
                                LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                            }
                            break;
                        case ModulTypes.PhoenixAXLFDI8DO81:
                        case ModulTypes.PhoenixAXLFDI8DO83:
                            // Ports 1 to 8 are inputs indexed from 0 (port 1 becomes
                            // "AXL_F_DI8_0") and stored for reading. Ports 9 to 16 are outputs,
                            // also indexed from 0 (port 9 becomes "AXL_F_DO8_0"), and stored for
                            // writing. Higher port addresses get no context.
                            if (port.MAddress < 9)
                            {
                                string modulF879 = rSAbbr + "AXL_F_DI8_" + (port.MAddress - 1).ToString();
                                // PLC_PD_NONE selects the overload branch with the fixed 0 to 100
                                // range, so the lengths given here are not used.
                                ArpPlcIoContext plcIoModul = CreateNewIoContext(modulF879, ArpPlcDataTypes.PLC_PD_NONE, 0, 1, false);
                                plcOutDict.Add(hash, plcIoModul);
                            }
                            else if (port.MAddress < 17)
                            {
                                string modulF17 = rSAbbr + "AXL_F_DO8_" + (port.MAddress - 9).ToString();
                                ArpPlcIoContext plcIoModul = CreateNewIoContext(modulF17, ArpPlcDataTypes.PLC_PD_NONE, 0, 1, false);
                                plcInpDict.Add(hash, plcIoModul);
                            }
                            break;
                        case ModulTypes.PhoenixAXLFRTD81F:
                            // ConfigType 6 uses input range 0 to 50000 and output range 0 to 5000.
                            // Any other value uses -2000 to 8500 and -200 to 850. Both variants
                            // set Check8000 and are stored for reading only.
                            if (port.MAddress < 9) // Ports 1..8
                            {
                                string modulF8_819 = rSAbbr + "AXL_TEMP_" + port.MAddress.ToString();
                                ArpPlcIoContext plcIoModul = null;
                                if (port.ConfigType == 6)
                                {
                                    plcIoModul = CreateNewIoContext(modulF8_819, ArpPlcDataTypes.PLC_PD_STRUCTURE_RTDX, 1, 1, 0, 50000, 0, 5000);
                                }
                                else
                                {
                                    plcIoModul = CreateNewIoContext(modulF8_819, ArpPlcDataTypes.PLC_PD_STRUCTURE_RTDX, 1, 1, -2000, 8500, -200, 850);
                                }
                                plcIoModul.Check8000 = true;
                                plcOutDict.Add(hash, plcIoModul);
                            }
                            break;
                        case ModulTypes.PhoenixAXLFRTD41H:
                            // Same mapping as the eight-channel variant, limited to four ports and
                            // with a different name stem.
                            if (port.MAddress < 5) // Ports 1..4
                            {
                                string modulH_821 = rSAbbr + "AXL_TEMP_H_" + port.MAddress.ToString();
                                ArpPlcIoContext plcIoModul = null;
                                if (port.ConfigType == 6)
                                {
                                    plcIoModul = CreateNewIoContext(modulH_821, ArpPlcDataTypes.PLC_PD_STRUCTURE_RTDX, 1, 1, 0, 50000, 0, 5000);
                                }
                                else
                                {
                                    plcIoModul = CreateNewIoContext(modulH_821, ArpPlcDataTypes.PLC_PD_STRUCTURE_RTDX, 1, 1, -2000, 8500, -200, 850);
                                }
                                plcIoModul.Check8000 = true;
                                plcOutDict.Add(hash, plcIoModul);
                            }
                            break;
                        // Only ConfigType 3 is mapped for this four-channel module, with input
                        // range 0 to 17339 and output range 4 to 21.339.
                        case ModulTypes.PhoenixAXLSEAI4I420:
                            if (port.MAddress < 5) // Ports 1..4
                            {
                                string modulSE4I = rSAbbr + "AXL_AI4_" + port.MAddress.ToString();
                                if (port.ConfigType == 3)
                                {
                                    ArpPlcIoContext plcIoModulSE4I = CreateNewIoContext(modulSE4I, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 17339, 4, 21.339);
                                    plcIoModulSE4I.Check8000 = true;
                                    plcOutDict.Add(hash, plcIoModulSE4I);
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            break;
                        // Same shape as the previous case, but only ConfigType 1 is mapped, with
                        // input range 0 to 10837 and output range 0 to 10.837.
                        case ModulTypes.PhoenixAXLSEAI4U010:
                            if (port.MAddress < 5) // Ports 1..4
                            {
                                string modulSE4U = rSAbbr + "AXL_AI4_" + port.MAddress.ToString();
                                if (port.ConfigType == 1)
                                {
                                    ArpPlcIoContext plcIoModulSE4U = CreateNewIoContext(modulSE4U, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 10837, 0, 10.837);
                                    plcIoModulSE4U.Check8000 = true;
                                    plcOutDict.Add(hash, plcIoModulSE4U);
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            break;
                        // Only ConfigType 56 creates a context. The name is built inside that
                        // branch because other ConfigTypes only log.
                        case ModulTypes.PhoenixAXLSERTD4PT100:
                            if (port.MAddress < 5) // Ports 1..4
                            {
                                if (port.ConfigType == 56)
                                {
                                    string modulRTD4PT100 = rSAbbr + "AXL_RTD4_PT100_" + port.MAddress.ToString();
                                    ArpPlcIoContext plcIoModulRTD4PT100 = CreateNewIoContext(modulRTD4PT100, ArpPlcDataTypes.PLC_PD_STRUCTURE_RTDX, 1, 1, -2000, 8500, -200, 850);
                                    plcIoModulRTD4PT100.Check8000 = true;
                                    plcOutDict.Add(hash, plcIoModulRTD4PT100);
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            break;
                        // Same ranges as the PT100 variant, but here ConfigType 2 is the one
                        // mapped.
                        case ModulTypes.PhoenixAXLSERTD4PT1000:
                            if (port.MAddress < 5) // Ports 1..4
                            {
                                if (port.ConfigType == 2)
                                {
                                    string modulRTD4PT1000 = rSAbbr + "AXL_RTD4_PT1000_" + port.MAddress.ToString();
                                    ArpPlcIoContext plcIoModulRTD4PT1000 = CreateNewIoContext(modulRTD4PT1000, ArpPlcDataTypes.PLC_PD_STRUCTURE_RTDX, 1, 1, -2000, 8500, -200, 850);
                                    plcIoModulRTD4PT1000.Check8000 = true;
                                    plcOutDict.Add(hash, plcIoModulRTD4PT1000);
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            break;
                        // For ConfigType 2 two contexts are created. The write context is stored
                        // in plcInpDict; the second one is reachable only through its Inp
                        // property, not from either dictionary.
                        case ModulTypes.PhoenixAXLSEAO4U010:
                            if (port.MAddress < 5) // Ports 1..4
                            {
                                if (port.ConfigType == 2)
                                {
                                    string modulSE4UI = rSAbbr + "AXL_AI4UI_" + port.MAddress.ToString();
                                    ArpPlcIoContext plcIoModulSE4UIout = CreateNewIoContext(modulSE4UI, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 10837, 0, 10.837);
                                    plcIoModulSE4UIout.Check8000 = true;
                                    string modulSE4UInp = rSAbbr + "AXL_AO4U_" + port.MAddress.ToString();
                                    ArpPlcIoContext plcIoModulSE4UIinp = CreateNewIoContext(modulSE4UInp, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 10837, 0, 10.837);
                                    plcIoModulSE4UIinp.Inp = plcIoModulSE4UIout;
                                    plcInpDict.Add(hash, plcIoModulSE4UIinp);
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            break;
                        // Same two-context pattern as the previous output module, with ConfigType
                        // 8 and the 0 to 17339 and 4 to 21.339 ranges.
                        case ModulTypes.PhoenixAXLSEAO4I420:
                            if (port.MAddress < 5) // Ports 1..4
                            {
                                if (port.ConfigType == 8)
                                {
                                    string modulSE4II = rSAbbr + "AXL_AI4I_" + port.MAddress.ToString();
                                    ArpPlcIoContext plcIoModulSE4Iout = CreateNewIoContext(modulSE4II, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 17339, 4, 21.339);
                                    plcIoModulSE4Iout.Check8000 = true;
                                    string modulSE4Inp = rSAbbr + "AXL_AO4I_" + port.MAddress.ToString();
                                    ArpPlcIoContext plcIoModulSE4Iinp = CreateNewIoContext(modulSE4Inp, ArpPlcDataTypes.PLC_PD_STRUCTURE_AI, 1, 3, 0, 17339, 4, 21.339);
                                    plcIoModulSE4Iinp.Inp = plcIoModulSE4Iout;
                                    plcInpDict.Add(hash, plcIoModulSE4Iinp);
                                }
                                else
                                {
                                    LogMfc.Debug("IPCEngine.InitializeModul portIndex: " + i + " IO-Link: " + rSAbbr + ":" + port.ConfigType.ToString());
                                }
                            }
                            break;
                        // Ports 1 to 16 become write-only bit contexts named by their port
                        // address.
                        case ModulTypes.PhoenixAXLSEDO161:
                            if (port.MAddress < 17)
                            {
                                string modulSE16 = rSAbbr + "AXL_DO16_" + port.MAddress.ToString();
                                ArpPlcIoContext plcIoModulSE16 = CreateNewIoContext(modulSE16, ArpPlcDataTypes.PLC_PD_NONE, 0, 1, false);
                                plcInpDict.Add(hash, plcIoModulSE16);
                            }
                            break;
                        // Both relay variants map ports 1 and 2 to write-only bit contexts.
                        case ModulTypes.PhoenixAXLSEDOR2W230:
                        case ModulTypes.PhoenixAXLSEDOR2W230EA:
                            if (port.MAddress < 3)
                            {
                                string modul230 = rSAbbr + "AXL_DOR2W230_" + port.MAddress.ToString();
                                ArpPlcIoContext plcIoModul230Relay = CreateNewIoContext(modul230, ArpPlcDataTypes.PLC_PD_NONE, 0, 1, false);
                                plcInpDict.Add(hash, plcIoModul230Relay);
                            }
                            break;
                        // No port-address or ConfigType filter applies here, so every port with a
                        // new key gets a counter context. The reset contexts hang off the counter
                        // as a chain (counter.Reset, then Reset.Reset) and are not stored in the
                        // dictionaries themselves. With address 3 the names are "3__CounterValue",
                        // "3__Reset" and "3__Reset.Q", because rSAbbr already ends with an
                        // underscore.
                        case ModulTypes.PhoenixAXLSECNT1:
                            ArpPlcIoContext plcIoModulSessionCounter = CreateNewIoContext(rSAbbr + "_CounterValue", ArpPlcDataTypes.PLC_PD_STRUCTURE_CTU, 0, 1, false);
                            string addResetC = rSAbbr + "_Reset";
                            plcIoModulSessionCounter.Reset = CreateNewIoContext(addResetC, ArpPlcDataTypes.PLC_PD_NONE, 0, 1, false);
                            string addResetQ = rSAbbr + "_Reset.Q";
                            plcIoModulSessionCounter.Reset.Reset = CreateNewIoContext(addResetQ, ArpPlcDataTypes.PLC_PD_NONE, 0, 1, false);
                            plcOutDict.Add(hash, plcIoModulSessionCounter);
                            break;
                        case ModulTypes.PhoenixAXLFMAMBUS:
                            // Only the MBus port of the module gets contexts; other ports of this
                            // module create nothing.
                            if (port is MBusPortMfc)
                            {
                                // The speed setting is read as a string that defaults to "9600".
                                // Timeouts scale by 38400 divided by the speed, so 9600 gives a
                                // factor of 4 and 38400 a factor of 1. A setting that is not a
                                // number makes Double.Parse throw.
                                string serialSpeedS = (modul.Settings.ContainsKey(CustomSettingsType.MODBUS_SERIAL_SPEED)) ? (string)modul.Settings[CustomSettingsType.MODBUS_SERIAL_SPEED] : "9600";
                                double serialSpeed = Double.Parse(serialSpeedS);
                                double timeoutScale = (double)38400 / (double)serialSpeed;

                                ArpPlcIoContext plcInpMBus = CreateNewIoContext(rSAbbr + "MBus.Request.DataIn", ArpPlcDataTypes.PLC_PD_OCTET_STRING, 0, 20, true);
                                int Timeoutrese = 28; //sollte kleiner als Timeoutres sein 240610
                                // An explicit setting replaces the scaled default. Without one,
                                // the request timeout at 9600 becomes (int)(28 * 4) = 112.
                                if (modul.Settings.ContainsKey(CustomSettingsType.CommunicationPLC_Port_Timeoutrese))
                                    plcInpMBus.Timeout = Convert.ToInt32(modul.Settings[CustomSettingsType.CommunicationPLC_Port_Timeoutrese]);
                                else
                                    plcInpMBus.Timeout = (int)(Timeoutrese * timeoutScale);

                                ArpPlcIoContext plcOutMBus = CreateNewIoContext(rSAbbr + "MBus.Response.DataOut", ArpPlcDataTypes.PLC_PD_OCTET_STRING, 0, 20, true);
                                int Timeoutres = 40;
                                // The response default is 40 scaled in the same way: 160 at 9600,
                                // or 20 at 76800.
                                if (modul.Settings.ContainsKey(CustomSettingsType.CommunicationPLC_Port_Timeoutres))
                                    plcOutMBus.Timeout = Convert.ToInt32(modul.Settings[CustomSettingsType.CommunicationPLC_Port_Timeoutres]);
                                else
                                    plcOutMBus.Timeout = (int)(Timeoutres * timeoutScale);
                               
                                // The two contexts reference each other and are stored under the
                                // same key in both dictionaries. GetPortValue therefore reads the
                                // response context, and SetPortValue finds the request context.
                                plcInpMBus.Inp = plcOutMBus;
                                plcOutMBus.Out = plcInpMBus;
                                plcInpDict.Add(hash, plcInpMBus);
                                plcOutDict.Add(hash, plcOutMBus);
                                LogMfc.Debug("IPCEngine.InitializeModul MBus " + $"Timeoutres: {plcOutMBus.Timeout}  Timeoutrese: {plcInpMBus.Timeout}");
                            }
                            break;
                        case ModulTypes.PhoenixAXLSERS485:
                        case ModulTypes.PhoenixAXLFRSUNI:
                            // Same request and response pair and timeout scaling as the MBus case,
                            // created only for the ModbusPortMfc port of these serial modules.
                            if (port is ModbusPortMfc)
                            {
                                string serialSpeedS = (modul.Settings.ContainsKey(CustomSettingsType.MODBUS_SERIAL_SPEED)) ? (string)modul.Settings[CustomSettingsType.MODBUS_SERIAL_SPEED] : "9600";
                                double serialSpeed = Double.Parse(serialSpeedS);
                                double timeoutScale = (double)38400 / (double)serialSpeed;

                                ArpPlcIoContext plcInpModbusSerialPort = CreateNewIoContext(rSAbbr + "ModbusSerial.Request.RTU", ArpPlcDataTypes.PLC_PD_OCTET_STRING, 0, 20, true);
                                int Timeoutrese = 28; //sollte kleiner als Timeoutres sein 240610
                                if (modul.Settings.ContainsKey(CustomSettingsType.CommunicationPLC_Port_Timeoutrese))
                                    plcInpModbusSerialPort.Timeout = Convert.ToInt32(modul.Settings[CustomSettingsType.CommunicationPLC_Port_Timeoutrese]);
                                else
                                    plcInpModbusSerialPort.Timeout = (int)(Timeoutrese * timeoutScale);


                                ArpPlcIoContext plcOutModbusSerialPort = CreateNewIoContext(rSAbbr + "ModbusSerial.Response.ASCII_RTU", ArpPlcDataTypes.PLC_PD_OCTET_STRING, 0, 20, true);
                                int Timeoutres = 40;
                                if (modul.Settings.ContainsKey(CustomSettingsType.CommunicationPLC_Port_Timeoutres))
                                    plcOutModbusSerialPort.Timeout = Convert.ToInt32(modul.Settings[CustomSettingsType.CommunicationPLC_Port_Timeoutres]);
                                else
                                    plcOutModbusSerialPort.Timeout = (int)(Timeoutres * timeoutScale);
                               
                                plcInpModbusSerialPort.Inp = plcOutModbusSerialPort;
                                plcOutModbusSerialPort.Out = plcInpModbusSerialPort;
                                plcInpDict.Add(hash, plcInpModbusSerialPort);
                                plcOutDict.Add(hash, plcOutModbusSerialPort);
                                LogMfc.Debug("IPCEngine.InitializeModul ModbusSerial " + $"Timeoutres: {plcOutModbusSerialPort.Timeout}  Timeoutrese: {plcInpModbusSerialPort.Timeout}");
                            }
                            break;
                    }
                }
            }
            finally
            {
                MonitorExt.Exit2(ipcEngineWork, modul);
            }
        }

        /// <summary>
        /// Reads one value into the given connector. DI16 and FDI32 use the module-level key and a
        /// read throttle. Every other type uses the key of port.Current, even when a different
        /// connector is passed. The value comes from GetAsDouble on the plcOutDict context. A
        /// missing key is only logged, and the result is OK on every path.
        /// </summary>
        public static ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            // Combines the global switch with the port's flag; this local shadows the static field
            // inside the method.
            var trace = Trace ? true : port.Trace;
            var hash = 0;
            bool isSinglePortModul = false;
            switch ((ModulTypes)port.Modul.ModulType)
            {
                case ModulTypes.PhoenixAXLSEDI161:
                    hash = GetPortHashMfc(port.Modul);
                    isSinglePortModul = true;
                    break;
                case ModulTypes.PhoenixAXLFDI32:
                    hash = GetPortHashMfc(port.Modul);
                    isSinglePortModul = true;
                    break;
                default:
                    hash = GetPortHashMfc(port.Current);
                    break;
            }

            if (plcOutDict.ContainsKey(hash))
            {
                ArpPlcIoContext plcIO = plcOutDict[hash];
                if (isSinglePortModul)
                {
                    // DateTime ticks are 100 ns, so the factor puts GetValueInterval in 1 ms units
                    // for FastDI ports and 1 s units otherwise. An interval of 5 on a FastDI port
                    // allows one read per 50000 ticks, which is 5 ms. Calls inside the window
                    // return OK without touching the connector.
                    var getValFreqMSMfc = port.PortType == PortTypes.FastDI ? 10000L : 10000000L; //in 100 ns
                    if (plcIO.LastReadTicks + (port.GetValueInterval * getValFreqMSMfc) > DateTime.UtcNow.Ticks) return ResultInfo.OK;
                    // The stamp is stored on the shared module-level context, so all ports of the
                    // module share one throttle window.
                    plcIO.LastReadTicks = DateTime.UtcNow.Ticks;
                }
                int statusInt;
                var valueResult = plcIO.GetAsDouble(out statusInt);

                // Assigned directly, without the Min and Max checks that DecimalDivide applies.
                connector.Value = valueResult;
            }
            else
            {
                LogMfc.Debug("IPCEngine.GetValueFromPLC PLC Name: " + port.Name + "; hash:" + hash.ToString() + "; not found in Dictionary! Enable Check 8000 before reading.");
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// Computes an expected Modbus frame length from the request in data, where data[1] is the
        /// function code and data[4] and data[5] form the big-endian quantity. Coil and
        /// discrete-input reads give 5 plus one byte per started group of 8 values, so 10 values
        /// give 3 + 2 + 2 = 7. Register reads give 5 plus two bytes per register, so 10 registers
        /// give 25. Codes 5, 6 and 16 give 8, and any other code returns defaultLen. For codes 1 to
        /// 4, data must hold at least 6 bytes.
        /// </summary>
        private static int GetModbusDataLength(byte[] data, int defaultLen)
        {
            int retLen = 3;
            switch (data[1])
            {
                case 1: //'ReadFC readCoil
                case 2: // ReadFC readDiscreteInPuts
                    int numberOfValues = data[5] + data[4] * 256;
                    retLen = retLen + 2 + (numberOfValues + 7) / 8;
                    break;
                case 3: // ReadFC readInputRegister
                case 4: // ReadFC readHoldingRegister
                    int numberOfValByt = data[5] + data[4] * 256;
                    retLen = retLen + 2 + numberOfValByt * 2;
                    break;

                case 5: //Case WriteFC writeCoil
                case 6: //WriteFC writeHoldingRegister
                case 16: //WriteFC writeMultipleRegisters'32H
                    retLen = 3 + 5;
                    break;
                default:
                    retLen = defaultLen;
                    break;
            }
            return retLen;
        }


        /// <summary>
        /// Turns a raw Modbus value into the connector value. A missing value is passed on
        /// unchanged. Otherwise the value is divided by config.Divisor, offset by wta when that has
        /// a value, and checked against the connector's Min and Max. Inside the range it is set as
        /// is; outside but within OutOfRangeToleranceDown or Up it is clamped to the nearer limit;
        /// beyond the tolerance the connector gets a null with reason OutOfRange. Example: with Min
        /// 0, Max 100, tolerance up 5 and divisor 10, raw 1030 gives 103 and is stored as 100,
        /// while raw 1060 gives 106 and becomes OutOfRange.
        /// </summary>
        private static void DecimalDivide(DoubleN dataValue, ModbusPortConfigItem config, PortConnector connector, BasicPortBaseMfc port, DoubleN wta)
        {
            if (!dataValue.HasValue)
            {
                connector.SetValueFromPin(dataValue, port.ReadBeforeWrite, true);
                return;
            }
            double scaledValue = dataValue.Value / config.Divisor;
            if (port.Trace) LogMfc.Debug(String.Format("Modbuscommand DeviceAdress-{0}.IDCode-{1}.FC-{2}.DataValue-{3}.MinAni-{4}.MaxAni-{5}.BerechneterWert-{6}", port.Modul.Address, config.RegisterIDWagoInput, config.FunctionRead, dataValue, connector.Min, connector.Max, scaledValue));

            if (wta != (DummyClass)null && wta.HasValue) scaledValue += wta.Value;
            if (scaledValue > connector.Max || scaledValue < connector.Min)
            {
                if (scaledValue < (connector.Min - connector.Port.OutOfRangeToleranceDown)
                        || scaledValue > (connector.Max + connector.Port.OutOfRangeToleranceUp))
                {
                    connector.SetValueFromPin(DoubleN.Null(NullReasons.OutOfRange), port.ReadBeforeWrite);
                }
                else
                {
                    if (scaledValue < connector.Min)
                    {
                        connector.SetValueFromPin(connector.Min, port.ReadBeforeWrite, true);
                    }
                    else if (scaledValue > connector.Max)
                    {
                        connector.SetValueFromPin(connector.Max, port.ReadBeforeWrite, true);
                    }
                }
            }
            else
            {
                connector.SetValueFromPin(scaledValue, port.ReadBeforeWrite, true);
            }
        }

        /// <summary>
        /// Convenience overload that reads into the port's own current connector.
        /// </summary>
        public static ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Writes a connector value to the context that InitializeModul stored in plcInpDict under
        /// the key of port.Current. Plain contexts receive the value through SetAsDouble when it
        /// has one. Communication-port contexts take a separate branch, where a non-Modbus port
        /// gets a null value with reason CommunicationError and a ComPortCommandError result. Every
        /// other path, including a missing key or a missing value, returns OK and at most logs.
        /// </summary>
        public static ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            var hash = GetPortHashMfc(port.Current);
            if (plcInpDict.ContainsKey(hash))
            {
                ArpPlcIoContext plcIO = plcInpDict[hash];
                // The branch is chosen by the context's IsComPort property, not by the port type
                // that is checked inside it.
                if (plcIO.IsComPort)
                {
                    if (port is ModbusPortMfc)
                    {
                        ModbusPortConfigItem modBusConfig = ((ModbusPortMfc.ModbusPortConnector)connector).Config;

                        if (modBusConfig.FunctionWrite > 0)
                        {
                            if (connector.Value.HasValue)
                            {
                                double value = connector.Value.Value;
                                double div = modBusConfig.Divisor;
                                var address = port.MAddress;
                            }
                        }
                    }
                    else
                    {
                        // The port's current connector is set to null even when a different
                        // connector was passed in.
                        port.Current.Value = DoubleN.Null(NullReasons.CommunicationError);
                        return new ResultInfo(SystemMessageId.ComPortCommandError, "Modul " + port.Modul.Address, true);
                    }
                }
                else
                {
                    if (connector.Value.HasValue)
                    {
                        plcIO.SetAsDouble(connector.Value.Value);
                    }
                    else
                    {
                        if (trace || port.Trace) LogMfc.Debug("IPCEngine.SetValueToPLC PLC Name: " + port.Name + "; hash:" + hash.ToString() + "; has no Value!");
                    }
                }
            }
            else
            {
                if (trace || port.Trace) LogMfc.Debug("IPCEngine.SetValueToPLC PLC Name: " + port.Name + "; hash:" + hash.ToString() + "; not found in Dictionary!");
            }
            return ResultInfo.OK;
        }

        /// <summary>
        /// Convenience overload that writes the port's current connector.
        /// </summary>
        public static ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }
    }
}
