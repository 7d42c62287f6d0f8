using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lorralor.Tests.Velvodor
{
    /// <summary>
    /// Debian's mosquitto on loopback, started for the tests and killed after them: one port lets
    /// anonymous clients in, the other refuses them.
    /// </summary>
    public sealed class MosquittoBroker : IDisposable
    {
        private readonly Process process;
        private readonly string configFile = Path.GetTempFileName();

        public MosquittoBroker()
        {
            OpenPort = FreePort();
            RefusingPort = FreePort();
            File.WriteAllText(configFile, "per_listener_settings true\nlog_dest none\n"
                + "listener " + OpenPort + " 127.0.0.1\nallow_anonymous true\n"
                + "listener " + RefusingPort + " 127.0.0.1\nallow_anonymous false\n");
            string exe = File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto";
            process = Process.Start(new ProcessStartInfo(exe, "-c \"" + configFile + "\"") { UseShellExecute = false });
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", RefusingPort)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Dispose();
            throw new InvalidOperationException("mosquitto did not start");
        }

        public int OpenPort { get; }

        public int RefusingPort { get; }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            File.Delete(configFile);
        }
    }
}
