using System.Windows.Input;

namespace Lorralor.Core.Services.Commands
{
	/// <summary>
	///  Defines a <see cref="ICommand"/> which can also support undo and redo.
	/// </summary>
	public interface IAdvancedCommand : ICommand
	{
		/// <summary>
		/// Each returns a success flag, so callers can tell whether the state actually changed.
		/// </summary>
		bool Undo();
		bool Redo();
	} 
}
