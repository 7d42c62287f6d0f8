namespace Lorralor.Assemble.Model.Database
{
    using System;
    using Lorralor.Assemble.Model.Common;

    public static partial class SystemReader
    {
        /// <summary>
        /// Stores the LAN address and gateway the controller reports.
        /// </summary>
        public static void UpdateControlSystemNetworkData(Guid controlSystemId, NetworkConfiguration network)
        {
            Execute("UPDATE [ControlSystem] SET [LanIP] = @ip, [Gateway] = @gw WHERE [ControlSystemID] = @cs",
                    "@cs", controlSystemId, "@ip", network.IPAddress, "@gw", network.StandardGateway);
        }
    }
}
