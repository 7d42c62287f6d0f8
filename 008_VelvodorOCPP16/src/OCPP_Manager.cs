using System.Collections.Generic;
using System.Linq;

namespace Velvodor.OCPP16
{
    /// <summary>
    /// Creates the charging point of one connection.
    /// </summary>
    public delegate IOCPP_ChargingPoint CreateNewChargePointDelegate(OCPP_Manager manager, string serverHostPath, string chargePointID);

    /// <summary>
    /// Creates the listener (the transport) for the connectors enabled under one listener key.
    /// </summary>
    public delegate IOCPP_Listener CreateNewListenerDelegate(OCPP_Manager manager, OCPP_ConnectorBase connector, CreateNewChargePointDelegate createNewChargePoint);

    /// <summary>
    /// Keeps the enabled connectors, one listener per listener key and the charging points of the
    /// connections. A listener hands each new connection to ConnectChargePoint, which creates its
    /// charging point and assigns the connectors enabled for that charge point ID.
    /// </summary>
    public abstract class OCPP_Manager
    {
        private readonly CreateNewChargePointDelegate _createNewChargePoint;
        private readonly CreateNewListenerDelegate _createNewListener;
        private readonly List<OCPP_ConnectorBase> _connectors = new List<OCPP_ConnectorBase>();
        private readonly Dictionary<string, IOCPP_Listener> _listeners = new Dictionary<string, IOCPP_Listener>();
        /// <summary>Charging points by ServerHostPathID.</summary>
        private readonly Dictionary<string, IOCPP_ChargingPoint> _chargingPoints = new Dictionary<string, IOCPP_ChargingPoint>();
        private readonly object _lock = new object();

        protected OCPP_Manager(CreateNewChargePointDelegate createNewChargePointDelegate, CreateNewListenerDelegate createNewListenerDelegate)
        {
            _createNewChargePoint = createNewChargePointDelegate;
            _createNewListener = createNewListenerDelegate;
            AllowUnknownChargePointIDs = true;
        }

        /// <summary>
        /// If a charge point whose ID no enabled connector names may connect.
        /// </summary>
        public bool AllowUnknownChargePointIDs { get; set; }

        /// <summary>
        /// Registers the connector and starts the listener of its key; a charging point already
        /// connected under its charge point ID takes it over.
        /// </summary>
        public void EnableConnector(OCPP_ConnectorBase connector)
        {
            lock (_lock)
            {
                string key = connector.GetListenerKey();
                if (connector.EnabledListenerKey != key)
                    DisableConnector(connector);
                if (!_connectors.Contains(connector))
                    _connectors.Add(connector);
                connector.EnabledListenerKey = key;

                if (!_listeners.ContainsKey(key))
                {
                    IOCPP_Listener listener = _createNewListener?.Invoke(this, connector, _createNewChargePoint);
                    if (listener == null)
                    {
                        LogOCPP.Debug("No listener for " + key);
                        return;
                    }
                    _listeners.Add(key, listener);
                    LogOCPP.Debug("Start listener " + key);
                    listener.StartListener();
                }

                IOCPP_ChargingPoint chargingPoint = _chargingPoints.Values.FirstOrDefault(cp => cp.ListenerKey == key && cp.ChargePointID == connector.ChargePointID);
                if (chargingPoint != null && connector.ChargingPoint != chargingPoint)
                {
                    chargingPoint.AssignConnector(connector);
                    chargingPoint.RefreshConnector(connector);
                }
            }
        }

        /// <summary>
        /// Detaches the connector; the listener stops when no enabled connector uses its key.
        /// </summary>
        public void DisableConnector(OCPP_ConnectorBase connector)
        {
            lock (_lock)
            {
                _connectors.Remove(connector);
                connector.ChargingPoint?.RemoveConnector(connector);
                string key = connector.EnabledListenerKey;
                connector.EnabledListenerKey = string.Empty;
                if (!string.IsNullOrEmpty(key) && !_connectors.Exists(c => c.EnabledListenerKey == key) && _listeners.TryGetValue(key, out IOCPP_Listener listener))
                {
                    LogOCPP.Debug("Stop listener " + key);
                    _listeners.Remove(key);
                    listener.StopListener();
                }
            }
        }

        public void StopAllListeners()
        {
            lock (_lock)
            {
                foreach (var listener in _listeners.Values)
                    listener.StopListener();
                _listeners.Clear();
            }
        }

        /// <summary>
        /// Called by a listener for a new connection of a charge point: creates its charging point with
        /// the processor of the connection (taking over the settings of the one the same charge point
        /// had before) and assigns the connectors enabled for it. Null when the ID is refused.
        /// </summary>
        public IOCPP_ChargingPoint ConnectChargePoint(IOCPP_Listener listener, string chargePointID, OCPP_ProcessorBase processor)
        {
            lock (_lock)
            {
                string key = _listeners.FirstOrDefault(l => l.Value == listener).Key;
                if (key == null)
                    return null;
                List<OCPP_ConnectorBase> connectors = _connectors.FindAll(c => c.EnabledListenerKey == key && c.ChargePointID == chargePointID);
                if (connectors.Count == 0 && !AllowUnknownChargePointIDs)
                {
                    LogOCPP.Debug("Unknown charge point ID refused on " + key + ": " + chargePointID);
                    foreach (var connector in _connectors.OfType<OCPP_ConnectorServer>())
                        if (connector.EnabledListenerKey == key)
                            connector.WaitingChargePointIDBase = chargePointID;
                    return null;
                }

                IOCPP_ChargingPoint chargingPoint = _createNewChargePoint(this, connectors.Count > 0 ? connectors[0].ServerHostPath : key, chargePointID);
                chargingPoint.Processor = processor;
                if (_chargingPoints.TryGetValue(chargingPoint.ServerHostPathID, out IOCPP_ChargingPoint old))
                {
                    chargingPoint.CloneSettings(old);
                    old.Dispose();
                }
                _chargingPoints[chargingPoint.ServerHostPathID] = chargingPoint;
                chargingPoint.SetListenerKey();
                foreach (var connector in connectors)
                {
                    chargingPoint.AssignConnector(connector);
                    chargingPoint.RefreshConnector(connector);
                }
                return chargingPoint;
            }
        }
    }
}
