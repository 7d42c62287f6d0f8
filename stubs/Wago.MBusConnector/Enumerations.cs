// Stand-in for the WAGO M-Bus connector library: kinds of tunnel.
namespace Wago.MBusConnector.MBusTunnelProtocol.Enumerations
{
    public enum ConnectionType : byte
    {
        MBus = 1,
        WirelessMBus = 2
    }
}
