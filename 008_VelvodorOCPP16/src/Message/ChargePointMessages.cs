using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.MessageBase;

// The messages a charge point sends to the central system, with the central system's responses
// (field sets and names of the OCPP 1.6-J schemas).
namespace Velvodor.OCPP16.Message
{
    public class AuthorizeRequest : RequestBase<AuthorizeRequest>
    {
        public const string ActionName = OCPP_Actions.Authorize;
        public AuthorizeRequest(IdToken idTag) { IdTag = idTag; }
        public IdToken IdTag { get; private set; }
    }

    public class AuthorizeResponse : ResponseBase<AuthorizeRequest, AuthorizeResponse>
    {
        public const string ActionName = OCPP_Actions.Authorize;
        public AuthorizeResponse(AuthorizeRequest request, IdTagInfo idTagInfo) : base(request) { IdTagInfo = idTagInfo; }
        public IdTagInfo IdTagInfo { get; private set; }
    }

    public class BootNotificationRequest : RequestBase<BootNotificationRequest>
    {
        public const string ActionName = OCPP_Actions.BootNotification;
        public BootNotificationRequest(string chargePointVendor, string chargePointModel, string chargePointSerialNumber = null, string chargeBoxSerialNumber = null,
            string firmwareVersion = null, string iccid = null, string imsi = null, string meterType = null, string meterSerialNumber = null)
        {
            ChargePointVendor = chargePointVendor;
            ChargePointModel = chargePointModel;
            ChargePointSerialNumber = chargePointSerialNumber;
            ChargeBoxSerialNumber = chargeBoxSerialNumber;
            FirmwareVersion = firmwareVersion;
            Iccid = iccid;
            Imsi = imsi;
            MeterType = meterType;
            MeterSerialNumber = meterSerialNumber;
        }
        [JsonProperty(Required = Required.Always)]
        public string ChargePointVendor { get; private set; }
        [JsonProperty(Required = Required.Always)]
        public string ChargePointModel { get; private set; }
        public string ChargePointSerialNumber { get; private set; }
        public string ChargeBoxSerialNumber { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string Iccid { get; private set; }
        public string Imsi { get; private set; }
        public string MeterType { get; private set; }
        public string MeterSerialNumber { get; private set; }
    }

    public class BootNotificationResponse : ResponseBase<BootNotificationRequest, BootNotificationResponse>
    {
        public const string ActionName = OCPP_Actions.BootNotification;
        public BootNotificationResponse(BootNotificationRequest request, RegistrationStatus status, DateTime currentTime, TimeSpan interval) : base(request)
        {
            Status = status;
            CurrentTime = currentTime;
            Interval = interval;
        }
        public RegistrationStatus Status { get; private set; }
        public DateTime CurrentTime { get; private set; }
        [JsonIgnore]
        public TimeSpan Interval { get; private set; }
        /// <summary>Interval on the wire: whole seconds.</summary>
        [JsonProperty("interval")]
        private int IntervalSeconds { get => (int)Interval.TotalSeconds; set => Interval = TimeSpan.FromSeconds(value); }
    }

    public class DataTransferRequest : RequestBase<DataTransferRequest>
    {
        public const string ActionName = OCPP_Actions.DataTransfer;
        public DataTransferRequest(string vendorId, string messageId = null, string data = null)
        {
            VendorId = vendorId;
            MessageId = messageId;
            Data = data;
        }
        [JsonProperty(Required = Required.Always)]
        public string VendorId { get; private set; }
        public string MessageId { get; private set; }
        public string Data { get; private set; }
    }

    public class DataTransferResponse : ResponseBase<DataTransferRequest, DataTransferResponse>
    {
        public const string ActionName = OCPP_Actions.DataTransfer;
        public DataTransferResponse(DataTransferRequest request, DataTransferStatus status, string data = null) : base(request)
        {
            Status = status;
            Data = data;
        }
        public DataTransferStatus Status { get; private set; }
        public string Data { get; private set; }
    }

    public class HeartbeatRequest : RequestBase<HeartbeatRequest>
    {
        public const string ActionName = OCPP_Actions.Heartbeat;
    }

    public class HeartbeatResponse : ResponseBase<HeartbeatRequest, HeartbeatResponse>
    {
        public const string ActionName = OCPP_Actions.Heartbeat;
        public HeartbeatResponse(HeartbeatRequest request, DateTime currentTime) : base(request) { CurrentTime = currentTime; }
        public DateTime CurrentTime { get; private set; }
    }

    public class MeterValuesRequest : RequestBase<MeterValuesRequest>
    {
        public const string ActionName = OCPP_Actions.MeterValues;
        public MeterValuesRequest(Connector_Id connectorId, Transaction_Id? transactionId, IEnumerable<MeterValue> meterValues)
        {
            ConnectorId = connectorId;
            TransactionId = transactionId;
            MeterValues = meterValues;
        }
        public Connector_Id ConnectorId { get; private set; }
        public Transaction_Id? TransactionId { get; private set; }
        [JsonProperty("meterValue", Required = Required.Always)]
        public IEnumerable<MeterValue> MeterValues { get; private set; }
    }

    public class MeterValuesResponse : ResponseBase<MeterValuesRequest, MeterValuesResponse>
    {
        public const string ActionName = OCPP_Actions.MeterValues;
        public MeterValuesResponse(MeterValuesRequest request, Result result) : base(request, result) { }
    }

    public class StartTransactionRequest : RequestBase<StartTransactionRequest>
    {
        public const string ActionName = OCPP_Actions.StartTransaction;
        public StartTransactionRequest(Connector_Id connectorId, IdToken idTag, DateTime timestamp, ulong meterStart, int? reservationId = null)
        {
            ConnectorId = connectorId;
            IdTag = idTag;
            StartTimestamp = timestamp;
            MeterStart = meterStart;
            ReservationId = reservationId;
        }
        public Connector_Id ConnectorId { get; private set; }
        public IdToken IdTag { get; private set; }
        [JsonProperty("timestamp")]
        public DateTime StartTimestamp { get; private set; }
        public ulong MeterStart { get; private set; }
        public int? ReservationId { get; private set; }
    }

    public class StartTransactionResponse : ResponseBase<StartTransactionRequest, StartTransactionResponse>
    {
        public const string ActionName = OCPP_Actions.StartTransaction;
        public StartTransactionResponse(StartTransactionRequest request, Transaction_Id transactionId, IdTagInfo idTagInfo) : base(request)
        {
            TransactionId = transactionId;
            IdTagInfo = idTagInfo;
        }
        public Transaction_Id TransactionId { get; private set; }
        public IdTagInfo IdTagInfo { get; private set; }
    }

    public class StatusNotificationRequest : RequestBase<StatusNotificationRequest>
    {
        public const string ActionName = OCPP_Actions.StatusNotification;
        public StatusNotificationRequest(Connector_Id connectorId, ChargePointStatus status, ChargePointErrorCodes errorCode, string info, DateTime? timestamp, string vendorId, string vendorErrorCode)
        {
            ConnectorId = connectorId;
            Status = status;
            ErrorCode = errorCode;
            Info = info;
            Timestamp = timestamp;
            VendorId = vendorId;
            VendorErrorCode = vendorErrorCode;
        }
        public Connector_Id ConnectorId { get; private set; }
        public ChargePointStatus Status { get; private set; }
        public ChargePointErrorCodes ErrorCode { get; private set; }
        public string Info { get; private set; }
        public DateTime? Timestamp { get; private set; }
        public string VendorId { get; private set; }
        public string VendorErrorCode { get; private set; }
    }

    public class StatusNotificationResponse : ResponseBase<StatusNotificationRequest, StatusNotificationResponse>
    {
        public const string ActionName = OCPP_Actions.StatusNotification;
        public StatusNotificationResponse(StatusNotificationRequest request) : base(request) { }
    }

    public class StopTransactionRequest : RequestBase<StopTransactionRequest>
    {
        public const string ActionName = OCPP_Actions.StopTransaction;
        public StopTransactionRequest(Transaction_Id transactionId, DateTime timestamp, ulong meterStop, IdToken? idTag = null, Reasons? reason = null, IEnumerable<MeterValue> transactionData = null)
        {
            TransactionId = transactionId;
            Timestamp = timestamp;
            MeterStop = meterStop;
            IdTag = idTag;
            Reason = reason;
            TransactionData = transactionData;
        }
        public Transaction_Id TransactionId { get; private set; }
        public DateTime Timestamp { get; private set; }
        public ulong MeterStop { get; private set; }
        public IdToken? IdTag { get; private set; }
        public Reasons? Reason { get; private set; }
        public IEnumerable<MeterValue> TransactionData { get; private set; }
    }

    public class StopTransactionResponse : ResponseBase<StopTransactionRequest, StopTransactionResponse>
    {
        public const string ActionName = OCPP_Actions.StopTransaction;
        public StopTransactionResponse(StopTransactionRequest request, IdTagInfo? idTagInfo = null) : base(request) { IdTagInfo = idTagInfo; }
        public IdTagInfo? IdTagInfo { get; private set; }
    }
}
