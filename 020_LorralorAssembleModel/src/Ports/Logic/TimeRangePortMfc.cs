/*
 * Drives the boolean Current output from weekly time ranges held by the TimeRange input and the
 * multi inputs, optionally limited to one calendar week and year. ComputeResult is reached from
 * schema start, from value changes of the time inputs, and from a TimedCommandItem that DelayTimer
 * places on the schema's CommandQueue for the next range edge or one minute later. Each run resets
 * startTimeRange, stopTimeRange and lastSwitchTime and lets the FindCurrentRange overloads fill
 * them. ComputeDates then turns them into switch day numbers, minutes and formatted strings. The
 * connectors tied to schema version 0x17 may be absent, so the code that uses them checks for null
 * first.
 */
#region Using directives

using System;
using System.Globalization;
using System.IO;

using CultureUtil = System.Globalization.CultureInfo;

using vmchl = Lorralor.Assemble.Model;
using vmch = Lorralor.Assemble.Model.Communication;
using vmcc = Lorralor.Assemble.Model.Common;
using vmcv = Lorralor.Assemble.Model.Connect;

using System.Drawing.Design;

using vmse = Lorralor.Assemble.Model.Serializer;

using Connector = Lorralor.Assemble.Model.Connect.PortConnector;
using ConnectorValueTypes = Lorralor.Assemble.Model.Connect.PortConnectorValueTypes;
using ConnectorValues = Lorralor.Assemble.Model.Connect.PortConnectorValues;
using DoubleN = Lorralor.Assemble.Model.Common.DoubleN;
using FunctionBlock = Lorralor.Assemble.Model.Connect.FunctionBlockMfc;
using DateNTimeFunktions;
using Lorralor.Assemble.Model.Common;

#endregion //Using directives

namespace Lorralor.Assemble.Model.Ports.Logic
{
    public class TimeRangePortMfc : LogicPortBaseMfc, vmse.ISerializeMfc
    {     

        /// <summary>
        /// Timed command whose delegate runs ComputeResult(Object); DelayTimer enqueues it for the
        /// next range edge and DisposeTimer cancels it. It is created once and reused for every
        /// schedule.
        /// </summary>
        Lorralor.Assemble.Model.Communication.TimedCommandItem numberToCompute;
        public vmcv.PortConnector TimeRange;
        public vmcv.PortConnector Year;
        public vmcv.PortConnector CalendarWeek;
        public vmcv.PortConnector NextSwitchMinutes;
        public vmcv.PortConnector NextSwitchDate;
        public vmcv.PortConnector LastSwitchMinutes;
        public vmcv.PortConnector LastSwitchDate;
        public vmcv.PortConnector ParTimeFormat;
        public vmcv.PortConnector NextSwitchString;
        public vmcv.PortConnector LastSwitchString;
        /// <summary>
        /// When true, value changes of the time inputs no longer trigger a recomputation; see
        /// TimeRange_ValueChanged.
        /// </summary>
        bool ignoreTimeRangeRenew;
        /// <summary>
        /// Start and stop of the range found by the last computation; DateTime.MinValue means
        /// nothing was found. Both are reset by ComputeResult and SchemaStopping.
        /// </summary>
        DateTime startTimeRange = DateTime.MinValue;
        DateTime stopTimeRange = DateTime.MinValue;
        /// <summary>
        /// Latest range end that already lies in the past, kept as the maximum across all inputs by
        /// FindCurrentRange; it feeds the last switch outputs while outside a range.
        /// </summary>
        DateTime lastSwitchTime = DateTime.MinValue;
        /// <summary>
        /// Dynamic time range inputs with ConIDs from 0x20 upward, rebuilt by
        /// MultiConnectorCountChanged; it starts empty, so the loop in FindCurrentRange does
        /// nothing until then.
        /// </summary>
        Connector[] multiInput = new Connector[] { };
        /// <summary>
        /// Placeholder written to the switch string outputs whenever no formatted time can be
        /// produced.
        /// </summary>
        vmcc.DoubleN timeFormatNan = new vmcc.DoubleN(DateTimeFunctions.DateTime_Zero);
        /// <summary>
        /// Culture passed to ToString when switch times are formatted with ParTimeFormat, so day
        /// and month names come out in German.
        /// </summary>
        CultureInfo culturInfo = new CultureInfo("de-DE");
        /// <summary>
        /// Leading byte written by Serialize; DeSerialize accepts this value and 0x01.
        /// </summary>
        private const byte vmts_VERSION = 0x02;





        #region enum connectors
        /// <summary>
        /// Connector IDs (ConID) of this port. Multi inputs take MultiInputs plus their index, so
        /// the first one is 0x20; ConnectorValueChanged treats every ConID from 0x20 up as a time
        /// range input.
        /// </summary>
        public enum Connectors : byte
        {
            Current = 0x01,
            Freigabe = 0x02,

            TimeRange = 0x0B,
            CalendarWeek = 0x0C,
            Year = 0x0D,

            NextSwitchMinutes = 0x0E,
            NextSwitchDate = 0x0F,
            LastSwitchMinutes = 0x10,
            LastSwitchDate = 0x11,
            ParTimeFormat = 0x12,
            NextSwitchString = 0x13,
            LastSwitchString = 0x14,
            MultiInputs = 0x20

        }
        #endregion

        public TimeRangePortMfc(FunctionBlock fb, UInt16 iFBAddress)
            : base(fb, iFBAddress, PortTypes.TimeRange)
        {
            Current = new Connector(this, (byte)Connectors.Current, false, true, ConnectorValueTypes.Boolean)
            {
                CanChangeLimits = false
            };
            TimeRange = new Connector(this, (byte)Connectors.TimeRange, true, false, ConnectorValueTypes.TimeRange)
            {
                CanChangeLimits = false,
                Send2Flash = true
            };
            // Optional filter: when it has a value, ComputeResult only matches in this week number
            // of the current year, with limits 1 to 53.
            CalendarWeek = new Connector(this, (byte)Connectors.CalendarWeek, false, false, new ConnectorValues(ConnectorValueTypes.Number, 0, 1, 53))
            {
                Send2Flash = true,
                CanChangeLimits = false
            };
            // Optional filter on the calendar year, limited to 2000 to 2999.
            Year = new Connector(this, (byte)Connectors.Year, false, false, new ConnectorValues(ConnectorValueTypes.Number, 0, 2000, 2999))
            {
                Send2Flash = true,
                CanChangeLimits = false
            };
            // Must run before the list additions below, because it creates ParTimeFormat and the
            // switch outputs, which would otherwise still be null here.
            ConnectorCount_Changed();

            ConnectorList.Add(CalendarWeek);
            ConnectorList.Add(Year);
            // Schemas from version 0x17 on carry the time format parameter and the next/last
            // switch outputs; older schemas still get the objects, but they are not added to the
            // list.
            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 0x17)
            {
                ConnectorList.Add(ParTimeFormat);

            }
            ConnectorList.Add(TimeRange, true, true);
            ConnectorList.Add(Current);

            if (FunctionBlock != null && FunctionBlock.Schema != null &&
                FunctionBlock.Schema.VersionNumber >= 0x17)
            {
                ConnectorList.Add(NextSwitchMinutes);
                ConnectorList.Add(NextSwitchDate);
                ConnectorList.Add(LastSwitchMinutes);
                ConnectorList.Add(LastSwitchDate);
                ConnectorList.Add(NextSwitchString);
                ConnectorList.Add(LastSwitchString);
            }
            numberToCompute = new Lorralor.Assemble.Model.Communication.TimedCommandItem(DateTime.Now, new Lorralor.Assemble.Model.Communication.DelegateTimedCommand(this.ComputeResult), null);
            numberToCompute.Name = "ComputeResult";
            ConnectorCountChanged += new vmcc.RssEventHandler(this.MultiConnectorCountChanged);
            // The setter accepts only 1 to 30 and calls SignalConnectorCountChanged only when the
            // value differs; MultiConnectorCountChanged is already attached when this assignment
            // runs.
            ConnectorCount = 28;
        }



        #region StartStopEvents
        public override void SchemaStarted()
        {
            base.SchemaStarted();
            // Evaluates at once on start; that run schedules all later recomputations.
            this.ComputeResult();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            // Cancels the pending recompute and clears the range state, so a later start does not
            // see old times.
            DisposeTimer();
            this.startTimeRange = DateTime.MinValue;
            this.stopTimeRange = DateTime.MinValue;
            this.lastSwitchTime = DateTime.MinValue;
        }
        #endregion

        /// <summary>
        /// Creates each of the seven optional connectors whose field is null and leaves existing
        /// ones untouched, so SetSerializeCompatiblity can call it again to restore them.
        /// </summary>
        void ConnectorCount_Changed()
        {
            if (this.NextSwitchMinutes == null)
            {
                // 10080 is the number of minutes in one week (7 × 24 × 60).
                this.NextSwitchMinutes = new Connector(this, (byte)Connectors.NextSwitchMinutes, false, true,
              new ConnectorValues(ConnectorValueTypes.Number, 0, 0, 10080))                 // Abstand bis nächsten Pegel
                {
                    CanChangeLimits = false,
                };
            }
            if (this.NextSwitchDate == null)
            {
                // Day number counted from DatePortMfc._minDate and starting at 1, capped at
                // DatePortMfc._maxDays.
                this.NextSwitchDate = new Connector(this, (byte)Connectors.NextSwitchDate, false, true,
                    new ConnectorValues(ConnectorValueTypes.Number, 0, 1, DatePortMfc._maxDays))                 // Datum des nächsten Pegel
                {
                    CanChangeLimits = false
                };
            }
            if (this.LastSwitchDate == null)
            {
                this.LastSwitchDate = new Connector(this, (byte)Connectors.LastSwitchDate, false, true,
             new ConnectorValues(ConnectorValueTypes.Number, 0, 1, DatePortMfc._maxDays))                   // Datum des letzten Pegels
                {
                    CanChangeLimits = false
                };
            }
            if (this.LastSwitchMinutes == null)
            {
                this.LastSwitchMinutes = new Connector(this, (byte)Connectors.LastSwitchMinutes, false, true,
                    new ConnectorValues(ConnectorValueTypes.Number, 0, 0, 10080))                // Abstand bis letzten Pegel
                     {
                         CanChangeLimits = false
                     };
            }
            if (this.ParTimeFormat == null)
            {
                // Format string applied to switch times; it starts with a default format taken
                // from DateTimeFunctions and is sent to flash.
                this.ParTimeFormat = new Connector(this, (byte)Connectors.ParTimeFormat, false, false, ConnectorValueTypes.String)// Zeitformatstring
                {
                    Value = new vmcc.DoubleN(DateTimeFunctions.DateTime_Format4Google_GMTDateTime),
                    Send2Flash = true
                };

            }
            if (this.NextSwitchString == null)
            {
                this.NextSwitchString = new Connector(this, (byte)Connectors.NextSwitchString, false, true, ConnectorValueTypes.String);// Datum und Zeit des nächsten Pegels
            }

            if (this.LastSwitchString == null)
            {
                this.LastSwitchString = new Connector(this, (byte)Connectors.LastSwitchString, false, true, ConnectorValueTypes.String);  // Datum und Zeit des letzten Pegels
            }
        }

        /// <summary>
        /// Schedules numberToCompute at the given tick count but only ever moves it earlier. If it
        /// is already queued for a later time, it is cancelled and enqueued again; if it is queued
        /// for the same or an earlier time, that schedule is kept. Example: queued for 10:05, a
        /// request for 10:01 moves it to 10:01, while a request for 10:10 leaves it at 10:05.
        /// </summary>
        void DelayTimer(long ticks)
        {
            if (this.numberToCompute.InQueue)
            {
                if (this.numberToCompute.StartTicks > ticks)
                {
                    this.FunctionBlock.Schema.CommandQueue.Cancel(this.numberToCompute);
                }
                else
                {
                    return;
                }
            }
            this.numberToCompute.Trace = base.Trace;
            this.FunctionBlock.Schema.CommandQueue.EnqueueTicks(this.numberToCompute, ticks);
        }

        /// <summary>
        /// Chooses which stored times feed the switch outputs. Inside a range (Current at its
        /// maximum), the next switch is the range end and the last switch is its start. Otherwise
        /// the next switch is the upcoming start and the last switch is lastSwitchTime.
        /// DateTime.Now ticks serve as the reference.
        /// </summary>
        void ComputeDates()
        {
            long currentUTCTimeTicks = DateTime.Now.Ticks;
            // A Current without a value counts as outside a range.
            if (this.Current.Value.HasValue)
            {
                if (this.Current.Value.Value == this.Current.Max)
                {
                    this.ComputeDates(currentUTCTimeTicks, this.stopTimeRange);
                    this.ComputeLastDates(currentUTCTimeTicks, this.startTimeRange);
                    return;
                }
            }
            this.ComputeDates(currentUTCTimeTicks, this.startTimeRange);
            this.ComputeLastDates(currentUTCTimeTicks, this.lastSwitchTime);
        }

        /// <summary>
        /// Writes NextSwitchDate, NextSwitchMinutes and NextSwitchString for one switch time, and
        /// returns without writing if any of these connectors or ParTimeFormat is absent.
        /// </summary>
        void ComputeDates(long currentUTCTimeTicks, DateTime ComputedDateTime)
        {
            if (this.NextSwitchDate == null || this.NextSwitchMinutes == null || this.NextSwitchString == null || this.ParTimeFormat == null)
            {
                return;
            }
            // Only a time after the reference and before DatePortMfc._maxDate yields real values.
            if (ComputedDateTime.Ticks > currentUTCTimeTicks && ComputedDateTime < DatePortMfc._maxDate)
            {
                // 864000000000 ticks make one day, so this gives a 1-based day number: a switch on
                // the same calendar date as _minDate gives 1, and one ten days later gives 11.
                this.NextSwitchDate.Value = (DoubleN)(double)(((ComputedDateTime.Date.Ticks - DatePortMfc._minDate.Ticks) / 864000000000L) + 1L);

                // 600000000 ticks make one minute and the division truncates, so a switch 90.5
                // minutes ahead gives 90.
                this.NextSwitchMinutes.Value = (DoubleN)(double)((ComputedDateTime.Ticks - currentUTCTimeTicks) / 600000000L);
                if (this.ParTimeFormat != null)
                {
                    if (this.ParTimeFormat.Value.HasValue)
                    {
                        string timeformatstring = this.ParTimeFormat.Value.ToString();
                        if (!string.IsNullOrWhiteSpace(timeformatstring))
                        {
                            // The time is taken to UTC and shown in the schema's time zone before
                            // it is formatted.
                            DateTime LocalDateTime = TimeZoneInfo.ConvertTimeFromUtc(ComputedDateTime.ToUniversalTime(), FunctionBlock.Schema.SchemaTimeZone);
                            this.NextSwitchString.Value = new DoubleN(LocalDateTime.ToString(timeformatstring, this.culturInfo));
                        }
                        else
                        {
                            // An empty or whitespace format string yields the placeholder instead
                            // of a formatted time.
                            this.NextSwitchString.Value = this.timeFormatNan;
                        }
                    }
                    else
                    {
                        this.NextSwitchString.Value = this.timeFormatNan;
                    }
                }
                return;

            }
            else if (ComputedDateTime <= DatePortMfc._maxDate)
            {
                // Reached when the time is not in the future, such as DateTime.MinValue when no
                // range was found; the outputs then carry the MinNeg null reason and the
                // placeholder.
                this.NextSwitchDate.Value = (DoubleN)NullReasons.MinNeg;
                this.NextSwitchMinutes.Value = (DoubleN)NullReasons.MinNeg;
                this.NextSwitchString.Value = this.timeFormatNan;
              
            }
            else
            {
              
                // A time beyond _maxDate, such as DateTime.MaxValue from inputs without a valid
                // range, gives the MaxPos null reason.
                this.NextSwitchDate.Value = (DoubleN)NullReasons.MaxPos;
                this.NextSwitchMinutes.Value = (DoubleN)NullReasons.MaxPos;
                this.NextSwitchString.Value = this.timeFormatNan;
            }
        }

        /// <summary>
        /// Mirror of ComputeDates for the last switch outputs. A time before the reference and
        /// after DatePortMfc._minDate gives a day number and the whole minutes elapsed, with the
        /// same formatting rules.
        /// </summary>
        void ComputeLastDates(long currentUTCTimeTicks, DateTime ComputedDateTime)
        {
            if (this.LastSwitchDate == null || this.LastSwitchMinutes == null || this.LastSwitchString == null || this.ParTimeFormat == null)
            {
                return;
            }
            if (ComputedDateTime.Ticks < currentUTCTimeTicks && ComputedDateTime > DatePortMfc._minDate)
            {
                this.LastSwitchDate.Value = (DoubleN)(double)(((ComputedDateTime.Date.Ticks - DatePortMfc._minDate.Ticks) / 864000000000L) + 1L);
                // Elapsed minutes, truncated: a switch 2 hours and 59 seconds ago gives 120.
                this.LastSwitchMinutes.Value = (DoubleN)(double)((currentUTCTimeTicks - ComputedDateTime.Ticks) / 600000000L);
                if (this.ParTimeFormat != null)
                {
                    if (this.ParTimeFormat.Value.HasValue)
                    {
                        string timeformatstring = this.ParTimeFormat.Value.ToString();
                        if (!string.IsNullOrWhiteSpace(timeformatstring))
                        {
                            DateTime LocalDateTime = TimeZoneInfo.ConvertTimeFromUtc(ComputedDateTime.ToUniversalTime(), FunctionBlock.Schema.SchemaTimeZone);
                            this.LastSwitchString.Value = new DoubleN(LocalDateTime.ToString(timeformatstring, this.culturInfo));
                        }
                        else
                            this.LastSwitchString.Value = this.timeFormatNan;
                    }
                    else
                        this.LastSwitchString.Value = this.timeFormatNan;
                }
                return;
            }
            else if (ComputedDateTime <= DatePortMfc._minDate)
            {
                // DateTime.MinValue, which means no past switch was found, gives the MinNeg null
                // reason.
                this.LastSwitchDate.Value = (DoubleN)NullReasons.MinNeg;
                this.LastSwitchMinutes.Value = (DoubleN)NullReasons.MinNeg;
                this.LastSwitchString.Value = this.timeFormatNan;
            }
            else
            {

                this.NextSwitchDate.Value = (DoubleN)NullReasons.MaxPos;
                this.NextSwitchMinutes.Value = (DoubleN)NullReasons.MaxPos;
                this.NextSwitchString.Value = this.timeFormatNan;

            }
        }

        #region properties

        /// <summary>
        /// Count of connectors
        /// </summary>
        [vmcc.AttributeManager(vmcc.MessageType.Property, 0x02, vmcc.MessageType.Invoke, 0x19, vmcc.MessageType.Invoke, 0x97),
         vmcc.AttributeManager(vmcc.MessageType.Property, 0x24, vmcc.MessageType.Invoke, 0xa1, vmcc.MessageType.Invoke, 0xa2)]
        public override UInt16 ConnectorCount
        {
            get
            {
                return base.ConnectorCount;
            }
            set
            {
                // Only values from 1 to 30 that differ from the current count are taken; anything
                // else is ignored without notice, and only a real change is signalled.
                if ((value != this._connectorCount) && ((value >= 1) && (value <= 30)))
                {
                    this._connectorCount = value;
                    SignalConnectorCountChanged();
                }
            }
        }

        #endregion

        #region dispose
        public override void Dispose()
        {
            // The handler is removed with a new delegate instance; delegate equality compares
            // target and method, so this detaches the one added in the constructor.
            ConnectorCountChanged -= new vmcc.RssEventHandler(this.MultiConnectorCountChanged);

            DisposeConnector(ref TimeRange);
            DisposeConnector(ref ParTimeFormat);
            DisposeConnector(ref Year);
            DisposeConnector(ref CalendarWeek);

            DisposeConnector(ref NextSwitchMinutes);
            DisposeConnector(ref NextSwitchDate);
            DisposeConnector(ref LastSwitchMinutes);
            DisposeConnector(ref LastSwitchDate);
            DisposeConnector(ref NextSwitchString);
            DisposeConnector(ref LastSwitchString);

            DisposeConnectors(multiInput);
            base.Dispose();
        }
        #endregion

        #region set values manually
        /// <summary>
        /// Sets the value of a multi input addressed by its index. The ConID is 0x20 + index cast
        /// to byte, so index 0 reaches the first multi input; an unknown ConID is ignored.
        /// </summary>
        public void SetTimeRangeValue(byte index, DoubleN value)
        {
            vmcv::PortConnector connector = this.ConnectorList.FindConnectorByConID((byte)(index + 0x20));
            if (connector != null)
            {
                connector.Value = value;
            }
        }

        /// <summary>
        /// Uses the same addressing as the overload above, but writes into the value held for the
        /// given modus through GetModusValue.
        /// </summary>
        public void SetTimeRangeValue(byte index, int modus, DoubleN value)
        {
            vmcv::PortConnector connector = this.ConnectorList.FindConnectorByConID((byte)(index + 0x20));
            if (connector != null)
            {
                connector.GetModusValue(modus).Value = value;
            }
        }
        #endregion

        #region connectors
        void MultiConnectorCountChanged(object parameter)
        {
            // Lets the base class fit multiInput to the current connector count, creating new
            // inputs through CreateMultiInput.
            ManageMultiPortConnector(ref this.multiInput, new CreateMultiPortConnector(this.CreateMultiInput), true, true);
        }

        vmcv::PortConnector CreateMultiInput(int index)
        {
            // One extra time range input with ConID 0x20 + index; like TimeRange, it is sent to
            // flash and its limits are fixed.
            vmcv::PortConnector connector = new vmcv::PortConnector(this, (byte)((byte)(Connectors.MultiInputs) + index), true, false, ConnectorValueTypes.TimeRange);
            connector.CanChangeLimits = false;
            connector.Send2Flash = true;
            connector.AlternateValueTypes = new ConnectorValueTypes[] { ConnectorValueTypes.TimeRange };
            return connector;
        }


        /// <summary>
        /// Cancels the pending recompute if one is queued; otherwise it does nothing.
        /// </summary>
        void DisposeTimer()
        {
            if (this.numberToCompute.InQueue)
            {
                this.FunctionBlock.Schema.CommandQueue.Cancel(this.numberToCompute);
                if (base.Trace)
                {
                    vmch::MsgMfc.SendTraceMessage(this, "DisposeTimer()");
                }
            }
        }

        public bool IgnoreTimeRangeRenew
        {
            get
            {
                return ignoreTimeRangeRenew;
            }
            set
            {
                ignoreTimeRangeRenew = value;
            }
        }
      
        /// <summary>
        /// Delegate target for the timed command. It runs the computation under the port monitor
        /// and reports OK, because ComputeResult catches its own exceptions.
        /// </summary>
        vmcc.ResultInfo ComputeResult(Object Paramater)
        {
            this.PortMonitorEnter();
            try
            {
                ComputeResult();
                return vmcc.ResultInfo.OK;
            }
            finally
            {
                this.PortMonitorExit();
            }
        }

        /// <summary>
        /// Connector value has changed
        /// </summary> 
        public override void ConnectorValueChanged(vmcv::PortConnector connector)
        {
            this.PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);

                // Only the time range inputs, the week and year filters and the format string
                // cause a recomputation; ConID 0x20 and above covers every multi input.
                if (connector == this.TimeRange ||
                    connector.ConID >= 0x20 ||
                    connector == this.CalendarWeek || connector == this.Year || 
                    connector == this.ParTimeFormat)
                {
                    this.TimeRange_ValueChanged(connector);                  
                }
            }
            catch (Exception exception)
            {
                // Exceptions are reported for the connector instead of reaching the caller.
                vmch::MsgMfc.SendCVCException(connector, exception);
            }
            finally
            {
                this.PortMonitorExit();
            }
          
        }

        void TimeRange_ValueChanged(Object Parameter)
        {
            if (IgnoreTimeRangeRenew)
            {
                return;
            }
            RefreshTimeRange();
        }

        public void RefreshTimeRange()
        {
            // Forces a recomputation regardless of IgnoreTimeRangeRenew.
            ComputeResult();
        }
        /// <summary>
        /// search valid range for current local time (1+ default)
        /// </summary>
        /// <param name="UTCDateTimeNow"></param>
        /// <returns></returns>
        bool FindCurrentRange(DateTime UTCDateTimeNow)
        {

            // Checks the TimeRange input first and then each multi input in order, and stops at
            // the first one whose range contains the given time; that call has already stored
            // startTimeRange and stopTimeRange. Otherwise the earliest upcoming range start across
            // all inputs is kept. An input without a value reports DateTime.MaxValue, which loses
            // every comparison.
            DateTime computesUTCStopdateTime;
            if (FindCurrentRange(this.TimeRange, UTCDateTimeNow, out computesUTCStopdateTime))
            {
                return true;
            }
            for (int index = 0; index < this.multiInput.Length; index++)
            {
                DateTime computeUTCDateTime;
                if (FindCurrentRange(this.multiInput[index], UTCDateTimeNow, out computeUTCDateTime))
                {
                    return true;
                }
                if (computeUTCDateTime.Ticks < computesUTCStopdateTime.Ticks)
                {
                    computesUTCStopdateTime = computeUTCDateTime;
                }
            }
            // A local base offset of zero whole minutes selects the branch that converts the found
            // schema-zone time to UTC; with any other offset the time is stored as it is. Example:
            // an offset of +01:00 is 60 minutes, so the else branch runs.
            if (TimeZoneInfo.Local.BaseUtcOffset.Ticks / 600000000L == 0) //GMT
            {                
                this.startTimeRange = TimeZoneInfo.ConvertTimeToUtc(computesUTCStopdateTime,FunctionBlock.Schema.SchemaTimeZone); ;
            }
            else //not GMT
            {
                this.startTimeRange = computesUTCStopdateTime;
            }
            
            return false;

        }
        /// <summary>
        /// search valid range for current local time (1+ default)
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="UTCDateTimeNow"></param>
        /// <param name="computesUTCStopdateTime"></param>
        /// <returns></returns>
        bool FindCurrentRange(Connector connector, DateTime UTCDateTimeNow, out DateTime computesUTCStopdateTime)
        {
            
            // Defaults to DateTime.MaxValue, so an input without a value never wins the
            // earliest-start comparison in the caller.
            computesUTCStopdateTime = DateTime.MaxValue;
            if (connector.Value.HasValue)
            {
                DateTime computesUTCStartdateTime;
                DateTime computesUTCLastStartdateTime;
                // On success, the first out value is the start of the weekly range that applies to
                // now and the second is its end.
                if (FindCurrentRange(connector.Value, UTCDateTimeNow, out computesUTCStopdateTime, out computesUTCLastStartdateTime))
                {
                    // Inside the range means start inclusive and end exclusive. Example: with a
                    // range from 08:00 to 17:00, 17:00 itself already counts as outside.
                    if (UTCDateTimeNow.Ticks >= computesUTCStopdateTime.Ticks && UTCDateTimeNow.Ticks < computesUTCLastStartdateTime.Ticks)
                    {

                        if (TimeZoneInfo.Local.BaseUtcOffset.Ticks / 600000000L == 0) //GMT
                        {
                            this.startTimeRange = TimeZoneInfo.ConvertTimeToUtc(computesUTCStopdateTime, FunctionBlock.Schema.SchemaTimeZone);
                            this.stopTimeRange = TimeZoneInfo.ConvertTimeToUtc(computesUTCLastStartdateTime, FunctionBlock.Schema.SchemaTimeZone);
                        }
                        else //not GMT
                        {
                            this.startTimeRange = computesUTCStopdateTime;
                            this.stopTimeRange = computesUTCLastStartdateTime;
                        }
                        
                        return true;
                    }
                    else
                    {
                        // Outside the range, the same range's end one week earlier is the most
                        // recent past switch if now is not before it; lastSwitchTime keeps the
                        // latest such time across all inputs.
                        computesUTCStartdateTime = computesUTCLastStartdateTime.AddDays(-7.0);
                        if (UTCDateTimeNow.Ticks >= computesUTCStartdateTime.Ticks)
                        {

                            if (TimeZoneInfo.Local.BaseUtcOffset.Ticks / 600000000L == 0) //GMT
                            {
                                computesUTCStartdateTime = TimeZoneInfo.ConvertTimeToUtc(computesUTCStartdateTime, FunctionBlock.Schema.SchemaTimeZone);
                            }
                            //not GMT => do nothing

                            if (computesUTCStartdateTime.Ticks > this.lastSwitchTime.Ticks)
                            {
                                this.lastSwitchTime = computesUTCStartdateTime;
                            }
                        }
                    }
                }
            }
            // False is also returned after the out value was set to the upcoming start, which the
            // caller uses to find the earliest next start.
            return false;
        }
        #endregion

        #region compute result
        /// <summary>
        /// Recomputes the output. It resets the range state, checks the week and year filters
        /// against schema-local time, searches the ranges, writes Current and the switch outputs,
        /// and schedules the next run. It does nothing while FreigabeEuI is false.
        /// </summary>
        public override void ComputeResult()
        {
          
            this.PortMonitorEnter();
            try
            {
                if (!this.FreigabeEuI)
                {
                    return;
                }
                // Cleared on every run, so the lastSwitchTime maximum and the found range start
                // over each time.
                this.startTimeRange = DateTime.MinValue;
                this.stopTimeRange = DateTime.MinValue;
                this.lastSwitchTime = DateTime.MinValue;
                DateTime weekBeginDateTimenit;
                bool match;
                vmcc.DoubleN calendarWeek;
                
                DateTime currentUTCTime = DateTime.Now;
                // All matching uses the schema's time zone, not the machine's.
                DateTime currentTime = TimeZoneInfo.ConvertTimeFromUtc(currentUTCTime.ToUniversalTime(), FunctionBlock.Schema.SchemaTimeZone);
                int currentDay;
                int weekBeginDay;

                match = true;
                calendarWeek = this.CalendarWeek.Value;
                if (calendarWeek.HasValue)
                {
                    // Day number of the current local time, counted like the switch dates (1 on
                    // _minDate).
                    currentDay = (int)((currentTime.Ticks - DatePortMfc._minDate.Ticks) / 864000000000L) + 1;

                    // Finds the Monday that begins week 1. When 1 January falls on Tuesday to
                    // Thursday, the week starts on the Monday before; Friday to Sunday moves to
                    // the following Monday; Monday stays as it is. Example: 1 January on a Friday
                    // gives a week that begins on 4 January.
                    weekBeginDateTimenit = new DateTime(currentTime.Year, 1 , 1);
                    switch (weekBeginDateTimenit.DayOfWeek)
                    {
                        case DayOfWeek.Tuesday: weekBeginDateTimenit = weekBeginDateTimenit.AddDays(-1.0); break;
                        case DayOfWeek.Wednesday: weekBeginDateTimenit = weekBeginDateTimenit.AddDays(-2.0); break;
                        case DayOfWeek.Thursday: weekBeginDateTimenit = weekBeginDateTimenit.AddDays(-3.0); break;
                        case DayOfWeek.Friday: weekBeginDateTimenit = weekBeginDateTimenit.AddDays(3.0); break;
                        case DayOfWeek.Saturday: weekBeginDateTimenit = weekBeginDateTimenit.AddDays(2.0); break;
                        case DayOfWeek.Sunday: weekBeginDateTimenit = weekBeginDateTimenit.AddDays(1.0); break;
                    }
                    weekBeginDay = (int)((weekBeginDateTimenit.Ticks - DatePortMfc._minDate.Ticks) / 864000000000L) + 1;

                    // The week number is the whole weeks since that Monday plus one. Integer
                    // division truncates toward zero, so the early January days before that Monday
                    // also give 1. Example: 15 days after the week start gives 15 / 7 + 1 = 3.
                    if (((currentDay - weekBeginDay) / 7 + 1) != calendarWeek.Value)
                    {
                        match = false;
                    }
                }
                // A Year that has a value different from the current local year also blocks
                // matching.
                if (this.Year.Value.HasValue && (this.Year.Value.Value != currentTime.Year))
                {
                    match = false;
                }
                if (match)
                {
                    if (this.FindCurrentRange(currentTime))
                    {
                        // Inside a range: the output goes to its maximum and the next run is
                        // scheduled for the range end.
                        this.Current.Value = (DoubleN)this.Current.Max;
                        ComputeDates();
                        this.DelayTimer(this.stopTimeRange.Ticks);
                        if (base.Trace)
                        {
                            vmch::MsgMfc.SendTraceMessage(this, "Time range LocalNow=" + currentTime.ToString() + " => TimeRange from UTC=" + this.startTimeRange.ToString() + " to UTC=" + this.stopTimeRange.ToString());
                        }
                    }
                    else
                    {
                        // Outside a range: if the next start lies less than one day (864000000000
                        // ticks) ahead, the next run is scheduled for exactly that time.
                        // Otherwise, including when no start was found (DateTime.MaxValue), it
                        // checks again in one minute.
                        if (this.startTimeRange.Ticks < (currentTime.Ticks + 864000000000L))
                        {
                            this.Current.Value = (DoubleN)this.Current.Min;
                            ComputeDates();

                            this.DelayTimer(this.startTimeRange.Ticks);
                            if (base.Trace)
                            {
                                vmch::MsgMfc.SendTraceMessage(this, "Time range LocalNow=" + currentTime.ToString() + " => TimeRange from UTC=" + this.startTimeRange.ToString());
                            }
                        }
                        else
                        {
                            this.Current.Value = (DoubleN)this.Current.Min;
                            ComputeDates();

                            // 600000000 ticks make one minute.
                            this.DelayTimer(currentUTCTime.Ticks + 600000000L);
                            if (base.Trace)
                            {
                                vmch::MsgMfc.SendTraceMessage(this, "Time range LocalNow=" + currentTime.ToString());
                            }
                        }
                       
                    }
                }
                else
                {
                    // The filters did not match, so the output goes to its minimum and a check
                    // runs every minute, which notices a change of week or year.
                    this.Current.Value = (DoubleN)this.Current.Min;
                    ComputeDates();
                    this.DelayTimer(currentUTCTime.Ticks + 600000000L);
                    if (base.Trace)
                    {
                        vmch::MsgMfc.SendTraceMessage(this, "Time range LocalNow=" + currentTime.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception is reported for the port, and the monitor is still released in
                // finally.
                vmch::MsgMfc.SendCRException(this, exception);
            }
            finally
            {
                this.PortMonitorExit();
            }
            return;
        }

        /// <summary>
        /// Decodes the connector value as a TimeRange. An invalid one gives MaxValue for the first
        /// out value, MinValue for the second, and false; otherwise TimeRange.ToDates computes both
        /// times relative to the given instant.
        /// </summary>
        static bool FindCurrentRange(vmcc.DoubleN timeRangeValue, DateTime UTCDateTimeNow, out DateTime computeStopUTCDateTime, out DateTime computedLastStartUTCDateTime)
                {
            vmcc.TimeRange value = DoubleN.ToTimeRange(timeRangeValue);
            if (!value.IsValid())
            {
                computeStopUTCDateTime = DateTime.MaxValue;
                computedLastStartUTCDateTime = DateTime.MinValue;
                return false;
            }
            return (value.ToDates(UTCDateTimeNow, out computeStopUTCDateTime, out computedLastStartUTCDateTime));
        }

        #endregion

        /// <summary>
        /// For serialize version V500 and older, the seven connectors introduced later are removed.
        /// For newer versions they are recreated when needed and added only when their ConID is not
        /// yet in the list, so repeated calls add no duplicates.
        /// </summary>
        public override void SetSerializeCompatiblity(vmcv::SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);
            if (version <= vmcv.SerializeVersion.V500)
            {
                RemoveNewFeatureConnector(ref this.NextSwitchMinutes);
                RemoveNewFeatureConnector(ref this.NextSwitchDate);

                RemoveNewFeatureConnector(ref this.LastSwitchMinutes);
                RemoveNewFeatureConnector(ref this.LastSwitchDate);
                RemoveNewFeatureConnector(ref this.ParTimeFormat);
                RemoveNewFeatureConnector(ref this.NextSwitchString);
                RemoveNewFeatureConnector(ref this.LastSwitchString);
                return;
            }
            this.ConnectorCount_Changed();
            if (this.ConnectorList.FindConnectorByConID((byte)Connectors.NextSwitchMinutes) == null)
            {
                this.ConnectorList.Add(this.NextSwitchMinutes);
            }
            if (this.ConnectorList.FindConnectorByConID((byte)Connectors.NextSwitchDate) == null)
            {
                this.ConnectorList.Add(this.NextSwitchDate);
            }

            if (this.ConnectorList.FindConnectorByConID((byte)Connectors.LastSwitchMinutes) == null)
            {
                this.ConnectorList.Add(this.LastSwitchMinutes);
            }
            if (this.ConnectorList.FindConnectorByConID((byte)Connectors.LastSwitchDate) == null)
            {
                this.ConnectorList.Add(this.LastSwitchDate);
            }
            if (this.ConnectorList.FindConnectorByConID((byte)Connectors.ParTimeFormat) == null)
            {
                this.ConnectorList.Add(this.ParTimeFormat);
            }
            if (this.ConnectorList.FindConnectorByConID((byte)Connectors.NextSwitchString) == null)
            {
                this.ConnectorList.Add(this.NextSwitchString);
            }
            if (this.ConnectorList.FindConnectorByConID((byte)Connectors.LastSwitchString) == null)
            {
                this.ConnectorList.Add(this.LastSwitchString);
            }
        }







        public void Serialize(vmse::SerializeMfc serializer, Stream stream)
        {
            // The class version byte is written before the base data.
            stream.WriteByte(vmts_VERSION);
            base.Serialize(serializer, stream);
        }

        /// <summary>
        /// Version 0x01 data carries an extra legacy block after the base data, while 0x02 has only
        /// base data. At the end of the stream ReadByte returns -1, which the byte cast turns into
        /// 0xFF, so the default case throws NotSupportedException.
        /// </summary>
        public void DeSerialize(vmse::SerializeMfc serializer, Stream stream)
        {
            byte version;
            version = (byte)stream.ReadByte();
            switch (version)
            {
                case 0x01: // vmts.VERSION_1
                    base.DeSerialize(serializer, stream);
                    this.DeSerializeSpecial_V01(serializer, stream);
                    break;
                case vmts_VERSION:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("TimeRangePortMfc::DeSerialize: Versionsnummer=0x" + version.ToString());
            }
        }
        /// <summary>
        /// Reads the legacy block: a nested version byte, a status flag that is read and dropped,
        /// and then the id 0x1F block.
        /// </summary>
        private void DeSerializeSpecial_V01(vmse::SerializeMfc serializer, Stream stream)
        {
            byte version;
            version = (byte)stream.ReadByte();
            switch (version)
            {
                case 0x01: // vmts.VERSION_1
                    serializer.DeSerializeBool(stream); // Status
                    this.DeSerializeId_0x1F_Version_0x01(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("TimeRangePortMfc::DeSerializeSpecial_V01: Versionsnummer=0x" + version.ToString());
            }
        }

        /// <summary>
        /// Reads a count followed by that many DoubleN values; they are read only so the stream
        /// position stays correct, and they are not stored.
        /// </summary>
        private void DeSerializeId_0x1F_Version_0x01(vmse::SerializeMfc serializer, Stream stream)
        {
            byte version;
            version = (byte)stream.ReadByte();
            if (version == 0x01) // vmts.VERSION_1:
            {
                uint count;
                count = serializer.DeSerializeCount(stream);
                DoubleN[] values = new DoubleN[count];
                for (int i = 0; i < (long)count; i++)
                {
                    values[i].DeSerialize(serializer, stream);
                }
            }
            else
            {
                throw new NotSupportedException("TimeRangePortMfc::DeSerializeSpecial_V01: Versionsnummer=0x" + version.ToString());
            }
        }
    }
}
