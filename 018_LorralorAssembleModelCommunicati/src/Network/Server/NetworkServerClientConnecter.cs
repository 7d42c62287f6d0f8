using System;
using System.Net;
using static Lorralor.Assemble.Model.Communication.Network.Client.CommunicationSettings;

namespace Lorralor.Assemble.Model.Communication.Network.Server
{
    /// <summary>
    /// A link the server opens to another end point; once connected it is read like an accepted
    /// client.
    /// </summary>
    public class NetworkServerClientConnecter : NetworkServerClientWorker
    {
        private readonly IPEndPoint targetEndPoint;

        public NetworkServerClientConnecter(IPEndPoint targetEndPoint, TimeSpan requiredLatency, Client.CommunicationSettings workerCommunicationSettings)
            : base(targetEndPoint, requiredLatency, workerCommunicationSettings)
        {
            this.targetEndPoint = targetEndPoint;
        }

        public override void Start()
        {
            client.Connect(targetEndPoint);
        }

        public override void Stop()
        {
            base.Stop();
            client.Disconnect();
        }

        public override void client_OnClientEvent(Client.NetworkClientBase.ClientEventTypeEnum EventType, object EventData)
        {
            if (EventType == Client.NetworkClientBase.ClientEventTypeEnum.NewConnection
                && client.ClientCommunicationSettings.ReceiveFlow == SocketOperationFlow.Asynchronous)
            {
                RunLoop(client.Receive);
            }
            else if (EventType == Client.NetworkClientBase.ClientEventTypeEnum.ChennelRemoteSideClosed
                || EventType == Client.NetworkClientBase.ClientEventTypeEnum.ConnectionError)
            {
                enable = false;
            }
            base.client_OnClientEvent(EventType, EventData);
        }
    }
}
