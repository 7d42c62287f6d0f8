/*
 * Keeps one process-wide ADS TCP router and a table of the routes added to it, and creates
 * managers whose Connect registers their routes here.
 */
using System.Collections.Generic;
using System.Threading;
using TwinCAT.Ads;
using TwinCAT.Ads.TcpRouter;

namespace Lorralor.Assemble.Model.BECKHOFF
{
    public static class BeckhoffAdsRouter
    {
        private static Dictionary<string, Route> _routes = new Dictionary<string, Route>();

        private static AmsTcpIpRouter _router = null;

        private static object _lockObject = new object();

        public static BeckhoffAdsManager Connect(string name, string amsNetId, int port)
        {
            lock (_lockObject)
            {
                BeckhoffAdsManager manager = new BeckhoffAdsManager();
                manager.Connect(name, amsNetId, port);
                return manager;
            }
        }

        public static void AddRoute(Route route, BeckhoffAdsManager manager)
        {
            // The router is created on the first route, under a fixed local AMS Net ID.
            if (_router == null)
                _router = new AmsTcpIpRouter(new AmsNetId("127.0.0.1.1.1"));
            // Routes are keyed by name, so a later route with the same name is ignored even if its
            // address differs.
            if (!_routes.ContainsKey(route.Name))
            {
                _router.AddRoute(route);
                _routes.Add(route.Name, route);
            }
            if (_router.RouterStatus != RouterStatus.Started && _router.RouterStatus != RouterStatus.Starting)
                _router.StartAsync(CancellationToken.None);
            // Polls at most 10 times at 10 ms, so it waits about 100 ms at most and returns even
            // if the router has not started.
            for (int i = 10; _router.RouterStatus != RouterStatus.Started && i > 0; --i)
                Thread.Sleep(10);
        }
    }
}
