using System;
using System.Collections.Generic;

using Velvodor.OCPP16.MessageBase;
using Velvodor.OCPP16.Enums;

namespace Velvodor.OCPP16.INTERN
{
	#region sub classes
	/// <summary>
	/// Each Charge Point can have multiple connectors. The connectors are handled individually by the Connector
	/// This class is the history
	/// </summary>
	public class ConnectorHistoryISERVER
	{
		/// <summary>
		/// Snapshot of one connector's session. UpdateHistory reads StopTimestamp and
		/// StartTimestamp to decide whether the session is finished, running, or absent.
		/// </summary>
		ChargePointStatus		_CPStatus;
		int						_connectorID;
		string					_idTag;
		DateTime?				_startTimestamp;
		DateTime?				_meterTimestamp;
		UInt64					_startMeter;
		Transaction_Id			_startTransId;
		DateTime?				_stopTimestamp;
		UInt64					_stopMeter;
		Reasons?				_stopReason;
		UInt64					_energyIn;
		double?					_SOC;
		int						_seconds;

		bool					_isActive;

		/// <summary>
		/// Create the connector history for an identity tag.
		/// </summary>
		/// <param name="anonymousIdTag">Anonymous ID of the identity tag</param>
		public ConnectorHistoryISERVER(string anonymousIdTag)
		{
			// Only the tag is set here. Timestamps stay null and meters stay zero until filled in.
			IdTag = anonymousIdTag;
		}


		/// <summary>
		/// Reading or setting the status of the charge point last reported.
		/// </summary>
		public ChargePointStatus CPStatus
		{
			get { return _CPStatus; }
			set { _CPStatus = value; }
		}

		/// <summary>
		/// This contains the connector which has a connection to the charge point.
		/// </summary>
		public int ConnectorId
		{
			get { return _connectorID; }
			set { _connectorID = value; }
		}

		/// <summary>
		/// This is the idTag of the authorized user.
		/// </summary>
		public string IdTag
		{
			get { return _idTag; }
			set { _idTag = value; }
		}

		/// <summary>
		/// This is the date and time when the transaction (charge session) started
		/// </summary>
		public DateTime? StartTimestamp
		{
			get { return _startTimestamp; }
			set { _startTimestamp = value; }
		}

		/// <summary>
		/// The date and time of the device message meter value
		/// </summary>
		public DateTime? MeterTimestamp
		{
			get { return _meterTimestamp; }
			set { _meterTimestamp = value; }
		}

		/// <summary>
		/// This is the Wh of the electrical energy-meter at the start of the charge session
		/// </summary>
		public UInt64 StartMeter
		{
			get { return _startMeter; }
			set { _startMeter = value; }
		}

		/// <summary>
		/// This is the central system transaction id.
		/// </summary>
		public Transaction_Id StartTransId
		{
			get { return _startTransId; }
			set { _startTransId = value; }
		}

		/// <summary>
		/// This is the date and time when the transaction (charge session) ended.
		/// </summary>
		public DateTime? StopTimestamp
		{
			get { return _stopTimestamp; }
			set { _stopTimestamp = value; }
		}

		/// <summary>
		/// This is the Wh of the electrical energy-meter at the end of the charge session.
		/// </summary>
		public UInt64 StopMeter
		{
			get { return _stopMeter; }
			set { _stopMeter = value; }
		}

		/// <summary>
		/// This is the reason the charge session was terminated.
		/// </summary>
		public Reasons? StopReason
		{
			get { return _stopReason; }
			set { _stopReason = value; }
		}

		/// <summary>
		/// Is the energy meter diff between the start and end meter
		/// For DC this is calculated by the sum of all meter modules.
		/// </summary>
		public UInt64 EnergyIn
		{
			get { return _energyIn; }
			set { _energyIn = value; }
		}

		/// <summary>
		/// This is the State of Charge if supported by the CCS.
		/// </summary>
		public double? SOC
		{
			get { return _SOC; }
			set { _SOC = value; }
		}

		/// <summary>
		/// Runtime of the session in seconds.
		/// </summary>
		public int Seconds
		{
			get { return _seconds; }
			set { _seconds = value; }
		}

		/// <summary>
		/// This connection has got an active tansaction on the connector.
		/// </summary>
		public bool IsActive
		{
			get { return _isActive; }
			set { _isActive = value; }
		}

	}
	#endregion



	/// <summary>
	/// This class deals with both sides: running a charge point and/or running a CPMS!
	/// </summary>
	public class OCPP_ConnectorISERVER : OCPP_ConnectorServer
	{
		#region delegates
		/// <summary>
		/// The type of delegate the user of OCPP_ISERVER needs to watch for authorization token requests.
		/// </summary>
		/// <param name="chargePoint">This point		defines the charge point.</param>
		/// <param name="token">						The ID token to authorize.</param>
		/// <param name="startTransaction"></param>
		/// <returns>									The response to the requested authorization.</returns>
		public delegate IdTagInfo DoAuthorizeIdTokenDelegate(IOCPP_ChargingPoint chargePoint, IdToken token, bool startTransaction);
		DoAuthorizeIdTokenDelegate					_authorizeIdToken;

		/// <summary>
		/// The type of delegate the user of OCPP_ISERVER needs to watch for meter values.
		/// </summary>
		/// <param name="chargePoint">	This point		defines the charge point.</param>
		/// <param name="meterValues">					The values of the meters.</param>
		public delegate void DoProcessMeterValuesDelegate(IOCPP_ChargingPoint chargePoint, IEnumerable<MeterValue> meterValues);
		DoProcessMeterValuesDelegate				_processMeterValues;
		#endregion


		public OCPP_ConnectorISERVER(DoAuthorizeIdTokenDelegate authorizeIdToken, DoProcessMeterValuesDelegate processMeterValues, CreateNewListenerDelegate createNewListenerDelegate)
		{
			// The port is assigned through the property, not the field, so ServerHostPath is built
			// during construction.
			LocalProcessorPort = 3002;
			_authorizeIdToken = authorizeIdToken;
			_processMeterValues = processMeterValues;

			// The manager receives the factory below, so every charge point it creates for this
			// connector is an OCPP_ISERVER.
			OcppManager = OCPP_ManagerISERVER.GetInstance(CreateNewTheChargingPoint, createNewListenerDelegate);
		}




		#region local private methods
		/// <summary>
		/// Create type specific charging point
		/// </summary>
		/// <param name="ocpp">			This point	defines the used OCPP_Manager.</param>
		/// <param name="connectionPath">This point	defines the connection path used.</param>
		/// <param name="chargePointID">This point	defines the charge point.</param>
		/// <returns></returns>
		private static IOCPP_ChargingPointServer CreateNewTheChargingPoint(OCPP_Manager ocpp, string connectionPath, string chargePointID)
		{
			// Static factory; it captures no connector state.
			return new OCPP_ISERVER(ocpp, connectionPath, chargePointID);
		}

		/// <summary>
		/// Implementation of base class abstract method. Call up delegate from initialization.
		/// </summary>
		/// <param name="chargePoint">	This point		defines the charge point.</param>
		/// <param name="token">						The ID token being checked for authorization.</param>
		/// <param name="startTransaction">	This point	defines the flag that says if a transaction is to be started.</param>
		/// <returns>									The result of the request (authorized or not).</returns>
		protected override IdTagInfo DoAuthorizeIdToken(IOCPP_ChargingPoint chargePoint, IdToken token, bool startTransaction)
		{
			// The user-supplied delegate decides authorization, and its result is returned
			// unchanged.
			return _authorizeIdToken(chargePoint, token, startTransaction);
		}

		/// <summary>
		/// Implementation of base class abstract method. Call up delegate from initialization.
		/// </summary>
		/// <param name="chargePoint">	This point		defines the charge point.</param>
		/// <param name="meterValues">					The collection of meter values being reported.</param>
		protected override void DoProcessMeterValues(IOCPP_ChargingPoint chargePoint, IEnumerable<MeterValue> meterValues)
		{
			// Meter values are handed straight to the user-supplied delegate, without filtering.
			_processMeterValues(chargePoint, meterValues);
		}


		#endregion


		#region transport, connection and status tracking
		/// <summary>
		/// Written only through LocalProcessorPort, so ServerHostPath always matches it.
		/// </summary>
		int				_localProcessorPort;
		/// <summary>
		/// The port number used to listen for OCPP requests from a client charge point.
		/// </summary>
		public int LocalProcessorPort
		{
			get { return _localProcessorPort; }
			set
			{
				_localProcessorPort = value;
				ServerHostPath = @"http://*:" + _localProcessorPort.ToString() + @"/OCPP";
			}
		}


		public bool ClientIsConnected
		{
			get
			{
				return ClientIsConnectedBase;
			}
		}

		public bool ServerIsConnected
		{
			get
			{
				return ServerIsConnectedBase;
			}
		}

		protected bool ServerIsConnectedBase
		{
			get
			{
				// Without an enabled charging point, the server side counts as not connected.
				if (GetEnabledChargingPoint() == null)
				{
					return false;
				}

				// Only a client-type charging point can report a server registration. A
				// server-side point always yields false here.
				IOCPP_ChargingPointClient	aChargingPointClient = ChargingPoint as IOCPP_ChargingPointClient;
				if (aChargingPointClient == null)
				{
					return false;
				}

				return aChargingPointClient.ServerIsConnectedAndRegistered;
			}
		}


		public string WaitingChargePointID
		{
			get { return WaitingChargePointIDBase; }
		}

		public override string ChargePointID
		{
			get { return base.ChargePointID; }
			set { base.ChargePointID = value; }
		}

		public override int ConnectorID
		{
			get { return base.ConnectorID; }
			set { base.ConnectorID = value; }
		}


		/// <summary>
		/// Used as the idTag for every remote start on this connector.
		/// </summary>
		string				_remoteStartIdToken;
		/// <summary>
		/// This contains the ID token use to process the remote start request.
		/// </summary>
		public string RemoteStartIdTag
		{
			get { return _remoteStartIdToken; }
			set { _remoteStartIdToken = value; }
		}


		/// <summary>
		/// Called on a timer.  Used to process actions that should periodically occur.
		/// Here we are checking if the charge point has started a charge session in used.
		/// Helps to manage charging.
		/// </summary>
		protected override void StatusCheck()
		{
			// This runs on every timer tick. While charging is requested and the connector stays
			// Available, Preparing or Finishing, the start command is sent again on each tick
			// until the reported status leaves those states.
			if (ClientIsConnectedBase && _chargingOnOff)
			{
				if ((_connectorStatusID == (int)ChargePointStatus.Available) ||
					(_connectorStatusID == (int)ChargePointStatus.Preparing) ||
					(_connectorStatusID == (int)ChargePointStatus.Finishing))
				{
					LogOCPP.Debug(ChargePointID + "- StatusCheck : Charging with status " + _connectorStatusID.ToString());

					SendRemoteCommand_Start();
				}
			}
		}

		protected override void StartStopCharging()
		{
			// _chargingOnOff selects the direction. Start needs only a connected client, while
			// stop also depends on the connector status.
			if (_chargingOnOff)
			{
				if (ClientIsConnectedBase)
				{
					SendRemoteCommand_Start();
				}
				else
				{
					LogOCPP.Debug(ChargePointID + "- StartStopCharging : Start was called but Client is not connected");
				}
			}
			else
			{
				if (ClientIsConnectedBase)
				{
					// Stop is only sent while Preparing or Charging. In any other state nothing is
					// sent and nothing is logged.
					if ((ConnectorStatusID == (int)ChargePointStatus.Preparing) ||
						(ConnectorStatusID == (int)ChargePointStatus.Charging))
					{
						SendRemoteCommand_Stop();
					}
				}
				else
				{
					LogOCPP.Debug(ChargePointID + "- StartStopCharging : Stop was called but Client is not connected");
				}

			}
		}

		/// <summary>
		/// Use this to force a start charging command to be sent to the charge point.
		/// Prerequisite is that the charge point must be connected and in a state that indicates a vehicle is attached.
		/// </summary>
		private void SendRemoteCommand_Start()
		{
			// The cast fails both when no charging point exists and when the point is not
			// server-side. In either case the request is dropped, and it is logged only when
			// tracing is on.
			if (ChargingPoint is IOCPP_ChargingPointServer aChargingPointServer)
			{
				if (TraceChargingPoint)
				{
					LogOCPP.Debug(ChargePointID + "- Startring charging on connector: " + ConnectorID.ToString() + " with idTag: " + RemoteStartIdTag);
				}

				// RemoteStartIdTag is passed unchanged and may be whatever was last assigned,
				// including null.
				aChargingPointServer.StartCharging(ConnectorID, RemoteStartIdTag);
			}
			else
			{
				if (TraceChargingPoint)
				{
					LogOCPP.Debug(ChargePointID + "- Tried to start charging through CP but CP was NULL");
				}
			}
		}

		/// <summary>
		/// Use this to force a stop charging command to be sent to the charge point.
		/// Prerequisite is that the charge point is currently charging!
		/// </summary>
		private void SendRemoteCommand_Stop()
		{
			if (ChargingPoint is IOCPP_ChargingPointServer aChargingPointServer)
			{
				if (TraceChargingPoint)
				{
					LogOCPP.Debug(ChargePointID + "- Stopping charging on connector: " + ConnectorID.ToString());
				}

				aChargingPointServer.StopCharging(ConnectorID);
			}
			else
			{
				if (TraceChargingPoint)
				{
					LogOCPP.Debug(ChargePointID + "- Tried to stop charging through CP but CP was NULL");
				}
			}
		}
		#endregion


		#region state properties
		string				_connectorStatus;
		bool				_isActive;
		UInt64?				_activeTransID;
		int?				_activeSeconds;
		UInt64?				_meterStartWh;
		UInt64?				_meterStopWh;
		UInt64				_energyInWh;
		string				_stopReason;
		double?				_SOC;

		/// <summary>
		/// Returns the status of the connector as a string.
		/// </summary>
		public string ConnectorStatus
		{
			get { return _connectorStatus; }
		}
		/// <summary>
		/// Internal setter; it changes only the text and raises no notification. Use the
		/// ChargePointStatus overload when the ID and event must follow.
		/// </summary>
		internal void SetConnectorStatus(string connectorStatus)
		{
			_connectorStatus = connectorStatus;
		}

		/// <summary>
		/// True if the connector has got a connection.
		/// </summary>
		public bool IsActive
		{
			get { return _isActive; }
		}
		/// <summary>
		/// These internal setters only store values. UpdateHistory is the place that keeps them
		/// consistent with one history entry.
		/// </summary>
		internal void SetIsActive(bool isActive)
		{
			_isActive = isActive;
		}

		/// <summary>
		/// Gets the current active transaction ID.
		/// </summary>
		public UInt64? ActiveTransactionID
		{
			get { return _activeTransID; }
		}
		internal void SetActiveTransactionID(UInt64? transId)
		{
			_activeTransID = transId;
		}

		/// <summary>
		/// Gets the current active transaction seconds
		/// </summary>
		public int? ActiveSeconds
		{
			get { return _activeSeconds; }
		}
		internal void SetActiveSeconds(int? activeSeconds)
		{
			_activeSeconds = activeSeconds;
		}

		/// <summary>
		/// Gets the current active transactions meter start Wh.
		/// </summary>
		public UInt64? MeterStartWh
		{
			get { return _meterStartWh; }
		}
		internal void SetMeterStartWh(UInt64? wh)
		{
			_meterStartWh = wh;
		}

		/// <summary>
		/// Gets the current active transactions meter stop Wh.
		/// </summary>
		public UInt64? MeterStopWh
		{
			get { return _meterStopWh; }
		}
		internal void SetMeterStopWh(UInt64? wh)
		{
			_meterStopWh = wh;
		}

		/// <summary>
		/// Gets the current active transactions Wh.
		/// </summary>
		public UInt64 EnergyIn
		{
			get { return _energyInWh; }
		}
		internal void SetEnergyInWh(UInt64 wh)
		{
			_energyInWh = wh;
		}
		
		/// <summary>
		/// Gets the current active transactions stop reason.
		/// </summary>
		public string StopReason
		{
			get { return _stopReason; }
		}
		internal void SetStopReason(string reason)
		{
			_stopReason = reason;
		}

		public double? SOC
		{
			get { return _SOC; }
		}
		internal void SetSOC(double? soc)
		{
			_SOC = soc;
		}

		/// <summary>
		/// Gets the current connector status ID.
		/// </summary>
		public int ConnectorStatusID
		{
			get { return _connectorStatusID; }
		}
		#endregion


		#region resets
		
		/// <summary>
		/// Perform a reset on the charge point.
		/// </summary>
		public bool SoftReset
		{
			set
			{
				// Only assigning true triggers a reset, and only when an enabled charging point
				// exists. Assigning false does nothing.
				if (value && (GetEnabledChargingPoint() != null))
				{
					if (ChargingPoint is IOCPP_ChargingPointServer aChargingPointServer)
					{ 
						// false requests a soft reset; the hard reset property passes true.
						aChargingPointServer.SendResetToClient(false);
					}
				}
			}
		}

		/// <summary>
		/// Perform a hard reset on the charge point.
		/// </summary>
		public bool HardReset
		{
			set
			{
				if (value && (GetEnabledChargingPoint() != null))
				{
					if (ChargingPoint is IOCPP_ChargingPointServer aChargingPointServer)
					{ 
						aChargingPointServer.SendResetToClient(true);
					}
				}
			}
		}
		#endregion


		/// <summary>
		/// Returns the version of the OCPP code requesting this data.
		/// </summary>
		public string Version
		{
			get { return PatchVersion.VERSION; }
		}

		/// <summary>
		/// Method used to enable the connector to start accepting OCPP messages.
		/// C# program should call this when ready to start OCPP connection or at start up.
		/// </summary>
		public void SchemaStarted()
		{
			// The flag is set before the connector is registered with the manager.
			_enabled = true;

			if (_enabled)
			{
				OcppManager.EnableConnector(this);
			}
		}

		/// <summary>
		/// Method used by a C# program when shutting down the connector.
		/// Stops all listeners of the OCPP manager.
		/// </summary>
		public void SchemaStopping()
		{
			// The flag is cleared first, then the manager's listeners are stopped.
			// StopAllListeners acts on the manager, not only on this connector.
			_enabled = false;

			OcppManager.StopAllListeners();
		}

		internal void UpdateHistory(ConnectorHistoryISERVER ocppConnHistory)
		{
			// A finished session is checked first. A stopped session also has a StartTimestamp, so
			// swapping these branches would report finished sessions as still running.
			if (ocppConnHistory.StopTimestamp.HasValue)
			{
				SetActiveTransactionID(ocppConnHistory.StartTransId.Value);
				SetMeterStartWh(ocppConnHistory.StartMeter);
				SetMeterStopWh(ocppConnHistory.StopMeter);
				SetActiveSeconds(ocppConnHistory.Seconds);
				SetIsActive(ocppConnHistory.IsActive);
				SetStopReason(ocppConnHistory.StopReason.ToString());
			}
			else if (ocppConnHistory.StartTimestamp.HasValue)
			{
				SetActiveTransactionID(ocppConnHistory.StartTransId.Value);
				SetMeterStartWh(ocppConnHistory.StartMeter);
				// The stop meter is cleared so a value from an earlier, finished session does not
				// show up beside a running one.
				SetMeterStopWh(null);
				SetActiveSeconds(ocppConnHistory.Seconds);
				SetIsActive(ocppConnHistory.IsActive);
				SetStopReason(string.Empty);
			}
			else
			{
				// With no start timestamp there is no session, so the transaction fields go back
				// to null, but IsActive is still copied from the history.
				SetActiveTransactionID(null);
				SetMeterStartWh(null);
				SetMeterStopWh(null);
				SetActiveSeconds(null);
				SetIsActive(ocppConnHistory.IsActive);
				SetStopReason(string.Empty);
			}
			// Energy and SOC are copied in every branch, including when no session exists.
			SetEnergyInWh(ocppConnHistory.EnergyIn);
			SetSOC(ocppConnHistory.SOC);

			// Uses the ChargePointStatus overload rather than the string setter, so the numeric
			// status ID is updated and the change notification fires. It runs after all other
			// fields are copied, so handlers see a consistent snapshot.
			SetConnectorStatus(ocppConnHistory.CPStatus);
		}

		/// <summary>
		/// Sets the connector status and notifies about the change.
		/// </summary>
		/// <param name="cpStatus">The status reported by the charge point.</param>
		public void SetConnectorStatus(ChargePointStatus cpStatus)
		{
			// The string and the ID are both set before the event is raised, so listeners can read
			// either property.
			SetConnectorStatus(cpStatus.ToString());
			_connectorStatusID = (int)cpStatus;
			OnConnectorStatusChanged();
		}

	}
}
