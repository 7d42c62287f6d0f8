/*
 * Keeps an in-memory view of the active control systems, the service persons and per-month traffic
 * counters, with the single ControlSystemsLock guarding all of them. Load refreshes the
 * control-system entries and service persons from the system database. It drops systems that are
 * no longer active and rebuilds a schema only when the stored change stamp is newer. UpdateTraffic
 * adds traffic up in memory, and SaveTrafficToDB writes it out, zeroing current-month entries and
 * discarding older ones. GetEmailPersons matches a cached system's email configurations against an
 * event and joins the matches with the service persons to get contact data.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Model.Communication
{

    public class ServerCache
    {
        private IMonitor myMon;
        /// <summary>
        /// Keyed by ControlSystemID; an entry exists only for a system that the last Load found
        /// active, and IsControlSystemActive tests exactly that membership.
        /// </summary>
        private Dictionary<Guid, ControlSystemCache> controlSystemCacheList;
        /// <summary>
        /// Holds one entry per control system and month as built by UpdateTraffic, found by linear
        /// search.
        /// </summary>
        private List<Traffic> trafficList;
        /// <summary>
        /// Keyed by UserID and rebuilt in full on each Load; GetEmailPersons uses it to supply
        /// Email and Mobile.
        /// </summary>
        private Dictionary<Guid, User> servicePersonList;

        /// <summary>
        /// Guards the three collections and the fields of cached entries that Load replaces; the
        /// methods here take it with MonitorExt.Enter and release it with Monitor.Exit in a finally
        /// block, so an exception inside never leaves it held.
        /// </summary>
        public TraceLockObject ControlSystemsLock = new TraceLockObject("ControlSystemChache");

        private SerializeMfc serMfc = new SerializeMfc(false);

        public ServerCache(IMonitor mon)
        {
            myMon = mon;

            controlSystemCacheList = new Dictionary<Guid, ControlSystemCache>();
            trafficList = new List<Traffic>();
            servicePersonList = new Dictionary<Guid, User>();
        }

        /// <summary>
        /// Returns the cached entry for csGuid, or null when that system was not active at the last
        /// Load or the cache has been cleared since.
        /// </summary>
        public ControlSystemCache GetActiveControlSystem(Guid csGuid)
        {
            MonitorExt.Enter(ControlSystemsLock);
            try
            {
                if (controlSystemCacheList.ContainsKey(csGuid))
                    return controlSystemCacheList[csGuid];

                return null;
            }
            finally
            {
                Monitor.Exit(ControlSystemsLock);
            }
        }

        public bool IsControlSystemActive(Guid csGuid)
        {
            MonitorExt.Enter(ControlSystemsLock);
            try
            {
                return controlSystemCacheList.ContainsKey(csGuid);
            }
            finally
            {
                Monitor.Exit(ControlSystemsLock);
            }
        }

        /// <summary>
        /// Empties the three collections, each in its own locked section; control systems removed
        /// here come back, with freshly built schemas, on the next Load.
        /// </summary>
        public void Clear()
        {

            MonitorExt.Enter(ControlSystemsLock);
            try
            {
                controlSystemCacheList.Clear();
            }
            finally
            {
                Monitor.Exit(ControlSystemsLock);
            }

            MonitorExt.Enter(ControlSystemsLock);
            try
            {
                servicePersonList.Clear();
            }
            finally
            {
                Monitor.Exit(ControlSystemsLock);
            }

            MonitorExt.Enter(ControlSystemsLock);
            try
            {
                trafficList.Clear();
            }
            finally
            {
                Monitor.Exit(ControlSystemsLock);
            }
        }

        /// <summary>
        /// Any failure, including a failed Open, is logged and not rethrown, so the cache keeps
        /// whatever state it had reached when the exception occurred.
        /// </summary>
        public void Load()
        {
            Log.Info("ServerCache.Load");
            using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
            {
                try
                {
                    conn.Open();

                    var csList = SystemReader.GetControlSystemsActive(conn);
                    // Keys are collected first and removed in a second loop because removing from
                    // a Dictionary while enumerating it throws InvalidOperationException.
                    var removeCsList = new List<Guid>();

                    MonitorExt.Enter(ControlSystemsLock);
                    try
                    {
                        foreach (var pair in controlSystemCacheList)
                        {
                            if (!csList.Exists(cs => cs.ControlSystemID == pair.Key))
                                removeCsList.Add(pair.Key);
                        }

                        foreach (var guid in removeCsList)
                        {
                            controlSystemCacheList.Remove(guid);
                            Log.Info("Cs aus ConrolSystemCache entfernt " + guid);
                        }
                    }
                    finally
                    {
                        Monitor.Exit(ControlSystemsLock);
                    }

                    foreach (var cs in csList)
                    {
                        ViewModel.Visualization.Schema newSchema = null;

                        // GetEmailPersons keeps only the first matching configuration per user, so
                        // this descending order decides which row's SendEmail and SendSms flags
                        // apply when several rows match; for example, within one ResultType a
                        // MessageID of -1 sorts after any non-negative ID.
                        var emailConfigList = SystemReader.GetEmailConfigurations(conn, cs.ControlSystemID).OrderByDescending(config => config.ResultType).ThenByDescending(config => config.MessageID).ThenByDescending(config => config.FunctionBlockID).ThenByDescending(config => config.FBAddress).ToList();
                        var remoteDataList = SystemReader.GetRemoteDataConfigurations(conn, cs.ControlSystemID).OrderByDescending(data => data.FunctionBlockID).ThenByDescending(data => data.FBAdress).ToList();

                        //existing cache?
                        if (controlSystemCacheList.ContainsKey(cs.ControlSystemID))
                        {
                            var cache = controlSystemCacheList[cs.ControlSystemID];

                            //has schema changed?
                            if (cache.ControlSystem.SchemaChanged < cs.SchemaChanged)
                            {
                                // The schema is rebuilt only when the database stamp is newer than
                                // the cached one, and it is built outside the lock; if
                                // CreateSchema returns null, the assignment below is skipped and
                                // the old schema stays.
                                newSchema = CreateSchema(cs);
                                Log.Info("ServerCache: Schema changed. Reloading for ccsGuid " + cs.ControlSystemID);
                            }

                            // All replacements happen in one locked section, so a reader holding
                            // the lock sees the old or the new control system, configurations and
                            // schema together, never a mix.
                            MonitorExt.Enter(ControlSystemsLock);
                            try
                            {
                                cache.ControlSystem = cs;
                                cache.EmailConfigurations = emailConfigList;
                                cache.RemoteDataConfigurations = remoteDataList;

                                if (newSchema != null)
                                    cache.Schema = newSchema;
                            }
                            finally
                            {
                                Monitor.Exit(ControlSystemsLock);
                            }
                        }
                        else
                        {
                            // A new entry always gets a schema assignment, which is null when
                            // CreateSchema fails.
                            var cache = new ControlSystemCache();
                            cache.ControlSystem = cs;
                            cache.EmailConfigurations = emailConfigList;
                            cache.RemoteDataConfigurations = remoteDataList;

                            cache.Schema = CreateSchema(cs);
                            Log.Info("ServerCache: Schema created for ccsGuid " + cs.ControlSystemID);

                            MonitorExt.Enter(ControlSystemsLock);
                            try
                            {
                                controlSystemCacheList.Add(cs.ControlSystemID, cache);
                            }
                            finally
                            {
                                Monitor.Exit(ControlSystemsLock);
                            }
                        }
                    }

                    var spList = SystemReader.GetServicePersons(conn);

                    MonitorExt.Enter(ControlSystemsLock);
                    try
                    {
                        // The dictionary is rebuilt from scratch, so persons gone from the
                        // database disappear; a repeated UserID makes Add throw, and that ends
                        // Load through the outer catch after the lock is released.
                        servicePersonList.Clear();
                        foreach (var u in spList)
                            servicePersonList.Add(u.UserID, u);
                    }
                    finally
                    {
                        Monitor.Exit(ControlSystemsLock);
                    }

                    Log.Info("ServerCache.Load OK");
                }
                catch (Exception ex)
                {
                    Log.Error("ServerCache.Load fail!", ex);
                }
                finally
                {
                    // Logs when the connection is not in the Open state at the end, for example
                    // when Open itself threw.
                    if (conn.State != System.Data.ConnectionState.Open)
                    {
                        Log.Error("ServerCache.Load connection not open!");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a schema from the control system's stored bytes: SchemaVersion above 14 is read
        /// as zipped data, while null or 14 and below go through SerializeSilverlight with
        /// compression off; for example, 15 takes the zipped path and 14 the deserializer. Any
        /// exception is logged and the method returns null.
        /// </summary>
        private static ViewModel.Visualization.Schema CreateSchema(ControlSystem cs)
        {
            var result = new ViewModel.Visualization.Schema();
            try
            {
                var csData = SystemReader.GetControlSystemDataByKey(cs.ControlSystemID);
                var compressed = cs.SchemaVersion != null && cs.SchemaVersion > 14; 
                if (compressed)
                {
                    result.CreateFromArrayZipped(csData.Schema);
                }
                else
                {
                    result = (ViewModel.Visualization.Schema) ViewModel.Serializer.SerializeSilverlight.Deserialize(compressed, typeof(ViewModel.Visualization.Schema), csData.Schema);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ServerCache: Schema could not be created for ccsGuid " + cs.ControlSystemID + ". Reason: " + ex.Message + ". StackTrace=" + ex.StackTrace);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Adds one sample to the entry for the control system and the current local month,
        /// creating that entry on first use; entries are matched on ControlSystemID and month
        /// number only.
        /// </summary>
        public void UpdateTraffic(UpdateTrafficParameter par)
        {
            MonitorExt.Enter(ControlSystemsLock);
            try
            {
                Traffic traffic = null;
                byte month = (byte)DateTime.Now.Month;

                //Existing?
                for (int i = 0; i < trafficList.Count; i++)
                {
                    var tr = trafficList[i];
                    if (tr.ControlSystemID == par.ControlSystemId && tr.Month == month)
                    {
                        traffic = tr;
                        break;
                    }
                }


                //New?
                if (traffic == null)
                {
                    traffic = new Traffic()
                    {
                        ControlSystemID = par.ControlSystemId,
                        Month = month
                    };
                    trafficList.Add(traffic);
                }


                //Add traffic in MB
                double in_kb = (par.TrafficInBytes + 60) / 1024.0 / 1024.0;
                // Both counts get 60 bytes added and are then divided by 1024 twice, giving
                // megabytes; for example, 1,048,516 bytes becomes 1,048,576 and adds 1.0.
                double out_kb = (par.TrafficOutBytes + 60) / 1024.0 / 1024.0;
                // A TrafficType not listed here adds nothing, though an entry created above stays
                // in the list.
                switch (par.Type)
                {
                    case TrafficType.Statistic:
                        traffic.StatisticIn += in_kb;
                        traffic.StatisticOut += out_kb;
                        break;

                    case TrafficType.Visualization:
                        traffic.VisualizationIn += in_kb;
                        traffic.VisualizationOut += out_kb;
                        break;
                    case TrafficType.Message:
                        traffic.MessageIn += in_kb;
                        traffic.MessageOut += out_kb;
                        break;

                    case TrafficType.Config:
                        traffic.ConfigIn += in_kb;
                        traffic.ConfigOut += out_kb;
                        break;

                    case TrafficType.Other:
                        traffic.OtherIn += in_kb;
                        traffic.OtherOut += out_kb;
                        break;
                }
            }
            finally
            {
                Monitor.Exit(ControlSystemsLock);
            }

        }

        /// <summary>
        /// Holds ControlSystemsLock for the whole database write, so UpdateTraffic and the other
        /// locked methods wait until it ends.
        /// </summary>
        public void SaveTrafficToDB()
        {
            MonitorExt.Enter(ControlSystemsLock);
            using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
            {
                try
                {
                    conn.Open();

                    // Removal waits until after the loop because changing trafficList inside its
                    // foreach would throw; if a write throws partway, nothing is removed and the
                    // entries not yet processed keep their totals.
                    var removeList = new List<Traffic>();

                    foreach (var traf in trafficList)
                    {
                        // Each entry's totals are written for its month; current-month entries are
                        // then zeroed so the next save carries only what has arrived since, and
                        // entries for any other month are dropped.
                        SystemReader.UpdateTraffic(conn, traf.ControlSystemID, traf.Month,
                                                traf.StatisticIn, traf.StatisticOut,
                                                traf.VisualizationIn, traf.VisualizationOut,
                                                traf.MessageIn, traf.MessageOut,
                                                traf.ConfigIn, traf.ConfigOut,
                                                traf.OtherIn, traf.OtherOut);

                        //Reset?
                        if (traf.Month == DateTime.Now.Month)
                        {
                            traf.StatisticIn = 0;
                            traf.StatisticOut = 0;

                            traf.VisualizationOut = 0;
                            traf.VisualizationIn = 0;

                            traf.MessageOut = 0;
                            traf.MessageIn = 0;

                            traf.ConfigOut = 0;
                            traf.ConfigIn = 0;

                            traf.OtherOut = 0;
                            traf.OtherIn = 0;
                        }
                        else
                            removeList.Add(traf);
                    }

                    //Remove
                    foreach (var traf in removeList)
                        trafficList.Remove(traf);
                }
                catch (Exception ex)
                {
                    Log.Error("Cachekit Traffic save failed!", ex);
                }
                finally
                {
                    // The lock is released here, before the connection check, whether or not the
                    // save succeeded.
                    Monitor.Exit(ControlSystemsLock);
                    if (conn.State != System.Data.ConnectionState.Open)
                        Log.Error("Cachekit Traffic save failed! Connection lost.");
                }
            }
        }


        /// <summary>
        /// A configuration matches when each of its four criteria equals the event value or holds
        /// its wildcard: ResultType 0, MessageID -1, FunctionBlockID Guid.Empty or FBAddress -1.
        /// For example, a row with ResultType 0, MessageID -1 and the event's block and address
        /// matches every result type and message of that block. The cache must not be null, and
        /// GetActiveControlSystem returns null for inactive systems.
        /// </summary>
        public List<EmailPerson> GetEmailPersons(ControlSystemCache cache, Guid fbGuid, short fbAddressShort, byte resultTypeByte, int messageID)
        {
            MonitorExt.Enter(ControlSystemsLock);
            try
            {

                //Add active persons from resultTypeByte, messageID, fbGuid, fbAddress
                var newPersonList = new List<EmailPerson>();
                foreach (var config in cache.EmailConfigurations)
                {
                    //Result type... 
                    if (config.ResultType == resultTypeByte || config.ResultType == 0)
                    {
                        //Message ID...
                        if (config.MessageID == messageID || config.MessageID == -1)
                        {
                            //FunctionBlocks...
                            if (config.FunctionBlockID == fbGuid || config.FunctionBlockID == Guid.Empty)
                            {
                                //FBAddress
                                if (config.FBAddress == fbAddressShort || config.FBAddress == -1)
                                {
                                    //Prevent double entry
                                    if (!newPersonList.Exists(pers => pers.UserID == config.UserID))
                                    {
                                        // Only the first matching row per user is kept; a user
                                        // missing from servicePersonList is never added, whichever
                                        // of their rows matches.
                                        var ep = new EmailPerson()
                                        {
                                            UserID = config.UserID,
                                            SendEmail = config.SendEmail,
                                            SendSms = config.SendSms
                                        };

                                        //Fill configuration
                                        if (servicePersonList.ContainsKey(config.UserID))
                                        {
                                            var user = servicePersonList[config.UserID];
                                            ep.Email = user.Email;
                                            ep.Mobile = user.Mobile;
                                            newPersonList.Add(ep);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Persons with neither an email address nor a mobile number are dropped, so the
                // result can be empty but is never null.
                return newPersonList.Where(person => !string.IsNullOrEmpty(person.Email) || !string.IsNullOrEmpty(person.Mobile)).ToList();
            }
            finally
            {
                Monitor.Exit(ControlSystemsLock);
            }
        }
    }
}
