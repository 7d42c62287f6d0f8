namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Converters.Mcp3002
{
    /// <summary>
    /// Represents an analog input channel of the MCP 3002 converter device.
    /// </summary>
    public enum Mcp3002Channel
    {
        /// <summary>
        /// Channel 0.
        /// </summary>
        Channel0 = 0x00,

        /// <summary>
        /// Channel 1.
        /// </summary>
        Channel1 = 0x01
    }
}
