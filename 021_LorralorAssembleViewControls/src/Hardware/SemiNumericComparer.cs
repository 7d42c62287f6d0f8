/*
 * Orders devices by their module display address, so integer addresses sort by value and come
 * ahead of any non-integer ones, which fall back to case-insensitive text order.
 */
namespace Lorralor.Assemble.View.Controls.Hardware
{
	using System;
	using System.Collections;
	using System.ComponentModel;

	public class SemiNumericComparer : IComparer
	{
		ListSortDirection direction;

		// need to stash our initial sort direction
		public SemiNumericComparer(ListSortDirection direction)
		{
			this.direction = direction;
		}

		public int Compare(object x1, object x2)
		{
			Device device1 = (Device)x1;
			Device device2 = (Device)x2;

			// Both addresses are integers, so compare them by value: "9" sorts before "10", though
			// text order would put "10" first.
			if (IsNumeric(device1.Module.DisplayAddress) && IsNumeric(device2.Module.DisplayAddress))
			{
				int s1 = Convert.ToInt32(device1.Module.DisplayAddress);
				int s2 = Convert.ToInt32(device2.Module.DisplayAddress);

				if (s1 > s2)
				{
					return 1;
				}
				if (s1 < s2)
				{
					return -1;
				}
				if (s1 == s2)
				{
					return 0;
				}
			}
			// When only one address is an integer, that one sorts first.
			if (IsNumeric(device1.Module.DisplayAddress) && !IsNumeric(device2.Module.DisplayAddress))
			{
				return -1;
			}
			if (!IsNumeric(device1.Module.DisplayAddress) && IsNumeric(device2.Module.DisplayAddress))
			{
				return 1;
			}
			return (string.Compare(device1.Module.DisplayAddress, device2.Module.DisplayAddress, true));
		}

		public static bool IsNumeric(object value)
		{
			try
			{
				int aaa;
				// Only the success flag matters here; the parsed number is discarded.
				return int.TryParse(value.ToString(), out aaa);
			}
			catch (FormatException)
			{
				return false;
			}
		}
	}
}
