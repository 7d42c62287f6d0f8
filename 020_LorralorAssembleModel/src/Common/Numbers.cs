namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// The limits of an integer connector.
/// </summary>
public static class Numbers
{
	public const double IntMax = int.MaxValue;

	public const double IntMin = int.MinValue;
}
