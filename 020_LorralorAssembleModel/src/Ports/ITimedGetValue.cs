namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Dieses Interface ist für Ports wo die Eingaenge periodisch gelesen werden müssen.
    /// TRUE ist success , FALSE failure
    /// </summary>
    public interface ITimedGetValue
    {
        /// <summary>
        /// Returns true on success and false on failure, as the interface comment states.
        /// </summary>
        bool TimedGetValue();
        /// <summary>
        /// Ausleseintervall für Eingaenge
        /// </summary>
        uint GetValueInterval { get; set; }
    }
}
