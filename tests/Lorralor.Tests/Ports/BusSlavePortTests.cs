using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Xunit;

namespace Lorralor.Tests.Ports
{
    public class BusSlavePortTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void RegisterWrittenByAModbusMasterReachesTheBusSlaveReceivePort()
        {
            var schema = new SchemaMfc(null);
            var other = new BusSlaveRcvPortMfc(schema.FunctionBlock, 1) { RegisterID = 6 };
            var port = new BusSlaveRcvPortMfc(schema.FunctionBlock, 2) { RegisterID = 7 };
            int tcpPort = FreePort();
            var slave = new ModbusSlaveTCP(1, tcpPort);
            slave.Start(schema);
            try
            {
                using (var client = new TcpClient("127.0.0.1", tcpPort))
                {
                    // MBAP header (transaction 1, length 6, unit 1), write single register 7 = 123.
                    byte[] request = { 0, 1, 0, 0, 0, 6, 1, 6, 0, 7, 0, 123 };
                    NetworkStream stream = client.GetStream();
                    stream.Write(request, 0, request.Length);
                    stream.ReadTimeout = 5000;
                    byte[] answer = new byte[12];
                    int read = 0;
                    while (read < answer.Length)
                        read += stream.Read(answer, read, answer.Length - read);
                    Assert.Equal(request, answer);
                }
                var watch = Stopwatch.StartNew();
                while (!port.Current.Value.HasValue && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(10);
                Assert.Equal(123d, port.Current.Value.Value);
                Assert.False(other.Current.Value.HasValue);
            }
            finally
            {
                slave.Stop();
            }
        }
    }
}
