// Stand-in for the DateTimeExtensions package (not served): IsHoliday for a working-day culture;
// "de-DE" knows the nationwide German public holidays, other cultures know none.
using System;
using DateTimeExtensions.WorkingDays;

namespace DateTimeExtensions.WorkingDays
{
    public interface IWorkingDayCultureInfo
    {
        string Name { get; }

        bool IsHoliday(DateTime date);
    }

    public class WorkingDayCultureInfo : IWorkingDayCultureInfo
    {
        public WorkingDayCultureInfo(string name, object workingDayOfWeekStrategy)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsHoliday(DateTime date)
        {
            if (Name != "de-DE")
                return false;
            date = date.Date;
            if ((date.Month == 1 && date.Day == 1) || (date.Month == 5 && date.Day == 1) || (date.Month == 10 && date.Day == 3)
                || (date.Month == 12 && (date.Day == 25 || date.Day == 26)))
                return true;
            int fromEaster = (date - EasterSunday(date.Year)).Days;
            // Good Friday, Easter Monday, Ascension Day, Whit Monday
            return fromEaster == -2 || fromEaster == 1 || fromEaster == 39 || fromEaster == 50;
        }

        // Gregorian Easter Sunday (anonymous Gregorian algorithm)
        private static DateTime EasterSunday(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}

namespace DateTimeExtensions
{
    public static class HolidayExtensions
    {
        public static bool IsHoliday(this DateTime date, IWorkingDayCultureInfo workingDayCultureInfo)
        {
            return workingDayCultureInfo.IsHoliday(date);
        }
    }
}
