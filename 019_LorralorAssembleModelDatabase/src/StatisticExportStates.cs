namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Definiert die verschiedenen möglichen Status, die ein Statistik-Export haben kann.
    /// </summary>
    public enum StatisticExportStates : byte
    {
        /// <summary>
        /// noch nicht begonnen
        /// </summary>
        InQueue = 1,
        /// <summary>
        /// Export läuft
        /// </summary>
        InProcess,
        /// <summary>
        /// Datei(en) wurde(n) erzeugt
        /// </summary>
        Created,
        /// <summary>
        /// Export ist abgebrochen
        /// </summary>
        Frozen,
        /// <summary>
        /// Export ist fehlgeschlagen
        /// </summary>
        Failed
    };
}
