// Stand-in for the WAGO DALI configuration library: a message the DALI terminal put into its
// mailbox. Layout: protocol id, result byte, sequence id of the request it answers, response data.
using System;

namespace Wago.DaliConfiguration.Communication
{
    public class MbxRcvMessage : EventArgs
    {
        public MbxRcvMessage(byte[] rawValue)
        {
            RawValue = rawValue ?? new byte[0];
            ProtocolId = RawValue.Length > 0 ? RawValue[0] : (byte)0;
            SequenceId = RawValue.Length > 2 ? RawValue[2] : (byte)0;
            ResponseData = new byte[Math.Max(0, RawValue.Length - 3)];
            if (ResponseData.Length > 0)
                Array.Copy(RawValue, 3, ResponseData, 0, ResponseData.Length);
        }

        /// <summary>
        /// The whole message.
        /// </summary>
        public byte[] RawValue { get; }

        public byte ProtocolId { get; }

        public byte SequenceId { get; }

        public byte[] ResponseData { get; }
    }
}
