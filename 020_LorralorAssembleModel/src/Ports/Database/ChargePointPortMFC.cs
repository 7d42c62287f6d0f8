/*
 * Models one charging point as a port whose connectors hold its name, connector id, charging flag,
 * meter readings, card number, release and status, and copies them into a ChargePointPortData
 * object that the base port sends. Each change delivered to ConnectorValueChanged is handled under
 * the port monitor. The handler refreshes the data object through the Setup methods, drives the
 * charge optimizer on release, priority, stop and charging changes, and classifies the change as
 * start, stop, status, card check or plain data change before passing it on. From schema version
 * 28 an embedded OCPP server is created. It calls DoAuthorizeIdToken, which blocks for up to seven
 * seconds on AutoResetEvents that ConnectorValueChanged sets, and DoProcessMeterValues, which
 * fills the SOC, meter and power connectors when nothing else feeds them. SetSerializeCompatiblity
 * removes or restores the newer connectors per format version, and Serialize writes a version byte
 * before the base data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Communication;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
using Velvodor.OCPP16;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.INTERN;
using Velvodor.OCPP16.MessageBase;
using Velvodor.OCPP16.TCP;
using System.Net;
using System.Globalization;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>Ein Ladepunkt bestehend aus einem Stecker, Sensoren und Aktoren (WechselstromSchütz, Wallbox)</summary>
    public partial class ChargePointPortMfc : DatabasePortBaseMfc, IChargePoint, IChargeOptimizerBase
    {
        /// <summary>Name Ladepunkt</summary>
        private PortConnector conName;
        /// <summary>ConnectorID Ladepunkt</summary>
        private PortConnector conConnectorId;
        /// <summary>Ladevorgang aktiv</summary>
        private PortConnector conCharging;
        /// <summary>Zählerstand</summary>
        private PortConnector conMeterValue;
        /// <summary>Kartennummer</summary>
        private PortConnector conCardNumber;
        /// <summary>
        /// Start and stop time, meter start and meter reading are created, listed and disposed
        /// here; the data object's StartTime, StopTime, MeterStart and MeterStop are filled from
        /// conCharging and conMeterValue instead.
        /// </summary>
        private PortConnector conStartTime;
        private PortConnector conStopTime;
        private PortConnector conMeterReading;
        private PortConnector conMeterStart;
        /// <summary>Freigabe des aktuellen Ladevorganges</summary>
        private PortConnector conChargeRelease;
        /// <summary>aktive Überprüfung</summary>
        private PortConnector conCardCheckActive;
        /// <summary>Ladedauer</summary>
        private PortConnector conChargeDuration;
        /// <summary>Ladepreis</summary>
        private PortConnector conChargePrice;
        /// <summary>priorität bei begrenzung gesamtleistung</summary>
        private PortConnector conPriority;
        /// <summary>
        /// Stop request; while charging, a value above zero removes this point from the optimizer
        /// instead of starting it.
        /// </summary>
        private PortConnector conChargeStop;
        /// <summary>aktueller Status</summary>
        private PortConnector conStatus;
        /// <summary>
        /// Check type in the range 0 to 3, copied into the data object by SetupCheckType.
        /// </summary>
        private PortConnector conCheckType;
        /// <summary>
        /// Charge time and start/stop delays are only created, listed for schema version 27+ and
        /// disposed in this file.
        /// </summary>
        private PortConnector conChargeTime;
        private PortConnector conStartDelay;
        private PortConnector conStopDelay;
        /// <summary>Stoppen mit Karte</summary>
        private PortConnector conStopWithCard;
        /// <summary>OCPP-Server ein/aus</summary>
        private PortConnector conOcppServerEnabled;
        /// <summary>OCPP Status</summary>
        private PortConnector conOcppStatus;
        /// <summary>
        /// Forwarded to the OCPP server's ChargingOnOff, but only while the server is enabled.
        /// </summary>
        private PortConnector conOcppChargingOnOff;
        /// <summary>
        /// Carries the reply to an Authorize request: value N wakes the request waiting in
        /// autoResetEvent[N - 1], after which the handler writes -1 back.
        /// </summary>
        private PortConnector conAuthorizeResponse;
        /// <summary>Current power</summary>
        private PortConnector conCurrentPower;
        /// <summary>
        /// Optimizer number; a value above zero makes ConnectorValueChanged and SchemaStarted fetch
        /// the optimizer from the schema, zero or empty removes it.
        /// </summary>
        private PortConnector conOptimizerId;
        /// <summary>
        /// Read and written by the optimizer through IChargePoint.OptimizerRelease.
        /// </summary>
        private PortConnector conOptimizerRelease;
        /// <summary>
        /// State of charge in percent; filled from OCPP meter values or status events when no other
        /// connector feeds it.
        /// </summary>
        private PortConnector conSoc;
        /// <summary>
        /// Target SOC and the departure fields are created, listed and disposed here but not read
        /// by this file's logic.
        /// </summary>
        private PortConnector conTargetSoc;
        private PortConnector conDepartureDays;
        private PortConnector conDepartureMinutes;
        /// <summary>
        /// Charged amount; its type and limits are reapplied after deserializing version 1 data.
        /// </summary>
        private PortConnector conChargeAmount;
        /// <summary>
        /// RemoteStartIdTag for the OCPP server; ConnectorValueChanged forwards changes and returns
        /// before any other handling.
        /// </summary>
        private PortConnector conRemoteStartIdTag;
        /// <summary>OCPP-Server für diesen Ladepunkt</summary>
        private OCPP_ConnectorISERVER switch_Allow_OCPP_Server;
        /// <summary>letzter Verbindungsstatus des OCPP-Clients</summary>
        private bool last_OCPPServerStatus = false;

        /// <summary>OCPP Daten</summary>
        private ChargePointPortData ocpp_ChargePointData = new ChargePointPortData();

        /// <summary>Für Authorize wird jede Anfrage synchron hier verarbeitet.</summary>
        private AutoResetEvent[] autoResetEvent = new AutoResetEvent[16];
        /// <summary>
        /// Wakes a DoAuthorizeIdToken call that started a transaction; ConnectorValueChanged sets
        /// it whenever conChargeRelease is the changed connector.
        /// </summary>
        private AutoResetEvent autoResetEventIdToken = new AutoResetEvent(false);

        /// <summary>
        /// Dieser Automat ist fuer diesen Ladepunkt verantwortlich.
        /// Jeder Ladepunkt muss von diesem Automat freigegeben werden bevor er starten kann.
        /// </summary>
        private IChargeOptimizer ocpp_OptimizerFreigabeAutomat;


        /// <summary>
        /// Counts down from 4 on each change of Trigger, conName, conConnectorId, conCharging or
        /// conStatus; data is only passed to the base send path once it reaches 0.
        /// </summary>
        private int sendDataAfterLoading = 4;
        /// <summary>
        /// Gibt es den Ordner ist die Dateikontrolle erwünscht
        /// </summary>
        private readonly bool cardCheckFolderPresent;

        /// <summary>Constructor</summary>
        /// <param name="fb">The fb.</param>
        /// <param name="iFBAddress">The Function block address.</param>
        public ChargePointPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.ChargePoint)
        {
            SendEveryItem = true;
            // Base output connector with id 1 and range 0 to Int32.MaxValue; ConnectorValueChanged
            // sets it to 100 while charging, 0 when stopped and NoValue when conCharging is empty.
            Current = new PortConnector(this, (byte)1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2147483647));

            // Connector ids must stay unique per port: 13 to 33 are used here, 34 to 40 in
            // SetupOCPP_ConnectorID and 41 to 46 in SetupHVE, and SetSerializeCompatiblity looks
            // connectors up by this id.
            conName = new PortConnector(this, (byte)13, false, false, PortConnectorValueTypes.String);
            conName.Send2Flash = true;
            conName.IgnoreEmptyValues = true;
            conName.IsImportantForLogic = true;

            // Limited to 1 to 16 and not adjustable; SetupConnectorId falls back to 1 when the
            // connector has no value.
            conConnectorId = new PortConnector(this, (byte)14, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 1, 16));
            conConnectorId.Send2Flash = true;
            conConnectorId.CanChangeLimits = false;
            conConnectorId.IsImportantForLogic = true;

            conCharging = new PortConnector(this, (byte)15, true, false, PortConnectorValueTypes.Bool);
            conCharging.IsImportantForLogic = true;

            // The meter reading is read as a long in SetupMetering and SetupStartStop; the same
            // upper limit is used for conChargeAmount.
            conMeterValue = new PortConnector(this, (byte)16, true, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2251799813685248));
            conMeterValue.CanChangeLimits = false;
            conMeterValue.IsImportantForLogic = true;

            conCardNumber = new PortConnector(this, (byte)17, true, false, PortConnectorValueTypes.String);
            conCardNumber.IgnoreEmptyValues = true;


            // Like conMeterStart, this connector passes 3 as the second value argument where most
            // others pass 0.
            conStartTime = new PortConnector(this, (byte)18, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0, 2147483647));
            conStartTime.Send2Flash = true;
            conStartTime.CanChangeLimits = false;
            conStopTime = new PortConnector(this, (byte)19, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2147483647));
            conStopTime.Send2Flash = true;
            conStopTime.CanChangeLimits = false;

            conMeterStart = new PortConnector(this, (byte)21, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0, 2147483647));
            conMeterStart.Send2Flash = true;
            conMeterStart.CanChangeLimits = false;
            // Created after conMeterStart although its id 20 is lower; ConnectorList order below
            // follows the Add calls, not the ids.
            conMeterReading = new PortConnector(this, (byte)20, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2147483647));
            conMeterReading.Send2Flash = true;
            conMeterReading.CanChangeLimits = false;
            // Charge release; its change is what a transaction-starting DoAuthorizeIdToken waits
            // for, and it is cleared to 0 on StopTransaction.
            conChargeRelease = new PortConnector(this, (byte)22, false, true, PortConnectorValueTypes.Bool);
            conChargeRelease.Send2Flash = true;

            conCardCheckActive = new PortConnector(this, (byte)23, false, false, PortConnectorValueTypes.Bool);
            conCardCheckActive.Send2Flash = true;


            // Only positive prices are passed to the data object; zero or empty becomes 0.
            conChargePrice = new PortConnector(this, (byte)25, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0, 2147483647));
            conChargePrice.CanChangeLimits = false;

            conChargeDuration = new PortConnector(this, (byte)24, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2147483647));
            conChargeDuration.CanChangeLimits = false;


            // Priority flag; changes while an optimizer is attached are reported through
            // PriorityChanged, and IChargePoint.ChargeWithPriority reports values above zero.
            conPriority = new PortConnector(this, (byte)26, false, true, PortConnectorValueTypes.Bool);
            conPriority.Send2Flash = true;

            conChargeStop = new PortConnector(this, (byte)27, false, true, PortConnectorValueTypes.Bool);
            conChargeStop.Send2Flash = true;



            // Range -1 to 99; SetupStatus reports -1 when there is no value, and a change here is
            // sent as StatusUpdate.
            conStatus = new PortConnector(this, (byte)28, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, -1, 99));
            conStatus.CanChangeLimits = false;
            conStatus.IsImportantForLogic = true;
            // Copied into the data object as a byte by SetupCheckType.
            conCheckType = new PortConnector(this, (byte)29, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 3));
            conCheckType.Send2Flash = true;

            conChargeTime = new PortConnector(this, (byte)30, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2147483647));
            conChargeTime.Send2Flash = true;
            conStartDelay = new PortConnector(this, (byte)31, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2147483647));
            conStartDelay.Send2Flash = true;
            conStopDelay = new PortConnector(this, (byte)32, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2147483647));
            conStopDelay.Send2Flash = true;
            conStopWithCard = new PortConnector(this, (byte)33, false, false, PortConnectorValueTypes.Bool);
            conStopWithCard.Send2Flash = true;

            // The OCPP, optimizer and SOC connectors are always created, even when the schema
            // version keeps them out of ConnectorList, so methods such as SetupMetering and
            // SchemaStarted can read them without null checks.
            SetupOCPP_ConnectorID();
            SetupHVE();

            // Connectors present in every schema version; the blocks below add more only when the
            // loaded schema's version allows it.
            ConnectorList.Add(conName);
            ConnectorList.Add(conConnectorId);
            ConnectorList.Add(conCharging);
            ConnectorList.Add(conMeterValue);

            ConnectorList.Add(conChargePrice);
            ConnectorList.Add(conChargeDuration);
            ConnectorList.Add(conCardNumber);
            ConnectorList.Add(conStartTime);
            ConnectorList.Add(conStopTime);
            ConnectorList.Add(conMeterStart);
            ConnectorList.Add(conMeterReading);
            ConnectorList.Add(conChargeRelease);
            ConnectorList.Add(conPriority);
            ConnectorList.Add(conChargeStop);
            ConnectorList.Add(conCardCheckActive);
            ConnectorList.Add(conStatus);
            // Schema version 27 adds check type, charge time, start/stop delay and stop-with-card.
            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 27)
            {
                ConnectorList.Add(conCheckType);
                ConnectorList.Add(conChargeTime);
                ConnectorList.Add(conStartDelay);
                ConnectorList.Add(conStopDelay);
                ConnectorList.Add(conStopWithCard);
            }

            // From schema version 28 the OCPP connectors are listed and the OCPP server is built;
            // below that switch_Allow_OCPP_Server stays null and every OCPP branch in this class
            // is skipped.
            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 28)
            {
                ConnectorList.Add(conOcppServerEnabled);
                ConnectorList.Add(conOcppStatus);
                ConnectorList.Add(conOcppChargingOnOff);
                // The server calls back into this port for authorization and meter values, and
                // uses CreateNewListener to open its TCP listener.
                switch_Allow_OCPP_Server = new OCPP_ConnectorISERVER(DoAuthorizeIdToken, DoProcessMeterValues, CreateNewListener);
                switch_Allow_OCPP_Server.ConnectorStatusChanged += this.SwitchConnectorStatusChanged;
                // Default remote start tag; DoAuthorizeIdToken accepts this tag at once, and
                // SchemaStarted may replace it with conRemoteStartIdTag.
                switch_Allow_OCPP_Server.RemoteStartIdTag = ConfigWM3Wallbox.NEWIDTAG;
                ConnectorList.Add(conAuthorizeResponse);
                ConnectorList.Add(conCurrentPower);
                ConnectorList.Add(conOptimizerId);
                ConnectorList.Add(conOptimizerRelease);
            }
            // Schema version 29 adds SOC, charge amount, target SOC, departure and remote start
            // tag connectors.
            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 29)
            {
                ConnectorList.Add(conSoc);
                ConnectorList.Add(conChargeAmount);
                ConnectorList.Add(conTargetSoc);
                ConnectorList.Add(conDepartureDays);
                ConnectorList.Add(conDepartureMinutes);
                ConnectorList.Add(conRemoteStartIdTag);
            }
            // Checked once at construction; a card folder created later is not noticed by this
            // port instance.
            cardCheckFolderPresent = Directory.Exists(CARDIDFILEPATH);

        }


		/// <summary>
		/// Exposes the data object that the Setup methods fill and that is sent on changes.
		/// </summary>
		public ChargePointPortData ChargePointData
		{
			get { return ocpp_ChargePointData; }
		}

		/// <summary>
		/// Gives the base port the same data field to serialize when it sends.
		/// </summary>
		protected override ISerializeMfc DataObject
		{
			get { return ocpp_ChargePointData; }
		}

		protected override ConfigProperties ConfigProperty
		{
			get { return ConfigProperties.ChargePointData; }
		}

        public long? StartTicks { get; set; } = null;
        public long? OnDelayTicks { get; set; } = null;
        public long? OffDelayTicks { get; set; } = null;

        /// <summary>
        /// Listener factory passed to the OCPP server: it returns null for any connector that is
        /// not an OCPP_ConnectorISERVER, otherwise a TCP server listening on all local addresses at
        /// that connector's LocalProcessorPort.
        /// </summary>
        private static IOCPP_Listener CreateNewListener(OCPP_Manager am, OCPP_ConnectorBase ac, CreateNewChargePointDelegate e)
        {
            OCPP_ConnectorISERVER s = ac as OCPP_ConnectorISERVER;
            if (s == null) return null;
            return new OCPP_TcpServer(am, new IPEndPoint(IPAddress.Any, s.LocalProcessorPort), null);
        }

        /// <summary>
        /// Connectoren für den OCPP-Server, die Autorisierung und den Optimizer anlegen
        /// </summary>
        private void SetupOCPP_ConnectorID()
        {
            // Each connector is only created while its field is null, so SetSerializeCompatiblity
            // can call this again to restore removed connectors without replacing existing ones.
            if (this.conOcppServerEnabled == null)
            {
                conOcppServerEnabled = new PortConnector(this, (byte)34, false, false, PortConnectorValueTypes.Bool);
                conOcppServerEnabled.Send2Flash = true;
            }
            if (this.conOcppStatus == null)
            {
                // OCPP status ranges from -1 to 10; SwitchConnectorStatusChanged writes -1 while
                // no client is connected.
                conOcppStatus = new PortConnector(this, (byte)35, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, -1, 10));
                conOcppStatus.Send2Flash = false;
                conOcppStatus.CanChangeLimits = false;
            }
            if (this.conOcppChargingOnOff == null)
            {
                conOcppChargingOnOff = new PortConnector(this, (byte)36, true, false, PortConnectorValueTypes.Bool);
                conOcppChargingOnOff.Send2Flash = false;
            }
            if (this.conAuthorizeResponse == null)
            {
                // Range 0 to 16 matches the 16 Authorize wait slots: reply value N selects slot N
                // - 1.
                conAuthorizeResponse = new PortConnector(this, (byte)37, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 16));
                conAuthorizeResponse.Send2Flash = false;
            }
            if (this.conCurrentPower == null)
            {
                // Power may be negative within -1000 to 1000; SetupMetering multiplies it by 1000
                // for CurrentPowerW.
                conCurrentPower = new PortConnector(this, (byte)38, true, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, -1000, 1000));
                conCurrentPower.Send2Flash = false;
            }
            if (this.conOptimizerId == null)
            {
                conOptimizerId = new PortConnector(this, (byte)39, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 99));
                conOptimizerId.Send2Flash = true;
            }
            if (this.conOptimizerRelease == null)
            {
                conOptimizerRelease = new PortConnector(this, (byte)40, false, true, PortConnectorValueTypes.Bool);
                conOptimizerRelease.Send2Flash = true;
            }
        }

        private void SetupHVE()
        {
            // Same null-guarded creation as SetupOCPP_ConnectorID, for the connectors added with
            // schema version 29.
            if (conSoc == null)
            {
                conSoc = new PortConnector(this, (byte)41, true, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 100));
                conSoc.Send2Flash = false;
            }
            if (conTargetSoc == null)
            {
                // User selectable
                conTargetSoc = new PortConnector(this, (byte)42, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 100));
                conTargetSoc.Send2Flash = true;
            }

            if (conDepartureDays == null)
            {
                // Departure days run from 1 to DatePortMfc._maxDays and departure minutes from 0
                // to 1440, the minutes in one day.
                conDepartureDays = new PortConnector(this, (byte)43, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 1, DatePortMfc._maxDays));
                conDepartureDays.Send2Flash = true;
                conDepartureDays.CanChangeLimits = false;
            }

            if (conDepartureMinutes == null)
            {
                conDepartureMinutes = new PortConnector(this, (byte)44, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 24 * 60));
                conDepartureMinutes.Send2Flash = true;
                conDepartureMinutes.CanChangeLimits = false;
            }

            if (conChargeAmount == null)
            {
                // Charged amount is sent as a long and, like the meter value, capped at the same
                // large upper limit.
                conChargeAmount = new PortConnector(this, (byte)45, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 2251799813685248));
                conChargeAmount.Send2Flash = false;
                conChargeAmount.CanChangeLimits = false;
            }

            if (conRemoteStartIdTag == null)
            {
                conRemoteStartIdTag = new PortConnector(this, (byte)46, false, false, PortConnectorValueTypes.String);
                conRemoteStartIdTag.Send2Flash = true;
                conRemoteStartIdTag.IgnoreEmptyValues = true;
                // Starts with the same default tag the OCPP server uses, so a fresh port and its
                // server agree before any user change.
                conRemoteStartIdTag.Value = new DoubleN(ConfigWM3Wallbox.NEWIDTAG);
            }
        }

        /// <summary>
        /// Trace switching is passed on to the OCPP server, when there is one, so its charging
        /// point trace follows the port.
        /// </summary>
        public override bool Trace
        {
            get { return base.Trace; }
            set
            {
                base.Trace = value;
                if (switch_Allow_OCPP_Server != null)
                    switch_Allow_OCPP_Server.TraceChargingPoint = value;
            }
        }

        /// <summary>
        /// Returns 0 when the optimizer id is empty or not above zero, otherwise the id truncated
        /// to int.
        /// </summary>
        int IChargeOptimizerBase.OptimizerId
        {
            get
            {
                if (!conOptimizerId.Value.HasValueGT0)
                    return 0;
                return (int)conOptimizerId.Value.Value;
            }
        }

        /// <summary>
        /// True only when the priority connector holds a value above zero.
        /// </summary>
        bool IChargePoint.ChargeWithPriority
        {
            get { return conPriority.Value.HasValueGT0; }
        }

        /// <summary>
        /// Unlike SetupMetering, negative power is passed through here; only an empty connector
        /// gives 0.
        /// </summary>
        double IChargePoint.CurrentPower
        {
            get
            {
                if (!conCurrentPower.Value.HasValue)
                    return 0;
                return conCurrentPower.Value.Value;
            }
        }

        bool IChargePoint.OptimizerRelease
        {
            get { return conOptimizerRelease.Value.HasValueGT0; }
            // Writes the connector's Max for true and its Min for false rather than fixed 1 and 0.
            set { conOptimizerRelease.Value = (DoubleN)(value ? conOptimizerRelease.Max : conOptimizerRelease.Min); }
        }

        public override void OnInitializePort()
        {
            base.OnInitializePort();
        }

        /// <summary>
        /// On schema start the data object is refreshed and sent as Init, the OCPP server is
        /// started if enabled, and an optimizer is fetched if an optimizer id is set.
        /// </summary>
        public override void SchemaStarted()
        {
            base.SchemaStarted();
            if (Trace)
                LogMfc.Debug(_STR("CHR0001") + conName?.ToString() + _STR("CHR0002") + (cardCheckFolderPresent ? _STR("CHR0010") : _STR("CHR0011")));
            SendDataSingleValuesTo();
            // Marks the first send after start as Init so it is not taken for a data change.
            ocpp_ChargePointData.DataType = ChargePointDataType.Init;
            if (FreigabeEuI)
                base.SendToServer();
            // The server starts only if it exists (schema version 28+) and conOcppServerEnabled is
            // above zero.
            if (switch_Allow_OCPP_Server != null && conOcppServerEnabled != null)
            {
                if (conOcppServerEnabled.Value.HasValueGT0)
                {
                    // The stored remote start tag is passed to the server before it starts, so the
                    // first session uses the configured tag instead of the default.
                    if (conRemoteStartIdTag.Value.HasValue)
                        switch_Allow_OCPP_Server.RemoteStartIdTag = conRemoteStartIdTag.Value.ToString();
                    switch_Allow_OCPP_Server.SchemaStarted();
                }
            }
            // Fetches the optimizer responsible for this point; ConnectorValueChanged also does
            // this when conOptimizerId changes later.
            if (conOptimizerId.Value.HasValueGT0)
            {
                if (Trace) LogMfc.Debug(_STR("CHR0003") + conOptimizerId.Value.ToString() + _STR("CHR0012") + switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + switch_Allow_OCPP_Server.ConnectorID);
                ocpp_OptimizerFreigabeAutomat = FunctionBlock.Schema.GetChargePortOptimizer(this);
            }
        }

        /// <summary>
        /// Stops the OCPP server with the schema, after the base port has handled the stop.
        /// </summary>
        public override void SchemaStopping()
        {
            base.SchemaStopping();
            if (switch_Allow_OCPP_Server != null)
                switch_Allow_OCPP_Server.SchemaStopping();
        }

        /// <summary>
        /// Verbindungs- und Connectorstatus des OCPP-Servers übernehmen
        /// </summary>
        private void SwitchConnectorStatusChanged(object sender, EventArgs e)
        {
            // The connection state is logged only when it differs from last_OCPPServerStatus, so
            // repeated status events log just once per change.
            bool connected = switch_Allow_OCPP_Server.ClientIsConnected;
            if (connected != last_OCPPServerStatus)
            {
                last_OCPPServerStatus = connected;
                LogMfc.Debug(_STR("CHR0013") + switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + switch_Allow_OCPP_Server.ConnectorID + (last_OCPPServerStatus ? _STR("CHR0014") : _STR("CHR0015")) + _STR("CHR0016"));
            }
            // -1 means no client is connected; otherwise the server's numeric connector status is
            // shown.
            if (!connected)
                conOcppStatus.Value = -1;
            else
                conOcppStatus.Value = (double)switch_Allow_OCPP_Server.ConnectorStatusID;
            if (Trace) LogMfc.Debug(_STR("CHR0013") + switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + switch_Allow_OCPP_Server.ConnectorID + _STR("CHR0017") + switch_Allow_OCPP_Server.ConnectorStatus);
            // Every status event overwrites the card number with a fixed text.
            conCardNumber.Value = new DoubleN(_STR("CHR0018"));
            // SOC is taken from the status event only when no other connection drives conSoc.
            if (conSoc.SinkConnectionsCount == 0)
            {
                if (switch_Allow_OCPP_Server.SOC.HasValue)
                    conSoc.Value = switch_Allow_OCPP_Server.SOC.Value;
            }
        }

        /// <summary>
        /// Messwerte der Wallbox in die nicht verbundenen Connectoren übernehmen
        /// </summary>
        public void DoProcessMeterValues(IOCPP_ChargingPoint chargePoint, IEnumerable<MeterValue> meterValues)
        {
            // Each of the three blocks fills its connector only when nothing else feeds it, so
            // wired values are never overwritten by wallbox data.
            if (conSoc != null && !conSoc.IsConnected)
            {
                foreach (MeterValue meterValue in meterValues)
                {
                    // Takes the first SOC sample of each meter value; when several meter values
                    // carry one, each calls ChangeValue in turn and the last one is the value that
                    // remains.
                    SampledValue sampledValue = meterValue.SampledValues.Where(IsSocSample).FirstOrDefault();
                    double value;
                    // Parsing uses the invariant culture with NumberStyles.Float: "12.5" gives
                    // 12.5, while "12,5" fails and that meter value is skipped.
                    if (sampledValue != null && double.TryParse(sampledValue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        conSoc.ChangeValue(value, meterValue.Timestamp.Ticks);
                }
            }
            // Energy samples go to conMeterValue with the meter value's own timestamp ticks, not
            // the time of arrival.
            if (conMeterValue != null && conMeterValue.SinkConnectionsCount == 0)
            {
                foreach (MeterValue meterValue in meterValues)
                {
                    SampledValue sampledValue = meterValue.SampledValues.Where(IsEnergySample).FirstOrDefault();
                    double value;
                    if (sampledValue != null && double.TryParse(sampledValue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        conMeterValue.ChangeValue(value, meterValue.Timestamp.Ticks);
                }
            }
            // Power samples are written as received; SetupMetering later turns positive values
            // into watts.
            if (conCurrentPower != null && conCurrentPower.SinkConnectionsCount == 0)
            {
                foreach (MeterValue meterValue in meterValues)
                {
                    SampledValue sampledValue = meterValue.SampledValues.Where(IsPowerSample).FirstOrDefault();
                    double value;
                    if (sampledValue != null && double.TryParse(sampledValue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        conCurrentPower.ChangeValue(value, meterValue.Timestamp.Ticks);
                }
            }
        }

        /// <summary>
        /// Empfängt die Anfrage und startet den Signalvorgang
        /// </summary>
        /// <param name="chargePoint">Ladepunkt</param>
        /// <param name="token">Ladekarten ID</param>
        /// <param name="startTransaction">Starte Transaktion und signalisiere an Schnittstelle Karteninhaber ID</param>
        /// <returns></returns>
        public IdTagInfo DoAuthorizeIdToken(IOCPP_ChargingPoint chargePoint, IdToken token, bool startTransaction)
        {
            // The configured remote start tag is accepted for one hour without any card handling
            // or waiting.
            if (token.ToString().Equals(ConfigWM3Wallbox.NEWIDTAG))
                return new IdTagInfo(AuthorizationStatus.Accepted, DateTime.UtcNow.AddHours(1), null);
            int i;
            // Transaction start: the card number is published and the call waits for
            // conChargeRelease to change as the answer.
            if (startTransaction) // Karten Id signalisieren
            {
                //Wenn die schon drauf steht dann muss es nicht gesetzt werden.
                if (!(conCardNumber.Value.IsString && conCardNumber.Value.ToString() == token.ToString()))
                    conCardNumber.ChangeValueWithoutSignal(new DoubleN(token.ToString()), DateTime.UtcNow.Ticks);
                // The release state before the card is published; only a different state after the
                // wait counts as acceptance.
                var currentChargerelease = conChargeRelease.Value.HasValueGT0;
                // Clears a signal left over from an earlier release change so that it cannot end
                // the wait at once.
                autoResetEventIdToken.Reset();
                // The value was stored without a signal above, so the card-number handling is run
                // here directly, including the card check and any release it sets.
                ConnectorValueChanged(conCardNumber);
                if (Trace) LogMfc.Debug(_STR("CHR0007") + switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + switch_Allow_OCPP_Server.ConnectorID + _STR("CHR0019") + token.ToString() + _STR("SSI0011"));
                // ConnectorValueChanged sets autoResetEventIdToken whenever conChargeRelease
                // changes; without that event the wait runs the full 7000 ms and the card is
                // rejected as ConcurrentTx.
                if (autoResetEventIdToken.WaitOne(7000))
                {
                    // Woken but the release ended up in its old state, for example switched and
                    // switched back, so the card is answered as ConcurrentTx.
                    if (conChargeRelease.Value.HasValueGT0 != currentChargerelease)
                    {
                        if (Trace) LogMfc.Debug(_STR("CHR0007") + switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + switch_Allow_OCPP_Server.ConnectorID + _STR("CHR0019") + token.ToString() + _STR("SSI0010"));
                        return new IdTagInfo(AuthorizationStatus.Accepted, DateTime.UtcNow.AddHours(1), null);
                    }
                    if (Trace) LogMfc.Debug(_STR("CHR0007") + switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + switch_Allow_OCPP_Server.ConnectorID + _STR("CHR0019") + token.ToString() + _STR("SSI0012"));
                    return new IdTagInfo(AuthorizationStatus.ConcurrentTx, DateTime.UtcNow.AddMinutes(1), null);

                }
                // Timeout: no release change within 7 seconds is reported as ConcurrentTx with a
                // one-minute expiry, not as Invalid.
                return new IdTagInfo(AuthorizationStatus.ConcurrentTx, DateTime.UtcNow.AddMinutes(1), null);
            }

            // A file named after the card in the card folder accepts it for one hour without
            // asking the server.
            if (cardCheckFolderPresent && CardIdFileExists(token.ToString()))
            {
                LogMfc.Debug(_STR("CHR0008") + switch_Allow_OCPP_Server.ChargePointID + _STR("CHR0020") + token.ToString() + _STR("CHR0021"));
                return new IdTagInfo(AuthorizationStatus.Accepted, DateTime.UtcNow.AddHours(1), null);
            }
            i = 0;

            // Slot search, slot creation and the Authorize send happen under the port monitor, so
            // two concurrent requests cannot take the same slot or mix their data.
            PortMonitorEnter();
            try
            {
                // Takes the first free slot: with slots 0 and 1 busy, a new request gets i = 2.
                for (; autoResetEvent[i] != null; i++) ;
                autoResetEvent[i] = new AutoResetEvent(false);
                // ConnectorID bestimmen
                SetupName();
                // The slot number plus one is sent as ConnectorId so the reply on
                // conAuthorizeResponse can name the waiting slot: slot 2 is sent as 3, and a reply
                // of 3 wakes it.
                ocpp_ChargePointData.ConnectorId = i + 1;
                ocpp_ChargePointData.CardNumber = token.ToString();

                // Card check, status and check type are refreshed so the Authorize record carries
                // current values next to the card number.
                SetupCardCheckActive();
                SetupStatus();
                SetupCheckType();
                ocpp_ChargePointData.DataType = ChargePointDataType.Authorize;

                // Sends the Authorize record; the answer arrives later as a change of
                // conAuthorizeResponse.
                SendToServer();
                if (Trace) LogMfc.Debug(_STR("CHR0008") + switch_Allow_OCPP_Server.ChargePointID + _STR("CHR0023") + i + _STR("CHR0019") + token.ToString() + _STR("SSI0011"));
            }
            finally
            {
                PortMonitorExit();
            }

            // The wait runs after PortMonitorExit, so ConnectorValueChanged, which enters the same
            // monitor, can handle conAuthorizeResponse and set this slot meanwhile.
            if (autoResetEvent[i].WaitOne(7000))
            {
                // The slot is disposed and cleared on both outcomes so it can be reused by the
                // next request.
                autoResetEvent[i].Dispose();
                autoResetEvent[i] = null;
                if (Trace) LogMfc.Debug(_STR("CHR0008") + switch_Allow_OCPP_Server.ChargePointID + _STR("CHR0023") + i + _STR("CHR0019") + token.ToString() + _STR("SSI0010"));
                return new IdTagInfo(AuthorizationStatus.Accepted, DateTime.UtcNow.AddHours(1), null);
            }
            // Timeout after seven seconds: the slot is released and the card is answered as
            // ConcurrentTx for one minute.
            autoResetEvent[i].Dispose();
            autoResetEvent[i] = null;

            LogMfc.Debug(_STR("CHR0008") + switch_Allow_OCPP_Server.ChargePointID + _STR("CHR0023") + i + _STR("CHR0019") + token.ToString() + _STR("CHR0009"));
            return new IdTagInfo(AuthorizationStatus.ConcurrentTx, DateTime.UtcNow.AddMinutes(1), null);
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            // All handling runs under the port monitor, which serializes it with the slot handling
            // in DoAuthorizeIdToken; the finally block releases it on every path, including the
            // early return.
            PortMonitorEnter();
            try
            {
                #region TRACE
                if (Trace)
                {
                    string schemaState;
                    if (FunctionBlock == null || FunctionBlock.Schema == null)
                        schemaState = string.Empty;
                    else
                        schemaState = (FunctionBlock.Schema.IsRunning ? _STR("CHR0024") : string.Empty)
                            + (FunctionBlock.Schema.IsStarting ? _STR("CHR0037") : string.Empty)
                            + (FunctionBlock.Schema.StartCompleted ? _STR("CHR0038") : string.Empty)
                            + (FunctionBlock.Schema.IsLoading ? _STR("CHR0039") : string.Empty);
                    LogMfc.Debug(_STR("CHR0001") + conName?.ToString() + _STR("CHR0040") + connector.ConID + _STR("CHR0041") + schemaState + _STR("CHR0042")
                        + (connector.Value.HasValue ? connector.Value.ToString() : _STR("CHR0043")));
                }
                #endregion

                #region manuelle Bearbeitung genutzter OCPP-Connector
                // The OCPP control connectors are only handled when the server exists; they still
                // fall through to the common handling below, except conRemoteStartIdTag.
                if (switch_Allow_OCPP_Server != null)
                {
                    if (connector == this.conOcppServerEnabled)
                    {
                        // Enabling or disabling the server follows the connector directly; an
                        // empty value disables it.
                        if (conOcppServerEnabled.Value.HasValueGT0)
                            switch_Allow_OCPP_Server.Enabled = true;
                        else switch_Allow_OCPP_Server.Enabled = false;
                    }
                    else
                        if (switch_Allow_OCPP_Server.Enabled && connector == this.conOcppChargingOnOff)
                    {
                        // An empty ChargingOnOff value leaves the server's ChargingOnOff
                        // unchanged.
                        if (conOcppChargingOnOff.Value.HasValue)
                        {
                            if (Trace) LogMfc.Debug(_STR("CHR0001") + conName?.ToString() + _STR("CHR0044") + connector.Value.HasValueGT0);

                            if (conOcppChargingOnOff.Value.HasValueGT0) switch_Allow_OCPP_Server.ChargingOnOff = true;
                            else switch_Allow_OCPP_Server.ChargingOnOff = false;
                        }
                    }
                    else
                    if (connector == this.conRemoteStartIdTag)
                    {
                        if (conRemoteStartIdTag.Value.HasValue) switch_Allow_OCPP_Server.RemoteStartIdTag = conRemoteStartIdTag.Value.ToString();
                        // Leaves before the data object is refreshed and before anything is sent
                        // for this connector.
                        return; // aufrufender Connector bereits bearbeitet.
                    }

                }
                #endregion

                // Bei dem Senden von den ersten Werten nicht den Optimizer starten
                if (sendDataAfterLoading > 0)
                {
                    // Example: after loading, the first four changes of these connectors bring the
                    // counter from 4 to 0; only after that do changes reach the base send path.
                    if ((connector == Trigger || connector == conName || connector == conConnectorId || connector == conCharging || connector == conStatus))
                    {
                        sendDataAfterLoading--;
                    }
                }

                // The data object is refreshed from all connectors on each change, before it is
                // classified and sent.
                SendDataSingleValuesTo();

                #region Charging release, Autorisierung, Optimizer ID
                // Release, priority and stop are handled together because each can start or remove
                // this point at the optimizer.
                if (connector == conChargeRelease || connector == conPriority || connector == conChargeStop)
                {
                    bool chargeReleaseChanged = connector == conChargeRelease;

                    // While charging, a set stop removes the point from the optimizer; any other
                    // change of these three starts it again.
                    if (conCharging.Value.HasValueGT0)
                    {
                        if (conChargeStop.Value.HasValueGT0)
                        {
                            if (ocpp_OptimizerFreigabeAutomat != null)
                            {
                                if (Trace) LogMfc.Debug(_STR("CHR0025") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID);
                                ocpp_OptimizerFreigabeAutomat.Remove(this);
                            }
                        }
                        else
                        {
                            if (this.ocpp_OptimizerFreigabeAutomat != null)
                            {
                                if (Trace) LogMfc.Debug(_STR("CHR0027") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID);
                                this.ocpp_OptimizerFreigabeAutomat.Start(this);
                            }
                        }
                    }
                    else
                    {
                        // While not charging, release, priority and stop may not be switched on
                        // once the schema is fully started; a value above zero is reset to 0.
                        if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.IsRunning && FunctionBlock.Schema.StartCompleted)
                        {
                            if (connector.Value.HasValueGT0)
                            {
                                if (Trace) LogMfc.Debug(_STR("CHR0007") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID + _STR("CHR0028"));
                                connector.Value = 0;
                            }
                            else
                            {
                                if (Trace) LogMfc.Debug(_STR("CHR0007") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID + _STR("CHR0029"));
                            }
                        }

                    }

                    // Wakes a waiting transaction-start authorization whether or not the release
                    // was reset above; the waiter compares the final release state.
                    if (chargeReleaseChanged)
                    {
                        if (Trace) LogMfc.Debug(_STR("CHR0007") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID + _STR("CHR0030"));
                        autoResetEventIdToken.Set();
                    }

                }
                else
                {
                    if (connector == conAuthorizeResponse)
                    {
                        if (conAuthorizeResponse.Value.HasValueGT0)
                        {
                            if (Trace) LogMfc.Debug(_STR("CHR0008") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + conAuthorizeResponse.Value.ToString() + _STR("CHR0030"));
                            // Converts the reply to a slot index; the bounds and null check ignore
                            // replies for slots that do not exist or have timed out already.
                            var cID = (int)conAuthorizeResponse.Value.Value - 1;
                            if (cID < autoResetEvent.Length && autoResetEvent[cID] != null)
                                autoResetEvent[cID].Set();
                            // The reply is cleared to -1 once its slot has been signalled.
                            conAuthorizeResponse.Value = -1;
                        }
                    }
                    else if (connector == this.conOptimizerId)
                    {
                        // Prozessor Id empfangen
                        if (connector.Value.HasValueGT0)
                        {
                            if (Trace) LogMfc.Debug(_STR("CHR0003") + connector.Value.ToString() + _STR("CHR0045") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID);
                            // Any value above zero fetches the optimizer from the schema again,
                            // replacing one fetched earlier.
                            ocpp_OptimizerFreigabeAutomat = FunctionBlock.Schema.GetChargePortOptimizer(this);
                        }
                        else
                        {
                            if (ocpp_OptimizerFreigabeAutomat != null)
                            {
                                if (Trace) LogMfc.Debug(_STR("CHR0003") + connector.Value.ToString() + _STR("CHR0046") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID);
                                // With no valid optimizer id the point is removed from the
                                // schema's optimizer and the field is cleared, so later release
                                // changes no longer reach an optimizer.
                                FunctionBlock.Schema.RemoveChargePortOptimizer(this);
                                ocpp_OptimizerFreigabeAutomat = null;
                            }

                        }
                    }
                }
                #endregion

                #region Ladevorgang aktiv
                if (connector == conCharging)
                {
                    if (conCharging.Value.HasValue)
                    {
                        if (conCharging.Value.HasValueGT0)
                        {
                            if (Trace) LogMfc.Debug(_STR("CHR0008") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID + _STR("SSI0014"));
                            // Current mirrors conCharging: 100 while charging, 0 when stopped,
                            // NoValue when conCharging is empty.
                            Current.Value = 100;
                        }
                        else
                        {
                            if (Trace) LogMfc.Debug(_STR("CHR0008") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID + _STR("SSI0015"));
                            Current.Value = 0;
                            // Optimizer-Prozess gerade noch aktiv?
                            if (ocpp_OptimizerFreigabeAutomat != null)
                            {
                                if (Trace) LogMfc.Debug(_STR("CHR0034") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID);
                                // A stop of charging while an optimizer is attached removes the
                                // point from it and switches the release for this session off.
                                this.ocpp_OptimizerFreigabeAutomat.Remove(this);
                                conChargeRelease.Value = (DoubleN)conChargeRelease.Min;  // zum aktuellen Ladevorgang auf aus schalten
                            }
                        }
                    }
                    else
                    {
                        Current.Value = NullReasons.NoValue;
                    }
                }
                #endregion
                #region Priority Charge Request
                // Priority changes reach the optimizer only while one is attached; without one
                // only the data object is updated.
                if (connector == conPriority && ocpp_OptimizerFreigabeAutomat != null)
                {
                    if (Trace) LogMfc.Debug(_STR("CHR0035") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID);
                    ocpp_OptimizerFreigabeAutomat.PriorityChanged(this);
                }
                #endregion


                // DataChange is the default; the block below upgrades it only while the schema is
                // running, not starting, start completed and not loading, otherwise the change
                // goes to the base handler unclassified.
                ocpp_ChargePointData.DataType = ChargePointDataType.DataChange;
                if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.IsRunning && !FunctionBlock.Schema.IsStarting && FunctionBlock.Schema.StartCompleted && !FunctionBlock.Schema.IsLoading)
                {
                    //Kartencheck
                    var cardCheck = connector == conCardNumber && conCardNumber.Value.HasValue && conCardNumber.Value.ToString() != CARDIDSTOP && conCardNumber.Value.ToString() != CARDIDNOTALLOWED && !string.IsNullOrWhiteSpace(conCardNumber.Value.ToString()) && conCharging.Value.HasValueGT0;

                    // cardCheck, set just above, is true only for a change of conCardNumber with a
                    // non-blank value that is neither CARDIDSTOP nor CARDIDNOTALLOWED, while
                    // charging.
                    if (connector == conCharging)
                    {
                        if (conCharging.Value.HasValueGT0)
                        {
                            ocpp_ChargePointData.DataType = ChargePointDataType.StartTransaction;
                            // Each start gets a new transaction id and an empty card number; the
                            // card arrives later as a CardCheck.
                            ocpp_ChargePointData.TransactionId = Guid.NewGuid();
                            ocpp_ChargePointData.CardNumber = string.Empty;
                        }
                        else ocpp_ChargePointData.DataType = ChargePointDataType.StopTransaction;
                    }
                    else if (connector == conStatus)
                        ocpp_ChargePointData.DataType = ChargePointDataType.StatusUpdate;
                    else if (cardCheck)
                    {
                        // When a file for the card exists in the card folder, the release is set
                        // to its maximum right away, without waiting for the server.
                        ocpp_ChargePointData.DataType = ChargePointDataType.CardCheck;
                        //bei gesperrten Karten gleich abschalten
                        if (cardCheck && cardCheckFolderPresent && CardIdFileExists(conCardNumber.Value.ToString()))
                        {
                            LogMfc.Debug(_STR("CHR0022") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CHR0047") + conCardNumber.Value.ToString() + _STR("CHR0048"));
                            conChargeRelease.Value = (DoubleN)conChargeRelease.Max;
                        }
                    }
                    if (Trace) LogMfc.Debug(_STR("CHR0013") + connector.ConID + _STR("CHR0036") + ocpp_ChargePointData.DataType);
                    // Start, stop, status, name, connector id, trigger and card-check changes go
                    // through base.ConnectorValueChanged with the data object; other connectors
                    // use the plain base handling.
                    if (sendDataAfterLoading == 0)
                    {
                        if (connector == Trigger || connector == conName || connector == conConnectorId || connector == conCharging || connector == conStatus || cardCheck)
                        {
                            if (Trace) ocpp_ChargePointData.LogDebugInfo();
                            ocpp_ChargePointData.Trace = Trace;
                            base.ConnectorValueChanged(connector);
                        }
                        else
                        {
                            DoPortBaseConnectorValueChanged(connector);
                        }
                    }
                    else
                    {
                        // While the load counter is above zero, nothing is passed on and the skip
                        // is only traced.
                        if (Trace) LogMfc.Debug(_STR("CHR0013") + connector.ConID + _STR("CHR0005") + ocpp_ChargePointData.DataType + _STR("CHR0006") + sendDataAfterLoading);
                    }
                    // After the stop has been sent, the transaction id, card number, release, stop
                    // request and priority are cleared so the next session starts clean.
                    if (ocpp_ChargePointData.DataType == ChargePointDataType.StopTransaction)
                    {
                        ocpp_ChargePointData.TransactionId = Guid.Empty;
                        ocpp_ChargePointData.CardNumber = string.Empty;
                        conChargeRelease.Value = 0;
                        conChargeStop.Value = 0;
                        conPriority.Value = 0;
                        conCardNumber.Value = NullReasons.BLANK;
                    }
                }
                else
                {
                    DoPortBaseConnectorValueChanged(connector);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported for the connector and not rethrown; the finally block
                // still releases the monitor.
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Prüft, ob für die Kartennummer eine Datei im Kartenordner existiert.
        /// Die Kartennummer wird nur als reiner Dateiname verwendet.
        /// </summary>
        private bool CardIdFileExists(string cardId)
        {
            // Only a plain file name is accepted: empty, "." and "..", and any name with a
            // character from Path.GetInvalidFileNameChars, such as "../x" with its slash, give
            // false without touching the file system.
            if (string.IsNullOrEmpty(cardId) || cardId == "." || cardId == ".." || cardId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            // The card id is appended to CARDIDFILEPATH as it is; no separator is added here.
            return File.Exists(CARDIDFILEPATH + cardId);
        }

        /// <summary>
        /// Setzt die Werte der Connectors in den Datentyp
        /// </summary>
        private void SendDataSingleValuesTo()
        {
            // SetupMetering runs after SetupStartStop, so its ChargeDuration and ChargePrice
            // replace the values SetupStartStop set.
            SetupName();
            SetupConnectorId();
            SetupStartStop();
            SetupBlocking();
            SetupCardCheckActive();
            SetupStatus();
            SetupCheckType();
            SetupMetering();
        }

        /// <summary>
        /// Dateninhalt für Ladepreis, Lademenge, SOC, Leistung, Ladedauer und Zählerstand übertragen
        /// </summary>
        private void SetupMetering()
        {
            // Only positive prices are copied; zero and empty both become 0.
            if (conChargePrice.Value.HasValueGT0)
                ocpp_ChargePointData.ChargePrice = conChargePrice.Value.Value;
            else
                ocpp_ChargePointData.ChargePrice = 0;

            if (conChargeAmount.Value.HasValueGT0)
                ocpp_ChargePointData.ChargeAmount = (long) (conChargeAmount.Value.Value);
            else
                ocpp_ChargePointData.ChargeAmount = 0;

            // SOC 0 and an empty SOC are both sent as 255; for example a SOC of 80 is sent as 80.
            if (conSoc.Value.HasValueGT0)
                ocpp_ChargePointData.SOC = (byte)conSoc.Value.Value;
            else ocpp_ChargePointData.SOC = 255;
            if (conCurrentPower.Value.HasValueGT0)
                ocpp_ChargePointData.CurrentPowerW = (int)(conCurrentPower.Value.Value * 1000);
            else ocpp_ChargePointData.CurrentPowerW = 0;
            // -1 marks a missing duration and a missing meter value, so that a real 0 can still be
            // told apart.
            if (conChargeDuration.Value.HasValue)
                ocpp_ChargePointData.ChargeDuration = (int)conChargeDuration.Value.Value;
            else ocpp_ChargePointData.ChargeDuration = -1;
            if (conMeterValue.Value.HasValue)
                ocpp_ChargePointData.MeterValue = (long)conMeterValue.Value.Value;
            else ocpp_ChargePointData.MeterValue = -1;
        }

        /// <summary>
        /// Kartennummer, Freigabe und Stoppen mit Karte
        /// </summary>
        private void SetupBlocking()
        {
            // An empty card number is sent as an empty string.
            if (conCardNumber.Value.HasValue)
                ocpp_ChargePointData.CardNumber = conCardNumber.Value.ToString();
            else ocpp_ChargePointData.CardNumber = string.Empty;
            ocpp_ChargePointData.CurrentChargeRelease = conChargeRelease.Value.HasValueGT0;
            // conStopWithCard is checked for null; without a value above zero StopWithCard is
            // false.
            if (conStopWithCard != null && conStopWithCard.Value.HasValueGT0)
                ocpp_ChargePointData.StopWithCard = true;
            else ocpp_ChargePointData.StopWithCard = false;
        }

        /// <summary>
        /// aktive Kontrolle ein oder aus
        /// </summary>
        private void SetupCardCheckActive()
        {
            // Without a value the card check counts as off.
            if (conCardCheckActive.Value.HasValue)
                ocpp_ChargePointData.CardCheckActive = conCardCheckActive.Value.HasValueGT0;
            else ocpp_ChargePointData.CardCheckActive = false;

        }

        /// <summary>
        /// ConnectorID des Ladepunktes
        /// </summary>
        private void SetupConnectorId()
        {
            // The connector id is also pushed to the OCPP server, so both report the same id;
            // DoAuthorizeIdToken's temporary slot id is replaced here on the next refresh.
            if (conConnectorId.Value.HasValue)
                ocpp_ChargePointData.ConnectorId = (int)conConnectorId.Value.Value;
            else ocpp_ChargePointData.ConnectorId = 1;
            if (switch_Allow_OCPP_Server != null) switch_Allow_OCPP_Server.ConnectorID = ocpp_ChargePointData.ConnectorId;
        }

        /// <summary>
        /// Typ: 0-OneTime, 1-ContinuousBegin, 2-Continues, 3-ContinuousFinal
        /// </summary>
        private void SetupCheckType()
        {
            // Without a value the type is 0.
            if (conCheckType.Value.HasValue)
                ocpp_ChargePointData.CheckType = (byte)conCheckType.Value.Value;
            else ocpp_ChargePointData.CheckType = 0;
        }

        /// <summary>
        /// Aktuellen Status dem Datentyp übergeben
        /// </summary>
        private void SetupStatus()
        {
            // -1 marks an unknown status.
            if (conStatus.Value.HasValue)
                ocpp_ChargePointData.Status = (int)conStatus.Value.Value;
            else ocpp_ChargePointData.Status = -1;
        }



        /// <summary>
        /// Start- und Stopzeiten und Zählerstände
        /// dem Datentyp übergeben
        /// </summary>
        private void SetupStartStop()
        {
            // Called on every refresh, so while charging StartTime is set to the current time each
            // time, not only when charging begins.
            if (conCharging.Value.HasValue)
            {
                if (conCharging.Value.HasValueGT0)
                {
                    ocpp_ChargePointData.StartTime = DateTime.UtcNow;
                    ocpp_ChargePointData.StopTime = DateTime.MinValue;
                    // The meter start is the current meter value at the time of the refresh;
                    // without a meter it is 0.
                    if (conMeterValue.Value.HasValue)
                        ocpp_ChargePointData.MeterStart = (long)conMeterValue.Value.Value;
                    else ocpp_ChargePointData.MeterStart = 0;
                    ocpp_ChargePointData.MeterStop = 0;
                    ocpp_ChargePointData.ChargeDuration = -1;
                }
                else
                {
                    // On stop the stop time is the time of the refresh, and the meter stop is the
                    // current meter value or 0.
                    ocpp_ChargePointData.StopTime = DateTime.UtcNow;
                    if (conChargeDuration.Value.HasValue)
                        ocpp_ChargePointData.ChargeDuration = (int)conChargeDuration.Value.Value;
                    else ocpp_ChargePointData.ChargeDuration = -1;
                    if (conMeterValue.Value.HasValue)
                    //Zähler ist vorhanden
                    {
                        ocpp_ChargePointData.MeterStop = (long)conMeterValue.Value.Value;
                    }
                    else //kein Zählerstand vorhanden
                    {
                        ocpp_ChargePointData.MeterStop = 0;
                    }

                    if (conChargePrice.Value.HasValueGT0)
                        ocpp_ChargePointData.ChargePrice = conChargePrice.Value.Value;
                    else
                        ocpp_ChargePointData.ChargePrice = 0;
                }
            }
            else
            {
                // With no charging state all times are MinValue, meter readings 0 and duration -1.
                ocpp_ChargePointData.StartTime = DateTime.MinValue;
                ocpp_ChargePointData.StopTime = DateTime.MinValue;
                ocpp_ChargePointData.MeterStart = 0;
                ocpp_ChargePointData.MeterStop = 0;
                ocpp_ChargePointData.ChargeDuration = -1;
            }
        }

        /// <summary>
        ///  der Name des Ladepunktes und OCPP-ChargepointID
        /// </summary>
        private void SetupName()
        {
            if (conName.Value.HasValue)
                ocpp_ChargePointData.Name = conName.Value.ToString();
            else ocpp_ChargePointData.Name = string.Empty;
            // The point name also serves as the OCPP server's ChargePointID.
            if (switch_Allow_OCPP_Server != null)
                switch_Allow_OCPP_Server.ChargePointID = ocpp_ChargePointData.Name;
        }

        /// <summary>Cleanup and free all resources</summary>
        public override void Dispose()
        {
            // Disposes every connector field through DisposeConnector; the OCPP server is disposed
            // in the middle of the list.
            DisposeConnector(ref conName);
            DisposeConnector(ref conConnectorId);
            DisposeConnector(ref conCharging);
            DisposeConnector(ref conMeterValue);
            DisposeConnector(ref conCardNumber);
            DisposeConnector(ref conStartTime);
            DisposeConnector(ref conStopTime);
            DisposeConnector(ref conMeterStart);
            DisposeConnector(ref conMeterReading);
            DisposeConnector(ref conChargeRelease);
            DisposeConnector(ref conCardCheckActive);
            DisposeConnector(ref conChargePrice);
            DisposeConnector(ref conChargeDuration);
            DisposeConnector(ref conPriority);
            DisposeConnector(ref conChargeStop);
            DisposeConnector(ref conStatus);
            DisposeConnector(ref conCheckType);
            DisposeConnector(ref conChargeTime);
            DisposeConnector(ref conStartDelay);
            DisposeConnector(ref conStopDelay);
            DisposeConnector(ref conStopWithCard);
            DisposeConnector(ref conOcppServerEnabled);
            DisposeConnector(ref conOcppStatus);
            DisposeConnector(ref conOcppChargingOnOff);
            DisposeConnector(ref conAuthorizeResponse);

            if (switch_Allow_OCPP_Server != null)
            {
                // The handler is detached before the server is disposed, so no status event can
                // reach this port afterwards.
                switch_Allow_OCPP_Server.ConnectorStatusChanged -= this.SwitchConnectorStatusChanged;
                switch_Allow_OCPP_Server.Dispose();
            }
            if (ocpp_OptimizerFreigabeAutomat != null)
            {
                // conOptimizerId is disposed further down, after this block, so the trace line can
                // still read it here.
                if (Trace) LogMfc.Debug(_STR("CHR0003") + conOptimizerId.Value.ToString() + _STR("CHR0049") + this.switch_Allow_OCPP_Server.ChargePointID + _STR("CON0001") + this.switch_Allow_OCPP_Server.ConnectorID);
                FunctionBlock.Schema.RemoveChargePortOptimizer(this);
                ocpp_OptimizerFreigabeAutomat = null;
            }
            // The optimizer and power connectors are disposed only after the optimizer has been
            // removed from the schema.
            DisposeConnector(ref conCurrentPower);
            DisposeConnector(ref conOptimizerId);
            DisposeConnector(ref conOptimizerRelease);
            DisposeConnector(ref conSoc);
            DisposeConnector(ref conTargetSoc);
            DisposeConnector(ref conDepartureDays);
            DisposeConnector(ref conDepartureMinutes);
            DisposeConnector(ref conChargeAmount);

            base.Dispose();
        }

        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);
            // Older formats drop the connectors they do not know; newer formats recreate missing
            // ones and add them to ConnectorList if their id is not listed yet, so repeated calls
            // do not add duplicates.
            switch (version)
            {
                case SerializeVersion.V312:
                case SerializeVersion.V32x:
                case SerializeVersion.V33x:
                case SerializeVersion.V400:
                case SerializeVersion.V410:
                case SerializeVersion.V420:
                case SerializeVersion.V500:
                case SerializeVersion.V501:
                case SerializeVersion.V502:
                case SerializeVersion.V510:
                case SerializeVersion.V511:
                case SerializeVersion.V520:
                case SerializeVersion.V521:
                    // Formats V312 to V521 remove the OCPP, power, optimizer id, SOC, target SOC,
                    // departure and charge-amount connectors.
                    RemoveNewFeatureConnector(ref conOcppServerEnabled);
                    RemoveNewFeatureConnector(ref conOcppStatus);
                    RemoveNewFeatureConnector(ref conOcppChargingOnOff);
                    RemoveNewFeatureConnector(ref conAuthorizeResponse);
                    RemoveNewFeatureConnector(ref conCurrentPower);
                    RemoveNewFeatureConnector(ref conOptimizerId);
                    RemoveNewFeatureConnector(ref conSoc);
                    RemoveNewFeatureConnector(ref conTargetSoc);
                    RemoveNewFeatureConnector(ref conDepartureMinutes);
                    RemoveNewFeatureConnector(ref conDepartureDays);
                    RemoveNewFeatureConnector(ref conChargeAmount);
                    break;
                case SerializeVersion.V530:
                    // V530 knows the OCPP and optimizer connectors but not the SOC group, so only
                    // the SOC group is removed and the others are restored.
                    RemoveNewFeatureConnector(ref conSoc);
                    RemoveNewFeatureConnector(ref conTargetSoc);
                    RemoveNewFeatureConnector(ref conDepartureMinutes);
                    RemoveNewFeatureConnector(ref conDepartureDays);
                    RemoveNewFeatureConnector(ref conChargeAmount);

                    // Restores any OCPP connector field that is null before the list checks below
                    // read their ConID.
                    SetupOCPP_ConnectorID();
                    if (ConnectorList.FindConnectorByConID(conOcppServerEnabled.ConID) == null)
                        ConnectorList.Add(conOcppServerEnabled);
                    if (ConnectorList.FindConnectorByConID(conOcppStatus.ConID) == null)
                        ConnectorList.Add(conOcppStatus);
                    if (ConnectorList.FindConnectorByConID(conOcppChargingOnOff.ConID) == null)
                        ConnectorList.Add(conOcppChargingOnOff);
                    if (ConnectorList.FindConnectorByConID(conAuthorizeResponse.ConID) == null)
                        ConnectorList.Add(conAuthorizeResponse);
                    if (ConnectorList.FindConnectorByConID(conCurrentPower.ConID) == null)
                        ConnectorList.Add(conCurrentPower);
                    if (ConnectorList.FindConnectorByConID(conOptimizerId.ConID) == null)
                        ConnectorList.Add(conOptimizerId);
                    break;
                case SerializeVersion.V531:
                default:
                    // V531 and any newer or unlisted format restore both connector groups.
                    SetupOCPP_ConnectorID();
                    SetupHVE();
                    if (ConnectorList.FindConnectorByConID(conOcppServerEnabled.ConID) == null)
                        ConnectorList.Add(conOcppServerEnabled);
                    if (ConnectorList.FindConnectorByConID(conOcppStatus.ConID) == null)
                        ConnectorList.Add(conOcppStatus);
                    if (ConnectorList.FindConnectorByConID(conOcppChargingOnOff.ConID) == null)
                        ConnectorList.Add(conOcppChargingOnOff);
                    if (ConnectorList.FindConnectorByConID(conAuthorizeResponse.ConID) == null)
                        ConnectorList.Add(conAuthorizeResponse);
                    if (ConnectorList.FindConnectorByConID(conCurrentPower.ConID) == null)
                        ConnectorList.Add(conCurrentPower);
                    if (ConnectorList.FindConnectorByConID(conOptimizerId.ConID) == null)
                        ConnectorList.Add(conOptimizerId);
                    if (ConnectorList.FindConnectorByConID(conSoc.ConID) == null)
                        ConnectorList.Add(conSoc);
                    if (ConnectorList.FindConnectorByConID(conTargetSoc.ConID) == null)
                        ConnectorList.Add(conTargetSoc);
                    if (ConnectorList.FindConnectorByConID(conDepartureDays.ConID) == null)
                        ConnectorList.Add(conDepartureDays);
                    if (ConnectorList.FindConnectorByConID(conDepartureMinutes.ConID) == null)
                        ConnectorList.Add(conDepartureMinutes);
                    if (ConnectorList.FindConnectorByConID(conChargeAmount.ConID) == null)
                        ConnectorList.Add(conChargeAmount);
                    break;
            }
        }


            #region Serialize, DeSerialize
            public new void Serialize(SerializeMfc serializer, Stream stream)
            {
                // A single version byte comes before the base data; DeSerialize accepts only this
                // value.
                const byte version = 1;

                stream.WriteByte(version);

                base.Serialize(serializer, stream);
            }

            public new void DeSerialize(SerializeMfc serializer, Stream stream)
            {
                // ReadByte returns -1 at the end of the stream, which becomes 255 after the cast
                // and so is rejected as a wrong version.
                var version = (byte)stream.ReadByte();

                // Version 1 reads the base data and then reapplies the number type and limits of
                // conChargeAmount; any other byte throws NotSupportedException.
                if (version == 1)
                {
                    base.DeSerialize(serializer, stream);
                    conChargeAmount.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0, 2251799813685248, 0, true);
                }
                else
                    throw new NotSupportedException("Wrong serializing version: " + version);
            }
            #endregion


        }
    }
