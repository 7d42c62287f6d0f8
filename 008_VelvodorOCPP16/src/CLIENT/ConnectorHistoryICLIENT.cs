using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.MessageBase;
using System;

namespace Velvodor.OCPP16.CLIENT
{
    /// <summary>
    /// Mutable per-connector state that the station keeps between protocol messages. The bool flags
    /// act as pending-request markers that other code sets and clears, and no setter checks or
    /// synchronizes anything.
    /// </summary>
    public class ConnectorHistoryICLIENT
    {
        /// <summary>
        /// EVSE identifier
        /// </summary>
        private int connectorId;
        /// <summary>
        /// Id Toke of actual user
        /// </summary>
        private IdToken activeIdToken;
        /// <summary>
        /// Gets the info about idTag of actual user
        /// </summary>
        private IdTagInfo idTagInfo;        
        /// <summary>
        /// Timestamp start of charging
        /// </summary>
        private DateTime? startTimestamp;         
        /// <summary>
        /// Last charge meter
        /// </summary>
        private ulong? startMeter;        
        /// <summary>
        /// Actual transaction ID
        /// </summary>
        Transaction_Id startTransId;
        /// <summary>
        /// Timestamp stop of charging
        /// </summary>
        private DateTime? stopTimestamp;
        /// <summary>
        /// Last stop charge meter
        /// </summary>
        private ulong? stopMeter;
        /// <summary>
        /// Time counter for connector
        /// </summary>
        private int seconds;
        /// <summary>
        /// Availibility
        /// </summary>
        private bool available;
        /// <summary>
        /// Remote Start requested by the user
        /// </summary>
        private bool sendRemoteStart;
        /// <summary>
        /// Remote Stop requested by the user
        /// </summary>
        private bool sendRemoteStop;
        /// <summary>
        /// Remote Start authorized by the CentralSystem
        /// </summary>
        private bool idTagAuthorized;
        /// <summary>
        /// TransactionID changed
        /// </summary>
        private bool transactionChanged;                
        /// <summary>
        /// Requesting for UnlockConnector
        /// </summary>
        private bool unlockConnector;
        /// <summary>
        /// Requesting for Reset
        /// </summary>
        private int reset;
        /// <summary>
        /// The charger presents it's current connector status to the Central System
        /// </summary>
        private MessageTriggers requestedMessage;     
        
        public ConnectorHistoryICLIENT()
        {
            // A new connector starts out available. Without this the bool default of false would
            // mark every connector unavailable until told otherwise.
            Available = true;
        }
            
        /// <summary>
        /// EVSE identifier
        /// </summary>
        public int ConnectorId
        {
            get => connectorId;
            set => connectorId = value;
        }
        /// <summary>
        /// Gets ActiveIdToken
        /// </summary>
        public IdToken ActiveIdToken
        {
            get => activeIdToken;
            set => activeIdToken = value;
        }
        /// <summary>
        /// Gets the info about idTag of actual user
        /// </summary>
        public IdTagInfo IdTagInfo
        {
            get => idTagInfo;
            set => idTagInfo = value;
        }
        /// <summary>
        /// Timestamp start of charging
        /// </summary>
        public DateTime? StartTimestamp
        {
            get => startTimestamp;
            // Null means no session has started. IsCharging depends on this value being null or
            // not.
            set => startTimestamp = value;
        }               
        /// <summary>
        /// Last charge meter
        /// </summary>
        public ulong? StartMeter
        {
            get => startMeter;
            // Null means no start reading was taken, which is different from a reading of zero.
            set => startMeter = value;
        }
        /// <summary>
        /// Actual transaction ID
        /// </summary>
        public Transaction_Id StartTransId
        {
            get => startTransId;
            set => startTransId = value; 
        }
        /// <summary>
        /// Timestamp stop of charging
        /// </summary>
        public DateTime? StopTimestamp
        {
            get => stopTimestamp;
            // Null while a session is open. Setting it ends charging as far as IsCharging is
            // concerned.
            set => stopTimestamp = value; 
        }               
        /// <summary>
        /// Last stop charge meter
        /// </summary>
        public ulong? StopMeter
        {
            get => stopMeter;
            // Null until a stop reading exists. Any energy figure taken from both meters needs
            // both to be non-null.
            set => stopMeter = value; 
        }
        /// <summary>
        /// Time counter for connector
        /// </summary>
        public int Seconds
        {
            get => seconds;
            // Stored as given, with no range check, so negative values are accepted.
            set => seconds = value; 
        }
        /// <summary>
        /// Availibility
        /// </summary>
        public bool Available
        {
            get => available;
            set => available = value;
        }
        /// <summary>
        /// Remote Start requested by the user
        /// </summary>
        public bool SendRemoteStart
        {
            get => sendRemoteStart;
            set => sendRemoteStart = value;
        }        
        /// <summary>
        /// Remote Stop requested by the user
        /// </summary>
        public bool SendRemoteStop
        {
            get => sendRemoteStop;
            set => sendRemoteStop = value;
        }
        /// <summary>
        /// Remote Start authorized by the CentralSystem
        /// </summary>
        public bool IdTagAuthorized
        {
            get => idTagAuthorized;
            set => idTagAuthorized = value;
        }
        /// <summary>
        /// TransactionID changed
        /// </summary>
        public bool TransactionChanged
        {
            get => transactionChanged;
            set => transactionChanged = value;
        }        
        /// <summary>
        /// Requesting for UnlockConnector
        /// </summary>
        public bool UnlockConnector
        {
            get => unlockConnector;
            set => unlockConnector = value;
        }
        /// <summary>
        /// Requesting for Reset
        /// </summary>
        public int Reset
        {
            get => reset;
            // Kept as an int rather than a flag. Zero is the default until a value is assigned.
            set => reset = value;
        }
        /// <summary>
        /// The charger presents it's current connector status to the Central System
        /// </summary>
        public MessageTriggers RequestedMessage
        {
            get => requestedMessage;
            // Starts at the enum's default value until a trigger request is assigned.
            set => requestedMessage = value;
        }
        /// <summary>
        /// Gets the current chargingstate of the connector
        /// </summary>
        public bool IsCharging
        {
            // Charging means a session has started and has not yet stopped. It is derived only
            // from the two timestamps, never from the meters, the transaction id or the flags.
            get
            {
                // With no start time the connector is idle, whatever StopTimestamp holds.
                if (StartTimestamp == null)
                    return false;
                // A start with no stop is an open session. When a new session begins,
                // StopTimestamp must be cleared to null. Otherwise a stop time left over from the
                // previous session makes this report false.
                if (StopTimestamp == null)
                    return true;
                // Both timestamps are set, so the session has ended. The times are not compared,
                // so a stop earlier than the start still counts as ended.
                return false;
            }
        }
    }
}
