using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// UDP connector of the custom protocol: each write is one datagram to the device, and the
    /// bytes of the datagrams it sends back are read in order, as from a stream.
    /// </summary>
    public class UdpProtocolConnector : IProtocolConnector, IPackageReader
    {
        private readonly IPEndPoint _remote;
        private readonly Queue<byte> _received = new Queue<byte>();
        private readonly TraceLockObject _monitor = new TraceLockObject("UdpLock");
        private UdpClient _client;
        private int _readTimeout = -1;

        public bool Trace { get; set; }

        public CommunicationInterface ConnectInfo { get; set; }

        public UdpProtocolConnector(IPAddress address, int port)
        {
            _remote = new IPEndPoint(address, port);
        }

        public ResultInfo Connect()
        {
            Disconnect();
            MonitorExt.Enter(_monitor);
            try
            {
                // Bound to a free local port and to the device, so only its datagrams are read.
                _client = new UdpClient(0, _remote.AddressFamily);
                _client.Connect(_remote);
                return ResultInfo.OK;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("Udp Connect] " + _remote, exc);
                _client = null;
                return new ResultInfo(exc, SystemMessageId.CantConnect, new string[] { "Udp] " + _remote }, true);
            }
            finally
            {
                MonitorExt.Exit(_monitor);
            }
        }

        public bool IsOpen()
        {
            return _client != null;
        }

        public void Disconnect()
        {
            MonitorExt.Enter(_monitor);
            try
            {
                if (_client != null)
                {
                    _client.Close();
                    _client = null;
                }
                _received.Clear();
            }
            finally
            {
                MonitorExt.Exit(_monitor);
            }
        }

        /// <summary>
        /// Waits up to the timeout of the last read for the next byte; a missing one throws a
        /// TimeoutException, as the TCP connector does.
        /// </summary>
        public byte ReadByte()
        {
            if (_received.Count == 0)
            {
                UdpClient client = _client;
                if (client == null)
                    throw new TimeoutException("NotConnected]");
                client.Client.ReceiveTimeout = _readTimeout > 0 ? _readTimeout : 0;
                try
                {
                    IPEndPoint from = null;
                    foreach (byte b in client.Receive(ref from))
                        _received.Enqueue(b);
                }
                catch (SocketException)
                {
                    throw new TimeoutException("Udp] no data");
                }
                catch (ObjectDisposedException)
                {
                    throw new TimeoutException("Udp] closed");
                }
                if (_received.Count == 0)
                    throw new TimeoutException("Udp] empty datagram");
            }
            return _received.Dequeue();
        }

        public bool ReadBytes(byte[] data, int inPos, int inLength, int timeout)
        {
            _readTimeout = timeout;
            try
            {
                for (int i = 0; i < inLength; i++)
                    data[inPos + i] = ReadByte();
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        public IAsyncResult ReadBytesAsync(byte[] data, int inPos, int byte2Read, int timeout, AsyncCallback callback)
        {
            if (!IsOpen())
                return null;
            Task<int> read = Task.Run(() => ReadBytes(data, inPos, byte2Read, timeout) ? byte2Read : 0);
            if (callback != null)
                read.ContinueWith(t => callback(t));
            return read;
        }

        public int EndRead(IAsyncResult result)
        {
            return ((Task<int>)result).Result;
        }

        public bool Wait4Sync(byte[] sync, int timeout)
        {
            if (!IsOpen() && Connect().MustStop)
            {
                Thread.Sleep(timeout);
                return false;
            }
            _readTimeout = timeout;
            byte[] window = new byte[sync.Length];
            try
            {
                for (int x = 0; x < window.Length; x++)
                    window[x] = ReadByte();
                // The window slides along the received bytes until it equals the sync sequence.
                while (!window.SequenceEqual(sync))
                {
                    ArrayExt.ShiftLeft(window, window.Length);
                    window[window.Length - 1] = ReadByte();
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        public byte Wait4Any(byte[] sync, int timeout)
        {
            if (!IsOpen() && Connect().MustStop)
            {
                Thread.Sleep(timeout);
                return 0;
            }
            _readTimeout = timeout;
            try
            {
                while (true)
                {
                    byte b = ReadByte();
                    if (Array.IndexOf(sync, b) >= 0)
                        return b;
                }
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public bool WriteTimed(byte[] data, int timeout)
        {
            return WriteBytes(data, data.Length);
        }

        public bool WriteBytes(byte[] data)
        {
            return WriteBytes(data, data.Length);
        }

        public bool WriteBytes(byte[] data, int length)
        {
            try
            {
                if (!IsOpen() && Connect().MustStop)
                    return false;
                _client.Send(data, length);
                return true;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc("Udp Write] " + _remote, exc);
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Drops the bytes already received, in the queue and in the socket.
        /// </summary>
        public bool DiscardBuffer()
        {
            UdpClient client = _client;
            if (client == null)
                return false;
            _received.Clear();
            while (client.Available > 0)
            {
                IPEndPoint from = null;
                client.Receive(ref from);
            }
            return true;
        }
    }
}
