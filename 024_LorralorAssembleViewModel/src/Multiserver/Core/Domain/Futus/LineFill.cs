/*
 * Lists line fill choices; None is first, so it has the value zero.
 */
namespace Multiserver.Core.Domain.Futus
{
	public enum LineFill
	{
		None,
		ToZeroY,
		ToNextY,
		ToNext,
		ToSelf
	}
}
