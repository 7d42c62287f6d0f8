namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Legt downloadStatus der entsprechenden Regelungen in einem bestimmten ControlSysteme fest
    /// </summary>
    public enum ExportStatus : byte
    {
        /// <summary>
        /// Die aktuellen Mittelwerte werden angezeigt
        /// </summary>
        Actual = 0,
        /// <summary>
        /// Die aktuellen Mittelwerte werden angefordert.
        /// </summary>
        Sending = 1,
        /// <summary>
        /// Die aktuellen Mittelwerte werden empfangen
        /// </summary>
        Loading = 2,
        /// <summary>
        /// Die aktuellen Mittelwerte können nicht gelesen werden.
        /// </summary>
        Error = 3,
        /// <summary>
        /// Die Regelung wird gestartet.
        /// </summary>
        Starting = 4,
        /// <summary>
        /// Die neue Konfiguration wird geschrieben...
        /// </summary>
        Update = 5
    };
}
