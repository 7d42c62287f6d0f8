namespace Lorralor.Assemble.Model.Communication.Network.Client
{
    /// <summary>
    /// How a NetworkClientBase and the server workers run each socket operation: Synchronous on the
    /// calling thread, Asynchronous on a worker thread.
    /// </summary>
    public class CommunicationSettings
    {
        public enum SocketOperationFlow
        {
            Synchronous,
            Asynchronous
        }

        public CommunicationSettings(SocketOperationFlow connectFlow, SocketOperationFlow acceptFlow, SocketOperationFlow sendFlow, SocketOperationFlow receiveFlow, SocketOperationFlow disconnectFlow, bool noDelay)
        {
            ConnectFlow = connectFlow;
            AcceptFlow = acceptFlow;
            SendFlow = sendFlow;
            ReceiveFlow = receiveFlow;
            DisconnectFlow = disconnectFlow;
            NoDelay = noDelay;
        }

        /// <summary>
        /// Asynchronous: Connect returns at once and reports NewConnection or ConnectionError later.
        /// </summary>
        public SocketOperationFlow ConnectFlow { get; }

        /// <summary>
        /// Asynchronous: a listener accepts its clients on a worker thread.
        /// </summary>
        public SocketOperationFlow AcceptFlow { get; }

        /// <summary>
        /// Asynchronous: SentData is reported from a worker thread.
        /// </summary>
        public SocketOperationFlow SendFlow { get; }

        /// <summary>
        /// Asynchronous: an accepted client is read by a worker thread; Synchronous: its owner calls
        /// Receive.
        /// </summary>
        public SocketOperationFlow ReceiveFlow { get; }

        /// <summary>
        /// Asynchronous: Disconnect closes the socket on a worker thread.
        /// </summary>
        public SocketOperationFlow DisconnectFlow { get; }

        /// <summary>
        /// Small messages go out at once instead of being gathered (TCP_NODELAY).
        /// </summary>
        public bool NoDelay { get; }
    }
}
