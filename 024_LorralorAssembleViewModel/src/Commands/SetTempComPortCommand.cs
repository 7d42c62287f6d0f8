namespace Lorralor.Assemble.ViewModel.Commands
{
    using System;
    using Lorralor.Assemble.ViewModel.Communication;
    using Lorralor.Assemble.Model.Commands.Base;

    /// <summary>
    /// Attaches the temporary port (the one a task uses beside the designer's port) to
    /// ConnectInfo.
    /// </summary>
    public class SetTempComPortCommand : ICommandMfc
    {
        /// <summary>
        /// Leaves ConnectInfo null, so it must be set before Execute.
        /// </summary>
        public SetTempComPortCommand()
            : this(null)
        {

        }

        public SetTempComPortCommand(string connectInfo)
            : base()
        {
            ConnectInfo = connectInfo;
        }

        #region Properties ...
        public String ConnectInfo { get; set; }

        #endregion
        #region public methods ...

        /// <summary>
        /// The parameter is ignored; only ConnectInfo is used.
        /// </summary>
        public void Execute(object parameter)
        {
            CurrentComPort.GetTempInstance().AttachPort(ConnectInfo);
        }

        #endregion
    }
}
