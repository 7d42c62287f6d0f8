/*
 * Describes a connector addressed by FbGuid, FBAddress and ConId, with display, axis and trace
 * settings typed by the neighbouring Futus enums.
 */
using System;

namespace Multiserver.Core.Domain.Futus
{
	public interface IConnectorInfo
	{
		Guid FbGuid { get; set; }

		ushort FBAddress { get; set; }

		byte ConId { get; set; }

		string DisplayName { get; set; }

		string AxisId { get; set; }

		string AxisUnit { get; set; }

		string ExportName { get; set; }

		string Color { get; set; }

		int? OrderNumber { get; set; }

		bool Boolean { get; set; }

		/// <summary>
		/// Divisor, RangeMin and RangeMax are nullable and may hold null instead of a number.
		/// </summary>
		double? Divisor { get; set; }

		double? RangeMin { get; set; }

		double? RangeMax { get; set; }

		TraceType TraceType { get; set; }

		string StackGroup { get; set; }

		LineShape LineShape { get; set; }

		LineFill LineFill { get; set; }

		TracePeriod TracePeriod { get; set; }

		bool TraceDelta { get; set; }

		TraceMethod TraceMethod { get; set; }

		TraceOffset TraceOffset { get; set; }

		bool TraceCumulative { get; set; }
	}
}
