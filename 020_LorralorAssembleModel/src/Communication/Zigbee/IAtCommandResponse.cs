namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Defines the properties and methods for managing an AT command response message.
    /// </summary>
    public interface IAtCommandResponse
    {
        /// <summary>
        /// Command holds the AT command name, and Value holds its raw response bytes.
        /// </summary>
        string Command
        {
            get;
        }

        byte[] Value
        {
            get;
        }
    }
}
