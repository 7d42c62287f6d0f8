namespace Lorralor.Assemble.Model.Commands.Base
{
	/// <summary>
	/// Declares only Execute, with no CanExecute and no change notification.
	/// </summary>
	public interface ICommandMfc
	{
		//
		// Zusammenfassung:
		//     Executes the command.
		//
		// Parameter:
		//   parameter:
		//     The parameter.
		void Execute(object parameter);
	}
}
