namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Legt fest, wie exportiert werden soll.
    /// </summary>
    public enum ExportModes : byte
    {
        /// <summary>
        /// No member has the value 0, so a default(ExportModes) is not a named mode.
        /// </summary>
        CSV = 1,
        Excel07 = 2
    };
}
