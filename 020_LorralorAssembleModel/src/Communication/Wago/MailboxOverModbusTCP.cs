using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Modules;
using IMailbox = Wago.MBusConnector.MBusTunnelProtocol.Mailbox.IMailbox;

namespace Lorralor.Assemble.Model.Communication.Wago
{
    /// <summary>
    /// The mailbox of a WAGO DALI or M-Bus terminal, in its process image on the coupler's Modbus
    /// TCP registers. A message goes into the output words, one to be read comes in the input
    /// words: the first word holds the length (high byte) and a sequence number (low byte) that
    /// changes with every new message, the bytes follow two a word, high byte first. The
    /// terminal's mailbox takes MaxLength bytes.
    /// </summary>
    public class MailboxOverModbusTCP : IMailbox
    {
        public const int MaxLength = 22;
        private readonly ushort _registerIn;
        private readonly ushort _registerOut;
        private readonly int _timeout;
        private byte _sendSequence;
        private int _receivedSequence = -1;

        /// <param name="module">the terminal</param>
        /// <param name="registerIn">first input word of its process image</param>
        /// <param name="registerOut">first output word of its process image</param>
        /// <param name="kind">1 DALI, 2 M-Bus</param>
        /// <param name="timeout">milliseconds a mailbox access may take</param>
        /// <param name="address">the terminal's module address</param>
        public MailboxOverModbusTCP(AnyModulMfc module, ushort registerIn, ushort registerOut, int kind, int timeout, ulong address)
        {
            Klemme = module;
            _registerIn = registerIn;
            _registerOut = registerOut;
            Kind = kind;
            _timeout = timeout;
            Address = address;
        }

        /// <summary>
        /// The terminal.
        /// </summary>
        public AnyModulMfc Klemme { get; }

        public int Kind { get; }

        public ulong Address { get; }

        private ConnectModbusBase Modbus => (Klemme.ComPort as ModbusComPort)?.ModbusConnection;

        public bool IsOpen
        {
            get
            {
                ConnectModbusBase modbus = Modbus;
                return modbus != null && modbus.IsOpen();
            }
        }

        public bool Send(byte[] message)
        {
            ConnectModbusBase modbus = Modbus;
            if (modbus == null || message.Length > MaxLength)
                return false;
            _sendSequence++;
            ushort[] words = new ushort[1 + (message.Length + 1) / 2];
            words[0] = (ushort)(message.Length << 8 | _sendSequence);
            for (int i = 0; i < message.Length; i++)
                words[1 + i / 2] |= (ushort)(i % 2 == 0 ? message[i] << 8 : message[i]);
            return modbus.WriteMultiRegister(1, _registerOut, words, false);
        }

        public byte[] Receive()
        {
            ConnectModbusBase modbus = Modbus;
            if (modbus == null)
                return null;
            DoubleN[] words = modbus.ReadMulti(1, ReadFunctions.F3_Read_Holding_Registers, _registerIn, (ushort)(1 + (MaxLength + 1) / 2), false);
            if (words == null || words.Length == 0 || !words[0].HasValue)
                return null;
            int head = (int)words[0].Value;
            int sequence = head & 0xFF;
            int length = Math.Min((head >> 8) & 0xFF, MaxLength);
            // The first look only learns the sequence: what stood there before is not new.
            if (_receivedSequence < 0 || sequence == _receivedSequence)
            {
                _receivedSequence = sequence;
                return null;
            }
            _receivedSequence = sequence;
            byte[] message = new byte[length];
            for (int i = 0; i < length; i++)
            {
                DoubleN word = words[1 + i / 2];
                int value = word.HasValue ? (int)word.Value : 0;
                message[i] = (byte)(i % 2 == 0 ? value >> 8 : value);
            }
            return message;
        }
    }
}
