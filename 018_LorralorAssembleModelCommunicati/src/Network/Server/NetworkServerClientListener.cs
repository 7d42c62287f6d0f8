using System;
using System.Net;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Communication.Network.Client;
using static Lorralor.Assemble.Model.Communication.Network.Client.CommunicationSettings;

namespace Lorralor.Assemble.Model.Communication.Network.Server
{
    /// <summary>
    /// Listens on a local end point and reports each accepted client as a NetworkClientBase
    /// notification. With a synchronous accept flow Start blocks until Stop.
    /// </summary>
    public class NetworkServerClientListener : Basic.BasicWorker
    {
        private readonly Socket listenerSocket;
        private readonly CommunicationSettings settings;

        public NetworkServerClientListener(IPEndPoint localEndPoint, TimeSpan requiredLatency, CommunicationSettings settings)
            : base(localEndPoint.ToString(), requiredLatency)
        {
            this.settings = settings;
            listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listenerSocket.Bind(localEndPoint);
            listenerSocket.Listen(10);
            enable = true;
        }

        public override void Start()
        {
            if (settings.AcceptFlow == SocketOperationFlow.Asynchronous)
            {
                RunLoop(AcceptClient);
            }
            else
            {
                while (enable && AcceptClient())
                {
                }
            }
        }

        public override void Stop()
        {
            base.Stop();
            listenerSocket.Close();
        }

        private bool AcceptClient()
        {
            try
            {
                RaiseWorkerNotification(this, new NetworkClientBase(listenerSocket.Accept(), settings));
                return true;
            }
            catch (Exception)
            {
                // the listener was closed
                return false;
            }
        }
    }
}
