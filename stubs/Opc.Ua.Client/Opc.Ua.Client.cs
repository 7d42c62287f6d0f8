// Stands for Opc.Ua.Client of the OPC Foundation UA .NET Standard stack 1.4: sessions, subscriptions, monitored items,
// browsing and endpoint selection, as the OPC UA client calls them. This stand-in has no transport: selecting an
// endpoint or creating a session fails with BadNotConnected, so no session exists to read, write or subscribe through.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Opc.Ua.Client
{
    internal static class NoTransport
    {
        public static ServiceResultException Error() =>
            new ServiceResultException(StatusCodes.BadNotConnected, "No OPC UA transport in this runtime: no server can be reached.");
    }

    public static class CoreClientUtils
    {
        public static EndpointDescription SelectEndpoint(string discoveryUrl, bool useSecurity, int operationTimeout) => throw NoTransport.Error();
    }

    public class KeepAliveEventArgs : EventArgs
    {
        public ServiceResult Status { get; set; }
    }

    public delegate void KeepAliveEventHandler(Session session, KeepAliveEventArgs e);

    public class NotificationEventArgs : EventArgs
    {
        public Subscription Subscription { get; set; }
        public NotificationMessage NotificationMessage { get; set; }
    }

    public delegate void NotificationEventHandler(Session session, NotificationEventArgs e);

    public class NodeCache
    {
        public INode Find(NodeId nodeId) => null;
    }

    public class Session : IDisposable
    {
        private Session() { }

        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect,
            string sessionName, uint sessionTimeout, UserIdentity identity, IList<string> preferredLocales)
        {
            var result = new TaskCompletionSource<Session>();
            result.SetException(NoTransport.Error());
            return result.Task;
        }

        public NodeId SessionId { get; private set; }
        public DiagnosticsMasks ReturnDiagnostics { get; set; }
        public int KeepAliveInterval { get; set; }
        public bool KeepAliveStopped => true;
        public int DefunctRequestCount => 0;
        public int OutstandingRequestCount => 0;
        public Subscription DefaultSubscription { get; } = new Subscription();
        public NodeCache NodeCache { get; } = new NodeCache();

        public event KeepAliveEventHandler KeepAlive;
        public event NotificationEventHandler Notification;
        public event EventHandler SessionClosing;

        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead,
            out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos) => throw NoTransport.Error();

        public DataValue ReadValue(NodeId nodeId) => throw NoTransport.Error();

        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite,
            out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos) => throw NoTransport.Error();

        public bool AddSubscription(Subscription subscription) => throw NoTransport.Error();

        public bool RemoveSubscription(Subscription subscription) => throw NoTransport.Error();

        public StatusCode Close(int timeout)
        {
            SessionClosing?.Invoke(this, EventArgs.Empty);
            return StatusCodes.Good;
        }

        public void Dispose()
        {
            KeepAlive = null;
            Notification = null;
        }
    }

    public class SessionReconnectHandler : IDisposable
    {
        public Session Session { get; private set; }

        public void BeginReconnect(Session session, int reconnectPeriod, EventHandler callback) => throw NoTransport.Error();

        public void Dispose() => Session = null;
    }

    public class Browser
    {
        private readonly Session _session;

        public Browser(Session session) { _session = session; }

        public NodeId ReferenceTypeId { get; set; }
        public uint MaxReferencesReturned { get; set; }

        public ReferenceDescriptionCollection Browse(NodeId nodeId) => throw NoTransport.Error();
    }

    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        public object NotificationValue { get; set; }
    }

    public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);

    public class MonitoredItem
    {
        public MonitoredItem(uint clientHandle) { ClientHandle = clientHandle; }

        public uint ClientHandle { get; }
        public NodeId StartNodeId { get; set; }
        public string DisplayName { get; set; }
        public int SamplingInterval { get; set; }
        public uint QueueSize { get; set; }
        public object Handle { get; set; }

        public event MonitoredItemNotificationEventHandler Notification;
    }

    public class Subscription : IDisposable
    {
        private readonly List<MonitoredItem> _items = new List<MonitoredItem>();

        public Subscription() { }

        public Subscription(Subscription template)
        {
            if (template != null)
            {
                PublishingInterval = template.PublishingInterval;
                KeepAliveCount = template.KeepAliveCount;
                LifetimeCount = template.LifetimeCount;
            }
        }

        public uint Id { get; private set; }
        public string DisplayName { get; set; }
        public bool PublishingEnabled { get; set; }
        public int PublishingInterval { get; set; }
        public uint KeepAliveCount { get; set; }
        public uint LifetimeCount { get; set; }
        public uint MaxNotificationsPerPublish { get; set; }
        public byte Priority { get; set; }
        public TimestampsToReturn TimestampsToReturn { get; set; }
        public bool Created { get; private set; }
        public uint MonitoredItemCount => (uint)_items.Count;
        public double CurrentPublishingInterval => Created ? PublishingInterval : 0;

        public void AddItems(IEnumerable<MonitoredItem> items) => _items.AddRange(items);

        public void RemoveItems(IEnumerable<MonitoredItem> items)
        {
            foreach (MonitoredItem item in new List<MonitoredItem>(items))
                _items.Remove(item);
        }

        public MonitoredItem FindItemByClientHandle(uint clientHandle) => _items.Find(i => i.ClientHandle == clientHandle);

        public void Create() => throw NoTransport.Error();

        public void ApplyChanges() => throw NoTransport.Error();

        public void Dispose() => _items.Clear();
    }
}
