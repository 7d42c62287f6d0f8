/*
 * Runs a timer that fires once a minute, scans the StatisticExportQueue table, and turns each due
 * entry into a semicolon-separated CSV of a control system's statistic values. RunExportQueue
 * picks entries in state 1 or 2 and checks their daily, weekly, monthly or custom schedule. It
 * marks each due entry as state 2, calls GetStatisticDataFile, then records state 1, 3 or 5 and
 * stamps CreationDate, which later schedule checks read. GetStatisticDataFile works out the date
 * range and loads an optional user column filter. It then has GetStatisticExportData build a table
 * of timestamp rows and connector columns, writes it with ExportCSV into a FileStorage row, and
 * mails it when receivers are set. The caller's SaveChanges stores the file together with the
 * queue entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Lorralor.Assemble.Model.Database;
using System.IO;
using Lorralor.Core;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Serializer;
using System.Globalization;
using ResourceDictionary = System.Windows.ResourceDictionary;
using Connectors = Lorralor.Assemble.ViewModel.Common.Connectors;
using Schema = Lorralor.Assemble.ViewModel.Visualization.Schema;
using SerializeSilverlight = Lorralor.Assemble.ViewModel.Serializer.SerializeSilverlight;
using ConvertPortTypes = Lorralor.Assemble.Model.Ports.Logic.ConvertPortTypes;
using PortTypes = Lorralor.Assemble.Model.Ports.PortTypes;

namespace Lorralor.Assemble.Model.Scheduler
{
    public class StatisticExportScheduler
    {
        /// <summary>
        /// Sends the finished CSV as a mail attachment; GetStatisticDataFile uses it only when an
        /// entry lists receiver addresses.
        /// </summary>
        private EmailScheduler emailScheduler;
        #region System clock-thread

        /// <summary>
        /// Created by Start and dropped by Stop; Elapsed is raised on a thread-pool thread, so each
        /// pass of RunExportQueue runs off the caller's thread.
        /// </summary>
        private System.Timers.Timer timer; // Timer that checks the export queue

        #endregion

        #region members
        /// <summary>
        /// Only adds the opening '# Run Export Queue' info line of each pass; the per-entry log
        /// lines are written whether or not tracing is on.
        /// </summary>
        private bool trace; // Trace this Scheduler

        /// <summary>
        /// Resource dictionaries for connector labels; ExportCSV reads only the first one, and an
        /// empty list makes every label lookup fall back to printing the raw column key.
        /// </summary>
        private List<ResourceDictionary> languages = new List<ResourceDictionary>();

        /// <summary>
        /// Set at the start of a pass and cleared in the finally block, so a tick that arrives
        /// while a pass is still working returns at once instead of starting a second pass.
        /// </summary>
        private bool isRunning; // reentrance flag to make sure the timer handler does not run twice at the same time
        #endregion

        /// <summary>
        /// Takes the label dictionaries and the mail sender; no timer exists until Start is called.
        /// </summary>
        public StatisticExportScheduler(List<ResourceDictionary> languages, EmailScheduler emailClient)
        {
            this.languages = languages;
            emailScheduler = emailClient;
        }

        public bool Trace
        {
            get { return trace; }
            set { trace = value; }
        }

        /// <summary>
        /// Starts the Offline Export Scheduler
        /// </summary>
        public void Start()
        {
            // With 60000 ms, the first pass runs one minute after Start, not at once; AutoReset
            // keeps its default, so the timer keeps firing until Stop.
            timer = new System.Timers.Timer(1000*60); // with a check interval of 60s
            timer.Elapsed += RunExportQueue;
            Compatibility.LogMfc.Debug("Start Scheduler for creating StatisticFiles for german. Runs at " + CultureInfo.CurrentCulture.DisplayName);
            timer.Start();
        }

        /// <summary>
        /// Stops and drops the timer; calling it twice or before Start does nothing because of the
        /// null check. A pass that is already running finishes on its own thread.
        /// </summary>
        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        /// <summary>
        /// Handles one timer tick. It walks every queue entry in state 1 or 2, decides from the
        /// entry's schedule whether it is due, and runs due entries one after another through
        /// GetStatisticDataFile, storing each outcome. All queue changes go through the single
        /// Entities context opened here.
        /// </summary>
        private void RunExportQueue(object sender, ElapsedEventArgs eventArgs)
        {
            if (isRunning)
            {
                return;
            }

            try
            {
                // Lowers the priority of the thread-pool thread running this pass so the export
                // work yields to other threads; the priority is not restored afterwards.
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
                isRunning = true;

                if (Trace)
                {
                    Log.Info("# Run Export Queue");
                }

                var dtNextRun = DateTime.Today;

                using (var entities = new Database.Entities(DataConnection.SystemEFConnection))
                {
                    // Eager-loads the ControlSystem navigation so item.ControlSystem is available
                    // for the log lines and for GetStatisticDataFile.
                    var statisticExportQueueEntities = entities.StatisticExportQueue.Include(nameof(ControlSystem));

                    // States 1 and 2 are the ones still to run. Ordering descending lists entries
                    // left in state 2, the in-progress marker set below, before those in state 1.
                    // States 3 and 5, written after a custom run or a failure, are never returned
                    // by this query.
                    var queues = statisticExportQueueEntities.Where(o => o.State == 2 || o.State == 1)
                        .OrderByDescending(o => o.State);

                    foreach (var item in queues.ToList())
                    {
                        // isTimerApp marks recurring entries so they return to state 1 after
                        // success. runNow stays false unless a case below finds the entry due, so
                        // an unknown ScheduleType value is simply skipped.
                        var isTimerApp = false;
                        var runNow = false;

                        try
                        {
                            switch ((StatisticExportSchedulerTypes)item.ScheduleType)
                            {
                                case StatisticExportSchedulerTypes.Daily:
                                    {
                                        isTimerApp = true;
                                        // CreationDate holds the last run time, so a run dated
                                        // today or later means today's export is done; continue
                                        // leaves the switch and moves on to the next entry. A null
                                        // CreationDate makes the lifted comparison false, so an
                                        // entry that never ran is not skipped.
                                        if (item.CreationDate?.Date >= DateTime.Today)
                                            continue;

                                        // Builds today's send time from SendTime's hour and
                                        // minute; seconds are ignored. Example: SendTime 06:30
                                        // gives today at 06:30, so a tick at 06:29 leaves runNow
                                        // false, while any tick at 06:30 or later runs the entry.
                                        dtNextRun = DateTime.Today;
                                        dtNextRun = dtNextRun.AddHours(item.SendTime.Hour);
                                        dtNextRun = dtNextRun.AddMinutes(item.SendTime.Minute);

                                        runNow = !(dtNextRun > DateTime.Now);

                                        break;
                                    }
                                case StatisticExportSchedulerTypes.Weekly:
                                    {
                                        isTimerApp = true;
                                        // Skips until seven days have passed since the last run.
                                        // After a run on a Monday, CreationDate.Date plus 7 equals
                                        // the next Monday, which is not greater than that day, so
                                        // that Monday qualifies.
                                        if (item.CreationDate?.Date.AddDays(7) > DateTime.Today)
                                            continue;

                                        var baseTwo = 2d;
                                        // Turns today's DayOfWeek index (Sunday 0 to Saturday 6)
                                        // into one bit, 2 to the power of that index; Wednesday,
                                        // index 3, gives 8. The entry runs only if SendDays has
                                        // that bit set, so one bitmask can select several
                                        // weekdays.
                                        var dayFlag = (StatisticExportDays)(int)Math.Pow(baseTwo, (int)DateTime.Today.DayOfWeek);
                                        if (((item.SendDays & (int)dayFlag) != (int)dayFlag))
                                            continue;

                                        dtNextRun = DateTime.Today;
                                        dtNextRun = dtNextRun.AddHours(item.SendTime.Hour);
                                        dtNextRun = dtNextRun.AddMinutes(item.SendTime.Minute);

                                        runNow = !(dtNextRun > DateTime.Now);

                                        break;
                                    }
                                case StatisticExportSchedulerTypes.Monthly:
                                    {
                                        isTimerApp = true;
                                        // Waits at least one calendar month after the last run;
                                        // AddMonths clamps to the last day of a shorter month.
                                        if (item.CreationDate?.Date.AddMonths(1) > DateTime.Today)
                                            continue;

                                        // For monthly entries SendDays holds a day-of-month
                                        // number, not a bitmask; the entry is due only on the day
                                        // whose Day equals it.
                                        if (item.SendDays != DateTime.Today.Day)
                                            continue;

                                        dtNextRun = DateTime.Today;
                                        dtNextRun = dtNextRun.AddHours(item.SendTime.Hour);
                                        dtNextRun = dtNextRun.AddMinutes(item.SendTime.Minute);

                                        runNow = !(dtNextRun > DateTime.Now);

                                        break;
                                    }
                                case StatisticExportSchedulerTypes.Custom:
                                    {
                                        // Custom entries have no send time, so any custom entry in
                                        // state 1 or 2 runs on the next tick. Afterwards its state
                                        // becomes 3 or 5, and the query no longer returns it.
                                        runNow = true;
                                        break;
                                    }
                            }
                        }
                        catch (Exception)
                        {
                            // If evaluating the schedule throws, the entry runs on this tick
                            // instead of being skipped.
                            runNow = true;
                        }

                        if (!runNow)
                            continue;

                        try
                        {
                            // Marks the entry as in progress and saves at once, before the long
                            // export, so the database shows the entry as running while the file is
                            // built.
                            item.State = 2;
                            entities.SaveChanges();

                            Log.Info("# Run Export Queue: " + "Entry: " + item.StatisticExportQueueID + " | " + "System ID: " + item.ControlSystem.ControlSystemID + " of " + CultureInfo.CurrentCulture.DisplayName);

                            // Returns false only when no export data or schema could be built. The
                            // file is added to this same context and saved together with the new
                            // state below.
                            var bSucess = GetStatisticDataFile(entities, item, 0x01);

                            System.Threading.Thread.Sleep(50);

                            if (bSucess)
                            {
                                if (isTimerApp)
                                {
                                    // Recurring entries go back to state 1 so the next schedule
                                    // check can pick them again; custom entries end in state 3 and
                                    // are not selected again.
                                    item.State = 0x01;
                                }
                                else
                                {
                                    item.State = 0x03;
                                }
                            }
                            else
                            {
                                // State 5 marks a failed export, which the selection query never
                                // returns again.
                                item.State = 0x05;
                            }

                            item.CreationDate = DateTime.Now; // set this timestamp after execute
                            // Saves the new state, the CreationDate that later daily, weekly and
                            // monthly checks compare against, the FileStorageID, and the
                            // FileStorage row added by GetStatisticDataFile, all in one call.
                            entities.SaveChanges();

                            Log.Info("# Run Export Queue: " + "Entry: " + item.StatisticExportQueueID + " executed | " + "System ID: " + item.ControlSystem.ControlSystemID);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("# Run Export Queue: " + "Entry: " + item.StatisticExportQueueID + " something went wrong while executing run once", ex);
                            // Any exception during the run, including one from the first save,
                            // marks the entry failed and stamps CreationDate. If this save also
                            // throws, the outer catch logs it and the remaining entries wait for a
                            // later tick.
                            item.State = 0x05;
                            item.CreationDate = DateTime.Now; // set this timestamp after execute
                            entities.SaveChanges();
                        }

                        // Forces a full garbage collection after each entry that was run, whether
                        // it succeeded or failed; entries skipped by continue do not reach this
                        // call.
                        GC.Collect();
                    }

                    // Keeps the pass, and with it the isRunning flag and the open context, alive
                    // for five more seconds after the last entry.
                    System.Threading.Thread.Sleep(5000);
                }
            }
            catch (Exception e)
            {
                // An error outside the per-entry handlers, such as a failing query, ends the whole
                // pass; the next tick starts again from the query.
                Lorralor.Core.Logging.Log.Error("# Internalerror while creating StatisticExportScheduler", e);
            }
            finally
            {
                isRunning = false;
            }
        }

        /// <summary>
        /// Builds and stores the CSV for one queue entry, and mails it when receivers are set.
        /// Returns false only when no data or schema is available; a mail failure is logged and
        /// still counts as success. The FileStorage row is only added to the caller's context, so
        /// the caller must call SaveChanges to store it.
        /// </summary>
        public bool GetStatisticDataFile(Database.Entities entities, StatisticExportQueue exportEntry, byte exportModus)
        {
            #region Sync section
            var controlSystemID = exportEntry.ControlSystem.ControlSystemID;
            var fromDate        = exportEntry.FromDate;
            var toDate          = exportEntry.ToDate;

            // Recurring entries ignore the stored FromDate and ToDate and export the period ending
            // at today's midnight. Daily covers yesterday 00:00 up to today 00:00, Weekly the
            // previous seven days, and Monthly the time since the same day last month. Custom and
            // any other type keep the stored range.
            switch ((StatisticExportSchedulerTypes)exportEntry.ScheduleType)
            {
                case StatisticExportSchedulerTypes.Daily:
                    fromDate = DateTime.Today.AddDays(-1);
                    toDate = DateTime.Today;
                    break;
                case StatisticExportSchedulerTypes.Weekly:
                    fromDate = DateTime.Today.AddDays(-7);
                    toDate = DateTime.Today;
                    break;
                case StatisticExportSchedulerTypes.Monthly:
                    fromDate = DateTime.Today.AddMonths(-1);
                    toDate = DateTime.Today;
                    break;
            }

            // Check if config user has any filter config.
            StatisticUserViews configUser = null;

            // A filter is looked up only for a set, non-empty ConfigUserID, matched by
            // ControlSystemID, user and view name. No match leaves configUser null, which exports
            // everything. A separate short-lived context serves the lookup and is disposed right
            // after it.
            if (exportEntry.ConfigUserID.HasValue && exportEntry.ConfigUserID.Value != Guid.Empty)
            {
                using (var entitiesNew = new Entities(DataConnection.SystemEFConnection))
                {
                    configUser = entitiesNew.StatisticUserViews.FirstOrDefault(a =>
                        a.ControlSystemID == exportEntry.ConfigCSID &&
                        a.UserID          == exportEntry.ConfigUserID &&
                        a.Name            == exportEntry.ConfigName);
                }
            }

            // The export data is disposable and is released when this block ends, after the CSV
            // and the mail are done. A null result, for a missing or inactive system, or data
            // whose Schema was never set ends the export with false before anything is stored.
            using (var statisticExportData = GetStatisticExportData(controlSystemID, fromDate, toDate, configUser))
            {
                // No schema - No export is possible.
                if (statisticExportData == null || statisticExportData.Schema == null)
                    return false;

            #endregion

                // Name pattern: system name, then start and end as yyyyMMdd_HHmm, joined by
                // underscores, plus .csv. For a system named Hall, a Daily export gives
                // Hall_<yesterday>_0000_<today>_0000.csv, with each date written as yyyyMMdd.
                var fileName = statisticExportData.System.Name + "_" + fromDate.ToString("yyyyMMdd_HHmm") + "_" + toDate.ToString("yyyyMMdd_HHmm");
                fileName = fileName + ".csv";

                byte[] buffer;

                // The writer in ExportCSV closes this stream when it returns. ToArray still works
                // on a closed MemoryStream, so buffer receives the complete CSV, which is also
                // reused for the mail attachment.
                using (var memoryStream = new MemoryStream())
                {
                    // create Memory-Blob with stream writer
                    ExportCSV(memoryStream, statisticExportData, statisticExportData.System, fromDate, toDate);

                    // create a filestorage object to store the csv-data
                    buffer          = memoryStream.ToArray();
                    // A fresh GUID identifies the stored file. Adding it to the caller's context
                    // queues the insert, and setting FileStorageID on the entry lets both be saved
                    // by the same SaveChanges.
                    var fileStorage = FileStorage.CreateFileStorage(Guid.NewGuid(), fileName, "text/csv", buffer, DateTime.Now);
                    entities.AddToFileStorage(fileStorage);

                    // Store fileStorageID
                    exportEntry.FileStorageID = fileStorage.FileStorageID;
                }

                #region Send Mails
                // No mail is sent when ReceiverMails is null or empty; the file is still stored.
                if (!String.IsNullOrEmpty(exportEntry.ReceiverMails))
                {
                    #region Send E-Mail
                    // Any failure while building or sending the mail is logged here and does not
                    // change the result, so the entry still counts as exported.
                    try
                    {
                        var mailDescription = string.Empty;
                        // The description names the export period and is appended to the subject;
                        // schedule types not listed leave it empty.
                        switch ((StatisticExportSchedulerTypes)exportEntry.ScheduleType)
                        {
                            case StatisticExportSchedulerTypes.Custom:
                                mailDescription = "User DateRange: " + fromDate.ToString("yyyyMMdd_HHmm") + "_" + toDate.ToString("yyyyMMdd_HHmm") + ")";
                                break;
                            case StatisticExportSchedulerTypes.Daily:
                                mailDescription = "for Daily: " + fromDate.ToString("yyyyMMdd") + ")";
                                break;
                            case StatisticExportSchedulerTypes.Weekly:
                                var myCal = DateTimeFormatInfo.CurrentInfo.Calendar;
                                // The week number comes from the current culture's calendar,
                                // counting from the week that contains the first of the year, with
                                // weeks starting on Monday. It is taken for fromDate, the first of
                                // the seven exported days.
                                mailDescription = "for Weekly: " + "From " + fromDate.ToString("yyyyMMdd") + " To " + toDate.ToString("yyyyMMdd") + " in Calendar Week: " + myCal.GetWeekOfYear(fromDate, CalendarWeekRule.FirstDay, DayOfWeek.Monday) + ")";
                                break;
                            case StatisticExportSchedulerTypes.Monthly:
                                mailDescription = "for Monthly: " + fromDate.ToString("yyyyMMdd") + ")";
                                break;
                        }

                        string subject;
                        // Without a stored subject a fixed default prefix is used; a stored
                        // subject gets the description appended with no separator.
                        if (string.IsNullOrEmpty(exportEntry.EmailSubject))
                        {
                            subject = "Daten Export " + mailDescription;
                        }
                        else
                        {
                            subject = exportEntry.EmailSubject + mailDescription;
                        }

                        //Create Email & attach MemoryStream
                        using (var stream = new MemoryStream(buffer))
                        {
                            // The attachment reads from a new MemoryStream over the same bytes and
                            // carries the CSV file name; the stream is disposed once SendEmail
                            // returns.
                            emailScheduler.SendEmail(exportEntry.ReceiverMails, subject, new System.Net.Mail.Attachment(stream, fileName));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("# Create Statistics: Create EMail", ex);
                    }
                    #endregion
                }
                #endregion

                return true;
            }
        }

        /// <summary>
        /// Reads the control system, its schema and the raw statistic records for each day of the
        /// range, keeps the wanted connectors, and lays the values out as a table. RowIndexes maps
        /// each timestamp to a 1-based row number in time order, ColumnIndexes maps a column key to
        /// its column number, and Values maps row number to column number to text. Errors are
        /// logged and the partly filled data is returned.
        /// </summary>
        private StatisticExportData GetStatisticExportData(Guid controlSystemID, DateTime fromDate, DateTime toDate, StatisticUserViews configUser = null)
        {
            var statisticSchemaData = new StatisticExportData();

            // One deserializer in server mode is reused for every record in the range.
            var deserializer = new SerializeMfc(true);
            deserializer.SERVERMODE = true;

            // Collected values before layout: function block GUID, then FBAddress, then ConId,
            // then timestamp to value text.
            var fbDataRows = new Dictionary<Guid, Dictionary<ushort, Dictionary<byte, Dictionary<DateTime, string>>>>();

            try
            {
                using (var entities = new Database.Entities(DataConnection.SystemEFConnection))
                {
                    var controlSystemDb = GetControlSystem(entities, controlSystemID);

                    if (controlSystemDb == null)
                    {
                        Log.Error("# StatisticExport .GetStatisticDatContent: Control System " + controlSystemID.ToString() + " in database not found.");
                        return null;
                    }

                    // A system without stored schema bytes, or not marked active, yields null,
                    // which GetStatisticDataFile treats as no export.
                    if (controlSystemDb.ControlSystemData.Schema == null || controlSystemDb.IsActive != true)
                    {
                        Log.Error("# StatisticExport .GetStatDatContent: Control System " + controlSystemID.ToString() + " in database has no Schema or is not active.");
                        return null;
                    }

                    // Data is written in zipped format only as of version 15.
                    if (controlSystemDb.SchemaVersion > 14)
                    {
                        statisticSchemaData.Schema = new Schema();
                        statisticSchemaData.Schema.CreateFromArrayZipped(controlSystemDb.ControlSystemData.Schema);
                    }
                    else
                    {
                        // Versions up to 14 are read with the older deserializer; the first
                        // argument always evaluates to false in this branch.
                        statisticSchemaData.Schema = (Schema) SerializeSilverlight.Deserialize(controlSystemDb.SchemaVersion > 14, typeof(Schema), controlSystemDb.ControlSystemData.Schema);
                    }

                    statisticSchemaData.System = controlSystemDb;

                    var haveResources = false;

                    var matchingResources = new List<Connectors>();

                    if (configUser != null)
                    {
                        // When present, the view's stored connector list serves both as the filter
                        // and as the source of column order.
                        matchingResources = (List<Connectors>)SerializeSilverlight.Deserialize(false, typeof(List<Connectors>), configUser.Connectors);

                        // Connectors saved with OrderNumber 0 get new numbers above the current
                        // maximum, one at a time, because Max is recomputed for each. Example:
                        // order numbers 0, 0 and 3 become 4, 5 and 3. Only this case sets
                        // haveResources, which selects the ordered column layout below. A list
                        // with no zero keeps the filter but uses the second layout.
                        if (matchingResources.Exists((cur) => cur.OrderNumber == 0))
                        {
                            haveResources = true;

                            foreach (var item in matchingResources)
                            {
                                if (item.OrderNumber == 0)
                                {
                                    item.OrderNumber = matchingResources.Max(c => c.OrderNumber) + 1;
                                }
                            }
                        }
                    }

                    // Any non-empty connector list turns on filtering; without one, every function
                    // block and connector is exported.
                    bool haveValidResource = false;

                    if (matchingResources.Count > 0)
                    {
                        haveValidResource = true;
                    }

                    // The system's time zone is passed to each FunctionblockData when decoding
                    // records.
                    var timeZoneInfo = TimeZoneInfo.FromSerializedString(controlSystemDb.TimeZone);

                    // Walks the range one day at a time, fetching from SystemReader the records
                    // for each step's start time. fromDateNext is capped at toDate so the loop
                    // ends exactly at the range end. Example: a custom range from 10:00 to 08:00
                    // the next day makes one fetch, since the next step is capped to 08:00 and the
                    // loop stops.
                    while (fromDate < toDate)
                    {
                        List<StatisticData> helper = null;

                        DateTime fromDateNext = fromDate.AddDays(1);
                        if (fromDateNext > toDate)
                        {
                            fromDateNext = toDate;
                        }

                        helper = SystemReader.GetStatisticDataByKeyAndTime(controlSystemDb.ControlSystemID, fromDate);

                        if (helper != null && helper.Count > 0)
                        {
                            for (int i = 0; i < helper.Count; i++)
                            {
                                var entry = helper[i];
                                var fbGuid = entry.FunctionBlockID;

                                // Skips whole records of function blocks that no filter connector
                                // names; the per-connector check follows after decoding.
                                if (!haveValidResource || matchingResources.FirstOrDefault(o => o.FbGuid == fbGuid) != null) 
                                {
                                    Dictionary<ushort, Dictionary<byte, Dictionary<DateTime, string>>> fbDataRow;
                                    if (fbDataRows.ContainsKey(fbGuid))
                                    {
                                        fbDataRow = fbDataRows[fbGuid];
                                    }
                                    else
                                    {
                                        fbDataRow = new Dictionary<ushort, Dictionary<byte, Dictionary<DateTime, string>>>();
                                        fbDataRows.Add(fbGuid, fbDataRow);
                                    }

                                    Database.FunctionblockData fdb2 = new Database.FunctionblockData(timeZoneInfo);

                                    using (var inputStream = new MemoryStream(entry.Data))
                                    {
                                        // Decodes the raw bytes of one record into connector
                                        // values, using the record's timestamp and function block
                                        // ID.
                                        fdb2.DeSerialize(deserializer, inputStream, entry.Timestamp, entry.FunctionBlockID);
                                    }

                                    // Set to null after use helps garbage collector.
                                    entry = null;
                                    helper[i] = null;

                                    foreach (var conData in fdb2.Connectors.Values)
                                    {
                                        if (!haveValidResource || matchingResources.FirstOrDefault(o => o.FbGuid == fbGuid && o.FBAddress == conData.FBAddress && o.ConId == conData.ConId) != null) // Export everything or FB & available for exports
                                        {
                                            Dictionary<byte, Dictionary<DateTime, string>> cellValue;
                                            if (fbDataRow.ContainsKey(conData.FBAddress))
                                            {
                                                cellValue = fbDataRow[conData.FBAddress];
                                            }
                                            else
                                            {
                                                cellValue = new Dictionary<byte, Dictionary<DateTime, string>>();
                                                fbDataRow.Add(conData.FBAddress, cellValue);  // Wert einfügen
                                            }

                                            Dictionary<DateTime, string> colData;
                                            if (cellValue.ContainsKey(conData.ConId))
                                            {
                                                colData = cellValue[conData.ConId];
                                            }
                                            else
                                            {
                                                colData = new Dictionary<DateTime, string>();
                                                cellValue.Add(conData.ConId, colData); // Konnektor einfügen
                                            }

                                            foreach (var curVal in conData.Data)
                                            {
                                                var key = curVal.Key;

                                                // Values after the range end are dropped; values
                                                // earlier than fromDate are kept.
                                                if (key > toDate)
                                                    continue;

                                                // Timestamps are truncated to whole seconds for the
                                                // S1200V4 subnet and to whole minutes otherwise,
                                                // which merges values inside the same second or
                                                // minute. ExportCSV prints long or short times by
                                                // the same rule.
                                                if (!string.IsNullOrEmpty(controlSystemDb.Subnet) && controlSystemDb.Subnet.Equals("S1200V4"))
                                                {
                                                    key = new DateTime(key.Year, key.Month, key.Day, key.Hour, key.Minute, key.Second);
                                                }
                                                else
                                                {
                                                    key = new DateTime(key.Year, key.Month, key.Day, key.Hour, key.Minute, 0);
                                                }

                                                // Only the first value for a truncated timestamp is
                                                // kept. Example: on a minute-based system, values at
                                                // 10:05:17 and 10:05:48 both map to 10:05:00, and
                                                // the one seen first wins.
                                                if (!colData.ContainsKey(key))
                                                {
                                                    colData.Add(key, curVal.Value.ToString());
                                                }
                                            }
                                        }
                                    }

                                    fdb2 = null;
                                }
                            }

                            helper = null;
                        }

                        fromDate = fromDateNext;
                    }

                    // maxRows is the next free column number in the second layout, starting at 1;
                    // rows holds the row number that the current value goes into.
                    var maxRows         = 1;
                    var rows            = 0;

                    // Ordered layout: each connector's values go into the column whose number
                    // equals its OrderNumber.
                    if (haveResources)
                    {
                        var orderedList = matchingResources.OrderBy(o => o.OrderNumber);

                        foreach (var connector in orderedList)
                        {
                            // The column key is GUID|FBAddress|ConId unless the connector has an
                            // ExportName. ExportCSV later splits keys containing | back into these
                            // three parts to build a readable header.
                            var extKey = connector.FbGuid.ToString() + "|" +
                                         connector.FBAddress.ToString() + "|" +
                                         connector.ConId.ToString();

                            if (!string.IsNullOrEmpty(connector.ExportName))
                            {
                                extKey = connector.ExportName;
                            }

                            var ordNumber = connector.OrderNumber;

                            // Only the first connector with a given key names the column; a later
                            // connector with the same key still writes into its own OrderNumber
                            // column.
                            if (!statisticSchemaData.ColumnIndexes.ContainsKey(extKey))
                            {
                                statisticSchemaData.ColumnIndexes.Add(extKey, ordNumber);
                            }

                            // Looks up this connector's collected values through the three
                            // dictionary levels; a connector with no collected data adds a header
                            // entry but no values.
                            var matchValue = fbDataRows.FirstOrDefault(outerMostItem => outerMostItem.Key == connector.FbGuid); // GUID = key
                            if (matchValue.Value != null)
                            {
                                var innerMatch = matchValue.Value.FirstOrDefault(firstInnerItem => firstInnerItem.Key == connector.FBAddress); // FBAddress = key
                                if (innerMatch.Value != null)
                                {
                                    var conData = innerMatch.Value.FirstOrDefault(secondInnerItem => secondInnerItem.Key == connector.ConId); // ConId = key
                                    if (conData.Value != null)
                                    {
                                        var sortedDates = conData.Value.OrderBy(s => s.Key);

                                        foreach (var c in sortedDates)
                                        {
                                            var curDate = c.Key;

                                            // A new timestamp needs a row. Because RowIndexes
                                            // stays in time order, the first existing row by
                                            // number whose time is at or after curDate marks where
                                            // the new row goes.
                                            if (!statisticSchemaData.RowIndexes.ContainsKey(curDate))
                                            {
                                                #region RowIndexSection

                                                var insertInplace = false;
                                                foreach (var row in statisticSchemaData.RowIndexes.OrderBy(s => s.Value))
                                                {
                                                    if (row.Key >= curDate)
                                                    {
                                                        insertInplace = true;
                                                        rows = row.Value;
                                                        break;
                                                    }
                                                }

                                                // Insertion moves later rows down by one. Example:
                                                // with 10:00 as row 1 and 10:02 as row 2, adding
                                                // 10:01 finds 10:02 at row 2, renumbers 10:02 to 3,
                                                // moves Values row 2 to key 3, and gives 10:01 row
                                                // 2.
                                                if (insertInplace)
                                                {
                                                    // First of all increment every Index which is next (as a key)
                                                    foreach (var incRows in statisticSchemaData.RowIndexes.Where(s => s.Key > curDate).ToList())
                                                    {
                                                        statisticSchemaData.RowIndexes[incRows.Key]++;
                                                    }

                                                    // Then we need to push the Values from + 1 (+1 as a key) index to end of array one up.
                                                    foreach (var firstValueColl in statisticSchemaData.Values.Where(s => s.Key >= rows).OrderByDescending(s => s.Key).ToList())
                                                    {
                                                        // Moving the highest row first keeps Add from
                                                        // hitting a key that has not yet been moved.
                                                        statisticSchemaData.Values.Remove(firstValueColl.Key);
                                                        statisticSchemaData.Values.Add(firstValueColl.Key + 1, firstValueColl.Value);
                                                    }
                                                }
                                                else
                                                {
                                                    // A time later than every existing row is appended
                                                    // as row Count + 1.
                                                    rows = statisticSchemaData.RowIndexes.Count + 1;
                                                }

                                                statisticSchemaData.RowIndexes.Add(curDate, rows);

                                                #endregion
                                            }
                                            else
                                            {
                                                rows = statisticSchemaData.RowIndexes[curDate];
                                            }

                                            if (!statisticSchemaData.Values.ContainsKey(rows))
                                            {
                                                statisticSchemaData.Values.Add(rows, new Dictionary<int, string>());
                                            }

                                            // A later value for the same row and column overwrites
                                            // the earlier one.
                                            if (!statisticSchemaData.Values[rows].ContainsKey(ordNumber))
                                            {
                                                statisticSchemaData.Values[rows].Add(ordNumber, c.Value);
                                            }
                                            else
                                            {
                                                statisticSchemaData.Values[rows][ordNumber] = c.Value;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Attention: Additional Iteration
                        foreach (var innerOrderedValues in fbDataRows.OrderBy(s => s.Key))
                        {
                            // Second layout: values are walked sorted by GUID, FBAddress, ConId
                            // and time. Each new column key takes the next number from maxRows, so
                            // columns appear in that sorted order, starting at 1. Rows are
                            // inserted in time order exactly as in the ordered layout.
                            foreach (var fbAddressOrderedValues in innerOrderedValues.Value.OrderBy(s => s.Key))
                            {
                                foreach (var conIdOrderedDatePair in fbAddressOrderedValues.Value.OrderBy(s => s.Key))
                                {
                                    foreach (var valKeyValuePair in conIdOrderedDatePair.Value.OrderBy(s => s.Key))
                                    {
                                        var curDate = valKeyValuePair.Key;
                                        var valueDat = valKeyValuePair.Value;

                                        if (!statisticSchemaData.RowIndexes.ContainsKey(curDate))
                                        {
                                            #region RowIndexSection

                                            var insertInplace = false;
                                            foreach (var row in statisticSchemaData.RowIndexes.OrderBy(s => s.Value))
                                            {
                                                if (row.Key >= curDate)
                                                {
                                                    insertInplace = true;
                                                    rows = row.Value;
                                                    break;
                                                }
                                            }

                                            if (insertInplace)
                                            {
                                                // First of all increment every Index which is next (as a key)
                                                foreach (var incRows in statisticSchemaData.RowIndexes.Where(s => s.Key > curDate).ToList())
                                                {
                                                    statisticSchemaData.RowIndexes[incRows.Key]++;
                                                }

                                                // Then we need to push the Values from + 1 (+1 as a key) index to end of array one up.
                                                foreach (var firstValueColl in statisticSchemaData.Values.Where(s => s.Key >= rows).OrderByDescending(s => s.Key).ToList())
                                                {
                                                    statisticSchemaData.Values.Remove(firstValueColl.Key);
                                                    statisticSchemaData.Values.Add(firstValueColl.Key + 1, firstValueColl.Value);
                                                }
                                            }
                                            else
                                            {
                                                rows = statisticSchemaData.RowIndexes.Count + 1;
                                            }

                                            statisticSchemaData.RowIndexes.Add(curDate, rows);

                                            #endregion
                                        }
                                        else
                                        {
                                            rows = statisticSchemaData.RowIndexes[curDate];
                                        }

                                        var extKey = innerOrderedValues.Key.ToString() + "|" +
                                                     fbAddressOrderedValues.Key.ToString() + "|" +
                                                     conIdOrderedDatePair.Key.ToString();

                                        // An ExportName from the filter list replaces the
                                        // generated key. Two connectors sharing an ExportName
                                        // share one column, and the later value for a row
                                        // overwrites the earlier one.
                                        var checkVal = matchingResources.FirstOrDefault(res => res.FbGuid == innerOrderedValues.Key && res.FBAddress == fbAddressOrderedValues.Key && res.ConId == conIdOrderedDatePair.Key);
                                        if (checkVal != null)
                                        {
                                            if (!string.IsNullOrEmpty(checkVal.ExportName))
                                            {
                                                extKey = checkVal.ExportName;
                                            }
                                        }
                                        var colVal = 0;
                                        if (!statisticSchemaData.ColumnIndexes.ContainsKey(extKey))
                                        {
                                            statisticSchemaData.ColumnIndexes.Add(extKey, maxRows);
                                            colVal = maxRows;
                                            maxRows++;
                                        }
                                        else
                                        {
                                            colVal = statisticSchemaData.ColumnIndexes[extKey];
                                        }

                                        if (!statisticSchemaData.Values.ContainsKey(rows))
                                        {
                                            statisticSchemaData.Values.Add(rows, new Dictionary<int, string>());
                                        }

                                        if (!statisticSchemaData.Values[rows].ContainsKey(colVal))
                                        {
                                            statisticSchemaData.Values[rows].Add(colVal, valueDat);
                                        }
                                        else
                                        {
                                            statisticSchemaData.Values[rows][colVal] = valueDat;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged, and the data built so far, possibly without a schema or
                // with only some rows, is returned to the caller.
                Lorralor.Core.Logging.Log.Error("# There was an error on  try { ... } process:", e);
            }

            return statisticSchemaData;
        }

        // <summary>
        // Loads the control system with its data
        // </summary>
        // <param name="entities">Link to DB</param>
        // <param name="controlSystemID">System GUID</param>
        // <returns>Control system or null</returns>
        private Database.ControlSystem GetControlSystem(Database.Entities entities, Guid controlSystemID)
        {
           // Eager-loads ControlSystemData so the schema bytes come with the system; returns null
           // when no system has that ID.
           return entities.ControlSystem.Include("ControlSystemData").FirstOrDefault(s => s.ControlSystemID == controlSystemID);
        }

        // <summary>
        // Writes the statistic data as CSV
        // </summary>
        // <param name="fileStream">I/O Stream data</param>
        // <param name="data">Statistic Data</param>
        // <param name="system">System with given GUID</param>
        // <param name="fromDate">Start Time</param>
        // <param name="toDate">End Time</param>
        public void ExportCSV(Stream fileStream, StatisticExportData data, Database.ControlSystem system, DateTime fromDate, DateTime toDate)
        {
            // Writes a header line and then one line per row, cells separated by semicolons and
            // lines ended by CRLF. Disposing the writer here also closes fileStream.
            using (var w = new StreamWriter(fileStream))
            {
                var colCount = 0;

                // The header visits column numbers 0 through ColumnIndexes.Count. A number with no
                // column, such as 0 when columns start at 1, prints the placeholder n.v.
                while (colCount < data.ColumnIndexes.Count + 1)
                {
                    if (!data.ColumnIndexes.ContainsValue(colCount))
                    {
                        w.Write("n.v.");
                        w.Write(";");
                    }
                    else
                    {
                        var curCol = data.ColumnIndexes.First(s => s.Value == colCount);

                        try
                        {
                            var resLabel = string.Empty;
                            // Keys containing | are parsed as GUID text, FBAddress and ConId, and
                            // the schema is searched for the function block, its port and the
                            // connector to build a block|port|label header. Any failure along the
                            // way, from parsing to a missing block or an empty languages list,
                            // falls into the catch, which prints the raw key.
                            if (curCol.Key.Contains('|'))
                            {
                                var val = curCol.Key.Split('|');

                                var fbName         = val[0];
                                var fbGuid         = ushort.Parse(val[1]);
                                var conId          = byte.Parse(val[2]);
                                var exportFunction = data.Schema.FindFunctionblock(fbName);
                                var exportBlock    = exportFunction.FindPort(fbGuid);
                                var exportResource = exportBlock.FindConnector(conId);

                                // Convert ports with ConId above 13 take their label from the port's
                                // configured type combined with the ConId. All other ports are
                                // labelled by ConId alone.
                                if (exportBlock.PortType == PortTypes.Convert && exportResource.ConId > 13)
                                {
                                    // Example: a Convert port connector with ConId 14 is labelled
                                    // from the ConvertPortTypes name of the port's ConfigType
                                    // followed by 14.
                                    var portType = ((ConvertPortTypes)exportBlock.ConfigType).ToString();
                                    resLabel = Lorralor.Assemble.ViewModel.Common.Globals.GetConnectorLabel(exportResource.ResourceName, portType + exportResource.ConId.ToString(), languages[0]);
                                }
                                else
                                {
                                    resLabel = Lorralor.Assemble.ViewModel.Common.Globals.GetConnectorLabel(exportResource.ResourceName, exportResource.ConId, languages[0]);
                                }

                                w.Write(exportFunction.Name + "|" + exportBlock.Name + "|" + resLabel);
                            }
                            else
                            {
                                w.Write(curCol.Key);
                            }
                            w.Write(";");
                        }
                        catch (Exception)
                        {
                            w.Write(curCol.Key);
                            w.Write(";");
                        }
                    }

                    colCount++;
                }

                w.Write("\r\n");

                var rowCount = 1;

                // Rows are written in row-number order from 1 to Count, which matches time order.
                // Each line starts with the date and then the time, both in the current culture's
                // format.
                while (rowCount < data.RowIndexes.Count + 1)
                {
                    var curRow = data.RowIndexes.First(s => s.Value == rowCount);

                    var dateKey = curRow.Key;

                    w.Write(dateKey.ToShortDateString());
                    w.Write(";");

                    // Seconds appear only for S1200V4 systems, matching the second-level
                    // timestamps collected for them.
                    if (!string.IsNullOrEmpty(system.Subnet) && system.Subnet.Equals("S1200V4"))
                    {
                        w.Write(dateKey.ToLongTimeString());
                    }
                    else
                    {
                        w.Write(dateKey.ToShortTimeString());
                    }

                    w.Write(";");

                    // Value cells cover column numbers 1 to ColumnIndexes.Count. An empty cell is
                    // written for any column with no value in this row, so every data line has the
                    // same number of separators.
                    for (var j = 1; j < data.ColumnIndexes.Count + 1; j++)
                    {
                        if (data.Values.ContainsKey(rowCount))
                        {
                            if (data.Values[rowCount].ContainsKey(j))
                            {
                                var val = data.Values[rowCount][j];
                                w.Write(val);
                                w.Write(";");
                            }
                            else
                                w.Write(";");
                        }
                        else
                            w.Write(";");
                    }

                    w.Write("\r\n");

                    rowCount++;
                }
            }
        }
    }
}
