using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Velvodor.OCPP16;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.INTERN;
using Velvodor.OCPP16.Message;
using Velvodor.OCPP16.MessageBase;
using Velvodor.OCPP16.TCP;
using Xunit;

namespace Lorralor.Tests.OCPP
{
    public class CentralSystemTests
    {
        [Fact]
        public async Task ChargePointSessionOverWebSocket()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var meterValues = new List<MeterValue>();
            // The callbacks and the listener are what 020's charge-point port hands the connector.
            var connector = new OCPP_ConnectorISERVER(
                (cp, token, start) => new IdTagInfo(token.ToString() == "CARD1" ? AuthorizationStatus.Accepted : AuthorizationStatus.Invalid),
                (cp, values) => meterValues.AddRange(values),
                (m, c, f) => new OCPP_TcpServer(m, new IPEndPoint(IPAddress.Loopback, ((OCPP_ConnectorISERVER)c).LocalProcessorPort), null));
            connector.LocalProcessorPort = port;
            connector.ChargePointID = "WB1";
            connector.ConnectorID = 1;
            connector.RemoteStartIdTag = "REMOTE";
            connector.SchemaStarted();
            try
            {
                using (var ws = new ClientWebSocket())
                {
                    ws.Options.AddSubProtocol("ocpp1.6");
                    await ws.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/OCPP/WB1"), Timeout());
                    Assert.Equal("ocpp1.6", ws.SubProtocol);

                    JArray boot = await Call(ws, "BootNotification", new JObject { ["chargePointVendor"] = "V", ["chargePointModel"] = "M" });
                    Assert.Equal("Accepted", (string)boot[2]["status"]);
                    Assert.True((int)boot[2]["interval"] > 0);

                    await Call(ws, "StatusNotification", new JObject { ["connectorId"] = 1, ["status"] = "Preparing", ["errorCode"] = "NoError" });
                    Assert.True(connector.ClientIsConnected);
                    Assert.Equal((int)ChargePointStatus.Preparing, connector.ConnectorStatusID);

                    // The program asks for charging: the central system sends a remote start.
                    connector.ChargingOnOff = true;
                    JArray remoteStart = await Receive(ws);
                    Assert.Equal(new JValue("RemoteStartTransaction"), remoteStart[2]);
                    Assert.Equal("REMOTE", (string)remoteStart[3]["idTag"]);
                    await Send(ws, new JArray(3, remoteStart[1], new JObject { ["status"] = "Accepted" }));

                    Assert.Equal("Accepted", (string)(await Call(ws, "Authorize", new JObject { ["idTag"] = "CARD1" }))[2]["idTagInfo"]["status"]);
                    Assert.Equal("Invalid", (string)(await Call(ws, "Authorize", new JObject { ["idTag"] = "CARD2" }))[2]["idTagInfo"]["status"]);

                    JArray start = await Call(ws, "StartTransaction", new JObject { ["connectorId"] = 1, ["idTag"] = "CARD1", ["meterStart"] = 1000, ["timestamp"] = "2024-05-01T10:00:00Z" });
                    Assert.Equal("Accepted", (string)start[2]["idTagInfo"]["status"]);
                    ulong transactionId = (ulong)start[2]["transactionId"];
                    Assert.Equal(transactionId, connector.ActiveTransactionID);
                    Assert.True(connector.IsActive);

                    // A sample with only a value takes the specification's defaults (Wh, energy import, outlet).
                    await Call(ws, "MeterValues", JObject.Parse("{'connectorId':1,'transactionId':" + transactionId + ",'meterValue':[{'timestamp':'2024-05-01T10:05:00Z','sampledValue':[{'value':'1500'}]}]}"));
                    Assert.Equal("1500", meterValues.Single().SampledValues.Single().Value);
                    Assert.Equal(1500UL, connector.EnergyIn);

                    await Call(ws, "StopTransaction", new JObject { ["transactionId"] = transactionId, ["meterStop"] = 2000, ["timestamp"] = "2024-05-01T10:30:00Z" });
                    Assert.False(connector.IsActive);
                    Assert.Equal(2000UL, connector.MeterStopWh);
                    Assert.Equal(1800, connector.ActiveSeconds);

                    JArray unknown = await Call(ws, "FlyToTheMoon", new JObject());
                    Assert.Equal(new JArray(4, unknown[1], "NotImplemented", "", new JObject()).ToString(), unknown.ToString());
                    JArray malformed = await Call(ws, "StartTransaction", new JObject { ["idTag"] = "CARD1" });
                    Assert.Equal("FormationViolation", (string)malformed[2]);
                }
            }
            finally
            {
                connector.SchemaStopping();
                connector.Dispose();
            }
        }

        [Fact]
        public void SampledValuesUseTheWireNamesOfTheSpecification()
        {
            var request = new MeterValuesRequest(Connector_Id.Parse(2), new Transaction_Id(7), new[] { new MeterValue(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), new[] {
                new SampledValue("230.1", ReadingContexts.SampleClock, measurand: Measurands.Voltage, phase: Phases.L1_N, unit: UnitsOfMeasure.Voltage) }) });

            JObject json = request.ToJSON();
            JObject sample = (JObject)json["meterValue"][0]["sampledValue"][0];
            Assert.Equal("Sample.Clock", (string)sample["context"]);
            Assert.Equal("L1-N", (string)sample["phase"]);
            Assert.Equal("V", (string)sample["unit"]);
            Assert.Equal("Voltage", (string)sample["measurand"]);
            Assert.Equal(7, (int)json["transactionId"]);

            Assert.True(MeterValuesRequest.TryParse(json, out MeterValuesRequest parsed));
            SampledValue value = parsed.MeterValues.Single().SampledValues.Single();
            Assert.Equal(Phases.L1_N, value.Phase);
            Assert.Equal(UnitsOfMeasure.Voltage, value.Unit);
            Assert.Equal(new Transaction_Id(7), parsed.TransactionId);
            Assert.False(MeterValuesRequest.TryParse(new JObject { ["connectorId"] = 2 }, out parsed));
        }

        private static CancellationToken Timeout() => new CancellationTokenSource(10000).Token;

        private static async Task<JArray> Call(ClientWebSocket ws, string action, JObject payload)
        {
            string id = Guid.NewGuid().ToString();
            await Send(ws, new JArray(2, id, action, payload));
            JArray answer = await Receive(ws);
            Assert.Equal(id, (string)answer[1]);
            return answer;
        }

        private static Task Send(ClientWebSocket ws, JArray frame)
        {
            var bytes = Encoding.UTF8.GetBytes(frame.ToString(Newtonsoft.Json.Formatting.None));
            return ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, Timeout());
        }

        private static async Task<JArray> Receive(ClientWebSocket ws)
        {
            var buffer = new byte[65536];
            WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), Timeout());
            return JArray.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
        }
    }
}
