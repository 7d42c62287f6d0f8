/*
 * Serves Modbus TCP requests as a slave. A nested listener accepts clients and reads MBAP-framed
 * requests off each socket asynchronously. It hands each frame's unit id and PDU to the outer
 * class through the DataReceived event. The outer class filters by unit id and function code (read
 * holding or input registers, write single register, write multiple registers) and builds the
 * reply PDU with the Answer* methods. It then sends the reply behind a header that echoes the
 * request's transaction and protocol identifiers. Start, Stop and request handling share one lock,
 * so they never overlap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication.Modbus
{
    public partial class ModbusSlaveTCP : ModbusSlaveBase
    {
        /// <summary>
        /// Owns the listening socket and the connected clients; it is created once in the
        /// constructor, so repeated Start and Stop calls reuse the same listener.
        /// </summary>
        TCPHandler tcpHandler;
        /// <summary>
        /// Held by Start, Stop and TcpHandler_DataReceived. Requests from different clients arrive
        /// on separate callback threads, so they are processed one at a time and never while the
        /// listener is starting or stopping.
        /// </summary>
        private readonly TraceLockObject _lockTCPClient = new TraceLockObject(nameof(_lockTCPClient));
        byte[] all_data = new byte[110];

        public ModbusSlaveTCP(int slaveAddress, int port)
            : base()
        {
            _slaveAddress = slaveAddress;
            // Only the port is given, so the handler listens on all local interfaces and keeps
            // connections from any remote address.
            tcpHandler = new TCPHandler(port);
            tcpHandler.DataReceived += TcpHandler_DataReceived;
        }



        public override void Start(SchemaMfc schema)
        {

            MonitorExt.Enter(_lockTCPClient);

            try
            {
                _schema = schema;


                LogMfc.Debug("resetTCPClient start " + schema.ModbusSlaveAddress.ToString());
                // Cleared under the lock before the listener opens, so the first request handled
                // afterwards starts from an empty mapping.
                _registerPortMapping.Clear();
                // Connect logs and swallows its own errors, so a failure such as a port already in
                // use leaves IsRunning false instead of reaching the catch below.
                tcpHandler.Connect();
            }
            catch (Exception exp)
            {
                LogMfc.Debug("resetTCPClient exception" + exp.Message);
            }
            finally
            {
                MonitorExt.Exit(_lockTCPClient);
            }
        }

        public override void Stop()
        {
            MonitorExt.Enter(_lockTCPClient);

            try
            {
                LogMfc.Debug("resetTCPClient start ");
                // Closes client streams and stops the listener; the listening flag is cleared even
                // if stopping throws, and that exception then lands in the catch below.
                tcpHandler.Disconnect();
            }
            catch (Exception exp)
            {
                LogMfc.Debug("resetTCPClient exception" + exp.Message);
            }
            finally
            {
                MonitorExt.Exit(_lockTCPClient);
            }
        }

        public override bool IsRunning()
        {
            // Reflects only the handler's listening flag, which Connect sets and Disconnect or a
            // failed accept re-arm clears; it says nothing about connected clients.
            return ((tcpHandler != null) && (tcpHandler.IsOpen()));
        }





        /// <summary>
        /// Receives the unit id and PDU of one frame, with its MBAP header already decoded into
        /// message; bytes holds at least 6 entries because the reader drops shorter frames.
        /// </summary>
        void TcpHandler_DataReceived(NetworkStream stream, ModbusMessage message, byte[] bytes)
        {

            MonitorExt.Enter(_lockTCPClient);

            try
            {
                message.slaveAddress = bytes[0];
                message.functionCode = bytes[1];
                ushort[] obj = new ushort[1];
                // Bytes 2 and 3 carry the starting address high byte first. Swapping them before
                // the raw copy gives the big-endian value on a little-endian host: 0x00 0x6B
                // becomes 107.
                byte[] start_high = new byte[] { 0, bytes[2] };
                start_high[0] = bytes[3];


                Buffer.BlockCopy(start_high, 0, obj, 0, 2);
                message.startingAdress = obj[0];


                // Unit id 0 passes this filter along with this slave's own address; any other id
                // is ignored without a reply.
                if (message.slaveAddress == _slaveAddress || message.slaveAddress == 0)
                {
                    // Only the supported function codes reach the handler; any other code gets no
                    // reply, not even an exception response.
                    if (IsModbusRequest(message.functionCode))
                    {
                        HandleModbusMessage(stream, message, bytes);
                    }
                }

            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("TcpHandler_DataReceived", ex);
            }
            finally
            {
                MonitorExt.Exit(_lockTCPClient);
            }

        }

        /// <summary>
        /// Accepts 0x03 and 0x04 (read registers), 0x06 (write single register) and 0x10 (write
        /// multiple registers).
        /// </summary>
        private bool IsModbusRequest(byte functionCode)
        {
            if (functionCode == 0x03 || functionCode == 0x04 || functionCode == 0x06 || functionCode == 0x10)
            {
                return true;
            }
            return false;
        }





 
        /// <summary>
        /// Restarts listening on the same port; Disconnect closes the open client streams before
        /// the listener is started again.
        /// </summary>
        private void ResetTCPClients()
        {
            LogMfc.Debug("ResetTCPClients");
            tcpHandler.Disconnect();

            tcpHandler.Connect();


        }
        /// <summary>
        /// Dispatches on the function code and writes the reply to the stream the request came on.
        /// Each branch answers only when the unit id equals this slave's address exactly, so a
        /// frame with unit id 0 produces no reply here.
        /// </summary>
        private void HandleModbusMessage(NetworkStream stream, ModbusMessage message, byte[] bytes)
        {
            try
            {
                int[] words;
                int i, count;

                // The decimal byte dump is built only while tracing, because it concatenates a
                // string per byte.
                if (Trace)
                {
                    string tt = "";
                    count = bytes.Length;
                    for (i = 0; i < count; i++)
                    {
                        tt = tt + bytes[i].ToString() + " ";
                    }
                    LogMfc.Debug("ReceivedMessage " + tt);
                }


                byte Address;
                byte cCode;


                Address = bytes[0];

                cCode = bytes[1];
                switch (cCode)
                {
                    case 0x03://读输出寄存器

                    case 0x04:
                        {
                            // Read requests need only the first six bytes: unit id, function code,
                            // starting address and quantity, the last two each high byte then low
                            // byte.
                            int[] _words = new int[] { Address, cCode, bytes[2], bytes[3], bytes[4], bytes[5] };

                            if (_words[0] == _slaveAddress)
                            {
                                

                                // The function code is passed on because 0x03 and 0x04 share this
                                // branch.
                                byte[] sendbuffer = AnswerRead_Register(_words, cCode, true);
                                WriteResponse(stream, message, sendbuffer);
                            }

                            break;
                        }
                    case 0x06:
                        {
                            // For 0x06 the six bytes are unit id, function code, register address
                            // and the value to write.
                            int[] _words = new int[] { Address, cCode, bytes[2], bytes[3], bytes[4], bytes[5] };

                            if (_words[0] == _slaveAddress)
                            {
                                    
                                byte[] sendbuffer = AnswerWrite_Single_Registers(_words, true);
                                WriteResponse(stream, message, sendbuffer);
                            }
                            break;
                        }

                    case 0x10://写多个寄存器
                        {

                            // A write-multiple request carries a variable number of values, so the
                            // whole frame is widened byte by byte into ints rather than just its
                            // first six bytes.
                            words = new int[bytes.Length];
                            for (i = 0; i < words.Length; i++)
                            {
                                words[i] = bytes[i];
                            }



                            if (words[0] == _slaveAddress)
                            {
                                byte[] sendbuffer = AnswerWrite_Multiple_Registers(words, true);
                                WriteResponse(stream, message, sendbuffer);
                            }
                            break;
                        }
                }


            }
            catch (SystemException exp)
            {
                LogMfc.Debug("LogicMessage " + exp.Message);
            }

        }
        /// <summary>
        /// Prefixes the reply with a 6-byte MBAP header. The transaction and protocol identifiers
        /// are copied from the request, and the length equals the reply size, since the reply
        /// already starts with the unit id. A null or empty reply sends nothing, so the client gets
        /// no answer.
        /// </summary>
        private void WriteResponse(NetworkStream stream, ModbusMessage request, byte[] response)
        {
            if (response != null && response.Length != 0)
            {
                try
                {
                    byte[] result = new byte[response.Length + 6];
                    ushort[] obj = new ushort[1];
                    byte[] start_high = new byte[2];

                    obj[0] = request.transactionIdentifier;
                    // Each field is written high byte first; taking element 1, then element 0, of
                    // the raw copy gives that order on a little-endian host, so transaction 0x0102
                    // is sent as 0x01 0x02.
                    Buffer.BlockCopy(obj, 0, start_high, 0, 2);
                    result[0] = start_high[1];
                    result[1] = start_high[0];

                    obj[0] = request.protocolIdentifier;
                    Buffer.BlockCopy(obj, 0, start_high, 0, 2);
                    result[2] = start_high[1];
                    result[3] = start_high[0];

                    // Example: a 3-byte exception reply gives length 3 and a 9-byte frame on the
                    // wire.
                    obj[0] = (ushort)(response.Length);
                    Buffer.BlockCopy(obj, 0, start_high, 0, 2);
                    result[4] = start_high[1];
                    result[5] = start_high[0];

                    response.CopyTo(result, 6);
                    // Write errors, such as a client that has already gone, are caught below and
                    // only logged.
                    stream.Write(result, 0, result.Length);
                    if (Trace)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < result.Length; i++)
                        {
                            sb.Append(result[i]);
                            sb.Append(' ');
                        }

                        if (Trace)
                        {
                            LogMfc.Debug("Sended " + sb.ToString());
                        }
                    }
                }
                catch (SystemException exp)
                {
                    LogMfc.Debug("Sended Exception " + exp.Message);
                }
            }
        }

        /// <summary>
        /// Builds the exception reply from unit id, function code plus 0x80, and the exception
        /// code, so function 0x03 with code 2 gives {slave, 0x83, 0x02}. Convert.ToByte throws
        /// OverflowException if either computed value falls outside 0 to 255.
        /// </summary>
        protected override byte[] AnswerException(int msgExceptionSlave, int msgExceptioncode, byte ExceptionCode)
        {
            byte[] buffer;

            buffer = new byte[3];
            buffer[0] = Convert.ToByte(msgExceptionSlave);
            buffer[1] = Convert.ToByte(msgExceptioncode + 0x80);
            buffer[2] = ExceptionCode;
            return buffer;
        }


        /// <summary>
        /// Holds the decoded MBAP header of one received frame, plus the unit id, function code and
        /// starting address that TcpHandler_DataReceived fills in. WriteResponse echoes the header
        /// identifiers back in the reply.
        /// </summary>
        public class ModbusMessage
        {
            public DateTime timeStamp;
            public bool request;
            public ushort transactionIdentifier;
            public ushort protocolIdentifier;
            public ushort length;
            public byte slaveAddress;
            public byte functionCode;
            public ushort startingAdress;
        }

        public partial class TCPHandler
        {
            /// <summary>
            /// Clients that have sent data; guarded by _clientsLock and pruned of idle entries each
            /// time data arrives.
            /// </summary>
            private readonly List<ConnectedClient> _clients = new List<ConnectedClient>();
            private readonly object _clientsLock = new object();
            private DataReceivedDelegate dataReceived;
            private TcpListener listener;
            /// <summary>
            /// Set only from AddClient's return value after a read brings data.
            /// </summary>
            private int numberOfClients = 0;

            public TCPHandler(int port)
                : this(null, port)
            {

            }

            /// <summary>
            /// When not null, only connections whose remote host string equals this value are kept;
            /// others are dropped right after being accepted.
            /// </summary>
            public string ipAddress;
            private int _receiveTimeout;
            private int _port;
            private bool _isListening;
            public TCPHandler(string ipAddress, int port)
            {
                this.ipAddress = ipAddress;

                // Milliseconds, applied to each accepted socket and its stream; it also scales the
                // idle limit in IsClientTimedOut.
                ReceiveTimeout = 4000;
                SetPort(port);
                // Binds all local interfaces whatever ipAddress holds; ipAddress filters remote
                // peers, not the local binding.
                listener = new TcpListener(IPAddress.Any, Port);
                _isListening = false;
            }

            public event DataReceivedDelegate DataReceived
            {
                // Lock-free add: combines into a new delegate and publishes it with
                // CompareExchange, retrying if another thread changed the field in between, so
                // concurrent subscriptions are not lost.
                add
                {
                    DataReceivedDelegate @delegate;
                    DataReceivedDelegate obj = dataReceived;
                    do
                    {
                        @delegate = obj;
                        DataReceivedDelegate value2 = (DataReceivedDelegate)global::System.Delegate.Combine(@delegate, value);
                        obj = global::System.Threading.Interlocked.CompareExchange(ref dataReceived, value2, @delegate);
                    }
                    while ((object)obj != @delegate);
                }
                // Same retry loop, using Delegate.Remove instead of Combine.
                remove
                {
                    DataReceivedDelegate @delegate;
                    DataReceivedDelegate obj = dataReceived;
                    do
                    {
                        @delegate = obj;
                        DataReceivedDelegate value2 = (DataReceivedDelegate)global::System.Delegate.Remove(@delegate, value);
                        obj = global::System.Threading.Interlocked.CompareExchange(ref dataReceived, value2, @delegate);
                    }
                    while ((object)obj != @delegate);
                }
            }


            public int NumberOfConnectedClients
            {
                get
                {
                    return numberOfClients;
                }
                set
                {
                    numberOfClients = value;
                }
            }

            public int ReceiveTimeout
            {
                get
                {
                    return _receiveTimeout;
                }
                set
                {
                    _receiveTimeout = value;
                }
            }

            public int Port
            {
                get
                {
                    return _port;
                }
            }
            private void SetPort(int port)
            {
                _port = port;
            }

            /// <summary>
            /// Starts listening and arms the first asynchronous accept; each accept callback arms
            /// the next one, so one accept at a time is pending while listening. On failure the
            /// flag stays false and nothing is thrown to the caller.
            /// </summary>
            public void Connect()
            {
                try
                {
                    listener.Start();
                    _isListening = true;
                    listener.BeginAcceptTcpClient(AcceptTcpClientCallback, null);
                    LogMfc.Debug("Starting modbus server on " + Port.ToString());
                }
                catch (Exception ex)
                {
                    _isListening = false;
                    LogMfc.DebugExc("Error startign modbus server on " + Port.ToString(), ex);
                }
            }

            public bool IsOpen()
            {
                return _isListening;
            }

            /// <summary>
            /// Completes one accept, applies the address filter and the timeout, arms the next
            /// accept, then starts the first read for this client. ObjectDisposedException is the
            /// result when Disconnect stops the listener while an accept is pending.
            /// </summary>
            private void AcceptTcpClientCallback(IAsyncResult asyncResult)
            {
                TcpClient client = new TcpClient();
                try
                {
                    client = listener.EndAcceptTcpClient(asyncResult);
                    client.ReceiveTimeout = ReceiveTimeout;
                    string remoteAddress = client.Client.RemoteEndPoint.ToString();

                    if (ipAddress != null)
                    {
                        // Drops the port from the "host:port" endpoint string so only the host
                        // part is compared.
                        remoteAddress = remoteAddress.Split(':')[0];
                        if (remoteAddress != ipAddress)
                        {
                            client.Client.Disconnect(false);
                            if (_isListening)
                            {
                                listener.BeginAcceptTcpClient(AcceptTcpClientCallback, null);
                            }
                            return;
                        }
                    }

                    LogMfc.Debug("Accepted modbus connection from " + remoteAddress);


                }
                catch (ObjectDisposedException)
                {
                    LogMfc.Debug("AcceptTcpClientCallback port " + Port.ToString());

                }
                catch (Exception ex)
                {
                    LogMfc.DebugExc("Error accepting Client callback " + Port.ToString(), ex);
                }
                try
                {
                    // Checked again because Disconnect may have cleared the flag while this
                    // callback ran; in that case the accepted client is never read.
                    if (_isListening)
                    {
                        listener.BeginAcceptTcpClient(AcceptTcpClientCallback, null);

                        ConnectedClient connectedClient = new ConnectedClient(client);
                        NetworkStream stream = connectedClient.Stream;
                        stream.ReadTimeout = ReceiveTimeout;
                        // Reads up to one full receive buffer; AcceptDataCallback handles the data
                        // and arms each read after this one.
                        stream.BeginRead(connectedClient.Buffer, 0, connectedClient.Buffer.Length, AcceptDataCallback, connectedClient);
                    }
                }
                catch (Exception ex)
                {
                    _isListening = false;
                    LogMfc.DebugExc("BeginAcceptTcpClient error in port " + Port.ToString(), ex);
                }

            }
            /// <summary>
            /// Stamps the client with the current time, drops every entry idle past the limit, adds
            /// the client once and returns the resulting count.
            /// </summary>
            private int AddClient(ConnectedClient client)
            {
                lock (_clientsLock)
                {
                    client.UpdateActivity(DateTime.Now.Ticks);

                    try
                    {
                        // The caller's own stamp was just refreshed, so it is never pruned in this
                        // call.
                        _clients.RemoveAll(IsClientTimedOut);
                    }
                    catch (Exception ex)
                    {
                        LogMfc.DebugExc("AddClient exception in port " + Port.ToString(), ex);
                    }

                    if (!_clients.Contains(client))
                    {
                        _clients.Add(client);
                    }


                    return _clients.Count;
                }
            }

            /// <summary>
            /// Completes one read and drops the client on a closed stream or a zero-byte read.
            /// Otherwise it splits the buffer into MBAP frames and raises DataReceived for each
            /// one. Then it arms the next read while the socket still reports connected.
            /// </summary>
            private void AcceptDataCallback(IAsyncResult asyncResult)
            {
                ConnectedClient client = asyncResult.AsyncState as ConnectedClient;
                if (client != null)
                {
                    try
                    {
                        if (client.Stream == null)
                        {
                            lock (_clientsLock)
                            {
                                if (_clients.Contains(client))
                                {
                                    _clients.Remove(client);
                                }
                            }

                            LogTCPDisconnect(client);
                            return;
                        }

                        int reads = client.Stream.EndRead(asyncResult);
                        // Zero bytes means the peer closed the connection, so no further read is
                        // armed.
                        if (reads == 0)
                        {
                            lock (_clientsLock)
                            {
                                if (_clients.Contains(client))
                                {
                                    _clients.Remove(client);
                                }
                            }

                            LogTCPDisconnect(client);

                            return;
                        }
                        NumberOfConnectedClients = AddClient(client);

                        int receivedTotal;
                        byte[] headerBytes = new byte[6];
                        ushort[] headerShorts = new ushort[1];
                        byte[] tmp = new byte[2];

                        receivedTotal = 0;
                        if (client.Buffer != null)
                        {
                            // Loops while a header and at least one more byte remain. Example: 24
                            // bytes holding two frames with length 6 give frames at offsets 0 and
                            // 12; after the second, receivedTotal is 24 and the loop ends.
                            while (reads > receivedTotal + 6)
                            {
                                Buffer.BlockCopy(client.Buffer, receivedTotal, headerBytes, 0, 6);

                                ModbusMessage message = new ModbusMessage();
                                message.timeStamp = DateTime.Now;
                                message.request = true;

                                tmp[1] = headerBytes[0];
                                tmp[0] = headerBytes[1];
                                Buffer.BlockCopy(tmp, 0, headerShorts, 0, 2);
                                message.transactionIdentifier = headerShorts[0];
                                tmp[1] = headerBytes[2];
                                tmp[0] = headerBytes[3];
                                Buffer.BlockCopy(tmp, 0, headerShorts, 0, 2);
                                message.protocolIdentifier = headerShorts[0];
                                tmp[1] = headerBytes[4];
                                tmp[0] = headerBytes[5];
                                Buffer.BlockCopy(tmp, 0, headerShorts, 0, 2);
                                // The length counts the unit id and PDU bytes that follow the
                                // header, not the header itself.
                                message.length = headerShorts[0];

                                int msgStart = receivedTotal + 6;
                                receivedTotal = msgStart + message.length;

                                // Frames under 6 bytes cannot hold unit id, function code, address
                                // and quantity, so they are skipped; a frame running past the
                                // bytes read in this call is skipped too.
                                if (message.length >= 6 && receivedTotal <= reads)
                                {
                                    byte[] bytes = new byte[message.length];
                                    Buffer.BlockCopy(client.Buffer, msgStart, bytes, 0, message.length);

                                    try
                                    {
                                        // The handler runs on this callback thread, so the next
                                        // read is not armed until every frame in the buffer has
                                        // been answered.
                                        if (dataReceived != null)
                                            dataReceived(client.Stream, message, bytes);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogMfc.DebugExc("Error with dataReceived delegate in port " + Port.ToString(), ex);
                                    }
                                }
                                else
                                {
                                    LogMfc.Debug("skipping invalid modbus message received (reads: " + reads.ToString() + ", received: " + receivedTotal.ToString() + ", message.length: " + message.length.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMfc.DebugExc("Error EndReadCallback in port " + Port.ToString(), ex);
                    }

                    try
                    {
                        // Re-arms only while the socket still reports connected; otherwise the
                        // client is logged as closed and left in the list for the idle pruning in
                        // AddClient.
                        if (client.Stream == null || client.TcpClient == null || !client.TcpClient.Connected || client.TcpClient.Client == null || client.TcpClient.Client.RemoteEndPoint == null)
                        {
                            LogTCPDisconnect(client);
                            return;
                        }
                        client.Stream.BeginRead(client.Buffer, 0, client.Buffer.Length, AcceptDataCallback, client);
                    }
                    catch (Exception ex)
                    {
                        LogMfc.DebugExc("Error BeginReadCallback in port " + Port.ToString(), ex);
                    }
                }
            }


            private static void LogTCPDisconnect(ConnectedClient client)
            {
                if (client.TcpClient != null && client.TcpClient.Client != null && client.TcpClient.Client.RemoteEndPoint != null)
                {
                    LogMfc.Debug("Closing TCP Connection " + client.TcpClient.Client.RemoteEndPoint.ToString());
                    return;

                }
                LogMfc.Debug("Closing TCP Connection ");
            }

            /// <summary>
            /// Closes each client stream at once and stops the listener, but leaves the client list
            /// as it is. A client whose stream is already null throws; that exception is logged per
            /// client so the rest are still closed.
            /// </summary>
            public void Disconnect()
            {
                try
                {
                    foreach (ConnectedClient client in _clients)
                    {
                        try
                        {
                            client.Stream.Close(0);
                        }
                        catch (Exception ex)
                        {
                            LogMfc.DebugExc("Disconnect_Clients exception in port " + Port.ToString(), ex);
                        }
                    }
                    listener.Stop();
                }
                finally
                {
                    _isListening = false;
                }
            }

            /// <summary>
            /// A client is stale once idle longer than 100 times ReceiveTimeout milliseconds; with
            /// the default 4000 that is 400000 ms, about 6.7 minutes. Null entries count as stale,
            /// so RemoveAll drops them.
            /// </summary>
            private bool IsClientTimedOut(ConnectedClient client)
            {
                if (client != null)
                {
                    return ((DateTime.Now.Ticks - client.LastActivity) / TimeSpan.TicksPerMillisecond) > 100 * ReceiveTimeout;
                }

                return true;
            }

            public delegate void DataReceivedDelegate(NetworkStream stream, ModbusMessage message, byte[] bytes);
            internal sealed partial class ConnectedClient
            {
                private readonly TcpClient _tcpClient;
                private readonly byte[] _buffer;
                private long _lastActivity;
                public ConnectedClient(TcpClient client)
                {
                    _tcpClient = client;
                    int receiveBufferSize = client.ReceiveBufferSize;
                    // The read buffer matches the socket's receive buffer size, so one read can
                    // hold several frames.
                    _buffer = new byte[receiveBufferSize];
                }

                public TcpClient TcpClient => _tcpClient;

                /// <summary>
                /// Null once the connection is closed.
                /// </summary>
                public NetworkStream Stream => _tcpClient.Connected ? _tcpClient.GetStream() : null;

                public byte[] Buffer => _buffer;

                /// <summary>
                /// Ticks of the last data received; the timeout check compares it with now.
                /// </summary>
                public long LastActivity => Interlocked.Read(ref _lastActivity);

                public void UpdateActivity(long ticks)
                {
                    // Interlocked.Exchange here and Interlocked.Read in LastActivity keep the
                    // 64-bit value whole across threads, even on 32-bit platforms.
                    Interlocked.Exchange(ref _lastActivity, ticks);
                }

            }
        }




    }
}
