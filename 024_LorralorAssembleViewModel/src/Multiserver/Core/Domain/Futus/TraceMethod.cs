/*
 * Lists trace methods; Value is first, so it has the value zero.
 */
namespace Multiserver.Core.Domain.Futus
{
	public enum TraceMethod
	{
		Value,
		Min,
		Max,
		Avg,
		Sum
	}
}
