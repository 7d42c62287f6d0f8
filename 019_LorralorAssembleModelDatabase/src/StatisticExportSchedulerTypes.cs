namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Definiert, in welchen Intervallen die Exporte passieren. 
    /// </summary>
    public enum StatisticExportSchedulerTypes
    {
        /// <summary>
        /// keine Exporte
        /// </summary>
        No = 0,
        /// <summary>
        /// täglich
        /// </summary>
        Daily,
        /// <summary>
        /// wöchentlich
        /// </summary>
        Weekly,
        /// <summary>
        /// monatlich
        /// </summary>
        Monthly,
        /// <summary>
        /// einmalig im angegebenen Zeitraum
        /// </summary>
        Custom
    };
}
