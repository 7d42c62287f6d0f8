namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    /// <summary>
    /// Message status of AT+CMGL in PDU mode (3GPP TS 27.005); text mode lists the same groups by
    /// name.
    /// </summary>
    public enum SmsStorageFlag
    {
        ReceivedUnread = 0,
        ReceivedRead = 1,
        StoredUnsent = 2,
        StoredSent = 3,
        All = 4
    }
}
