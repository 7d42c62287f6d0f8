/*
 * Lists line shapes; Linear is first, so it has the value zero.
 */
namespace Multiserver.Core.Domain.Futus
{
	public enum LineShape
	{
		Linear,
		Spline,
		Hv,
		Vh,
		Hvh,
		Vhv
	}
}
