namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// The controller's side of the link codec: decodes what a client sent into ResponseType and
    /// ResponseValue and encrypts the payloads sent back. It holds the whole key; the response
    /// half keeps the rules of CommConnProps, the portal's per-connection twin.
    /// </summary>
    public class CommBaseResponse : CommBase
    {
        private MessageType _responseType;
        private byte[] _responseValue = new byte[0];

        public MessageType ResponseType => _responseType;

        public byte[] ResponseValue => _responseValue;

        /// <summary>
        /// Forgets the agreed version, so the next connection has to agree one again.
        /// </summary>
        public void ClrUseVersion()
        {
            _useVersion = 0;
        }

        /// <summary>
        /// An empty buffer counts as a failed response.
        /// </summary>
        public void DecodeResponse(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                ResponseFailed();
                return;
            }
            MessageType type;
            _responseValue = DecryptData(buffer, out type);
            _responseType = type;
        }

        /// <summary>
        /// A payload to send, encrypted; null or empty has nothing to encrypt and is returned as it is.
        /// </summary>
        public byte[] EncryptDataIfPossible(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return data;
            }
            byte[] encrypted = new byte[data.Length];
            Crypt(data, 0, encrypted, 0, data.Length);
            return encrypted;
        }

        public virtual void ResponseOk()
        {
            _responseType = MessageType.ResponseOk;
            _responseValue = new byte[0];
        }

        public virtual void ResponseFailed()
        {
            _responseType = MessageType.ResponseFailed;
            _responseValue = new byte[0];
        }
    }
}
