using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.EventArgs;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Xunit;

namespace Lorralor.Tests.Link
{
    /// <summary>
    /// The designer's TCP client (CommClientVMTCP) against the controller's TCP server
    /// (CommServerMFTCP) on a free loopback port.
    /// </summary>
    public class LinkTests : IDisposable
    {
        private readonly CommServerMFTCP server = new CommServerMFTCP(new FixedNetworkManager());
        private readonly Thread serverThread;

        public LinkTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            server.ServerPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            serverThread = new Thread(server.Start) { IsBackground = true };
            serverThread.Start();
            // Wait until the server listens; the probing connection is dropped by its thread.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", server.ServerPort).Close();
                    break;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            server.Stop("test");
        }

        private CommClientVMTCP Connect()
        {
            CommClientVMTCP client = new CommClientVMTCP(21, 3) { IpAddress = IPAddress.Loopback, Port = server.ServerPort };
            ManualResetEvent connected = new ManualResetEvent(false);
            client.Connected += (s, e) => connected.Set();
            client.Connect();
            Assert.True(connected.WaitOne(10000), "the version handshake did not finish");
            return client;
        }

        [Fact]
        public void VersionHandshakeRaisesConnected()
        {
            CommClientVMTCP client = Connect();
            Assert.True(client.IsConnected);
            Assert.Equal(CommBase.MaxUseVersion, client.UseVersion);
            client.Disconnect();
        }

        [Fact]
        public void SchemaSentReachesSchemaLoadedFunctionAndTheAnswerComesBack()
        {
            byte[] received = null;
            ManualResetEvent loaded = new ManualResetEvent(false);
            server.SchemaLoadedFunction = schema =>
            {
                received = schema;
                loaded.Set();
                return true;
            };
            CommClientVMTCP client = Connect();
            FlagEventArgs answer = null;
            ManualResetEvent answered = new ManualResetEvent(false);
            client.SchemaLoadedReceived += (s, e) =>
            {
                answer = e;
                answered.Set();
            };
            byte[] sent = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();

            client.Send(MessageType.SetSchema, sent);
            Assert.True(loaded.WaitOne(10000));
            Assert.Equal(sent, received);

            client.ReceiveAsync();
            server.SendLoadAnswer(true);
            Assert.True(answered.WaitOne(10000));
            Assert.True(answer.Flag);
            client.Disconnect();
        }

        [Fact]
        public void ConfigPackReachesConfigLoadedFunction()
        {
            server.Schema = new SchemaMfc(new PortFactoryMfc());
            SerializeMfc serializer = new SerializeMfc(true);
            byte[] received = null;
            server.ConfigLoadedFunction = config =>
            {
                using (MemoryStream copy = new MemoryStream())
                {
                    config.CopyTo(copy);
                    received = copy.ToArray();
                }
                return true;
            };
            CommClientVMTCP client = Connect();
            FlagEventArgs result = null;
            client.ConfigLoadedReceived += (s, e) => result = e;
            ConfigPack pack = new ConfigPack();
            pack.Enqueue(new ConfigItem(0, ConfigProperties.Value, serializer.SerializeDouble(21.5), Guid.NewGuid().ToString()), DateTime.Now.Ticks);
            byte[] sent;
            using (MemoryStream stream = new MemoryStream())
            {
                pack.Serialize(serializer, stream);
                sent = stream.ToArray();
            }

            Assert.True(client.Send(pack));
            Assert.Equal(sent, received);
            Assert.True(result.Flag);
            client.Disconnect();
        }

        [Fact]
        public void LicenceKeySentIsSavedAndStaysUnchecked()
        {
            CommClientVMTCP client = Connect();
            ManualResetEvent changed = new ManualResetEvent(false);
            server.LicenseKeyChanged += sender => changed.Set();
            byte[] key = { 0x4C, 0x4B, 0x01, 0x02, 0x03 };
            try
            {
                client.Send(MessageType.PointCountIdRequested, new SerializeMfc(true).SerializeByteArray(key));
                Assert.True(changed.WaitOne(10000));
                Assert.Equal(key, File.ReadAllBytes("LicenseKey"));
                Assert.False(LicenseKey.IsValid());
            }
            finally
            {
                File.Delete("LicenseKey");
                client.Disconnect();
            }
        }

        [Fact]
        public void EachClientGetsItsOwnAnswer()
        {
            CommClientVMTCP first = Connect();
            CommClientVMTCP second = Connect();
            int firstAnswers = 0;
            int secondAnswers = 0;
            first.NetworkConfigReceived += (s, e) => firstAnswers++;
            second.NetworkConfigReceived += (s, e) => secondAnswers++;

            Assert.True(second.AskNetworkConfig());
            Assert.True(first.AskNetworkConfig());
            Assert.True(second.AskNetworkConfig());
            Assert.Equal(1, firstAnswers);
            Assert.Equal(2, secondAnswers);
            first.Disconnect();
            second.Disconnect();
        }

        [Fact]
        public void StopReleasesThePort()
        {
            server.Stop("test");
            Assert.True(serverThread.Join(10000));
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", server.ServerPort));
        }

        private class FixedNetworkManager : INetworkManager
        {
            public NetworkConfiguration ReadConfig()
            {
                return new NetworkConfiguration();
            }

            public void WriteConfig(NetworkConfiguration config)
            {
            }
        }
    }
}
