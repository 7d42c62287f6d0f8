namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Converters.Mcp4822
{
    /// <summary>
    /// Represents an output channel of the MCP 4822 converter device.
    /// </summary>
    public enum Mcp4822Channel
    {
        /// <summary>
        /// Channel A.
        /// </summary>
        ChannelA = 0x00,

        /// <summary>
        /// Channel B.
        /// </summary>
        ChannelB = 0x01
    }
}
