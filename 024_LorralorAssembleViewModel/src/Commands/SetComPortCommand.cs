/*
 * Command that attaches the shared port from CurrentComPort.GetInstance to the ConnectInfo string.
 * Execute ignores its parameter, and the parameterless constructor leaves ConnectInfo null, which
 * is passed on as it is.
 */
namespace Lorralor.Assemble.ViewModel.Commands
{
    using System;

    using Lorralor.Assemble.ViewModel.Communication;
    using Lorralor.Assemble.Model.Commands.Base;

    public class SetComPortCommand : ICommandMfc
    {

        public SetComPortCommand()
            : this(null)
        {

        }

        public SetComPortCommand(string connectInfo)
            : base()
        {
            ConnectInfo = connectInfo;
        }

        #region Properties ...
        public String ConnectInfo { get; set; }

        #endregion
        #region public methods ...

        public void Execute(object parameter)
        {
            CurrentComPort.GetInstance().AttachPort(ConnectInfo);
        }

        #endregion
    }
}
