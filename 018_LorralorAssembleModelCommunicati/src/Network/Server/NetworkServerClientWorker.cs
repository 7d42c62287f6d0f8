/*
 * Wraps a network client in a worker. Each constructor either builds a new client from
 * communication settings or attaches an existing one (optionally replacing its settings), then
 * subscribes to the client's events and enables the worker. Client events reach listeners by being
 * wrapped in a NetworkClientNotification and raised through RaiseWorkerNotification. The base
 * worker is named after the endpoint link text; when a new client is built, the local side of that
 * link is given as IPAddress.None with port 0.
 */
using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.Network.Server
{
    public abstract class NetworkServerClientWorker
        : Basic.BasicWorker
    {
        /// <summary>
        /// Every constructor assigns this and subscribes client_OnClientEvent to it, so all
        /// notifications of this worker come from this one client.
        /// </summary>
        protected Client.NetworkClientBase client;

        /// <summary>
        /// Connects to server side
        /// </summary>
        public NetworkServerClientWorker(System.Net.IPEndPoint targetEndPoint, TimeSpan requiredLatency, Client.CommunicationSettings workerCommunicationSettings)
            : base(new SocketManager.EndPointsLink(new System.Net.IPEndPoint(System.Net.IPAddress.None, 0), targetEndPoint).ToString(),
            requiredLatency)
        {
            client = new Client.NetworkClientBase(workerCommunicationSettings);
            client.OnClientEvent += new Client.NetworkClientBase.DelegateClientEventMethod(client_OnClientEvent);
            this.enable = true;
        }

        /// <summary>
        /// Just attaches to existing client
        /// </summary>
        public NetworkServerClientWorker(TimeSpan requiredLatency, Client.NetworkClientBase clientToAttach)
            : base(clientToAttach.ClientEndPointsLink.ToString(), requiredLatency)
        {
            client = clientToAttach;
            client.OnClientEvent += new Client.NetworkClientBase.DelegateClientEventMethod(client_OnClientEvent);
            this.enable = true;
        }

        public NetworkServerClientWorker(TimeSpan requiredLatency, Client.NetworkClientBase clientToAttach, Client.CommunicationSettings workerCommunicationSettings)
            : base(clientToAttach.ClientEndPointsLink.ToString(), requiredLatency)
        {
            client = clientToAttach;
            // The attached client's settings are overwritten before subscribing, so it keeps the
            // worker's settings, not the ones it came with.
            client.ClientCommunicationSettings = workerCommunicationSettings;
            client.OnClientEvent += new Client.NetworkClientBase.DelegateClientEventMethod(client_OnClientEvent);
            this.enable = true;
        }

        /// <summary>
        /// To be overrided by used class
        /// </summary>
        public virtual void client_OnClientEvent(Client.NetworkClientBase.ClientEventTypeEnum EventType, object EventData)
        {
            // Passes the event type and data on unchanged; an override that does not call this
            // base method raises no worker notification from here.
            RaiseWorkerNotification(this, new NetworkClientNotification(EventType, EventData));
        }

        public string RemoteIp
        {
            get
            {
                // Gives the remote endpoint as text via ToMappedIPString, or an empty string when
                // there is no client.
                if (client != null) 
                    return client.ClientEndPointsLink.RemoteEndPoint.ToMappedIPString();
                return string.Empty;
            }
        }

        /// <summary>
        /// Read-only pair of event type and event payload handed to worker notification listeners.
        /// </summary>
        public class NetworkClientNotification
        {
            Client.NetworkClientBase.ClientEventTypeEnum _EventType;
            object _EventData;

            public NetworkClientNotification(Client.NetworkClientBase.ClientEventTypeEnum eventType, object eventData)
            {
                _EventType = eventType;
                _EventData = eventData;
            }

            public Client.NetworkClientBase.ClientEventTypeEnum EventType
            {
                get { return _EventType; }
            }

            public object EventData
            {
                get { return _EventData; }
            }
        }
    }
}
