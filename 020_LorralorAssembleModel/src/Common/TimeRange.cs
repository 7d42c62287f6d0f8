using System;
using System.Globalization;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// One weekly time range of a time-range connector: a weekday (1 Monday ... 7 Sunday) with a start
/// and an end time. The connector holds it as one number, DDHHMMhhmm: day, start hour and minute,
/// end hour and minute (Monday 08:30 to 17:00 is 108301700). An end at or before the start runs
/// into the next day.
/// </summary>
public class TimeRange
{
	public int Day;

	public int FromHour;

	public int FromMinute;

	public int ToHour;

	public int ToMinute;

	public TimeRange()
	{
	}

	public TimeRange(int day, int fromHour, int fromMinute, int toHour, int toMinute)
	{
		Day = day;
		FromHour = fromHour;
		FromMinute = fromMinute;
		ToHour = toHour;
		ToMinute = toMinute;
	}

	public bool IsValid()
	{
		return Day >= 1 && Day <= 7 && FromHour >= 0 && FromHour <= 24 && ToHour >= 0 && ToHour <= 24
			&& FromMinute >= 0 && FromMinute < 60 && ToMinute >= 0 && ToMinute < 60;
	}

	public DoubleN ToDoubleN()
	{
		return (DoubleN)(Day * 100000000d + FromHour * 1000000d + FromMinute * 10000d + ToHour * 100d + ToMinute);
	}

	/// <summary>
	/// The start and end of this range in the week of now, or in the next week when it has already
	/// ended; false when the range is not valid.
	/// </summary>
	public bool ToDates(DateTime now, out DateTime start, out DateTime stop)
	{
		start = DateTime.MaxValue;
		stop = DateTime.MinValue;
		if (!IsValid())
			return false;
		int daysFromMonday = ((int)now.DayOfWeek + 6) % 7;
		DateTime monday = now.Date.AddDays(-daysFromMonday);
		start = monday.AddDays(Day - 1).AddHours(FromHour).AddMinutes(FromMinute);
		stop = monday.AddDays(Day - 1).AddHours(ToHour).AddMinutes(ToMinute);
		if (stop <= start)
			stop = stop.AddDays(1);
		if (stop <= now)
		{
			start = start.AddDays(7);
			stop = stop.AddDays(7);
		}
		return true;
	}

	public string ToTimeString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}-{2:00}:{3:00}", FromHour, FromMinute, ToHour, ToMinute);
	}

	public override string ToString()
	{
		return CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)(Day % 7)) + " " + ToTimeString();
	}
}
