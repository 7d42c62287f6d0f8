// Stand-in for the WAGO M-Bus connector library: the M-Bus tunnel through a terminal's mailbox.
// Tunnel messages: 0x01 open (connection type, baud rate as 4 bytes, least significant first),
// answered by 0x81 with result 0; 0x02 close; 0x03 an M-Bus frame to send; 0x83 a fragment of
// what the terminal received (see MbtIncomingMBusFragment).
using System;
using System.Threading;
using Wago.MBusConnector.MBusTunnelProtocol.Enumerations;
using Wago.MBusConnector.MBusTunnelProtocol.Mailbox;
using Wago.MBusConnector.MBusTunnelProtocol.Messages;

namespace Wago.MBusConnector.MBusTunnelProtocol
{
    public class MbtMessageReceivedEventArgs : EventArgs
    {
        public MbtMessageReceivedEventArgs(MbtMessage message)
        {
            Message = message;
        }

        public MbtMessage Message { get; }
    }

    public interface IMBusTunnel
    {
        event EventHandler<MbtMessageReceivedEventArgs> OnMbtMessageReceived;

        bool IsTunnelEstablished { get; }

        bool OpenMBusTunnel(int baudRate);

        bool SendMBusFrame(byte[] frame);

        void CloseMBusTunnnel(bool waitForListener);
    }

    public class MBusTunnel : IMBusTunnel
    {
        private readonly ConnectionType _connectionType;
        private readonly int _pollInterval;
        private volatile bool _listening;
        private Thread _listener;

        /// <summary>
        /// registerTimeout: milliseconds between two looks into the mailbox.
        /// </summary>
        public MBusTunnel(IMailbox mailbox, ConnectionType connectionType, ushort registerTimeout)
        {
            Mailbox = mailbox;
            _connectionType = connectionType;
            _pollInterval = Math.Max(1, (int)registerTimeout);
        }

        public event EventHandler<MbtMessageReceivedEventArgs> OnMbtMessageReceived;

        public IMailbox Mailbox { get; }

        public bool IsTunnelEstablished { get; private set; }

        /// <summary>
        /// Asks the terminal to open the tunnel at this baud rate; IsTunnelEstablished turns true
        /// when it confirms.
        /// </summary>
        public bool OpenMBusTunnel(int baudRate)
        {
            if (!_listening)
            {
                _listening = true;
                _listener = new Thread(Listen) { IsBackground = true, Name = "MBusTunnel" };
                _listener.Start();
            }
            return Mailbox.Send(new byte[] { 0x01, (byte)_connectionType, (byte)baudRate, (byte)(baudRate >> 8), (byte)(baudRate >> 16), (byte)(baudRate >> 24) });
        }

        public bool SendMBusFrame(byte[] frame)
        {
            if (!IsTunnelEstablished)
                return false;
            byte[] message = new byte[frame.Length + 1];
            message[0] = 0x03;
            frame.CopyTo(message, 1);
            return Mailbox.Send(message);
        }

        public void CloseMBusTunnnel(bool waitForListener)
        {
            IsTunnelEstablished = false;
            _listening = false;
            if (Mailbox.IsOpen)
                Mailbox.Send(new byte[] { 0x02 });
            if (waitForListener && _listener != null && _listener != Thread.CurrentThread)
                _listener.Join(10 * _pollInterval + 1000);
            _listener = null;
        }

        private void Listen()
        {
            while (_listening)
            {
                byte[] message = null;
                try
                {
                    message = Mailbox.Receive();
                }
                catch (Exception)
                {
                    // A mailbox that cannot be read is tried again on the next round.
                }
                if (message == null || message.Length == 0)
                {
                    Thread.Sleep(_pollInterval);
                    continue;
                }
                if (message[0] == 0x81)
                    IsTunnelEstablished = message.Length > 1 && message[1] == 0;
                else if (message[0] == 0x83)
                    OnMbtMessageReceived?.Invoke(this, new MbtMessageReceivedEventArgs(new MbtIncomingMBusFragment(message)));
            }
        }
    }
}
