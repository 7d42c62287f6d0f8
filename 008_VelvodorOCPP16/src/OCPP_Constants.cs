namespace Velvodor.OCPP16
{
    /// <summary>
    /// State of one side of a connection; Disconnected is 0, so a fresh charging point reads as not connected.
    /// </summary>
    public enum ConnectionStates
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// Version of this OCPP library.
    /// </summary>
    public static class PatchVersion
    {
        public const string VERSION = "5.4.0";
    }

    /// <summary>
    /// The OCPP 1.6 action names as written in a call frame; each message class names its own as ActionName.
    /// </summary>
    public static class OCPP_Actions
    {
        public const string Authorize = "Authorize";
        public const string BootNotification = "BootNotification";
        public const string CancelReservation = "CancelReservation";
        public const string ChangeAvailability = "ChangeAvailability";
        public const string ChangeConfiguration = "ChangeConfiguration";
        public const string ClearCache = "ClearCache";
        public const string ClearChargingProfile = "ClearChargingProfile";
        public const string DataTransfer = "DataTransfer";
        public const string GetCompositeSchedule = "GetCompositeSchedule";
        public const string GetConfiguration = "GetConfiguration";
        public const string GetDiagnostics = "GetDiagnostics";
        public const string GetLocalListVersion = "GetLocalListVersion";
        public const string Heartbeat = "Heartbeat";
        public const string MeterValues = "MeterValues";
        public const string RemoteStartTransaction = "RemoteStartTransaction";
        public const string RemoteStopTransaction = "RemoteStopTransaction";
        public const string ReserveNow = "ReserveNow";
        public const string Reset = "Reset";
        public const string SendLocalList = "SendLocalList";
        public const string SetChargingProfile = "SetChargingProfile";
        public const string StartTransaction = "StartTransaction";
        public const string StatusNotification = "StatusNotification";
        public const string StopTransaction = "StopTransaction";
        public const string TriggerMessage = "TriggerMessage";
        public const string UnlockConnector = "UnlockConnector";
        public const string UpdateFirmware = "UpdateFirmware";
    }

    /// <summary>
    /// Pieces of the log lines written when a message cannot be handled.
    /// </summary>
    public static class OCPP_Messages
    {
        public const string OcppErrorBadSchema = "OCPP error: payload does not match the schema of ";
        public const string OcppOccuredAtClient = " (at the charge point)";
        public const string OcppOccuredAtServer = " (at the central system)";
        public const string OcppErrorNotImplementedBy = "OCPP error: not implemented by the ";
        public const string Server = "central system";
        public const string Client = "charge point";
        public const string AtOcppMessageType = " for this message type";
        public const string NewLine = "\n";
        public const string Action = "Action: ";
        public const string MessageID = ", MessageID: ";
        public const string Data = ", Data: ";
    }
}
