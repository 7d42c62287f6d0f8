using System;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Where a network send port sends its value: one host per receiving controller.
    /// </summary>
    public class NetSndConfig : ISerializableList
    {
        public NetSndHost[] Hosts = new NetSndHost[0];

        public void Create(int iCount)
        {
            Hosts = new NetSndHost[iCount];
            for (int i = 0; i < Hosts.Length; i++)
                Hosts[i] = new NetSndHost();
        }

        public Array Array
        {
            get { return Hosts; }
        }
    }

    /// <summary>
    /// A receiving controller: host name or IP, its TCP port and the receive port addressed there.
    /// </summary>
    public class NetSndHost
    {
        public string Hostname = string.Empty;
        public ushort Port = 50000;
        public ReceivePort NetRcvPort = new ReceivePort();
    }
}
