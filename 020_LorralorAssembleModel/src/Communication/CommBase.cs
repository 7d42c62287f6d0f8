namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// The codec of the designer-to-controller link. A message is its MessageType byte followed by
    /// the payload; the payload is XOR-ed with a key stream drawn from the link key, the type byte
    /// stays plain. The owner supplies one byte of the key (missingByte at missingBytePos); with a
    /// wrong pair every payload byte comes out garbled, so the version handshake already fails.
    /// </summary>
    public class CommBase
    {
        /// <summary>
        /// The highest protocol version this side speaks.
        /// </summary>
        public const uint MaxUseVersion = 2;

        private static readonly byte[] LinkKey =
        {
            0xEB, 0x1A, 0x5D, 0x15, 0x95, 0x9E, 0x74, 0xDB, 0xDA, 0xEF, 0x2F, 0xAE, 0xFD, 0x80, 0x40, 0x92,
            0x4A, 0x60, 0x3D, 0xB9, 0xAE, 0xFC, 0x37, 0xEC, 0x07, 0xE8, 0xE2, 0x4C, 0x67, 0xEE, 0xC4, 0x9C,
            0xB6, 0x77, 0xDF, 0x92, 0xED, 0x70, 0xD5, 0xA7
        };

        private readonly uint _keySeed;
        protected uint _useVersion;

        /// <summary>
        /// The side that holds the whole key (the controller).
        /// </summary>
        protected CommBase()
        {
            _keySeed = Seed(LinkKey);
        }

        public CommBase(byte missingByte, byte missingBytePos)
        {
            byte[] key = (byte[])LinkKey.Clone();
            key[missingBytePos % key.Length] = missingByte;
            _keySeed = Seed(key);
        }

        /// <summary>
        /// FNV-1a over the key, so that every key byte changes the whole key stream.
        /// </summary>
        private static uint Seed(byte[] key)
        {
            uint seed = 2166136261;
            foreach (byte b in key)
            {
                seed = (seed ^ b) * 16777619;
            }
            return seed;
        }

        public bool Trace { get; set; }

        /// <summary>
        /// The agreed protocol version; 0 while none is agreed.
        /// </summary>
        public uint UseVersion => _useVersion;

        /// <summary>
        /// Agrees a version from 1 to MaxUseVersion; any other is refused.
        /// </summary>
        public bool SetUseVersion(uint version)
        {
            if (version < 1 || version > MaxUseVersion)
            {
                return false;
            }
            _useVersion = version;
            return true;
        }

        /// <summary>
        /// The type byte followed by the first length bytes of data, encrypted; data may be null
        /// when length is 0.
        /// </summary>
        public byte[] EncryptDataToSend(MessageType type, byte[] data, int length)
        {
            byte[] message = new byte[length + 1];
            message[0] = (byte)type;
            Crypt(data, 0, message, 1, length);
            return message;
        }

        /// <summary>
        /// Splits a received message into its type and the decrypted payload.
        /// </summary>
        public byte[] DecryptData(byte[] data, out MessageType type)
        {
            type = (MessageType)data[0];
            byte[] payload = new byte[data.Length - 1];
            Crypt(data, 1, payload, 0, payload.Length);
            return payload;
        }

        /// <summary>
        /// XOR with the key stream (xorshift from the key's seed), restarted for every payload; the
        /// same call encrypts and decrypts.
        /// </summary>
        protected void Crypt(byte[] source, int sourceOffset, byte[] target, int targetOffset, int length)
        {
            uint state = _keySeed;
            for (int i = 0; i < length; i++)
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                target[targetOffset + i] = (byte)(source[sourceOffset + i] ^ (state >> 24));
            }
        }
    }
}
