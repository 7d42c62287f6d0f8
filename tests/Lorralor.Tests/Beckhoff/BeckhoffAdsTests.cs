using System.Collections.Generic;
using System.Reflection;
using Lorralor.Assemble.Model.BECKHOFF;
using TwinCAT.Ads.TcpRouter;
using Xunit;

namespace Lorralor.Tests.Beckhoff
{
    public class BeckhoffAdsTests
    {
        [Fact]
        public void RouteGetsIpFromNetIdAndWrittenBytesReadBack()
        {
            using (BeckhoffAdsManager manager = BeckhoffAdsRouter.Connect("plc-test", "192.168.10.20.10.1", 851))
            {
                var routes = (Dictionary<string, Route>)typeof(BeckhoffAdsRouter)
                    .GetField("_routes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal("192.168.10.20", routes["plc-test"].Address);
                Assert.True(manager.IsConnected);

                manager.Write(0x4020, 8, new byte[] { 1, 2, 3, 4 });
                byte[] buffer = new byte[4];
                manager.Read(0x4020, 8, buffer);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer);
            }
        }
    }
}
