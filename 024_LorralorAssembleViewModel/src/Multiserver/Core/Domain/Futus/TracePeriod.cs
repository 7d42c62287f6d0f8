/*
 * Lists trace periods; numbering follows declared order, so FromTo is 5 and FiveMinutes is 10.
 */
namespace Multiserver.Core.Domain.Futus
{
	public enum TracePeriod
	{
		None,
		Second,
		Minute,
		Hour,
		Day,
		FromTo,
		Week,
		Month,
		Quarter,
		Year,
		FiveMinutes,
		TenMinutes,
		FiftMinutes
	}
}
