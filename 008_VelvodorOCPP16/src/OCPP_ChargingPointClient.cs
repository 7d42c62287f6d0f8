/*
 * Implements the charge-point (client) side of an OCPP 1.6 connection as an abstract base class,
 * holding the station identity sent in the boot notification and the server path it connects to.
 * Incoming server requests are matched by action name, parsed, and passed to overridable
 * ProcessOnClient handlers, most of which by default reject or fail. Results for requests this
 * client sent are parsed against the original request and passed to matching handlers.
 * Transaction-related requests are stored per connector so they can be resent. TrySendEverySecond
 * then retries them and, once a BootNotification is accepted, sends heartbeats; until then it
 * keeps sending boot notifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velvodor.OCPP16.Message;
using Velvodor.OCPP16.MessageBase;
using Velvodor.OCPP16.Enums;

namespace Velvodor.OCPP16
{
	/// <summary>
	/// Subclasses must supply the handlers for results of StartTransaction, StopTransaction,
	/// StatusNotification, MeterValues and Authorize; every other server request already has a
	/// default handler here.
	/// </summary>
	public abstract class OCPP_ChargingPointClient : OCPP_ChargingPointBase, IOCPP_ChargingPointClient
	{
		#region Constructor

		/// <summary>
		/// The base constructor receives the host path and id, and this class also keeps its own
		/// editable copies in UseServerHostPath and UseChargePointID, which UseServerHostPathID
		/// combines.
		/// </summary>
		public OCPP_ChargingPointClient(OCPP_Manager manager, string serverHostPath, string chargePointID)
			: base(
				  manager, serverHostPath, chargePointID)
		{
			// Identity strings start empty rather than null, so the IsNullOrEmpty checks in
			// SendBootNotification treat them as unset and pick defaults.
			Vendor = string.Empty;
			Model = string.Empty;
			SerialNumber = string.Empty;
			Username = string.Empty;
			Password = string.Empty;

			UseServerHostPath = serverHostPath;
			UseChargePointID = chargePointID;
		}

		#endregion

		#region General Properties

		private string _vendor;
		public string Vendor
		{
			get { return _vendor; }
			set { _vendor = value; }
		}

		private string _model;
		public string Model
		{
			get { return _model; }
			set { _model = value; }
		}

		private string _username;
		public string Username
		{
			get { return _username; }
			set { _username = value; }
		}

		private string _password;
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		private string _serialNumber;
		public string SerialNumber
		{
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}

		#region ServerHostPath and ChargerID

		public string UseServerHostPathID
		{
			get
			{
				if (UseServerHostPath.EndsWith(@"/"))
					return UseServerHostPath + UseChargePointID;
				else
					return UseServerHostPath + @"/" + UseChargePointID;
			}
		}

		private string _useChargerPointID;
		public string UseChargePointID
		{
			get { return _useChargerPointID; }
			set { _useChargerPointID = value; }
		}

		private string _useServerHostPath;
		public string UseServerHostPath
		{
			get { return _useServerHostPath; }
			set { _useServerHostPath = value; }
		}

		private bool _reconnectRequest;
		public bool ReconnectRequest
		{
			get { return _reconnectRequest; }
			set { _reconnectRequest = value; }
		}

		#endregion
		#endregion

		/// <summary>
		/// The key comes from the base class's ServerHostPathID, not from UseServerHostPathID
		/// defined in this class.
		/// </summary>
		public override string GetListenerKey()
		{
			return this.ServerHostPathID;
		}

		/// <summary>
		/// A client never forwards messages, whatever side the call is made for.
		/// </summary>
		protected override bool GetSendForward(bool onServer)
		{
			return false;
		}

		#region Transaction Requests

		/// <summary>
		/// Storing comes before sending, so the request stays queued for a later retry even while
		/// the server is unreachable or not yet registered. With one slot per connector, a newer
		/// request replaces the stored one for that connector.
		/// </summary>
		protected void SendAndSaveRequest(int connectorId, IRequest request, IDictionary<int, IRequest> dict)
		{
			SaveRequest(connectorId, request, dict);


			if (this.ServerIsConnectedAndRegistered)
			{
				SendToServer(request);
			}
		}

		/// <summary>
		/// Same as the overload above, but the stored requests are keyed by connector and then by
		/// timestamp, so several requests per connector can wait at once.
		/// </summary>
		protected void SendAndSaveRequest(int connectorId, IRequest request, DateTime timestamp, IDictionary<int, Dictionary<DateTime, IRequest>> dict)
		{
			SaveRequest(connectorId, request, timestamp, dict);

			if (this.ServerIsConnectedAndRegistered)
			{
				SendToServer(request);
			}
		}

		/// <summary>
		/// The inner dictionary for a connector is created on first use. A second request with an
		/// identical timestamp replaces the first instead of throwing, as Add would.
		/// </summary>
		protected static void SaveRequest(int connectorId, IRequest request, DateTime timestamp, IDictionary<int, Dictionary<DateTime, IRequest>> dict)
		{
			Dictionary<DateTime, IRequest> dictByTimestamp;

			if (dict.ContainsKey(connectorId))
			{
				dictByTimestamp = dict[connectorId];
			}
			else
			{
				dictByTimestamp = new Dictionary<DateTime, IRequest>();
				dict.Add(connectorId, dictByTimestamp);
			}

			if (dictByTimestamp.ContainsKey(timestamp))
			{
				dictByTimestamp[timestamp] = request;
			}
			else
			{
				dictByTimestamp.Add(timestamp, request);
			}
		}

		/// <summary>
		/// Keeps only the latest request per connector. Overwriting through the indexer avoids the
		/// duplicate-key exception that Add would throw.
		/// </summary>
		protected static void SaveRequest(int connectorId, IRequest request, IDictionary<int, IRequest> dict)
		{
			if (dict.ContainsKey(connectorId))
			{
				dict[connectorId] = request;
			}
			else
			{
				dict.Add(connectorId, request);
			}
		}

		/// <summary>
		/// Does nothing when the connector has no stored request.
		/// </summary>
		protected static void RemoveRequest(int connectorId, IDictionary<int, IRequest> dict)
		{
			if (dict.ContainsKey(connectorId))
			{
				dict.Remove(connectorId);
			}
		}

		/// <summary>
		/// Only the single timestamp entry goes; the connector's inner dictionary stays in the
		/// outer dictionary even when it becomes empty.
		/// </summary>
		protected static void RemoveRequest(int connectorId, DateTime timestamp, IDictionary<int, Dictionary<DateTime, IRequest>> dict)
		{
			if (dict.ContainsKey(connectorId))
			{
				Dictionary<DateTime, IRequest> dictByTimestamp = dict[connectorId];
				if (dictByTimestamp.ContainsKey(timestamp))
				{
					dictByTimestamp.Remove(timestamp);
				}
			}
		}

		/// <summary>
		/// Keys are copied to an array first, so the dictionary can be changed while the loop runs
		/// without breaking enumeration. With checkRetryInterval false every request is sent at
		/// once and RequestTimestamp is left as it is. With true, each request goes through the
		/// interval check in TrySendRequest.
		/// </summary>
		protected void SendPendingRequests(IDictionary<int, IRequest> requests, Boolean checkRetryInterval)
		{
			foreach (int key in requests.Keys.ToArray())
			{
				var request = requests[key];
				if (checkRetryInterval)
				{
					TrySendRequest(request);
				}
				else
				{
					SendToServer(request);
				}
			}
		}

		/// <summary>
		/// Resends only when more than TransactionMessageRetryInterval seconds have passed since
		/// RequestTimestamp, and then restarts the wait. Example: interval 30, stamp 12:00:00, now
		/// 12:00:31 gives a resend and a new stamp of 12:00:31, so the next resend cannot come
		/// before 12:01:01.
		/// </summary>
		private void TrySendRequest(IRequest request)
		{
			if (request.RequestTimestamp.AddSeconds(TransactionMessageRetryInterval) < DateTime.UtcNow)
			{
				request.RequestTimestamp = DateTime.UtcNow;
				SendToServer(request);
			}
		}

		/// <summary>
		/// Walks every connector and every timestamped request under it. With checkRetryInterval
		/// true, a request is skipped unless more than TransactionMessageRetryInterval seconds have
		/// passed since its RequestTimestamp. This loop reads that timestamp but does not reset it.
		/// </summary>
		protected void SendPendingRequests(IDictionary<int, Dictionary<DateTime, IRequest>> requests, Boolean checkRetryInterval)
		{
			foreach (int connectorId in requests.Keys.ToArray())
			{
				var dict = requests[connectorId];
				foreach (var request in dict.Values)
				{
					if (checkRetryInterval)
					{
						if (!(request.RequestTimestamp.AddSeconds(TransactionMessageRetryInterval) < DateTime.UtcNow))
							continue;
					}

					SendToServer(request);
				}
			}
		}



		/// <summary>
		/// The cutoff is 24 hours before the current UTC time. It is compared with the dictionary's
		/// timestamp keys, not with each request's RequestTimestamp. Matching keys are collected
		/// into an array before removal, because removing entries while enumerating the same
		/// dictionary would throw. Connector entries themselves are kept even when they end up
		/// empty.
		/// </summary>
		protected void RemoveOldRequests(IDictionary<int, Dictionary<DateTime, IRequest>> requests)
		{
			var oldTimestamp = DateTime.UtcNow.AddDays(-1);

			foreach (int key in requests.Keys.ToArray())
			{
				var dict = requests[key];
				foreach (var date in dict.Keys.Where(date => date < oldTimestamp).ToArray())
				{
					dict.Remove(date);
				}
			}
		}

		/// <summary>
		/// Status and start-transaction requests keep one entry per connector; meter and
		/// stop-transaction requests keep one entry per connector and timestamp. They are filled
		/// through SendAndSaveRequest and emptied through RemoveRequest.
		/// </summary>
		protected Dictionary<int, IRequest> _lastStatusRequests = new Dictionary<int, IRequest>();
		protected Dictionary<int, IRequest> _lastStartTransRequests = new Dictionary<int, IRequest>();
		protected Dictionary<int, Dictionary<DateTime, IRequest>> _lastMeterRequests = new Dictionary<int, Dictionary<DateTime, IRequest>>();
		protected Dictionary<int, Dictionary<DateTime, IRequest>> _lastStopTransRequests = new Dictionary<int, Dictionary<DateTime, IRequest>>();

		#endregion

		/// <summary>
		/// Every case follows one pattern: TryParse checks the JSON payload, and on success the
		/// parsed request is returned through the ref parameter together with the handler's
		/// response. On a schema failure only a debug line is logged, and request and response keep
		/// whatever values the caller passed in. An unknown action is logged with its message id
		/// and raw data.
		/// </summary>
		protected override void ProcessRequestsOnClient(ref bool sendForward, string prefix, string requestID, string action, JObject requestData, ref IResponse response, ref IRequest request)
		{
			switch (action)
			{
				case OCPP_Actions.ChangeAvailability: { if (ChangeAvailabilityRequest.TryParse(requestData, out ChangeAvailabilityRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.ChangeConfiguration: { if (ChangeConfigurationRequest.TryParse(requestData, out ChangeConfigurationRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.ClearCache: { if (ClearCacheRequest.TryParse(requestData, out ClearCacheRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.GetDiagnostics: { if (GetDiagnosticsRequest.TryParse(requestData, out GetDiagnosticsRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.RemoteStartTransaction: { if (RemoteStartTransactionRequest.TryParse(requestData, out RemoteStartTransactionRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.RemoteStopTransaction: { if (RemoteStopTransactionRequest.TryParse(requestData, out RemoteStopTransactionRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.Reset: { if (ResetRequest.TryParse(requestData, out ResetRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.UnlockConnector: { if (UnlockConnectorRequest.TryParse(requestData, out UnlockConnectorRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.UpdateFirmware: { if (UpdateFirmwareRequest.TryParse(requestData, out UpdateFirmwareRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.ReserveNow: { if (ReserveNowRequest.TryParse(requestData, out ReserveNowRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.CancelReservation: { if (CancelReservationRequest.TryParse(requestData, out CancelReservationRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.DataTransfer: { if (DataTransferRequest.TryParse(requestData, out DataTransferRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.GetConfiguration: { if (GetConfigurationRequest.TryParse(requestData, out GetConfigurationRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.GetLocalListVersion: { if (GetLocalListVersionRequest.TryParse(requestData, out GetLocalListVersionRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.SendLocalList: { if (SendLocalListRequest.TryParse(requestData, out SendLocalListRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.TriggerMessage: { if (TriggerMessageRequest.TryParse(requestData, out TriggerMessageRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.GetCompositeSchedule: { if (GetCompositeScheduleRequest.TryParse(requestData, out GetCompositeScheduleRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.ClearChargingProfile: { if (ClearChargingProfileRequest.TryParse(requestData, out ClearChargingProfileRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				case OCPP_Actions.SetChargingProfile: { if (SetChargingProfileRequest.TryParse(requestData, out SetChargingProfileRequest parsedRequest)) { request = parsedRequest; response = ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtClient); } } break;
				default: { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorNotImplementedBy + OCPP_Messages.Client + OCPP_Messages.AtOcppMessageType + OCPP_Messages.NewLine + OCPP_Messages.Action + action + OCPP_Messages.MessageID + requestID + OCPP_Messages.Data + (requestData == null ? null : requestData.ToString())); } break;
			}
		}

		/// <summary>
		/// Handles results for requests this client sent earlier. The stored request is cast to the
		/// type named by the action and passed to TryParse, so the pairing between action and
		/// request type must match. The returned value is sendForward as the handler may have
		/// changed it.
		/// </summary>
		protected override bool ProcessResultsOnClient(bool sendForward, string prefix, string requestID, JObject requestData, IRequest request, string action)
		{
			switch (action)
			{
				// initiated by this client
				case OCPP_Actions.StartTransaction: { if (StartTransactionResponse.TryParse((StartTransactionRequest)request, requestData, out StartTransactionResponse parsedRequest)) { ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
				case OCPP_Actions.StopTransaction: { if (StopTransactionResponse.TryParse((StopTransactionRequest)request, requestData, out StopTransactionResponse parsedRequest)) { ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
				// StatusNotification and MeterValues results are built from the original request
				// alone; the result payload is not passed to their parsers.
				case OCPP_Actions.StatusNotification: { if (StatusNotificationResponse.TryParse((StatusNotificationRequest)request, out StatusNotificationResponse parsedRequest)) { ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
				case OCPP_Actions.MeterValues: { if (MeterValuesResponse.TryParse((MeterValuesRequest)request, out MeterValuesResponse parsedRequest)) { ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
				case OCPP_Actions.Heartbeat: { if (HeartbeatResponse.TryParse((HeartbeatRequest)request, requestData, out HeartbeatResponse parsedRequest)) { ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
				case OCPP_Actions.BootNotification: { if (BootNotificationResponse.TryParse((BootNotificationRequest)request, requestData, out BootNotificationResponse parsedRequest)) { ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;

				// With Trace enabled, two extra debug lines record entry into this case and a
				// successful parse.
				case OCPP_Actions.Authorize: { { if (this.Trace) LogOCPP.Debug("ocppMessageType == List.CALLRESULT, action == OCPP_Actions.Authorize"); if (AuthorizeResponse.TryParse((AuthorizeRequest)request, requestData, out AuthorizeResponse parsedRequest)) { if (this.Trace) LogOCPP.Debug("AuthorizeResponse.TryParse(requestData, out AuthorizeResponse response)"); ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } } break;
				case OCPP_Actions.DataTransfer: { if (DataTransferResponse.TryParse((DataTransferRequest)request, requestData, out DataTransferResponse parsedRequest)) { ProcessOnClient(parsedRequest, ref sendForward); } else { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorBadSchema + action + OCPP_Messages.OcppOccuredAtServer); } } break;
				default: { LogOCPP.Debug(prefix + OCPP_Messages.OcppErrorNotImplementedBy + OCPP_Messages.Server + OCPP_Messages.AtOcppMessageType + OCPP_Messages.NewLine + OCPP_Messages.Action + action + OCPP_Messages.MessageID + requestID + OCPP_Messages.Data + (requestData == null ? null : requestData.ToString())); } break;
			}

			return sendForward;
		}



		/// <summary>
		/// The default handlers below each answer with a rejected, failed or status-free response.
		/// A subclass must override the matching method for the station to support an operation.
		/// </summary>
		protected virtual UnlockConnectorResponse ProcessOnClient(UnlockConnectorRequest request, ref bool sendForward)
		{
			return new UnlockConnectorResponse(request, UnlockStatus.UnlockFailed);
		}

		protected virtual UpdateFirmwareResponse ProcessOnClient(UpdateFirmwareRequest request, ref bool sendForward)
		{
			return new UpdateFirmwareResponse(request);
		}

		protected virtual ReserveNowResponse ProcessOnClient(ReserveNowRequest request, ref bool sendForward)
		{
			return new ReserveNowResponse(request, ReservationStatus.Rejected);
		}

		protected virtual CancelReservationResponse ProcessOnClient(CancelReservationRequest request, ref bool sendForward)
		{
			return new CancelReservationResponse(request, CancelReservationStatus.Rejected);
		}

		protected virtual DataTransferResponse ProcessOnClient(DataTransferRequest request, ref bool sendForward)
		{
			return new DataTransferResponse(request, DataTransferStatus.Rejected);
		}

		protected virtual GetConfigurationResponse ProcessOnClient(GetConfigurationRequest request, ref bool sendForward)
		{
			return GetConfigurationResponse.Failed(request);
		}

		/// <summary>
		/// By default the server's answer to a DataTransfer this client sent is ignored.
		/// </summary>
		protected virtual void ProcessOnClient(DataTransferResponse response, ref bool sendForward)
		{
		}

		protected virtual ChangeAvailabilityResponse ProcessOnClient(ChangeAvailabilityRequest request, ref bool sendForward)
		{
			return new ChangeAvailabilityResponse(request, AvailabilityStatus.Rejected);
		}

		protected virtual ChangeConfigurationResponse ProcessOnClient(ChangeConfigurationRequest request, ref bool sendForward)
		{
			return new ChangeConfigurationResponse(request, ConfigurationStatus.Rejected);
		}

		protected virtual ClearCacheResponse ProcessOnClient(ClearCacheRequest request, ref bool sendForward)
		{
			return new ClearCacheResponse(request, ClearCacheStatus.Rejected);
		}

		protected virtual GetDiagnosticsResponse ProcessOnClient(GetDiagnosticsRequest request, ref bool sendForward)
		{
			return new GetDiagnosticsResponse(request);
		}

		protected virtual RemoteStartTransactionResponse ProcessOnClient(RemoteStartTransactionRequest request, ref bool sendForward)
		{
			return new RemoteStartTransactionResponse(request, RemoteStartStopStatus.Rejected);
		}

		protected virtual RemoteStopTransactionResponse ProcessOnClient(RemoteStopTransactionRequest request, ref bool sendForward)
		{
			return new RemoteStopTransactionResponse(request, RemoteStartStopStatus.Rejected);
		}

		protected virtual ResetResponse ProcessOnClient(ResetRequest request, ref bool sendForward)
		{
			return new ResetResponse(request, ResetStatus.Rejected);
		}

		protected virtual GetLocalListVersionResponse ProcessOnClient(GetLocalListVersionRequest request, ref bool sendForward)
		{
			return GetLocalListVersionResponse.Failed(request);
		}

		protected virtual SendLocalListResponse ProcessOnClient(SendLocalListRequest request, ref bool sendForward)
		{
			return SendLocalListResponse.Failed(request);
		}

		protected virtual TriggerMessageResponse ProcessOnClient(TriggerMessageRequest request, ref bool sendForward)
		{
			return TriggerMessageResponse.Failed(request);
		}

		protected virtual GetCompositeScheduleResponse ProcessOnClient(GetCompositeScheduleRequest request, ref bool sendForward)
		{
			return GetCompositeScheduleResponse.Failed(request);
		}

		protected virtual ClearChargingProfileResponse ProcessOnClient(ClearChargingProfileRequest request, ref bool sendForward)
		{
			return ClearChargingProfileResponse.Failed(request);
		}

		protected virtual SetChargingProfileResponse ProcessOnClient(SetChargingProfileRequest request, ref bool sendForward)
		{
			return SetChargingProfileResponse.Failed(request);
		}

		/// <summary>
		/// These results carry transaction and status outcomes, so every concrete client must
		/// decide what to do with them, for example removing the stored copy so it is not resent.
		/// </summary>
		protected abstract void ProcessOnClient(StopTransactionResponse response, ref bool sendForward);

		protected abstract void ProcessOnClient(AuthorizeResponse response, ref bool sendForward);

		protected abstract void ProcessOnClient(MeterValuesResponse response, ref bool sendForward);

		protected abstract void ProcessOnClient(StartTransactionResponse response, ref bool sendForward);

		protected abstract void ProcessOnClient(StatusNotificationResponse response, ref bool sendForward);



		/// <summary>
		/// An empty Vendor is replaced by a fixed default name. This assignment changes the
		/// property itself, so later calls and log lines see the default too. The message goes to
		/// SendToServer with no connection check, since registration is what this request obtains.
		/// </summary>
		public virtual void SendBootNotification()
		{
			if (this.Trace)
			{ LogOCPP.Debug(this.ChargePointID + ": Send 'SendBootNotification' with Vendor: " + Vendor + " and Model: " + Model); }

			if (String.IsNullOrEmpty(Vendor))
			{
				Vendor = "Velvodor GmbH";
			}

			BootNotificationRequest request;

			// When Model is empty, the upper-cased Vendor selects a request from a small set of
			// hard-coded vendor profiles. Any other vendor falls through to a request that passes
			// "1" where the else branch passes Model.
			if (string.IsNullOrEmpty(Model))
			{
				switch (Vendor.ToUpper())
				{
					case "ABB":
						request = new BootNotificationRequest(
							"Terra AC", "1.3.0", "0080F043026B", "Wien", "ABB Austria GmbH");
						break;

					case "ADS-TEC":
						request = new BootNotificationRequest(
							"ADS-Linetra bk1", "v1.0", "TBD", "2019A", "gNVR", "-D=-;-I=-", "-D=-;-I=-", "ADS-TEC OCPP-Client-Library", "2019A");
						break;

					case "DUCATI":
						request = new BootNotificationRequest(
							"CHARGER10348", "1.4.0", "", "", "", "", "", "", "");
						break;

					case "E.ON":
						request = new BootNotificationRequest(
							"eTrailer 32 B2 Control", "V1.29", "Intern", "Intern", "E.ON SE");
						break;

					case "EATON":
						request = new BootNotificationRequest(
							"Greenspot 4, 8 Plug", "1.0.0", "321615000080", "Elomatic");
						break;

					case "ELOMATIC":
						request = new BootNotificationRequest(
							"MCS", "00.00.51", null, null, "V1.0.70", "Elomatic", null, null, null);
						break;
					default:
						request = new BootNotificationRequest(Vendor, "1", SerialNumber);
						break;
				}
			}
			else
			{
				request = new BootNotificationRequest(Vendor, Model, SerialNumber);
			}

			this.SendToServer(request);
		}

		/// <summary>
		/// Only Accepted sets the flag; any other status clears it, which makes TrySendEverySecond
		/// go back to sending boot notifications. The interval is cut to whole seconds by the uint
		/// cast, so 90.7 seconds becomes 90. A zero interval turns off the heartbeat branch of
		/// TrySendEverySecond, and with it the boot retries. Stored requests are flushed without
		/// the retry check before the state-change event is raised.
		/// </summary>
		protected virtual void ProcessOnClient(BootNotificationResponse response, ref bool sendForward)
		{
			_registrationAccepted = response.Status == RegistrationStatus.Accepted;
			if (_registrationAccepted)
			{
				this.HeartbeatInterval = (uint)response.Interval.TotalSeconds;
				TrySendPendingData(false);

				this.OnServerStateChanged(EventArgs.Empty);
				LogOCPP.Debug(this.ChargePointID + ": Registration accepted, Heartbeat Interval = " + this.HeartbeatInterval.ToString() + " sec.");
			}
		}

		/// <summary>
		/// OpenHeartBeats counts heartbeat ticks since the last HeartbeatResponse, including ticks
		/// that sent a boot notification instead. ServerTimeIsDifferent is set from each heartbeat
		/// response.
		/// </summary>
		public int OpenHeartBeats = 0;
		public Boolean ServerTimeIsDifferent = false;

		/// <summary>
		/// Both checks compare the current UTC second of the day with an interval, so the caller
		/// must invoke this about once per second. The trigger depends on wall-clock seconds, not
		/// on the time elapsed since the last send. Example: with an interval of 30 it fires at
		/// seconds-of-day 0, 30, 60 and so on.
		/// </summary>
		public virtual void TrySendEverySecond()
		{
			if (TransactionMessageRetryInterval > 0)
			{
				if ((int)DateTime.UtcNow.TimeOfDay.TotalSeconds % TransactionMessageRetryInterval == 0)
				{
					// While connected and registered, stored requests are retried subject to the
					// retry interval. Otherwise only stop-transaction entries older than a day are
					// pruned.
					if (this.ServerIsConnectedAndRegistered)
						TrySendPendingData(true);
					else
						RemoveOldRequests(_lastStopTransRequests);
				}
			}

			// Example: a HeartbeatInterval of 300 fires whenever the second of the day is a
			// multiple of 300, that is on every five-minute mark of the UTC clock.
			if (this.HeartbeatInterval > 0)
			{
				if ((int)DateTime.UtcNow.TimeOfDay.TotalSeconds % HeartbeatInterval == 0)
				{
					this.OpenHeartBeats++;

					if (_registrationAccepted)
					{
						this.SendHeartbeat();
					}
					else
					{
						// Before registration is accepted, a boot notification takes the place of
						// the heartbeat, and only while the connection is up.
						if (this.ServerState == ConnectionStates.Connected)
							this.SendBootNotification();
					}
				}
			}
		}

		/// <summary>
		/// Sends in a fixed order: status notifications, then stop transactions, then start
		/// transactions, skipping any empty collection. Boot acceptance calls this with false to
		/// send everything immediately; the periodic path passes true.
		/// </summary>
		private void TrySendPendingData(Boolean checkRetryInterval = false)
		{
			if (_lastStatusRequests.Count > 0)
				SendPendingRequests(_lastStatusRequests, checkRetryInterval);

			if (_lastStopTransRequests.Count > 0)
				SendPendingRequests(_lastStopTransRequests, checkRetryInterval);

			if (_lastStartTransRequests.Count > 0)
				SendPendingRequests(_lastStartTransRequests, checkRetryInterval);
		}

		/// <summary>
		/// Sent with no connection or registration check; TrySendEverySecond only calls this after
		/// registration was accepted.
		/// </summary>
		public void SendHeartbeat()
		{
			HeartbeatRequest request = new HeartbeatRequest();
			this.SendToServer(request);
		}

		/// <summary>
		/// A response resets the open count and logs it first if more than one heartbeat had been
		/// waiting. The server time is stored whatever the outcome of the comparison below.
		/// </summary>
		protected virtual void ProcessOnClient(HeartbeatResponse response, ref bool sendForward)
		{
			if (this.OpenHeartBeats > 1)
			{ LogOCPP.Debug(this.ChargePointID + ": Number of open heartbeat requests was " + this.OpenHeartBeats.ToString()); }

			this.OpenHeartBeats = 0;

			this.CurrentServerTime = response.CurrentTime;

			//Check if the current time is different from the server time.
			long timestamp = DateTime.UtcNow.Ticks;

			//Little tolerance for network latency. 10 000 000 ticks = 1 second
			if (response.CurrentTime.Ticks < (timestamp - 600000000) ||
				response.CurrentTime.Ticks > (timestamp + 600000000))
			{
				this.ServerTimeIsDifferent = true;
				LogOCPP.Debug(this.ChargePointID + ": Server Time is different | ChargePoint " + response.CurrentTime.ToString());
			}
			else
			{
				this.ServerTimeIsDifferent = false;
			}
		}

		/// <summary>
		/// Holds the local UTC time from construction until the first heartbeat response replaces
		/// it with the server's time.
		/// </summary>
		protected DateTime CurrentServerTime = DateTime.UtcNow;
	}
}
