namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>
    /// Response codes for our <see cref="SnmpAsyncResponse"/> delegate.
    /// </summary>
    public enum AsyncRequestResult
    {
        /// <summary>
        /// NoError is the only result for which the delegate promises a valid packet; for every
        /// other value the packet may be null.
        /// </summary>
        NoError,
        RequestInProgress,
        Timeout,
        SocketSendError,
        SocketReceiveError,
        Terminated,
        NoDataReceived,
        AuthenticationError,
        PrivacyError,
        EncodeError,
        DecodeError,
    }
}
