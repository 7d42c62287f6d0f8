/*
 * Runs the simulator runtime as a service. OnStart hands all of start-up to a new thread running
 * StartAsync, which sets the working directory, initializes logging, reads settings, builds the
 * flash directory names, checks the license and calls Framework.Start. Settings are read first
 * from the typed Settings.Default and then again from the executable's config file; errors from
 * that second read are logged and start-up continues. A failed start ends the process with exit
 * code 3. OnStop and StopWorkers shut down the framework and any scheduler that is set, reporting
 * status to both EventLog and Log.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Threading;
using Lorralor.Core.Logging;
using System.Timers;
using log4net;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Scheduler;
using Lorralor.Assemble.Model.Common;
using System.IO.Ports;
using LANRERO.Runtime.Simulator.Properties;



namespace LANRERO.Runtime.Simulator
{
    /// <summary>
    /// Derives from the local ServiceBase, whose public Start and Stop call the OnStart and OnStop
    /// overrides here.
    /// </summary>
    public class MicroStorageService : ServiceBase
    {
        #region Private Fields

        #endregion
        #region Methods
        public MicroStorageService()
        {
            // Creates the components container that Dispose releases, and sets ServiceName.
            InitializeComponent();
        }

        /// <summary>
        /// to call Framework.Start asynchron
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Returns as soon as the thread starts, so Start never waits for start-up. An
            // exception from creating or starting the thread is swallowed; exceptions inside
            // StartAsync are handled there.
            try
            {
                // A new Thread is a foreground thread by default, so it keeps the process alive
                // while start-up runs.
                Thread startFramework = new Thread(StartAsync);
                startFramework.Start();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sends the message, a newline, the exception message and its stack trace to EventLog as
        /// an error with the given id, and sends the message plus exception to Log. Ids in use: 2
        /// for settings reading, 3 for start-up, 99 for stopping.
        /// </summary>
        private void WriteEventlogError(int pId, string pInfo, Exception exc)
        {
            EventLog.WriteEntry(pInfo + "\n" + exc.Message + "\n" + exc.StackTrace, System.Diagnostics.EventLogEntryType.Error, pId);
            Log.Error(pInfo, exc);
        }

        /// <summary>
        /// Informational entries always use id 0 and go only to EventLog; callers write to Log
        /// themselves.
        /// </summary>
        private void WriteEventlogInfo(string pInfo)
        {
            EventLog.WriteEntry(pInfo, System.Diagnostics.EventLogEntryType.Information, 0);
        }

        private void StartAsync()
        {
            try
            {

                // Makes relative paths, such as the cid file written later, resolve against the
                // executable's folder rather than the directory the process was launched from.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

                Log.Initialize("Runtime Simulator");
                log4net.Config.XmlConfigurator.Configure();

                // EventLog here is the class in this namespace, not System.Diagnostics.EventLog,
                // because System.Diagnostics is not imported in this file.
                EventLog.Source = "Runtime Simulator";


                string info = "Runtime Simulator is starting...";
                WriteEventlogInfo(info);
                Log.Info(info);

                // The first pass reads from the typed settings class; ActivateWatchdog and
                // SendStatisticAtRestart go straight into Framework.
                string SystemConnection = Simulator.Properties.Settings.Default.SystemConnection;
                bool trace = Simulator.Properties.Settings.Default.Trace;
                string serverHostname = Simulator.Properties.Settings.Default.ServerHostname;
                int emailSendHour = Simulator.Properties.Settings.Default.EmailSendHour;
                string smtp = Simulator.Properties.Settings.Default.Smtp;
                bool emailSSL = Simulator.Properties.Settings.Default.EmailSSL;
                bool emailDefaultCredential = Simulator.Properties.Settings.Default.EmailDefaultCredential;
                string emailUser = Simulator.Properties.Settings.Default.EmailUser;
                string emailPassword = Simulator.Properties.Settings.Default.EmailPassword;
                string emailFromAddress = Simulator.Properties.Settings.Default.EmailFromAddress;
                int statisticFileDeleteDays = Simulator.Properties.Settings.Default.StatisticFileDeleteDays;

                bool performanceCounting = Simulator.Properties.Settings.Default.PerformanceCounting;

                Framework.ActivateWatchdog = Simulator.Properties.Settings.Default.ActivateWatchdog;

                string dataDir = Simulator.Properties.Settings.Default.DataDir;
                string dataBackupDir = Simulator.Properties.Settings.Default.DataBackupDir;
                Framework.SendStatisticAtRestart = Simulator.Properties.Settings.Default.SendStatisticAtRestart;

                string languageFile = Simulator.Properties.Settings.Default.LanguageFile;

                string defaultEmailSubject = Simulator.Properties.Settings.Default.DefaultEmailSubject;
                string defaultSummaryEmailSubject = Simulator.Properties.Settings.Default.DefaultSummaryEmailSubject;
                int emailPort = Simulator.Properties.Settings.Default.EmailPort;

                // Both intervals take the polling interval; if reading it throws, both fall back
                // to 1.
                try
                {
                    ConstMfc.OnlineVisualInterval = Simulator.Properties.Settings.Default.ServerPollingInterval;
                    ConstMfc.ClientRequestInterval = Simulator.Properties.Settings.Default.ServerPollingInterval;
                }
                catch (Exception)
                {
                    ConstMfc.OnlineVisualInterval = 1;
                    ConstMfc.ClientRequestInterval = 1;
                }

                MicroStorageMode edition;

                // The second pass reads the executable's config file directly. Any exception here,
                // such as Convert failing on non-numeric or non-boolean text, jumps to the catch
                // and skips every read after it. In that case ActivateWatchdog keeps its
                // typed-settings value.
                try
                {
                    Config.Configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                    // Looks up the connection string by its full setting name. A missing entry
                    // makes the indexer return null, and the property access then throws.
                    var SystemConnection1 = Config.Configuration.ConnectionStrings.ConnectionStrings["LANRERO.Runtime.Simulator.Properties.Settings.SystemConnection"].ConnectionString;
                    var trace1 = System.Convert.ToBoolean(Config.GetApplicationConfig("Trace"));
                    var serverHostname1 = Config.GetApplicationConfig("ServerHostname");
                    var emailSendHour1 = System.Convert.ToInt32(Config.GetApplicationConfig("EmailSendHour"));
                    var smtp1 = Config.GetApplicationConfig("Smtp");
                    var emailSSL1 = System.Convert.ToBoolean(Config.GetApplicationConfig("EmailSSL"));
                    var emailDefaultCredential1 = System.Convert.ToBoolean(Config.GetApplicationConfig("EmailDefaultCredential"));
                    var emailUser1 = Config.GetApplicationConfig("EmailUser");
                    var emailPassword1 = Config.GetApplicationConfig("EmailPassword");
                    var emailFromAddress1 = Config.GetApplicationConfig("EmailFromAddress");
                    var statisticFileDeleteDays1 = System.Convert.ToInt32(Config.GetApplicationConfig("StatisticFileDeleteDays"));
                    var performanceCounting1 = System.Convert.ToBoolean(Config.GetApplicationConfig("PerformanceCounting"));

                    // Overrides the typed-settings value, but only when every read above it
                    // succeeded.
                    Framework.ActivateWatchdog = System.Convert.ToBoolean(Config.GetApplicationConfig("ActivateWatchdog"));

                    var dataDir1 = Config.GetApplicationConfig("DataDir");
                    var dataBackupDir1 = Config.GetApplicationConfig("DataBackupDir");

                    var languageFile1 = Config.GetApplicationConfig("LanguageFile");

                    var defaultEmailSubject1 = Config.GetApplicationConfig("DefaultEmailSubject");
                    var defaultSummaryEmailSubject1 = Config.GetApplicationConfig("DefaultSummaryEmailSubject");
                    var emailPort1 = System.Convert.ToInt32(Config.GetApplicationConfig("EmailPort"));

                    try
                    {
                        // Both intervals get the same value. uint.Parse throws on a missing, negative
                        // or non-numeric value, which triggers the fallback of 1.
                        ConstMfc.ClientRequestInterval = ConstMfc.OnlineVisualInterval = uint.Parse(Config.GetApplicationConfig("ServerPollingInterval"));
                    }
                    catch (Exception)
                    {
                        ConstMfc.OnlineVisualInterval = 1;
                        ConstMfc.ClientRequestInterval = 1;
                    }
                }
                catch (Exception e)
                {
                    // Read failures are logged with id 2, and start-up continues with whatever
                    // values were already set.
                    WriteEventlogError(2, "StartAsync read settings", e);
                }

                FlashMfc.VolumeName = Simulator.Properties.Settings.Default.DataDir;
                FlashMfc.BackupVolumeName = Simulator.Properties.Settings.Default.DataBackupDir;

                FlashMfc.FirmwareUpdateFileName = FlashMfc.VolumeName + @"\Update\update.zip";
                FlashMfc.FirmwareUpdateReadyFileName = FlashMfc.VolumeName + @"\Update\Ready";
                FlashMfc.SchemaDirectoryName = FlashMfc.VolumeName + @"\Schema";
                FlashMfc.VisualizationDirectoryName = FlashMfc.VolumeName + @"\Visualization";
                FlashMfc.ConfigDirectoryName = FlashMfc.VolumeName + @"\Config";
                FlashMfc.BackupDirectoryName = FlashMfc.BackupVolumeName + @"\Backup";
                FlashMfc.FirmwareDirectoryName = FlashMfc.VolumeName + @"\Firmware";
                FlashMfc.StatDirectoryName = FlashMfc.VolumeName + @"\Statistic";
                FlashMfc.MsgDirectoryName = FlashMfc.VolumeName + @"\Messages";
                FlashMfc.CertificateDirectoryName = FlashMfc.VolumeName + @"\Certificates";
                // Called only after every directory name above has been assigned.
                FlashMfc.InitializeFlash();


                // Writes FingerPrint.Value() to a file named cid in the executable's folder, set
                // by the earlier SetCurrentDirectory, overwriting any existing file.
                File.WriteAllText("cid", FingerPrint.Value());

                Log.Info("Checking Runtime...");

                // The license check only sets Framework.IsActivated; start-up continues either
                // way.
                if (LicenseKey.IsValid())
                {
                    Log.Info("Runtime is activated!");
                    Framework.IsActivated = true;
                }
                else
                {
                    Log.Warn("Runtime is not activated!");
                    Framework.IsActivated = false;
                }
                // The edition is fixed here, so the switch always takes the NereusEdition branch.
                edition = MicroStorageMode.NereusEdition;

                var bStarted = false;
                switch (edition)
                {
                    case MicroStorageMode.NereusEdition:
                        Log.Debug("Licensed Type: Runtime Simulator");
                        // bStarted is still false here; the result comes only from
                        // Framework.Start.
                        bStarted = StartNeureusEdition(bStarted);
                        break;

                    default:
                        Log.Error("Licensed Type: Invalid Edition");
                        break;
                }

                // A failed start ends the whole process with exit code 3, including the console
                // loop in Program.
                if (bStarted)
                {
                    info = "Runtime Simulator is started";
                    WriteEventlogInfo(info);
                    Log.Info(info);
                }
                else
                {
                    info = "Runtime Simulator start failed";
                    WriteEventlogInfo(info);
                    Log.Info(info);

                    System.Environment.Exit(3);
                }

            }
            catch (Exception exc)
            {
                // Any other start-up exception is logged with id 3, and the process keeps running
                // without reaching the exit above.
                WriteEventlogError(3, "StartAsync", exc);
            }

        }

        /// <summary>
        /// Initializes the database connection with connectionString and an empty second argument,
        /// then returns false.
        /// </summary>
        private bool StartSingleEdition(string connectionString, bool trace, string serverHostname, int emailSendHour, string smtp, int emailPort, bool emailSSL, bool emailDefaultCredential, string emailUser, string emailPassword, string emailFromAddress, int statisticFileDeleteDays, bool bStarted, string languageFile, string defaultEmailSubject, string defaultSummaryEmailSubject)
        {
            //// connect to database
            DataConnection.Initialize(connectionString, string.Empty);

            return false;
        }

        /// <summary>
        /// Passes a new ProcessDataOnline built from Framework.Version, together with this service
        /// instance, to Framework.Start and returns its result. The incoming bStarted value is
        /// overwritten.
        /// </summary>
        private bool StartNeureusEdition(bool bStarted)
        {
            bStarted = Framework.Start(new ProcessDataOnline(Framework.Version), this);
            return bStarted;
        }

        /// <summary>
        /// Stops Framework first, then each scheduler that is not null. If any step throws, the
        /// remaining stops are skipped and the error is logged with id 99.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                var info = "Runtime Simulator stopped";
                WriteEventlogInfo(info);
                Log.Info(info);

                Framework.Stop();
                if (_dbScheduler != null)
                    _dbScheduler.Stop();
                if (_emailScheduler != null)
                    _emailScheduler.Stop();
                if (_exportScheduler != null)
                    _exportScheduler.Stop();
            }
            catch (Exception exc)
            {
                WriteEventlogError(99, "OnStop", exc);
            }

        }

        /// <summary>
        /// Unlike OnStop, this uses Framework.StopSoft and wraps each stop in its own try, so one
        /// failure does not prevent the others. Those inner errors are dropped without logging.
        /// </summary>
        public void StopWorkers()
        {
            try
            {
                var info = "Runtime Simulator stops workers";
                WriteEventlogInfo(info);
                Log.Info(info);

                try
                {
                    Framework.StopSoft();
                }
                catch (Exception)
                {
                }
                try
                {
                    if (_dbScheduler != null)
                        _dbScheduler.Stop();
                }
                catch (Exception)
                {
                }
                try
                {
                    if (_emailScheduler != null)
                        _emailScheduler.Stop();
                }
                catch (Exception)
                {
                }
                try
                {
                    if (_exportScheduler != null)
                        _exportScheduler.Stop();
                }
                catch (Exception)
                {
                }
            }
            catch (Exception exc)
            {
                WriteEventlogError(99, "StopWorkers", exc);
            }

        }
        #endregion

        /// <summary>
        /// Releases the container created in InitializeComponent only on explicit disposal, then
        /// calls the base method, which does nothing in ServiceBase.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // Service1
            // 
            ServiceName = "Service1";
        }

        #endregion

        /// <summary>
        /// Checked for null before each Stop call in OnStop and StopWorkers.
        /// </summary>
        private Lorralor.Assemble.Model.Scheduler.EmailScheduler _emailScheduler;
        private Lorralor.Assemble.Model.Scheduler.DatabaseScheduler _dbScheduler;
        private Lorralor.Assemble.Model.Scheduler.StatisticExportScheduler _exportScheduler;
        /// <summary>
        /// Created in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

    }
}
