using System;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Options;
using Velvodor.MQTTBase;
using Velvodor.MQTTPorts;
using Xunit;

namespace Lorralor.Tests.Velvodor
{
    public class MQTTDeviceTests : IClassFixture<MosquittoBroker>
    {
        private readonly MosquittoBroker broker;

        public MQTTDeviceTests(MosquittoBroker broker)
        {
            this.broker = broker;
        }

        private static T Start<T>(T device, int port, string topic) where T : MQTTInputBase
        {
            var connection = MQTTDeviceManager.RegisterConnection(new MQTT_ConnectInfos { BrokerUrl = "127.0.0.1", Port = port, ClientId = "test" + port });
            device.Topic = topic;
            var infos = new MQTT_ClientInfos();
            infos.SetDevice(device);
            Assert.True(device.SetClient(connection, infos));
            device.SchemaStarted();
            return device;
        }

        private static void Stop(MQTTInputBase device)
        {
            var connection = device.Client.ConnectInfo;
            device.SchemaStopping();
            MQTTDeviceManager.DisposeConnection(connection);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>The test's own client on the broker, through the MQTTnet API the program uses.</summary>
        private async Task<IMqttClient> Connect(Action<MqttApplicationMessageReceivedEventArgs> received = null)
        {
            var client = new MqttFactory().CreateMqttClient();
            client.UseApplicationMessageReceivedHandler(received);
            await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(o => { o.Server = "127.0.0.1"; o.Port = broker.OpenPort; })
                .WithClientId("tester" + Guid.NewGuid().ToString("N")).Build(), CancellationToken.None);
            return client;
        }

        [Fact]
        public async Task ShellyPlugReceivesPowerAndEnergyAndSwitchesByCommand()
        {
            string command = null;
            using (var tester = await Connect(e => command = e.ApplicationMessage.Topic + "=" + System.Text.Encoding.UTF8.GetString(e.ApplicationMessage.Payload)))
            {
                await tester.SubscribeAsync(new MqttFactory().CreateSubscribeOptionsBuilder().WithTopicFilter(f => f.WithTopic("shellies/plug1/relay/0/command")).Build(), CancellationToken.None);
                var plug = Start(new MQTTShellyPlug { DeviceID = "plug1" }, broker.OpenPort, "shellies");
                try
                {
                    Assert.True(WaitFor(() => plug.Subscribed), plug.StatusInfo);
                    await tester.PublishAsync("shellies/plug1/status/switch:0/apower", "12.5");
                    await tester.PublishAsync("shellies/plug1/status/switch:0/aenergy/total", "3456.25");
                    Assert.True(WaitFor(() => plug.ActivePower1 == 12.5 && plug.ActiveEnergyOutput1 == 3456.25), plug.StatusInfo);

                    plug.Switch(true);
                    Assert.True(WaitFor(() => command != null), plug.StatusInfo);
                    Assert.Equal("shellies/plug1/relay/0/command=on", command);
                }
                finally
                {
                    Stop(plug);
                }
            }
        }

        [Fact]
        public async Task SmartMeterMessageIsDecodedIntoItsValues()
        {
            var meter = Start(new MQTTSmartMeter { DeviceID = "meter7" }, broker.OpenPort, "meters/obis");
            try
            {
                Assert.True(WaitFor(() => meter.Subscribed), meter.StatusInfo);
                using (var tester = await Connect())
                {
                    await tester.PublishAsync("meters/obis", "{\"name\":\"meter7\",\"1-0:1.8.0\":{\"value\":1234567,\"time\":1700000000},"
                        + "\"1-0:2.7.0\":{\"value\":850,\"time\":1700000000},\"1-0:32.7.0\":{\"value\":230.4,\"time\":1700000000},"
                        + "\"0-0:96.1.0\":{\"value\":\"1ESY1160\"}}");
                }
                Assert.True(WaitFor(() => meter.Root != null), meter.StatusInfo);
                Assert.Equal(1234567, meter.Root.ActiveEnergyInput.Value);
                Assert.Equal(850, meter.Root.ActivePowerOutput.Value);
                Assert.Equal(230.4, meter.Root.Voltage1.Value);
                Assert.Equal("1ESY1160", meter.Root.MeterID.Value);
                Assert.Null(meter.Root.Current1);
            }
            finally
            {
                Stop(meter);
            }
        }

        [Fact]
        public void RefusedConnectionIsToldInTheDeviceStatus()
        {
            var plug = Start(new MQTTShellyPlug { DeviceID = "plug2" }, broker.RefusingPort, "shellies");
            try
            {
                Assert.False(plug.Client.ConnectInfo.IsConnected);
                Assert.Contains("not authorized", plug.StatusInfo);
            }
            finally
            {
                Stop(plug);
            }
        }
    }
}
