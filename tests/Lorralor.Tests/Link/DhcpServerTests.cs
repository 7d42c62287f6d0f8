using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Lorralor.Assemble.Model.Communication.DhcpServer;
using Xunit;

namespace Lorralor.Tests.Link
{
    public class DhcpServerTests
    {
        /// <summary>
        /// A DHCP discover from this host's own card (the card DhcpServer looks up) is offered the
        /// host address, any other card the controller address.
        /// </summary>
        [Fact]
        public void DiscoverFromThisHostsCardIsOfferedTheHostAddress()
        {
            byte[] ownMac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().GetAddressBytes()).First();
            var server = new DhcpServer(string.Empty);
            string offered = null;
            server.Announced += (dhcp, macId) => offered = dhcp.dData.IPAddr;

            server.Udp_DataRcvd(Discover(ownMac), new IPEndPoint(IPAddress.Any, 68));
            Assert.Equal(DhcpServer.LocalIp, offered);

            server.Udp_DataRcvd(Discover(new byte[] { 0x02, 0x00, 0x5E, 0x10, 0x0A, 0x01 }), new IPEndPoint(IPAddress.Any, 68));
            Assert.Equal(DhcpServer.RemoteIp, offered);
        }

        private static byte[] Discover(byte[] mac)
        {
            byte[] packet = new byte[DhcpClass.OPTION_OFFSET + 7];
            packet[0] = 1;
            packet[1] = 1;
            packet[2] = (byte)mac.Length;
            mac.CopyTo(packet, 28);
            new byte[] { 99, 130, 83, 99 }.CopyTo(packet, 236);
            new byte[] { 53, 1, (byte)DHCPMsgType.DHCPDISCOVER, 55, 1, 1, 255 }.CopyTo(packet, DhcpClass.OPTION_OFFSET);
            return packet;
        }
    }
}
