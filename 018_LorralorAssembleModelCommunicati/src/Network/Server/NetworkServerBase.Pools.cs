using System;
using System.Net;
using Lorralor.Assemble.Model.Communication.Network.Basic;
using Lorralor.Assemble.Model.Communication.Network.Client;

namespace Lorralor.Assemble.Model.Communication.Network.Server
{
    /// <summary>
    /// A TCP server of the link: its listeners accept clients into accepter workers, its connecters
    /// link to other servers. Every client event of a worker is passed on through
    /// WorkerNotification as a NetworkClientNotification; a closed client leaves its pool.
    /// </summary>
    public partial class NetworkServerBase
    {
        private readonly BasicServer accepterPool = new BasicServer();
        private readonly BasicServer connecterPool = new BasicServer();
        private readonly BasicServer listenerPool = new BasicServer();
        private readonly CommunicationSettings settings;
        private readonly TimeSpan requiredLatency;

        public NetworkServerBase(CommunicationSettings settings, TimeSpan requiredLatency)
        {
            this.settings = settings;
            this.requiredLatency = requiredLatency;
        }

        public event BasicWorker.WorkerNotificationHandler WorkerNotification;

        public void Listen(IPEndPoint localEndPoint)
        {
            NetworkServerClientListener listener = new NetworkServerClientListener(localEndPoint, requiredLatency, settings);
            listener.WorkerNotification += (worker, acceptedClient) =>
                AddClientWorker(accepterPool, new NetworkServerClientAccepter(requiredLatency, (NetworkClientBase)acceptedClient));
            listenerPool.Add(listener);
            listener.Start();
        }

        public void Connect(IPEndPoint remoteEndPoint)
        {
            AddClientWorker(connecterPool, new NetworkServerClientConnecter(remoteEndPoint, requiredLatency, settings));
        }

        public void Stop()
        {
            foreach (NetworkServerClientListener listener in ClientListeners)
            {
                listener.Stop();
                listenerPool.Remove(listener);
            }
            foreach (NetworkServerClientAccepter accepter in ClientAccepters)
            {
                accepter.Stop();
                accepterPool.Remove(accepter);
            }
            foreach (NetworkServerClientConnecter connecter in ClientConnecters)
            {
                connecter.Stop();
                connecterPool.Remove(connecter);
            }
        }

        private void AddClientWorker(BasicServer pool, NetworkServerClientWorker worker)
        {
            worker.WorkerNotification += (sender, notification) =>
            {
                if (((NetworkServerClientWorker.NetworkClientNotification)notification).EventType == NetworkClientBase.ClientEventTypeEnum.ChennelRemoteSideClosed)
                {
                    pool.Remove(sender);
                }
                WorkerNotification?.Invoke(sender, notification);
            };
            pool.Add(worker);
            worker.Start();
        }
    }
}
