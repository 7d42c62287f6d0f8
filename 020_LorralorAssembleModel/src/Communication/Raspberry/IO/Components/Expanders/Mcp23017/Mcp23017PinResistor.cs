namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Expanders.Mcp23017
{
    /// <summary>
    /// Represents an input or output resistor.
    /// </summary>
    public enum Mcp23017PinResistor
    {
        /// <summary>
        /// No resistor.
        /// </summary>
        None = 0,

        /// <summary>
        /// A pull up resistor.
        /// </summary>
        PullUp = 1
    }
}
