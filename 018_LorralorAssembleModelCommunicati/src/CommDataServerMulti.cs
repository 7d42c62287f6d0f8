/*
 * Receives binary packs from remote control systems, decodes them through the CommConnProps passed
 * with each call, and writes live values, statistics, message history, points, network data and
 * remote-data results to the system SQL database. ProcessType is the entry point: it routes each
 * pack to a Process method that checks the control system GUID against the shared ServerCache,
 * calls a worker delegate directly on the same thread, and then answers the peer through ccp.
 * Start must run first: it loads the cache and starts the e-mail thread, the traffic thread and
 * the ten-second online timer, which Stop later tears down. Messages become Email objects on a
 * locked queue that EmailSendWorker drains. The onlineSystems dictionary records when each system
 * last sent a config pack, so the timer can flag it offline.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Core.Email;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// The Obsolete attribute makes the compiler warn wherever this class is used, and its message
    /// names the replacing type. An instance is meant to live from Start to Stop and is driven from
    /// outside through ProcessType, UpdateTraffic and the properties below.
    /// </summary>
    [Obsolete("Verwendet der neue Multiserver nicht mehr! Wurde ersetzt durch Multiserver.ConnectService.MultiServer")]
    public class CommDataServerMulti
    {
        #region performance counting

        /// <summary>
        /// These counters belong to one category that InitPerformanceCounters deletes and recreates
        /// on each Start. Each time counter is always written together with its matching base
        /// counter, because Windows divides the summed ticks by the base count to get an average.
        /// They are only touched while PerformanceCounting is true.
        /// </summary>
        private PerformanceCounter packsPerSecondCounter;
        private PerformanceCounter packsCounter;
        private PerformanceCounter emailQueueCounter;
        private PerformanceCounter emailSendTimeCounter;
        private PerformanceCounter emailSendTimeBaseCounter;
        private PerformanceCounter liveDataTimeCounter;
        private PerformanceCounter liveDataTimeBaseCounter;
        private PerformanceCounter remoteDataTimeCounter;
        private PerformanceCounter remoteDataTimeBaseCounter;
        private PerformanceCounter statisticTimeCounter;
        private PerformanceCounter statisticTimeBaseCounter;
        private PerformanceCounter messageTimeCounter;
        private PerformanceCounter messageTimeBaseCounter;
        private PerformanceCounter configTimeCounter;
        private PerformanceCounter configTimeBaseCounter;

        #endregion performance counting

        /// <summary>
        /// The emailer is built in the constructor from the SMTP arguments. Only EmailSendWorker
        /// sends through it, one message at a time and synchronously.
        /// </summary>
        private Emailer emailer;
        /// <summary>
        /// The cache of active control systems is shared by every handler and by the e-mail thread.
        /// Several lookups that read schema, recipient or remote-data configuration are made while
        /// its ControlSystemsLock is held.
        /// </summary>
        private ServerCache serverCache;

        /// <summary>
        /// The e-mail thread runs EmailSendWorker. Stop clears this reference but does not join the
        /// thread; the thread ends on its own once it sees isRunning false.
        /// </summary>
        private Thread emailThread;
        private bool performanceCounting;
        /// <summary>
        /// Start sets this flag true and Stop sets it false. Both background loops poll it, so the
        /// traffic thread ends within about one second and the e-mail thread within about ten
        /// seconds plus any send in progress.
        /// </summary>
        private bool isRunning;
        private bool trace;
        /// <summary>
        /// This field is only read and written through the Aborted property; no other code in this
        /// class consults it.
        /// </summary>
        private bool aborted;
        private Thread trafficThread;
        /// <summary>
        /// The timer fires CheckOnlineTimer every 10000 ms from Start onward. It is disposed first
        /// in Stop, so no new ticks are scheduled while the online map is being cleared.
        /// </summary>
        private System.Threading.Timer onlineTimer;

        /// <summary>
        /// The constructor binds these delegates to the five workers. The Process methods call
        /// Invoke on them directly rather than queuing them to the thread pool, so each save
        /// finishes on the caller's thread before the peer is answered.
        /// </summary>
        private WaitCallback messagePackCallback, multiMessagePackCallback, statisticCallback, remoteDataCallback, liveDataCallback;

        /// <summary>
        /// EnqueueEmail fills this queue and EmailSendWorker drains it. Each Enqueue and Dequeue
        /// happens while the queue object itself is locked.
        /// </summary>
        private Queue<Email> emailQueue = new Queue<Email>();
        /// <summary>
        /// The key is the control system GUID string taken from the config pack.
        /// CheckControlSystemOnline adds an entry at the first config pack and refreshes it at
        /// later ones. CheckOnlineTimer removes an entry 30 minutes after it was last seen.
        /// </summary>
        private Dictionary<string, OnlineSystemInfo> onlineSystems = new Dictionary<string, OnlineSystemInfo>();

        /// <summary>
        /// Both defaults come from the string table and are replaced by the constructor arguments.
        /// defaultEmailSubject is later used as a format string with the control system name, the
        /// remote address and the message id.
        /// </summary>
        private string serverHostname = StringTable.Get(-1323026970);
        private string defaultEmailSubject = StringTable.Get(-1323026957);

        /// <summary>
        /// The list holds the resource dictionary loaded in the constructor. EmailSendWorker passes
        /// element 0 to the schema when it builds message texts. Languages and LanguageResDic both
        /// expose this same list.
        /// </summary>
        private List<System.Windows.ResourceDictionary> languageResources = new List<System.Windows.ResourceDictionary>();
        /// <summary>
        /// This is the number of months added to today when ProcessConfigPack replaces a
        /// maximum-value expire date. The constructor overwrites the default of 3.
        /// </summary>
        private int expireDateMonths = 3;

        /// <summary>
        /// Every remote-data export holds this lock for a whole group of scripts. The OleDb, ODBC,
        /// web-service and REST exports therefore never run at the same time, even from different
        /// packs.
        /// </summary>
        private TraceLockObject exportLock = new TraceLockObject(StringTable.Get(-1323027417));

        /// <summary>
        /// The constructor stores the settings, builds the emailer, loads one WPF resource
        /// dictionary and binds the worker delegates. Nothing runs in the background until Start is
        /// called.
        /// </summary>
        public CommDataServerMulti(string serverHostname,
                                   string smtp,
                                   int port,
                                   bool emailSSL,
                                   bool emailDefaultCredential,
                                   string emailUser,
                                   string emailPassword,
                                   string emailFrom,
                                   IMonitor mh,
                                   string resourceFileName,
                                   string defaultEmailSubject,
                                   int expireDateMonth)
        {
            // This switch is set through the LogMfc type rather than an instance, so it affects
            // every user of that logger in the process, not only this server.
            LogMfc.Trace2Debug = true;
            // The monitor argument is handed straight to the cache and is not kept by this class.
            serverCache = new ServerCache(mh);
            this.serverHostname = serverHostname;
            this.defaultEmailSubject = defaultEmailSubject;
            this.expireDateMonths = expireDateMonth;

            System.Windows.ResourceDictionary resourceDictionary;
            this.emailer = new Emailer(smtp, port, 10000, emailSSL, emailDefaultCredential, emailUser, emailPassword, String.Empty);
            this.emailer.FromAddress = emailFrom;

            // Application.LoadComponent resolves resourceFileName as a relative resource URI, so a
            // name that cannot be resolved makes the constructor throw. The cast with 'as' yields
            // null if the resource is not a ResourceDictionary.
            resourceDictionary = System.Windows.Application.LoadComponent(new System.Uri(resourceFileName, System.UriKind.Relative)) as System.Windows.ResourceDictionary;
            this.languageResources.Add(resourceDictionary);

            // All five delegates must exist before any pack arrives, because the Process methods
            // call them without a null check.
            this.messagePackCallback = new WaitCallback(this.MessageWorker);
            this.multiMessagePackCallback = new WaitCallback(this.MultiMessageWorker);
            this.statisticCallback = new WaitCallback(this.StatisticWorker);
            this.liveDataCallback = new WaitCallback(this.LiveDataWorker);
            this.remoteDataCallback = new WaitCallback(this.RemoteDataWorker);
        }

        /// <summary>
        /// This property returns the same flag as IsRunning: true between Start and Stop.
        /// </summary>
        public bool IsAvailable
        {
            get { return isRunning; }
        }

        /// <summary>
        /// Start reads this flag to decide whether to create the counters, and Stop reads it to
        /// decide whether to remove them. Every handler checks it before it touches a counter. Set
        /// it before Start so that the counters exist whenever it is true.
        /// </summary>
        public bool PerformanceCounting
        {
            get { return performanceCounting; }
            set { performanceCounting = value; }
        }

        public bool IsRunning
        {
            get { return isRunning; }
        }

        /// <summary>
        /// When true, remote-data processing logs connection strings, scripts, item counts, service
        /// responses and XPath results at Info level, and ProcessRemoteData logs how many scripts a
        /// pack produced.
        /// </summary>
        public bool Trace
        {
            get { return trace; }
            set { trace = value; }
        }

        public bool Aborted
        {
            get { return aborted; }
            set { aborted = value; }
        }

        /// <summary>
        /// This returns the same list as LanguageResDic, typed as object for callers that do not
        /// need the element type.
        /// </summary>
        public object Languages
        {
            get { return this.languageResources; }
        }

        public List<System.Windows.ResourceDictionary> LanguageResDic
        {
            get { return this.languageResources; }
        }

        /// <summary>
        /// The whole request is delegated to ccp, which receives this server's host name and the
        /// shared cache. The method is virtual so a derived server can answer differently.
        /// </summary>
        public virtual void ProcessServerIPRequest(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            ccp.ProcessServerIPRequest(data, remoteAddress, this.serverHostname, this.serverCache);
        }

        #region process communication

        /// <summary>
        /// Recreates the counter category on every call. An existing category is deleted first, so
        /// the Exists check that follows is false after a successful delete, and all 13 definitions
        /// are then registered in one Create call. Each counter is then opened writable and reset.
        /// Any exception is logged and swallowed, which leaves the counters assigned before the
        /// failure in place and the rest null.
        /// </summary>
        private void InitPerformanceCounters()
        {
            try
            {
                // Creating and deleting categories needs administrative rights on Windows. Without
                // them the exception lands in the catch below.
                if (PerformanceCounterCategory.Exists(StringTable.Get(-1323027390)))
                {
                    PerformanceCounterCategory.Delete(StringTable.Get(-1323027390));
                }

                if (!PerformanceCounterCategory.Exists(StringTable.Get(-1323027390)))
                {
                    CounterCreationDataCollection counterList;
                    CounterCreationData counter;

                    counterList = new CounterCreationDataCollection();

                    // The queue length counter is a plain NumberOfItems32 gauge. EnqueueEmail
                    // increments it and EmailSendWorker decrements it.
                    counter = new CounterCreationData(StringTable.Get(-1323027368), String.Empty, PerformanceCounterType.NumberOfItems32);
                    counterList.Add(counter);

                    // An AverageTimer32 definition must be followed immediately by its AverageBase
                    // definition in the collection, so each timer is added right before its base.
                    // Reordering these Add calls breaks the average.
                    CounterCreationData counter0 = new CounterCreationData(StringTable.Get(-1323027331), String.Empty, PerformanceCounterType.AverageTimer32);
                    CounterCreationData counter1 = new CounterCreationData(StringTable.Get(-1323027311), String.Empty, PerformanceCounterType.AverageBase);
                    counterList.Add(counter0);
                    counterList.Add(counter1);

                    CounterCreationData counter2 = new CounterCreationData(StringTable.Get(-1323027279), String.Empty, PerformanceCounterType.NumberOfItems32);
                    // For a RateOfCountsPerSecond32 counter, Windows derives the per-second rate
                    // from the increments that the pack workers make. No timing code is needed
                    // here.
                    CounterCreationData counter3 = new CounterCreationData(StringTable.Get(-1323027244), String.Empty, PerformanceCounterType.RateOfCountsPerSecond32);
                    counterList.Add(counter2);
                    counterList.Add(counter3);

                    CounterCreationData counter4 = new CounterCreationData(StringTable.Get(-1323027214), String.Empty, PerformanceCounterType.AverageTimer32);
                    CounterCreationData counter5 = new CounterCreationData(StringTable.Get(-1323027695), String.Empty, PerformanceCounterType.AverageBase);
                    counterList.Add(counter4);
                    counterList.Add(counter5);

                    CounterCreationData counter6 = new CounterCreationData(StringTable.Get(-1323027652), String.Empty, PerformanceCounterType.AverageTimer32);
                    CounterCreationData counter7 = new CounterCreationData(StringTable.Get(-1323027622), String.Empty, PerformanceCounterType.AverageBase);
                    counterList.Add(counter6);
                    counterList.Add(counter7);

                    CounterCreationData counter8 = new CounterCreationData(StringTable.Get(-1323027580), String.Empty, PerformanceCounterType.AverageTimer32);
                    CounterCreationData counter9 = new CounterCreationData(StringTable.Get(-1323027559), String.Empty, PerformanceCounterType.AverageBase);
                    counterList.Add(counter8);
                    counterList.Add(counter9);

                    CounterCreationData counter10 = new CounterCreationData(StringTable.Get(-1323027526), String.Empty, PerformanceCounterType.AverageTimer32);
                    CounterCreationData counter11 = new CounterCreationData(StringTable.Get(-1323027493), String.Empty, PerformanceCounterType.AverageBase);
                    counterList.Add(counter10);
                    counterList.Add(counter11);

                    // The category is registered as MultiInstance with all 13 definitions. The
                    // description is the second table string.
                    PerformanceCounterCategory.Create(StringTable.Get(-1323027390), StringTable.Get(-1323027464), PerformanceCounterCategoryType.MultiInstance, counterList);
                }

                // The final false opens each counter writable, which Increment, Decrement,
                // IncrementBy and RawValue require.
                emailQueueCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027368), false);
                emailSendTimeCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027331), false);
                emailSendTimeBaseCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027311), false);
                packsCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027279), false);
                packsPerSecondCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027244), false);
                liveDataTimeCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027214), false);
                liveDataTimeBaseCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027695), false);
                statisticTimeCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027652), false);
                statisticTimeBaseCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027622), false);
                messageTimeCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027580), false);
                messageTimeBaseCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027559), false);
                configTimeCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027526), false);
                configTimeBaseCounter = new PerformanceCounter(StringTable.Get(-1323027390), StringTable.Get(-1323027493), false);
                // All raw values are reset so that this run starts counting from zero.
                emailQueueCounter.RawValue = 0;
                emailSendTimeCounter.RawValue = 0;
                emailSendTimeBaseCounter.RawValue = 0;
                packsCounter.RawValue = 0;
                packsPerSecondCounter.RawValue = 0;
                liveDataTimeCounter.RawValue = 0;
                liveDataTimeBaseCounter.RawValue = 0;
                statisticTimeCounter.RawValue = 0;
                statisticTimeBaseCounter.RawValue = 0;
                messageTimeCounter.RawValue = 0;
                messageTimeBaseCounter.RawValue = 0;
                configTimeCounter.RawValue = 0;
                configTimeBaseCounter.RawValue = 0;
            }
            catch (Exception ex)
            {
                Log.Error(StringTable.Get(-1323027917), ex);
            }
        }

        /// <summary>
        /// Startup order matters. The cache is loaded and isRunning is set before the worker
        /// threads start, because both loops exit at once if they find isRunning false. The timer
        /// is created last, so its first tick already sees a loaded cache. Virtual, so a subclass
        /// can extend startup.
        /// </summary>
        public virtual void Start()
        {
            // This raises the priority of the whole process, not only of this server's threads.
            // The two background threads are then set below normal.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;

            if (PerformanceCounting)
            {
                InitPerformanceCounters();
            }

            this.serverCache.Load();
            this.isRunning = true;

            // Stop makes the same call, so each run begins and ends with the same reset of the
            // database flags. CheckControlSystemOnline sets the flags again as config packs
            // arrive.
            SystemReader.SetSystemsOffline();

            this.emailThread = new Thread(this.EmailSendWorker);
            this.emailThread.Priority = ThreadPriority.BelowNormal;
            this.emailThread.Start();

            this.trafficThread = new Thread(this.TrafficWorker);
            this.trafficThread.Priority = ThreadPriority.BelowNormal;
            this.trafficThread.Start();

            // A due time of 0 runs CheckOnlineTimer immediately on a thread-pool thread and then
            // every 10000 ms.
            this.onlineTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.CheckOnlineTimer), null, 0, 10000);
        }

        /// <summary>
        /// Virtual, so a subclass can extend shutdown. Incoming packs are not blocked here; they
        /// are checked against the cache, which is cleared below.
        /// </summary>
        public virtual void Stop()
        {
            SystemReader.SetSystemsOffline();

            if (PerformanceCounting)
            {
                RemovePerformanceCounters();
            }

            // The timer is disposed before the online map is cleared, so no new tick starts
            // afterwards.
            this.onlineTimer.Dispose();
            this.serverCache.Clear();

            // This block takes the lock on the dictionary object itself while it empties the map.
            MonitorExt.Enter(this.onlineSystems);
            try
            {
                this.onlineSystems.Clear();
            }
            finally
            {
                Monitor.Exit(this.onlineSystems);
            }

            // isRunning is cleared last. The threads are not waited for; each one stops at its
            // next poll of the flag.
            this.isRunning = false;
            this.emailThread = null;
        }

        /// <summary>
        /// Saves traffic to the database and reloads the cache on a timer. The first save comes
        /// after 900 one-second sleeps (15 minutes) and later saves every 300 (5 minutes). Sleeping
        /// in one-second steps lets Stop end the loop within about a second instead of waiting for
        /// the full period.
        /// </summary>
        private void TrafficWorker()
        {
            int sleepTime = 900;
            while (this.isRunning)
            {
                int counter = 0;
                while (counter < sleepTime)
                {
                    Thread.Sleep(1000);     // 1 sec
                    // On shutdown the inner loop breaks with counter below sleepTime. The check
                    // after the loop then fails, so no save runs while stopping.
                    if (!this.isRunning)
                    {
                        break;
                    }
                    counter++;
                }

                // Only a full wait reaches the save. After the first save sleepTime drops to 300
                // and stays there.
                if (counter == sleepTime)
                {
                    this.serverCache.SaveTrafficToDB();
                    this.serverCache.Load();
                    // The first interval is longer than the later ones because sleepTime is only
                    // lowered after the first save.
                    sleepTime = 300;
                }
            }
        }

        /// <summary>
        /// Called from Stop when PerformanceCounting is true. It removes each counter's instance
        /// but leaves the category registered; the next InitPerformanceCounters deletes and
        /// recreates the category.
        /// </summary>
        private void RemovePerformanceCounters()
        {
            emailQueueCounter.RemoveInstance();
            emailSendTimeCounter.RemoveInstance();
            emailSendTimeBaseCounter.RemoveInstance();
            packsPerSecondCounter.RemoveInstance();
            packsCounter.RemoveInstance();
            liveDataTimeCounter.RemoveInstance();
            liveDataTimeBaseCounter.RemoveInstance();
            statisticTimeCounter.RemoveInstance();
            statisticTimeBaseCounter.RemoveInstance();
            messageTimeCounter.RemoveInstance();
            messageTimeBaseCounter.RemoveInstance();
            configTimeCounter.RemoveInstance();
            configTimeBaseCounter.RemoveInstance();
        }

        /// <summary>
        /// SystemState results are dropped here. They still reach the message history through
        /// SaveMessages, but they are never mailed. Every other result type, including the online
        /// and offline notices, is queued.
        /// </summary>
        private void EnqueueEmail(Email email)
        {
            if (email.ResultType == ResultTypes.SystemState)
            {
                return;
            }

            // The queue object itself serves as the lock, matching the Dequeue in EmailSendWorker.
            MonitorExt.Enter(this.emailQueue);
            try
            {
                this.emailQueue.Enqueue(email);

                // The counter is incremented inside the lock, so it moves in step with the queue
                // length.
                if (PerformanceCounting)
                {
                    emailQueueCounter.Increment();
                }
            }
            finally
            {
                Monitor.Exit(this.emailQueue);
            }
        }

        /// <summary>
        /// This is the single consumer of emailQueue and runs on emailThread. It waits 10 s
        /// whenever the queue is empty and otherwise takes one email under the lock. Recipients and
        /// text come from the cached control system, and the mail is sent synchronously. Each email
        /// has its own try block, so an exception is logged and the loop carries on with the next
        /// one.
        /// </summary>
        private void EmailSendWorker()
        {
            Email email;

            LogMfc.Debug(StringTable.Get(-1323027876));

            while (isRunning)
            {
                // The empty check is also the only sleep between idle polls. A stop request is
                // therefore noticed at most about ten seconds later.
                if (emailQueue.Count == 0)
                {
                    Thread.Sleep(10000);
                    continue;    // 10s
                }

                MonitorExt.Enter(this.emailQueue);
                try
                {
                    // Dequeue happens under the same lock as Enqueue, and the queue counter is
                    // decremented while it is still held.
                    email = emailQueue.Dequeue();
                    if (PerformanceCounting)
                    {
                        emailQueueCounter.Decrement();
                    }
                }
                finally
                {
                    Monitor.Exit(this.emailQueue);
                }

                if (email == null)
                {
                    continue;
                }

                try
                {
                    DateTime start = DateTime.Now;
                    if (PerformanceCounting)
                    {
                        emailSendTimeCounter.IncrementBy(DateTime.Now.Ticks - start.Ticks);
                        emailSendTimeBaseCounter.Increment();
                        emailSendTimeCounter.NextValue();
                    }

                    if (PerformanceCounting)
                    {
                        emailSendTimeCounter.NextValue();
                    }

                    // The values are narrowed to the types GetEmailPersons takes. FbGuidString
                    // must parse as a GUID; otherwise the Guid constructor throws, and the outer
                    // catch logs the error and drops this email.
                    short fbAddress = (short)email.FbAddress;
                    Guid fbGuid = new Guid(email.FbGuidString);
                    byte resultType = (byte)email.ResultType;
                    ControlSystemCache csCache;
                    List<EmailPerson> emailPersons = null;
                    // These defaults apply when the control system is missing from the cache.
                    // Name, variable name and body all start from one table string, and
                    // formattedTime stays the server-local ToString of ReceiveDateTime.
                    string controlSystemName = StringTable.Get(-1323027835);
                    string validationVariableName = controlSystemName;
                    string dataValueString = controlSystemName;
                    string subject = String.Empty;
                    string formattedTime = email.ReceiveDateTime.ToString();
                    TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;

                    csCache = null;

                    // The cache entry, its recipients and the rendered text are read while
                    // ControlSystemsLock is held. The SMTP send comes after the lock is released,
                    // so a slow mail server does not hold up pack handling that needs the lock.
                    MonitorExt.Enter(this.serverCache.ControlSystemsLock);
                    try
                    {
                        csCache = this.serverCache.GetActiveControlSystem(email.CsGuid);
                        // The ControlSystem and Schema must both be present. Otherwise csCache is
                        // reset and emailPersons stays null, so the email is dropped without
                        // sending.
                        if (csCache != null && csCache.ControlSystem != null && csCache.Schema != null)
                        {
                            emailPersons = this.serverCache.GetEmailPersons(csCache, fbGuid, fbAddress, resultType, (int)email.MessageId);

                            // The TimeZone column holds a serialized TimeZoneInfo. ReceiveDateTime
                            // is treated as UTC and shown in the control system's own zone, for
                            // example 10:00 UTC becomes 11:00 in a zone one hour ahead.
                            timeZoneInfo = TimeZoneInfo.FromSerializedString(csCache.ControlSystem.TimeZone);
                            controlSystemName = csCache.ControlSystem.Name;
                            formattedTime = TimeZoneInfo.ConvertTimeFromUtc(email.ReceiveDateTime, timeZoneInfo).ToString();
                            // The schema renders the body text from the email fields and the
                            // language dictionary. It returns the variable name and a subject
                            // through the out parameters, and the subject is stored on the email
                            // for use below.
                            string messages = csCache.Schema.GetOutputMessages(email.FbGuidString,
                                                                               email.FbAddress,
                                                                               email.ConId,
                                                                               email.ConnectionId,
                                                                               email.ResultType,
                                                                               email.MessageId,
                                                                               email.MessageText,
                                                                               email.StackTrace,
                                                                               this.languageResources[0],
                                                                               email.RemoteAddress,
                                                                               csCache.ControlSystem.Name,
                                                                               formattedTime,
                                                                               out validationVariableName,
                                                                               out subject);
                            dataValueString = messages;
                            email.Subject = subject;
                        }
                        else
                        {
                            csCache = null;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(this.serverCache.ControlSystemsLock);
                    }

                    // With no recipients the email has already been dequeued and is simply
                    // discarded.
                    if (emailPersons != null && emailPersons.Count > 0)
                    {
                        try
                        {
                            string emailSubject = string.Empty;
                            string emailContent = string.Empty;

                            // The default subject is a format string: slot 0 takes the control
                            // system name, slot 1 the remote address and slot 2 the message id. A
                            // non-empty subject from the schema replaces it once DoReplacements
                            // has filled in variable name, address, system name and time.
                            emailSubject = string.Format(this.defaultEmailSubject, controlSystemName, email.RemoteAddress, email.MessageId);
                            if (!string.IsNullOrEmpty(email.Subject))
                            {
                                emailSubject = Lorralor.Assemble.ViewModel.Visualization.Schema.DoReplacements(email.Subject,
                                                                                                               validationVariableName,
                                                                                                               email.RemoteAddress,
                                                                                                               controlSystemName,
                                                                                                               formattedTime);
                            }

                            // A multi-message body gets the occurrence count, the first and last
                            // receive times (both converted to the control system's zone) and the
                            // rendered text. A DynamicWarning body is the rendered text alone. Any
                            // other single message gets the time and the text.
                            if (email.IsMultiMessage)
                            {
                                emailContent = String.Format(StringTable.Get(-1323027827), email.Count, formattedTime, TimeZoneInfo.ConvertTimeFromUtc(email.LastReceiveDateTime, timeZoneInfo).ToString(), dataValueString);
                            }
                            else
                            {
                                if (email.ResultType == ResultTypes.DynamicWarning)
                                {
                                    emailContent = dataValueString;
                                }
                                else
                                {
                                    emailContent = String.Format(StringTable.Get(-1323027771), formattedTime, dataValueString);
                                }
                            }

                            // One message goes to all recipients, and SendSync blocks this thread
                            // until the send completes or throws.
                            this.emailer.SendSync(emailPersons.Select(x => x.Email).ToArray(), emailSubject, emailContent);

                            // The pause after each send depends on the backlog. With fewer than 50
                            // waiting the thread pauses 300 ms, with 50 to 149 it pauses 100 ms,
                            // and at 150 or more the next email is sent immediately, so a large
                            // backlog drains faster.
                            if (emailQueue.Count < 50)
                            {
                                Thread.Sleep(300);
                            }
                            else if (emailQueue.Count < 150)
                            {
                                Thread.Sleep(100);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(StringTable.Get(-1323027754), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(StringTable.Get(-1323027735), ex);
                }
            }

            LogMfc.Debug(StringTable.Get(-1323028206));
        }

        /// <summary>
        /// This is the dispatch table from wire message type to handler. ConfigurationPack goes to
        /// the live-data handler and DataPack to the statistics handler, so the enum names and the
        /// handler names do not match one to one. Unknown types are logged and answered with
        /// ResponseFailed; the pack handlers in this class set their own response on ccp. Virtual,
        /// so a subclass can add types.
        /// </summary>
        public virtual void ProcessType(MessageType type, byte[] data, string remoteAddress, CommConnProps ccp)
        {
            switch (type)
            {
                case MessageType.CommVersionRequest:
                    ccp.ProcessComVersionRequest(data, remoteAddress);
                    break;

                case MessageType.ConfigurationPack:
                    ProcessLiveDataPack(data, remoteAddress, ccp);
                    break;

                case MessageType.DataPack:
                    ProcessStatisticPack(data, remoteAddress, ccp);
                    break;

                case MessageType.MessagePack:
                    ProcessMessagePack(data, remoteAddress, ccp);
                    break;

                case MessageType.MultiMessagePack:
                    ProcessMultiMessagePack(data, remoteAddress, ccp);
                    break;

                case MessageType.ConfigPack:
                    ProcessConfigPack(data, remoteAddress, ccp);
                    break;

                case MessageType.ServerIPRequest:
                    this.ProcessServerIPRequest(data, remoteAddress, ccp);
                    break;

                case MessageType.DataPointsPack:
                    ProcessRemoteDataPack(data, remoteAddress, ccp);
                    break;

                case MessageType.PointsPack:
                    ProcessPointsPack(data, remoteAddress, ccp);
                    break;

                case MessageType.NetworkPack:
                    ProcessNetworkPack(data, remoteAddress, ccp);
                    break;

                default:
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323028165) + type.ToString() + StringTable.Get(-1323028131));
                    ccp.ResponseFailed();
                    break;
            }
        }

        /// <summary>
        /// Points are stored only for an active system, and ControlSystemsLock is held meanwhile. A
        /// decode or update failure is logged with the remote address and GUID. The peer gets
        /// ResponseOk whenever the method returns normally, including for inactive systems and
        /// logged failures.
        /// </summary>
        private void ProcessPointsPack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            if (this.serverCache.IsControlSystemActive(ccp.CsGuid))
            {
                MonitorExt.Enter(this.serverCache.ControlSystemsLock);
                try
                {
                    using (var systemSqlConnection = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        systemSqlConnection.Open();

                        try
                        {
                            // GetPointsInformation decodes the raw bytes. Its result supplies both
                            // the id and the point list for the update.
                            PointsInformation piData = ccp.GetPointsInformation(data);
                            SystemReader.UpdateControlSystemPoints(ccp.CsGuid, piData.ID, piData.Points);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323028117) + ccp.CsGuid.ToString() + StringTable.Get(-1323026750), ex);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this.serverCache.ControlSystemsLock);
                }
            }

            ccp.ResponseOk();
        }

        /// <summary>
        /// This handler follows the same pattern as ProcessPointsPack for network configuration.
        /// The data is stored only for an active system, under ControlSystemsLock, failures are
        /// logged, and ResponseOk follows on normal return.
        /// </summary>
        private void ProcessNetworkPack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            if (this.serverCache.IsControlSystemActive(ccp.CsGuid))
            {
                MonitorExt.Enter(this.serverCache.ControlSystemsLock);
                try
                {
                    using (var systemSqlConnection = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        systemSqlConnection.Open();

                        try
                        {
                            NetworkConfiguration network = ccp.GetNetworkData(data);
                            SystemReader.UpdateControlSystemNetworkData(ccp.CsGuid, network);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323028095) + ccp.CsGuid.ToString() + StringTable.Get(-1323026750), ex);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this.serverCache.ControlSystemsLock);
                }
            }

            ccp.ResponseOk();
        }

        /// <summary>
        /// Decodes a data-points pack and runs RemoteDataWorker on it only when three checks pass:
        /// the system is active, the pack's GUID equals the connection's, and the pack names
        /// exactly one function-block GUID. A failed check is logged and the peer still gets
        /// ResponseOk. Because the worker runs inline, the answer goes out only after every remote
        /// export has finished.
        /// </summary>
        private void ProcessRemoteDataPack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            DataPack dataPack = ccp.GetDataPack(data);
            // The item limit is raised to the largest value before the items are consumed, as
            // ProcessStatisticPack also does.
            dataPack.DataItemsLimit = UInt32.MaxValue;

            if (!this.serverCache.IsControlSystemActive(ccp.CsGuid))
            {
                Log.Debug(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323028058) + ccp.CsGuid.ToString() + StringTable.Get(-1323026750));
            }
            else
            {
                // The Guid constructor throws on a malformed ControlSystemGuid. That exception
                // leaves this method before any response is set.
                if (ccp.CsGuid != new Guid(dataPack.ControlSystemGuid))
                {
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323028002) + ccp.CsGuid.ToString() + StringTable.Get(-1323027984) + dataPack.ControlSystemGuid);
                }
                else
                {
                    // ProcessRemoteData reads FBGuids[0] without checking the length, so exactly
                    // one GUID is required here.
                    if (dataPack.FBGuids.Length != 1)
                    {
                        Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323028002) + ccp.CsGuid.ToString() + StringTable.Get(-1323028455) + dataPack.FBGuids.Length.ToString());
                    }
                    else
                    {
                        var dataPackArgument = new PackArgument<DataPack>(dataPack, remoteAddress, ccp.CsGuid);
                        this.remoteDataCallback.Invoke(dataPackArgument);
                    }
                }
            }

            ccp.ResponseOk();
        }

        /// <summary>
        /// This wrapper keeps any exception from ProcessRemoteData inside the call: it is logged,
        /// and ProcessRemoteDataPack then still answers OK.
        /// </summary>
        private void RemoteDataWorker(object obj)
        {
            try
            {
                ProcessRemoteData((PackArgument<DataPack>)obj);
            }
            catch (Exception exception)
            {
                Log.Error(StringTable.Get(-1323028393), exception);
            }
        }

        /// <summary>
        /// Builds one RemoteDataScript per function-block address from the pack's items and sorts
        /// the scripts into four buckets by RemoteDataTypes. Each non-empty bucket is run in the
        /// order OleDb, ODBC, REST, web service. Each processor returns the table string that means
        /// no error, or another message. OleDb, ODBC and REST results are logged as soon as they
        /// differ from it. errorMessage then carries the last processor's result, or the not-found
        /// text, to the final check.
        /// </summary>
        private void ProcessRemoteData(PackArgument<DataPack> arg)
        {
            string errorMessage;
            Dictionary<ushort, RemoteDataScript> remoteDataScripts;

            DateTime start = DateTime.Now;

            if (PerformanceCounting)
            {
                remoteDataTimeCounter.NextValue();
                packsCounter.Increment();
                packsPerSecondCounter.Increment();
            }

            // This table string is the no-error marker. Every processor starts from it, and all
            // comparisons below test against it.
            errorMessage = StringTable.Get(-1323028374);
            var dataPack = arg.GetPack();
            // ProcessRemoteDataPack has already ensured exactly one block GUID, so every item in
            // the pack is attributed to this block.
            string fbGuidString = dataPack.FBGuids[0];
            Guid fbGuid = new Guid(fbGuidString);

            ControlSystemCache csCache = null;
            // The lock covers only the lookup. The exports below run under exportLock instead, so
            // a slow external target does not hold ControlSystemsLock.
            MonitorExt.Enter(this.serverCache.ControlSystemsLock);
            try
            {
                csCache = this.serverCache.GetActiveControlSystem(arg.GetCsGuid());
            }
            finally
            {
                Monitor.Exit(this.serverCache.ControlSystemsLock);
            }

            if (csCache != null)
            {
                remoteDataScripts = new Dictionary<ushort, RemoteDataScript>();
                // The count is read once before the loop, and the loop dequeues exactly that many
                // items.
                int count = dataPack.Count;
                for (int i = 0; i < count; i++)
                {
                    var dataItem = dataPack.Dequeue();
                    // Items are grouped by block address. For example, items at addresses 5, 5 and
                    // 7 give two scripts: address 5 with two items and address 7 with one. The
                    // configuration for each address is looked up from the first item seen there.
                    if (remoteDataScripts.ContainsKey(dataItem.FBAddress))
                    {
                        remoteDataScripts[dataItem.FBAddress].DataItems.Add(dataItem);
                    }
                    else
                    {
                        RemoteDataScript rds = CreateRemoteDataScript(fbGuid, csCache, dataItem);
                        rds.DataItems.Add(dataItem);
                        remoteDataScripts.Add(dataItem.FBAddress, rds);
                    }
                }

                // Only the item count of the first script is logged, not a total over all scripts.
                if (remoteDataScripts.Count > 0 && this.Trace)
                {
                    Log.Info(StringTable.Get(-1323028367) +
                             remoteDataScripts.Count.ToString() +
                             StringTable.Get(-1323028322) +
                             remoteDataScripts.First().Value.DataItems.Count.ToString());
                }

                var oleDbDataScripts = new Dictionary<ushort, RemoteDataScript>();
                var odbcDataScripts = new Dictionary<ushort, RemoteDataScript>();
                var webServiceDataScripts = new Dictionary<ushort, RemoteDataScript>();
                var restServiceDataScripts = new Dictionary<ushort, RemoteDataScript>();

                foreach (var remoteDataScript in remoteDataScripts)
                {
                    // Scripts whose type matches none of the four cases go into no bucket and are
                    // not run.
                    var type = (RemoteDataTypes)remoteDataScript.Value.Type;

                    switch (type)
                    {
                        case RemoteDataTypes.OleDb:
                            oleDbDataScripts.Add(remoteDataScript.Key, remoteDataScript.Value);
                            break;

                        case RemoteDataTypes.Odbc:
                            odbcDataScripts.Add(remoteDataScript.Key, remoteDataScript.Value);
                            break;

                        case RemoteDataTypes.WebService:
                            webServiceDataScripts.Add(remoteDataScript.Key, remoteDataScript.Value);
                            break;

                        case RemoteDataTypes.RestService:
                            restServiceDataScripts.Add(remoteDataScript.Key, remoteDataScript.Value);
                            break;
                    }
                }

                // OleDb

                if (oleDbDataScripts.Count > 0)
                {
                    errorMessage = ProcessOleDbScripts(oleDbDataScripts, arg.GetRemoteAddress(), arg.GetCsGuid(), fbGuid);
                    if (errorMessage != StringTable.Get(-1323028374))
                    {
                        Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323028308) +
                                  arg.GetCsGuid().ToString() + StringTable.Get(-1323028291) + errorMessage);
                    }
                }

                // ODBC

                if (odbcDataScripts.Count > 0)
                {
                    errorMessage = ProcessOdbcScripts(odbcDataScripts, arg.GetRemoteAddress(), arg.GetCsGuid(), fbGuid);
                    if (errorMessage != StringTable.Get(-1323028374))
                    {
                        Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323028308) +
                                  arg.GetCsGuid().ToString() + StringTable.Get(-1323028291) + errorMessage);
                    }
                }

                // RestService

                if (restServiceDataScripts.Count > 0)
                {
                    errorMessage = ProcessRestServiceScripts(restServiceDataScripts, arg.GetRemoteAddress(), arg.GetCsGuid(), fbGuid);
                    if (errorMessage != StringTable.Get(-1323028374))
                    {
                        Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323028308) +
                                  arg.GetCsGuid().ToString() + StringTable.Get(-1323028291) + errorMessage);
                    }
                }

                // WebService

                if (webServiceDataScripts.Count > 0)
                {
                    // The web-service result is not logged here; it only reaches the final check
                    // below.
                    errorMessage = ProcessWebServiceScripts(webServiceDataScripts, arg.GetRemoteAddress(), arg.GetCsGuid(), fbGuid);
                }
            }
            else
            {
                // The control system is no longer in the active cache, so none of the items is
                // processed and only this message is logged.
                errorMessage = String.Concat(StringTable.Get(-1323028283), fbGuid.ToString(), StringTable.Get(-1323028260));
            }

            if (errorMessage != StringTable.Get(-1323028374))
            {
                Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323028308) +
                          arg.GetCsGuid().ToString() + StringTable.Get(-1323028291) + errorMessage);
            }

            // The elapsed ticks since start feed the remote-data average, and the base counter
            // counts one more pack.
            if (PerformanceCounting)
            {
                remoteDataTimeCounter.IncrementBy(DateTime.Now.Ticks - start.Ticks);
                remoteDataTimeBaseCounter.Increment();
                remoteDataTimeCounter.NextValue();
            }
        }

        /// <summary>
        /// Runs OleDb scripts grouped by decrypted connection string, so scripts that share a
        /// target use one OleDbConnection. For each group it opens a system SQL connection and the
        /// OleDb connection and holds exportLock across all scripts of the group. Each script is
        /// either executed as a command or read back into live data, and then its remote-data
        /// timestamp is stored. Per-script failures are only logged. The result changes from the
        /// marker only when a group's connection was not open after its scripts ran.
        /// </summary>
        private string ProcessOleDbScripts(Dictionary<ushort, RemoteDataScript> remoteDataScripts, string remoteAddress, Guid csGuid, Guid fbGuid)
        {
            string lastError = StringTable.Get(-1323028374);

            SerializeMfc serializer = new SerializeMfc(true);
            serializer.SERVERMODE = true;

            // Grouping uses the decrypted connection string. Scripts whose configuration had none
            // fall into an empty-key group, which is skipped below.
            var groupData = remoteDataScripts.GroupBy(x => x.Value.ConnectionString, x => x.Value).Select(y => new
            {
                connectionString = y.Key,
                dataScripts = y.ToList()
            });

            // One timestamp is taken for the whole call, so every block address updated in this
            // run gets the same remote-data time.
            DateTime timestamp = DateTime.Now;

            foreach (var group in groupData)
            {
                if (String.IsNullOrEmpty(group.connectionString))
                {
                    continue;
                }

                try
                {
                    if (this.Trace)
                    {
                        Log.Info(StringTable.Get(-1323028235) + group.connectionString);
                    }

                    using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        // The SQL connection is opened before exportLock is taken. Its failure is
                        // caught by the outer catch and logged with the connection string, and
                        // lastError is left unchanged.
                        conn.Open();

                        using (var conn2 = new OleDbConnection(group.connectionString))
                        {
                            // The lock is taken before the OleDb Open, so opening the external
                            // connection also counts as part of the export.
                            MonitorExt.Enter(this.exportLock);
                            try
                            {
                                try
                                {
                                    conn2.Open();

                                    foreach (RemoteDataScript item in group.dataScripts)
                                    {
                                        if (!String.IsNullOrEmpty(item.Script))
                                        {
                                            if (this.Trace)
                                            {
                                                Log.Info(StringTable.Get(-1323024620) + item.Script);
                                            }

                                            try
                                            {
                                                // The script is prepared with a server-mode
                                                // serializer before item.Script is used to build a
                                                // command.
                                                item.PrepareScript(serializer);
                                                if (this.Trace)
                                                {
                                                    Log.Info(StringTable.Get(-1323024585) + item.DataItems.Count.ToString());
                                                }

                                                // Only the first item's Property is examined, and it
                                                // picks the mode for every item at that address.
                                                // RemoteServiceQueryUri runs the script as a
                                                // non-query command. RemoteServiceQuerySchema reads
                                                // rows back. Any other property runs nothing, but
                                                // the timestamp below is still stored.
                                                if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQueryUri)
                                                {
                                                    using (OleDbCommand command1 = new OleDbCommand(item.Script, conn2))
                                                    {
                                                        command1.ExecuteNonQuery();
                                                    }
                                                }
                                                else if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQuerySchema)
                                                {
                                                    using (OleDbCommand command1 = new OleDbCommand(item.Script, conn2))
                                                    using (OleDbDataReader reader1 = command1.ExecuteReader())
                                                    {
                                                        // Rows are matched to items by position after
                                                        // sorting by ConnectorID. For example, connectors 3,
                                                        // 1 and 2 with a reader returning 5 rows: rows 0 to
                                                        // 2 update connectors 1, 2 and 3, and rows 3 and 4
                                                        // are dropped by the break.
                                                        List<DataItem> dataItems = item.DataItems.OrderBy(x => x.ConnectorID).ToList();
                                                        int i = 0;
                                                        while (reader1.Read())
                                                        {
                                                            if (i >= dataItems.Count)
                                                            {
                                                                break;
                                                            }

                                                            double? value = null;
                                                            // Only column 0 is read. DBNull becomes a null
                                                            // value. A column that GetDouble cannot read throws,
                                                            // and the per-script catch logs the script text.
                                                            if (!reader1.IsDBNull(0))
                                                            {
                                                                value = reader1.GetDouble(0);
                                                            }

                                                            SystemReader.UpdateLiveDataToSend(conn, csGuid, fbGuid,
                                                                            (short)item.FBAddress,
                                                                            dataItems[i].ConnectorID,
                                                                            -1,
                                                                            0,  //Dynamic
                                                                            -1,
                                                                            value);

                                                            i++;
                                                        }
                                                    }
                                                }

                                                // This runs for every non-empty script that did not
                                                // throw, whatever its mode.
                                                SystemReader.UpdateRemoteData(conn, csGuid, fbGuid,
                                                                   (short)item.FBAddress,
                                                                   timestamp);
                                            }
                                            catch (Exception)
                                            {
                                                // The exception object is not passed to the log.
                                                // Only the remote address, the GUIDs and the script
                                                // text are recorded.
                                                Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024532) + item.Script);
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc1)
                                {
                                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323026750), exc1);
                                }
                            }
                            finally
                            {
                                Monitor.Exit(this.exportLock);

                                // This check runs in the finally block after the lock is released.
                                // If Open failed, the state is not Open and lastError takes the
                                // connection error text. Later groups still run but never reset it
                                // to the marker.
                                if (conn2.State != ConnectionState.Open)
                                {
                                    lastError = StringTable.Get(-1323024510);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached when the SQL connection or the OleDb connection cannot be created or
                    // opened outside the inner try, for example because of a malformed connection
                    // string. Only this group is lost.
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) +
                              csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024487) +
                              group.connectionString);
                }
            }

            return lastError;
        }

        /// <summary>
        /// This runs the same flow as ProcessOleDbScripts over OdbcConnection, OdbcCommand and
        /// OdbcDataReader. Groups are formed by connection string, exportLock is held per group,
        /// rows are matched by sorted ConnectorID, and one shared timestamp is used. The return
        /// value is the connection error text if any group's connection was not open at the end.
        /// </summary>
        private string ProcessOdbcScripts(Dictionary<ushort, RemoteDataScript> remoteDataScripts, string remoteAddress, Guid csGuid, Guid fbGuid)
        {
            string lastError = StringTable.Get(-1323028374);

            SerializeMfc serializer = new SerializeMfc(true);
            serializer.SERVERMODE = true;

            var groupData = remoteDataScripts.GroupBy(x => x.Value.ConnectionString, x => x.Value).Select(y => new
            {
                connectionString = y.Key,
                dataScripts = y.ToList()
            });

            DateTime timestamp = DateTime.Now;

            foreach (var group in groupData)
            {
                if (String.IsNullOrEmpty(group.connectionString))
                {
                    continue;
                }

                try
                {
                    if (this.Trace)
                    {
                        Log.Info(StringTable.Get(-1323028235) + group.connectionString);
                    }

                    using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        conn.Open();

                        using (var conn2 = new OdbcConnection(group.connectionString))
                        {
                            MonitorExt.Enter(this.exportLock);
                            try
                            {
                                try
                                {
                                    conn2.Open();

                                    foreach (RemoteDataScript item in group.dataScripts)
                                    {
                                        if (!String.IsNullOrEmpty(item.Script))
                                        {
                                            if (this.Trace)
                                            {
                                                Log.Info(StringTable.Get(-1323024620) + item.Script);
                                            }

                                            try
                                            {
                                                item.PrepareScript(serializer);
                                                if (this.Trace)
                                                {
                                                    Log.Info(StringTable.Get(-1323024585) + item.DataItems.Count.ToString());
                                                }

                                                // As in the OleDb path, only the first item's
                                                // Property chooses between executing the command and
                                                // reading rows back.
                                                if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQueryUri)
                                                {
                                                    using (OdbcCommand command1 = new OdbcCommand(item.Script, conn2))
                                                    {
                                                        command1.ExecuteNonQuery();
                                                    }
                                                }
                                                else if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQuerySchema)
                                                {
                                                    using (OdbcCommand command1 = new OdbcCommand(item.Script, conn2))
                                                    using (OdbcDataReader reader1 = command1.ExecuteReader())
                                                    {
                                                        // Row i goes to the item with the i-th smallest
                                                        // ConnectorID. Rows beyond the item count are
                                                        // ignored.
                                                        List<DataItem> dataItems = item.DataItems.OrderBy(x => x.ConnectorID).ToList();
                                                        int i = 0;
                                                        while (reader1.Read())
                                                        {
                                                            if (i >= dataItems.Count)
                                                            {
                                                                break;
                                                            }

                                                            double? value = null;
                                                            if (!reader1.IsDBNull(0))
                                                            {
                                                                value = reader1.GetDouble(0);
                                                            }

                                                            SystemReader.UpdateLiveDataToSend(conn, csGuid, fbGuid,
                                                                            (short)item.FBAddress,
                                                                            dataItems[i].ConnectorID,
                                                                            -1,
                                                                            0,  //Dynamic
                                                                            -1,
                                                                            value);

                                                            i++;
                                                        }
                                                    }
                                                }

                                                // The remote-data timestamp is stored even when the
                                                // first item has neither query property.
                                                SystemReader.UpdateRemoteData(conn, csGuid, fbGuid,
                                                                (short)item.FBAddress,
                                                                timestamp);
                                            }
                                            catch (Exception)
                                            {
                                                Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024532) + item.Script);
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc1)
                                {
                                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323026750), exc1);
                                }
                            }
                            finally
                            {
                                Monitor.Exit(this.exportLock);

                                // This check runs after the lock is released. A failed ODBC Open
                                // sets the connection error text, which stays set for the rest of
                                // the call.
                                if (conn2.State != ConnectionState.Open)
                                {
                                    lastError = StringTable.Get(-1323024510);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) +
                              csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024487) +
                              group.connectionString);
                }
            }

            return lastError;
        }

        /// <summary>
        /// Runs web-service scripts grouped by the path of their ServiceUri. In URI mode the
        /// service is invoked and then PosInvoke is called. In schema mode the service's result XML
        /// is first written to live data through UpdateLiveDataFromXml. lastError is never
        /// reassigned, so this method always returns the marker and failures show up only in the
        /// log.
        /// </summary>
        private string ProcessWebServiceScripts(Dictionary<ushort, RemoteDataScript> remoteDataScripts, string remoteAddress, Guid csGuid, Guid fbGuid)
        {
            string lastError = StringTable.Get(-1323028374);

            SerializeMfc serializer;
            serializer = new SerializeMfc(true);
            serializer.SERVERMODE = true;

            // GroupBy reads ServiceUri.AbsolutePath for every script, so each script in this
            // bucket needs a ServiceUri. A null one throws here, outside the per-group try, and
            // the exception reaches RemoteDataWorker.
            var groupData = remoteDataScripts.GroupBy(x => x.Value.ServiceUri.AbsolutePath, x => x.Value).Select(y => new
            {
                serviceName = y.Key,
                dataScripts = y.ToList()
            });

            DateTime timestamp = DateTime.Now;

            foreach (var group in groupData)
            {
                if (String.IsNullOrEmpty(group.serviceName))
                {
                    continue;
                }

                try
                {
                    if (this.Trace)
                    {
                        Log.Info(StringTable.Get(-1323028235) + group.serviceName);
                    }

                    using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        conn.Open();

                        MonitorExt.Enter(this.exportLock);
                        try
                        {
                            try
                            {
                                foreach (RemoteDataScript item in group.dataScripts)
                                {
                                    try
                                    {
                                        // The query URI comes from the query arguments under the
                                        // same table key that CreateService skips when it adds
                                        // parameters.
                                        string queryUri = item.QueryArgs[StringTable.Get(-1323024443)];

                                        // A blank query URI is logged with the connection string.
                                        // Neither mode runs, but the remote-data timestamp below
                                        // is still stored.
                                        if (string.IsNullOrWhiteSpace(queryUri))
                                        {
                                            Log.Error(StringTable.Get(-1323024428) + item.ConnectionString);
                                        }
                                        else if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQueryUri)
                                        {
                                            // Only URI mode prepares the connection string. Schema
                                            // mode invokes the service with the script as it
                                            // stands.
                                            item.PrepareConnectionString(serializer);
                                            if (this.Trace)
                                            {
                                                Log.Info(StringTable.Get(-1323024866) + item.DataItems.Count.ToString());
                                            }

                                            CreateService(item, queryUri).PosInvoke();
                                        }
                                        else if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQuerySchema)
                                        {
                                            // CreateService has already invoked the service, so
                                            // ResultXML is available here. PosInvoke runs only
                                            // after the live values are stored.
                                            DynamicWebService webService = CreateService(item, queryUri);

                                            UpdateLiveDataFromXml(csGuid, fbGuid, conn, webService.ResultXML, item);

                                            webService.PosInvoke();
                                        }

                                        SystemReader.UpdateRemoteData(conn, csGuid, fbGuid,
                                                            (short)item.FBAddress,
                                                            timestamp);
                                    }
                                    catch (Exception)
                                    {
                                        Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024532) + item.Script);
                                    }
                                }
                            }
                            catch (Exception exc1)
                            {
                                Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323026750), exc1);
                            }
                        }
                        finally
                        {
                            Monitor.Exit(this.exportLock);
                        }
                    }
                }
                catch (Exception)
                {
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) +
                              csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024487) +
                              group.serviceName);
                }
            }

            return lastError;
        }

        /// <summary>
        /// Builds a DynamicWebService for the script's service path and calls PreInvoke. Every
        /// query argument except the query-URI key is added as a parameter, and then the service is
        /// invoked with queryUri. Both callers in this class call PosInvoke on the returned service
        /// afterwards.
        /// </summary>
        private DynamicWebService CreateService(RemoteDataScript item, string queryUri)
        {
            DynamicWebService service = new DynamicWebService(item.ServiceUri.AbsolutePath);
            service.PreInvoke();

            foreach (string key in item.QueryArgs.AllKeys)
            {
                if (key == StringTable.Get(-1323024443))
                {
                    continue;
                }

                service.AddParameter(key, item.QueryArgs[key]);
            }

            service.Invoke(queryUri);

            if (this.Trace)
            {
                Log.Info(StringTable.Get(-1323024829) + service.ResultString);
            }

            return service;
        }

        /// <summary>
        /// The script lists entries separated by ';'. Each entry has the form index:xpath, where
        /// index is a position in the items sorted by ConnectorID. For example, '0:/r/a;1:/r/b'
        /// with items at connectors 4 and 9 sets connector 4 from /r/a and connector 9 from /r/b.
        /// Every entry is handled on its own; a bad entry is logged and the rest still run.
        /// </summary>
        private void UpdateLiveDataFromXml(Guid csGuid, Guid fbGuid, SqlConnection conn, XDocument doc, RemoteDataScript item)
        {
            if (String.IsNullOrEmpty(item.Script))
            {
                return;
            }

            if (this.Trace)
            {
                Log.Info(StringTable.Get(-1323024620) + item.Script);
            }

            if (this.Trace)
            {
                Log.Info(StringTable.Get(-1323024585) + item.DataItems.Count.ToString());
            }

            int i;
            int indexer;
            object obj;
            int index;
            string[] splitted;
            List<DataItem> dataItems;

            splitted = item.Script.Split(';');
            for (i = 0; i < splitted.Length; i++)
            {
                indexer = splitted[i].IndexOf(':');
                // The colon must be at position 1 or 2, so the index has one or two characters,
                // and at least two characters must follow it. '0:/a' passes (colon at 1, 1+2 < 4),
                // while '0:a' fails (3 < 3 is false) and '123:/a' fails because the colon is at 3.
                if (indexer > 0 && indexer < 3 && indexer + 2 < splitted[i].Length)
                {
                    string strValue = splitted[i].Substring(0, indexer);
                    string xPathValue = splitted[i].Substring(indexer + 1);

                    index = 0;
                    if (Int32.TryParse(strValue, out index))
                    {
                        // The sorted item list is rebuilt for every entry, so the entry order in
                        // the script does not matter.
                        dataItems = item.DataItems.OrderBy(x => x.ConnectorID).ToList();
                        if (index < dataItems.Count)
                        {
                            // XPathEvaluate returns a bool, double or string for scalar
                            // expressions and an enumerable for node sets. A node set prints as
                            // its type name, which does not parse as a number, so such an entry
                            // ends in the error branch.
                            obj = doc.XPathEvaluate(xPathValue);
                            if (this.Trace)
                            {
                                Log.Info(StringTable.Get(-1323024797) + obj.ToString());
                            }

                            double value;
                            // Parsing uses the invariant culture with NumberStyles.Any. '1,234.5'
                            // therefore reads as 1234.5 and '1e3' as 1000, whatever the server's
                            // regional settings are.
                            if (obj != null && double.TryParse(obj.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                            {
                                SystemReader.UpdateLiveDataToSend(conn, csGuid, fbGuid,
                                                (short)item.FBAddress,
                                                dataItems[index].ConnectorID,
                                                -1,
                                                0,  //Dynamic
                                                -1,
                                                value);
                            }
                            else
                            {
                                Log.Error(StringTable.Get(-1323024767) +
                                          obj.ToString() +
                                          StringTable.Get(-1323024731) +
                                          splitted[i]);
                            }
                        }
                        else
                        {
                            Log.Error(StringTable.Get(-1323024728) +
                                      splitted[i]);
                        }
                    }
                    else
                    {
                        Log.Error(StringTable.Get(-1323024693) +
                                  splitted[i]);
                    }
                }
                else
                {
                    Log.Error(StringTable.Get(-1323024657) +
                              splitted[i]);
                }
            }
        }

        /// <summary>
        /// Runs REST scripts grouped by decrypted connection string, which serves as the client's
        /// base URL, with exportLock held per group. URI mode sends a PUT without a resource.
        /// Schema mode sends a GET for a table-string resource and passes the response body, parsed
        /// as XML, to UpdateLiveDataFromXml when a script exists. lastError is never reassigned, so
        /// the marker is always returned.
        /// </summary>
        private string ProcessRestServiceScripts(Dictionary<ushort, RemoteDataScript> remoteDataScripts, string remoteAddress, Guid csGuid, Guid fbGuid)
        {
            string lastError = StringTable.Get(-1323028374);

            SerializeMfc serializer = new SerializeMfc(true);
            serializer.SERVERMODE = true;

            var groupData = remoteDataScripts.GroupBy(x => x.Value.ConnectionString, x => x.Value).Select(y => new
            {
                connectionString = y.Key,
                dataScripts = y.ToList()
            });

            DateTime timestamp = DateTime.Now;

            foreach (var group in groupData)
            {
                if (String.IsNullOrEmpty(group.connectionString))
                {
                    continue;
                }

                try
                {
                    if (this.Trace)
                    {
                        Log.Info(StringTable.Get(-1323028235) + group.connectionString);
                    }

                    using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        conn.Open();

                        MonitorExt.Enter(this.exportLock);
                        try
                        {
                            try
                            {
                                foreach (RemoteDataScript item in group.dataScripts)
                                {
                                    try
                                    {
                                        // As in the other processors, the first item's Property
                                        // alone picks the mode for every item at this address.
                                        if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQueryUri)
                                        {
                                            // The connection string is prepared before it is used
                                            // as the base URL, and only in URI mode.
                                            item.PrepareConnectionString(serializer);
                                            if (this.Trace)
                                            {
                                                Log.Info(StringTable.Get(-1323024866) + item.DataItems.Count.ToString());
                                            }

                                            //Create a REST client.
                                            var client = new RestSharp.RestClient(item.ConnectionString);

                                            //Create a REST request.
                                            var request = new RestSharp.RestRequest(RestSharp.Method.PUT);

                                            //Get response from the REST service.
                                            var response = client.Execute(request);

                                            // RestSharp's Execute reports HTTP and transport
                                            // failures on the response instead of throwing, so a
                                            // failed PUT only shows up in the traced content.
                                            if (this.Trace)
                                            {
                                                Log.Info(StringTable.Get(-1323024829) + response.Content);
                                            }
                                        }
                                        else if (item.DataItems[0].Property == ConfigProperties.RemoteServiceQuerySchema)
                                        {
                                            //Create a REST client.
                                            var client = new RestSharp.RestClient(item.ConnectionString);

                                            //Create a REST request.
                                            var request = new RestSharp.RestRequest(StringTable.Get(-1323025145), RestSharp.Method.GET);

                                            //Get response from the REST service.
                                            var response = client.Execute(request);

                                            if (this.Trace)
                                            {
                                                Log.Info(StringTable.Get(-1323024829) + response.Content);
                                            }

                                            if (!String.IsNullOrEmpty(item.Script))
                                            {
                                                if (this.Trace)
                                                {
                                                    Log.Info(StringTable.Get(-1323024620) + item.Script);
                                                }

                                                if (this.Trace)
                                                {
                                                    Log.Info(StringTable.Get(-1323024585) + item.DataItems.Count.ToString());
                                                }

                                                // XDocument.Parse throws on empty or non-XML
                                                // content, which is what a failed GET returns. The
                                                // per-script catch logs the error, and the
                                                // remote-data timestamp for this address is then not
                                                // stored.
                                                var doc = XDocument.Parse(response.Content);

                                                UpdateLiveDataFromXml(csGuid, fbGuid, conn, doc, item);
                                            }
                                        }

                                        // This is reached for both modes after a successful
                                        // request, and also when the first item has neither
                                        // property.
                                        SystemReader.UpdateRemoteData(conn, csGuid, fbGuid,
                                                            (short)item.FBAddress,
                                                            timestamp);
                                    }
                                    catch (Exception)
                                    {
                                        Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024532) + item.Script);
                                    }
                                }
                            }
                            catch (Exception exc1)
                            {
                                Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) + csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323026750), exc1);
                            }
                        }
                        finally
                        {
                            Monitor.Exit(this.exportLock);
                        }
                    }
                }
                catch (Exception)
                {
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024554) +
                              csGuid.ToString() + StringTable.Get(-1323027175) + fbGuid.ToString() + StringTable.Get(-1323024487) +
                              group.connectionString);
                }
            }

            return lastError;
        }

        /// <summary>
        /// Builds a script for one block address from the first configuration whose connection id
        /// (converted from signed to unsigned) and block address match the item. When nothing
        /// matches, only FBAddress is set, and connection string, script and type stay at their
        /// defaults.
        /// </summary>
        private static RemoteDataScript CreateRemoteDataScript(Guid fbGuid, ControlSystemCache csCache, DataItem dataItem)
        {
            RemoteDataScript remoteDataScript = new RemoteDataScript();
            remoteDataScript.FBAddress = dataItem.FBAddress;

            RemoteDataConfig remoteDataConfig = csCache.RemoteDataConfigurations
                                         .FirstOrDefault(x => x.ConnectionID == dataItem.ConnectionID.FromSignedToUnsigned() &&
                                                              x.FBAddress == dataItem.FBAddress);
            if (remoteDataConfig != null)
            {
                if (!String.IsNullOrEmpty(remoteDataConfig.ConnectionString))
                {
                    // The stored connection string is decrypted here. All later grouping and
                    // connecting uses the decrypted text.
                    remoteDataScript.ConnectionString = Lorralor.Core.Encryption.Encrypt.DecryptSilverlight(remoteDataConfig.ConnectionString);
                }

                remoteDataScript.Script = remoteDataConfig.Script;
                remoteDataScript.Type = remoteDataConfig.Type;
            }

            return remoteDataScript;
        }

        /// <summary>
        /// Answers a control system's config pack. An inactive system is registered as unknown on
        /// first contact, or sent a DeleteSchema item once flagged for deletion, and the reply type
        /// is SchemaNotFound. For an active system the IP, expire date and online tracking are
        /// refreshed. Then either one pending task builds the pack, or routine changes do: live
        /// data, statistic config, visualization and online flags, and net port config. The pack is
        /// serialized in the format for the system's schema version and returned as ConfigData.
        /// </summary>
        private void ProcessConfigPack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            ControlSystemCache csCache;

            DateTime checkUpdateStart;
            DateTime start = DateTime.Now;
            ConfigPack cp = ccp.GetConfigPack(data);

            // Inactive systems are answered with SchemaNotFound and an empty payload unless the
            // delete branch fills outData.
            MessageType messageType = MessageType.SchemaNotFound;
            byte[] outData = new byte[0];

            if (!this.serverCache.IsControlSystemActive(ccp.CsGuid))
            {
                ccp.IsActive = false;
                // On first contact the system is logged and inserted as unknown under the name
                // found for its GUID, and the reply carries an empty payload.
                if (!SystemReader.ExistsUnknownSystem(ccp.CsGuid))
                {
                    Log.Debug(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025133) + ccp.CsGuid.ToString() + StringTable.Get(-1323026750));

                    string controlSystemName = SystemReader.GetControlSystemsName(ccp.CsGuid);
                    SystemReader.InsertUnknownSystem(ccp.CsGuid, remoteAddress, controlSystemName);
                    ccp.SetResponse(messageType, outData);
                }
                else if (SystemReader.GetUnknownSystemDelete(ccp.CsGuid))
                {
                    try
                    {
                        var serializer = new SerializeMfc(true);
                        var confPack = new ConfigPack();
                        // Each item here and in the active branch is stamped with the current time
                        // plus one second, in ticks.
                        confPack.Enqueue(new ConfigItem(0x00, ConfigProperties.DeleteSchema, serializer.SerializeUint(0xFFFFFFFF), ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);

                        using (var stream = new MemoryTributary())
                        {
                            confPack.Serialize(ccp.Serializer, stream);
                            outData = stream.ToArray();
                            confPack.Clear();
                        }

                        SystemReader.DeleteUnknownSystem(ccp.CsGuid);
                    }
                    catch (Exception)
                    {
                    }

                    ccp.SetResponse(messageType, outData);
                }
                else
                {
                    ccp.SetResponse(messageType, outData);
                }
            }
            else
            {
                // From here on the reply type is ConfigData, even when the payload ends up empty
                // because of an exception below.
                ccp.IsActive = true;
                messageType = MessageType.ConfigData;
                byte systemStatistikMode = 0;
                csCache = null;

                DateTime? controleSystemOnlineDate = null;
                short? visualizationTimeout = null;
                using (var conn = new SqlConnection(DataConnection.SystemSqlConnection))
                {
                    try
                    {
                        // An Open failure is not caught in this method. It propagates to the
                        // caller of ProcessType after the finally block has logged the closed
                        // connection.
                        conn.Open();

                        csCache = this.serverCache.GetActiveControlSystem(ccp.CsGuid);

                        if (csCache == null || csCache.ControlSystem == null)
                        {
                            csCache = null;
                        }
                        else
                        {
                            // Besides the online date, this call returns the system's statistic
                            // mode, which later decides the ControlSystemIsOnline flag.
                            controleSystemOnlineDate = SystemReader.GetControlSystemsOnlineDate(csCache.ControlSystem.ControlSystemID, csCache.ControlSystem.StatisticMode, out systemStatistikMode);
                            visualizationTimeout = csCache.ControlSystem.VisualizationTimeout;

                            // The IP is written to the database and to the cached entry only when
                            // it changed, so repeated packs from the same address cost no write.
                            if (csCache.ControlSystem.LastConnectedIP != remoteAddress)
                            {
                                SystemReader.UpdateControlSystemIP(conn, ccp.CsGuid, remoteAddress);
                                csCache.ControlSystem.LastConnectedIP = remoteAddress;
                            }

                            DateTime? expireDate = csCache.ControlSystem.ExpireDate;
                            if (expireDate.HasValue)
                            {
                                checkUpdateStart = csCache.ControlSystem.ExpireDate.Value.Date;

                                // An expire date at the maximum date is replaced with today plus
                                // expireDateMonths months plus one day. With 3, the new date is
                                // three months and a day from today. The cached entry keeps its
                                // old value, and other dates are left unchanged.
                                if (checkUpdateStart.Equals(DateTime.MaxValue.Date))
                                {
                                    SystemReader.UpdateControlSystemExpireDate(ccp.CsGuid, DateTime.Today.AddMonths(expireDateMonths).AddDays(1));
                                }
                            }

                            // The GUID string from the pack is used as the key, and
                            // CheckOnlineTimer later parses it with new Guid.
                            this.CheckControlSystemOnline(cp.ControlSystemGuid, csCache.ControlSystem.Name, remoteAddress);
                        }

                        if (csCache != null)
                        {
                            try
                            {
                                // exitFinally stays true unless a task builds its own configPack,
                                // in which case the routine change set below is skipped. A task
                                // that fails its checks, such as firmware too old, leaves it true,
                                // so that round still sends routine changes.
                                bool exitFinally = true;
                                ConfigPack configPack = null;

                                ControlSystemTask controlSystemTask = SystemReader.GetControlSystemTask(csCache.ControlSystem.ControlSystemID);
                                // With no pending task, a status still at Exporting or Firmware is
                                // set to Currently in both the database and the cache.
                                if (controlSystemTask == null)
                                {
                                    if (csCache.ControlSystem.ExportStatus == (byte)ExportStatus.Exporting || csCache.ControlSystem.ExportStatus == (byte)ExportStatus.Firmware)
                                    {
                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Currently);
                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Currently;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Each case sets a status and fills configPack. Any
                                        // exception marks the system Updatefailed in database and
                                        // cache and is rethrown. The outer catch then logs it, and
                                        // an empty ConfigData reply is sent.
                                        switch (controlSystemTask.Task)
                                        {
                                            case 4: // start firmware
                                                // Case 4 sends a single Value item carrying the
                                                // serialized byte 1. The status is not changed.
                                                try
                                                {
                                                    SerializeMfc serializer = new SerializeMfc(true);
                                                    exitFinally = false;
                                                    configPack = new ConfigPack();
                                                    configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.Value, serializer.SerializeByte(1), ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                }
                                                catch
                                                {
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    throw;
                                                }
                                                break;

                                            case 0: // full schema export
                                                try
                                                {
                                                    // Case 0 refuses the export when IsFirmwareTooOld is
                                                    // true. The status becomes Updatefailed and routine
                                                    // changes are sent instead.
                                                    if (IsFirmwareTooOld(csCache))
                                                    {
                                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    }
                                                    else
                                                    {
                                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Exporting);
                                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Exporting;

                                                        ControlSystemData exportData = SystemReader.GetControlSystemDataByKey(csCache.ControlSystem.ControlSystemID);

                                                        byte[] MFSchema = exportData.SchemaMf;
                                                        // When no MF schema is stored, one is generated from
                                                        // the zipped RSS schema, so a system without an MF
                                                        // schema still receives one.
                                                        if (MFSchema == null || MFSchema.Length == 0)
                                                        {
                                                            Lorralor.Assemble.ViewModel.Connect.SchemaRss toConvert = new Lorralor.Assemble.ViewModel.Connect.SchemaRss();

                                                            toConvert.CreateFromArrayZipped(exportData.SchemaRss);
                                                            MFSchema = toConvert.ToMFSystemArray();
                                                        }

                                                        exitFinally = false;
                                                        configPack = new ConfigPack();

                                                        // A task that refers to a firmware file adds an
                                                        // empty FirmwareSchema item first. It is followed by
                                                        // Schema, SchemaRss and SchemaMf, in that order.
                                                        if (controlSystemTask.FileID.HasValue)
                                                        {
                                                            configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.FirmwareSchema, new byte[0], ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                        }

                                                        configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.Schema, exportData.Schema, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                        configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.SchemaRss, exportData.SchemaRss, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                        configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.SchemaMf, MFSchema, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                    }
                                                }
                                                catch
                                                {
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    throw;
                                                }
                                                break;

                                            case 3: // schema update
                                                try
                                                {
                                                    // Case 3 applies the same firmware check as the full
                                                    // export but sends only the Schema item.
                                                    if (IsFirmwareTooOld(csCache))
                                                    {
                                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    }
                                                    else
                                                    {
                                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Exporting);
                                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Exporting;

                                                        ControlSystemData exportData = SystemReader.GetControlSystemDataByKey(csCache.ControlSystem.ControlSystemID);

                                                        exitFinally = false;
                                                        configPack = new ConfigPack();
                                                        configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.Schema, exportData.Schema, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                    }
                                                }
                                                catch
                                                {
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    throw;
                                                }
                                                break;

                                            case 1: // update firmware
                                                try
                                                {
                                                    // Case 1 sets the Firmware status before the
                                                    // UpdateFirmware item is queued. The no-task branch
                                                    // above later resets that status to Currently.
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Firmware);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Firmware;

                                                    exitFinally = false;
                                                    configPack = new ConfigPack();
                                                    configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.UpdateFirmware, new byte[] { 0x01 }, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                }
                                                catch
                                                {
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    throw;
                                                }
                                                break;

                                            case 2: // update firmware file
                                                try
                                                {
                                                    bool checkUpdate = true;

                                                    string controlSystemFirmwareVersion = SystemReader.GetControlSystemLastConnectedMFVersionByKey(csCache.ControlSystem.ControlSystemID);

                                                    // Reads one character of the stored firmware version
                                                    // after the separator string and converts it to an
                                                    // integer; a value above 3 allows the upload. An
                                                    // empty version leaves checkUpdate true. A missing
                                                    // separator makes IndexOf return -1 and Substring
                                                    // throw, and a non-digit makes Convert throw; both
                                                    // end in Updatefailed.
                                                    if (!String.IsNullOrEmpty(controlSystemFirmwareVersion) &&
                                                        Convert.ToInt32(controlSystemFirmwareVersion.Substring(controlSystemFirmwareVersion.IndexOf(StringTable.Get(-1323028291))).Trim().Substring(0, 1)) > 3)
                                                    {
                                                        checkUpdate = false;
                                                    }

                                                    // The upload also needs a FileID. Without one, or
                                                    // when the version check fails, the status becomes
                                                    // Updatefailed and routine changes are sent.
                                                    if (checkUpdate || controlSystemTask.FileID == null)
                                                    {
                                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    }
                                                    else
                                                    {
                                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Exporting);
                                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Exporting;

                                                        // The whole firmware file is sent as one
                                                        // FirmwareMfHeader item. A missing or empty file
                                                        // marks the task Updatefailed.
                                                        byte[] file = SystemReader.GetFirmwareById(controlSystemTask.FileID.Value);
                                                        if (file == null || file.Length == 0)
                                                        {
                                                            SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                            csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                        }
                                                        else
                                                        {
                                                            Log.Info(StringTable.Get(-1323025060) +
                                                                     csCache.ControlSystem.Name +
                                                                     StringTable.Get(-1323025030) + file.Length.ToString() + StringTable.Get(-1323026750));

                                                            exitFinally = false;
                                                            configPack = new ConfigPack();
                                                            configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.FirmwareMfHeader, file, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    throw;
                                                }
                                                break;

                                            case 5: // online service address
                                                try
                                                {
                                                    // Case 5 sets the status to Updated before building
                                                    // the pack and sends this server's host name as the
                                                    // online service URI.
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updated);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updated;

                                                    exitFinally = false;
                                                    configPack = new ConfigPack();

                                                    SerializeMfc serializer;
                                                    serializer = new SerializeMfc(true);
                                                    configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.OnlineServiceUri, serializer.SerializeString(this.serverHostname), ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                }
                                                catch
                                                {
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    throw;
                                                }
                                                break;

                                            case 6: // location
                                                try
                                                {
                                                    // Case 6 needs acceptable firmware and a server
                                                    // contact record. Longitude and latitude are each
                                                    // added only when present. If both are null, an
                                                    // empty pack is still sent, because exitFinally is
                                                    // already false.
                                                    if (IsFirmwareTooOld(csCache) || csCache.ControlSystem.ContactDataIDServer == null)
                                                    {
                                                        SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                        csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    }
                                                    else
                                                    {
                                                        SerializeMfc serializer;
                                                        serializer = new SerializeMfc(true);

                                                        ContactData contactData = SystemReader.GetContactDataByKey(csCache.ControlSystem.ContactDataIDServer.Value);

                                                        exitFinally = false;
                                                        configPack = new ConfigPack();

                                                        if (contactData.Longitude != null)
                                                        {
                                                            configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.ContactDataLocationLongitude, serializer.SerializeDouble(contactData.Longitude.Value), ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                        }

                                                        if (contactData.Latitude != null)
                                                        {
                                                            configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.ContactDataLocationLatitude, serializer.SerializeDouble(contactData.Latitude.Value), ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                    SystemReader.UpdateControlSystemStatus(csCache.ControlSystem.ControlSystemID, ExportStatus.Updatefailed);
                                                    csCache.ControlSystem.ExportStatus = (byte)ExportStatus.Updatefailed;
                                                    throw;
                                                }
                                                break;
                                        }
                                    }
                                    finally
                                    {
                                        // delete no matter tasks succeded or not
                                        SystemReader.DeleteControlSystemTask(conn, csCache.ControlSystem);
                                    }
                                }

                                if (exitFinally)
                                {
                                    // Changed live data starts the pack. Without changes the pack
                                    // starts empty, and the items below are appended to it.
                                    List<LiveData> changes = SystemReader.GetLiveDataChanged(conn, ccp.CsGuid);
                                    if (changes != null && changes.Count > 0)
                                    {
                                        configPack = ConfigPackFiller.FillConfigPack(cp.ControlSystemGuid, changes);
                                    }
                                    else
                                    {
                                        configPack = new ConfigPack();
                                    }

                                    List<StatisticConfig> confChanges = SystemReader.GetStatisticConfigChanged(conn, ccp.CsGuid);
                                    if (confChanges != null && confChanges.Count > 0)
                                    {
                                        configPack.Enqueue(ConfigPackFiller.FillConfigPack(cp.ControlSystemGuid, confChanges));
                                    }

                                    if (controleSystemOnlineDate != null)
                                    {
                                        // The visualization counts as online while the online date
                                        // plus VisualizationTimeout seconds is later than the
                                        // current UTC time. For example, an online date of
                                        // 12:00:00 UTC with a timeout of 60 sends 1 until 12:01:00
                                        // and 0 afterwards. Without an online date no flag is
                                        // sent.
                                        if ((controleSystemOnlineDate.Value.AddSeconds(visualizationTimeout.Value)) > DateTime.Now.ToUniversalTime())
                                        {
                                            configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.VisualizationOnline, new byte[] { 0x01 }, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                        }
                                        else
                                        {
                                            configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.VisualizationOnline, new byte[] { 0x00 }, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                        }
                                    }

                                    // Statistic mode 0 sends ControlSystemIsOnline as 0; any other
                                    // mode sends 1.
                                    if (systemStatistikMode == 0)
                                    {
                                        configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.ControlSystemIsOnline, new byte[] { 0x00 }, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                    }
                                    else
                                    {
                                        configPack.Enqueue(new ConfigItem(0x00, ConfigProperties.ControlSystemIsOnline, new byte[] { 0x01 }, ccp.CsGuid.ToString(StringTable.Get(-1323025068))), DateTime.Now.AddSeconds(1).Ticks);
                                    }

                                    // A failure reading net port changes is logged without
                                    // dropping the rest of the pack.
                                    try
                                    {
                                        List<NetPortConfig> confChanges1 = SystemReader.GetNetPortConfigChanged(conn, ccp.CsGuid);
                                        if (confChanges1 != null && confChanges1.Count > 0)
                                        {
                                            configPack.Enqueue(ConfigPackFiller.FillConfigPack(cp.ControlSystemGuid, confChanges1));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(StringTable.Get(-1323025023), ex);
                                    }
                                }

                                using (var memStream = new MemoryTributary())
                                {
                                    // The format follows the system. UseLower28Communication, a
                                    // missing schema version or a version below 13 selects the
                                    // Lower28 format. Versions 13 to 20 use Lower41, and 21 or
                                    // above use the current format. For example, version 17 is
                                    // serialized with SerializeLower41.
                                    if (csCache.ControlSystem.UseLower28Communication || csCache.ControlSystem.SchemaVersion == null || csCache.ControlSystem.SchemaVersion < 13)
                                    {
                                        configPack.SerializeLower28(ccp.Serializer, memStream);
                                    }
                                    else if (csCache.ControlSystem.SchemaVersion != null && csCache.ControlSystem.SchemaVersion < 21)
                                    {
                                        configPack.SerializeLower41(ccp.Serializer, memStream);
                                    }
                                    else
                                    {
                                        configPack.Serialize(ccp.Serializer, memStream);
                                    }

                                    outData = memStream.ToArray();
                                    // The pack is cleared only after ToArray has copied the bytes
                                    // into outData.
                                    configPack.Clear();
                                }
                            }
                            catch (Exception exc)
                            {
                                // Any exception in task handling or pack building lands here.
                                // outData is still the empty array, so the system receives
                                // ConfigData with no items.
                                Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024982) + cp.ControlSystemGuid + StringTable.Get(-1323026750), exc);
                            }

                            ccp.SetResponse(messageType, outData);
                        }
                    }
                    finally
                    {
                        // This logs when the connection is not open at the end, which includes the
                        // case where Open itself failed.
                        if (conn.State != ConnectionState.Open)
                        {
                            Log.Error(String.Format(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323024951), cp.ControlSystemGuid));
                        }
                    }
                }
            }

            // Configuration handling time feeds the config average. All branches reach this point,
            // including inactive systems.
            if (PerformanceCounting)
            {
                configTimeCounter.IncrementBy(DateTime.Now.Ticks - start.Ticks);
                configTimeBaseCounter.Increment();
                configTimeCounter.NextValue();
            }
        }

        /// <summary>
        /// Compares the first and second numbers of the last connected firmware version with a
        /// minimum for each control-system version from 12 to 23. Versions outside that range, an
        /// empty firmware string and any exception all give false, so the task goes ahead. The
        /// separate if blocks never overlap, because csVersion matches at most one of them.
        /// </summary>
        private static bool IsFirmwareTooOld(ControlSystemCache cs)
        {
            int firmwareVer1 = 0;
            int firmwareVer2 = 0;

            try
            {
                int csVersion = SystemReader.GetControlSystemVersionByKey(cs.ControlSystem.ControlSystemID);
                string firmwareVersion = SystemReader.GetControlSystemLastConnectedMFVersionByKey(cs.ControlSystem.ControlSystemID);

                if (!String.IsNullOrEmpty(firmwareVersion))
                {
                    int firmwareVer3;
                    int firmwareVer4;
                    // GetVersionNumber splits the stored text into four numbers; only the first
                    // two enter the checks below.
                    string realFirmwareVersion = ConvertExt.GetVersionNumber(firmwareVersion, out firmwareVer1, out firmwareVer2, out firmwareVer3, out firmwareVer4, true);

                    Log.Info(StringTable.Get(-1323024908) +
                             csVersion.ToString() +
                             StringTable.Get(-1323025390) +
                             realFirmwareVersion +
                             StringTable.Get(-1323025342) +
                             firmwareVer1.ToString() +
                             StringTable.Get(-1323025334) +
                             firmwareVer2.ToString() +
                             StringTable.Get(-1323026750));

                    if (csVersion == 23)
                    {
                        // For version 23 the firmware is too old when its first number is below 4,
                        // or when its second number is below 2 while the first is below 5. So 4.1
                        // is too old, while 4.2 and 5.1 pass.
                        if (firmwareVer1 < 4 || (firmwareVer2 < 2 && firmwareVer1 < 5))
                        {
                            return true;
                        }
                    }

                    if (csVersion == 22)
                    {
                        // For version 22 the check has no exception for first numbers above 4, so
                        // 5.1 is too old here because its second number is below 2.
                        if (firmwareVer1 < 4 || (firmwareVer2 < 2))
                        {
                            return true;
                        }
                    }

                    if (csVersion == 21)
                    {
                        if (firmwareVer1 < 4 || (firmwareVer2 < 1))
                        {
                            return true;
                        }
                    }

                    if (csVersion == 20)
                    {
                        if (firmwareVer1 < 4)
                        {
                            return true;
                        }
                    }

                    if (csVersion == 19)
                    {
                        if (firmwareVer1 < 4)
                        {
                            return true;
                        }
                    }

                    if (csVersion == 18)
                    {
                        if (firmwareVer1 < 4)
                        {
                            return true;
                        }
                    }

                    if (csVersion == 17)
                    {
                        // For version 17 the minimum is 3.3: 3.2 is too old, while 3.3 and 4.0
                        // pass. Versions 16, 14, 13 and 12 use the same pattern with their own
                        // minimums.
                        if (firmwareVer1 < 3 || (firmwareVer1 == 3 && firmwareVer2 < 3))
                        {
                            return true;
                        }
                    }

                    if (csVersion == 16)
                    {
                        if (firmwareVer1 < 3 || (firmwareVer1 == 3 && firmwareVer2 < 2))
                        {
                            return true;
                        }
                    }

                    if (csVersion == 15)
                    {
                        if (firmwareVer1 < 3)
                        {
                            return true;
                        }
                    }

                    if (csVersion == 14)
                    {
                        if (firmwareVer1 < 2 || (firmwareVer1 == 2 && firmwareVer2 < 9))
                        {
                            return true;
                        }
                    }

                    if (csVersion == 13)
                    {
                        if (firmwareVer1 < 2 || (firmwareVer1 == 2 && firmwareVer2 < 8))
                        {
                            return true;
                        }
                    }

                    if (csVersion == 12)
                    {
                        if (firmwareVer1 < 2 || (firmwareVer1 == 2 && firmwareVer2 < 7))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception exc1)
            {
                Log.Error(StringTable.Get(-1323025326) +
                          exc1.Message);
                // A lookup or parse failure is logged and counts as not too old, so the export is
                // attempted anyway.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Decodes a multi-message pack and, for an active system whose pack GUID matches the
        /// connection's, calls MultiMessageWorker inline. Mismatches and inactive systems are only
        /// logged. The peer gets ResponseOk on every normal return.
        /// </summary>
        private void ProcessMultiMessagePack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            MultiMessagePack multiMessagePack = ccp.GetMultiMessagePack(data);
            if (!this.serverCache.IsControlSystemActive(ccp.CsGuid))
            {
                Log.Debug(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025273) + ccp.CsGuid.ToString() + StringTable.Get(-1323026750));
            }
            else if (ccp.CsGuid != new Guid(multiMessagePack.ControlSystemGuid))
            {
                Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025223) + ccp.CsGuid.ToString() + StringTable.Get(-1323025191) + multiMessagePack.ControlSystemGuid);
            }
            else
            {
                var multiMessagePackArgument = new PackArgument<MultiMessagePack>(multiMessagePack, remoteAddress, ccp.CsGuid);
                this.multiMessagePackCallback.Invoke(multiMessagePackArgument);
            }

            ccp.ResponseOk();
        }

        /// <summary>
        /// This wrapper logs any exception from SaveMultiMessages so that ProcessMultiMessagePack
        /// can still answer OK.
        /// </summary>
        private void MultiMessageWorker(object obj)
        {
            try
            {
                SaveMultiMessages((PackArgument<MultiMessagePack>)obj);
            }
            catch (Exception exception)
            {
                Log.Error(StringTable.Get(-1323025566), exception);
            }
        }

        /// <summary>
        /// Drains the pack, skipping SystemStart messages. Each remaining message adds one
        /// formatted history row and queues one multi-message Email carrying its count and last
        /// change. The rows are concatenated and inserted in a single call after the loop, so one
        /// database round trip covers the whole pack.
        /// </summary>
        private void SaveMultiMessages(PackArgument<MultiMessagePack> arg)
        {
            // The multi-message pack is used through its MessagePack type. Each dequeued item is
            // cast to MultiMessageItem to reach Count and LastChange.
            MessagePack messageItems = arg.GetPack();
            DateTime start = DateTime.Now;

            if (PerformanceCounting)
            {
                messageTimeCounter.NextValue();
                packsCounter.Increment();
                packsPerSecondCounter.Increment();
            }

            if (this.serverCache.GetActiveControlSystem(arg.GetCsGuid()) != null)
            {
                using (SqlConnection sqlConnection = new SqlConnection(DataConnection.SystemSqlConnection))
                {
                    try
                    {
                        sqlConnection.Open();

                        string history = string.Empty;

                        while (messageItems.Peek() != null)
                        {
                            MessageItem message = messageItems.Dequeue();
                            MultiMessageItem multiMessage = (MultiMessageItem)message;

                            if (message.MessageID != SystemMessageId.SystemStart)
                            {
                                Guid fbGuid = new Guid(message.FBGuid);
                                short fb = (short)message.FBAddress;

                                // Message times are stored relative to the pack's StartTicks. A
                                // result of zero or less means no usable time, and the current UTC
                                // time is used instead.
                                long ticks = message.GetTimeTicks(arg.GetPack().StartTicks);

                                DateTime receiveZeitStempel = ticks > 0
                                    ? new DateTime(ticks)
                                    : DateTime.Now.ToUniversalTime();

                                string messageText = string.Empty;
                                // The text parts are joined with a table-string separator after
                                // each part. Substring then removes exactly one trailing
                                // character, and an empty part list leaves an empty text.
                                for (int x = 0; x < message.MessageText.Length; x++)
                                {
                                    messageText += message.MessageText[x] + StringTable.Get(-1323025521);
                                }

                                if (!string.IsNullOrEmpty(messageText))
                                {
                                    messageText = messageText.Substring(0, messageText.Length - 1);
                                }

                                // Each message appends one formatted row. After the loop the last
                                // two characters of the whole string are cut off before the
                                // insert, so a row trailer shorter or longer than two characters
                                // would remove the wrong text.
                                history += String.Format(StringTable.Get(-1323025513), SystemReader
                                                                     .GetHistoryValueString(arg.GetCsGuid(),
                                                                                            fbGuid,
                                                                                            fb,
                                                                                            message.ConnectorID,
                                                                                            (short)message.ConnectionID,
                                                                                            (int)message.MessageID,
                                                                                            receiveZeitStempel,
                                                                                            message.StackTrace,
                                                                                            (byte)message.ResultType,
                                                                                            messageText,
                                                                                            DateTime.Now.ToUniversalTime(),
                                                                                            true,
                                                                                            (int)multiMessage.Count,
                                                                                            multiMessage.LastChange));

                                // The e-mail is flagged as a multi-message with LastChange and
                                // Count, which EmailSendWorker uses to build the body with first
                                // and last times.
                                this.EnqueueEmail(new Email(arg.GetCsGuid(),
                                                  message.FBGuid,
                                                  message.FBAddress,
                                                  message.ConnectorID,
                                                  message.ConnectionID,
                                                  message.ResultType,
                                                  message.MessageID,
                                                  message.MessageText,
                                                  message.StackTrace,
                                                  receiveZeitStempel,
                                                  arg.GetRemoteAddress(),
                                                  true,
                                                  multiMessage.LastChange,
                                                  (int)multiMessage.Count,
                                                  string.Empty));
                            }
                        }

                        if (!string.IsNullOrEmpty(history))
                        {
                            try
                            {
                                // Only a SqlException from the insert is caught here, and the full
                                // history text is logged with it. Other failures reach the catch
                                // below.
                                SystemReader.InsertMessageDataHistory(sqlConnection, history.Substring(0, history.Length - 2));
                            }
                            catch (SqlException exc1)
                            {
                                Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323025223) + arg.GetPack().ControlSystemGuid +
                                          StringTable.Get(-1323027175) + history + StringTable.Get(-1323026750), exc1);
                            }
                        }
                    }
                    catch (Exception exc2)
                    {
                        Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323025223) + arg.GetPack().ControlSystemGuid + StringTable.Get(-1323026750), exc2);
                    }
                    finally
                    {
                        // This logs when the connection is not open at the end, for example
                        // because Open failed.
                        if (sqlConnection.State != ConnectionState.Open)
                        {
                            Log.Error(String.Format(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323024951), arg.GetCsGuid()));
                        }
                    }
                }
            }

            if (PerformanceCounting)
            {
                messageTimeCounter.IncrementBy(DateTime.Now.Ticks - start.Ticks);
                messageTimeBaseCounter.Increment();
                messageTimeCounter.NextValue();
            }
        }

        /// <summary>
        /// Decodes a single-message pack and calls MessageWorker inline when the system is active
        /// and the pack's GUID matches the connection's. Otherwise it only logs. The peer gets
        /// ResponseOk on every normal return.
        /// </summary>
        private void ProcessMessagePack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            MessagePack messagePackIn = ccp.GetMessagePack(data);
            if (!this.serverCache.IsControlSystemActive(ccp.CsGuid))
            {
                Log.Debug(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025511) + ccp.CsGuid.ToString() + StringTable.Get(-1323026750));
            }
            else if (ccp.CsGuid != new Guid(messagePackIn.ControlSystemGuid))
            {
                Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025456) + ccp.CsGuid.ToString() + StringTable.Get(-1323025191) + messagePackIn.ControlSystemGuid);
            }
            else
            {
                var messagePackArgument = new PackArgument<MessagePack>(messagePackIn, remoteAddress, ccp.CsGuid);
                this.messagePackCallback.Invoke(messagePackArgument);
            }

            ccp.ResponseOk();
        }

        private void MessageWorker(object obj)
        {
            try
            {
                SaveMessages((PackArgument<MessagePack>)obj);
            }
            catch (Exception exception)
            {
                Log.Error(StringTable.Get(-1323025419), exception);
            }
        }

        /// <summary>
        /// Same flow as SaveMultiMessages without the multi-message fields. SystemStart messages
        /// are skipped, each other message adds one history row and one queued Email, and the rows
        /// are inserted in one call. The outer try treats NotSupportedException according to the
        /// pack version.
        /// </summary>
        private void SaveMessages(PackArgument<MessagePack> arg)
        {
            var messageItems = arg.GetPack();

            DateTime start = DateTime.Now;

            if (PerformanceCounting)
            {
                messageTimeCounter.NextValue();
                packsCounter.Increment();
                packsPerSecondCounter.Increment();
            }

            try
            {
                if (this.serverCache.GetActiveControlSystem(arg.GetCsGuid()) != null)
                {
                    using (SqlConnection sqlConnection = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        try
                        {
                            sqlConnection.Open();

                            MessageItem message;

                            string history = string.Empty;

                            while (messageItems.Peek() != null)
                            {
                                message = messageItems.Dequeue();

                                if (message.MessageID != SystemMessageId.SystemStart)
                                {
                                    Guid fbGuid = new Guid(message.FBGuid);
                                    short fb = (short)message.FBAddress;

                                    // Ticks are relative to the pack's StartTicks. Zero or below
                                    // falls back to the current UTC time.
                                    long ticks = message.GetTimeTicks(arg.GetPack().StartTicks);
                                    DateTime receiveZeitStempel = ticks > 0
                                                                 ? new DateTime(ticks)
                                                                 : DateTime.Now.ToUniversalTime();

                                    string messageText = string.Empty;
                                    for (int x = 0; x < message.MessageText.Length; x++)
                                    {
                                        messageText += message.MessageText[x] + StringTable.Get(-1323025521);
                                    }

                                    if (!string.IsNullOrEmpty(messageText))
                                    {
                                        messageText = messageText.Substring(0, messageText.Length - 1);
                                    }

                                    history += String.Format(StringTable.Get(-1323025513), SystemReader
                                                                         .GetHistoryValueString(arg.GetCsGuid(),
                                                                                                fbGuid,
                                                                                                fb,
                                                                                                message.ConnectorID,
                                                                                                (short)message.ConnectionID,
                                                                                                (int)message.MessageID,
                                                                                                receiveZeitStempel,
                                                                                                message.StackTrace,
                                                                                                (byte)message.ResultType,
                                                                                                messageText,
                                                                                                DateTime.Now.ToUniversalTime()));

                                    this.EnqueueEmail(new Email(arg.GetCsGuid(),
                                                      message.FBGuid,
                                                      message.FBAddress,
                                                      message.ConnectorID,
                                                      message.ConnectionID,
                                                      message.ResultType,
                                                      message.MessageID,
                                                      message.MessageText,
                                                      message.StackTrace,
                                                      receiveZeitStempel,
                                                      arg.GetRemoteAddress(),
                                                      string.Empty));
                                }
                            }

                            if (!string.IsNullOrEmpty(history))
                            {
                                try
                                {
                                    SystemReader.InsertMessageDataHistory(sqlConnection, history.Substring(0, history.Length - 2));
                                }
                                catch (SqlException exc1)
                                {
                                    Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323025223) + arg.GetPack().ControlSystemGuid + StringTable.Get(-1323027175) + history + StringTable.Get(-1323026750), exc1);
                                }
                            }
                        }
                        catch (Exception exc2)
                        {
                            Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323025223) + arg.GetPack().ControlSystemGuid + StringTable.Get(-1323026750), exc2);
                        }
                        finally
                        {
                            if (sqlConnection.State != ConnectionState.Open)
                            {
                                Log.Error(String.Format(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323024951), arg.GetCsGuid()));
                            }
                        }
                    }
                }
            }
            catch (NotSupportedException nextExc)
            {
                // A NotSupportedException from the save is ignored for packs of version 1 or
                // lower, and the counters below still run. For later versions it is rethrown,
                // skips the counters, and is logged by MessageWorker.
                if (arg.GetPack().Version > 1)
                {
                    throw nextExc;
                }
            }

            if (PerformanceCounting)
            {
                messageTimeCounter.IncrementBy(DateTime.Now.Ticks - start.Ticks);
                messageTimeBaseCounter.Increment();
                messageTimeCounter.NextValue();
            }
        }

        /// <summary>
        /// Decodes a statistics pack with GetDataPackFast. A pack without a ControlSystemGuid is
        /// answered OK with no further checks. The checks then run in this order: GUID mismatch,
        /// inactive system, not exactly one block GUID, empty pack. Only a pack that passes all of
        /// them reaches SaveStatistic inline, with the raw bytes attached.
        /// </summary>
        private void ProcessStatisticPack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            Stopwatch sw = new Stopwatch();

            var datapack = ccp.GetDataPackFast(data);

            if (sw.ElapsedMilliseconds > 500)
            {
                Log.Warn(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025897) +
                         sw.ElapsedMilliseconds.ToString());
            }

            var dummy = ccp.CsGuid;

            if (datapack.ControlSystemGuid != null)
            {
                // The item limit is raised to the largest value before SaveStatistic reads the
                // pack.
                datapack.DataItemsLimit = UInt32.MaxValue;
                if (ccp.CsGuid != new Guid(datapack.ControlSystemGuid))
                {
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025864) +
                              ccp.CsGuid.ToString() + StringTable.Get(-1323025829) +
                              datapack.ControlSystemGuid);
                }
                else if (!this.serverCache.IsControlSystemActive(ccp.CsGuid))
                {
                    Log.Debug(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025777) +
                              ccp.CsGuid.ToString() + StringTable.Get(-1323026750));
                }
                else if (datapack.FBGuids.Length != 1)
                {
                    Log.Error(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323025864) +
                              ccp.CsGuid.ToString() + StringTable.Get(-1323028455) +
                              datapack.FBGuids.Length.ToString());
                }
                else if (datapack.Count > 0)
                {
                    var dataPackArgument = new PackArgument<DataPack>(datapack, remoteAddress, ccp.CsGuid, data);
                    this.statisticCallback.Invoke(dataPackArgument);
                }
            }

            sw.Stop();
            ccp.ResponseOk();
        }

        /// <summary>
        /// This wrapper logs any exception from SaveStatistic so that ProcessStatisticPack can
        /// still answer OK.
        /// </summary>
        private void StatisticWorker(object obj)
        {
            try
            {
                SaveStatistic((PackArgument<DataPack>)obj);
            }
            catch (Exception exception)
            {
                Log.Error(StringTable.Get(-1323025724), exception);
            }
        }

        /// <summary>
        /// Keeps one serialized FunctionblockData record per block, keyed by the block's
        /// LastFullHistoryTimestamp. A full initial pack creates a new record from the pack alone
        /// and inserts it with the pack's start and end times. An incremental pack loads the record
        /// stored at that timestamp, merges the pack into it and writes it back with the pack's end
        /// time, but only when the merge reports a change. Block data can then be exported.
        /// </summary>
        private void SaveStatistic(PackArgument<DataPack> arg)
        {
            string errorMessage;
            Stopwatch sw = new Stopwatch();

            errorMessage = StringTable.Get(-1323028374);

            // ProcessStatisticPack has already ensured exactly one block GUID, so the whole pack
            // belongs to this block.
            Guid fbGuid = new Guid(arg.GetPack().FBGuids[0]);

            ControlSystemCache csCache = null;
            csCache = this.serverCache.GetActiveControlSystem(arg.GetCsGuid());

            if (csCache != null)
            {
                SerializeMfc serializer = new SerializeMfc(true);
                serializer.SERVERMODE = true;

                try
                {
                    using (SqlConnection sqlConnection = new SqlConnection(DataConnection.SystemSqlConnection))
                    {
                        sqlConnection.Open();

                        FunctionblockData fbData = null;
                        DateTime lastChangeDate = DateTime.MinValue;
                        FunctionBlock functionBlock = SystemReader.GetFunctionBlockByFbGuid(sqlConnection, arg.GetCsGuid(), fbGuid);

                        // A full initial pack needs the block in the database, or the not-found
                        // message is logged. It never reads older data.
                        if (arg.GetPack().FullInitialPack)
                        {
                            if (functionBlock != null)
                            {
                                // The block data is built with a null time zone, both when it is
                                // created here and when it is loaded below.
                                fbData = new FunctionblockData((TimeZoneInfo)null);
                                fbData.CreateFromDataPack(arg.GetPack(), serializer);

                                byte[] statisticBytes;
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    fbData.Serialize(serializer, stream);
                                    statisticBytes = stream.ToArray();
                                }

                                // The record is stored with the pack's start and end ticks
                                // converted to DateTime values.
                                SystemReader.InsertStatisticData(sqlConnection, arg.GetCsGuid(), fbGuid, new DateTime(arg.GetPack().StartTicks), new DateTime(arg.GetPack().EndTicks), statisticBytes);
                            }
                            else
                            {
                                errorMessage = StringTable.Get(-1323025692) + fbGuid.ToString() + StringTable.Get(-1323026161);
                            }
                        }
                        else if (functionBlock != null && functionBlock.LastFullHistoryTimestamp.HasValue)
                        {
                            // Incremental packs merge only into the record at
                            // LastFullHistoryTimestamp. A block without that timestamp gets the
                            // error in the final else branch instead.
                            StatisticData statisticData = SystemReader.GetStatisticDataByKey(sqlConnection,
                                                                                             arg.GetCsGuid(), fbGuid,
                                                                                             functionBlock.LastFullHistoryTimestamp.Value);

                            CheckElapsed(sw, StringTable.Get(-1323026861) + arg.GetCsGuid().ToString() + StringTable.Get(-1323026149));

                            if (statisticData != null)
                            {
                                fbData = new FunctionblockData((TimeZoneInfo)null);
                                using (MemoryTributary ms = new MemoryTributary(statisticData.Data))
                                {
                                    fbData.DeSerialize(serializer, ms, statisticData.Timestamp, statisticData.FunctionBlockID);
                                }
                            }
                            else
                            {
                                errorMessage = StringTable.Get(-1323026103) +
                                               fbGuid.ToString() +
                                               StringTable.Get(-1323026161);
                            }

                            int connectorCount = fbData != null ? fbData.Connectors.Count : 0;
                            CheckElapsed(sw, StringTable.Get(-1323026861) +
                                             arg.GetCsGuid().ToString() +
                                             StringTable.Get(-1323026053) +
                                             connectorCount.ToString() +
                                             StringTable.Get(-1323026013));

                            // fbData is non-null here only when statisticData was found, so
                            // reading LastChangeDate cannot hit a null.
                            if (fbData != null)
                            {
                                lastChangeDate = statisticData.LastChangeDate;
                                // AddDataPack returns false when nothing changed. The record is
                                // then neither serialized nor written back, which saves a database
                                // write.
                                if (fbData.AddDataPack(arg.GetPack(), serializer, statisticData.LastChangeDate))
                                {
                                    CheckElapsed(sw, StringTable.Get(-1323026861) + arg.GetCsGuid().ToString() + StringTable.Get(-1323025979));

                                    byte[] statisticBytes;
                                    using (MemoryStream stream = new MemoryStream())
                                    {
                                        fbData.Serialize(serializer, stream);
                                        statisticBytes = stream.ToArray();
                                    }

                                    // A false result from the update is reported as an error but
                                    // does not abort the method.
                                    if (!SystemReader.UpdateStatisticData(sqlConnection, arg.GetCsGuid(), fbGuid, functionBlock.LastFullHistoryTimestamp.Value, new DateTime(arg.GetPack().EndTicks), statisticBytes))
                                    {
                                        errorMessage = StringTable.Get(-1323025934) +
                                                       fbGuid.ToString() +
                                                       StringTable.Get(-1323026161);
                                    }

                                    CheckElapsed(sw, StringTable.Get(-1323026861) + arg.GetCsGuid().ToString() + StringTable.Get(-1323026401));
                                }
                            }
                        }
                        else
                        {
                            if (functionBlock == null)
                            {
                                errorMessage = StringTable.Get(-1323025692) +
                                               fbGuid.ToString() +
                                               StringTable.Get(-1323026161);
                            }
                            else
                            {
                                errorMessage = StringTable.Get(-1323026357) +
                                               fbGuid.ToString() +
                                               StringTable.Get(-1323026161);
                            }
                        }

                        // The export runs only when ExportStatistic is enabled and block data
                        // exists. A full pack passes DateTime.MinValue as the last change date,
                        // and an incremental pack passes the stored record's date.
                        if (csCache.ControlSystem.ExportStatistic && fbData != null)
                        {
                            StatisticExport.ExportStatisticData(sqlConnection, fbData, arg.GetCsGuid(), lastChangeDate);
                        }
                    }
                }
                catch (Exception exc1)
                {
                    Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323026298) +
                              arg.GetCsGuid().ToString() +
                              StringTable.Get(-1323027175) +
                              fbGuid.ToString() +
                              StringTable.Get(-1323026750), exc1);
                }
            }
            else
            {
                errorMessage = StringTable.Get(-1323026279) +
                               fbGuid.ToString() +
                               StringTable.Get(-1323028260);
            }

            if (errorMessage != StringTable.Get(-1323028374))
            {
                Log.Error(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323028308) +
                          arg.GetCsGuid().ToString() + StringTable.Get(-1323028291) + errorMessage);
            }
            sw.Stop();
        }

        /// <summary>
        /// Warns when the stage since the previous restart took more than 1000 ms, appending the
        /// milliseconds to info. The restart afterwards makes each call time only the stage since
        /// the call before.
        /// </summary>
        private void CheckElapsed(Stopwatch sw, string info)
        {
            if (sw.ElapsedMilliseconds > 1000)
            {
                Log.Warn(info + sw.ElapsedMilliseconds.ToString());
            }
            sw.Restart();
        }

        /// <summary>
        /// Decodes a live-data pack and calls LiveDataWorker inline when the pack's GUID matches
        /// the connection's and the system is active. Here the GUID is checked before activity, and
        /// there is no block-count check, so items for any number of blocks are saved. The peer
        /// gets ResponseOk on every normal return.
        /// </summary>
        private void ProcessLiveDataPack(byte[] data, string remoteAddress, CommConnProps ccp)
        {
            var datapack = ccp.GetDataPackFast(data);

            var dummy = ccp.CsGuid;

            if (datapack.ControlSystemGuid != null)
            {
                if (ccp.CsGuid != new Guid(datapack.ControlSystemGuid))
                {
                    Log.Error(StringTable.Get(-1323026861) +
                              remoteAddress +
                              StringTable.Get(-1323026198) +
                              ccp.CsGuid.ToString() +
                              StringTable.Get(-1323038967) +
                              datapack.ControlSystemGuid
                             );
                }
                else if (!this.serverCache.IsControlSystemActive(ccp.CsGuid))
                {
                    Log.Debug(StringTable.Get(-1323026861) + remoteAddress + StringTable.Get(-1323038919) + ccp.CsGuid.ToString() + StringTable.Get(-1323026750));
                }
                else
                {
                    var dataPackArgument = new PackArgument<DataPack>(datapack, remoteAddress, ccp.CsGuid);
                    this.liveDataCallback.Invoke(dataPackArgument);
                }
            }

            ccp.ResponseOk();
        }

        /// <summary>
        /// This wrapper logs any exception from SaveLiveData so that ProcessLiveDataPack can still
        /// answer OK.
        /// </summary>
        private void LiveDataWorker(object obj)
        {
            try
            {
                SaveLiveData((PackArgument<DataPack>)obj);
            }
            catch (Exception exception)
            {
                Log.Error(StringTable.Get(-1323038854), exception);
            }
        }

        /// <summary>
        /// Writes each item of the pack. SchemaConfiguration items replace the stored
        /// configuration, and CheckUpdates items set a statistic history interval. All other items
        /// are decoded by CreateLiveData and stored by update-then-insert: the insert runs when the
        /// update reports no row. Only a SqlException is caught per item; any other exception ends
        /// the loop and skips the remaining items.
        /// </summary>
        private void SaveLiveData(PackArgument<DataPack> arg)
        {
            DataItem dataItem;
            DateTime start = DateTime.Now;

            if (PerformanceCounting)
            {
                liveDataTimeCounter.NextValue();
            }

            ControlSystemCache csCache = null;
            MonitorExt.Enter(this.serverCache.ControlSystemsLock);
            try
            {
                csCache = this.serverCache.GetActiveControlSystem(arg.GetCsGuid());
            }
            finally
            {
                Monitor.Exit(this.serverCache.ControlSystemsLock);
            }

            if (csCache != null)
            {
                SerializeMfc serializer = new SerializeMfc(true);
                serializer.SERVERMODE = true;

                using (SqlConnection sqlConnection = new SqlConnection(DataConnection.SystemSqlConnection))
                {
                    try
                    {
                        sqlConnection.Open();

                        // The loop also stops when the connection is no longer open, so a dropped
                        // connection ends the pack instead of failing item by item.
                        while (arg.GetPack().Peek() != null && sqlConnection.State == ConnectionState.Open)
                        {
                            dataItem = arg.GetPack().Dequeue(false);

                            try
                            {
                                LiveData ld;

                                if (dataItem.Property == ConfigProperties.SchemaConfiguration)
                                {
                                    var config = new Lorralor.Assemble.Model.Connect.SchemaConfiguration();
                                    // The value is deserialized into a SchemaConfiguration before
                                    // the raw bytes are stored. Bytes that fail to deserialize
                                    // therefore throw before the update and end the whole pack.
                                    serializer.DeSerialize(dataItem.Value, config);
                                    SystemReader.UpdateControlSystemConfiguration(arg.GetCsGuid(), dataItem.Value);
                                }
                                else if (dataItem.Property != ConfigProperties.CheckUpdates)
                                {
                                    ld = this.CreateLiveData(dataItem.Value, dataItem.Property, serializer);
                                    short modus = dataItem.Modus;

                                    // A mode byte of 0xFF (255) is stored as -1; any other mode is
                                    // stored unchanged.
                                    if (modus == 0xFF)
                                    {
                                        modus = -1;
                                    }

                                    if (!SystemReader.UpdateLiveDataValueByKey(sqlConnection, arg.GetCsGuid(),
                                                                            new Guid(dataItem.FBGuid),
                                                                            (short)dataItem.FBAddress,
                                                                            dataItem.ConnectorID,
                                                                            (short)dataItem.ConnectionID,
                                                                            (short)dataItem.Property,
                                                                            modus,
                                                                            ld.Value,
                                                                            ld.ValueString,
                                                                            ld.NullReason,
                                                                            DateTime.Now.ToUniversalTime()
                                                                           )
                                    )
                                    {
                                        SystemReader.InsertLiveDataValue(sqlConnection, arg.GetCsGuid(),
                                                                        new Guid(dataItem.FBGuid),
                                                                        (short)dataItem.FBAddress,
                                                                        dataItem.ConnectorID,
                                                                        (short)dataItem.ConnectionID,
                                                                        (short)dataItem.Property,
                                                                        modus,
                                                                        ld.Value,
                                                                        ld.NullReason,
                                                                        DateTime.Now.ToUniversalTime(),
                                                                        ld.ValueString
                                                                       );
                                    }
                                }
                                else
                                {
                                    // The value is decoded as an unsigned integer and cast to int.
                                    // In C#'s default unchecked context, values above int.MaxValue
                                    // wrap negative, so 4294967295 becomes -1.
                                    int? interval = (int)serializer.DeSerializeUint(dataItem.Value);

                                    if (!SystemReader.UpdateStatisticConfigHistoryIntervalByKey(sqlConnection, arg.GetCsGuid(), new Guid(dataItem.FBGuid), (short)dataItem.FBAddress, dataItem.ConnectorID, interval, DateTime.Now.ToUniversalTime()))
                                    {
                                        SystemReader.InsertStatisticConfigHistoryInterval(sqlConnection, arg.GetCsGuid(), new Guid(dataItem.FBGuid), (short)dataItem.FBAddress, dataItem.ConnectorID, interval, DateTime.Now.ToUniversalTime());
                                    }
                                }
                            }
                            catch (SqlException exc1)
                            {
                                Log.Error(String.Format(StringTable.Get(-1323026861) + arg.GetRemoteAddress() +
                                                        StringTable.Get(-1323038810),
                                                        arg.GetCsGuid(), dataItem.FBGuid, dataItem.FBAddress, dataItem.ConnectorID, dataItem.Property
                                                        ), exc1);
                            }
                        }
                    }
                    finally
                    {
                        if (sqlConnection.State != ConnectionState.Open)
                        {
                            Log.Error(String.Format(StringTable.Get(-1323026861) + arg.GetRemoteAddress() + StringTable.Get(-1323024951), arg.GetCsGuid()));
                        }
                    }
                }
            }

            if (PerformanceCounting)
            {
                liveDataTimeCounter.IncrementBy(DateTime.Now.Ticks - start.Ticks);
                liveDataTimeBaseCounter.Increment();
                liveDataTimeCounter.NextValue();
            }
        }

        /// <summary>
        /// Decodes one item value according to its property. Value items go through DoubleN with
        /// string and null handling. State-like flags become 100 for a non-zero first byte and 0
        /// otherwise. Power levels use the first byte as a number, and counters use the unsigned
        /// integer widths. Any other property returns a LiveData with its defaults.
        /// </summary>
        private LiveData CreateLiveData(byte[] data, ConfigProperties property, SerializeMfc mf)
        {
            LiveData ld = new LiveData();

            switch (property)
            {
                case ConfigProperties.Value:
                    DoubleN value = default(DoubleN);

                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        value.DeSerialize(mf, stream);
                    }

                    // A string value keeps both its text and its numeric Value. A missing value
                    // clears both fields, and NullReason is copied in every case.
                    if (value.HasValue)
                    {
                        if (value.IsString)
                        {
                            ld.IsString = true;
                            ld.ValueString = value.ToString();
                            ld.Value = value.Value;
                        }
                        else
                        {
                            ld.Value = value.Value;
                        }
                    }
                    else
                    {
                        ld.Value = null;
                        ld.ValueString = null;
                    }

                    ld.NullReason = (byte)value.NullReason;
                    break;

                case ConfigProperties.ConfigSet:
                case ConfigProperties.Override:
                case ConfigProperties.ControlSystemIsOnline:
                case ConfigProperties.Mode:
                case ConfigProperties.Manual:
                case ConfigProperties.Forced:
                case ConfigProperties.VisualizationOnline:
                case ConfigProperties.Active:
                case ConfigProperties.Event:
                case ConfigProperties.Alert:
                case ConfigProperties.Error:
                case ConfigProperties.QoS:
                case ConfigProperties.Alarm:
                case ConfigProperties.EventAlarm:
                case ConfigProperties.PowerSignalState:
                    // Only the first byte counts: 0x00 becomes 0 and any other byte, for example
                    // 0x02, becomes 100. An empty array throws IndexOutOfRangeException, which the
                    // per-item catch in SaveLiveData does not handle.
                    ld.Value = this.ToStateValue(data[0] != 0);
                    break;

                case ConfigProperties.PowerLevel:
                case ConfigProperties.NetworkPowerlevel:
                    ld.Value = (double)data[0];
                    break;

                case ConfigProperties.RuntimeTick:
                case ConfigProperties.CheckUpdates:
                    ld.Value = (double)mf.DeSerializeUint(data);
                    break;

                case ConfigProperties.Pulsecounter:
                case ConfigProperties.NetworkPort:
                    ld.Value = (double)mf.DeSerializeUshort(data);
                    break;

                case ConfigProperties.CounterLifetime:
                    // Converting ulong to double loses precision above 2^53, so very large
                    // lifetime counters are stored rounded.
                    ld.Value = (double)mf.DeSerializeULong(data);
                    break;
            }

            return ld;
        }

        /// <summary>
        /// Maps a flag to the 0 or 100 value that CreateLiveData stores for state-like properties.
        /// </summary>
        private double? ToStateValue(bool state)
        {
            if (state)
            {
                return 100d;
            }

            return 0d;
        }

        #endregion process communication

        #region control system helper functions

        /// <summary>
        /// No lock is taken here. CheckOnlineTimer calls this while holding ControlSystemsLock, and
        /// CheckControlSystemOnline calls it after releasing the lock.
        /// </summary>
        private ControlSystemCache GetControlSystem(Guid csGuid)
        {
            return serverCache.GetActiveControlSystem(csGuid);
        }

        #endregion control system helper functions

        #region Check CS

        /// <summary>
        /// Called by ProcessConfigPack for every config pack from an active system. A known GUID
        /// only has LastSeen refreshed. A new GUID is added as online and its database flag is set,
        /// and then, outside the lock, a SystemOnline information email is queued if the system is
        /// still in the cache. Exceptions inside the lock are logged, and isChange then stays
        /// false.
        /// </summary>
        private void CheckControlSystemOnline(string csGuid, string csName, string remoteAddress)
        {
            bool isChange = false;
            MonitorExt.Enter(this.serverCache.ControlSystemsLock);
            try
            {
                if (this.onlineSystems.ContainsKey(csGuid))
                {
                    // Refreshing LastSeen is all a known system needs. CheckOnlineTimer compares
                    // it against its one-minute and 30-minute thresholds.
                    this.onlineSystems[csGuid].LastSeen = DateTime.Now;
                }
                else
                {
                    OnlineSystemInfo csLog = new OnlineSystemInfo(csName, remoteAddress);
                    csLog.SetOnline(true);

                    this.onlineSystems.Add(csGuid, csLog);
                    // The database flag is written while the lock is held, so the timer cannot
                    // flip it back in the middle of this update.
                    SystemReader.UpdateControlSystemIsOnline(new Guid(csGuid), true);
                    isChange = true;
                }
            }
            catch (Exception ExChcCon)
            {
                Log.Error(StringTable.Get(-1323039194), ExChcCon);
            }
            finally
            {
                Monitor.Exit(this.serverCache.ControlSystemsLock);
            }

            if (isChange)
            {
                LogMfc.Debug(StringTable.Get(-1323026861) +
                             remoteAddress +
                             StringTable.Get(-1323030351) +
                             csGuid +
                             StringTable.Get(-1323027175) +
                             csName +
                             StringTable.Get(-1323039176)
                            );

                Guid systemGuid = new Guid(csGuid);
                if (this.GetControlSystem(systemGuid) != null)
                {
                    // Information results pass EnqueueEmail's SystemState filter, so this notice
                    // reaches the e-mail thread.
                    this.EnqueueEmail(new Email(systemGuid,
                                            csGuid,
                                            ushort.MaxValue,
                                            byte.MaxValue,
                                            ushort.MaxValue,
                                            ResultTypes.Information,
                                            SystemMessageId.SystemOnline,
                                            new string[] { csName + StringTable.Get(-1323025030) + remoteAddress + StringTable.Get(-1323026750) },
                                            String.Empty,
                                            DateTime.UtcNow,
                                            remoteAddress,
                                            String.Empty
                            ));
                }
            }
        }

        /// <summary>
        /// Traffic updates are recorded in the shared cache. TrafficWorker later calls
        /// SaveTrafficToDB on the same cache.
        /// </summary>
        public virtual void UpdateTraffic(UpdateTrafficParameter par)
        {
            serverCache.UpdateTraffic(par);
        }

        #endregion Check CS

        /// <summary>
        /// Check: Remote Connection Online
        /// </summary>
        /// <param name="state"></param>
        private void CheckOnlineTimer(Object state)
        {
            // Runs on a thread-pool thread every 10 s under ControlSystemsLock, which is also held
            // by CheckControlSystemOnline. Each entry is tested against two thresholds based on
            // LastSeen. For example, an entry seen 45 s ago stays online. One seen 5 minutes ago
            // gets its database flag set offline but is kept. One seen 31 minutes ago also gets an
            // offline email and is removed.
            MonitorExt.Enter(this.serverCache.ControlSystemsLock);
            try
            {
                // Keys to remove are collected here and removed after the loop, because a
                // Dictionary cannot be changed while it is being enumerated.
                List<string> remove = new List<string>();
                Guid csGuid;

                foreach (KeyValuePair<string, OnlineSystemInfo> itm in this.onlineSystems)
                {
                    csGuid = new Guid(itm.Key);

                    #region Offline

                    // After 30 minutes without a config pack, a ConnectionError email is queued if
                    // the system is still active in the cache. The entry is then marked for
                    // removal, so the email goes out only once per outage.
                    if (itm.Value.LastSeen.AddMinutes(30) < DateTime.Now)
                    {
                        if (this.GetControlSystem(csGuid) != null)
                        {
                            this.EnqueueEmail(new Email(csGuid,
                                                    itm.Key,
                                                    ushort.MaxValue,
                                                    byte.MaxValue,
                                                    ushort.MaxValue,
                                                    ResultTypes.ConnectionError,
                                                    SystemMessageId.SystemOffline,
                                                    new string[]
                                                    {
                                                        String.Format(StringTable.Get(-1323039146),
                                                                      itm.Value.Name, itm.Value.RemoteAddress)
                                                    },
                                                    String.Empty,
                                                    DateTime.UtcNow,
                                                    itm.Value.RemoteAddress,
                                                    String.Empty
                                    ));
                        }

                        remove.Add(itm.Key);
                    }

                    #endregion Offline

                    #region set is online

                    // The one-minute check also runs for entries marked for removal in this pass.
                    // A removed entry is therefore set offline in the database before it leaves
                    // the map.
                    if (itm.Value.LastSeen.AddMinutes(1) < DateTime.Now)
                    {
                        if (itm.Value.IsOnline())
                        {
                            itm.Value.SetOnline(false);
                            SystemReader.UpdateControlSystemIsOnline(csGuid, false);
                        }
                    }
                    else
                    {
                        // An entry seen again within the minute goes back online, and the database
                        // flag is only written when the in-memory state changes.
                        if (!itm.Value.IsOnline())
                        {
                            itm.Value.SetOnline(true);
                            SystemReader.UpdateControlSystemIsOnline(csGuid, true);
                        }
                    }

                    #endregion set is online
                }

                if (remove.Count > 0)
                {
                    foreach (string itm in remove)
                    {
                        this.onlineSystems.Remove(itm);
                    }
                }
            }
            catch (Exception Exc1)
            {
                // An exception is logged and the rest of this pass is abandoned, including the
                // removals. The next tick starts a fresh pass ten seconds later.
                Log.Error(StringTable.Get(-1323039130), Exc1);
            }
            finally
            {
                Monitor.Exit(this.serverCache.ControlSystemsLock);
            }
        }
    }
}
