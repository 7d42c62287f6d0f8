// Stands for TwinCAT.Ads.TcpRouter 6.x: AmsTcpIpRouter, Route and RouterStatus. The router belongs to the host:
// this one opens no port; it keeps its routes and reports itself started.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TwinCAT.Ads.TcpRouter
{
    public enum RouterStatus
    {
        Stopped,
        Starting,
        Started,
        Stopping
    }

    public class Route
    {
        public Route(string name, AmsNetId netId, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        /// <summary>Host name or IP of the route's device.</summary>
        public string Address { get; }
    }

    public class AmsTcpIpRouter
    {
        private readonly List<Route> _routes = new List<Route>();

        public AmsTcpIpRouter(AmsNetId local)
        {
        }

        public RouterStatus RouterStatus { get; private set; }

        public void AddRoute(Route route)
        {
            lock (_routes)
                _routes.Add(route);
        }

        /// <summary>The task runs while the router does: until the token is cancelled.</summary>
        public Task StartAsync(CancellationToken cancel)
        {
            RouterStatus = RouterStatus.Started;
            return Task.Delay(Timeout.Infinite, cancel).ContinueWith(t => RouterStatus = RouterStatus.Stopped);
        }
    }
}
