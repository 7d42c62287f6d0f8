using System;
using System.Collections.Generic;
using System.Net;
using Lorralor.Assemble.Model.Compatibility;
using Newtonsoft.Json;

namespace Lorralor.Assemble.Model.Communication.Awattar
{
    /// <summary>
    /// One hour of the market data: start and end as Unix milliseconds, price in Eur/MWh.
    /// </summary>
    public class AwattarPrice
    {
        public long start_timestamp;
        public long end_timestamp;
        public double marketprice;
        public string unit;
    }

    /// <summary>
    /// The hourly market prices of the aWATTar service of a country, one shared instance a
    /// country. After a failed request the next one waits, doubling from one minute up to an
    /// hour, until a request succeeds or ResetWaitTimes is called.
    /// </summary>
    public class AwattarService
    {
        private class MarketData
        {
            public List<AwattarPrice> data = null;
        }

        private static readonly object instanceLock = new object();
        private static AwattarService germanInstance, austrianInstance;
        private readonly object requestLock = new object();
        private TimeSpan waitTime = TimeSpan.Zero;
        private DateTime nextRequestUtc = DateTime.MinValue;

        public AwattarService(string url)
        {
            Url = url;
            TimeRangePrices = new SortedDictionary<long, AwattarPrice>();
        }

        public static AwattarService GetGermanInstance()
        {
            lock (instanceLock)
                return germanInstance ?? (germanInstance = new AwattarService("https://api.awattar.de/v1/marketdata"));
        }

        public static AwattarService GetAustrianInstance()
        {
            lock (instanceLock)
                return austrianInstance ?? (austrianInstance = new AwattarService("https://api.awattar.at/v1/marketdata"));
        }

        public string Url { get; set; }

        public bool Trace { get; set; }

        /// <summary>
        /// True after the last request was answered.
        /// </summary>
        public bool IsOnline { get; private set; }

        /// <summary>
        /// The prices by their start (Unix milliseconds), from the start of the last request on.
        /// </summary>
        public SortedDictionary<long, AwattarPrice> TimeRangePrices { get; private set; }

        public void ResetWaitTimes()
        {
            lock (requestLock)
            {
                waitTime = TimeSpan.Zero;
                nextRequestUtc = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Fetches the prices from start (Unix milliseconds) on; while waiting after a failure the
        /// prices stay as they are.
        /// </summary>
        public void GetPrices(long start)
        {
            lock (requestLock)
            {
                if (DateTime.UtcNow < nextRequestUtc)
                    return;
                try
                {
                    string json;
                    using (WebClient client = new WebClient())
                        json = client.DownloadString(Url + "?start=" + start.ToString());
                    MarketData marketData = JsonConvert.DeserializeObject<MarketData>(json);
                    var prices = new SortedDictionary<long, AwattarPrice>();
                    if (marketData?.data != null)
                        foreach (AwattarPrice price in marketData.data)
                            if (price.start_timestamp >= start)
                                prices[price.start_timestamp] = price;
                    TimeRangePrices = prices;
                    IsOnline = true;
                    waitTime = TimeSpan.Zero;
                    if (Trace)
                        LogMfc.Debug("AwattarService: " + prices.Count.ToString() + " prices from " + Url);
                }
                catch (Exception e)
                {
                    IsOnline = false;
                    waitTime = waitTime == TimeSpan.Zero ? TimeSpan.FromMinutes(1) : TimeSpan.FromTicks(Math.Min(waitTime.Ticks * 2, TimeSpan.TicksPerHour));
                    nextRequestUtc = DateTime.UtcNow + waitTime;
                    LogMfc.DebugExc("AwattarService: " + Url, e);
                }
            }
        }
    }
}
