namespace Lorralor.Assemble.Model.Communication.DhcpServer
{
    /// <summary>
    /// The DHCP option codes the server reads and writes (RFC 2132).
    /// </summary>
    public enum DHCPOptionEnum : byte
    {
        SubnetMask = 1,
        Router = 3,
        DomainNameServer = 6,
        LogServer = 7,
        DomainName = 15,
        NetBIOSoverTCPIPNameServer = 44,
        IPAddressLeaseTime = 51,
        DHCPMessageTYPE = 53,
        ServerIdentifier = 54,
        ParameterRequestList = 55,
        RenewalTimeValue_T1 = 58,
        RebindingTimeValue_T2 = 59
    }
}
