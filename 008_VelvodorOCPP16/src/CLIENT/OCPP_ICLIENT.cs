/*
 * Implements the charge-point side of an OCPP 1.6 client that keeps one state record
 * (ConnectorHistoryICLIENT) per connector number in a dictionary. It changes those records in
 * response to central-station requests and local calls, and pushes each change to the matching
 * connector object through UpdateConnector. Local calls such as Authorize, StartTransaction,
 * StopTransaction and StatusNotification build requests and hand them to base-class helpers, which
 * keep them in pending lists until the matching response handler removes them. On each
 * TrySendEverySecond call whose UTC second of day is a multiple of MeterValueSampleInterval, meter
 * readings are queued, and pending ones are flushed once the server is registered. Settings and
 * running transactions are kept in two binary files of length-prefixed blocks under a "Data"
 * folder, named from UseServerHostPathID. The constructor loads settings first, then fixes the
 * history file path, then loads the histories.
 */
using Velvodor.OCPP16;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Velvodor.OCPP16.MessageBase;
using Velvodor.OCPP16.Message;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Velvodor.OCPP16.Enums;

namespace Velvodor.OCPP16.CLIENT
{
    /// <summary>
    /// Adds connector histories, extra configuration keys, meter sampling and file persistence on
    /// top of OCPP_ChargingPointClient; every central-station request handled here ends by pushing
    /// the changed history to its connector object.
    /// </summary>
    public class OCPP_ICLIENT : OCPP_ChargingPointClient, IDisposable
    {
#region Custom variables

        /// <summary>
        /// Only stored, persisted as a 4-byte block in the settings file and exposed through
        /// LogLevel and the "LogLevel" configuration key within this class.
        /// </summary>
        private int logLevel = 0; // LogLevel - Used to change logging
        /// <summary>
        /// Persisted as an 8-byte double block; setting it through the "UseLLEMMax" key raises
        /// OnConfigChanged, while the UseLlemMax property setter alone does not.
        /// </summary>
        private double llemMax = 0d; // Maximum power
        /// <summary>
        /// Persisted as the second byte of the settings file; only a change through the
        /// "UseLLEMMode" key raises OnConfigChanged.
        /// </summary>
        private byte llemMode = 0; // Dynamic loadmanagement - 0=do not use / 1=use global / 2=use local
        /// <summary>
        /// Stored as bit value 4 of the flags byte in the settings file.
        /// </summary>
        private bool usePlugAndChargeMode = false;
        /// <summary>
        /// Stored as bit value 1 of the flags byte in the settings file.
        /// </summary>
        private bool allowOfflineTxForUnknownId = false;
        /// <summary>
        /// Path of the ".cfg" file that holds the connector histories. It stays null until
        /// SetConfigFilePath runs, and LoadConnectorHistories returns early while it is empty.
        /// </summary>
        private string configFilePath;

        /// <summary>
        /// Keyed by the integer connector number. Entries are created lazily by
        /// GetConnectorHistory(Connector_Id) or by LoadConnectorHistories, and CloneSettings
        /// replaces the whole dictionary with another instance's, so both then share one object.
        /// </summary>
        private Dictionary<Int32, ConnectorHistoryICLIENT> connectorHistories = new Dictionary<Int32, ConnectorHistoryICLIENT>();
        /// <summary>
        /// Stored as bit value 2 of the flags byte. SaveMeterValues also reads it: while true,
        /// connector 0 is sampled even when no transaction is running on it.
        /// </summary>
        private bool useCentralStationTransactionManagement = true; // The central station is doing transaction management (is sending start/stop transaction) - so local stop is not allowed

        #endregion

        /// <summary>
        /// The order of steps matters. The key list is extended first so GetConfiguration reports
        /// these keys as writeable. LoadSettings can replace UseChargePointID or UseServerHostPath,
        /// which changes UseServerHostPathID and with it the settings file name, so it is repeated
        /// until a load reports no change. Only then is the history file path derived and the
        /// histories read.
        /// </summary>
        public OCPP_ICLIENT(OCPP_Manager manager, string serverHostPath, string chargePointID)
            : base(manager, serverHostPath, chargePointID)
        {
            // These keys are handled by SaveConfigValue and GetConfigValue of this class;
            // "LogLevel" and "UseServerHostPath" have no case in GetConfigValue here, so their
            // read goes to base.GetConfigValue.
            WriteableConfigKeys.AddRange(new string[] { "UseChargePointID", "AllowOfflineTxForUnknownId",
                "UseCentralStationTransactionManagement", "UsePlugAndChargeMode", "AnonymousIdTag",
                "UseLLEMMode", "UseLLEMMax", "UseClockalignedMetervalues", "LogLevel",
                "UseServerHostPath"});

            // Counts the loads that reported a changed ID. After 101 such loads the loop gives up
            // and keeps whatever the last load set.
            int tryed = 0;
            // LoadSettings returns true only when the file it read named a different charge point
            // ID or host path. Its next call then reads the file for the new name, which
            // SaveConfigValue keeps up to date when the ID is changed.
            while (LoadSettings())
            {
                tryed++;
                LogOCPP.Debug("Charging point has changed ID - attempt " + tryed.ToString() + ". Old ID=" + this.UseServerHostPathID);
                // With tryed starting at 0 and incremented before this test, the break happens on
                // the 101st load that reported a change.
                if (tryed > 100)
                {
                    LogOCPP.Debug("Loop tried " + tryed.ToString() + "x to replace config file name.");
                    break;
                }
            }
            // Must run after the loop because the history file name depends on the final
            // UseServerHostPathID.
            SetConfigFilePath();
            // Needs configFilePath from the previous line, otherwise it returns without loading
            // anything.
            LoadConnectorHistories();
        }

#region Custom properties

        public Int32 LogLevel { get { return logLevel; } set { logLevel = value; } }

        /// <summary>
        /// Setting this property directly does not raise OnConfigChanged; only SaveConfigValue
        /// does.
        /// </summary>
        public double UseLlemMax { get { return this.llemMax; } set { this.llemMax = value; } }

        public byte UseLlemMode { get { return this.llemMode; } set { this.llemMode = value; } }

        public bool UsePlugAndChargeMode
        {
            get { return usePlugAndChargeMode; }
            set { this.usePlugAndChargeMode = value; }
        }

        public bool AllowOfflineTxForUnknownId
        {
            get { return allowOfflineTxForUnknownId; }
            set { this.allowOfflineTxForUnknownId = value; }
        }
        #endregion

        #region Private & Abstract methods

        /// <summary>
        /// Replaces '/', '.' and ':' with '_' so the whole ID becomes one file name; an ID such as
        /// "a.b:1/x" gives "a_b_1_x.cfg" inside the relative "Data" folder, resolved against the
        /// current working directory.
        /// </summary>
        private void SetConfigFilePath()
        {
            // The value is cached in configFilePath, so after an ID change the history file only
            // moves once this method runs again, which SaveSettings(string) does.
            this.configFilePath = System.IO.Path.Combine("Data", this.UseServerHostPathID.Replace('/', '_').Replace('.', '_').Replace(':', '_') + ".cfg");
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

        #region Custom methods

        /// <summary>
        /// Uses the same character replacement as SetConfigFilePath but the ".ochs" extension, so
        /// the settings and history files of one ID lie side by side. Unlike configFilePath it is
        /// computed on every call, so it follows an ID change at once.
        /// </summary>
        private string GetSettingsFilePath()
        {
            return System.IO.Path.Combine("Data", this.UseServerHostPathID.Replace('/', '_').Replace('.', '_').Replace(':', '_') + ".ochs");
        }

        /// <summary>
        /// Pushes the stored history of the given connector to it, creating an empty history first
        /// when none exists for that number.
        /// </summary>
        public override void RefreshConnector(OCPP_ConnectorBase connector)
        {
            Connector_Id conId = Connector_Id.Parse(connector.ConnectorID);
            ConnectorHistoryICLIENT conHist = GetConnectorHistory(conId);
            UpdateConnector(connector, conHist);
        }

        /// <summary>
        /// Schickt das aktuelle Messwert-Update (aller Anschlüsse)
        /// </summary>
        public override void TrySendEverySecond()
        {
            // A zero interval turns periodic sampling off and also keeps the modulo below from
            // dividing by zero.
            if (MeterValueSampleInterval > 0)
            {
                DateTime requestTime = DateTime.UtcNow;
                // The cast drops the fraction of the second. At 10:00:30.4 UTC TotalSeconds is
                // 36030.4, which becomes 36030; with an interval of 15 the remainder is 0 and
                // sampling runs, while at 10:00:31 it does not.
                if (((uint) requestTime.TimeOfDay.TotalSeconds % this.MeterValueSampleInterval) == 0)
                {
                    // Trims the milliseconds so the sample carries a whole-second timestamp; that
                    // timestamp is also the key SaveRequest stores and RemoveRequest later
                    // matches.
                    requestTime = requestTime.AddMilliseconds(-requestTime.Millisecond);
                    if (this.Trace) LogOCPP.Debug(this.ChargePointID + " @" + requestTime.ToString("HH:mm:ss") + " Saving meter values due to MeterValueSampleInterval=" + this.MeterValueSampleInterval.ToString());

                    // Only connectors of type OCPP_ConnectorICLIENT are sampled; the as-cast
                    // yields null for any other type, which is skipped.
                    foreach (OCPP_ConnectorBase item in OCPP_Connectors)
                    {
                        OCPP_ConnectorICLIENT cci = item as OCPP_ConnectorICLIENT;
                        if (cci != null)
                        {
                            SaveMeterValues(cci, requestTime);
                        }
                    }

                    // While the server is not connected and registered, queued readings stay in
                    // _lastMeterRequests and go out on a later sampling tick.
                    if (this.ServerIsConnectedAndRegistered)
                    {
                        SendPendingRequests(_lastMeterRequests, false);
                    }
                }
            }
            // Runs on every call, whether or not a sample was taken.
            base.TrySendEverySecond();
        }

        /// <summary>
        /// Sends one reading straight away instead of queuing it through SaveRequest; nothing is
        /// sent when no value is present or the server is not registered, and the reading is then
        /// lost.
        /// </summary>
        public void SendMeterValues(OCPP_ConnectorICLIENT conClient)
        {
            Connector_Id conId = Connector_Id.Parse(conClient.ConnectorID);
            ConnectorHistoryICLIENT conHist = GetConnectorHistory(conId); // Gets the last state of the connector
            IRequest request = CreateMeterValuesRequest(conClient, conHist, DateTime.UtcNow);
            if (request != null && this.ServerIsConnectedAndRegistered)
            {
                SendToServer(request);
            }
        }

        public void SaveMeterValues(OCPP_ConnectorICLIENT conClient, DateTime requestTime)
        {
            Connector_Id conId = Connector_Id.Parse(conClient.ConnectorID);
            ConnectorHistoryICLIENT conHist = GetConnectorHistory(conId); // Gets the last state of the connector

            // A transaction counts as running only while a start time is set and no stop time is.
            // Authorize clears both times, and StopTransaction sets the stop time.
            bool isCharging = conHist.StartTimestamp.HasValue && !conHist.StopTimestamp.HasValue;
            // Skips the sample unless a transaction is running, except for connector 0 while
            // central-station transaction management is on. Connector 2 idle: skipped. Connector 0
            // idle with the flag true: saved. Connector 0 idle with the flag false: skipped.
            if (!isCharging && (!this.useCentralStationTransactionManagement || 0 != conClient.ConnectorID))
            {
                // Only a running transaction (or the central station connector) is saved
                return;
            }

            IRequest request = CreateMeterValuesRequest(conClient, conHist, requestTime);
            if (request != null)
            {
                // Keyed by connector number and request timestamp, the same pair
                // ProcessOnClient(MeterValuesResponse) uses to remove the entry.
                SaveRequest(conClient.ConnectorID, request, request.RequestTimestamp, _lastMeterRequests);
            }
        }

        /// <summary>
        /// Collects every reading that has a value into one MeterValue stamped requestTime.
        /// Connector 0 gets the station registers, totals and per-phase values; other connectors
        /// get a smaller set. Missing readings are simply left out, and when none is present null
        /// is returned and no request is made.
        /// </summary>
        private IRequest CreateMeterValuesRequest(OCPP_ConnectorICLIENT conClient, ConnectorHistoryICLIENT conHist, DateTime requestTime)
        {
            List<SampledValue> svs = new List<SampledValue>();
            // Amperes sent to vehicle (if ChargingTime is in effect) otherwise Zero sent to vehicle
            AddSampledValue(svs, conClient.CurrentOffered, 2, Velvodor.OCPP16.Enums.Measurands.CurrentOffered, UnitsOfMeasure.Amperes);
            // Uses the ulong overload, so the value is written as an integer without rounding and
            // with no unit.
            AddSampledValue(svs, conClient.Frequency, Velvodor.OCPP16.Enums.Measurands.Frequency, null);
            if (0 == conClient.ConnectorID)
            {
                AddSampledValue(svs, conClient.Status, Velvodor.OCPP16.Enums.Measurands.Status, null);
                // Energy indices 0 to 7 map in order to active export, active import, reactive
                // export and reactive import, each as register and then interval. Only active
                // values are in Wh; reactive values are in varh.
                AddSampledValue(svs, conClient.Energy[0], Velvodor.OCPP16.Enums.Measurands.EnergyActiveExportRegister, UnitsOfMeasure.Wh);
                AddSampledValue(svs, conClient.Energy[1], Velvodor.OCPP16.Enums.Measurands.EnergyActiveExportInterval, UnitsOfMeasure.Wh);
                AddSampledValue(svs, conClient.Energy[2], Velvodor.OCPP16.Enums.Measurands.EnergyActiveImportRegister, UnitsOfMeasure.Wh);
                AddSampledValue(svs, conClient.Energy[3], Velvodor.OCPP16.Enums.Measurands.EnergyActiveImportInterval, UnitsOfMeasure.Wh);
                AddSampledValue(svs, conClient.Energy[4], Velvodor.OCPP16.Enums.Measurands.EnergyReactiveExportRegister, UnitsOfMeasure.varh);
                AddSampledValue(svs, conClient.Energy[5], Velvodor.OCPP16.Enums.Measurands.EnergyReactiveExportInterval, UnitsOfMeasure.varh);
                AddSampledValue(svs, conClient.Energy[6], Velvodor.OCPP16.Enums.Measurands.EnergyReactiveImportRegister, UnitsOfMeasure.varh);
                AddSampledValue(svs, conClient.Energy[7], Velvodor.OCPP16.Enums.Measurands.EnergyReactiveImportInterval, UnitsOfMeasure.varh);

                // Phase index 0 adds no phase to the value, which marks these sums of phases 1 to
                // 3 as totals. If the array elements are nullable, one missing phase makes the sum
                // null and the total is omitted.
                AddSampledValue(svs, 0, conClient.PowerActiveImportKW[1] + conClient.PowerActiveImportKW[2] + conClient.PowerActiveImportKW[3], 3, Velvodor.OCPP16.Enums.Measurands.PowerActiveImport, UnitsOfMeasure.kW);
                AddSampledValue(svs, 0, conClient.PowerActiveExportKW[1] + conClient.PowerActiveExportKW[2] + conClient.PowerActiveExportKW[3], 3, Velvodor.OCPP16.Enums.Measurands.PowerActiveExport, UnitsOfMeasure.kW);
                AddSampledValue(svs, 0, conClient.PowerReactiveImportKW[1] + conClient.PowerReactiveImportKW[2] + conClient.PowerReactiveImportKW[3], 3, Velvodor.OCPP16.Enums.Measurands.PowerReactiveImport, UnitsOfMeasure.kvar);
                AddSampledValue(svs, 0, conClient.PowerReactiveExportKW[1] + conClient.PowerReactiveExportKW[2] + conClient.PowerReactiveExportKW[3], 3, Velvodor.OCPP16.Enums.Measurands.PowerReactiveExport, UnitsOfMeasure.kvar);
                // Runs j from 1 to 6, with index 0 already covered by the totals above. Power and
                // power factor use phases 1 to 3, currents 1 to 4 (4 being neutral), and voltage 1
                // to 6 (4 to 6 line to line). The arrays therefore need at least 4, 5 and 7
                // elements.
                for (int j = 1; j < 7; j++)
                {
                    if (j < 4)
                    {
                        AddSampledValue(svs, j, conClient.PowerActiveImportKW[j], 3, Velvodor.OCPP16.Enums.Measurands.PowerActiveImport, UnitsOfMeasure.kW);
                        AddSampledValue(svs, j, conClient.PowerActiveExportKW[j], 3, Velvodor.OCPP16.Enums.Measurands.PowerActiveExport, UnitsOfMeasure.kW);
                        AddSampledValue(svs, j, conClient.PowerReactiveImportKW[j], 3, Velvodor.OCPP16.Enums.Measurands.PowerReactiveImport, UnitsOfMeasure.kvar);
                        AddSampledValue(svs, j, conClient.PowerReactiveExportKW[j], 3, Velvodor.OCPP16.Enums.Measurands.PowerReactiveExport, UnitsOfMeasure.kvar);
                        // Power factor is rounded to three decimals and tagged with the Percent
                        // unit.
                        AddSampledValue(svs, j, conClient.PowerFactor[j], 3, Velvodor.OCPP16.Enums.Measurands.PowerFactor, UnitsOfMeasure.Percent);
                    }
                    if (j < 5)
                    {
                        AddSampledValue(svs, j, conClient.CurrentExport[j], 2, Velvodor.OCPP16.Enums.Measurands.CurrentExport, UnitsOfMeasure.Amperes);
                        AddSampledValue(svs, j, conClient.CurrentImport[j], 2, Velvodor.OCPP16.Enums.Measurands.CurrentImport, UnitsOfMeasure.Amperes);
                    }
                    AddVoltageSampledValue(svs, j, conClient.Voltage[j], 2, Velvodor.OCPP16.Enums.Measurands.Voltage, UnitsOfMeasure.Voltage);
                }
            }
            else
            {
                // Device Specific Measurands:
                AddSampledValue(svs, conClient.SOC, Velvodor.OCPP16.Enums.Measurands.SoC, UnitsOfMeasure.Percent);
                // Non-zero connectors report only the active import register from the Energy
                // array.
                AddSampledValue(svs, conClient.Energy[2], Velvodor.OCPP16.Enums.Measurands.EnergyActiveImportRegister, UnitsOfMeasure.Wh);
                // Starts at j = 0, so element 0 of each array is sent without a phase, next to the
                // per-phase values 1 to 3, 1 to 4 or 1 to 6 that the same bounds allow.
                for (int j = 0; j < 7; j++)
                {
                    if (j < 4)
                    {
                        AddSampledValue(svs, j, conClient.PowerActiveImportKW[j], 3, Velvodor.OCPP16.Enums.Measurands.PowerActiveImport, UnitsOfMeasure.kW);
                        AddSampledValue(svs, j, conClient.PowerReactiveImportKW[j], 3, Velvodor.OCPP16.Enums.Measurands.PowerReactiveImport, UnitsOfMeasure.kvar);
                    }
                    if (j < 5)
                    {
                        AddSampledValue(svs, j, conClient.CurrentImport[j], 2, Velvodor.OCPP16.Enums.Measurands.CurrentImport, UnitsOfMeasure.Amperes);
                    }
                    AddVoltageSampledValue(svs, j, conClient.Voltage[j], 2, Velvodor.OCPP16.Enums.Measurands.Voltage, UnitsOfMeasure.Voltage);
                }
            }

            if (svs.Count > 0)
            {
                Transaction_Id? transId = null;
                // Attaches the transaction id only when the history holds one, so readings taken
                // outside a transaction go out without it.
                if (!conHist.StartTransId.IsNullOrEmpty)
                {
                    transId = conHist.StartTransId;
                }
                return new MeterValuesRequest(Connector_Id.Parse(conClient.ConnectorID), transId, new MeterValue[] { new MeterValue(requestTime, svs) });
            }
            return null;
        }

        /// <summary>
        /// Writes an integer reading with the invariant culture; every sample from this class is
        /// tagged SamplePeriodic and Outlet.
        /// </summary>
        private static void AddSampledValue(List<SampledValue> svs, ulong? value, Measurands measurand, UnitsOfMeasure? uom)
        {
            if (value.HasValue)
            {
                svs.Add(new SampledValue(value.Value.ToString(CultureInfo.InvariantCulture), ReadingContexts.SamplePeriodic, measurand: measurand, location: Locations.Outlet, unit: uom));
            }
        }

        /// <summary>
        /// Math.Round with its default midpoint rule rounds to even, so 2.125 with two decimals
        /// gives "2.12". The invariant culture keeps a dot as decimal separator, and 16.0 is
        /// written as "16".
        /// </summary>
        private static void AddSampledValue(List<SampledValue> svs, double? value, int decimals, Measurands measurand, UnitsOfMeasure uom)
        {
            if (value.HasValue)
            {
                svs.Add(new SampledValue(Math.Round(value.Value, decimals).ToString(CultureInfo.InvariantCulture), ReadingContexts.SamplePeriodic, measurand: measurand, location: Locations.Outlet, unit: uom));
            }
        }

        /// <summary>
        /// Maps n to a phase: 1 to 3 give L1 to L3 and 4 gives N. For 0 or any other number the
        /// phase stays null, which marks a total or unphased value.
        /// </summary>
        private static void AddSampledValue(List<SampledValue> svs, int n, double? value, int decimals, Measurands measurand, UnitsOfMeasure uom)
        {
            if (value.HasValue)
            {
                Phases? p = null;
                if (n > 0)
                {
                    switch (n)
                    {
                        case 1:
                            p = Phases.L1;
                            break;
                        case 2:
                            p = Phases.L2;
                            break;
                        case 3:
                            p = Phases.L3;
                            break;
                        case 4:
                            p = Phases.N;
                            break;
                        default:
                            break;
                    }
                }
                svs.Add(new SampledValue(Math.Round(value.Value, decimals).ToString(CultureInfo.InvariantCulture), ReadingContexts.SamplePeriodic, measurand: measurand, phase: p, location: Locations.Outlet, unit: uom));
            }
        }

        /// <summary>
        /// Voltage uses its own mapping: 1 to 3 are line-to-neutral (L1_N to L3_N) and 4 to 6 are
        /// line-to-line (L1_L2, L2_L3, L3_L1). Any other n gives no phase.
        /// </summary>
        private static void AddVoltageSampledValue(List<SampledValue> svs, int n, double? value, int decimals, Measurands measurand, UnitsOfMeasure uom)
        {
            if (value.HasValue)
            {
                Phases? p = null;
                if (n > 0)
                {
                    switch (n)
                    {
                        case 1:
                            p = Phases.L1_N;
                            break;
                        case 2:
                            p = Phases.L2_N;
                            break;
                        case 3:
                            p = Phases.L3_N;
                            break;
                        case 4:
                            p = Phases.L1_L2;
                            break;
                        case 5:
                            p = Phases.L2_L3;
                            break;
                        case 6:
                            p = Phases.L3_L1;
                            break;
                        default:
                            break;
                    }
                }
                svs.Add(new SampledValue(Math.Round(value.Value, decimals).ToString(CultureInfo.InvariantCulture), ReadingContexts.SamplePeriodic, measurand: measurand, phase: p, location: Locations.Outlet, unit: uom));
            }
        }
        
        #endregion

        #region Overrideable (private) methods
        /// <summary>
        /// Removes the pending entry by the connector id and request timestamp that SaveMeterValues
        /// used as key when queuing it.
        /// </summary>
        protected override void ProcessOnClient(MeterValuesResponse response, ref bool sendForward)
        {
            // Response from central station to the above sent meter-values (with this.SaveMeterValues)
            RemoveRequest(response.Request.ConnectorId.Value, response.Request.RequestTimestamp, _lastMeterRequests);
        }

        #region Overrideable methods Kiosk-Request

        /// <summary>
        /// The integer status is cast straight to ChargePointStatus without a range check. The
        /// error code is always NoError, and the request is kept per connector in
        /// _lastStatusRequests until its response arrives.
        /// </summary>
        public virtual void StatusNotification(int connectorId, int status)
        {
            // Sends a status-info to central station
            var req = new StatusNotificationRequest(Connector_Id.Parse(connectorId), (ChargePointStatus)status, ChargePointErrorCodes.NoError, null, null, null, null);
            SendAndSaveRequest(connectorId, req, _lastStatusRequests); // _lastStatusRequests ist in Velvodor.OCPP16.OCPP_ChargingPointClient definiert
        }

        /// <summary>
        /// Removes the pending status entry by connector id alone, without a timestamp, unlike
        /// meter values.
        /// </summary>
        protected override void ProcessOnClient(StatusNotificationResponse response, ref bool sendForward)
        {
            //Response from central station... on our notification-request.
            RemoveRequest(response.Request.ConnectorId.Value, _lastStatusRequests); // _lastStatusRequests ist in Velvodor.OCPP16.OCPP_ChargingPointClient.Processing definiert
        }
        #endregion

        /// <summary>
        /// Connector 0 applies the change to every history already in the dictionary; connectors
        /// that never had one are not created here. A charging connector is flagged for remote stop
        /// and unlock. The flags are only stored in the history and handed to the connector object,
        /// which acts on them. The answer is always Accepted.
        /// </summary>
        protected override ChangeAvailabilityResponse ProcessOnClient(ChangeAvailabilityRequest request, ref bool sendForward)
        {
            // With ChangeAvailabilityRequest.Type = Operative - the Charge Point has to be available
            // With ChangeAvailabilityRequest.Type = Inoperative - the Charge Point has not to be available
            bool available = (request.Type == AvailabilityTypes.Operative);
            if (request.ConnectorId.Value == 0 /* all */)
            {
                foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
                {
                    if (item != null)
                    {
                        // Update the available feature
                        item.Available = available;

                        // Stop transactions if in effect
                        if (item.IsCharging)
                        {
                            item.SendRemoteStart = false;
                            item.SendRemoteStop = true;
                            item.UnlockConnector = true;
                        }

                        // Update the machine
                        UpdateConnector(item);
                    }
                }
            }
            else
            {
                // Creates an empty history when this connector has none yet, so a single-connector
                // request never meets a null.
                ConnectorHistoryICLIENT connectorHistoryIc = GetConnectorHistory(request.ConnectorId);
                // Stop transactions if in effect
                if (connectorHistoryIc.IsCharging)
                {
                    connectorHistoryIc.SendRemoteStart = false;
                    connectorHistoryIc.SendRemoteStop = true;
                    connectorHistoryIc.UnlockConnector = true;
                }
                // Update the available feature
                connectorHistoryIc.Available = available;

                // Update the machine
                UpdateConnector(connectorHistoryIc);
            }
            return new ChangeAvailabilityResponse(request, AvailabilityStatus.Accepted);
        }

        /// <summary>
        /// Unknown keys and values that fail to parse both end as NotSupported, because
        /// SaveConfigValue returns false in both cases.
        /// </summary>
        protected override ChangeConfigurationResponse ProcessOnClient(ChangeConfigurationRequest request, ref bool sendForward)
        {
            bool isOk = SaveConfigValue(request.Key, request.Value);
            return new ChangeConfigurationResponse(request, isOk ? ConfigurationStatus.Accepted : ConfigurationStatus.NotSupported);
        }
        /// <summary>
        /// Accepts without clearing anything.
        /// </summary>
        protected override ClearCacheResponse ProcessOnClient(ClearCacheRequest request, ref bool sendForward)
        {
            LogOCPP.Debug(this.ChargePointID + ", CCSupport. Waiting for clear-cache and do no thing!");
            return new ClearCacheResponse(request, ClearCacheStatus.Accepted);
        }
        /// <summary>
        /// Blocks until the upload or copy finishes, so the response is only built after TopLogFile
        /// has returned.
        /// </summary>
        protected override GetDiagnosticsResponse ProcessOnClient(GetDiagnosticsRequest request, ref bool sendForward)
        {
            LogOCPP.Debug(this.ChargePointID + ", DiagSupport. Waiting for get-diagnostics and do no thing!");
            var asyncTask = TopLogFile(request.Location);
            // On success the response carries the fixed text "LogTopFileAccepted"; otherwise it
            // carries Result.Server().
            if (asyncTask.ConfigureAwait(false).GetAwaiter().GetResult())
            {
                return new GetDiagnosticsResponse(request, @"LogTopFileAccepted");
            }
            return new GetDiagnosticsResponse(request, Result.Server());
        }

        /// <summary>
        /// Sends the current log file to location. A location starting with "http" (which also
        /// covers "https") gets a multipart POST with the field "cpmlogfile" and the file's own
        /// name; anything else is taken as a folder path and the file is copied into it. Any
        /// exception, including a null location, a missing file or a network error, is logged and
        /// gives false.
        /// </summary>
        private static async Task<bool> TopLogFile(string location)
        {
            try
            {
                string FilePath = LogOCPP.GetFileName();
                if (location.StartsWith("http"))
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        using (FileStream fs = File.OpenRead(FilePath))
                        {
                            MultipartFormDataContent form1 = new MultipartFormDataContent();
                            form1.Add(new StreamContent(fs), "cpmlogfile", Path.GetFileName(FilePath));
                            // A reply with a non-success status falls through to the log line
                            // below and then to the final false.
                            HttpResponseMessage response = await httpClient.PostAsync(location, form1);
                            if (response.IsSuccessStatusCode)
                            {
                                LogOCPP.Debug("The diagnostics were sent to the server successfully.");
                                return true;
                            }
                            LogOCPP.Debug($"The diagnostics were not sent to the server: {response.StatusCode} {response.ReasonPhrase}");
                        }
                    }
                }
                else // LocalFolder or IP-Address
                {
                    var fi = new FileInfo(FilePath);
                    // Overwrites a file of the same name in the target folder.
                    File.Copy(FilePath, Path.Combine(location, fi.Name), true);
                    LogOCPP.Debug("The diagnostics were sent to the server successfully.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc("TopLogFile:", ex);
            }
            return false;
        }

        /// <summary>
        /// With no connector or connector 0, every known idle history gets the tag and a
        /// remote-start flag, and the answer is Accepted if at least one did; an empty dictionary
        /// gives Rejected. A single connector is Rejected only while it is already charging. The
        /// tag is not authorized here.
        /// </summary>
        protected override RemoteStartTransactionResponse ProcessOnClient(RemoteStartTransactionRequest request, ref bool sendForward)
        {
            bool isOk = false;

            // The first part tests whether a connector id was sent at all; the second reads the
            // number inside the Connector_Id.
            if (!request.ConnectorId.HasValue || (0 == request.ConnectorId.Value.Value))
            {
                LogOCPP.Debug(this.ChargePointID + ", all connectors:");
                // Start all connectors
                foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
                {
                    if (item != null && (!item.IsCharging))
                    {
                        item.ActiveIdToken = request.IdTag;
                        item.SendRemoteStart = true;
                        item.SendRemoteStop = false;
                        // Update
                        UpdateConnector(item);
                        isOk = true;
                    }
                }
            }
            else
            {
                LogOCPP.Debug(this.ChargePointID + ", for connector: " + request.ConnectorId.ToString());
                // Start only 1 connector
                ConnectorHistoryICLIENT connectorHistoryIc = GetConnectorHistory(request.ConnectorId.Value);
                if (!connectorHistoryIc.IsCharging)
                {
                    connectorHistoryIc.ActiveIdToken = request.IdTag;
                    connectorHistoryIc.SendRemoteStart = true;
                    connectorHistoryIc.SendRemoteStop = false;
                    UpdateConnector(connectorHistoryIc);
                    isOk = true;
                }
            }
            return new RemoteStartTransactionResponse(request, isOk ? RemoteStartStopStatus.Accepted : RemoteStartStopStatus.Rejected);
        }

        /// <summary>
        /// Looks for the first history whose stored transaction id equals the requested one, flags
        /// it for remote stop and pushes it. Without a match the answer is Rejected.
        /// </summary>
        protected override RemoteStopTransactionResponse ProcessOnClient(RemoteStopTransactionRequest request, ref bool sendForward)
        {
            bool isOk = false;

            foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
            {
                if (item != null)
                {
                    if (!item.StartTransId.IsNullOrEmpty)
                    {
                        if (item.StartTransId.Value == request.TransactionId.Value)
                        {
                            item.SendRemoteStop = true;
                            item.SendRemoteStart = false;
                            UpdateConnector(item);
                            isOk = true;
                            break;
                        }
                    }
                }
            }
            LogOCPP.Debug(this.ChargePointID + ", TXId=" + request.TransactionId.ToString() + (isOk ? ": Matching tx_id found!" : " : Matching tx_id not found!"));
            return new RemoteStopTransactionResponse(request, isOk ? RemoteStartStopStatus.Accepted : RemoteStartStopStatus.Rejected);
        }

        /// <summary>
        /// Only charging connectors are stopped, unlocked and given the reset kind (2 for Hard, 1
        /// for Soft); idle connectors get no reset value. The answer is always Accepted, and
        /// ReconnectRequest is raised in both cases.
        /// </summary>
        protected override ResetResponse ProcessOnClient(ResetRequest request, ref bool sendForward)
        {
            LogOCPP.Debug(this.ChargePointID + ", ResetRequest=" + request.Type.ToString());
            //Hard, Soft
            Int32 reset = request.Type == ResetTypes.Hard ? 2 : 1;

            // All charging connectors has to go down
            foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
            {
                if (item != null && item.IsCharging)
                {
                    item.SendRemoteStart = false;
                    item.SendRemoteStop = true;
                    item.UnlockConnector = true;
                    item.Reset = reset;
                    UpdateConnector(item);
                }
            }
            ReconnectRequest = true;
            return new ResetResponse(request, ResetStatus.Accepted);
        }
        /// <summary>
        /// The requested message is only stored in the history and handed to the connector object;
        /// this method itself sends nothing.
        /// </summary>
        protected override TriggerMessageResponse ProcessOnClient(TriggerMessageRequest request, ref bool sendForward)
        {
            LogOCPP.Debug(this.ChargePointID + ", RequestedMessage=" + request.RequestedMessage.ToString());
            // "DiagnosticsStatusNotification" and "FirmwareStatusNotification" are not supported
            if (request.RequestedMessage == MessageTriggers.DiagnosticsStatusNotification || request.RequestedMessage == MessageTriggers.FirmwareStatusNotification)
            {
                return new TriggerMessageResponse(request, TriggerMessageStatus.NotImplemented);
            }

            // A connector id above 0 targets one history, created if needed; a missing id or 0
            // targets every history in the dictionary. With no histories at all the answer is
            // still Accepted.
            if (request.ConnectorId.HasValue && request.ConnectorId.Value.Value > 0)
            {
                // Send immediately the desired message
                ConnectorHistoryICLIENT connectorHistoryIc;
                connectorHistoryIc = GetConnectorHistory(request.ConnectorId.Value);
                connectorHistoryIc.RequestedMessage = request.RequestedMessage;
                UpdateConnector(connectorHistoryIc);
            }
            else
            {
                foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
                {
                    item.RequestedMessage = request.RequestedMessage;
                    UpdateConnector(item);
                }
            }

            return new TriggerMessageResponse(request, TriggerMessageStatus.Accepted);
        }
        /// <summary>
        /// Connector 0 flags every known history for unlock, and any other id flags one history,
        /// created if missing. The answer is always Unlocked, whatever the connector object later
        /// does.
        /// </summary>
        protected override UnlockConnectorResponse ProcessOnClient(UnlockConnectorRequest request, ref bool sendForward)
        {
            if (request.ConnectorId.Value == 0 /* all */)
            {
                LogOCPP.Debug(this.ChargePointID + ", Unlock all connectors");
                foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
                {
                    if (item != null)
                    {
                        item.UnlockConnector = true;
                        UpdateConnector(item);
                    }
                }
            }
            else
            {
                LogOCPP.Debug(this.ChargePointID + ", for connector: " + request.ConnectorId.ToString());
                ConnectorHistoryICLIENT connectorHistoryIc = GetConnectorHistory(request.ConnectorId);
                connectorHistoryIc.UnlockConnector = true;
                UpdateConnector(connectorHistoryIc);
            }
            return new UnlockConnectorResponse(request, UnlockStatus.Unlocked);
        }
        /// <summary>
        /// Each requested key is reported as writeable (readonly false), as readonly, or listed as
        /// unknown. Only a request with no keys returns the full list; a request whose keys are all
        /// unknown returns just the unknown list. Any exception, such as a null key list, ends in a
        /// Failed response with the exception message.
        /// </summary>
        protected override GetConfigurationResponse ProcessOnClient(GetConfigurationRequest request, ref bool sendForward)
        {
            try
            {
                List<ConfigurationKey> cKeys = new List<ConfigurationKey>();
                List<string> uKeys = new List<string>();

                foreach (string key in request.Keys)
                {
                    if (this.WriteableConfigKeys.Contains(key))
                    {
                        cKeys.Add(new ConfigurationKey(key, false, this.GetConfigValue(key)));
                    }
                    else if (this.ReadonlyConfigKeys.Contains(key))
                    {
                        cKeys.Add(new ConfigurationKey(key, true, this.GetConfigValue(key)));
                    }
                    else
                    {
                        uKeys.Add(key);
                    }
                }
                if (uKeys.Count == 0 && cKeys.Count == 0)
                {
                    foreach (string key in WriteableConfigKeys)
                    {
                        cKeys.Add(new ConfigurationKey(key, false, this.GetConfigValue(key)));
                    }
                    foreach (string key in ReadonlyConfigKeys)
                    {
                        cKeys.Add(new ConfigurationKey(key, true, this.GetConfigValue(key)));
                    }
                }
                return new GetConfigurationResponse(request, cKeys, uKeys);
            }
            catch (Exception ex)
            {
                return GetConfigurationResponse.Failed(request, ex.Message);
            }
        }
        #endregion

        #region Overrideable methods Authorization

        /// <summary>
        /// Creates an empty history when the connector has none, then returns the text form of its
        /// current token.
        /// </summary>
        public virtual string GetAuthorizedIdTag(int connectorId)
        {
            // Get Authorized-Id's content
            Connector_Id conId = Connector_Id.Parse(connectorId);
            return GetConnectorHistory(conId).ActiveIdToken.ToString();
        }
        public virtual void ResetAuthorizedIdTag(int connectorId)
        {
            //Reset Authorized-Id
            Connector_Id conId = Connector_Id.Parse(connectorId);
            ConnectorHistoryICLIENT connectorHistory = GetConnectorHistory(conId);
            // Clears the token and sets the status to Unknown for this connector.
            connectorHistory.ActiveIdToken = new IdToken();
            connectorHistory.IdTagInfo = new IdTagInfo(AuthorizationStatus.Unknown);
        }

        public virtual bool GetAvailable(int connectorId)
        {
            // Available set
            Connector_Id conId = Connector_Id.Parse(connectorId);
            return GetConnectorHistory(conId).Available;
        }

        /// <summary>
        /// Clearing both timestamps first means the connector no longer counts as running for
        /// SaveMeterValues, even when the tag later fails to parse. A null or empty tag is replaced
        /// by AnonymousIdTag. A local call accepts at once. A remote call only sends an
        /// AuthorizeRequest while registered, and the answer is applied in
        /// ProcessOnClient(AuthorizeResponse) by matching the token.
        /// </summary>
        public virtual void Authorize(int connectorId, string idTag, bool local)
        {
            Connector_Id conId = Connector_Id.Parse(connectorId);
            ConnectorHistoryICLIENT connectorHistory = GetConnectorHistory(conId);

            // Cancel any active meter-transaction
            connectorHistory.StartTimestamp = null;
            connectorHistory.StopTimestamp = null;
            connectorHistory.TransactionChanged = true;

            if (String.IsNullOrEmpty(idTag))
            {
                idTag = AnonymousIdTag;
            }

            //Verify, parse idTag
            IdToken id;
            if (IdToken.TryParse(idTag, out id))
            {
                connectorHistory.ActiveIdToken = id;

                if (local /* locally or else, if remote, central station will ask for verification, overridable*/)
                {
                    connectorHistory.IdTagInfo = new IdTagInfo(AuthorizationStatus.Accepted);
                    connectorHistory.IdTagAuthorized = true;
                }
                else
                {
                    // When the server is not registered nothing is sent, and the authorization
                    // state is left as it was.
                    if (ServerIsConnectedAndRegistered)
                    {
                        SendToServer(new AuthorizeRequest(id));
                    }
                }
            }
        }

        /// <summary>
        /// A response without its request link is logged and ignored. Every history holding the
        /// same token gets the result, so two connectors using one tag are both updated.
        /// IdTagAuthorized becomes true only for Accepted.
        /// </summary>
        protected override void ProcessOnClient(AuthorizeResponse response, ref bool sendForward)
        {
            if (this.Trace) LogOCPP.Debug("ProcessOnClient(AuthorizeResponse)");
            if (response.Request == null)
            {
                LogOCPP.Debug("Number of ConnectorHistoryICLIENT elements: " + connectorHistories.Values.Count.ToString() + ". response.Request is null (ignored!)");
                return;
            }
            if (this.Trace) LogOCPP.Debug("Number of ConnectorHistoryICLIENT elements: " + connectorHistories.Values.Count.ToString() + ", ResponseRequestIdTag=" + response.Request.IdTag.ToString());
            foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
            {
                if (item != null)
                {
                    if (!item.ActiveIdToken.IsNullOrEmpty && item.ActiveIdToken == response.Request.IdTag)
                    {
                        if (this.Trace) LogOCPP.Debug("Found matching IdToken/ConnectorID: " + item.ConnectorId.ToString());
                        item.IdTagInfo = response.IdTagInfo;
                        item.IdTagAuthorized = (item.IdTagInfo.Status == AuthorizationStatus.Accepted);
                        UpdateConnector(item);
                    }
                }
            }
        }
        #endregion

        #region Overrideable methods for Transaction start

        /// <summary>
        /// Marks the start with the current UTC time and meter reading and a transaction id of 0,
        /// which stands until the StartTransactionResponse brings the real one. The request is sent
        /// and kept in _lastStartTransRequests, and the histories are written to disk so a running
        /// transaction is restored after a restart.
        /// </summary>
        public virtual void StartTransaction(int connectorId, ulong meterValue)
        {
            Connector_Id conId = Connector_Id.Parse(connectorId);
            ConnectorHistoryICLIENT connectorHistory = GetConnectorHistory(conId);

            connectorHistory.StartTimestamp = DateTime.UtcNow;
            connectorHistory.StartMeter = meterValue;
            connectorHistory.StartTransId = new Transaction_Id(0);
            connectorHistory.TransactionChanged = true;

            //Trigger StartTransactionRequest to central station
            var req = new StartTransactionRequest(conId, connectorHistory.ActiveIdToken, connectorHistory.StartTimestamp.Value, connectorHistory.StartMeter.Value);

            //StartTransactionRequest
            SendAndSaveRequest(connectorId, req, _lastStartTransRequests); // _lastStartTransRequests ist in Velvodor.OCPP16.OCPP_ChargingPointClient definiert

            SaveConnectorHistories();
        }

        /// <summary>
        /// The pending start is removed whatever the status is. Only an Accepted status stores the
        /// token, the tag info and the real transaction id, and saves the histories again.
        /// </summary>
        protected override void ProcessOnClient(StartTransactionResponse response, ref bool sendForward)
        {
            RemoveRequest(response.Request.ConnectorId.Value, _lastStartTransRequests);
            ConnectorHistoryICLIENT connectorHistoryIc = GetConnectorHistory(response.Request.ConnectorId);
            if (response.IdTagInfo.Status == AuthorizationStatus.Accepted)
            {
                connectorHistoryIc.ActiveIdToken = response.Request.IdTag;
                connectorHistoryIc.IdTagInfo = response.IdTagInfo;
                connectorHistoryIc.StartTransId = response.TransactionId;
                connectorHistoryIc.StopTimestamp = null;
                connectorHistoryIc.StopMeter = null;
                connectorHistoryIc.TransactionChanged = true;
                UpdateConnector(connectorHistoryIc);
                SaveConnectorHistories();
            }
        }

        #endregion

        #region Overrideable methods for Transaction stop

        /// <summary>
        /// Does nothing unless the history counts as charging. Seconds is the truncated duration: a
        /// start at 10:00:00 and a stop at 10:05:30.7 give 330. The stop request uses reason Local
        /// and is kept under the connector and its timestamp until answered.
        /// </summary>
        public virtual void StopTransaction(int connectorId, ulong meterValue)
        {
            Connector_Id conId = Connector_Id.Parse(connectorId);
            ConnectorHistoryICLIENT connectorHistory = GetConnectorHistory(conId);

            // the reading is ready - send it to central station
            if (connectorHistory.IsCharging)
            {
                connectorHistory.StopTimestamp = DateTime.UtcNow;
                connectorHistory.StopMeter = meterValue;
                connectorHistory.Seconds = (Int32)(connectorHistory.StopTimestamp.Value - connectorHistory.StartTimestamp.Value).TotalSeconds;
                connectorHistory.TransactionChanged = true;

                //Trigger StopTransactionRequest (to central station)
                var req = new StopTransactionRequest(connectorHistory.StartTransId,
                    connectorHistory.StopTimestamp.Value,
                    connectorHistory.StopMeter.Value,
                    connectorHistory.ActiveIdToken,
                    Reasons.Local,
                    null);

                //StopTransactionRequest
                SendAndSaveRequest(connectorId, req, req.Timestamp, _lastStopTransRequests); // _lastStopTransRequests ist in Velvodor.OCPP16.OCPP_ChargingPointClient definiert

                UpdateConnector(connectorHistory);
                SaveConnectorHistories();
            }
        }

        /// <summary>
        /// Finds the connector by the stopped transaction id, then removes the pending stop by that
        /// connector and the request timestamp used when it was saved.
        /// </summary>
        protected override void ProcessOnClient(StopTransactionResponse response, ref bool sendForward)
        {
            // The central station has OK'ed the transaction stop - set it free
            ConnectorHistoryICLIENT connectorHistoryIc = GetConnectorHistory(response.Request.TransactionId);
            // removie the last set last-transaction-id.
            RemoveRequest(connectorHistoryIc.ConnectorId, response.Request.Timestamp, _lastStopTransRequests);
        }

        #endregion

        #region private virtual methods

        /// <summary>
        /// The base class gets the key first; only keys it does not accept are tried here. Flag
        /// keys parse a byte, so "1" gives true and "0" false, while "true" throws, is caught and
        /// gives NotSupported. Every accepted change, including those taken by the base class,
        /// rewrites the settings file at the end.
        /// </summary>
        protected override bool SaveConfigValue(string dataKey, string dataValue)
        {
            bool isOk = base.SaveConfigValue(dataKey, dataValue);
            if (!isOk)
            {
                bool change = false;
                string clean = String.Empty;
                try
                {
                    isOk = true;
                    switch (dataKey)
                    {
                        // Before the ID changes, the settings path under the old ID is remembered
                        // in clean. The new values are then also written there, so a later start
                        // that still uses the old ID finds the new one and the constructor loop
                        // switches files.
                        case "UseChargePointID":
                            if (!dataValue.Equals(this.UseChargePointID))
                            {
                                clean = GetSettingsFilePath();
                                this.UseChargePointID = dataValue;
                                change = true;
                            }
                            break;
                        case "AllowOfflineTxForUnknownId":
                            AllowOfflineTxForUnknownId = Byte.Parse(dataValue, CultureInfo.InvariantCulture) > 0;
                            break;
                        case "UseCentralStationTransactionManagement":
                            this.useCentralStationTransactionManagement = Byte.Parse(dataValue, CultureInfo.InvariantCulture) > 0;
                            break;
                        case "UsePlugAndChargeMode":
                            this.UsePlugAndChargeMode = Byte.Parse(dataValue, CultureInfo.InvariantCulture) > 0;
                            break;
                        case "AnonymousIdTag":
                            AnonymousIdTag = dataValue;
                            break;
                        case "UseLLEMMode":
                            UseLlemMode = Byte.Parse(dataValue, CultureInfo.InvariantCulture);
                            OnConfigChanged(EventArgs.Empty);
                            break;
                        case "LogLevel":
                            LogLevel = Int32.Parse(dataValue, CultureInfo.InvariantCulture);
                            break;
                        // Handled like "UseChargePointID": both values feed UseServerHostPathID
                        // and so the file names.
                        case "UseServerHostPath":
                            if (!dataValue.Equals(this.UseServerHostPath))
                            {
                                clean = GetSettingsFilePath();
                                UseServerHostPath = dataValue;
                                change = true;
                            }
                            break;
                        case "UseLLEMMax":
                            UseLlemMax = Double.Parse(dataValue, CultureInfo.InvariantCulture);
                            OnConfigChanged(EventArgs.Empty);
                            break;
                        case "UseClockalignedMetervalues":
                            this.UseClockalignedMetervalues = Int32.Parse(dataValue, CultureInfo.InvariantCulture) > 0;
                            break;
                        default:
                            isOk = false;
                            break;
                    }

                    // Logs the outcome of every key handled here, whether found or not.
                    if (this.Trace || this._traceConfiguration)
                    {
                        LogOCPP.Debug(this.ChargePointID + " Trace SaveChargingPointConfigData " + (isOk ? "OK" : "not found") + ", Key=" + dataKey + ", Value=" + dataValue);
                    }
                    // Writes to the old file first; SaveSettings(string) also re-derives
                    // configFilePath under the new ID and stores the histories there.
                    // ReconnectRequest is then raised.
                    if (change)
                    {
                        SaveSettings(clean);
                        ReconnectRequest = true;
                    }
                }
                catch (Exception ex)
                {
                    isOk = false;
                    LogOCPP.DebugExc(this.ChargePointID + " Exception in SaveChargingPointConfigData for Key=" + dataKey + ", Value=" + dataValue, ex);
                }
            }
            // Also true when the base class accepted the key, so its persisted values, such as
            // HeartbeatInterval and MeterValueSampleInterval, are written as well.
            if (isOk)
            {
                SaveSettings();
            }
            return isOk;
        }
        /// <summary>
        /// Creates the "Data" folder when it is missing, then writes to the settings path of the
        /// current ID; errors are only logged.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                if (!Directory.Exists("Data"))
                {
                    Directory.CreateDirectory("Data");
                }
                string cfgFile = GetSettingsFilePath();
                SaveSettings(cfgFile);
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(this.ChargePointID + " SaveRidePointConfigData", ex);
            }
        }
        /// <summary>
        /// Layout: version byte 1, LLEM mode byte, flags byte (1 offline transactions, 2 central
        /// transaction management, 4 plug and charge, 8 clock-aligned meter values), then
        /// length-prefixed blocks for heartbeat interval, sample interval, log level, LLEM maximum,
        /// charge point ID, anonymous tag and server host path. LoadSettings reads the same order,
        /// so any change must be made in both.
        /// </summary>
        private void SaveSettings(string cfgFile)
        {
            try
            {
                using (FileStream fs = new FileStream(cfgFile, FileMode.OpenOrCreate))
                {
                    fs.WriteByte(1); // version
                    fs.WriteByte(UseLlemMode);
                    byte b = (byte)((this.AllowOfflineTxForUnknownId ? 1 : 0) + (this.useCentralStationTransactionManagement ? 2 : 0) + (this.UsePlugAndChargeMode ? 4 : 0) + (this.UseClockalignedMetervalues ? 8 : 0));
                    fs.WriteByte(b);
                    WriteBlock(fs, BitConverter.GetBytes(this.HeartbeatInterval));
                    WriteBlock(fs, BitConverter.GetBytes(this.MeterValueSampleInterval));
                    WriteBlock(fs, BitConverter.GetBytes(LogLevel));
                    WriteBlock(fs, BitConverter.GetBytes(UseLlemMax));
                    WriteBlock(fs, this.UseChargePointID);
                    WriteBlock(fs, this.AnonymousIdTag);
                    WriteBlock(fs, this.UseServerHostPath);
                    fs.Flush();
                    fs.Close();
                }
                // The ID may have just changed, so the history path is derived again before the
                // histories are written to it.
                SetConfigFilePath();
                SaveConnectorHistories();
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(this.ChargePointID + " SaveRidePointConfigData", ex);
            }
        }
        /// <summary>
        /// Layout: version byte 1, entry count byte, then for each entry a 4-byte connector block
        /// and a flags byte (1 charging, 2 available, 4 has start meter). Only charging entries add
        /// the token, the tag info as JSON, the start time ticks, the transaction id and, if
        /// flagged, the start meter. Errors are only logged.
        /// </summary>
        private void SaveConnectorHistories()
        {
            try
            {
                using (FileStream fs = new FileStream(configFilePath, FileMode.OpenOrCreate))
                {
                    fs.WriteByte(1); // version
                    fs.WriteByte((byte)connectorHistories.Count);
                    foreach (KeyValuePair<Int32, ConnectorHistoryICLIENT> item in connectorHistories)
                    {
                        WriteBlock(fs, BitConverter.GetBytes(item.Key));
                        byte b = (byte)((item.Value.IsCharging ? 1 : 0) + (item.Value.Available ? 2 : 0) + (item.Value.StartMeter.HasValue ? 4 : 0));
                        fs.WriteByte(b);
                        if (item.Value.IsCharging)
                        {
                            WriteBlock(fs, item.Value.ActiveIdToken.ToString());
                            WriteBlock(fs, item.Value.IdTagInfo.ToJSON().ToString());
                            WriteBlock(fs, BitConverter.GetBytes(item.Value.StartTimestamp.Value.Ticks));
                            WriteBlock(fs, BitConverter.GetBytes(item.Value.StartTransId.Value));
                            if (item.Value.StartMeter.HasValue)
                            {
                                WriteBlock(fs, BitConverter.GetBytes(item.Value.StartMeter.Value));
                            }
                        }
                    }
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(this.ChargePointID + " SaveConnectorHistoryData", ex);
            }
        }
        /// <summary>
        /// Reads the layout SaveConnectorHistories writes. Only entries flagged as charging are
        /// restored; idle entries are read past without being added, so their availability flag is
        /// not restored. A version byte other than 1 loads nothing, and errors are only logged.
        /// </summary>
        private void LoadConnectorHistories()
        {
            if (!Directory.Exists("Data")) { return; }
            if (String.IsNullOrEmpty(configFilePath) || !File.Exists(configFilePath)) { return; }

            try
            {
                using (FileStream fs = new FileStream(configFilePath, FileMode.Open))
                {
                    byte b = (byte)fs.ReadByte(); // version
                    if (b == 1)
                    {
                        byte count = (byte)fs.ReadByte();
                        for (int n = 0; n < count; n++)
                        {
                            int connectorId = BitConverter.ToInt32(ReadBlock(fs), 0);
                            byte flags = (byte)fs.ReadByte();
                            bool isCharging = (flags & 1) == 1;
                            bool available = (flags & 2) == 2;
                            bool hasStartMeter = (flags & 4) == 4;
                            if (isCharging)
                            {
                                string idTag = ReadString(fs);
                                string idTagInfo = ReadString(fs);
                                long ticks = BitConverter.ToInt64(ReadBlock(fs), 0);
                                ulong transId = BitConverter.ToUInt64(ReadBlock(fs), 0);
                                ulong startMeter = 0;
                                if (hasStartMeter)
                                {
                                    startMeter = BitConverter.ToUInt64(ReadBlock(fs), 0);
                                }
                                if (!connectorHistories.ContainsKey(connectorId))
                                {
                                    connectorHistories.Add(connectorId, new ConnectorHistoryICLIENT() { ConnectorId = connectorId });
                                }
                                ConnectorHistoryICLIENT conHist = connectorHistories[connectorId];
                                conHist.Available = available;
                                conHist.ActiveIdToken = IdToken.Parse(idTag);
                                conHist.IdTagInfo = IdTagInfo.Parse(idTagInfo);
                                // The ticks are those saved from the UTC start time; the new
                                // DateTime gets the same instant without a kind set.
                                conHist.StartTimestamp = new DateTime(ticks);
                                conHist.StartTransId = new Transaction_Id(transId);
                                if (hasStartMeter)
                                {
                                    conHist.StartMeter = startMeter;
                                }
                                // Marks the restored transaction as changed in the history.
                                conHist.TransactionChanged = true;
                            }
                        }
                    }
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(this.ChargePointID + " LoadConnectorHistoryData", ex);
            }
        }
        /// <summary>
        /// Returns true only when the file was read and named a different charge point ID or server
        /// host path than the current ones. A missing folder or file, or a version other than 1,
        /// returns false and keeps the defaults. An exception is logged and returns false, but
        /// values read before it stay set.
        /// </summary>
        private bool LoadSettings()
        {
            bool changeResult = false;
            try
            {
                if (!Directory.Exists("Data"))
                {
                    return changeResult;
                }
                string cfgFile = GetSettingsFilePath();
                if (!File.Exists(cfgFile))
                {
                    return changeResult;
                }
                using (FileStream fs = new FileStream(cfgFile, FileMode.Open))
                {
                    byte b = (byte)fs.ReadByte(); // version
                    if (b == 1)
                    {
                        UseLlemMode = (byte)fs.ReadByte();
                        b = (byte)fs.ReadByte();
                        this.AllowOfflineTxForUnknownId = (b & 1) == 1;
                        this.useCentralStationTransactionManagement = (b & 2) == 2;
                        this.UsePlugAndChargeMode = (b & 4) == 4;
                        this.UseClockalignedMetervalues = (b & 8) == 8;
                        // Each block is read with the length byte that SaveSettings wrote in front
                        // of it, in the same order.
                        this.HeartbeatInterval = BitConverter.ToUInt32(ReadBlock(fs), 0);
                        this.MeterValueSampleInterval = BitConverter.ToUInt32(ReadBlock(fs), 0);
                        this.LogLevel = BitConverter.ToInt32(ReadBlock(fs), 0);
                        this.UseLlemMax = BitConverter.ToDouble(ReadBlock(fs), 0);
                        string cpid = ReadString(fs);
                        AnonymousIdTag = ReadString(fs);
                        string serverHostPath = ReadString(fs);
                        changeResult = !cpid.Equals(this.UseChargePointID) || !serverHostPath.Equals(this.UseServerHostPath);
                        this.UseChargePointID = cpid;
                        this.UseServerHostPath = serverHostPath;
                    }
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(this.ChargePointID + " LoadRidePointConfigData", ex);
            }
            return changeResult;
        }

        /// <summary>
        /// Reads one length byte and then that many bytes. At the end of the stream ReadByte
        /// returns -1, and creating an array of that size throws OverflowException, which the
        /// callers' try blocks catch.
        /// </summary>
        private static byte[] ReadBlock(FileStream fs)
        {
            Int32 n = fs.ReadByte();
            byte[] b = new byte[n];
            fs.Read(b, 0, n);
            return b;
        }
        private static string ReadString(FileStream fs)
        {
            byte[] x = ReadBlock(fs);
            // Decodes ASCII, matching WriteBlock(string).
            return Encoding.ASCII.GetString(x);
        }

        private static void WriteBlock(FileStream fs, byte[] data)
        {
            // The length is stored as a single byte in front of the data, which is what ReadBlock
            // expects.
            fs.WriteByte((byte)data.Length);
            fs.Write(data, 0, data.Length);
        }

        private static void WriteBlock(FileStream fs, string data)
        {
            // Encoding.ASCII writes a '?' for any character outside ASCII, so such characters do
            // not come back when read.
            byte[] buf = Encoding.ASCII.GetBytes(data);
            WriteBlock(fs, buf);
        }

        /// <summary>
        /// Booleans are returned as "true" or "false", while SaveConfigValue parses those keys as
        /// numbers such as "0" or "1"; keys not listed here go to the base class.
        /// </summary>
        protected override string GetConfigValue(string dataKey)
        {
            switch (dataKey)
            {
                case "UseChargePointID":
                    return UseChargePointID;
                case "AllowOfflineTxForUnknownId":
                    return AllowOfflineTxForUnknownId ? @"true" : @"false";
                case "UseCentralStationTransactionManagement":
                    return useCentralStationTransactionManagement ? @"true" : @"false";
                case "UsePlugAndChargeMode":
                    return UsePlugAndChargeMode ? @"true" : @"false";
                case "AnonymousIdTag":
                    return AnonymousIdTag;
                case "UseLLEMMode":
                    return UseLlemMode.ToString(CultureInfo.InvariantCulture);
                case "UseLLEMMax":
                    return UseLlemMax.ToString(CultureInfo.InvariantCulture);
                case "UseClockalignedMetervalues":
                    return UseClockalignedMetervalues ? @"true" : @"false";
                default:
                    return base.GetConfigValue(dataKey);
            }
        }


        /// <summary>
        /// Stellt einen aktuellen Connector-Zustand für den Anschlusspunkt bereit und sendet	diesen
        /// </summary>
        /// <param name="conHist">Der Connector-Zustand</param>
        private void UpdateConnector(ConnectorHistoryICLIENT conHist)
        {
            // Sends the history to the first connector with the same number; when no connector
            // matches, nothing happens. Errors are only logged.
            try
            {
                foreach (OCPP_ConnectorBase item in OCPP_Connectors)
                {
                    if (item.ConnectorID == conHist.ConnectorId)
                    {
                        UpdateConnector(item, conHist);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(this.ChargePointID + " RideChargingPoint.Update(by ConHist)", ex);
            }
        }
        /// <summary>
        /// The cast throws InvalidCastException for any connector that is not an
        /// OCPP_ConnectorICLIENT; it is caught and logged, and the connector is left as it was.
        /// </summary>
        private void UpdateConnector(OCPP_ConnectorBase conClient, ConnectorHistoryICLIENT conHist)
        {
            // Refreshes the ConnectorHistory to this.OCPP_Connectors
            try
            {
                ((OCPP_ConnectorICLIENT)conClient).RefreshHistory(conHist);
            }
            catch (Exception ex)
            {
                LogOCPP.DebugExc(this.ChargePointID + " RideChargingPoint.Update(by ConHist)", ex);
            }
        }

        /// <summary>
        /// Gets the last ConnectorHistory of the connector - or create & returns if not created.
        /// </summary>
        /// <param name="connectorId">The connector id</param>
        /// <returns>The conhistory for the connector</returns>
        private ConnectorHistoryICLIENT GetConnectorHistory(Connector_Id connectorId)
        {
            // A lookup by connector id never returns null: a missing history is created and added,
            // but it reaches the file only on a later SaveConnectorHistories.
            if (!this.connectorHistories.ContainsKey(connectorId.Value))
            {
                ConnectorHistoryICLIENT conHist = new ConnectorHistoryICLIENT() { ConnectorId = connectorId.Value };
                connectorHistories.Add(connectorId.Value, conHist);
                return conHist;
            }
            return connectorHistories[connectorId.Value];
        }
        /// <summary>
        /// Gets a connectorHistory - already created.
        /// </summary>
        /// <param name="transactionId">The transaction ID</param>
        /// <returns>The conhistory for the connector</returns>
        private ConnectorHistoryICLIENT GetConnectorHistory(Transaction_Id transactionId)
        {
            // Returns the first history holding this transaction id, or null when none does, and
            // creates nothing.
            foreach (ConnectorHistoryICLIENT item in connectorHistories.Values)
            {
                if (item != null)
                {
                    if (!item.StartTransId.IsNullOrEmpty && item.StartTransId == transactionId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
#endregion

        public override void CloneSettings(IOCPP_ChargingPoint old)
        {
            // The cast throws when old is not an OCPP_ICLIENT. Only the history dictionary, shared
            // by reference, and the Trace flag are taken over.
            OCPP_ICLIENT olda = (OCPP_ICLIENT)old;
            this.connectorHistories = olda.connectorHistories;
            this.Trace = olda.Trace;
        }
    }
}
