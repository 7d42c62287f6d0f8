/*
 * Acts as a proxy between a charging point and a backend: as a server it takes messages from the
 * charging point, and as a client it takes requests from the backend plus the backend's answers to
 * messages it sent. Every server-side handler returns null when sendForward is true; otherwise it
 * builds a local reply, some after first running a Do* hook and some by deferring to the base
 * class. Client-side requests are picked by action name, parsed from JSON and routed to
 * overridable ProcessOnClient handlers, which by default reject or report failure unless
 * forwarding. Client-side results are parsed against the original request and update state such as
 * the registration flag and connector authorization.
 */
using System;
using Newtonsoft.Json.Linq;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.Message;

namespace Velvodor.OCPP16
{
    /// <summary>
    /// Joins the server role inherited from OCPP_ChargingPointServer with the client role of
    /// IOCPP_ChargingPointClient. The sendForward flag passed through every handler decides whether
    /// a message gets a local answer here or none.
    /// </summary>
    public abstract class OCPP_ChargingPointProxy : OCPP_ChargingPointServer, IOCPP_ChargingPointClient
    {
        /// <summary>
        /// All three arguments go unchanged to the server base. The address built by
        /// UseServerHostPathID does not come from them; it must be set separately through
        /// UseServerHostPath and UseChargePointID.
        /// </summary>
        public OCPP_ChargingPointProxy(OCPP_Manager manager, String serverHostPath, String chargePointID) : base(manager, serverHostPath, chargePointID) {
        }

        /// <summary>
        /// Vendor, Model, SerialNumber, Username and Password are plain stored values, and nothing
        /// in this class reads them.
        /// </summary>
        public String Vendor
        {
            get;
            set;
        }

        public String Model
        {
            get;
            set;
        }

        public String SerialNumber
        {
            get;
            set;
        }

        public String Username
        {
            get;
            set;
        }

        public String Password
        {
            get;
            set;
        }

        /// <summary>
        /// Only stored here; no code in this class reads or writes it.
        /// </summary>
        public Boolean ReconnectRequest
        {
            get;
            set;
        }

        public String UseServerHostPathID
        {
            get
            {
                if (this.UseServerHostPath.EndsWith(@"/"))
                    return this.UseServerHostPath + this.UseChargePointID;
                else
                    return this.UseServerHostPath + @"/" + this.UseChargePointID;
            }
        }

        /// <summary>
        /// One half of UseServerHostPathID; it is independent of the chargePointID passed to the
        /// constructor.
        /// </summary>
        public String UseChargePointID
        {
            get;
            set;
        }

        /// <summary>
        /// The other half of UseServerHostPathID; a trailing slash here is allowed and is not
        /// duplicated.
        /// </summary>
        public String UseServerHostPath
        {
            get;
            set;
        }

        /// <summary>
        /// Forwarding depends on which side is asking. With onServer true, the answer is true only
        /// when ServerIsConnectedAndRegistered holds. With onServer false, it is true only when
        /// ClientState is Connected. Any other combination, such as a client that is still
        /// connecting, gives false.
        /// </summary>
        protected override Boolean GetSendForward(Boolean onServer)
        {
            if (((onServer == true) && (this.ServerIsConnectedAndRegistered == true)) ||
                ((onServer != true) && (this.ClientState == ConnectionStates.Connected)))
                return true;
            return false;
        }

        /// <summary>
        /// Empty by default, so calling it does nothing unless a derived class overrides it.
        /// </summary>
        public virtual void SendBootNotification()
        {
        }

        /// <summary>
        /// Empty by default, like SendBootNotification. It only has an effect once overridden.
        /// </summary>
        public virtual void TrySendEverySecond()
        {
        }

        #region Process requests on server

        /// <summary>
        /// No hook runs for a boot notification. When not forwarding, the base class builds the
        /// reply.
        /// </summary>
        protected override BootNotificationResponse ProcessOnServer(BootNotificationRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return base.ProcessOnServer(request, ref sendForward);
        }

        protected override HeartbeatResponse ProcessOnServer(HeartbeatRequest request, ref Boolean sendForward)
        {
            if (this.Trace)
                LogOCPP.Debug($@"Server: Forwarding Heartbeat-Notification to backend ...");
            // The hook runs before the forwarding check, so every heartbeat reaches
            // DoHeartbeatNotification whether or not a local reply follows.
            DoHeartbeatNotification();
            if (sendForward == true)
                return null;
            return base.ProcessOnServer(request, ref sendForward);
        }

        protected override StatusNotificationResponse ProcessOnServer(StatusNotificationRequest request, ref Boolean sendForward)
        {
            // Connector ID and status go to the hook on every call, including forwarded ones.
            DoStatusNotification(request.ConnectorId, request.Status);
            if (sendForward == true)
                return null;
            // Answered locally with a response built from the request itself; unlike the boot,
            // authorize and transaction handlers, this one does not go through the base class.
            return new StatusNotificationResponse(request);
        }

        protected override DataTransferResponse ProcessOnServer(DataTransferRequest request, ref Boolean sendForward)
        {
            // The hook runs even when forwarding. In that case its status is discarded; otherwise
            // it becomes the status of the local reply, which carries no data.
            var status = DoDataTransfer(request);
            if (sendForward == true)
                return null;
            return new DataTransferResponse(request, status, null);
        }

        /// <summary>
        /// Same shape as the boot handler: null when forwarding, the base class's answer otherwise.
        /// </summary>
        protected override AuthorizeResponse ProcessOnServer(AuthorizeRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return base.ProcessOnServer(request, ref sendForward);
        }

        /// <summary>
        /// No hook runs here. Connector bookkeeping for a started transaction happens later, when
        /// the backend's StartTransaction answer is processed on the client side.
        /// </summary>
        protected override StartTransactionResponse ProcessOnServer(StartTransactionRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return base.ProcessOnServer(request, ref sendForward);
        }

        protected override MeterValuesResponse ProcessOnServer(MeterValuesRequest request, ref Boolean sendForward)
        {
            // Meter values are passed to the hook before the forwarding check, so none are skipped
            // when the message is forwarded.
            DoProcessMeterValues(request);
            if (sendForward == true)
                return null;
            // The local reply always reports OK, whatever DoProcessMeterValues did.
            return new MeterValuesResponse(request, MessageBase.Result.OK(null));
        }

        /// <summary>
        /// Like StartTransaction, the stop is handled through DoStopTransaction only when the
        /// backend's answer arrives on the client side.
        /// </summary>
        protected override StopTransactionResponse ProcessOnServer(StopTransactionRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return base.ProcessOnServer(request, ref sendForward);
        }

        #endregion

        #region Process requests on client

        /// <summary>
        /// Matches an incoming request's action name to its request type. On a successful TryParse,
        /// it writes the parsed request and the handler's response back through the ref parameters.
        /// When parsing fails, or the action is not listed, both ref parameters keep whatever
        /// values the caller passed in, and only a debug line is written. The handler may also
        /// change sendForward through its ref parameter.
        /// </summary>
        protected override void ProcessRequestsOnClient(ref Boolean sendForward, String prefix, String requestID, String action, JObject requestData, ref MessageBase.IResponse response, ref MessageBase.IRequest request)
        {
            switch (action)
            {
                case ChangeAvailabilityRequest.ActionName:
                    // Every case follows this pattern: parse into the typed request, store it in
                    // request, then call the matching ProcessOnClient overload, which is chosen at
                    // compile time by the parameter type.
                    if (ChangeAvailabilityRequest.TryParse(requestData, out ChangeAvailabilityRequest request1))
                    {
                        request = request1;
                        response = this.ProcessOnClient(request1, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case ChangeConfigurationRequest.ActionName:
                    if (ChangeConfigurationRequest.TryParse(requestData, out ChangeConfigurationRequest request2))
                    {
                        request = request2;
                        response = this.ProcessOnClient(request2, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case ClearCacheRequest.ActionName:
                    if (ClearCacheRequest.TryParse(requestData, out ClearCacheRequest request3))
                    {
                        request = request3;
                        response = this.ProcessOnClient(request3, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case GetDiagnosticsRequest.ActionName:
                    if (GetDiagnosticsRequest.TryParse(requestData, out GetDiagnosticsRequest request4))
                    {
                        request = request4;
                        response = this.ProcessOnClient(request4, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case RemoteStartTransactionRequest.ActionName:
                    if (RemoteStartTransactionRequest.TryParse(requestData, out RemoteStartTransactionRequest request5))
                    {
                        request = request5;
                        response = this.ProcessOnClient(request5, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case RemoteStopTransactionRequest.ActionName:
                    if (RemoteStopTransactionRequest.TryParse(requestData, out RemoteStopTransactionRequest request6))
                    {
                        request = request6;
                        response = this.ProcessOnClient(request6, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case ResetRequest.ActionName:
                    if (ResetRequest.TryParse(requestData, out ResetRequest request7))
                    {
                        request = request7;
                        response = this.ProcessOnClient(request7, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case UnlockConnectorRequest.ActionName:
                    if (UnlockConnectorRequest.TryParse(requestData, out UnlockConnectorRequest request8))
                    {
                        request = request8;
                        response = this.ProcessOnClient(request8, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case UpdateFirmwareRequest.ActionName:
                    if (UpdateFirmwareRequest.TryParse(requestData, out UpdateFirmwareRequest request9))
                    {
                        request = request9;
                        response = this.ProcessOnClient(request9, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case ReserveNowRequest.ActionName:
                    if (ReserveNowRequest.TryParse(requestData, out ReserveNowRequest request10))
                    {
                        request = request10;
                        response = this.ProcessOnClient(request10, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case CancelReservationRequest.ActionName:
                    if (CancelReservationRequest.TryParse(requestData, out CancelReservationRequest request11))
                    {
                        request = request11;
                        response = this.ProcessOnClient(request11, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case DataTransferRequest.ActionName:
                    if (DataTransferRequest.TryParse(requestData, out DataTransferRequest request12))
                    {
                        request = request12;
                        response = this.ProcessOnClient(request12, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case GetConfigurationRequest.ActionName:
                    if (GetConfigurationRequest.TryParse(requestData, out GetConfigurationRequest request13))
                    {
                        request = request13;
                        response = this.ProcessOnClient(request13, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case GetLocalListVersionRequest.ActionName:
                    if (GetLocalListVersionRequest.TryParse(requestData, out GetLocalListVersionRequest request14))
                    {
                        request = request14;
                        response = this.ProcessOnClient(request14, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case SendLocalListRequest.ActionName:
                    if (SendLocalListRequest.TryParse(requestData, out SendLocalListRequest request15))
                    {
                        request = request15;
                        response = this.ProcessOnClient(request15, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case TriggerMessageRequest.ActionName:
                    if (TriggerMessageRequest.TryParse(requestData, out TriggerMessageRequest request16))
                    {
                        request = request16;
                        response = this.ProcessOnClient(request16, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case GetCompositeScheduleRequest.ActionName:
                    if (GetCompositeScheduleRequest.TryParse(requestData, out GetCompositeScheduleRequest request17))
                    {
                        request = request17;
                        response = this.ProcessOnClient(request17, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case ClearChargingProfileRequest.ActionName:
                    if (ClearChargingProfileRequest.TryParse(requestData, out ClearChargingProfileRequest request18))
                    {
                        request = request18;
                        response = this.ProcessOnClient(request18, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case SetChargingProfileRequest.ActionName:
                    if (SetChargingProfileRequest.TryParse(requestData, out SetChargingProfileRequest request19))
                    {
                        request = request19;
                        response = this.ProcessOnClient(request19, ref sendForward);
                    }
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                // Unknown actions are only logged, with the request ID and the raw JSON. If
                // requestData is null, the log shows nothing after the colon.
                default:
                    LogOCPP.Debug($@"{prefix}: {action} [{requestID}]: {(requestData != null ? requestData.ToString() : null)}");
                    break;
            }
        }

        /// <summary>
        /// By default the unlock is reported as UnlockFailed rather than Rejected; overriding this
        /// is how a real unlock result gets reported.
        /// </summary>
        protected virtual UnlockConnectorResponse ProcessOnClient(UnlockConnectorRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new UnlockConnectorResponse(request, UnlockStatus.UnlockFailed);
        }

        /// <summary>
        /// The response is built from the request alone, so no status is chosen here.
        /// </summary>
        protected virtual UpdateFirmwareResponse ProcessOnClient(UpdateFirmwareRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new UpdateFirmwareResponse(request);
        }

        /// <summary>
        /// Reservations are refused unless a derived class overrides this.
        /// </summary>
        protected virtual ReserveNowResponse ProcessOnClient(ReserveNowRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new ReserveNowResponse(request, ReservationStatus.Rejected);
        }

        /// <summary>
        /// Cancellations are refused by default, like reservations.
        /// </summary>
        protected virtual CancelReservationResponse ProcessOnClient(CancelReservationRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new CancelReservationResponse(request, CancelReservationStatus.Rejected);
        }

        /// <summary>
        /// Unlike the server-side DataTransfer handler, no hook is consulted here; the status is
        /// always Rejected unless overridden.
        /// </summary>
        protected virtual DataTransferResponse ProcessOnClient(DataTransferRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new DataTransferResponse(request, DataTransferStatus.Rejected, null);
        }

        /// <summary>
        /// Failed is a factory on the response type; what it contains is decided there.
        /// </summary>
        protected virtual GetConfigurationResponse ProcessOnClient(GetConfigurationRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return GetConfigurationResponse.Failed(request);
        }

        /// <summary>
        /// Every availability change is refused by default.
        /// </summary>
        protected virtual ChangeAvailabilityResponse ProcessOnClient(ChangeAvailabilityRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new ChangeAvailabilityResponse(request, AvailabilityStatus.Rejected);
        }

        /// <summary>
        /// Every configuration change is refused by default.
        /// </summary>
        protected virtual ChangeConfigurationResponse ProcessOnClient(ChangeConfigurationRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new ChangeConfigurationResponse(request, ConfigurationStatus.Rejected);
        }

        /// <summary>
        /// Cache clearing is refused by default.
        /// </summary>
        protected virtual ClearCacheResponse ProcessOnClient(ClearCacheRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new ClearCacheResponse(request, ClearCacheStatus.Rejected);
        }

        /// <summary>
        /// The response is built from the request alone, like UpdateFirmware.
        /// </summary>
        protected virtual GetDiagnosticsResponse ProcessOnClient(GetDiagnosticsRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new GetDiagnosticsResponse(request);
        }

        /// <summary>
        /// Remote start and remote stop both default to Rejected.
        /// </summary>
        protected virtual RemoteStartTransactionResponse ProcessOnClient(RemoteStartTransactionRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new RemoteStartTransactionResponse(request, RemoteStartStopStatus.Rejected);
        }

        protected virtual RemoteStopTransactionResponse ProcessOnClient(RemoteStopTransactionRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return new RemoteStopTransactionResponse(request, RemoteStartStopStatus.Rejected);
        }

        /// <summary>
        /// Only this client handler calls a hook besides building its reply. The hook is skipped
        /// entirely when forwarding.
        /// </summary>
        protected virtual ResetResponse ProcessOnClient(ResetRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            // The response is created as Rejected first and then handed to DoReset. The same
            // object that DoReset received is the one returned.
            var response = new ResetResponse(request, ResetStatus.Rejected);
            DoReset(response);
            return response;
        }

        /// <summary>
        /// The local list version, the local list update, trigger messages and the charging-profile
        /// operations below all answer through their type's Failed factory unless overridden.
        /// </summary>
        protected virtual GetLocalListVersionResponse ProcessOnClient(GetLocalListVersionRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return GetLocalListVersionResponse.Failed(request);
        }

        protected virtual SendLocalListResponse ProcessOnClient(SendLocalListRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return SendLocalListResponse.Failed(request);
        }

        protected virtual TriggerMessageResponse ProcessOnClient(TriggerMessageRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return TriggerMessageResponse.Failed(request);
        }

        protected virtual GetCompositeScheduleResponse ProcessOnClient(GetCompositeScheduleRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return GetCompositeScheduleResponse.Failed(request);
        }

        protected virtual ClearChargingProfileResponse ProcessOnClient(ClearChargingProfileRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return ClearChargingProfileResponse.Failed(request);
        }

        protected virtual SetChargingProfileResponse ProcessOnClient(SetChargingProfileRequest request, ref Boolean sendForward)
        {
            if (sendForward == true)
                return null;
            return SetChargingProfileResponse.Failed(request);
        }

        #endregion

        #region Process responses on client

        /// <summary>
        /// Handles the backend's answers to requests this proxy sent. The original request is
        /// passed in so each response can be tied to it. The returned flag is sendForward after the
        /// handler had a chance to change it through its ref parameter. None of the default
        /// handlers here assign it, so by default the value passed in comes back unchanged.
        /// </summary>
        protected override Boolean ProcessResultsOnClient(Boolean sendForward, String prefix, String requestID, JObject requestData, MessageBase.IRequest request, String action)
        {
            switch (action)
            {
                case StartTransactionResponse.ActionName:
                    // The cast requires request to be the StartTransactionRequest that produced
                    // this answer. A request of any other type makes the cast throw instead of
                    // reaching the parse-error log.
                    if (StartTransactionResponse.TryParse((StartTransactionRequest)request, requestData, out StartTransactionResponse startTransactionResponse))
                        this.ProcessOnClient(startTransactionResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case StopTransactionResponse.ActionName:
                    if (StopTransactionResponse.TryParse((StopTransactionRequest)request, requestData, out StopTransactionResponse stopTransactionResponse))
                        this.ProcessOnClient(stopTransactionResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case StatusNotificationResponse.ActionName:
                    // StatusNotification and MeterValues answers are parsed from the request
                    // alone; the JSON payload is not passed to TryParse.
                    if (StatusNotificationResponse.TryParse((StatusNotificationRequest)request, out StatusNotificationResponse statusNotificationResponse))
                        this.ProcessOnClient(statusNotificationResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case MeterValuesResponse.ActionName:
                    if (MeterValuesResponse.TryParse((MeterValuesRequest)request, out MeterValuesResponse meterValuesResponse))
                        this.ProcessOnClient(meterValuesResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case HeartbeatResponse.ActionName:
                    if (HeartbeatResponse.TryParse((HeartbeatRequest)request, requestData, out HeartbeatResponse heartbeatResponse))
                        this.ProcessOnClient(heartbeatResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case BootNotificationResponse.ActionName:
                    if (BootNotificationResponse.TryParse((BootNotificationRequest)request, requestData, out BootNotificationResponse bootNotificationResponse))
                        this.ProcessOnClient(bootNotificationResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case AuthorizeResponse.ActionName:
                    if (AuthorizeResponse.TryParse((AuthorizeRequest)request, requestData, out AuthorizeResponse authorizeResponse))
                        this.ProcessOnClient(authorizeResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                case DataTransferResponse.ActionName:
                    if (DataTransferResponse.TryParse((DataTransferRequest)request, requestData, out DataTransferResponse dataTransferResponse))
                        this.ProcessOnClient(dataTransferResponse, ref sendForward);
                    else
                        LogOCPP.Debug($@"{prefix}: Error parsing JSON request data for {action}.");
                    break;
                default:
                    // Results for unlisted actions are only logged, in the same format as unknown
                    // requests.
                    LogOCPP.Debug($@"{prefix}: {action} [{requestID}]: {(requestData != null ? requestData.ToString() : null)}");
                    break;
            }
            // Returns the possibly updated flag, since the local copy was passed by ref to the
            // handler.
            return sendForward;
        }

        /// <summary>
        /// The only effect of a stop answer is the DoStopTransaction hook.
        /// </summary>
        protected virtual void ProcessOnClient(StopTransactionResponse response, ref Boolean sendForward)
        {
            DoStopTransaction(response);
        }

        protected virtual void ProcessOnClient(BootNotificationResponse response, ref Boolean sendForward)
        {
            // Set on every boot answer, so a later answer with any status other than Accepted
            // clears a flag that an earlier one set.
            this._registrationAccepted = response.Status == RegistrationStatus.Accepted;
        }

        /// <summary>
        /// Authorize, heartbeat and meter-value answers are accepted without any local action
        /// unless overridden.
        /// </summary>
        protected virtual void ProcessOnClient(AuthorizeResponse response, ref Boolean sendForward)
        {
        }

        protected virtual void ProcessOnClient(HeartbeatResponse response, ref Boolean sendForward)
        {
        }

        protected virtual void ProcessOnClient(MeterValuesResponse response, ref Boolean sendForward)
        {
        }

        protected virtual void ProcessOnClient(StartTransactionResponse response, ref Boolean sendForward)
        {
            // Looks up the connector named in the original request, not in the answer. If none
            // matches, connector is whatever Find gives for no match.
            var connector = this.OCPP_Connectors.Find(c => c.ConnectorID == response.Request.ConnectorId);
            // Only a connector of type OCPP_ConnectorServer gets the ID tag and the backend's
            // IdTagInfo recorded. For other connectors, or none, this step is skipped.
            if (connector is OCPP_ConnectorServer connectorServer)
                connectorServer.SetStartTransactionAuthorize(response.Request.IdTag, response.IdTagInfo);
            // Runs whether or not a connector was found or recorded, so the hook must cope with
            // the connector argument in every such case.
            this.DoStartTransaction(response, connector);
        }

        /// <summary>
        /// Status-notification and data-transfer answers are also accepted without local action by
        /// default.
        /// </summary>
        protected virtual void ProcessOnClient(StatusNotificationResponse response, ref Boolean sendForward)
        {
        }

        protected virtual void ProcessOnClient(DataTransferResponse response, ref Boolean sendForward)
        {
        }
        #endregion
    }
}
