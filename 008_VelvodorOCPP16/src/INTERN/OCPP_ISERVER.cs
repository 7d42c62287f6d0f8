/*
 * Keeps a history record for each connector of one charge point connection and updates it from
 * OCPP 1.6 messages that the base server hands to the Do* overrides: accepted StartTransaction
 * responses, StopTransaction responses, MeterValues, StatusNotification and accepted Reset
 * responses. After a change, the history is pushed to the matching display connector through
 * RefreshConnector, which casts it to OCPP_ConnectorISERVER. Outgoing commands (remote start,
 * remote stop, reset) are built as request objects and passed to SendToClient. A lookup by
 * connector number creates the history if it is missing, while a lookup by transaction id returns
 * null when nothing matches.
 */
using Velvodor.OCPP16;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.Message;
using Velvodor.OCPP16.MessageBase;
using System;
using System.Collections.Generic;

namespace Velvodor.OCPP16.INTERN
{
    public class OCPP_ISERVER : OCPP_ChargingPointServer, IDisposable
    {
        /// <summary>
        /// Nullable, and null means no limit has been set; within this class the value is only
        /// copied across in CloneSettings.
        /// </summary>
        private int? _maxAllowedPowerLevel = null;
        /// <summary>
        /// Maps a connector number (Connector_Id.Value) to its history. Entries are added by
        /// GetConnectorById(Connector_Id) and are not removed in this class. CloneSettings replaces
        /// this map with the previous instance's dictionary, so both objects then hold the same
        /// map.
        /// </summary>
        private Dictionary<int, ConnectorHistoryISERVER> _connectorStates = new Dictionary<int, ConnectorHistoryISERVER>();

        public OCPP_ISERVER(OCPP_Manager manager, string serverHostPath, string chargePointID) : base(manager, serverHostPath, chargePointID)
        {
            LogOCPP.Debug(chargePointID + ": Server Thread started on endpoint " + serverHostPath);
        }

        public int? MaxAllowedPowerLevel
        {
            get { return _maxAllowedPowerLevel; }
            set { _maxAllowedPowerLevel = value; }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Parses the display connector's ID into a Connector_Id so that the same dictionary key is
        /// used as by the message handlers. A missing history is created by the lookup before it is
        /// handed to the connector for display.
        /// </summary>
        public override void RefreshConnector(OCPP_ConnectorBase connector)
        {
            Connector_Id connectorID = Connector_Id.Parse(connector.ConnectorID);
            ConnectorHistoryISERVER connectorHistory = GetConnectorById(connectorID);
            DisplayStatusOnConnector(connector, connectorHistory);
        }

        /// <summary>
        /// Only sends the RemoteStartTransaction request, with null as its last argument. The
        /// history is not touched here; it is filled later by DoStartTransaction, when the charge
        /// point's StartTransaction arrives and is answered as accepted.
        /// </summary>
        private void StartCharging(ConnectorHistoryISERVER chargeConnector, string idTag)
        {
            if (Trace)
            {
                LogOCPP.Debug("Request start charging for Connector " + chargeConnector.ConnectorId.ToString() + " with id tag " + idTag);
            }

            //Trigger client to start
            IdToken tempIDToken = IdToken.Parse(idTag);
            Connector_Id tempConnectorID = Connector_Id.Parse(chargeConnector.ConnectorId);
            RemoteStartTransactionRequest remoteStartRequest = new RemoteStartTransactionRequest(tempIDToken, tempConnectorID, null);
            SendToClient(remoteStartRequest);
        }

        public override void StartCharging(int connectorId, string remoteStartIdTag)
        {
            // Runs before the connector lookup and the remote start, on every call.
            SendGetConfigurationToClient();

            Connector_Id tempConnectorID = Connector_Id.Parse(connectorId);
            ConnectorHistoryISERVER chargeConnector = GetConnectorById(tempConnectorID);
            StartCharging(chargeConnector, remoteStartIdTag);
        }

        /// <summary>
        /// Sends RemoteStopTransaction only when the history shows a session that has started
        /// (StartTimestamp set), has not stopped (StopTimestamp null) and has a transaction id.
        /// Otherwise nothing is sent. For a connector number never seen before, the lookup creates
        /// an empty history, and the checks then fail.
        /// </summary>
        public override void StopCharging(int connectorId)
        {
            Connector_Id tempConnectorID = Connector_Id.Parse(connectorId);
            ConnectorHistoryISERVER chargeConnector = GetConnectorById(tempConnectorID);
            if (chargeConnector.StartTimestamp != null)
            {
                if (chargeConnector.StopTimestamp == null)
                {
                    if (!chargeConnector.StartTransId.IsNullOrEmpty)
                    {
                        // Stop a running transaction
                        RemoteStopTransactionRequest remoteStopRequest = new RemoteStopTransactionRequest(chargeConnector.StartTransId);
                        SendToClient(remoteStopRequest);
                    }
                }
            }
        }

        public override void CloneSettings(IOCPP_ChargingPoint old)
        {
            // The cast throws InvalidCastException if old is not an OCPP_ISERVER.
            OCPP_ISERVER oldCp = (OCPP_ISERVER)old;
            _connectorStates = oldCp._connectorStates;
            TransactionId = oldCp.TransactionId;
            MaxAllowedPowerLevel = oldCp.MaxAllowedPowerLevel;

            // Clear connectors
            DoClearConnectorStates(ResetTypes.Unknown);
        }

        /// <summary>
        /// true maps to ResetTypes.Hard and false to ResetTypes.Soft. The histories are cleared
        /// only later, when DoReset sees an Accepted response.
        /// </summary>
        public override void SendResetToClient(bool hard)
        {
            ResetTypes type;
            if (hard)
            {
                type = ResetTypes.Hard;
            }
            else
            {
                type = ResetTypes.Soft;
            }

            ResetRequest resetReq = new ResetRequest(type);
            SendToClient(resetReq);
        }

        public override void SendGetConfigurationToClient()
        {
        }

        /// <summary>
        /// Display a history on a connector
        /// </summary>
        /// <param name="connector">ConnectorDef</param>
        /// <param name="info">History</param>
        private static void DisplayStatusOnConnector(OCPP_ConnectorBase connector, ConnectorHistoryISERVER info)
        {
            // Catches any exception, including an InvalidCastException from a connector that is
            // not an OCPP_ConnectorISERVER. A display failure is only logged and does not
            // interrupt the message handling that called it.
            try
            {
                // Display status
                ((OCPP_ConnectorISERVER)connector).UpdateHistory(info);
            }
            catch (Exception e)
            {
                LogOCPP.DebugExc("Error displaying ConnectorState", e);
            }
        }

        #region Protected

        /// <summary>
        /// Only an Accepted IdTagInfo fills the history. MeterTimestamp starts at the start time,
        /// so DoProcessMeterValues skips later MeterValues that are older than the start. The stop
        /// fields are reset so that data from a previous session does not linger. The display
        /// update is skipped when connector is null.
        /// </summary>
        protected override void DoStartTransaction(StartTransactionResponse response, OCPP_ConnectorBase connector)
        {
            StartTransactionRequest request = response.Request;
            ConnectorHistoryISERVER connectorState = GetConnectorById(request.ConnectorId);
            if (response.IdTagInfo.Status == AuthorizationStatus.Accepted)
            {
                connectorState.StartTransId = response.TransactionId;
                connectorState.StartMeter = request.MeterStart;
                connectorState.StartTimestamp = request.StartTimestamp;
                connectorState.MeterTimestamp = request.StartTimestamp;
                connectorState.IdTag = request.IdTag.ToString();
                connectorState.IsActive = true;
                connectorState.CPStatus = ChargePointStatus.Charging;
                connectorState.StopTimestamp = null;
                connectorState.StopReason = null;

                if (connector != null)
                {
                    DisplayStatusOnConnector(connector, connectorState);
                }
            }
            else
            {
                LogOCPP.Debug("StartTransaction not accepted: " + response.IdTagInfo.Status.ToString());
            }
        }

        protected override void DoStopTransaction(StopTransactionResponse response)
        {
            StopTransactionRequest request = response.Request;
            // Looks up by transaction id because the StopTransaction request identifies the
            // session by that id, not by connector number.
            ConnectorHistoryISERVER connectorState = GetConnectorById(request.TransactionId);
            if (connectorState != null)
            {
                connectorState.StopMeter = request.MeterStop;
                connectorState.StopTimestamp = request.Timestamp;
                connectorState.StopReason = request.Reason;
                if (connectorState.StartTimestamp != null)
                {
                    // Example: a start at 10:00:00 and a stop at 10:30:15 give 1815 seconds; the
                    // fraction of a second is truncated.
                    connectorState.Seconds = (int)(connectorState.StopTimestamp.Value - connectorState.StartTimestamp.Value).TotalSeconds;
                }
                connectorState.IsActive = false;

                // Only Charging becomes Finishing; any other status is left as it was.
                if (connectorState.CPStatus == ChargePointStatus.Charging)
                {
                    connectorState.CPStatus = ChargePointStatus.Finishing;
                }

                // Matches the display connector whose ConnectorID equals the history's connector
                // number.
                OCPP_ConnectorBase connector = OCPP_Connectors.Find(x => x.ConnectorID == connectorState.ConnectorId);
                if (connector != null)
                {
                    DisplayStatusOnConnector(connector, connectorState);
                }
            }
            else
            {
                LogOCPP.Debug("StartTransaction for transaction id. with undefined connector: " + request.TransactionId.ToString());
            }
        }

        /// <summary>
        /// Handles the MeterValue entries in their order. An entry older than the last accepted
        /// MeterTimestamp is logged and skipped, while an equal timestamp is accepted.
        /// </summary>
        protected override void DoProcessMeterValues(MeterValuesRequest request)
        {
            ConnectorHistoryISERVER connectorState = GetConnectorById(request.ConnectorId);
            foreach (MeterValue mv in request.MeterValues)
            {
                if (connectorState.MeterTimestamp == null || mv.Timestamp >= connectorState.MeterTimestamp)
                {
                    connectorState.MeterTimestamp = (mv.Timestamp);

                    // With no recorded start, the first accepted reading becomes the start, so
                    // Seconds counts from that reading.
                    if (connectorState.StartTimestamp == null)
                    {
                        connectorState.StartTimestamp = connectorState.MeterTimestamp;
                    }
                    // Example: a start at 10:00:00 and a reading at 10:05:30 give Seconds = 330.
                    connectorState.Seconds = (int)(connectorState.MeterTimestamp.Value - connectorState.StartTimestamp.Value).TotalSeconds;

                    foreach (var sv in mv.SampledValues)
                    {
                        // Only Raw values from the periodic, transaction-begin or transaction-end
                        // contexts are read; all other sampled values are ignored.
                        if (sv.Context == ReadingContexts.SamplePeriodic || sv.Context == ReadingContexts.TransactionBegin || sv.Context == ReadingContexts.TransactionEnd)
                        {
                            if (sv.Format == ValueFormats.Raw)
                            {
                                // Energy.Active.Import.Register at the outlet or body is stored in
                                // Wh. Wh values are kept as they are and kWh values are multiplied
                                // by 1000, so "12.345" kWh becomes 12345. The ulong cast drops
                                // fractions, so "1500.7" Wh becomes 1500. Text that does not parse
                                // leaves the previous value.
                                if (sv.Location == Locations.Outlet || sv.Location == Locations.Body)
                                {
                                    if (sv.Unit == UnitsOfMeasure.Wh)
                                    {
                                        if (sv.Measurand == Measurands.EnergyActiveImportRegister)
                                        {
                                            decimal energy;
                                            if (decimal.TryParse(sv.Value, out energy))
                                            {
                                                connectorState.EnergyIn = (ulong)energy;
                                            }
                                        }
                                    }
                                    else if (sv.Unit == UnitsOfMeasure.kWh)
                                    {
                                        if (sv.Measurand == Measurands.EnergyActiveImportRegister)
                                        {
                                            decimal energy;
                                            if (decimal.TryParse(sv.Value, out energy))
                                            {
                                                connectorState.EnergyIn = (ulong)(energy * 1000);
                                            }
                                        }
                                    }
                                }
                                else if (sv.Location == Locations.EV)
                                {
                                    // State of charge is taken only from the EV location and only
                                    // in Percent.
                                    if (sv.Unit == UnitsOfMeasure.Percent)
                                    {
                                        if (sv.Measurand == Measurands.SoC)
                                        {
                                            decimal soc;
                                            if (decimal.TryParse(sv.Value, out soc))
                                            {
                                                connectorState.SOC = (double)soc;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Runs once for each accepted MeterValue, after all of its sampled values, and
                    // refreshes every display connector.
                    RefreshConnectors();
                }
                else
                {
                    LogOCPP.Debug("MeterValue Timestamp older than prev. MeterTimestamp: " + mv.Timestamp.ToString() + " < " + connectorState.MeterTimestamp.ToString());
                }
            }
        }

        /// <summary>
        /// Returns Accepted for every request, whatever the vendor or message id. For the expected
        /// vendor id, "Data" only triggers a display refresh and its payload is only logged,
        /// "Heartbeat" is logged under Trace, and any other message id is logged.
        /// </summary>
        protected override DataTransferStatus DoDataTransfer(DataTransferRequest request)
        {
            if (request.VendorId == "@ISERVER.abls.at")
            {
                if (request.MessageId == "Data")
                {
                    if (Trace)
                    {
                        LogOCPP.Debug("VendorId: " + request.VendorId + ", MessageID: " + request.MessageId + ", Data: " + request.Data);
                    }
                    try
                    {
                        RefreshConnectors();
                    }
                    catch (Exception e)
                    {
                        LogOCPP.DebugExc("Error parsing DataTransfer data: VendorId: " + request.VendorId + "; MessageID: " + request.MessageId + "; Data: " + request.Data, e);
                    }
                }
                else if (request.MessageId == "Heartbeat")
                {
                    if (Trace)
                    {
                        LogOCPP.Debug("VendorId: " + request.VendorId + ", MessageID: " + request.MessageId);
                    }
                }
                else
                {
                    LogOCPP.Debug("VendorId: " + request.VendorId + ", unknown MessageID: " + request.MessageId);
                }
            }
            else
            {
                LogOCPP.Debug("unknown VendorId: " + request.VendorId);
            }
            return DataTransferStatus.Accepted;
        }

        /// <summary>
        /// The base gets the first chance to store the key. If it rejects the key, the local branch
        /// also leaves the result false, so a key is accepted only when the base accepts it. The
        /// rejection is logged when Trace or _traceConfiguration is set.
        /// </summary>
        protected override bool SaveConfigValue(string dataKey, string dataValue)
        {
            bool setResult = base.SaveConfigValue(dataKey, dataValue);

            if (setResult == false)
            {
                // Try local config
                try
                {
                    setResult = false;
                    if (Trace || _traceConfiguration)
                    {
                        LogOCPP.Debug("Configuration value is " + (setResult ? "accepted" : "NOT accepted") + ": " + dataKey + ": " + dataValue);
                    }
                }
                catch (Exception e)
                {
                    setResult = false;
                    LogOCPP.DebugExc("Error setting Config-Value: " + dataKey + ": " + dataValue, e);
                }
            }

            return setResult;
        }


        /// <summary>
        /// Only an Accepted reset clears the histories. The type of the original request chooses
        /// the stop reason.
        /// </summary>
        protected override void DoReset(ResetResponse response)
        {
            if (response.Status == ResetStatus.Accepted)
            {
                DoClearConnectorStates(response.Request.Type);
            }
        }

        /// <summary>
        /// For each non-null history, an active one becomes inactive and gets a StopReason from the
        /// reset type: Hard gives HardReset, Soft gives SoftReset and anything else gives Unknown.
        /// It also gets StopTimestamp set to the current UTC time if a session had started, and its
        /// CPStatus is kept. An inactive history gets CPStatus Unknown. All displays are refreshed
        /// at the end.
        /// </summary>
        private void DoClearConnectorStates(ResetTypes type)
        {
            // Clear states
            foreach (ConnectorHistoryISERVER connectorHistory in _connectorStates.Values)
            {
                if (connectorHistory != null)
                {
                    if (connectorHistory.IsActive)
                    {
                        connectorHistory.IsActive = false;
                        if (connectorHistory.StartTimestamp != null)
                        {
                            connectorHistory.StopTimestamp = DateTime.UtcNow;
                        }

                        if (type == ResetTypes.Hard)
                        {
                            connectorHistory.StopReason = Reasons.HardReset;
                        }
                        else if (type == ResetTypes.Soft)
                        {
                            connectorHistory.StopReason = Reasons.SoftReset;
                        }
                        else
                        {
                            connectorHistory.StopReason = Reasons.Unknown;
                        }
                    }
                    else
                    {
                        if (Trace)
                        {
                            LogOCPP.Debug("ClearState not active: " + connectorHistory.ConnectorId.ToString() + " set to unknown state");
                        }

                        connectorHistory.CPStatus = ChargePointStatus.Unknown;
                    }
                }
            }

            // Update Displays
            RefreshConnectors();
        }

        /// <summary>
        /// Goes through the base's OCPP_Connectors list. RefreshConnector creates a history for any
        /// display connector that has none yet.
        /// </summary>
        private void RefreshConnectors()
        {
            foreach (OCPP_ConnectorBase conn in OCPP_Connectors)
            {
                RefreshConnector(conn);
            }
        }

        /// <summary>
        /// Creates and stores a history with AnonymousIdTag for an unknown number, so this overload
        /// never returns null. Repeated calls with the same number return the same object.
        /// </summary>
        private ConnectorHistoryISERVER GetConnectorById(Connector_Id connectorId)
        {
            if (!_connectorStates.ContainsKey(connectorId.Value))
            {
                ConnectorHistoryISERVER chState = new ConnectorHistoryISERVER(AnonymousIdTag);
                chState.ConnectorId = connectorId.Value;
                _connectorStates.Add(connectorId.Value, chState);
                return chState;
            }
            else
            {
                return _connectorStates[connectorId.Value];
            }
        }

        /// <summary>
        /// Linear scan that skips null entries and histories without a transaction id. It returns
        /// the first history whose StartTransId equals transId, or null when none does.
        /// </summary>
        private ConnectorHistoryISERVER GetConnectorById(Transaction_Id transId)
        {
            foreach (ConnectorHistoryISERVER chState in _connectorStates.Values)
            {
                if (chState != null)
                {
                    if (!chState.StartTransId.IsNullOrEmpty)
                    {
                        if (chState.StartTransId == transId)
                        {
                            return chState;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sets every OCPP_ConnectorISERVER display whose ConnectorStatusID is 0 to Available.
        /// Other connector types, other status ids and the histories are left unchanged.
        /// </summary>
        protected override void DoHeartbeatNotification()
        {
            if (Trace)
            {
                LogOCPP.Debug("DoHeartbeatNotification: update OCPP_Connectors=" + OCPP_Connectors.Count.ToString());
            }

            foreach (var con in OCPP_Connectors)
            {
                OCPP_ConnectorISERVER oCon = con as OCPP_ConnectorISERVER;
                if (oCon != null)
                {
                    if (oCon.ConnectorStatusID == 0)
                    {
                        if (Trace)
                        {
                            LogOCPP.Debug("StatusId: " + oCon.ConnectorID.ToString() + " set to available");
                        }
                        oCon.SetConnectorStatus(ChargePointStatus.Available);
                    }
                }
            }
        }

        /// <summary>
        /// A connector number above 0 sets the status of that one history, creating it if needed. A
        /// number of 0 or below applies the status to every existing history and creates none. The
        /// displays are refreshed in both cases.
        /// </summary>
        protected override void DoStatusNotification(Connector_Id connectorId, ChargePointStatus status)
        {
            if (connectorId.Value > 0)
            {
                GetConnectorById(connectorId).CPStatus = status;
            }
            else
            {
                foreach (var connectorState in _connectorStates.Values)
                {
                    if (connectorState != null)
                    {
                        connectorState.CPStatus = status;
                    }
                }
            }
            RefreshConnectors();
        }

        #endregion
    }
}
