// Stands for MQTTnet 3.1 (MQTTnet.Client): IMqttClient, its extension methods and an MQTT 3.1.1 client over TCP or TLS.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Subscribing;
using MQTTnet.Client.Unsubscribing;
using MQTTnet.Packets;

namespace MQTTnet.Client
{
    public interface IMqttClient : IDisposable
    {
        bool IsConnected { get; }

        IMqttClientOptions Options { get; }

        Action<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceivedHandler { get; set; }

        Action<MqttClientConnectedEventArgs> ConnectedHandler { get; set; }

        Action<MqttClientDisconnectedEventArgs> DisconnectedHandler { get; set; }

        Task ConnectAsync(IMqttClientOptions options, CancellationToken cancellationToken);

        Task DisconnectAsync(MqttClientDisconnectOptions options, CancellationToken cancellationToken);

        Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken);

        Task SubscribeAsync(MqttClientSubscribeOptions options, CancellationToken cancellationToken);

        Task UnsubscribeAsync(MqttClientUnsubscribeOptions options, CancellationToken cancellationToken);
    }

    public static class MqttClientExtensions
    {
        public static IMqttClient UseApplicationMessageReceivedHandler(this IMqttClient client, Action<MqttApplicationMessageReceivedEventArgs> handler)
        {
            client.ApplicationMessageReceivedHandler = handler;
            return client;
        }

        public static IMqttClient UseConnectedHandler(this IMqttClient client, Action<MqttClientConnectedEventArgs> handler)
        {
            client.ConnectedHandler = handler;
            return client;
        }

        public static IMqttClient UseDisconnectedHandler(this IMqttClient client, Action<MqttClientDisconnectedEventArgs> handler)
        {
            client.DisconnectedHandler = handler;
            return client;
        }

        public static Task PublishAsync(this IMqttClient client, MqttApplicationMessage applicationMessage)
            => client.PublishAsync(applicationMessage, CancellationToken.None);

        /// <summary>Publishes the text at most once (QoS 0).</summary>
        public static Task PublishAsync(this IMqttClient client, string topic, string payload)
            => client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build(), CancellationToken.None);

        public static Task DisconnectAsync(this IMqttClient client, MqttClientDisconnectOptions options)
            => client.DisconnectAsync(options, CancellationToken.None);
    }

    /// <summary>
    /// Each call does its work on the caller's thread and returns a finished task. A receive thread reads
    /// the broker's packets and completes the acknowledgements callers wait for; received application
    /// messages go to the handler on a thread of their own, in order, so a handler may publish and wait.
    /// </summary>
    internal sealed class MqttClient : IMqttClient
    {
        private static readonly string[] RefusalReasons = { null, "unacceptable protocol version", "identifier rejected", "server unavailable", "bad user name or password", "not authorized" };

        private readonly object stateLock = new object();
        private readonly object writeLock = new object();
        private readonly Dictionary<ushort, TaskCompletionSource<MqttPacket>> pending = new Dictionary<ushort, TaskCompletionSource<MqttPacket>>();
        private MqttClientOptions options;
        private TcpClient tcpClient;
        private Stream stream;
        private Timer keepAliveTimer;
        private BlockingCollection<MqttApplicationMessage> received;
        private ushort lastPacketId;
        private volatile bool connected;

        public bool IsConnected => connected;

        public IMqttClientOptions Options => options;

        public Action<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceivedHandler { get; set; }

        public Action<MqttClientConnectedEventArgs> ConnectedHandler { get; set; }

        public Action<MqttClientDisconnectedEventArgs> DisconnectedHandler { get; set; }

        public Task ConnectAsync(IMqttClientOptions clientOptions, CancellationToken cancellationToken) => Run(() => Connect((MqttClientOptions)clientOptions));

        public Task DisconnectAsync(MqttClientDisconnectOptions disconnectOptions, CancellationToken cancellationToken) => Run(() =>
        {
            if (connected)
            {
                try
                {
                    Send(MqttPacket.Build(MqttPacketType.Disconnect, 0));
                }
                catch (IOException)
                {
                }
                Close(null, null);
            }
        });

        public Task PublishAsync(MqttApplicationMessage message, CancellationToken cancellationToken) => Run(() => Publish(message));

        public Task SubscribeAsync(MqttClientSubscribeOptions subscribeOptions, CancellationToken cancellationToken) => Run(() =>
        {
            MqttPacket ack = Request(id => MqttPacket.Build(MqttPacketType.Subscribe, 0x02, b =>
            {
                MqttPacket.WriteUInt16(b, id);
                foreach (string filter in subscribeOptions.TopicFilters)
                {
                    MqttPacket.WriteString(b, filter);
                    b.WriteByte(0);
                }
            }));
            // A return code of 0x80 means the broker did not grant that filter.
            if (ack.Body.Skip(2).Any(code => code == 0x80))
            {
                throw new InvalidOperationException("The broker refused the subscription to " + string.Join(", ", subscribeOptions.TopicFilters) + ".");
            }
        });

        public Task UnsubscribeAsync(MqttClientUnsubscribeOptions unsubscribeOptions, CancellationToken cancellationToken) => Run(() =>
            Request(id => MqttPacket.Build(MqttPacketType.Unsubscribe, 0x02, b =>
            {
                MqttPacket.WriteUInt16(b, id);
                foreach (string filter in unsubscribeOptions.TopicFilters)
                {
                    MqttPacket.WriteString(b, filter);
                }
            })));

        public void Dispose() => Close(null, null);

        private static Task Run(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        private static int Milliseconds(TimeSpan time) => time > TimeSpan.Zero ? (int)Math.Min(time.TotalMilliseconds, int.MaxValue) : Timeout.Infinite;

        private void Connect(MqttClientOptions clientOptions)
        {
            if (connected)
            {
                throw new InvalidOperationException("The client is already connected.");
            }
            options = clientOptions;
            int timeout = Milliseconds(clientOptions.CommunicationTimeout);
            var tcp = clientOptions.Tcp.AddressFamily == AddressFamily.Unspecified ? new TcpClient() : new TcpClient(clientOptions.Tcp.AddressFamily);
            try
            {
                if (!tcp.ConnectAsync(clientOptions.Tcp.Server, clientOptions.Tcp.Port).Wait(timeout))
                {
                    throw new TimeoutException("Connecting to " + clientOptions.Tcp.Server + ":" + clientOptions.Tcp.Port + " timed out.");
                }
                Stream s = tcp.GetStream();
                if (clientOptions.Tls.UseTls)
                {
                    var ssl = new SslStream(s, false);
                    var certificates = new X509CertificateCollection();
                    foreach (X509Certificate certificate in clientOptions.Tls.Certificates ?? Enumerable.Empty<X509Certificate>())
                    {
                        certificates.Add(certificate);
                    }
                    ssl.AuthenticateAsClient(clientOptions.Tcp.Server, certificates, clientOptions.Tls.SslProtocol, false);
                    s = ssl;
                }
                s.ReadTimeout = timeout;
                byte[] connect = ConnectPacket(clientOptions);
                s.Write(connect, 0, connect.Length);
                s.Flush();
                MqttPacket ack = MqttPacket.Read(s);
                if (ack == null || ack.Type != MqttPacketType.ConnAck || ack.Body.Length < 2)
                {
                    throw new IOException("The broker did not acknowledge the connection.");
                }
                byte code = ack.Body[1];
                if (code != 0)
                {
                    string reason = code < RefusalReasons.Length ? RefusalReasons[code] : "reason unknown";
                    throw new IOException("The broker refused the connection: " + reason + " (" + code + ").");
                }
                // Without a packet for one and a half keep-alive periods the connection counts as lost.
                int keepAlive = Milliseconds(clientOptions.KeepAlivePeriod);
                s.ReadTimeout = keepAlive == Timeout.Infinite ? Timeout.Infinite : keepAlive + keepAlive / 2;
                var queue = new BlockingCollection<MqttApplicationMessage>();
                lock (stateLock)
                {
                    tcpClient = tcp;
                    stream = s;
                    received = queue;
                    connected = true;
                    if (keepAlive != Timeout.Infinite)
                    {
                        keepAliveTimer = new Timer(_ => SendPing(), null, keepAlive / 2, keepAlive / 2);
                    }
                }
                new Thread(() => ReadLoop(s, queue)) { IsBackground = true, Name = "MQTT receive" }.Start();
                new Thread(() => Dispatch(queue)) { IsBackground = true, Name = "MQTT dispatch" }.Start();
            }
            catch
            {
                tcp.Close();
                throw;
            }
            Invoke(ConnectedHandler, new MqttClientConnectedEventArgs());
        }

        private static byte[] ConnectPacket(MqttClientOptions o)
        {
            bool withUser = !string.IsNullOrEmpty(o.UserName);
            bool withPassword = withUser && !string.IsNullOrEmpty(o.Password);
            byte flags = (byte)((withUser ? 0x80 : 0) | (withPassword ? 0x40 : 0) | (o.CleanSession ? 0x02 : 0));
            return MqttPacket.Build(MqttPacketType.Connect, 0, b =>
            {
                MqttPacket.WriteString(b, "MQTT");
                b.WriteByte(4);
                b.WriteByte(flags);
                MqttPacket.WriteUInt16(b, (int)Math.Min(o.KeepAlivePeriod.TotalSeconds, ushort.MaxValue));
                MqttPacket.WriteString(b, o.ClientId);
                if (withUser)
                {
                    MqttPacket.WriteString(b, o.UserName);
                }
                if (withPassword)
                {
                    MqttPacket.WriteString(b, o.Password);
                }
            });
        }

        private void Publish(MqttApplicationMessage message)
        {
            if (string.IsNullOrEmpty(message.Topic) || message.Topic.IndexOfAny(new[] { '+', '#' }) >= 0)
            {
                throw new ArgumentException("A publish topic must not be empty nor hold wildcards: '" + message.Topic + "'.");
            }
            byte[] payload = message.Payload ?? new byte[0];
            if (message.QualityOfServiceLevel == 0)
            {
                Send(MqttPacket.Build(MqttPacketType.Publish, 0, b =>
                {
                    MqttPacket.WriteString(b, message.Topic);
                    b.Write(payload, 0, payload.Length);
                }));
                return;
            }
            Request(id => MqttPacket.Build(MqttPacketType.Publish, 0x02, b =>
            {
                MqttPacket.WriteString(b, message.Topic);
                MqttPacket.WriteUInt16(b, id);
                b.Write(payload, 0, payload.Length);
            }));
        }

        /// <summary>Sends a packet with a new packet identifier and waits for the broker's acknowledgement.</summary>
        private MqttPacket Request(Func<ushort, byte[]> build)
        {
            var answer = new TaskCompletionSource<MqttPacket>();
            ushort id;
            lock (pending)
            {
                do
                {
                    id = ++lastPacketId;
                }
                while (id == 0 || pending.ContainsKey(id));
                pending[id] = answer;
            }
            try
            {
                Send(build(id));
                if (!answer.Task.Wait(Milliseconds(options.CommunicationTimeout)))
                {
                    throw new TimeoutException("The broker did not acknowledge packet " + id + " in time.");
                }
                return answer.Task.Result;
            }
            finally
            {
                lock (pending)
                {
                    pending.Remove(id);
                }
            }
        }

        private void Send(byte[] packet)
        {
            lock (writeLock)
            {
                Stream s = stream;
                if (s == null || !connected)
                {
                    throw new InvalidOperationException("The MQTT client is not connected.");
                }
                s.Write(packet, 0, packet.Length);
                s.Flush();
            }
        }

        private void SendPing()
        {
            try
            {
                Send(MqttPacket.Build(MqttPacketType.PingReq, 0));
            }
            catch (Exception)
            {
                // A broken connection is noticed and reported by the receive thread.
            }
        }

        private void ReadLoop(Stream s, BlockingCollection<MqttApplicationMessage> queue)
        {
            Exception error;
            try
            {
                MqttPacket packet;
                while ((packet = MqttPacket.Read(s)) != null)
                {
                    switch (packet.Type)
                    {
                        case MqttPacketType.Publish:
                            queue.Add(ReadPublish(packet));
                            break;
                        case MqttPacketType.PubAck:
                        case MqttPacketType.SubAck:
                        case MqttPacketType.UnsubAck:
                            TaskCompletionSource<MqttPacket> answer;
                            lock (pending)
                            {
                                pending.TryGetValue(MqttPacket.ReadUInt16(packet.Body, 0), out answer);
                            }
                            answer?.TrySetResult(packet);
                            break;
                    }
                }
                error = new EndOfStreamException("The broker closed the connection.");
            }
            catch (Exception ex)
            {
                error = ex;
            }
            Close(s, error);
        }

        private MqttApplicationMessage ReadPublish(MqttPacket packet)
        {
            int qos = (packet.Flags >> 1) & 0x03;
            int pos = 0;
            string topic = MqttPacket.ReadString(packet.Body, ref pos);
            if (qos > 0)
            {
                ushort id = MqttPacket.ReadUInt16(packet.Body, pos);
                pos += 2;
                Send(MqttPacket.Build(MqttPacketType.PubAck, 0, b => MqttPacket.WriteUInt16(b, id)));
            }
            var payload = new byte[packet.Body.Length - pos];
            Array.Copy(packet.Body, pos, payload, 0, payload.Length);
            return new MqttApplicationMessage { Topic = topic, Payload = payload, QualityOfServiceLevel = qos };
        }

        private void Dispatch(BlockingCollection<MqttApplicationMessage> queue)
        {
            foreach (MqttApplicationMessage message in queue.GetConsumingEnumerable())
            {
                Invoke(ApplicationMessageReceivedHandler, new MqttApplicationMessageReceivedEventArgs(message));
            }
        }

        /// <summary>
        /// Ends the connection once: a call for a stream that is no longer the current one does nothing.
        /// Waiting callers fail, and the disconnected handler learns of the end of a live connection.
        /// </summary>
        private void Close(Stream expected, Exception error)
        {
            bool wasConnected;
            lock (stateLock)
            {
                if (expected != null && expected != stream)
                {
                    return;
                }
                wasConnected = connected;
                connected = false;
                keepAliveTimer?.Dispose();
                keepAliveTimer = null;
                stream?.Dispose();
                tcpClient?.Close();
                stream = null;
                tcpClient = null;
                received?.CompleteAdding();
                received = null;
            }
            lock (pending)
            {
                foreach (TaskCompletionSource<MqttPacket> answer in pending.Values)
                {
                    answer.TrySetException(new IOException("The connection to the broker was closed."));
                }
            }
            if (wasConnected)
            {
                Invoke(DisconnectedHandler, new MqttClientDisconnectedEventArgs(error));
            }
        }

        private static void Invoke<T>(Action<T> handler, T args)
        {
            try
            {
                handler?.Invoke(args);
            }
            catch (Exception)
            {
                // A handler's fault must not end the connection.
            }
        }
    }
}
