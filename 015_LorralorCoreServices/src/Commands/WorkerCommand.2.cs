using System;
using System.ComponentModel;

namespace Lorralor.Core.Services.Commands
{
	/// <summary>
	/// Delegate defining signature of a method which will be call on Command completion if registered for complete callback.
	/// </summary>
	/// <param name="command">Reference for command.</param>
	/// <param name="e">Information regarding command execution.</param>
	public delegate void WorkerCompleteDelegate(WorkerCommand command, RunWorkerCompletedEventArgs e);
}
