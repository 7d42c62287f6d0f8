namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Expanders.Mcp23017
{
    /// <summary>
    /// Represents an input/output direction.
    /// </summary>
    public enum Mcp23017PinDirection
    {
        /// <summary>
        /// Input.
        /// </summary>
        Input = 0,

        /// <summary>
        /// Output.
        /// </summary>
        Output = 1
    }
}
