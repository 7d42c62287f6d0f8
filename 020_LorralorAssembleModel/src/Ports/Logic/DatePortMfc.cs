/*
 * Turns a date given as a day count, as day/month/year, as week and weekday, or as day of year
 * into a full set of calendar outputs, and refreshes them once a minute. ComputeOutputs takes the
 * current time in the schema's time zone and picks one of four ComputeFrom methods by ConfigType.
 * Each fills resultDate, and FinishResult derives week, weekday, leap-year and holiday outputs
 * from it. ComputeYearConstants caches leapCheckDate, isLeapYear and firstWeekStartDay for one
 * year, so these fields must match the year being worked on. A queued TimedCommandItem calls back
 * into ComputeResult at the start of each next minute until the port is disabled or the schema
 * stops.
 */
using System;
using System.Globalization;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using DateTimeExtensions;
using DateTimeExtensions.WorkingDays;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    public class DatePortMfc : LogicPortBaseMfc, ISerializeMfc, IDisposable
    {
        /// <summary>
        /// all dynamic 数值 port connectors
        /// </summary>
        public enum Connectors : byte
        {
            /// <summary>
            /// Day number counted from _minDate, where 1 is 1900-01-01; FinishResult writes it.
            /// </summary>
            Current = 1,

            /// <summary>
            /// The meaning of these three inputs depends on ConfigType: a day count (0),
            /// day/month/year (1), weekday/week/year (2) or day of year/unused/year (3).
            /// OnConfigChanged sets their limits to match.
            /// </summary>
            InDays = 11,
            InMoWo = 12,
            InYear = 13,

            /// <summary>
            /// Outputs that FinishResult and ComputeOutputs write from resultDate and the time of
            /// day.
            /// </summary>
            OutYear = 14,
            OutDayOfY = 15,
            OutMonth = 16,
            OutDayOfM = 17,
            OutWeek = 18,
            OutDayOfW = 19,
            OutFeb29 = 20,
            OutHour = 21,
            OutMinute = 22,
            OutMinOfD = 23,

            /// <summary>
            /// Format string that UpdateTimeString applies to produce OutTimeString.
            /// </summary>
            ParTimeFormat = 24,
            OutTimeString = 25,

            /// <summary>
            /// Minutes of the day, 0 to 1440; when it has a value it replaces the clock's hour and
            /// minute.
            /// </summary>
            InTime = 26,
            IsHoliday = 27,
        };

        /// <summary>
        /// Bounds of the supported date range; every day number used in this class counts from
        /// _minDate as day 1.
        /// </summary>
        public static readonly DateTime _minDate = new DateTime(1900, 1, 1);
        public static readonly DateTime _maxDate = new DateTime(2999, 12, 31);
        /// <summary>
        /// Inclusive count of days from _minDate to _maxDate; the +1 makes the last day count, so
        /// InDays equal to _maxDays maps to 2999-12-31.
        /// </summary>
        public static readonly int _maxDays = (int) ((_maxDate.Ticks - _minDate.Ticks) / TimeSpan.TicksPerDay + 1);

        /// <summary>
        /// serializer version
        /// </summary>
        private byte serializerVersion = 1;

        /// <summary>
        /// Builds every connector, but adds the time-format and time-string connectors only for
        /// schema version 23 or later, and adds InTime and IsHoliday to ConnectorList only from
        /// version 29 on. The order of the ConnectorList.Add calls sets the order of the connectors
        /// in the list.
        /// </summary>
        public DatePortMfc(FunctionBlockMfc fb, ushort iFBAddress) : base(fb, iFBAddress, PortTypes.Date)
        {
            // Sets all dates to _minDate, so the first FinishResult sees a change and writes the
            // outputs.
            ResetDates();

            Current = new PortConnector(this, (byte) Connectors.Current, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1, _maxDays));
            Current.CanChangeLimits = false;

            InYear = new PortConnector(this, (byte) Connectors.InYear, true, false,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 0, 0));
            InYear.CanChangeLimits = false;

            InMoWo = new PortConnector(this, (byte) Connectors.InMoWo, true, false,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 0, 0));
            InMoWo.CanChangeLimits = false;

            InDays = new PortConnector(this, (byte) Connectors.InDays, true, false,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1, _maxDays));
            InDays.CanChangeLimits = false;

            OutYear = new PortConnector(this, (byte) Connectors.OutYear, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1900, 2999));
            OutYear.CanChangeLimits = false;

            OutDayOfY = new PortConnector(this, (byte) Connectors.OutDayOfY, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1, 366));
            OutDayOfY.CanChangeLimits = false;

            OutMonth = new PortConnector(this, (byte) Connectors.OutMonth, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1, 12));
            OutMonth.CanChangeLimits = false;

            OutDayOfM = new PortConnector(this, (byte) Connectors.OutDayOfM, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1, 31));
            OutDayOfM.CanChangeLimits = false;

            OutWeek = new PortConnector(this, (byte) Connectors.OutWeek, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1, 53));
            OutWeek.CanChangeLimits = false;

            OutDayOfW = new PortConnector(this, (byte) Connectors.OutDayOfW, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 1, 7));
            OutDayOfW.CanChangeLimits = false;

            OutFeb29 = new PortConnector(this, (byte) Connectors.OutFeb29, false, true,
                PortConnectorValueTypes.Boolean);
            // value range fest überschreiben
            OutFeb29.CanChangeLimits = false;

            OutHour = new PortConnector(this, (byte) Connectors.OutHour, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 0, 23));
            OutHour.CanChangeLimits = false;

            OutMinute = new PortConnector(this, (byte) Connectors.OutMinute, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 0, 59));
            OutMinute.CanChangeLimits = false;

            OutMinOfD = new PortConnector(this, (byte) Connectors.OutMinOfD, false, true,
                new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 0, 1440));
            OutMinOfD.CanChangeLimits = false;

            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 23)
            {
                CreateTimeFormatParameter();
                CreateTimeStringOutput();
            }

            // InTime and IsHoliday always exist as objects after this call, even when the schema
            // is too old to list them.
            CreateTimeConnectors();
            
            ConnectorList.Add(Current);
            ConnectorList.Add(InDays);
            ConnectorList.Add(InMoWo);
            ConnectorList.Add(InYear);

            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 23)
            {
                ConnectorList.Add(ParTimeFormat);
            }

            ConnectorList.Add(OutDayOfM);
            ConnectorList.Add(OutMonth);
            ConnectorList.Add(OutYear);
            ConnectorList.Add(OutDayOfY);
            ConnectorList.Add(OutWeek);
            ConnectorList.Add(OutDayOfW);
            ConnectorList.Add(OutFeb29);
            ConnectorList.Add(OutHour);
            ConnectorList.Add(OutMinute);
            ConnectorList.Add(OutMinOfD);

            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 23)
            {
                ConnectorList.Add(OutTimeString);
            }

            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 29)
            {
                ConnectorList.Add(InTime);
                ConnectorList.Add(IsHoliday);
            }

            // Limits of the inputs follow ConfigType; OnConfigChanged resets them and recomputes
            // whenever the configuration changes.
            ConfigChanged += OnConfigChanged;

            // The start time passed here is replaced by EnqueueTicks in ComputeOutputs, which sets
            // the real due time.
            timerCommand = new TimedCommandItem(DateTime.Now, OnTimerElapsed, null);
            timerCommand.Name = "DatePort.Timer";
        }

        public PortConnector InDays;
        public PortConnector InMoWo;
        public PortConnector InYear;

        public PortConnector InTime;
        public PortConnector IsHoliday;
        
        public PortConnector OutYear;
        public PortConnector OutDayOfY;
        public PortConnector OutMonth;
        public PortConnector OutDayOfM;
        public PortConnector OutWeek;
        public PortConnector OutDayOfW;
        public PortConnector OutFeb29;
        public PortConnector OutHour;
        public PortConnector OutMinute;
        public PortConnector OutMinOfD;
        public PortConnector ParTimeFormat;
        public PortConnector OutTimeString;


        /// <summary>
        /// The holiday calendar is only built when the IsHoliday connector exists. FinishResult
        /// checks it for null, so holiday output stays unset until the schema has started.
        /// </summary>
        public override void SchemaStarted()
        {
            if (IsHoliday != null)
            {
                workingDayCulture = new WorkingDayCultureInfo("de-DE", null);
            }

            base.SchemaStarted();
            ComputeResult();
        }
        /// <summary>
        /// Stops the minute timer and sets the dates back to _minDate, so the next start writes all
        /// outputs again.
        /// </summary>
        public override void SchemaStopping()
        {
            base.SchemaStopping();
            CancelTimer();
            ResetDates();
        }

        /// <summary>
        /// Detaches the config handler before the connectors go away. Optional connectors are
        /// disposed only when they were created for this schema version.
        /// </summary>
        public override void Dispose()
        {
            ConfigChanged -= OnConfigChanged;
            DisposeConnector(ref InDays);
            DisposeConnector(ref InMoWo);
            DisposeConnector(ref InYear);
            if (ParTimeFormat != null)
            {
                DisposeConnector(ref ParTimeFormat);
            }
            DisposeConnector(ref OutYear);
            DisposeConnector(ref OutDayOfY);
            DisposeConnector(ref OutMonth);
            DisposeConnector(ref OutDayOfM);
            DisposeConnector(ref OutWeek);
            DisposeConnector(ref OutDayOfW);
            DisposeConnector(ref OutFeb29);
            DisposeConnector(ref OutHour);
            DisposeConnector(ref OutMinute);
            DisposeConnector(ref OutMinOfD);
            if (OutTimeString != null)
            {
                DisposeConnector(ref OutTimeString);
            }
            
            if (InTime != null)
            {
                DisposeConnector(ref InTime);
            }
            
            base.Dispose();
        }

        #region local variables

        /// <summary>
        /// Date picked by the current ConfigType; FinishResult derives all date outputs from it.
        /// </summary>
        private DateTime resultDate;

        /// <summary>
        /// Last date written to the outputs; FinishResult returns early while resultDate equals it.
        /// </summary>
        private DateTime lastResultDate;
        /// <summary>
        /// Today's date in the schema time zone, set on each ComputeOutputs run and used as the
        /// fallback for missing inputs.
        /// </summary>
        private DateTime today;
        private bool isLeapYear = false;

        /// <summary>
        /// 1 March or 29 February of the year last passed to ComputeYearConstants; its Year tells
        /// which year the cached constants describe.
        /// </summary>
        private DateTime leapCheckDate;
        /// <summary>
        /// Day number (1 = _minDate) of the Monday that starts week 1 of the cached year. It can
        /// fall in late December of the year before.
        /// </summary>
        private int firstWeekStartDay;
        private TimedCommandItem timerCommand;
        /// <summary>
        /// Holiday calendar used for IsHoliday; it is null until SchemaStarted creates it.
        /// </summary>
        private IWorkingDayCultureInfo workingDayCulture;
        /// <summary>
        /// Fixed culture for OutTimeString, so the text does not depend on the machine's culture.
        /// </summary>
        private CultureInfo formatCulture = new CultureInfo("de-DE");

        #endregion

        #region opti

        private void CreateTimeConnectors()
        {
            if (InTime == null)
            {
                // Upper limit 60 * 24 = 1440 minutes, so midnight can be given either as 0 or as
                // 1440.
                InTime = new PortConnector(this, (byte) Connectors.InTime, true, false,
                    new PortConnectorValues(PortConnectorValueTypes.Integer, 0, 0, 60 * 24));
                // diese portconnector soll nicht zur flash resident parameter gehörig werden
                InTime.Send2Flash = false;
                InTime.CanChangeLimits = false;
            }

            if (IsHoliday == null)
            {
                IsHoliday = new PortConnector(this, (byte) Connectors.IsHoliday, false, true,
                    PortConnectorValueTypes.Boolean);
                IsHoliday.CanChangeLimits = false;
                // diese portconnector soll nicht zur flash resident parameter gehörig werden
                IsHoliday.Send2Flash = false;
            }
        }

        private void CreateTimeFormatParameter()
        {
            ParTimeFormat = new PortConnector(this, (byte) Connectors.ParTimeFormat, false, false,
                PortConnectorValueTypes.String);
            // Default format applied to new connectors; UpdateTimeString uses whatever text this
            // holds.
            ParTimeFormat.Value = new DoubleN("hh:nn:ss");
            // dieser parameter muss im flash stehen.
            ParTimeFormat.Send2Flash = true;
        }

        private void CreateTimeStringOutput()
        {
            OutTimeString = new PortConnector(this, (byte) Connectors.OutTimeString, false, true,
                PortConnectorValueTypes.String);
        }

        private void ResetDates()
        {
            resultDate = _minDate;
            today = _minDate;
            lastResultDate = _minDate;
        }

        /// <summary>
        /// Cancels only a queued timer, so calling it when nothing is scheduled does nothing.
        /// </summary>
        private void CancelTimer()
        {
            if (timerCommand.InQueue)
            {
                FunctionBlock.Schema.CommandQueue.Cancel(timerCommand);
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, "DatePort ANDERE SCHEMA DATUM UND ZEITSTEUERUNG");
                }
            }
        }

        /// <summary>
        /// ändern sich eingänge - ausgänge neu setzen
        /// </summary>
        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                // When disabled, the timer stops and every output shows Locked instead of a stale
                // date. When enabled, values are reset and recomputed, which also schedules the
                // timer again.
                if (!FreigabeEuI)
                {
                    CancelTimer();

                    OutDayOfM.Value = NullReasons.Locked;
                    OutMonth.Value = NullReasons.Locked;
                    OutYear.Value = NullReasons.Locked;
                    OutDayOfY.Value = NullReasons.Locked;
                    OutWeek.Value = NullReasons.Locked;
                    OutDayOfW.Value = NullReasons.Locked;
                    OutFeb29.Value = NullReasons.Locked;
                    OutHour.Value = NullReasons.Locked;
                    OutMinute.Value = NullReasons.Locked;
                    OutMinOfD.Value = NullReasons.Locked;
                    if (OutTimeString != null)
                    {
                        OutTimeString.Value = NullReasons.Locked;
                    }
                    if (IsHoliday != null)
                    {
                        IsHoliday.Value = NullReasons.Locked;
                    }
                }
                else
                {
                    // ResetValues puts lastResultDate back to _minDate, so the following
                    // ComputeResult rewrites every output.
                    ResetValues(true);
                    ComputeResult();
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// reset
        /// </summary>
        /// <param name="complete"></param>
        public override void ResetValues(bool complete)
        {
            if (Trace)
            {
                MsgMfc.SendMessage(this, SystemMessageId.ResetOutput);
            }

            // Dynamic connectors are cleared only when FreigabeExt is set, but the cached dates
            // are always reset.
            if (FreigabeExt)
            {
                for (int i = 0; i < ConnectorList.Count; i++)
                {
                    var portConnectorEntry = ConnectorList.Get(i);
                    if (portConnectorEntry.Connector.ConID == 2)
                        continue;
                    if (portConnectorEntry.Connector.IsDynamicValue)
                        portConnectorEntry.Connector.Value = NullReasons.Reset;
                }
            }
            
            ResetDates();
        }

        /// <summary>
        /// value changed handling
        /// </summary>
        /// <param name="connector"></param>
        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);

                // A changed output does not trigger a recompute; only inputs and parameters do.
                if (connector.IsInput || connector.IsParameter)
                {
                    ComputeOutputs();
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// () minimum und maximum der eingänge bei mode oder config änderungen setzen
        /// </summary>
        /// <param name="o"></param>
        private void OnConfigChanged(object o)
        {
            // Each mode gets input limits that the ComputeFrom methods use as their validity
            // check. Out-of-range inputs fall back to today's parts.
            switch (ConfigType)
            {
                // Mode 0 uses InDays alone as a day count from _minDate; the other two inputs are
                // pinned to 0..0.
                case 0:
                    InDays.SetValueTypeOrLimits(InDays.ValueType, 1, _maxDays, InDays.DecimalPlaces, true);
                    InMoWo.SetValueTypeOrLimits(InMoWo.ValueType, 0, 0, InMoWo.DecimalPlaces, true);
                    InYear.SetValueTypeOrLimits(InYear.ValueType, 0, 0, InYear.DecimalPlaces, true);
                    break;

                // Mode 1 uses day of month, month and year.
                case 1:
                    InDays.SetValueTypeOrLimits(InDays.ValueType, 1, 31, InDays.DecimalPlaces, true);
                    InMoWo.SetValueTypeOrLimits(InMoWo.ValueType, 1, 12, InMoWo.DecimalPlaces, true);
                    InYear.SetValueTypeOrLimits(InYear.ValueType, 1900, 2999, InYear.DecimalPlaces, true);
                    break;

                // Mode 2 uses weekday 1 to 7 (Monday first), week 1 to 53 and year.
                case 2:
                    InDays.SetValueTypeOrLimits(InDays.ValueType, 1, 7, InDays.DecimalPlaces, true);
                    InMoWo.SetValueTypeOrLimits(InMoWo.ValueType, 1, 53, InMoWo.DecimalPlaces, true);
                    InYear.SetValueTypeOrLimits(InYear.ValueType, 1900, 2999, InYear.DecimalPlaces, true);
                    break;

                // Mode 3 uses day of year 1 to 366 with InYear.
                case 3:
                    InDays.SetValueTypeOrLimits(InDays.ValueType, 1, 366, InDays.DecimalPlaces, true);
                    InMoWo.SetValueTypeOrLimits(InMoWo.ValueType, 1, InMoWo.Min, InMoWo.DecimalPlaces, true);
                    InYear.SetValueTypeOrLimits(InYear.ValueType, 1900, 2999, InYear.DecimalPlaces, true);
                    break;
            }

            ComputeOutputs();
        }

        /// <summary>
        /// timer elapsed fuer zeitsteuerung
        /// </summary>
        /// <param name="o"></param>
        private ResultInfo OnTimerElapsed(object o)
        {
            PortMonitorEnter();
            try
            {
                ComputeResult();
                return ResultInfo.OK;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// berechnung eingÄnge --> ausgÄnge
        /// </summary>
        public override void ComputeResult()
        {
            if (!FreigabeEuI)
            {
                return;
            }

            ComputeOutputs();
        }

        /// <summary>
        /// Takes the port monitor itself, because it is reached both from callers that already hold
        /// it and from OnConfigChanged, which does not take it. Returns early while disabled, which
        /// also leaves the timer unscheduled.
        /// </summary>
        private void ComputeOutputs()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                {
                    return;
                }

                // Local machine time is converted through UTC into the schema's time zone, so
                // "today" and the clock outputs follow the schema and not the host.
                DateTime now = DateTime.Now;
                DateTime timeNow =
                    TimeZoneInfo.ConvertTimeFromUtc(now.ToUniversalTime(),
                        FunctionBlock.Schema.SchemaTimeZone);
                today = timeNow.Date;

                // Any ConfigType other than 0 to 3 leaves the date outputs as they were, but the
                // clock outputs and the timer are still updated.
                switch (ConfigType)
                {
                    case 0:
                    {
                        ComputeFromDays();
                    }
                        break;

                    case 1:
                    {
                        // dmj
                        ComputeFromDayMonthYear();
                    }
                        break;

                    case 2:
                    {
                        // Jww
                        ComputeFromWeek();
                    }
                        break;

                    case 3:
                    {
                        ComputeFromDayOfYear();
                    }
                        break;
                }

                DateTime dateTime;
                
                // InTime holds minutes of the day. For example, 615 gives hour 615 / 60 = 10 and
                // minute 615 % 60 = 15, with OutMinOfD = 615.
                if (InTime != null && InTime.Value.HasValue)
                {
                    int hour, min;

                    hour = (int) InTime.Value.Value / 60;
                    min = (int) InTime.Value.Value % 60;

                    OutHour.Value = hour;
                    OutMinute.Value = min;
                    OutMinOfD.Value = InTime.Value.Value;
                }
                else
                {
                    OutHour.Value = (int) timeNow.Hour;
                    OutMinute.Value = timeNow.Minute;
                    OutMinOfD.Value = (int) timeNow.Hour * 60 + (int) timeNow.Minute;
                }

                // Fallback for the time string when the outputs below cannot form a valid
                // DateTime.
                dateTime = timeNow;


                // Combines the date outputs with the chosen hour and minute; seconds and
                // milliseconds come from the schema clock.
                try
                {
                    dateTime = new DateTime((int) OutYear.Value, 
                                            (int) OutMonth.Value,
                                            (int) OutDayOfM.Value, 
                                            (int) OutHour.Value,
                                            (int) OutMinute.Value, 
                                            timeNow.Second, timeNow.Millisecond);
                }
                catch (Exception)
                {
                   
                }

                // Updates the time string on every run, even when FinishResult found no change in
                // the date.
                UpdateTimeString(dateTime);

                // Next whole minute of local time. For example, 14:37:42 gives 14:38:00, so the
                // outputs refresh right as the minute changes.
                DateTime dateTimex = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                dateTimex = dateTimex.AddMinutes(1);
                long ticksx = dateTimex.Ticks;

                // An already queued timer for the same minute is kept. One queued for a different
                // minute is cancelled and queued again.
                if (timerCommand.InQueue)
                {
                    if (timerCommand.StartTicks != ticksx)
                    {
                        FunctionBlock.Schema.CommandQueue.Cancel(timerCommand);
                    }
                    else
                    {
                        return;
                    }
                }

                timerCommand.Trace = Trace;
                FunctionBlock.Schema.CommandQueue.EnqueueTicks(timerCommand, ticksx);
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(this, "DatePort ComputeResult exception", e);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// formatierter datum zeit string
        /// </summary>
        /// <param name="dateTime"></param>
        private void UpdateTimeString(DateTime dateTime)
        {
            // Does nothing for schemas older than version 23, where these connectors do not exist.
            if (ParTimeFormat != null && OutTimeString != null)
            {
                if (ParTimeFormat.Value.HasValue)
                {
                    var format = ParTimeFormat.Value.ToString();
                    // An empty or blank format, or a format with no value, makes the output
                    // Invalid instead of an empty string.
                    if (!string.IsNullOrWhiteSpace(format))
                    {
                        OutTimeString.Value = new DoubleN(dateTime.ToString(format, formatCulture));
                    }
                    else
                    {
                        OutTimeString.Value = NullReasons.Invalid;
                    }
                }
                else
                {
                    OutTimeString.Value = NullReasons.Invalid;
                }
            }
        }


        /// <summary>
        /// ergebnis berechnung bei config 0
        /// </summary>
        void ComputeFromDays()
        {
            // Day 1 maps to _minDate, so InDays = 2 gives 1900-01-02. A missing or out-of-range
            // value falls back to today.
            if (InDays.Value.HasValue && InDays.Value.Value <= InDays.Max && InDays.Value.Value >= InDays.Min)
            {
                resultDate = _minDate.AddDays(InDays.Value.Value - 1);
            }
            else
            {
                resultDate = today;
            }

            FinishResult();
        }


        /// <summary>
        /// ergebnis berechnung config 1
        /// </summary>
        void ComputeFromDayMonthYear()
        {
            int day, month, year;

            day = today.Day;
            // Each part falls back to today's part on its own, so only setting the month keeps
            // today's day and year.
            if (InDays.Value.HasValue && InDays.Value.Value <= InDays.Max && InDays.Value.Value >= InDays.Min)
            {
                day = (int) InDays.Value.Value;
            }

            month = today.Month;
            if (InMoWo.Value.HasValue && InMoWo.Value.Value <= InMoWo.Max && InMoWo.Value.Value >= InMoWo.Min)
            {
                month = (int) InMoWo.Value.Value;
            }

            year = today.Year;
            if (InYear.Value.HasValue && InYear.Value.Value <= InYear.Max && InYear.Value.Value >= InYear.Min)
            {
                year = (int) InYear.Value.Value;
            }

            // The day is added to the first of the month rather than passed to the DateTime
            // constructor, so too large a day rolls over. For example, 2023, month 2, day 31 gives
            // 1 February plus 30 days, which is 3 March.
            resultDate = new DateTime(year, month, 1).AddDays(day - 1);
            FinishResult();
        }


        /// <summary>
        /// ergebnis berechnung config 2  
        /// </summary>
        void ComputeFromWeek()
        {
            int year, month, dow;

            year = today.Year;
            if (InYear.Value.HasValue && InYear.Value.Value <= InYear.Max && InYear.Value.Value >= InYear.Min)
            {
                year = (int) InYear.Value.Value;
            }

            // 0 marks a week or weekday that is missing or out of range; it is filled from today's
            // position below.
            month = 0;
            if (InMoWo.Value.HasValue && InMoWo.Value.Value <= InMoWo.Max && InMoWo.Value.Value >= InMoWo.Min)
            {
                month = (int) InMoWo.Value.Value;
            }

            dow = 0;
            if (InDays.Value.HasValue && InDays.Value.Value <= InDays.Max && InDays.Value.Value >= InDays.Min)
            {
                dow = (int) InDays.Value.Value;
            }

            // Only the year of this value is used: it chooses the year whose constants apply when
            // computing the result.
            resultDate = new DateTime(year, 1, 1);
            // A missing week or weekday is taken from today's place in today's ISO year. That
            // position is counted from firstWeekStartDay of today's year, so those constants are
            // refreshed first.
            if (month == 0 || dow == 0)
            {
                if (leapCheckDate.Year != today.Year)
                {
                    ComputeYearConstants(today.Year);
                }

                // Zero-based day offset of today from the Monday of week 1. For example, offset 9
                // gives week 9 / 7 + 1 = 2 and weekday 9 % 7 + 1 = 3 (Wednesday).
                int iDoY_Calc = (int) ((today.Ticks - _minDate.Ticks) / TimeSpan.TicksPerDay + 1 - firstWeekStartDay);
                if (month == 0)
                {
                    month = iDoY_Calc / 7 + 1;
                }

                if (dow == 0)
                {
                    dow = (iDoY_Calc % 7) + 1;
                }
            }

            // Loads the constants of the requested year, which may differ from today's year used
            // just above.
            if (leapCheckDate.Year != resultDate.Year)
            {
                UpdateYearConstants();
            }

            // Zero-based offset from _minDate: the Monday of week 1 is day firstWeekStartDay - 1
            // in these terms. So week 1, weekday 1 gives exactly that Monday, and each week adds 7
            // days.
            int iDoY = (month - 1) * 7 + dow - 2 + firstWeekStartDay;
            resultDate = _minDate.AddDays(iDoY);
            
            FinishResult();
        }


        /// <summary>
        /// ergebnis berechnung config 3
        /// </summary>
        void ComputeFromDayOfYear()
        {
            int year, day;

            year = today.Year;

            // Unlike the other modes, the year is taken whenever it has a value, without checking
            // its limits.
            if (InYear.Value.HasValue)
            {
                year = (int) InYear.Value.Value;
            }

            if (InDays.Value.HasValue && InDays.Value.Value <= InDays.Max && InDays.Value.Value >= InDays.Min)
            {
                day = (int) InDays.Value.Value;
                // A day beyond the year's length rolls over; day 366 of a non-leap year gives 1
                // January of the next year.
                resultDate = new DateTime(year, 1, 1).AddDays(day - 1);
            }
            else
            {
                // Without a valid day of year, today's day and month are used in the chosen year.
                resultDate = new DateTime(year, today.Month, today.Day);
            }

            FinishResult();
        }

        /// <summary>
        /// ergebnis berechnung ende
        /// </summary>
        void FinishResult()
        {
            // Outputs are written only when the date changes, so repeated minute ticks on the same
            // day do not rewrite them.
            if (lastResultDate == resultDate)
            {
                return;
            }

            if (leapCheckDate.Year != resultDate.Year)
            {
                UpdateYearConstants();
            }

            // Day number counted from _minDate (1 = 1900-01-01), not the day of the year; Current
            // receives this value.
            int doy = (int) ((resultDate.Ticks - _minDate.Ticks) / TimeSpan.TicksPerDay + 1);
            // A date before Monday of week 1 belongs to the last ISO week of the previous year.
            // The constants are switched to that year, so week and weekday continue from its week
            // 1.
            if (doy < firstWeekStartDay)
            {
                ComputeYearConstants(resultDate.Year - 1);
            }

            // For example, 1901-01-01 is day 366 and week 1 of 1901 starts on day 365 (Monday
            // 1900-12-31). That gives an offset of 1, week 1 and weekday 2 (Tuesday).
            int iDoYReal = doy - firstWeekStartDay;

            int week = iDoYReal / 7 + 1;
            int day = (iDoYReal % 7) + 1;

            Current.Value = doy;
            if (isLeapYear)
            {
                OutFeb29.Value = OutFeb29.Max;
            }
            else
            {
                OutFeb29.Value = OutFeb29.Min;
            }

            OutYear.Value = resultDate.Year;
            OutWeek.Value = week;
            OutDayOfW.Value = day;
            OutMonth.Value = resultDate.Month;
            OutDayOfM.Value = resultDate.Day;
            OutDayOfY.Value = resultDate.DayOfYear;
            
            // Holiday output needs both the connector and the calendar built in SchemaStarted.
            if (IsHoliday != null && workingDayCulture != null)
            {
                IsHoliday.Value = resultDate.IsHoliday(workingDayCulture)? IsHoliday.Max:IsHoliday.Min;
            }

            lastResultDate = resultDate;
            
            if (Trace)
            {
                MsgMfc.SendTraceMessage(this, "------> " + Current.Value.ToString());
            }
        }


        /// <summary>
        /// jahressprung bildung
        /// 
        /// </summary>
        void UpdateYearConstants()
        {
            // Constants are always taken for the year of resultDate, so callers set resultDate
            // first.
            ComputeYearConstants(resultDate.Year);
        }


        /// <summary>
        /// erstellen der jahres konstanten
        /// </summary>
        /// <param name="iY"></param>
        void ComputeYearConstants(int iY)
        {
            // gib es schaltjahr?
            leapCheckDate = new DateTime(iY, 2, 28).AddDays(1);
            // 28 February plus one day stays in February only when a 29 February exists. For
            // example, 1900 gives 1 March, so it is not a leap year.
            isLeapYear = (leapCheckDate.Month == 2) ? true : false;

            // Finds the Monday of ISO week 1, the week that holds the year's first Thursday. Jan 1
            // on Tuesday to Thursday moves back to the Monday before; on Friday to Sunday it moves
            // forward to the next Monday; on Monday it stays.
            var dt = new DateTime(iY, 1, 1);
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Tuesday:
                    dt = dt.AddDays(-1);
                    break;

                case DayOfWeek.Wednesday:
                    dt = dt.AddDays(-2);
                    break;

                case DayOfWeek.Thursday:
                    dt = dt.AddDays(-3);
                    break;

                case DayOfWeek.Friday:
                    dt = dt.AddDays(+3);
                    break;

                case DayOfWeek.Saturday:
                    dt = dt.AddDays(+2);
                    break;

                case DayOfWeek.Sunday:
                    dt = dt.AddDays(+1);
                    break;
            }

            // Stored as a 1-based day number from _minDate. For example, 1900-01-01 is a Monday,
            // which gives 1, while for 1901 (Jan 1 a Tuesday) the Monday is 1900-12-31, giving
            // 365.
            firstWeekStartDay = (int) ((dt.Ticks - _minDate.Ticks) / TimeSpan.TicksPerDay + 1);
        }

        #endregion

        #region Version Control

        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);

            // Older file formats drop connectors they cannot store, and newer ones rebuild any
            // that are missing, so the connector set matches the target version.
            switch (version)
            {
                // Versions up to V502 have neither the time string, the time format nor InTime.
                case SerializeVersion.V312:
                case SerializeVersion.V32x:
                case SerializeVersion.V33x:
                case SerializeVersion.V400:
                case SerializeVersion.V410:
                case SerializeVersion.V420:
                case SerializeVersion.V500:
                case SerializeVersion.V501:
                case SerializeVersion.V502:
                    RemoveNewFeatureConnector(ref ParTimeFormat);
                    RemoveNewFeatureConnector(ref OutTimeString);
                    RemoveNewFeatureConnector(ref InTime);
                    break;
                // These versions keep the time string and format but not InTime.
                case SerializeVersion.V510:
                case SerializeVersion.V511:
                case SerializeVersion.V520:
                case SerializeVersion.V521:
                case SerializeVersion.V530:
                    
                    RemoveNewFeatureConnector(ref InTime);
                    if (OutTimeString == null)
                    {
                        CreateTimeStringOutput();
                        ConnectorList.Add(OutTimeString);
                    }

                    if (ParTimeFormat == null)
                    {
                        CreateTimeFormatParameter();
                        ConnectorList.Add(ParTimeFormat);
                    }
                    break;
                case SerializeVersion.V531:
                default:
                    CreateTimeConnectors();
                    if (OutTimeString == null)
                    {
                        CreateTimeStringOutput();
                        ConnectorList.Add(OutTimeString);
                    }
                    
                    if(ParTimeFormat == null)
                    {
                        CreateTimeFormatParameter();
                        ConnectorList.Add(ParTimeFormat);
                    }
                    
                    // InTime is looked up by its ConID so it is not added to the list a second
                    // time.
                    if (ConnectorList.FindConnectorByConID((byte)Connectors.InTime) == null)
                    {
                        ConnectorList.Add(InTime);
                    }
                    
                    break;
            }
        }
        
        #endregion
        #region Serializer ebene

        /// <summary>
        /// The one-byte version written first is what DeSerialize checks before reading the base
        /// data.
        /// </summary>
        public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            stream.WriteByte(serializerVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // At end of stream ReadByte returns -1, which the cast turns into 255, so an empty
            // stream ends in the exception below.
            var fileVersion = (byte) stream.ReadByte();
            if (fileVersion == 1)
            {
                base.DeSerialize(serializer, stream);
                return;
            }

            throw new NotSupportedException("Serializer Version: " + fileVersion.ToString());
        }


        #endregion
    }
}
