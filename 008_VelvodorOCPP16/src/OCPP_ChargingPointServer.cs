using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.Message;
using Velvodor.OCPP16.MessageBase;

namespace Velvodor.OCPP16
{
    /// <summary>
    /// Central-system side of an OCPP 1.6 connection: it answers the requests of the charge point, asks
    /// the assigned connectors to authorize id tags and hands them the meter values; the Do... hooks
    /// keep the state of a concrete central system.
    /// </summary>
    public abstract class OCPP_ChargingPointServer : OCPP_ChargingPointBase, IOCPP_ChargingPointServer
    {
        public OCPP_ChargingPointServer(OCPP_Manager manager, string serverHostPath, string chargePointID)
            : base(manager, serverHostPath, chargePointID)
        {
        }

        /// <summary>
        /// The last transaction number given out; the next StartTransaction gets the following one.
        /// </summary>
        public ulong TransactionId { get; protected set; }

        /// <summary>
        /// All charge points of one listener share its key: the server host path.
        /// </summary>
        public override string GetListenerKey()
        {
            return this.ServerHostPath;
        }

        protected override bool GetSendForward(bool onServer)
        {
            return false;
        }

        public abstract void SendResetToClient(bool hard);
        public abstract void SendGetConfigurationToClient();
        public abstract void StartCharging(int connectorId, string remoteStartIdTag);
        public abstract void StopCharging(int connectorId);

        protected abstract void DoHeartbeatNotification();
        protected abstract void DoStatusNotification(Connector_Id connectorId, ChargePointStatus status);
        protected abstract DataTransferStatus DoDataTransfer(DataTransferRequest request);
        protected abstract void DoProcessMeterValues(MeterValuesRequest request);
        protected abstract void DoStartTransaction(StartTransactionResponse response, OCPP_ConnectorBase connector);
        protected abstract void DoStopTransaction(StopTransactionResponse response);
        protected abstract void DoReset(ResetResponse response);

        /// <summary>
        /// A payload that does not parse, or an action a charge point does not send, is only logged and
        /// gets no response here.
        /// </summary>
        protected override void ProcessRequestsOnServer(ref bool sendForward, string prefix, string requestID, string action, JObject requestData, ref IResponse response, ref IRequest request)
        {
            switch (action)
            {
                case OCPP_Actions.Authorize: { if (AuthorizeRequest.TryParse(requestData, out AuthorizeRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                case OCPP_Actions.BootNotification: { if (BootNotificationRequest.TryParse(requestData, out BootNotificationRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                case OCPP_Actions.DataTransfer: { if (DataTransferRequest.TryParse(requestData, out DataTransferRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                case OCPP_Actions.Heartbeat: { if (HeartbeatRequest.TryParse(requestData, out HeartbeatRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                case OCPP_Actions.MeterValues: { if (MeterValuesRequest.TryParse(requestData, out MeterValuesRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                case OCPP_Actions.StartTransaction: { if (StartTransactionRequest.TryParse(requestData, out StartTransactionRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                case OCPP_Actions.StatusNotification: { if (StatusNotificationRequest.TryParse(requestData, out StatusNotificationRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                case OCPP_Actions.StopTransaction: { if (StopTransactionRequest.TryParse(requestData, out StopTransactionRequest parsedRequest)) { request = parsedRequest; response = ProcessOnServer(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
                default: { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorNotImplementedBy + OCPP_Messages.Server + OCPP_Messages.AtOcppMessageType + OCPP_Messages.NewLine + OCPP_Messages.Action + action + OCPP_Messages.MessageID + requestID + OCPP_Messages.Data + (requestData == null ? null : requestData.ToString())); } break;
            }
        }

        /// <summary>
        /// The stored request is cast to the type that matches the action.
        /// </summary>
        protected override bool ProcessResultsOnServer(bool sendForward, string prefix, string requestID, JObject requestData, IRequest request, string action)
        {
            switch (action)
            {
                case OCPP_Actions.Reset: { if (ResetResponse.TryParse((ResetRequest)request, requestData, out ResetResponse parsedResponse)) { DoReset(parsedResponse); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
                case OCPP_Actions.RemoteStartTransaction: { if (RemoteStartTransactionResponse.TryParse((RemoteStartTransactionRequest)request, requestData, out RemoteStartTransactionResponse parsedResponse)) { LogOCPP.Debug(prefix + action + ": " + parsedResponse.Status.ToString()); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
                case OCPP_Actions.RemoteStopTransaction: { if (RemoteStopTransactionResponse.TryParse((RemoteStopTransactionRequest)request, requestData, out RemoteStopTransactionResponse parsedResponse)) { LogOCPP.Debug(prefix + action + ": " + parsedResponse.Status.ToString()); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
                default: return base.ProcessResultsOnServer(sendForward, prefix, requestID, requestData, request, action);
            }
            return sendForward;
        }

        /// <summary>
        /// The first server connector of this charge point, or the one with the given number.
        /// </summary>
        private OCPP_ConnectorServer GetConnectorServer(int? connectorId = null)
        {
            return OCPP_Connectors.OfType<OCPP_ConnectorServer>().FirstOrDefault(c => connectorId == null || c.ConnectorID == connectorId);
        }

        /// <summary>
        /// Every charge point that the manager let connect is accepted.
        /// </summary>
        protected virtual BootNotificationResponse ProcessOnServer(BootNotificationRequest request, ref bool sendForward)
        {
            LogOCPP.Debug(ChargePointID + ": BootNotification from " + request.ChargePointVendor + " " + request.ChargePointModel);
            return new BootNotificationResponse(request, RegistrationStatus.Accepted, DateTime.UtcNow, TimeSpan.FromSeconds(HeartbeatInterval));
        }

        protected virtual HeartbeatResponse ProcessOnServer(HeartbeatRequest request, ref bool sendForward)
        {
            DoHeartbeatNotification();
            return new HeartbeatResponse(request, DateTime.UtcNow);
        }

        protected virtual StatusNotificationResponse ProcessOnServer(StatusNotificationRequest request, ref bool sendForward)
        {
            DoStatusNotification(request.ConnectorId, request.Status);
            return new StatusNotificationResponse(request);
        }

        protected virtual DataTransferResponse ProcessOnServer(DataTransferRequest request, ref bool sendForward)
        {
            return new DataTransferResponse(request, DoDataTransfer(request), null);
        }

        /// <summary>
        /// Without a server connector the id tag is invalid.
        /// </summary>
        protected virtual AuthorizeResponse ProcessOnServer(AuthorizeRequest request, ref bool sendForward)
        {
            OCPP_ConnectorServer connector = GetConnectorServer();
            return new AuthorizeResponse(request, connector == null ? new IdTagInfo(AuthorizationStatus.Invalid) : connector.AuthorizeIdToken(this, request.IdTag, false));
        }

        /// <summary>
        /// The connector of the transaction authorizes its id tag; each start gets the next transaction number.
        /// </summary>
        protected virtual StartTransactionResponse ProcessOnServer(StartTransactionRequest request, ref bool sendForward)
        {
            OCPP_ConnectorServer connector = GetConnectorServer(request.ConnectorId);
            IdTagInfo idTagInfo = connector == null ? new IdTagInfo(AuthorizationStatus.Invalid) : connector.AuthorizeIdToken(this, request.IdTag, true);
            var response = new StartTransactionResponse(request, new Transaction_Id(++TransactionId), idTagInfo);
            if (idTagInfo.Status == AuthorizationStatus.Accepted)
                connector.SetStartTransactionAuthorize(request.IdTag, idTagInfo);
            DoStartTransaction(response, connector);
            return response;
        }

        protected virtual StopTransactionResponse ProcessOnServer(StopTransactionRequest request, ref bool sendForward)
        {
            var response = new StopTransactionResponse(request);
            DoStopTransaction(response);
            return response;
        }

        /// <summary>
        /// The connector of the meter values gets them first (connector 0: every connector).
        /// </summary>
        protected virtual MeterValuesResponse ProcessOnServer(MeterValuesRequest request, ref bool sendForward)
        {
            foreach (OCPP_ConnectorServer connector in OCPP_Connectors.OfType<OCPP_ConnectorServer>().ToList())
                if (request.ConnectorId.Value == 0 || connector.ConnectorID == request.ConnectorId)
                    connector.ProcessMeterValues(this, request.MeterValues);
            DoProcessMeterValues(request);
            return new MeterValuesResponse(request, Result.OK(null));
        }
    }
}
