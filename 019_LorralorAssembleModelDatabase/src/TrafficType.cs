namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Definiert die möglichen TrafficTypen
    /// </summary>
    public enum TrafficType : byte
    {
        /// <summary>
        /// Nur im Fehlerfall anzugeben
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// Übermittlung von Statistikdaten
        /// </summary>
        Statistic = 1,
        /// <summary>
        /// Übermittlung von Visualisierungsdaten
        /// </summary>
        Visualization = 2,
        /// <summary>
        /// Übermittlung/Abholen von Befehlen an die Regelung
        /// </summary>
        Message = 3,
        /// <summary>
        /// Übermittlung von Konfigurationen (Backup)
        /// </summary>
        Config = 4,
        /// <summary>
        /// Übermittlung von sonstigen Daten
        /// </summary>
        Other = 5
    };
}
