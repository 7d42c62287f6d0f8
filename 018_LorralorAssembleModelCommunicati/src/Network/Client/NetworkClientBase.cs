using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Network.SocketManager;
using static Lorralor.Assemble.Model.Communication.Network.Client.CommunicationSettings;

namespace Lorralor.Assemble.Model.Communication.Network.Client
{
    /// <summary>
    /// A TCP link that sends and reads whole messages framed by ApplicationLayerTransmitionControl
    /// and reports each step through OnClientEvent.
    /// </summary>
    public class NetworkClientBase
    {
        public enum ClientEventTypeEnum
        {
            NewConnection,
            ConnectionError,
            ReceivedData,
            SentData,
            ChennelRemoteSideClosed,
            Error
        }

        public delegate void DelegateClientEventMethod(ClientEventTypeEnum eventType, object eventData);

        public event DelegateClientEventMethod OnClientEvent;

        private readonly object _sendLock = new object();
        private readonly object _receiveLock = new object();
        private readonly Socket _socket;
        private EndPointsLink _endPointsLink;

        public NetworkClientBase(CommunicationSettings communicationSettings)
        {
            ClientCommunicationSettings = communicationSettings;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Attaches to a socket a listener has accepted.
        /// </summary>
        public NetworkClientBase(Socket connectedSocket, CommunicationSettings communicationSettings)
        {
            ClientCommunicationSettings = communicationSettings;
            _socket = connectedSocket;
            _endPointsLink = new EndPointsLink((IPEndPoint)_socket.LocalEndPoint, (IPEndPoint)_socket.RemoteEndPoint);
        }

        public Socket Socket => _socket;

        public CommunicationSettings ClientCommunicationSettings { get; set; }

        /// <summary>
        /// Local and remote end of the link; null until connected.
        /// </summary>
        public EndPointsLink ClientEndPointsLink => _endPointsLink;

        /// <summary>
        /// Reports NewConnection or ConnectionError, from a worker thread when the connect flow is
        /// asynchronous.
        /// </summary>
        public void Connect(IPEndPoint remoteEndPoint)
        {
            if (ClientCommunicationSettings.ConnectFlow == SocketOperationFlow.Asynchronous)
            {
                new Thread(() => ConnectNow(remoteEndPoint)) { IsBackground = true, Name = "NetworkClientBase.Connect" }.Start();
            }
            else
            {
                ConnectNow(remoteEndPoint);
            }
        }

        private void ConnectNow(IPEndPoint remoteEndPoint)
        {
            try
            {
                _socket.NoDelay = ClientCommunicationSettings.NoDelay;
                _socket.Connect(remoteEndPoint);
                _endPointsLink = new EndPointsLink((IPEndPoint)_socket.LocalEndPoint, (IPEndPoint)_socket.RemoteEndPoint);
            }
            catch (Exception e)
            {
                Raise(ClientEventTypeEnum.ConnectionError, e.Message);
                return;
            }
            Raise(ClientEventTypeEnum.NewConnection, _endPointsLink);
        }

        /// <summary>
        /// Whether the remote end accepts a connection within timeout ms; raises no events.
        /// </summary>
        public bool TestConnect(IPEndPoint remoteEndPoint, int timeout)
        {
            try
            {
                IAsyncResult result = _socket.BeginConnect(remoteEndPoint, null, null);
                if (!result.AsyncWaitHandle.WaitOne(timeout))
                {
                    _socket.Close();
                    return false;
                }
                _socket.EndConnect(result);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the data as one message; a socket error is thrown to the caller.
        /// </summary>
        public void Send(byte[] data)
        {
            byte[] frame = ApplicationLayerTransmitionControl.AddPrefix(data);
            lock (_sendLock)
            {
                int sent = 0;
                while (sent < frame.Length)
                {
                    sent += _socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                }
            }
            Raise(ClientEventTypeEnum.SentData, data, ClientCommunicationSettings.SendFlow);
        }

        /// <summary>
        /// Reads one message, waiting up to the socket's ReceiveTimeout, and reports it as
        /// ReceivedData on the calling thread. False on a timeout, when the other side has closed
        /// (ChennelRemoteSideClosed) or on a socket error (Error).
        /// </summary>
        public bool Receive()
        {
            byte[] data;
            lock (_receiveLock)
            {
                try
                {
                    byte[] count = ReadExactly(1);
                    byte[] length = count == null ? null : ReadExactly(count[0]);
                    data = length == null ? null : ReadExactly(length.ConvertByteArrayToInt());
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
                {
                    return false;
                }
                catch (SocketException e)
                {
                    Raise(ClientEventTypeEnum.Error, e.Message);
                    return false;
                }
            }
            if (data == null)
            {
                Raise(ClientEventTypeEnum.ChennelRemoteSideClosed, null);
                return false;
            }
            Raise(ClientEventTypeEnum.ReceivedData, data);
            return true;
        }

        /// <summary>
        /// Null when the other side closes first.
        /// </summary>
        private byte[] ReadExactly(int length)
        {
            byte[] buffer = new byte[length];
            int read = 0;
            while (read < length)
            {
                int received = _socket.Receive(buffer, read, length - read, SocketFlags.None);
                if (received == 0)
                {
                    return null;
                }
                read += received;
            }
            return buffer;
        }

        public void Disconnect()
        {
            if (ClientCommunicationSettings.DisconnectFlow == SocketOperationFlow.Asynchronous)
            {
                ThreadPool.QueueUserWorkItem(_ => Close());
            }
            else
            {
                Close();
            }
        }

        private void Close()
        {
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // not connected or closed already
            }
            _socket.Close();
        }

        private void Raise(ClientEventTypeEnum eventType, object eventData, SocketOperationFlow flow = SocketOperationFlow.Synchronous)
        {
            DelegateClientEventMethod handler = OnClientEvent;
            if (handler == null)
            {
                return;
            }
            if (flow == SocketOperationFlow.Asynchronous)
            {
                ThreadPool.QueueUserWorkItem(_ => handler(eventType, eventData));
            }
            else
            {
                handler(eventType, eventData);
            }
        }
    }
}
