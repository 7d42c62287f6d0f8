/*
 * Lists trace offsets, from None through Day, Week, Month and Year.
 */
namespace Multiserver.Core.Domain.Futus
{
	public enum TraceOffset
	{
		None,
		Day,
		Week,
		Month,
		Year
	}
}
