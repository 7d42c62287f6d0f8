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
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Xunit;
using MessageType = Lorralor.Assemble.Model.Communication.MessageType;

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
            // The server's socket threads use ModulIO, which takes its file names from the flash folders once.
            Simulator.Setup.InitializeFlash();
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

        /// <summary>
        /// Send to a controller: the handshake, then a config pack, the licence key (sent when the
        /// controller is not activated) and the schema, each handed to the hook Framework.Start sets.
        /// </summary>
        [Fact]
        public void SendToControllerHandsOnConfigKeyAndSchema()
        {
            server.Schema = new SchemaMfc(new PortFactoryMfc());
            SerializeMfc serializer = new SerializeMfc(true);
            byte[] configReceived = null;
            server.ConfigLoadedFunction = config =>
            {
                using (MemoryStream copy = new MemoryStream())
                {
                    config.CopyTo(copy);
                    configReceived = copy.ToArray();
                }
                return true;
            };
            byte[] schemaReceived = null;
            ManualResetEvent schemaLoaded = new ManualResetEvent(false);
            server.SchemaLoadedFunction = schema =>
            {
                schemaReceived = schema;
                schemaLoaded.Set();
                return true;
            };
            ManualResetEvent keyChanged = new ManualResetEvent(false);
            server.LicenseKeyChanged += sender => keyChanged.Set();
            CommClientVMTCP client = Connect();
            Assert.Equal(CommBase.MaxUseVersion, client.UseVersion);

            FlagEventArgs configResult = null;
            client.ConfigLoadedReceived += (s, e) => configResult = e;
            ConfigPack pack = new ConfigPack();
            pack.Enqueue(new ConfigItem(0, ConfigProperties.Value, serializer.SerializeDouble(21.5), Guid.NewGuid().ToString()), DateTime.Now.Ticks);
            byte[] configSent;
            using (MemoryStream stream = new MemoryStream())
            {
                pack.Serialize(serializer, stream);
                configSent = stream.ToArray();
            }
            Assert.True(client.Send(pack));
            Assert.Equal(configSent, configReceived);
            Assert.True(configResult.Flag);

            byte[] key = { 0x4C, 0x4B, 0x01, 0x02, 0x03 };
            try
            {
                client.Send(MessageType.PointCountIdRequested, serializer.SerializeByteArray(key));
                Assert.True(keyChanged.WaitOne(10000));
                Assert.Equal(key, File.ReadAllBytes("LicenseKey"));
                Assert.False(LicenseKey.IsValid());
            }
            finally
            {
                File.Delete("LicenseKey");
            }

            FlagEventArgs loadAnswer = null;
            ManualResetEvent answered = new ManualResetEvent(false);
            client.SchemaLoadedReceived += (s, e) =>
            {
                loadAnswer = e;
                answered.Set();
            };
            byte[] schemaSent = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            client.Send(MessageType.SetSchema, schemaSent);
            client.ReceiveAsync();
            Assert.True(schemaLoaded.WaitOne(10000));
            Assert.Equal(schemaSent, schemaReceived);
            // SchemaMgr answers so once the schema runs.
            server.SendLoadAnswer(true);
            Assert.True(answered.WaitOne(10000));
            Assert.True(loadAnswer.Flag);
            client.Disconnect();
        }

        /// <summary>
        /// Live debug: the designer's client polls as MainViewModel sets it up and gets the values
        /// of the controller's running schema.
        /// </summary>
        [Fact]
        public void LiveDebugReadsTheValuesOfTheRunningSchema()
        {
            SchemaMfc schema = new SchemaMfc(new PortFactoryMfc());
            ComputePortMfc compute = (ComputePortMfc)schema.PortFactory.CreatePort(PortTypes.Compute, schema.FunctionBlock, 1);
            compute.ConfigType = 2;
            schema.Start();
            try
            {
                compute.Value1.Value = 4d;
                compute.Value2.Value = 5d;
                for (int i = 0; i < 500 && compute.Current.Value != (DoubleN)20d; i++)
                {
                    Thread.Sleep(10);
                }
                server.Schema = schema;
                DoubleN current = new DoubleN();
                ManualResetEvent received = new ManualResetEvent(false);
                CommClientVMTCP client = new CommClientVMTCP(21, 3) { IpAddress = IPAddress.Loopback, Port = server.ServerPort };
                client.IsExpertMode = true;
                client.RefreshInterval = 0.2;
                client.DataReceived += (s, e) =>
                {
                    if (e.Item.FBAddress == 1 && e.Item.ConnectorID == compute.Current.ConID && e.Item.Property == ConfigProperties.Value)
                    {
                        current.DeSerialize(new SerializeMfc(true), e.Item.Value);
                        received.Set();
                    }
                };
                client.Connect();
                Assert.True(received.WaitOne(10000), "no live value came");
                Assert.Equal(20d, current.Value);
                client.Disconnect();
            }
            finally
            {
                schema.Stop();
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
