// Stand-in for the WAGO M-Bus connector library: the messages a tunnel reports.
using System;

namespace Wago.MBusConnector.MBusTunnelProtocol.Messages
{
    /// <summary>
    /// A tunnel message from the terminal; its first byte is its type.
    /// </summary>
    public class MbtMessage
    {
        public MbtMessage(byte[] raw)
        {
            Raw = raw;
        }

        public byte[] Raw { get; }
    }

    /// <summary>
    /// A piece of what the terminal received from the meters (tunnel message 0x83): flags (bit 0:
    /// the last piece of the telegram), failure type, decline type, then the bytes.
    /// </summary>
    public class MbtIncomingMBusFragment : MbtMessage
    {
        public enum MBusFailureType : byte
        {
            None = 0,
            ChecksumError = 1,
            FrameError = 2,
            NoResponse = 3
        }

        public enum MBusTransactionRequestDeclineType : byte
        {
            Accepted = 0,
            TunnelBusy = 1,
            Unknown = 0xFF
        }

        public MbtIncomingMBusFragment(byte[] raw) : base(raw)
        {
            IsMessageComplete = raw.Length > 1 && (raw[1] & 1) != 0;
            FailureType = raw.Length > 2 && Enum.IsDefined(typeof(MBusFailureType), raw[2]) ? (MBusFailureType)raw[2] : MBusFailureType.FrameError;
            TransactionDeclineType = raw.Length > 3 && Enum.IsDefined(typeof(MBusTransactionRequestDeclineType), raw[3]) ? (MBusTransactionRequestDeclineType)raw[3] : MBusTransactionRequestDeclineType.Unknown;
            Payload = new byte[Math.Max(0, raw.Length - 4)];
            if (Payload.Length > 0)
                Array.Copy(raw, 4, Payload, 0, Payload.Length);
        }

        public bool IsMessageComplete { get; }

        public MBusFailureType FailureType { get; }

        public MBusTransactionRequestDeclineType TransactionDeclineType { get; }

        public byte[] Payload { get; }
    }
}
