/*
 * Keeps control-system expiry dates and stored data up to date on a schedule. Start creates a
 * 15-day timer that runs the full task set, a daily timer that reruns only the expiry check, and a
 * lowest-priority background thread that runs the full task set once, ten minutes after startup.
 * The full set first reloads the shared controlSystems list while checking expiry dates against
 * smart store contracts, then inserts traffic rows, then starts a chain of background threads:
 * statistic cleanup, then message cleanup, then old export-queue removal. Every stage logs and
 * swallows its own errors, so a failure in one stage does not stop the ones after it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Timers;

using Lorralor.Core.Logging;

using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Database;

namespace Lorralor.Assemble.Model.Scheduler
{
    public class DatabaseScheduler
    {
        /// <summary>
        /// Fires every 15 days and runs the full task set through CheckExpireDate(object,
        /// ElapsedEventArgs).
        /// </summary>
        private System.Timers.Timer expireTimer;
        /// <summary>
        /// Fires every day but only reruns the expiry check; see CheckFields(object,
        /// ElapsedEventArgs).
        /// </summary>
        private System.Timers.Timer timerCheckFields;
        private bool trace = false;
        /// <summary>
        /// The default is always replaced by the constructor value; it sets how many days back the
        /// export-queue cutoff lies.
        /// </summary>
        private int statisticExportDeleteDays = 30;
        private string shopConnectionString = string.Empty;
        /// <summary>
        /// Shared by all stages: written by CheckExpireDate() and read by the cleanup threads and
        /// CheckFields(). It stays null until the first expiry check, so a cleanup run before that
        /// fails in its outer catch.
        /// </summary>
        private List<ControlSystem> controlSystems;

        public DatabaseScheduler(int statisticExportDeleteDays, string shopConnectionString)
        {
            this.statisticExportDeleteDays = statisticExportDeleteDays;
            this.shopConnectionString = shopConnectionString;
        }

        /// <summary>
        /// Only gates a few progress log lines; errors are logged whether it is set or not.
        /// </summary>
        public bool Trace
        {
            get { return trace; }
            set { trace = value; }
        }

        public void Start()
        {
            // 15 * 24 * 60 * 60 * 1000 = 1,296,000,000 ms, which is below the Int32.MaxValue limit
            // that System.Timers.Timer puts on an interval. AutoReset defaults to true, so the
            // timer repeats.
            expireTimer = new System.Timers.Timer(15 * 24 * 60 * 60 * 1000);
            expireTimer.Elapsed += CheckExpireDate;
            
            // 86,400,000 ms is one day.
            timerCheckFields = new System.Timers.Timer(1 * 24 * 60 * 60 * 1000);
            timerCheckFields.Elapsed += CheckFields;

            if (Trace) LogMfc.Debug("Started database scheduler");

            try
            {
                //Let it run in a different thread to avoid lower startup time of service by Starting the long term scheduler
                Thread t = new Thread(new ThreadStart(ExportToCsv));
                // Making it a background thread means the process can exit without waiting out the
                // ten-minute sleep.
                t.IsBackground = true;
                t.Priority = ThreadPriority.Lowest;
                t.Start();
            }
            catch (Exception )
            {
                // Only Thread.Start failures are caught here; errors inside the thread are handled
                // by ExportToCsv itself. The timers are started either way.
                LogMfc.Debug("Cannot start ExportToCsv Thread");
            }

            // The timers start after the thread, so the first timer-driven run comes a full
            // interval later and the startup thread covers the first run.
            expireTimer.Start();
            timerCheckFields.Start();
        }

        /// <summary>
        /// Runs once on the startup thread: it waits, then runs the full task set and logs anything
        /// that escapes it.
        /// </summary>
        private void ExportToCsv()
        {
            // Ten minutes, so the database work does not compete with service startup.
            Thread.Sleep(10 * 60 * 1000);
            try
            {
                RunScheduledTasks();
            }
            catch (Exception ex)
            {
                Log.Error("ExportToCsv: Error at executing the scheduled tasks at startup", ex);
            }
        }

        /// <summary>
        /// Handler for the daily timer. It runs on a thread-pool thread and can overlap with the
        /// 15-day handler, because both reach CheckExpireDate().
        /// </summary>
        private void CheckFields(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (Trace) Log.Info("CheckFields: Enter Timer");

                // Calls the parameterless expiry check, which reloads controlSystems, renews and
                // deactivates systems. It does not call CheckFields(), so this tick inserts no
                // traffic rows.
                CheckExpireDate();

                string sMessage = "CheckFields: Timer [END] Next Run: ";
                DateTime dt = DateTime.Now;
                // Only for the log message: the next tick is expected one interval after now.
                dt = dt.AddMilliseconds(24 * 60 * 60 * 1000);
                Log.Info(sMessage + dt.ToLongDateString());
            }
            catch (Exception ex)
            {
                Log.Error("CheckFields: Error at executing CheckFields in timer", ex);
            }
        }

        /// <summary>
        /// Stops and drops both timers. Worker threads that are already running are not stopped,
        /// and a timer callback that is already running finishes.
        /// </summary>
        public void Stop()
        {
            if (expireTimer != null)
            {
                expireTimer.Stop();
                expireTimer = null;
            }

            if (timerCheckFields != null)
            {
                timerCheckFields.Stop();
                timerCheckFields = null;
            }
        }

        /// <summary>
        /// Handler for the 15-day timer: it runs the full task set and logs the estimated next run.
        /// </summary>
        private void CheckExpireDate(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (Trace) Log.Info("CheckExpireDate: Enter Timer");

                RunScheduledTasks();

                string sMessage = "CheckExpireDate: Timer [END] Next Run: ";
                DateTime dt = DateTime.Now;
                dt = dt.AddMilliseconds(15 * 24 * 60 * 60 * 1000);
                Log.Info(sMessage + dt.ToLongDateString());
            }
            catch (Exception ex)
            {
                Log.Error("CheckExpireDate: Error at executing CheckExpireDate in timer", ex);
            }
        }

        /// <summary>
        /// The order matters: CheckExpireDate() must fill controlSystems before CheckFields() and
        /// the cleanup chain read it. Both calls run synchronously on the calling thread.
        /// </summary>
        private void RunScheduledTasks()
        {
            CheckExpireDate();
            CheckFields();

            // Only the first link of the chain is started here. Each cleanup method starts the
            // next one when it finishes, so the three cleanups run one after another, not in
            // parallel.
            Thread deleteStatisticData = new Thread(new ThreadStart(DeleteStatisticData));
            deleteStatisticData.IsBackground = true;
            deleteStatisticData.Priority = ThreadPriority.Lowest;
            deleteStatisticData.Start();
        }

        /// <summary>
        /// This method checks all control systems. If one of the does not have a valid expire date and the SID for the control system
        /// is contained in attribute of a smart store contract a new expire date is fetched from the smart store.
        /// After that all control systems are checked and deactivated only if the control system does not have
        /// a valid expire date.
        /// </summary>
        private void CheckExpireDate()
        {
            Log.Info("CheckExpireDate: Shops active: " + IsShopActive.ToString() + " Database timer queuing worker item.");
            // Replaces controlSystems with a fresh list on each call; the rest of the method and
            // the later stages work on that list.
            using (SqlConnection conn = new SqlConnection(DataConnection.SystemSqlConnection))
            {
                conn.Open();
                this.controlSystems = SystemReader.GetControlSystemsActive(conn);
            }
            
            List<SmartStoreAbo> smartStoreAbos = new List<SmartStoreAbo>();
            // With no shop connection string, no contracts are read and only the expiry comparison
            // below runs.
            if (IsShopActive)
            {
                try
                {
                    //We have to fetch the FIRST ODBC active connection smartstore value now
                    using (SqlConnection smartStoreConnection = new SqlConnection(shopConnectionString))
                    {
                        smartStoreConnection.Open();
                        smartStoreAbos = SystemReader.GetSmartStoreAbos(smartStoreConnection);
                        Log.Info("CheckExpireDate: FetchExpireDateFromSmartStore: Found " + smartStoreAbos.Count.ToString() + " active smart store contracts");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("CheckExpireDate: FetchExpireDateFromSmartStore: Could not connect to Smart Store for fetching the expire date", ex);
                    // After a connection or read failure the list is empty, so no system is
                    // renewed, but expired systems are still deactivated.
                    smartStoreAbos.Clear();
                }
            }

            foreach (ControlSystem controlSystem in this.controlSystems)
            {
                if (IsShopActive)
                {
                    // Every contract is checked against every system. If several contracts match
                    // one system, the latest computed date wins, because a date is applied only
                    // when it is later than the current one.
                    foreach (SmartStoreAbo smartStoreAbo in smartStoreAbos)
                    {
                        try
                        {
                            // Contains is a plain substring test on the ID's text, so ID 12 also
                            // matches a description that contains "112" or "123".
                            if (smartStoreAbo.AttributeDescription.Contains(controlSystem.ControlSystemID.ToString()))
                            {
                                // A failure while computing the date, such as an AddMonths
                                // overflow, lands in the catch below and skips only this contract.
                                DateTime expireDateArticle = GetExpireDateFromArticle(smartStoreAbo);

                                // ExpireDate is nullable. With a null value the lifted >
                                // comparison is false and null does not equal MaxValue, so a
                                // system without an expiry date is never renewed here. A MaxValue
                                // date is always replaced, even by an earlier date.
                                if (expireDateArticle > controlSystem.ExpireDate || controlSystem.ExpireDate == DateTime.MaxValue)
                                {
                                    Log.Info(string.Format("FetchExpireDateFromSmartStore: Renew date for: {0} Contract: {1} expire date article: {2}", controlSystem.Name, smartStoreAbo.Id, expireDateArticle));
                                    // The in-memory value is updated too, so later contracts in
                                    // this loop and the deactivation check below see the renewed
                                    // date.
                                    controlSystem.ExpireDate = expireDateArticle;
                                    SystemReader.UpdateControlSystemExpireDate(controlSystem.ControlSystemID, expireDateArticle);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("CheckExpireDate: FetchExpireDateFromSmartStore: Items: " + smartStoreAbo.Id + " could not calculate expire date", ex);
                        }
                    }
                }

                // A null date never causes deactivation.
                if (controlSystem.ExpireDate != null)
                {
                    // Compares with local midnight today, so a date of today keeps the system
                    // active for the whole day.
                    if (controlSystem.ExpireDate.Value < DateTime.Today)
                    {
                        // The system stays in controlSystems, so the cleanup stages still process
                        // it in this run.
                        SystemReader.UpdateControlSystemIsActive(controlSystem.ControlSystemID, false);
                        Log.Info(string.Format("CheckExpireDate: Disable System (cs errror): {0} expire date reached", controlSystem.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Computes the end of a contract from its start, CycleLength and Payments: period 0 counts
        /// days, 10 weeks, 20 months and 30 years. Example: period 10, CycleLength 2, Payments 3
        /// gives start + 42 days.
        /// </summary>
        private DateTime GetExpireDateFromArticle(SmartStoreAbo smartStoreAbo)
        {
            DateTime expireDateArticle = DateTime.MinValue;

            switch (smartStoreAbo.CyclePeriodId)
            {
                // Days use double arithmetic, so CycleLength * Payments is not computed in int
                // here.
                case 0 :
                    
                    expireDateArticle = smartStoreAbo.StartDateUtc.AddDays(Convert.ToDouble(smartStoreAbo.CycleLength) * Convert.ToDouble(smartStoreAbo.Payments)); 
                    
                    break;
                case 10 :
                    expireDateArticle = smartStoreAbo.StartDateUtc.AddDays(7 * Convert.ToDouble(smartStoreAbo.CycleLength) * Convert.ToDouble(smartStoreAbo.Payments));                    
                    break;
                case 20 :
                    // Months and years multiply in int before calling AddMonths or AddYears; a
                    // result out of DateTime's range throws.
                    expireDateArticle = smartStoreAbo.StartDateUtc.AddMonths(smartStoreAbo.CycleLength * smartStoreAbo.Payments);
                    break;
                case 30 :
                    expireDateArticle = smartStoreAbo.StartDateUtc.AddYears(smartStoreAbo.CycleLength * smartStoreAbo.Payments);
                    break;
            }

            // Adds one day and drops the time, so the contract ends at midnight after the computed
            // moment. Any other period id keeps DateTime.MinValue and returns MinValue plus one
            // day, which is never later than a real expiry date.
            expireDateArticle = expireDateArticle.AddDays(1).Date;

            return expireDateArticle; 
        }

        /// <summary>
        /// Last link of the cleanup chain: it deletes queued statistic exports older than the
        /// configured age and starts no further thread.
        /// </summary>
        private void DeleteStatisticExportQueue()
        {
            try
            {
                Log.Info("DeleteStatisticExportQueue: Entered timer");
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                DateTime dt = DateTime.Now;
                // The cutoff is now minus statisticExportDeleteDays, e.g. 30 days before this run;
                // the reader decides how entries compare against it.
                List<StatisticExportQueue> statisticExportQueues = SystemReader.GetStatisticExportQueue(dt.AddDays(-statisticExportDeleteDays));

                foreach (StatisticExportQueue statisticExportQueue in statisticExportQueues)
                {
                    try
                    {
                        // Only entries still in the Created state are removed; entries in other
                        // states are left untouched.
                        if (statisticExportQueue.State == (byte)StatisticExportStates.Created)
                        {
                            using (SqlConnection conn = new SqlConnection(DataConnection.SystemSqlConnection))
                            {
                                conn.Open();

                                // The stored file is deleted before the queue entry on the same
                                // connection, so a failure on the file keeps the entry, and it is
                                // tried again on a later run.
                                if (statisticExportQueue.FileStorageID.HasValue)
                                {
                                    SystemReader.DeleteFile(conn, statisticExportQueue.FileStorageID.Value);
                                }

                                SystemReader.DeleteStatisticExportQueueEntry(conn, statisticExportQueue.StatisticExportQueueID);
                            }

                            // Pauses three seconds after each deleted entry to spread the load on
                            // the database.
                            System.Threading.Thread.Sleep(3000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing entry is logged and the loop goes on with the next.
                        Log.Error("DeleteStatisticExportQueue: Error on delete statistic export queue: " + statisticExportQueue.StatisticExportQueueID.ToString() + " LastChanceEntry", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteStatisticExportQueue: Error at executing DeleteStatisticExportQueue in worker item", ex);
            }
            finally
            {
                Log.Info("DeleteStatisticExportQueue: Leave worker item");
            }
        }

        /// <summary>
        /// Second link of the chain: it trims message data per control system by age and/or count,
        /// then starts the export-queue cleanup.
        /// </summary>
        private void DeleteMessageData()
        {
            try
            {
                Log.Info("DeleteMessageData: Entered timer");
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                // Uses the controlSystems list that is current when the loop starts.
                foreach (ControlSystem controlSystem in this.controlSystems)
                {
                    try
                    {
                        using (SqlConnection conn = new SqlConnection(DataConnection.SystemSqlConnection))
                        {
                            conn.Open();

                            // Either limit can be set without the other; with both set, the age
                            // limit is applied first.
                            if (controlSystem.MaxMessageMonth != null)
                            {
                                SystemReader.DeleteMessageDataByMaxMonth(conn, controlSystem);
                            }

                            if (controlSystem.MaxMessageCount != null)
                            {
                                SystemReader.DeleteMessageDataByMaxCount(conn, controlSystem);
                            }
                        }

                        // One-second pause per system to keep this lowest-priority work light on
                        // the database.
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("DeleteMessageData: Error on cleaning data for controlSystem " + controlSystem.ControlSystemID.ToString() + " LastChanceEntry", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteMessageData: Error at executing DeleteMessageData in worker item", ex);
            }
            finally
            {
                Log.Info("DeleteMessageData: Leave worker item");
            }

            // Sits after the try/finally, so the next stage starts even when this one failed.
            Thread deleteStatisticExportQueue = new Thread(new ThreadStart(DeleteStatisticExportQueue));
            deleteStatisticExportQueue.IsBackground = true;
            deleteStatisticExportQueue.Priority = ThreadPriority.Lowest;
            deleteStatisticExportQueue.Start();
        }

        /// <summary>
        /// First link of the chain: it trims statistic data for systems with a monthly limit, then
        /// starts the message cleanup.
        /// </summary>
        private void DeleteStatisticData()
        {
            try
            {
                Log.Info("DeleteStatisticData: Entered timer");
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                foreach (ControlSystem controlSystem in this.controlSystems)
                {
                    try
                    {
                        using (SqlConnection conn = new SqlConnection(DataConnection.SystemSqlConnection))
                        {
                            conn.Open();

                            if (controlSystem.MaxStatisticMonth != null)
                            {
                                Log.Info("DeleteStatisticData: Start Delete for Controlsystem: " + controlSystem.ControlSystemID);
                                // The oldest stored statistic date is read first and handed to the
                                // delete call together with the system.
                                DateTime minDate = SystemReader.GetMinStatisticDataDate(conn, controlSystem.ControlSystemID);
                                SystemReader.DeleteStatisticDataByMaxMonth(conn, controlSystem, minDate);
                                Log.Info("DeleteStatisticData: End Delete for Controlsystem: " + controlSystem.ControlSystemID);
                            }
                        }

                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("DeleteStatisticData: Error on cleaning data for controlSystem" + controlSystem.ControlSystemID.ToString() + " LastChanceEntry", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteStatisticData: Error at executing DeleteStatisticData in worker item", ex);
            }
            finally
            {
                Log.Info("DeleteStatisticData: Leave worker item");
            }

            // Started whatever happened above, so the message cleanup always follows.
            Thread deleteMessageData = new Thread(new ThreadStart(DeleteMessageData));
            deleteMessageData.IsBackground = true;
            deleteMessageData.Priority = ThreadPriority.Lowest;
            deleteMessageData.Start();
        }

        /// <summary>
        /// Inserts traffic rows for every loaded system. The outer catch only sees errors outside
        /// CreateTrafficRows, such as a null list.
        /// </summary>
        private void CheckFields()
        {
            try
            {
                foreach (ControlSystem controlSystem in this.controlSystems)
                {
                    CreateTrafficRows(controlSystem);                    
                }
            }
            catch (Exception ex)
            {
                Log.Error("StatisticFields: Error at executing CreateStatisticFields in worker item", ex);
            }
        }

        /// <summary>
        /// We create a row for each minute of traffic data to show updates all around the clock
        /// </summary>
        /// <param name="controlSystem"></param>
        private void CreateTrafficRows(ControlSystem controlSystem)
        {
            // Catching here per system keeps one failing system from stopping the rows for the
            // rest.
            try
            {
                // A new context per system, disposed right after the insert.
                using (Entities entities = new Entities(DataConnection.SystemEFConnection))
                {
                    SystemReader.InsertTrafficRows(entities, controlSystem);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CreateTrafficRows: Error on creating statistic fields" + controlSystem.ControlSystemID.ToString() + " LastChanceEntry", ex);
            }
        }

        /// <summary>
        /// Only checks that a shop connection string was given; a whitespace-only string still
        /// counts as active and fails later when it is opened.
        /// </summary>
        public bool IsShopActive
        {
            get
            {
                if (string.IsNullOrEmpty(this.shopConnectionString))
                    return false;
                return true;
            }
        }
    }
}
