using System;
using static Lorralor.Assemble.Model.Communication.Network.Client.CommunicationSettings;

namespace Lorralor.Assemble.Model.Communication.Network.Server
{
    /// <summary>
    /// A client a listener accepted. With an asynchronous receive flow it reads the client on its
    /// own thread; it stops when the other side closes.
    /// </summary>
    public class NetworkServerClientAccepter : NetworkServerClientWorker
    {
        public NetworkServerClientAccepter(TimeSpan requiredLatency, Client.NetworkClientBase acceptedClient)
            : base(requiredLatency, acceptedClient)
        {
        }

        public override void Start()
        {
            if (client.ClientCommunicationSettings.ReceiveFlow == SocketOperationFlow.Asynchronous)
            {
                RunLoop(client.Receive);
            }
        }

        public override void Stop()
        {
            base.Stop();
            client.Disconnect();
        }

        public override void client_OnClientEvent(Client.NetworkClientBase.ClientEventTypeEnum EventType, object EventData)
        {
            if (EventType == Client.NetworkClientBase.ClientEventTypeEnum.ChennelRemoteSideClosed)
            {
                enable = false;
            }
            base.client_OnClientEvent(EventType, EventData);
        }
    }
}
