using System;
using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Communication.OpcUa
{
    /// <summary>
    /// One OPC item as the OPC UA client reads, writes and monitors it: its node (ItemID), value,
    /// quality (the OPC UA status code), time stamp and error.
    /// </summary>
    public class OPCItem
    {
        public OPCItem()
        {
        }

        public OPCItem(string itemId)
        {
            ItemID = itemId;
        }

        public string ItemID;
        public object DataValue;
        public uint Quality;
        public string QualityMessage;
        public DateTime Timestamp;
        public uint Error;
        public uint ClientHandle;
        public int Active;
        public int SamplingInterval;
    }

    public class OPCItemList : List<OPCItem>
    {
        public int Length
        {
            get { return Count; }
        }
    }

    /// <summary>
    /// Asks a discovery server for the OPC UA servers it knows and their endpoints.
    /// </summary>
    public class Discovery
    {
        public void FindServers(Uri discoveryUrl, ref Opc.Ua.ApplicationDescriptionCollection servers)
        {
            using (Opc.Ua.DiscoveryClient client = Opc.Ua.DiscoveryClient.Create(discoveryUrl))
                servers = client.FindServers(null);
        }

        public void GetEndpoints(Uri discoveryUrl, ref Opc.Ua.EndpointDescriptionCollection endpoints)
        {
            using (Opc.Ua.DiscoveryClient client = Opc.Ua.DiscoveryClient.Create(discoveryUrl))
                endpoints = client.GetEndpoints(null);
        }
    }
}
