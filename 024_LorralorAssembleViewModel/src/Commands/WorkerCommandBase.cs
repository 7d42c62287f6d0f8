/*
 * Base for commands that talk to modules over an IComPortMfc. Execute reconnects the port, runs
 * the subclass's ExecComPort, and disconnects the port when that returns false or throws.
 */
namespace Lorralor.Assemble.ViewModel.Commands
{
    using System;
    using Lorralor.Assemble.Model.Communication;
    using Lorralor.Assemble.Model.Commands.Base;
    using Lorralor.Assemble.View.Common;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Core.Logging;
    using Lorralor.Core.Services.Commands;

    public abstract class WorkerCommandBase : WorkerCommand
    {                
        protected IComPortMfc ComPort;

        #region Construct ...

        public WorkerCommandBase(IComPortMfc pComPort)
            : base()
        {
            ComPort = pComPort;
        }

        #endregion

        #region ICommand Members ...

        public override void Execute(object parameter)
        {
            if (ComPort == null)
                return;

            bool bresult = false;
            try
            {
                // When reconnecting says to stop, the method returns at once and skips the
                // Disconnect at the end.
                if (ComPort.ReConnect().MustStop)
                    return;

                bresult = ExecComPort(ComPort);
            }
            catch (Exception e)
            {
                Log.Debug("Executing Modul Command", e);
                // The error entry gets a null exception; the details are only in the debug entry
                // above.
                Log.Error(Globals.GetResourceValue("Error_ConnectDevice"), (Exception)null);
            }

            // bresult is still false after an exception, so a throwing ExecComPort also
            // disconnects the port.
            if (!bresult)
            {
                ComPort.Disconnect();
            }
        }

        public override bool CanExecute(object parameter)
        {
            return ComPort != null;
        }

        /// <summary>
        /// A bus command leaves nothing to undo or redo.
        /// </summary>
        public override bool Undo()
        {
            return false;
        }

        public override bool Redo()
        {
            return false;
        }

        /// <summary>
        /// Return true to keep the port connected, or false to have Execute disconnect it.
        /// </summary>
        public abstract bool ExecComPort(IComPortMfc ComPort);
        #endregion
    }
}
