using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Velvodor.OCPP16.TCP
{
    /// <summary>
    /// OCPP-J listener of the central system: charge points connect by WebSocket (RFC 6455) to
    /// ws://host:port/.../ChargePointID; with a certificate, by wss.
    /// </summary>
    public class OCPP_TcpServer : IOCPP_Listener
    {
        private readonly IPEndPoint _endPoint;
        private readonly X509Certificate _certificate;
        private readonly List<Connection> _connections = new List<Connection>();
        private TcpListener _listener;

        public OCPP_TcpServer(OCPP_Manager manager, IPEndPoint endPoint, X509Certificate certificate)
        {
            Manager = manager;
            _endPoint = endPoint;
            _certificate = certificate;
        }

        public OCPP_Manager Manager { get; }

        public void StartListener()
        {
            _listener = new TcpListener(_endPoint);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "OCPP listener " + _endPoint }.Start(_listener);
        }

        /// <summary>
        /// Stops accepting and closes the open connections.
        /// </summary>
        public void StopListener()
        {
            _listener?.Stop();
            _listener = null;
            lock (_connections)
            {
                foreach (var connection in _connections.ToArray())
                    connection.Dispose();
            }
        }

        private void AcceptLoop(object listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = ((TcpListener)listener).AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection(client);
            try
            {
                Stream stream = client.GetStream();
                if (_certificate != null)
                {
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(_certificate);
                    stream = ssl;
                }
                connection.Stream = stream;

                // The opening handshake: "GET /OCPP/<ChargePointID> HTTP/1.1" and headers.
                string[] lines = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 1; i < lines.Length; i++)
                {
                    int colon = lines[i].IndexOf(':');
                    if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
                string[] requestLine = lines[0].Split(' ');
                headers.TryGetValue("Sec-WebSocket-Key", out string key);
                if (requestLine.Length < 2 || key == null)
                {
                    WriteHead(stream, "HTTP/1.1 400 Bad Request\r\n");
                    return;
                }
                string path = requestLine[1].TrimEnd('/');
                string chargePointID = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
                connection.ChargingPoint = Manager.ConnectChargePoint(this, chargePointID, connection);
                if (connection.ChargingPoint == null)
                {
                    WriteHead(stream, "HTTP/1.1 404 Not Found\r\n");
                    return;
                }
                string accept;
                using (var sha1 = SHA1.Create())
                    accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                headers.TryGetValue("Sec-WebSocket-Protocol", out string protocols);
                WriteHead(stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n"
                    + (protocols != null && protocols.Contains("ocpp1.6") ? "Sec-WebSocket-Protocol: ocpp1.6\r\n" : ""));

                lock (_connections) _connections.Add(connection);
                LogOCPP.Debug(chargePointID + ": connected from " + client.Client.RemoteEndPoint);
                connection.Run();
            }
            catch (Exception ex)
            {
                LogOCPP.Debug("OCPP connection ended: " + ex.Message);
            }
            finally
            {
                lock (_connections) _connections.Remove(connection);
                connection.Dispose();
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0 || head.Length > 8192) throw new IOException("Incomplete WebSocket handshake");
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static void WriteHead(Stream stream, string head)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(head + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// One charge point's connection: it reads its frames on the serving thread and sends the
        /// replies and the frames of the charging point's ClientQueue.
        /// </summary>
        private sealed class Connection : OCPP_ProcessorBase
        {
            private const int MaxFrame = 1 << 20;
            private readonly TcpClient _client;
            private readonly object _sendLock = new object();
            private volatile bool _closed;

            public Connection(TcpClient client)
            {
                _client = client;
            }

            public Stream Stream;
            public IOCPP_ChargingPoint ChargingPoint;

            public void Run()
            {
                var chargingPoint = (IOCPP_ChargingPointServer)ChargingPoint;
                chargingPoint.ClientState = ConnectionStates.Connected;
                new Thread(SendQueue) { IsBackground = true }.Start(chargingPoint);
                try
                {
                    var message = new MemoryStream();
                    while (!_closed)
                    {
                        int opcode = ReadFrame(out byte[] payload, out bool final);
                        if (opcode == 8)
                        {
                            Send(8, payload);
                            return;
                        }
                        if (opcode == 9)
                            Send(10, payload);
                        if (opcode > 2)
                            continue;
                        message.Write(payload, 0, payload.Length);
                        if (message.Length > MaxFrame) throw new IOException("WebSocket message too long");
                        if (!final)
                            continue;
                        string reply = Receive(ChargingPoint, Encoding.UTF8.GetString(message.ToArray()), true);
                        message.SetLength(0);
                        if (reply != null)
                            Send(1, Encoding.UTF8.GetBytes(reply));
                    }
                }
                finally
                {
                    _closed = true;
                    chargingPoint.ClientState = ConnectionStates.Disconnected;
                }
            }

            private void SendQueue(object chargingPoint)
            {
                var queue = ((IOCPP_ChargingPointServer)chargingPoint).ClientQueue;
                try
                {
                    while (!_closed)
                    {
                        if (queue.TryDequeue(out JArray frame))
                            Send(1, Encoding.UTF8.GetBytes(JSON2String(frame, null)));
                        else
                            Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    LogOCPP.Debug("OCPP send failed: " + ex.Message);
                }
            }

            /// <summary>
            /// One frame; the frames of a charge point are masked.
            /// </summary>
            private int ReadFrame(out byte[] payload, out bool final)
            {
                byte[] head = ReadExactly(2);
                final = (head[0] & 0x80) != 0;
                long length = head[1] & 0x7F;
                if (length == 126)
                    length = (ReadExactly(1)[0] << 8) | ReadExactly(1)[0];
                else if (length == 127)
                {
                    length = 0;
                    foreach (byte b in ReadExactly(8)) length = (length << 8) | b;
                }
                if (length < 0 || length > MaxFrame) throw new IOException("WebSocket frame too long");
                byte[] mask = (head[1] & 0x80) != 0 ? ReadExactly(4) : null;
                payload = ReadExactly((int)length);
                for (int i = 0; mask != null && i < payload.Length; i++)
                    payload[i] ^= mask[i % 4];
                return head[0] & 0x0F;
            }

            private byte[] ReadExactly(int count)
            {
                var buffer = new byte[count];
                for (int read = 0, n; read < count; read += n)
                    if ((n = Stream.Read(buffer, read, count - read)) <= 0) throw new IOException("Connection closed");
                return buffer;
            }

            private void Send(int opcode, byte[] payload)
            {
                var frame = new MemoryStream();
                frame.WriteByte((byte)(0x80 | opcode));
                if (payload.Length < 126)
                    frame.WriteByte((byte)payload.Length);
                else if (payload.Length <= 0xFFFF)
                {
                    frame.WriteByte(126);
                    frame.WriteByte((byte)(payload.Length >> 8));
                    frame.WriteByte((byte)payload.Length);
                }
                else
                {
                    frame.WriteByte(127);
                    for (int shift = 56; shift >= 0; shift -= 8) frame.WriteByte((byte)((long)payload.Length >> shift));
                }
                frame.Write(payload, 0, payload.Length);
                lock (_sendLock)
                {
                    Stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
                    Stream.Flush();
                }
            }

            public override void Dispose()
            {
                _closed = true;
                _client.Close();
            }
        }
    }
}
