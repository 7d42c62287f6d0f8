/*
 * Publishes hourly electricity prices from AwattarService as connector values of a function block,
 * covering 48 hourly slots counted from the schema's local midnight. When the port is enabled,
 * ComputeResult queues LoadPrices on the thread pool. LoadPrices fetches prices, fills the hourly
 * connectors, writes them to a timetable file and reloads that file to compare it with the
 * connectors. UpdateOutputs then derives the current price, the minimum and maximum over a
 * configurable window, and the current price as a percentage. The saved file seeds the hourly
 * connectors when the service is first created, and PortMonitorEnter/Exit guards requestQueued
 * against concurrent access.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication.Awattar;
using Lorralor.Assemble.Model.Compatibility;
using PC = Lorralor.Assemble.Model.Connect.PortConnector;
using PCV = Lorralor.Assemble.Model.Connect.PortConnectorValues;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    public class AwattarPortMfc : LogicPortBaseMfc, ITimedGetValue, ISerializeMfc, IDisposable
    {
        /// <summary>
        /// Connector IDs. HourlyPrices is a base ID, so hourly slot i gets ID 32 + i, giving IDs 32
        /// to 79 for the 48 slots.
        /// </summary>
        public enum Connectors : byte
        {
            Current = 1,
            Freigabe = 2,
            CurrentPrice = 11,
            CurrentPricePercent = 12,
            MinPrice = 13,
            MaxPrice = 14,
            AvailableHours = 15,
            StartHour = 16,
            NumberOfHours = 17,
            MinHour = 18,
            MaxHour = 19,
            CurrentHour = 20,
            HourlyPrices = 32
        }

        private PC currentPriceConnector;
        private PC currentPricePercentConnector;
        private PC minPriceConnector;
        private PC maxPriceConnector;
        private PC availableHoursConnector;
        private PC startHourConnector;
        private PC numberOfHoursConnector;
        private PC minHourConnector;
        private PC maxHourConnector;
        private PC currentHourConnector;
        /// <summary>
        /// Slot i holds the price of the hour that starts i hours after the schema's local
        /// midnight, so 0 to 23 is today and 24 to 47 is the following day. UpdateOutputs indexes
        /// this array with the local hour, which depends on that layout.
        /// </summary>
        private PC[] hourlyPriceConnectors = new PC[48];
        private AwattarService awattarService;
        private String timetableFilename;
        /// <summary>
        /// UTC tick value until which a still-pending request blocks a new one. It is set one hour
        /// after a request is queued.
        /// </summary>
        private long nextRequestTicks;
        /// <summary>
        /// True from a successful queue in ComputeResult until the end of LoadPrices.
        /// OnFreigabeChanged also clears it.
        /// </summary>
        private bool requestQueued = false;
        /// <summary>
        /// Log text passed to TimetableManager. Its contents are appended to the exception messages
        /// for pruning failures.
        /// </summary>
        private StringBuilder timetableLog = new StringBuilder();
        /// <summary>
        /// Format byte that Serialize writes ahead of the base data. DeSerialize accepts only the
        /// value 1.
        /// </summary>
        private byte serializeVersion = 1;

        public AwattarPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Awattar)
        {
            Initialize();
        }

        public AwattarPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            Initialize();
        }

        /// <summary>
        /// Zeigt an oder legt fest, ob diagnostische Meldungen an das Ablaufprotokoll gesendet werden.
        /// </summary>
        public override bool Trace
        {
            get
            {
                return base.Trace;
            }

            // Also passes the flag to the service so its diagnostics follow the port. The service
            // stays null until InitializeService runs, which is why OnFreigabeChanged and
            // LoadPrices copy Trace again once it exists.
            set
            {
                if (awattarService != null)
                {
                    awattarService.Trace = value;
                }

                base.Trace = value;
            }
        }

        private void Initialize()
        {
            // File that stores the fetched prices between runs. It is read in InitializeService
            // and rewritten in LoadPrices.
            timetableFilename = TimetableManager.GetTimetableFilename(ck.yj(-1314877007), ck.yj(-1314877013), ck.yj(-1314877095));

            GetValueInterval = 600;
            // Boolean output that UpdateOutputs sets to Max while the service reports IsOnline and
            // to Min otherwise. It starts at 0 and is not sent to flash.
            Current = new PC(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            Current.Value = 0d;
            Current.Send2Flash = false;

            currentPriceConnector = new PC(this, (byte)Connectors.CurrentPrice, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 2, -10000, 10000));
            currentPricePercentConnector = new PC(this, (byte)Connectors.CurrentPricePercent, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 100));
            currentPricePercentConnector.CanChangeLimits = false;
            minPriceConnector = new PC(this, (byte)Connectors.MinPrice, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 2, -10000, 10000));
            maxPriceConnector = new PC(this, (byte)Connectors.MaxPrice, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 2, -10000, 10000));
            availableHoursConnector = new PC(this, (byte)Connectors.AvailableHours, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 48));
            availableHoursConnector.CanChangeLimits = false;
            // Creates the hour connectors and all 48 hourly connectors unconditionally, so those
            // fields are never null even when the connectors are not listed. UpdateOutputs relies
            // on that for hourlyPriceConnectors.
            CreateNewFeatureConnectors();

            ConnectorList.Add(Current);
            ConnectorList.Add(currentPriceConnector);
            ConnectorList.Add(currentPricePercentConnector);
            ConnectorList.Add(minPriceConnector);
            ConnectorList.Add(maxPriceConnector);
            ConnectorList.Add(availableHoursConnector);

            // Older schemas do not list the newer connectors, so they keep their original
            // connector set. SetSerializeCompatiblity can add or remove these connectors later.
            if ((FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 31))     // 28.9.2021 Version 31 hinzugefügt
            {
                ConnectorList.Add(startHourConnector);
                ConnectorList.Add(numberOfHoursConnector);
                ConnectorList.Add(currentHourConnector);
                ConnectorList.Add(minHourConnector);
                ConnectorList.Add(maxHourConnector);

                for (int i = 0; i < 48; i++)
                {
                    ConnectorList.Add(hourlyPriceConnectors[i]);
                }
            }
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();

            // Requests prices as soon as the schema starts, without waiting for the timed
            // GetPortValue call.
            if (FreigabeEIC)
            {
                ComputeResult();
            }
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
        }

        public override void Dispose()
        {
            // Releases each connector this class created, including the 48 hourly ones, before the
            // base class disposes the rest.
            DisposeConnector(ref currentPriceConnector);
            DisposeConnector(ref currentPricePercentConnector);
            DisposeConnector(ref minPriceConnector);
            DisposeConnector(ref maxPriceConnector);
            DisposeConnector(ref availableHoursConnector);
            DisposeConnector(ref startHourConnector);
            DisposeConnector(ref numberOfHoursConnector);
            DisposeConnector(ref currentHourConnector);
            DisposeConnector(ref minHourConnector);
            DisposeConnector(ref maxHourConnector);

            for (int i = 0; i < 48; i++)
            {
                DisposeConnector(ref hourlyPriceConnectors[i]);
            }

            base.Dispose();
        }

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();

                // The service is created and prices are requested only when the port becomes
                // enabled. Disabling changes nothing here.
                if (FreigabeEuI)
                {
                    // Finds the UTC instant of the local midnight. For example, at 23:30 UTC with
                    // an offset of +2 h, local time is 01:30 the next day, local midnight is 00:00
                    // that day, and schemaToday becomes 22:00 UTC on the original UTC day.
                    DateTime now = DateTime.UtcNow;
                    TimeSpan ts = FunctionBlock.Schema.SchemaTimeZone.GetUtcOffset(now);
                    DateTime localNow = now + ts;
                    DateTime localToday = localNow.Date;
                    DateTime schemaToday = localToday - ts;

                    InitializeService(schemaToday);

                    if (awattarService != null)
                    {
                        // Clears a pending throttle so the following ComputeResult is not skipped
                        // by an earlier request.
                        requestQueued = false;
                        awattarService.Trace = Trace;

                        ComputeResult();
                    }
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Does work only on the first call, while awattarService is still null. It loads the saved
        /// timetable, prunes schedules older than schemaToday and saves the result, then copies
        /// each remaining schedule into its hourly slot. Load errors are reported but do not stop
        /// the service from being created.
        /// </summary>
        private void InitializeService(DateTime schemaToday)
        {
            if (awattarService == null)
            {
                try
                {
                    Timetable timetable = TimetableManager.LoadTimetable(timetableFilename);

                    if (timetable != null && timetable.Schedules.Count > 0)
                    {
                        try
                        {
                            TimetableManager.RemoveOldSchedulesAndSave(timetable, schemaToday, timetableFilename, timetableLog);
                        }
                        catch (Exception e)
                        {
                            MsgMfc.SendExceptionMessage(this, ck.yj(-1314877108) + timetableLog.ToString(), e);
                        }

                        for (int i = 0; i < timetable.Schedules.Count; i++)
                        {
                            Schedule schedule = timetable.Schedules[i];
                            // Hours between the schedule and local midnight. For example, a
                            // schedule 25 h after schemaToday lands in slot 25, while one 3 h
                            // before gives -3 and is skipped. Integer division truncates toward
                            // zero, so a timestamp 30 minutes before midnight maps to slot 0.
                            int offset = (int)((schedule.Timestamp.Ticks - schemaToday.Ticks) / TimeSpan.TicksPerHour);

                            if (offset >= 0 && offset < hourlyPriceConnectors.Length)
                            {
                                hourlyPriceConnectors[offset].Value = schedule.Value;
                            }
                        }

                        LogMfc.Debug(ck.yj(-1314877153) + timetable.Schedules.Count.ToString() + ck.yj(-1314877124));
                    }
                }
                catch (Exception e)
                {
                    MsgMfc.SendExceptionMessage(this, ck.yj(-1314877139), e);
                }

                // Two region codes select the German instance, and every other region uses the
                // Austrian one.
                if (FunctionBlock.Schema.TwoLetterISORegionName == ck.yj(-1314876733) || FunctionBlock.Schema.TwoLetterISORegionName == ck.yj(-1314703967))
                {
                    awattarService = AwattarService.GetGermanInstance();
                }
                else
                {
                    awattarService = AwattarService.GetAustrianInstance();
                }
                awattarService.ResetWaitTimes();
            }
        }

        public override void ConnectorValueChanged(PC connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);

                // Only parameter changes recompute the outputs. The recomputation uses the prices
                // already loaded and the current local time, and it makes no new request.
                if (connector.IsParameter)
                {
                    DateTime now = DateTime.UtcNow;
                    TimeSpan ts = FunctionBlock.Schema.SchemaTimeZone.GetUtcOffset(now);
                    DateTime localNow = now + ts;

                    UpdateOutputs(localNow);
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendCVCException(connector, e);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override bool GetPortValue()
        {
            // Returns false while the port is not enabled. Otherwise it triggers ComputeResult,
            // which does its own throttling.
            if (!FreigabeEIC)
            {
                return false;
            }

            ComputeResult();
            return true;
        }

        public override void ComputeResult()
        {
            if (!FreigabeEuI)
            {
                return;
            }

            PortMonitorEnter();
            try
            {
                // Because LoadPrices clears requestQueued when it finishes, this skips only while
                // the previous request is still pending. A request still pending after one hour no
                // longer blocks a new one.
                if (requestQueued && nextRequestTicks >= DateTime.UtcNow.Ticks)
                {
                    return;
                }

                // QueueUserWorkItem returns false if queuing fails. In that case no throttle time
                // is set, and the next call tries again.
                requestQueued = ThreadPool.QueueUserWorkItem(new WaitCallback(LoadPrices));

                if (requestQueued)
                {
                    nextRequestTicks = DateTime.UtcNow.AddHours(1).Ticks;
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(this, ck.yj(-1314876676), e);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and holds the port monitor only in its finally block, so
        /// the network fetch and file work run without the lock.
        /// </summary>
        private void LoadPrices(object unused)
        {
            try
            {
                if (Trace)
                {
                    LogMfc.Debug(ck.yj(-1314876700));
                }

                DateTime now = DateTime.UtcNow;
                TimeSpan ts = FunctionBlock.Schema.SchemaTimeZone.GetUtcOffset(now);
                DateTime localNow = now + ts;
                DateTime localToday = localNow.Date;
                DateTime schemaToday = localToday - ts;
                int offset;

                InitializeService(schemaToday);

                if (awattarService != null)
                {
                    awattarService.Trace = Trace;

                    // schemaToday has Kind Utc, so this gives the Unix time of local midnight.
                    // That value is both the fetch start and the origin for the hour offsets
                    // below.
                    long start = new DateTimeOffset(schemaToday).ToUnixTimeMilliseconds();  // DateTime nach Unix-Timestamp in Millisekunden wandeln
                    awattarService.GetPrices(start);
                    // Divisor that turns a millisecond difference between a price key and start
                    // into a slot index.
                    int diff = 3600000;  // 1h in Millisekunden

                    offset = 0;
                    // With no prices, the method returns before changing any connector or the
                    // file, and it skips UpdateOutputs. The finally block still clears
                    // requestQueued.
                    if (awattarService.TimeRangePrices.Count < 1)
                    {
                        return;
                    }

                    var firstValue = awattarService.TimeRangePrices.First().Value;

                    Timetable timetable = new Timetable()
                    {
                        Device = ck.yj(-1314877013),
                        Unit = ck.yj(-1314876794),
                        Version = ck.yj(-1314779292),
                        Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(firstValue.start_timestamp).UtcDateTime,
                        Schedules = new System.Collections.Generic.List<Schedule>(awattarService.TimeRangePrices.Count)
                    };

                    foreach (var price in awattarService.TimeRangePrices)
                    {
                        // For example, a key equal to start + 7,200,000 ms gives slot 2. Every
                        // price is saved to the timetable, but only slots 0 to 47 update
                        // connectors.
                        offset = (int)((price.Key - start) / diff);
                        timetable.Schedules.Add(new Schedule() { Timestamp = schemaToday.AddHours(offset), Value = price.Value.marketprice });

                        if (offset >= 0 && offset < hourlyPriceConnectors.Length)
                        {
                            hourlyPriceConnectors[offset].Value = price.Value.marketprice;
                        }
                    }

                    // After the loop, offset is the slot of the last price. Every later slot is
                    // set to NoValue, so values from an earlier fetch do not remain. For example,
                    // if the last price is at slot 23, slots 24 to 47 are cleared.
                    offset++;
                    for (; offset < hourlyPriceConnectors.Length; offset++)
                    {
                        hourlyPriceConnectors[offset].Value = NullReasons.NoValue;
                    }

                    try
                    {
                        // A failed save is reported, and processing still goes on to the
                        // verification and output update.
                        TimetableManager.SaveTimetable(timetable, timetableLog, timetableFilename);
                    }
                    catch (Exception e)
                    {
                        MsgMfc.SendExceptionMessage(this, ck.yj(-1314876745), e);
                    }

                    try
                    {
                        // Reloads and prunes the saved file, then counts how many in-range
                        // schedules equal the connector values and how many differ. The counts are
                        // only logged.
                        Timetable loadedTimetable = TimetableManager.LoadTimetable(timetableFilename);
                        if (loadedTimetable != null && loadedTimetable.Schedules.Count > 0)
                        {
                            try
                            {
                                TimetableManager.RemoveOldSchedulesAndSave(loadedTimetable, schemaToday, timetableFilename, timetableLog);
                            }
                            catch (Exception e)
                            {
                                MsgMfc.SendExceptionMessage(this, ck.yj(-1314876850) + timetableLog.ToString(), e);
                            }

                            int checkCount = 0;
                            int differCount = 0;
                            for (int i = 0; i < loadedTimetable.Schedules.Count; i++)
                            {
                                Schedule schedule = loadedTimetable.Schedules[i];
                                int scheduleOffset = (int)((schedule.Timestamp.Ticks - schemaToday.Ticks) / TimeSpan.TicksPerHour);

                                if (scheduleOffset >= 0 && scheduleOffset < hourlyPriceConnectors.Length)
                                {
                                    if (hourlyPriceConnectors[scheduleOffset].Value == (DoubleN)schedule.Value)
                                    {
                                        checkCount++;
                                    }
                                    else
                                    {
                                        differCount++;
                                    }
                                }
                            }

                            LogMfc.Debug(ck.yj(-1314876911) + loadedTimetable.Schedules.Count.ToString() + ck.yj(-1314876877) + checkCount.ToString() + ck.yj(-1314876456) + differCount.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        MsgMfc.SendExceptionMessage(this, ck.yj(-1314877139), e);
                    }
                }

                // Runs even when the service is null, in which case Current is set to Min.
                UpdateOutputs(localNow);
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(this, ck.yj(-1314876676), e);
            }
            finally
            {
                // Clears the flag under the monitor so that the next ComputeResult can queue a new
                // request.
                PortMonitorEnter();
                try
                {
                    requestQueued = false;
                }
                finally
                {
                    PortMonitorExit();
                }
            }
        }

        /// <summary>
        /// Expects the local time. Current reflects IsOnline and the current price is the slot for
        /// the local hour. The min/max window starts at the StartHour value, or at the current hour
        /// when StartHour is empty, and spans NumberOfHours, defaulting to 48.
        /// </summary>
        private void UpdateOutputs(DateTime now)
        {
            if (awattarService == null)
            {
                Current.Value = Current.Min;
            }
            else
            {
                Current.Value = awattarService.IsOnline ? Current.Max : Current.Min;
            }

            if (currentHourConnector != null)
            {
                currentHourConnector.Value = now.Hour;
            }
            currentPriceConnector.Value = hourlyPriceConnectors[now.Hour].Value;

            int startHour = now.Hour;
            if (startHourConnector != null)
            {
                if (startHourConnector.Value.HasValue)
                {
                    startHour = (int)startHourConnector.Value.Value;
                }
            }

            int numberOfHours = hourlyPriceConnectors.Length;
            if (numberOfHoursConnector != null)
            {
                if (numberOfHoursConnector.Value.HasValue)
                {
                    numberOfHours = (int)numberOfHoursConnector.Value.Value;
                }
            }
            // The window end is capped at 48. For example, start 20 with 10 hours gives slots 20
            // to 29, while start 40 with 20 hours ends at slot 47.
            int toHour = startHour + numberOfHours;
            if (toHour > hourlyPriceConnectors.Length)
            {
                toHour = hourlyPriceConnectors.Length;
            }

            // The three loops together cover every slot, so AvailableHours counts all hours that
            // have a price, not just those in the window.
            int count = 0;
            for (int i = 0; i < startHour; i++)
            {
                if (hourlyPriceConnectors[i].Value.HasValue)
                {
                    count++;
                }
            }

            // Sentinel values: if no slot in the window has a price, minPrice stays above maxPrice
            // and the else branch reports Error.
            double minPrice = Double.MaxValue;
            double maxPrice = Double.MinValue;
            int minHour = 0;
            int maxHour = 0;
            for (int i = startHour; i < toHour; i++)
            {
                if (hourlyPriceConnectors[i].Value.HasValue)
                {
                    double value = hourlyPriceConnectors[i].Value.Value;

                    // Strict comparisons keep the earliest hour when prices tie.
                    if (value > maxPrice)
                    {
                        maxPrice = value;
                        maxHour = i;
                    }

                    if (value < minPrice)
                    {
                        minPrice = value;
                        minHour = i;
                    }
                    count++;
                }
            }

            for (int i = toHour; i < hourlyPriceConnectors.Length; i++)
            {
                if (hourlyPriceConnectors[i].Value.HasValue)
                {
                    count++;
                }
            }

            availableHoursConnector.Value = count;

            if (minPrice <= maxPrice)
            {
                minPriceConnector.Value = minPrice;
                if (minHourConnector != null)
                {
                    minHourConnector.Value = minHour;
                }
                maxPriceConnector.Value = maxPrice;
                if (maxHourConnector != null)
                {
                    maxHourConnector.Value = maxHour;
                }

                if (currentPriceConnector.Value.HasValue)
                {
                    // For example, with min 10, max 30 and a current price of 15, the result is
                    // (15 - 10) / 20 * 100 = 25.
                    currentPricePercentConnector.Value = (currentPriceConnector.Value - (DoubleN)minPrice) / (DoubleN)(maxPrice - minPrice) * (DoubleN)100d;
                }
                else
                {
                    currentPricePercentConnector.Value = NullReasons.Error;
                }
            }
            else // noch keine Preise da
            {
                minPriceConnector.Value = NullReasons.Error;
                maxPriceConnector.Value = NullReasons.Error;
                if (minHourConnector != null)
                {
                    minHourConnector.Value = NullReasons.Error;
                }
                if (maxHourConnector != null)
                {
                    maxHourConnector.Value = NullReasons.Error;
                }
                currentPricePercentConnector.Value = NullReasons.Error;
            }
        }

        /// <summary>
        /// Creates only the connectors that are missing, so it can run repeatedly. StartHour and
        /// NumberOfHours are created with both direction flags off, unlike the other outputs.
        /// Send2Flash is set again on every hourly connector on each call.
        /// </summary>
        private void CreateNewFeatureConnectors()
        {
            if (minHourConnector == null)
            {
                minHourConnector = new PC(this, (byte)Connectors.MinHour, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 48));
                minHourConnector.CanChangeLimits = false;
            }
            if (maxHourConnector == null)
            {
                maxHourConnector = new PC(this, (byte)Connectors.MaxHour, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 48));
                maxHourConnector.CanChangeLimits = false;
            }
            if (currentHourConnector == null)
            {
                currentHourConnector = new PC(this, (byte)Connectors.CurrentHour, false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 48));
                currentHourConnector.CanChangeLimits = false;
            }
            if (startHourConnector == null)
            {
                startHourConnector = new PC(this, (byte)Connectors.StartHour, false, false, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 48));
                startHourConnector.CanChangeLimits = false;
            }
            if (numberOfHoursConnector == null)
            {
                numberOfHoursConnector = new PC(this, (byte)Connectors.NumberOfHours, false, false, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 48));
                numberOfHoursConnector.CanChangeLimits = false;
            }

            for (int i = 0; i < 48; i++)
            {
                if (hourlyPriceConnectors[i] == null)
                {
                    hourlyPriceConnectors[i] = new PC(this, (byte)((int)Connectors.HourlyPrices + i), false, true, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 2, -10000, 10000));
                }
                hourlyPriceConnectors[i].Send2Flash = true;
            }
        }

        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);

            // Version16 and later add each newer connector whose ConID is not yet listed, which
            // avoids duplicates. Older versions remove them from the list. The hourly fields
            // themselves stay allocated either way, which UpdateOutputs needs.
            if (version >= SerializeVersion.Version16)
            {
                CreateNewFeatureConnectors();

                if (ConnectorList.FindConnectorByConID((ushort)Connectors.StartHour) == null)
                {
                    ConnectorList.Add(startHourConnector);
                }

                if (ConnectorList.FindConnectorByConID((ushort)Connectors.NumberOfHours) == null)
                {
                    ConnectorList.Add(numberOfHoursConnector);
                }

                if (ConnectorList.FindConnectorByConID((ushort)Connectors.CurrentHour) == null)
                {
                    ConnectorList.Add(currentHourConnector);
                }

                if (ConnectorList.FindConnectorByConID((ushort)Connectors.MinHour) == null)
                {
                    ConnectorList.Add(minHourConnector);
                }

                if (ConnectorList.FindConnectorByConID((ushort)Connectors.MaxHour) == null)
                {
                    ConnectorList.Add(maxHourConnector);
                }

                for (int i = 0; i < 48; i++)
                {
                    if (ConnectorList.FindConnectorByConID((ushort)((int)Connectors.HourlyPrices + i)) == null)
                    {
                        ConnectorList.Add(hourlyPriceConnectors[i]);
                    }
                }
            }
            else
            {
                RemoveNewFeatureConnector(ref startHourConnector);
                RemoveNewFeatureConnector(ref numberOfHoursConnector);
                RemoveNewFeatureConnector(ref currentHourConnector);
                RemoveNewFeatureConnector(ref minHourConnector);
                RemoveNewFeatureConnector(ref maxHourConnector);

                for (int i = 0; i < 48; i++)
                {
                    if (hourlyPriceConnectors[i] != null)
                    {
                        ConnectorList.Remove(hourlyPriceConnectors[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The version byte must come first, because DeSerialize reads it before handing the stream
        /// to the base class.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at the end of the stream, which casts to 255 and ends in the
            // NotSupportedException.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException(ck.yj(-1314876460) + version.ToString());
            }
        }
    }
}
