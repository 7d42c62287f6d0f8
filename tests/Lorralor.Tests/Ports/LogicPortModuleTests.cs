using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Tests.Velvodor;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Options;
using Xunit;

namespace Lorralor.Tests.Ports
{
    /// <summary>
    /// The computing ports that stand on a module: the time relay and the MQTT device port.
    /// </summary>
    [Collection("LogicPorts")]
    public class LogicPortModuleTests : IClassFixture<MosquittoBroker>
    {
        private readonly MosquittoBroker broker;

        public LogicPortModuleTests(MosquittoBroker broker)
        {
            this.broker = broker;
        }

        private static SchemaMfc Reload(SchemaMfc schema)
        {
            byte[] bytes = new SerializeMfc(true).Serialize(schema);
            var loaded = new SchemaMfc(new PortFactoryMfc());
            loaded.FunctionBlock = new FunctionBlockMfc(loaded);
            using (var stream = new MemoryTributary(bytes))
                loaded.DeSerialize(new SerializeMfc(true), stream);
            return loaded;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            return condition();
        }

        [Fact]
        public void TimeRelaySwitchesAfterItsDelay()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            var relay = (TimeRelaisPortMfc)schema.PortFactory.CreatePort(PortTypes.TimeRelais, schema.FunctionBlock, 1);
            relay.OnDelay.Value = 0.8d;

            SchemaMfc loaded = Reload(schema);
            var relay2 = (TimeRelaisPortMfc)loaded.FunctionBlock.FindFBAddress(1);
            loaded.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                relay2.Input.Value = relay2.Input.Max;
                Thread.Sleep(300);
                Assert.False(relay2.Current.Value.HasValueGT0);
                Assert.True(WaitFor(() => relay2.Current.Value.HasValueGT0));
                Assert.InRange(watch.ElapsedMilliseconds, 700, 3000);
                relay2.Input.Value = relay2.Input.Min;
                Assert.True(WaitFor(() => relay2.Current.Value == (DoubleN)relay2.Current.Min));
            }
            finally
            {
                loaded.Stop();
            }
        }

        [Fact]
        public async Task MqttPortGetsTheValueOfItsDevice()
        {
            var schema = new SchemaMfc(new PortFactoryMfc());
            var iface = new CommunicationInterface(schema) { Type = CommunicationInterfaceTypes.MQTT };
            iface.AddOrUpdateSetting(InterfaceSettingIndex.ID, "mqtt://127.0.0.1:" + broker.OpenPort);
            iface.AddOrUpdateSetting(InterfaceSettingIndex.Custom3, "schema");
            schema.Interfaces.Add(iface);
            var modul = new AnyModulMfc(schema) { Address = 1 };
            modul.ConnectionObject = iface;
            schema.AddModul(modul);
            var port = new MQTTPortMfc(modul, 1);
            port.ConfigType = (byte)MQTTPortTypes.ShellyPlug;
            port.DeviceID.Value = new DoubleN("plug2");
            port.Topic.Value = new DoubleN("shellies");
            schema.InitializeAndSimulateComPorts();

            schema.Start();
            try
            {
                var client = new MqttFactory().CreateMqttClient();
                await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(o => { o.Server = "127.0.0.1"; o.Port = broker.OpenPort; }).WithClientId("logictest").Build(), CancellationToken.None);
                Assert.True(WaitFor(() =>
                {
                    client.PublishAsync("shellies/plug2/status/switch:0/apower", "40.5").Wait();
                    return port.Power.Value == (DoubleN)40.5d;
                }));
                Assert.True(port.Current.Value.HasValueGT0);
            }
            finally
            {
                schema.Stop();
                schema.DisconnectComPorts();
            }
        }
    }
}
