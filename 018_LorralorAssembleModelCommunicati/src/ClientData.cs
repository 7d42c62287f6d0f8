namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// One client of the portal's server: the message last read from it, its connection state and
    /// reply (CCP), and the failures counted for a request it keeps repeating.
    /// </summary>
    public class ClientData
    {
        public ClientData(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Names the client in the server and in the log.
        /// </summary>
        public string Key { get; }

        public CommConnProps CCP { get; } = new CommConnProps();

        public MessageType ReadType { get; set; }

        public byte[] ReadValue { get; set; } = new byte[0];

        public int ErrorHash { get; set; }

        public int ErrorCount { get; set; }
    }
}
