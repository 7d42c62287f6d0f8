/*
 * Tasks a command queue can be given, from start and stop to time updates.
 */
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.Interfaces;

public enum CommandQueueTask
{
	Start,
	Stop,
	Dispose,
	TraceOn,
	TraceOff,
	Pause,
	Continue,
	UpdateTime
}
