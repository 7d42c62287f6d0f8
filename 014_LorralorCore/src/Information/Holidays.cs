/*
 * Returns a holiday label for a date, or an empty string if none applies. Fixed-date holidays are
 * matched on a day#month key, and every other date falls through to holidays computed as day
 * offsets from that year's Easter Sunday.
 */
using System;

namespace Lorralor.Core.Information
{
    public static class Holidays
    {
        public static string GetHoliday(DateTime myDatum)
        {
            string myHoliday = string.Empty;

            // The numbers are not zero-padded, so 24 May gives "24#5", which matches the case
            // labels.
            string joinedDayMonth = myDatum.Day.ToString() + "#" + myDatum.Month.ToString();

            switch (joinedDayMonth)
            {
                case "1#1": myHoliday = "Год"; break;
                case "19#1": myHoliday = "Рождество Ис"; break;
                case "6#2": myHoliday = "Св. Ц. и М."; break;
                case "1#5": myHoliday = "Св. Тр.ден"; break;
                case "24#5": myHoliday = "Ден на бъл"; break;
                case "6#9": myHoliday = "Сим. свобо"; break;
                case "22#9": myHoliday = "Наш. бъд"; break;
                case "1#11": myHoliday = "Обедин."; break;
                case "24#12": myHoliday = "Бъдни ве"; break;
                case "25#12": myHoliday = "Първи Ко"; break;
                case "26#12": myHoliday = "Втори Ко"; break;
                default: myHoliday = GetEasterHolidays(myDatum); break;
            }

            return myHoliday;
        }

        static string GetEasterHolidays(DateTime myDatum)
        {
            string myHoliday = string.Empty;

            DateTime easterDay = EasterDay(myDatum.Year);

            // DateTime equality includes the time of day, so only a date at midnight can match.
            // The offsets run from two days before Easter Sunday to sixty days after it.
            if (myDatum == easterDay.AddDays(0))
                myHoliday = "Възкресение Ис";
            else if (myDatum == easterDay.AddDays(-2))
                myHoliday = "Кръст. за Христ.";
            else if (myDatum == easterDay.AddDays(1))
                myHoliday = "Бъдни Христос";
            else if (myDatum == easterDay.AddDays(39))
                myHoliday = "Възнесение Господн";
            else if (myDatum == easterDay.AddDays(49))
                myHoliday = "Св. като Пет. Д";
            else if (myDatum == easterDay.AddDays(50))
                myHoliday = "Св. Дух";
            else if (myDatum == easterDay.AddDays(60))
                myHoliday = "Св. Трие. Бог. Дух";

            return myHoliday;
        }

        static DateTime EasterDay(int Year)
        {
            int m, n, a, b, c, d, e, g;
            DateTime dt;

            // Computes the Gregorian Easter date using integer arithmetic only. For 2024: a=20,
            // b=10, d=0, c=214 and then 4, e=2521 and then 1, g=3. That gives m=3 and n=31, which
            // is 31 March.
            a = Year / 100; b = Year - 19 * (Year / 19);
            d = (a - 17) / 25; c = a - a / 4 - (a - d) / 3 + 19 * b + 15;

            c = c - (30 * (c / 30));
            c = c - (c / 28) * (1 - (c / 28) * (29 / (c + 1)) * ((21 - b) / 11));

            e = Year + Year / 4 + c + 2 - a + a / 4;
            e = e - (7 * (e / 7));

            g = c - e;
            m = 3 + ((g + 40) / 44);
            n = g + 28 - (31 * (m / 4));
            dt = new DateTime(Year, m, n);

            return dt;
        }
    }
}
