using System;
using System.Globalization;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// Date and time texts of the drivers.
    /// </summary>
    public static class DateTimeExtMfc
    {
        /// <summary>
        /// A modem time stamp, "yy/MM/dd,HH:mm:ss" with an optional time zone in quarter hours
        /// ("+32") and quotes, taken as local time; e.g. "24/05/01,12:30:45+32".
        /// </summary>
        public static bool TryParseSmsDateTime(string text, out DateTime dateTime)
        {
            text = (text ?? string.Empty).Trim().Trim('"');
            if (text.Length > 17)
                text = text.Substring(0, 17);
            return DateTime.TryParseExact(text, "yy/MM/dd,HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dateTime);
        }
    }
}
