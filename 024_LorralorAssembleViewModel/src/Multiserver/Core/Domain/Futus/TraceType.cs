/*
 * Lists trace kinds; LineMarkers is first, so it has the value zero.
 */
namespace Multiserver.Core.Domain.Futus
{
	public enum TraceType
	{
		LineMarkers,
		Bar,
		Stacked,
		Markers,
		Line,
		Area
	}
}
