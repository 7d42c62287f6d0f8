namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    /// <summary>
    /// Where a received message (or one part of it) lies in the modem's storage, and the character
    /// set it was listed under, which AT+CMGD needs again.
    /// </summary>
    public class StoredMessage
    {
        public StoredMessage(string modeFlag, int storedIndex)
        {
            ModeFlag = modeFlag;
            StoredIndex = storedIndex;
        }

        public string ModeFlag { get; }

        public int StoredIndex { get; }
    }
}
