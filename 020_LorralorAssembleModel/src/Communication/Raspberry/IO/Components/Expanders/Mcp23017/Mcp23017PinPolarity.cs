namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Expanders.Mcp23017
{
    /// <summary>
    /// Represents an input or output polarity.
    /// </summary>
    public enum Mcp23017PinPolarity
    {
        /// <summary>
        /// The polarity is normal, true is high and false is low.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// The polarity is inverted, true is low and false is high.
        /// </summary>
        Inverted = 1
    }
}
