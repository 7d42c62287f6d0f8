using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.MessageBase;

// The messages the central system sends to a charge point, with the charge point's responses
// (field sets and names of the OCPP 1.6-J schemas). Failed(request) is the answer of a charge
// point that does not support the action.
namespace Velvodor.OCPP16.Message
{
    public class CancelReservationRequest : RequestBase<CancelReservationRequest>
    {
        public const string ActionName = OCPP_Actions.CancelReservation;
        public CancelReservationRequest(int reservationId) { ReservationId = reservationId; }
        public int ReservationId { get; private set; }
    }

    public class CancelReservationResponse : ResponseBase<CancelReservationRequest, CancelReservationResponse>
    {
        public const string ActionName = OCPP_Actions.CancelReservation;
        public CancelReservationResponse(CancelReservationRequest request, CancelReservationStatus status) : base(request) { Status = status; }
        public CancelReservationStatus Status { get; private set; }
    }

    public class ChangeAvailabilityRequest : RequestBase<ChangeAvailabilityRequest>
    {
        public const string ActionName = OCPP_Actions.ChangeAvailability;
        public ChangeAvailabilityRequest(Connector_Id connectorId, AvailabilityTypes type)
        {
            ConnectorId = connectorId;
            Type = type;
        }
        public Connector_Id ConnectorId { get; private set; }
        public AvailabilityTypes Type { get; private set; }
    }

    public class ChangeAvailabilityResponse : ResponseBase<ChangeAvailabilityRequest, ChangeAvailabilityResponse>
    {
        public const string ActionName = OCPP_Actions.ChangeAvailability;
        public ChangeAvailabilityResponse(ChangeAvailabilityRequest request, AvailabilityStatus status) : base(request) { Status = status; }
        public AvailabilityStatus Status { get; private set; }
    }

    public class ChangeConfigurationRequest : RequestBase<ChangeConfigurationRequest>
    {
        public const string ActionName = OCPP_Actions.ChangeConfiguration;
        public ChangeConfigurationRequest(string key, string value)
        {
            Key = key;
            Value = value;
        }
        [JsonProperty(Required = Required.Always)]
        public string Key { get; private set; }
        [JsonProperty(Required = Required.Always)]
        public string Value { get; private set; }
    }

    public class ChangeConfigurationResponse : ResponseBase<ChangeConfigurationRequest, ChangeConfigurationResponse>
    {
        public const string ActionName = OCPP_Actions.ChangeConfiguration;
        public ChangeConfigurationResponse(ChangeConfigurationRequest request, ConfigurationStatus status) : base(request) { Status = status; }
        public ConfigurationStatus Status { get; private set; }
    }

    public class ClearCacheRequest : RequestBase<ClearCacheRequest>
    {
        public const string ActionName = OCPP_Actions.ClearCache;
    }

    public class ClearCacheResponse : ResponseBase<ClearCacheRequest, ClearCacheResponse>
    {
        public const string ActionName = OCPP_Actions.ClearCache;
        public ClearCacheResponse(ClearCacheRequest request, ClearCacheStatus status) : base(request) { Status = status; }
        public ClearCacheStatus Status { get; private set; }
    }

    public class ClearChargingProfileRequest : RequestBase<ClearChargingProfileRequest>
    {
        public const string ActionName = OCPP_Actions.ClearChargingProfile;
        public ClearChargingProfileRequest(int? id = null, Connector_Id? connectorId = null, ChargingProfilePurposes? chargingProfilePurpose = null, int? stackLevel = null)
        {
            Id = id;
            ConnectorId = connectorId;
            ChargingProfilePurpose = chargingProfilePurpose;
            StackLevel = stackLevel;
        }
        public int? Id { get; private set; }
        public Connector_Id? ConnectorId { get; private set; }
        public ChargingProfilePurposes? ChargingProfilePurpose { get; private set; }
        public int? StackLevel { get; private set; }
    }

    public class ClearChargingProfileResponse : ResponseBase<ClearChargingProfileRequest, ClearChargingProfileResponse>
    {
        public const string ActionName = OCPP_Actions.ClearChargingProfile;
        public ClearChargingProfileResponse(ClearChargingProfileRequest request, ClearChargingProfileStatus status, Result result = null) : base(request, result) { Status = status; }
        public ClearChargingProfileStatus Status { get; private set; }
        public static ClearChargingProfileResponse Failed(ClearChargingProfileRequest request) => new ClearChargingProfileResponse(request, ClearChargingProfileStatus.Unknown, Result.Server());
    }

    public class GetCompositeScheduleRequest : RequestBase<GetCompositeScheduleRequest>
    {
        public const string ActionName = OCPP_Actions.GetCompositeSchedule;
        public GetCompositeScheduleRequest(Connector_Id connectorId, int duration, ChargingRateUnits? chargingRateUnit = null)
        {
            ConnectorId = connectorId;
            Duration = duration;
            ChargingRateUnit = chargingRateUnit;
        }
        public Connector_Id ConnectorId { get; private set; }
        public int Duration { get; private set; }
        public ChargingRateUnits? ChargingRateUnit { get; private set; }
    }

    public class GetCompositeScheduleResponse : ResponseBase<GetCompositeScheduleRequest, GetCompositeScheduleResponse>
    {
        public const string ActionName = OCPP_Actions.GetCompositeSchedule;
        public GetCompositeScheduleResponse(GetCompositeScheduleRequest request, GetCompositeScheduleStatus status, Connector_Id? connectorId = null, DateTime? scheduleStart = null,
            ChargingSchedule chargingSchedule = null, Result result = null) : base(request, result)
        {
            Status = status;
            ConnectorId = connectorId;
            ScheduleStart = scheduleStart;
            ChargingSchedule = chargingSchedule;
        }
        public GetCompositeScheduleStatus Status { get; private set; }
        public Connector_Id? ConnectorId { get; private set; }
        public DateTime? ScheduleStart { get; private set; }
        public ChargingSchedule ChargingSchedule { get; private set; }
        public static GetCompositeScheduleResponse Failed(GetCompositeScheduleRequest request) => new GetCompositeScheduleResponse(request, GetCompositeScheduleStatus.Rejected, result: Result.Server());
    }

    public class GetConfigurationRequest : RequestBase<GetConfigurationRequest>
    {
        public const string ActionName = OCPP_Actions.GetConfiguration;
        public GetConfigurationRequest(IEnumerable<string> keys = null) { key = keys?.ToList(); }
        /// <summary>The keys asked for; none asks for all.</summary>
        [JsonProperty]
        private List<string> key { get; set; }
        [JsonIgnore]
        public IEnumerable<string> Keys => key ?? new List<string>();
    }

    public class GetConfigurationResponse : ResponseBase<GetConfigurationRequest, GetConfigurationResponse>
    {
        public const string ActionName = OCPP_Actions.GetConfiguration;
        public GetConfigurationResponse(GetConfigurationRequest request, IEnumerable<ConfigurationKey> configurationKeys, IEnumerable<string> unknownKeys, Result result = null) : base(request, result)
        {
            ConfigurationKeys = configurationKeys;
            UnknownKeys = unknownKeys;
        }
        [JsonProperty("configurationKey")]
        public IEnumerable<ConfigurationKey> ConfigurationKeys { get; private set; }
        [JsonProperty("unknownKey")]
        public IEnumerable<string> UnknownKeys { get; private set; }
        public static GetConfigurationResponse Failed(GetConfigurationRequest request, string description = null) => new GetConfigurationResponse(request, new ConfigurationKey[0], request.Keys, Result.Server(description));
    }

    public class GetDiagnosticsRequest : RequestBase<GetDiagnosticsRequest>
    {
        public const string ActionName = OCPP_Actions.GetDiagnostics;
        public GetDiagnosticsRequest(string location, int? retries = null, int? retryInterval = null, DateTime? startTime = null, DateTime? stopTime = null)
        {
            Location = location;
            Retries = retries;
            RetryInterval = retryInterval;
            StartTime = startTime;
            StopTime = stopTime;
        }
        [JsonProperty(Required = Required.Always)]
        public string Location { get; private set; }
        public int? Retries { get; private set; }
        public int? RetryInterval { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? StopTime { get; private set; }
    }

    public class GetDiagnosticsResponse : ResponseBase<GetDiagnosticsRequest, GetDiagnosticsResponse>
    {
        public const string ActionName = OCPP_Actions.GetDiagnostics;
        /// <summary>No diagnostics file will be uploaded.</summary>
        public GetDiagnosticsResponse(GetDiagnosticsRequest request) : base(request) { }
        public GetDiagnosticsResponse(GetDiagnosticsRequest request, Result result) : base(request, result) { }
        public GetDiagnosticsResponse(GetDiagnosticsRequest request, string fileName) : base(request) { FileName = fileName; }
        public string FileName { get; private set; }
    }

    public class GetLocalListVersionRequest : RequestBase<GetLocalListVersionRequest>
    {
        public const string ActionName = OCPP_Actions.GetLocalListVersion;
    }

    public class GetLocalListVersionResponse : ResponseBase<GetLocalListVersionRequest, GetLocalListVersionResponse>
    {
        public const string ActionName = OCPP_Actions.GetLocalListVersion;
        public GetLocalListVersionResponse(GetLocalListVersionRequest request, int listVersion, Result result = null) : base(request, result) { ListVersion = listVersion; }
        public int ListVersion { get; private set; }
        /// <summary>Version -1: local authorization lists are not supported.</summary>
        public static GetLocalListVersionResponse Failed(GetLocalListVersionRequest request) => new GetLocalListVersionResponse(request, -1, Result.Server());
    }

    public class RemoteStartTransactionRequest : RequestBase<RemoteStartTransactionRequest>
    {
        public const string ActionName = OCPP_Actions.RemoteStartTransaction;
        public RemoteStartTransactionRequest(IdToken idTag, Connector_Id? connectorId = null, ChargingProfile chargingProfile = null)
        {
            IdTag = idTag;
            ConnectorId = connectorId;
            ChargingProfile = chargingProfile;
        }
        public Connector_Id? ConnectorId { get; private set; }
        public IdToken IdTag { get; private set; }
        public ChargingProfile ChargingProfile { get; private set; }
    }

    public class RemoteStartTransactionResponse : ResponseBase<RemoteStartTransactionRequest, RemoteStartTransactionResponse>
    {
        public const string ActionName = OCPP_Actions.RemoteStartTransaction;
        public RemoteStartTransactionResponse(RemoteStartTransactionRequest request, RemoteStartStopStatus status) : base(request) { Status = status; }
        public RemoteStartStopStatus Status { get; private set; }
    }

    public class RemoteStopTransactionRequest : RequestBase<RemoteStopTransactionRequest>
    {
        public const string ActionName = OCPP_Actions.RemoteStopTransaction;
        public RemoteStopTransactionRequest(Transaction_Id transactionId) { TransactionId = transactionId; }
        public Transaction_Id TransactionId { get; private set; }
    }

    public class RemoteStopTransactionResponse : ResponseBase<RemoteStopTransactionRequest, RemoteStopTransactionResponse>
    {
        public const string ActionName = OCPP_Actions.RemoteStopTransaction;
        public RemoteStopTransactionResponse(RemoteStopTransactionRequest request, RemoteStartStopStatus status) : base(request) { Status = status; }
        public RemoteStartStopStatus Status { get; private set; }
    }

    public class ReserveNowRequest : RequestBase<ReserveNowRequest>
    {
        public const string ActionName = OCPP_Actions.ReserveNow;
        public ReserveNowRequest(Connector_Id connectorId, DateTime expiryDate, IdToken idTag, int reservationId, IdToken? parentIdTag = null)
        {
            ConnectorId = connectorId;
            ExpiryDate = expiryDate;
            IdTag = idTag;
            ReservationId = reservationId;
            ParentIdTag = parentIdTag;
        }
        public Connector_Id ConnectorId { get; private set; }
        public DateTime ExpiryDate { get; private set; }
        public IdToken IdTag { get; private set; }
        public IdToken? ParentIdTag { get; private set; }
        public int ReservationId { get; private set; }
    }

    public class ReserveNowResponse : ResponseBase<ReserveNowRequest, ReserveNowResponse>
    {
        public const string ActionName = OCPP_Actions.ReserveNow;
        public ReserveNowResponse(ReserveNowRequest request, ReservationStatus status) : base(request) { Status = status; }
        public ReservationStatus Status { get; private set; }
    }

    public class ResetRequest : RequestBase<ResetRequest>
    {
        public const string ActionName = OCPP_Actions.Reset;
        public ResetRequest(ResetTypes type) { Type = type; }
        public ResetTypes Type { get; private set; }
    }

    public class ResetResponse : ResponseBase<ResetRequest, ResetResponse>
    {
        public const string ActionName = OCPP_Actions.Reset;
        public ResetResponse(ResetRequest request, ResetStatus status) : base(request) { Status = status; }
        public ResetStatus Status { get; private set; }
    }

    public class SendLocalListRequest : RequestBase<SendLocalListRequest>
    {
        public const string ActionName = OCPP_Actions.SendLocalList;
        public SendLocalListRequest(int listVersion, UpdateTypes updateType, IEnumerable<AuthorizationData> localAuthorizationList = null)
        {
            ListVersion = listVersion;
            UpdateType = updateType;
            LocalAuthorizationList = localAuthorizationList;
        }
        public int ListVersion { get; private set; }
        public IEnumerable<AuthorizationData> LocalAuthorizationList { get; private set; }
        public UpdateTypes UpdateType { get; private set; }
    }

    public class SendLocalListResponse : ResponseBase<SendLocalListRequest, SendLocalListResponse>
    {
        public const string ActionName = OCPP_Actions.SendLocalList;
        public SendLocalListResponse(SendLocalListRequest request, UpdateStatus status, Result result = null) : base(request, result) { Status = status; }
        public UpdateStatus Status { get; private set; }
        public static SendLocalListResponse Failed(SendLocalListRequest request) => new SendLocalListResponse(request, UpdateStatus.NotSupported, Result.Server());
    }

    public class SetChargingProfileRequest : RequestBase<SetChargingProfileRequest>
    {
        public const string ActionName = OCPP_Actions.SetChargingProfile;
        public SetChargingProfileRequest(Connector_Id connectorId, ChargingProfile csChargingProfiles)
        {
            ConnectorId = connectorId;
            CsChargingProfiles = csChargingProfiles;
        }
        public Connector_Id ConnectorId { get; private set; }
        [JsonProperty(Required = Required.Always)]
        public ChargingProfile CsChargingProfiles { get; private set; }
    }

    public class SetChargingProfileResponse : ResponseBase<SetChargingProfileRequest, SetChargingProfileResponse>
    {
        public const string ActionName = OCPP_Actions.SetChargingProfile;
        public SetChargingProfileResponse(SetChargingProfileRequest request, ChargingProfileStatus status, Result result = null) : base(request, result) { Status = status; }
        public ChargingProfileStatus Status { get; private set; }
        public static SetChargingProfileResponse Failed(SetChargingProfileRequest request) => new SetChargingProfileResponse(request, ChargingProfileStatus.NotSupported, Result.Server());
    }

    public class TriggerMessageRequest : RequestBase<TriggerMessageRequest>
    {
        public const string ActionName = OCPP_Actions.TriggerMessage;
        public TriggerMessageRequest(MessageTriggers requestedMessage, Connector_Id? connectorId = null)
        {
            RequestedMessage = requestedMessage;
            ConnectorId = connectorId;
        }
        public MessageTriggers RequestedMessage { get; private set; }
        public Connector_Id? ConnectorId { get; private set; }
    }

    public class TriggerMessageResponse : ResponseBase<TriggerMessageRequest, TriggerMessageResponse>
    {
        public const string ActionName = OCPP_Actions.TriggerMessage;
        public TriggerMessageResponse(TriggerMessageRequest request, TriggerMessageStatus status, Result result = null) : base(request, result) { Status = status; }
        public TriggerMessageStatus Status { get; private set; }
        public static TriggerMessageResponse Failed(TriggerMessageRequest request) => new TriggerMessageResponse(request, TriggerMessageStatus.Rejected, Result.Server());
    }

    public class UnlockConnectorRequest : RequestBase<UnlockConnectorRequest>
    {
        public const string ActionName = OCPP_Actions.UnlockConnector;
        public UnlockConnectorRequest(Connector_Id connectorId) { ConnectorId = connectorId; }
        public Connector_Id ConnectorId { get; private set; }
    }

    public class UnlockConnectorResponse : ResponseBase<UnlockConnectorRequest, UnlockConnectorResponse>
    {
        public const string ActionName = OCPP_Actions.UnlockConnector;
        public UnlockConnectorResponse(UnlockConnectorRequest request, UnlockStatus status) : base(request) { Status = status; }
        public UnlockStatus Status { get; private set; }
    }

    public class UpdateFirmwareRequest : RequestBase<UpdateFirmwareRequest>
    {
        public const string ActionName = OCPP_Actions.UpdateFirmware;
        public UpdateFirmwareRequest(string location, DateTime retrieveDate, int? retries = null, int? retryInterval = null)
        {
            Location = location;
            RetrieveDate = retrieveDate;
            Retries = retries;
            RetryInterval = retryInterval;
        }
        [JsonProperty(Required = Required.Always)]
        public string Location { get; private set; }
        public int? Retries { get; private set; }
        public DateTime RetrieveDate { get; private set; }
        public int? RetryInterval { get; private set; }
    }

    public class UpdateFirmwareResponse : ResponseBase<UpdateFirmwareRequest, UpdateFirmwareResponse>
    {
        public const string ActionName = OCPP_Actions.UpdateFirmware;
        public UpdateFirmwareResponse(UpdateFirmwareRequest request) : base(request) { }
    }
}
