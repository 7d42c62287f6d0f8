/*
 * Asks the port for the first module that answers, waiting up to the TimeLimit of 800 set in the
 * constructor. If one answers, it builds a module for it with ModulFactory and stores it in Modul,
 * together with its firmware text and the port. ExecComPort reports success only when Modul ends
 * up non-null; any exception is logged and yields false.
 */
namespace Lorralor.Assemble.ViewModel.Commands
{
    using System;
    using Lorralor.Assemble.Model.Communication;
    using Lorralor.Assemble.ViewModel;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Assemble.ViewModel.Connect;
    using Lorralor.Assemble.ViewModel.Modules;
    using Lorralor.Core.Logging;
    using Lorralor.Assemble.Model.Commands.Base;

    public class GetFirstModulCommand : CommandUiBase
    {
        SchemaRss _Schema = null;     
        private ModulBase _Function;

        public GetFirstModulCommand(SchemaRss schema, IComPortMfc comport)
            : base(comport)
        {            
            _Schema = schema;
            TimeLimit = 800;
        }

        #region Properties ...

        public ModulBase Modul
        {
            get { return _Function; }
            set { _Function = value; }
        }

        #endregion

        #region public methods ...

        public override bool ExecComPort(IComPortMfc ComPort)
        {
            bool Result = false;
            try
            {
                ulong address;
                string externalcode;
                string fwversion;
                int typeid;
                // The module's address comes back from the port rather than being chosen here.
                var r = ComPort.GetFirstModulType(TimeLimit, out address, out typeid, out externalcode, out fwversion);

                if (r.CanContinue)
                {
                    Log.Info(string.Format(Globals.GetResourceValue("GetAllModulesCommand_TypInfo"), address, fwversion));

                    Modul = ModulFactory.CreateModul(_Schema, address, externalcode, (ushort)65535, typeid.ToString());
                    if (Modul != null)
                    {
                        Modul.FullFirmware = fwversion;
                        Modul.ModulMfc.ComPort = ComPort;
                    }
                }
                // A null from the factory counts as failure, just like a module that does not
                // answer.
                Result = Modul != null ? true : false;
            }
            catch (Exception ex)
            {
                // Exception details go to the debug entry; the error entry holds only the resource
                // text.
                Log.Debug("GetFirstModulCommand", ex);
                Log.Error(Globals.GetResourceValue("GetFirstModulCommand_Error"));
            }
            return Result;
        }
        #endregion
    }
}
