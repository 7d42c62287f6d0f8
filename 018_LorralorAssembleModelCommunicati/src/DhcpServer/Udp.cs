using System;
using System.Net;
using System.Net.Sockets;

namespace Lorralor.Assemble.Model.Communication.DhcpServer
{
    /// <summary>
    /// The DHCP server's UDP transport: listens on the server port of one network card (its IP
    /// address; empty for all) and broadcasts the answers to the client port.
    /// </summary>
    public class Udp
    {
        public delegate void DataRcvdEventHandler(byte[] data, IPEndPoint remoteEndPoint);

        public event DataRcvdEventHandler DataRcvd;

        private readonly UdpClient udpClient;
        private readonly int clientPort;

        public Udp(int serverPort, int clientPort, string netCard)
        {
            this.clientPort = clientPort;
            IPAddress localAddress = string.IsNullOrEmpty(netCard) ? IPAddress.Any : IPAddress.Parse(netCard);
            udpClient = new UdpClient(new IPEndPoint(localAddress, serverPort)) { EnableBroadcast = true };
            udpClient.BeginReceive(OnReceive, null);
        }

        private void OnReceive(IAsyncResult result)
        {
            IPEndPoint remoteEndPoint = null;
            byte[] data = null;
            try
            {
                data = udpClient.EndReceive(result, ref remoteEndPoint);
                udpClient.BeginReceive(OnReceive, null);
            }
            catch (ObjectDisposedException)
            {
                // stopped
                return;
            }
            catch (SocketException)
            {
                udpClient.BeginReceive(OnReceive, null);
            }
            if (data != null)
            {
                DataRcvd?.Invoke(data, remoteEndPoint);
            }
        }

        public void SendData(byte[] data)
        {
            udpClient.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, clientPort));
        }

        public void StopListener()
        {
            udpClient.Close();
        }
    }
}
