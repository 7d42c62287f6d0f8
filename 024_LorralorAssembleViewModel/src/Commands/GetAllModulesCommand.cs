/*
 * Scans a range of bus addresses one at a time. For each address it asks the port for the module
 * type and turns every answer into a module object through ModulFactory. It runs as a worker
 * command: the inherited Execute reconnects the port and calls ExecComPort. ExecComPort checks for
 * cancellation before each address, raises SearchStart before each query and ModulFound for each
 * created module, and reports progress after each address. Results collect in Modules, which gets
 * a new list at the start of every run.
 */
namespace Lorralor.Assemble.ViewModel.Commands
{
    using System;
    using System.Collections.Generic;
    using Lorralor.Assemble.Model.Communication;
    using Lorralor.Assemble.Model.Commands.Base;
    using Lorralor.Assemble.ViewModel.Connect;
    using Lorralor.Core.Logging;

    using Lorralor.Assemble.ViewModel.Modules;
    using Lorralor.Assemble.ViewModel.Common;

    public class GetAllModulesCommand : WorkerCommandBase
    {
        SchemaRss _Schema = null;
        /// <summary>
        /// Backing list for Modules. ExecComPort adds to this field directly, so the adds go to
        /// whatever list Modules was last given.
        /// </summary>
        private List<ModulBase> _Function;
        public event EventHandler ModulFound;
        public event EventHandler SearchStart;

        /// <summary>
        /// Scans addresses 1 to 255 with a timeout value of 25 per query.
        /// </summary>
        public GetAllModulesCommand( SchemaRss schema, IComPortMfc comport)
            : this(schema, comport, 1, 255, 25)
        {

        }

        public GetAllModulesCommand(SchemaRss schema, IComPortMfc comport, ushort iFromAddress, ushort iToAddress)
            : this(schema, comport, iFromAddress, iToAddress, 25)
        {
        }

        /// <summary>
        /// All constructors chain to the five-argument one, so these initial values are always
        /// overwritten.
        /// </summary>
        private ushort _FromAddress = 1;
        private ushort _ToAddress = 255;
        private int _Timeout = 25;

        public GetAllModulesCommand(SchemaRss schema, IComPortMfc comport, ushort iFromAddress, ushort iToAddress, int timeout)
            : base(comport)
        {
            _Schema = schema;
            _FromAddress = iFromAddress;
            _ToAddress = iToAddress;
            _Timeout = timeout;
        }

        #region Properties ...

        public List<ModulBase> Modules
        {
            get { return _Function; }
            set { _Function = value; }
        }

        #endregion

        #region public methods ...

        public override bool ExecComPort(IComPortMfc ComPort)
        {
            // Each run starts a new list, so modules from an earlier scan are not kept. A caller
            // still holding the old list keeps its old contents.
            this.Modules = new List<ModulBase>();

            // i is an int, so the loop also ends when _ToAddress is 65535. If _ToAddress is below
            // _FromAddress, no address is queried and Modules stays empty.
            for (int i = _FromAddress; i <= _ToAddress; i++)
            {                
                // A cancelled scan returns true so that the base Execute does not disconnect the
                // port. Modules found so far stay in Modules.
                if (Worker.CancellationPending)
                {
                    WorkEventArgs.Cancel = true;
                    return true;
                }                

                // The sender is the boxed ushort address, not this command, so handlers must cast
                // sender to ushort.
                if (SearchStart != null)
                    SearchStart((ushort)i, new EventArgs());

                string externalcode;
                string fwversion;
                int typeid;
                // typeid, externalcode and fwversion are only used when the query result allows
                // continuing.
                var result = ComPort.GetModulType(_Timeout, (ulong)i, out typeid, out externalcode, out fwversion);

                // An address without an answer creates nothing but still counts toward progress.
                if (result.CanContinue)
                {
                    // Only some type ids get a log line of their own. Ids 27, 28, 29 and every
                    // other id go straight on to the general line and to module creation like the
                    // rest.
                    switch (typeid)
                    {
                        case 20:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ20"), i));
                            break;
                        case 21:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ21"), i));
                            break;
                        case 22:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ22"), i));
                            break;
                        case 23:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ23"), i));
                            break;
                        case 25:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ25"), i));
                            break;
                        case 26:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ26"), i));
                            break;
                        case 30:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ30"), i));
                            break;
                        case 31:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ31"), i));
                            break;
                        case 40:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ40"), i));
                            break;
                        case 24:
                            Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_Typ24"), i));
                            break;
                        case 27:
                            break;
                        case 28:
                            break;
                        case 29:
                            break;
                        default:
                            break;
                    }

                    Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_TypInfo"), i, externalcode));

                    // The type id goes to the factory as a decimal string. When the factory
                    // returns null, nothing is added or announced for this address.
                    ModulBase modul = ModulFactory.CreateModul(_Schema, (ulong)i, externalcode, (ushort)65535, typeid.ToString());
                    if (modul != null)
                    {
                        modul.FullFirmware = fwversion;
                        // The module keeps the same port this scan used.
                        modul.ModulMfc.ComPort = ComPort;
                        _Function.Add(modul);

                        // Here the sender is the new module itself.
                        if (ModulFound != null)
                            ModulFound(modul, new EventArgs());
                    }
                }

                // loop counts from 1 at the first address. Example: scanning 1 to 255, address 128
                // gives loop 128, count 255 and progress 12800 / 255 = 50 by integer division. The
                // last address gives 100.
                int loop = i - _FromAddress + 1;
                int count = _ToAddress - _FromAddress + 1;
                int progress = (loop * 100) / count;
                Worker.ReportProgress(progress, Globals.GetResourceViewModelValue("GetAllModulesCommand_ReportProgress") + "  Addr:\t" + i.ToString() + "  Loop:\t" + loop.ToString() + "  To:\t" + count.ToString());
            }
            // Returns true whether or not any module was found, so the port stays connected.
            return true;
        }

        #endregion
    }
}
