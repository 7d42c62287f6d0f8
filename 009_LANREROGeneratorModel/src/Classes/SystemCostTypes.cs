namespace LANRERO.Generator.Model.Classes
{
    /// <summary>
    /// Type of prices
    /// </summary>
    public enum SystemCostTypes
    {
        /// <summary>
        /// Selects which price tier applies, the standard or the industrial prices.
        /// </summary>
        Standard,
        Industry
    }
}
