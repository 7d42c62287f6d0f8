using System;

namespace Lorralor.Assemble.Model.Communication.DhcpServer
{
    #region DHCP messages
    // Message Type types
    public enum DHCPMsgType : int
    {
        /// <summary>
        /// The numbers are the DHCP message-type option values used on the wire, so they must not
        /// be renumbered. ZERO stands for a packet without the option.
        /// </summary>
        ZERO = 0,
        DHCPDISCOVER = 1,
        DHCPOFFER = 2,
        DHCPREQUEST = 3,
        DHCPDECLINE = 4,
        DHCPACK = 5,
        DHCPNAK = 6,
        DHCPRELEASE = 7,
        DHCPINFORM = 8
    }
    #endregion
}
