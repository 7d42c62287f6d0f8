namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Definiert die verschiedenen möglichen Tage für die Statistik-Exports an
    /// </summary>
    public enum StatisticExportDaysDisplay
    {
        /// <summary>
        /// Sonntag
        /// </summary>
        Sunday = 0x1,
        /// <summary>
        /// Montag
        /// </summary>
        Monday = 0x2,
        /// <summary>
        /// Dienstag
        /// </summary>
        Tuesday = 0x4,
        /// <summary>
        /// Mittwoch
        /// </summary>
        Wednesday = 0x8,
        /// <summary>
        /// Donnerstag
        /// </summary>
        Thursday = 0x10,
        /// <summary>
        /// Freitag
        /// </summary>
        Friday = 0x20,
        /// <summary>
        /// Samstag
        /// </summary>
        Saturday = 0x40,
        /// <summary>
        /// 7-Tage Woche
        /// </summary>
        Weekdays = 0x3e,
        /// <summary>
        /// Wochenende
        /// </summary>
        Weekends = 0x41
    };
}
