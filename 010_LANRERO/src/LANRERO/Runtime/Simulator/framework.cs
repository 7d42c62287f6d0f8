/*
 * Runs the simulator runtime as a set of static parts: a TCP server for the designer on its own
 * thread, an online client, and a worker thread that watches and restarts them. Start wires the
 * server and client callbacks and starts the worker. It then blocks until a schema is running,
 * loaded either from flash or from one the designer sends. Schemas and config packs arriving
 * through those callbacks are not run directly: they are placed in SchemaMgr.NewSchema, and the
 * worker loop starts loading it. Shared state lives in static fields and GlobalsMfc. Where locks
 * nest, they are taken in the order Client, Server, _loadLock, GlobalsMfc.LockObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Management;
using System.Windows;
using Lorralor.Assemble.MicroStorageService;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Points;

namespace LANRERO.Runtime.Simulator
{
    public static class Framework
    {
        /// <summary>
        /// Its Start method runs on ServerThread; CheckCommunicationServer restarts it on a new
        /// thread whenever that thread has died.
        /// </summary>
        public static CommServerMFTCP Server;
        public static Thread ServerThread;
        public static CommClientMfc Client;
        /// <summary>
        /// The worker loop in DoWork runs while this is true; Stop clears it to end the loop.
        /// </summary>
        public static bool IsRunning;
        /// <summary>
        /// Sent to the client once an hour by RefreshVersion, and written to the log by
        /// PrintDeviceInfo.
        /// </summary>
        public static string Version = "SIM 5.2.1.2";
        public static bool ActivateWatchdog = true;
        public static bool Log2MfDeploy = true;
        /// <summary>
        /// Counted in hours, compared against the client's last successful config in
        /// CheckCommunicationClient; 0 or less turns that check off.
        /// </summary>
        public static int CommunicationClientInactiveTime = 6;
        /// <summary>
        /// Passed by ref into LoadConfigPack, which may change it, and copied to the server and
        /// client by SetNetworkTrace.
        /// </summary>
        public static bool Trace = false;
        public static bool SendStatisticAtRestart = true;
        /// <summary>
        /// Guards _receivedSchema and _isStarting, so that a flash load and a schema from the
        /// designer cannot both claim the startup slot.
        /// </summary>
        private static TraceLockObject _loadLock = new TraceLockObject("Framework._loadLock");
        /// <summary>
        /// Stays true until the first schema is running; WaitForSchemaOrLoad loops on it, and
        /// DoWork skips its not-running handling while it holds.
        /// </summary>
        private static bool _isStarting = true;
        private static bool _activateWatchdogAgain = false;
        /// <summary>
        /// Set as soon as a schema has been taken, from flash or the designer; while starting, a
        /// second schema is turned away until a failed flash load clears it.
        /// </summary>
        private static bool _receivedSchema;
        /// <summary>
        /// Counts consecutive worker iterations, about one second each, in which the schema exists
        /// but is not running; it is reset whenever the schema runs.
        /// </summary>
        private static int _tempNotRunningCount = 0;
        public static IProcessDataClient PDC = null;
        private static MicroStorageService _service = null;
        private static bool _noComPort = false;
        public static INetworkManager NetworkManager = null;

        /// <summary>
        /// Gates the polling and queue checks in CheckSchema; it is false until the license-changed
        /// event reports a valid key.
        /// </summary>
        internal static bool IsActivated = false;

        private static void Server_LicenseKeyChanged(object sender)
        {
            if (LicenseKey.IsValid())
            {
                IsActivated = true;
            }
            else
            {
                IsActivated = false;
            }
        }

        /// <summary>
        /// Starts the runtime for the service: the TCP server for the designer on its own thread, the online
        /// client and the worker thread; then waits until a schema runs, loaded from the flash or received from
        /// the designer. Server and Client are set before the wait, which uses both.
        /// </summary>
        public static bool Start(IProcessDataClient pdc, MicroStorageService service)
        {
            PDC = pdc;
            _service = service;
            NetworkManager = new WindowsNetworkManager();

            Server = new CommServerMFTCP(NetworkManager);
            Server.SchemaLoadedFunction = Server_SchemaLoadedFunction;
            Server.FirmwareLoadedFunction = Server_FirmwareLoadedFunction;
            Server.ConfigLoadedFunction = Server_ConfigLoadedFunction;
            Server.IsLicenseActiveFunction = Server_IsLicenseActiveFunction;
            Server.NetworkConfigChanged += Server_NetworkConfigChanged;
            Server.TimeConfigChanged += Server_TimeConfigChanged;
            Server.LicenseKeyChanged += Server_LicenseKeyChanged;
            ServerThread = new Thread(Server.Start);
            ServerThread.Start();

            Client = new CommClientMfc(pdc, NetworkManager);
            Client.ConfigLoadedFunction = Client_ConfigLoadedFunction;
            Client.SendStatisticAtRestart = SendStatisticAtRestart;

            IsRunning = true;
            StartWorkerThread();

            WaitForSchemaOrLoad();
            return true;
        }

        /// <summary>
        /// Runs DoWork on a new thread at below-normal priority; the loop keeps running until
        /// IsRunning is false.
        /// </summary>
        public static void StartWorkerThread()
        {
            ThreadStart threadStart = new ThreadStart(DoWork);
            Thread t = new Thread(threadStart);
            t.Priority = ThreadPriority.BelowNormal;
            t.Start();
        }

        /// <summary>
        /// Stops client, server, logic processor and schema without clearing IsRunning, so the
        /// worker loop keeps running. Each step has its own try, so one failure does not skip the
        /// steps after it, and the 8-second wait in finally always happens.
        /// </summary>
        public static void StopSoft()
        {
            try
            {
                try
                {
                    if (Client != null)
                    {
                        Client.Stop();
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (Server != null)
                    {
                        Server.StopNetClients();
                        Server.Stop("Schema.StopSoft");
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    if (Processor.LogicProcessor != null)
                    {
                        Processor.LogicProcessor.Stop();
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    if (GlobalsMfc.Schema != null)
                    {
                        LogMfc.Debug("Stop: Schema..");
                        MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStops, "Service Stop");
                        GlobalsMfc.Schema.Stop();
                        MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStopped, "Schema");
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    GlobalsMfc.Schema.DisconnectComPorts();
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex2)
            {
                LogMfc.Debug("Error at Stop: " + ex2.Message + "\n" + ex2.StackTrace);
            }
            finally
            {
                Thread.Sleep(8000);
            }
        }

        /// <summary>
        /// Clears IsRunning first; the worker tests it after each sleep, and the 8-second wait
        /// gives it time to leave its loop before the parts it checks are stopped. All steps share
        /// one try, so an exception ends the sequence, skipping later steps such as removing the
        /// tray icon, and only logs.
        /// </summary>
        public static void Stop()
        {
            try
            {
                IsRunning = false;
                LogMfc.Debug("Stop: Deactivate Watchdog..");
                Thread.Sleep(8000);
                if (Client != null)
                {
                    Client.Stop();
                }
                if (Server != null)
                {
                    Server.StopNetClients();
                    Server.Stop("Schema.Stop");
                }
                if (Processor.LogicProcessor != null)
                {
                    Processor.LogicProcessor.Stop();
                }
                if (GlobalsMfc.Schema != null)
                {
                    LogMfc.Debug("Stop: Schema..");
                    MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStops, "Service Stop");
                    GlobalsMfc.Schema.Stop();
                    MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStopped, "Schema");
                }
                GlobalsMfc.Schema.DisconnectComPorts();

                LogMfc.Debug("Stop: Pipe..");
                LEDNotifyIcon.Remove();
            }
            catch (Exception ex2)
            {
                LogMfc.Debug("Error at Stop: " + ex2.Message + "\n" + ex2.StackTrace);
            }
            finally
            {
                Thread.Sleep(8000);
            }
        }

        /// <summary>
        /// Counts points, saves and sends them through SendPointInfo, then logs version, point
        /// count, time zone and local time; the zone's daylight name is used only while daylight
        /// saving is in effect.
        /// </summary>
        public static void PrintDeviceInfo()
        {
            PointsInformation info = new PointsInformation(true);
            SendPointInfo(info);
            LogMfc.Debug("****************************************");
            LogMfc.Debug("* Current Version: " + Version);
            LogMfc.Debug("* Points: " + info.Points);
            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now))
            {
                LogMfc.Debug("* Current Timezone: " + TimeZone.CurrentTimeZone.DaylightName);
            }
            else
            {
                LogMfc.Debug("* Current Timezone: " + TimeZone.CurrentTimeZone.StandardName);
            }
            LogMfc.Debug("* Current Time: " + DateTime.Now.ToString());
            LogMfc.Debug("****************************************");
        }

        /// <summary>
        /// Writes the point count to Points.txt, a path relative to the current directory, then
        /// sends the information on a separate thread so the caller does not wait for it; both
        /// steps ignore their own failures.
        /// </summary>
        private static void SendPointInfo(PointsInformation info)
        {
            try
            {
                File.WriteAllText("Points.txt", info.Points.ToString());
            }
            catch (Exception)
            {
            }
            try
            {
                ParameterizedThreadStart psDelegate = new ParameterizedThreadStart(SendPointsInfoAsyc);
                Thread psThread = new Thread(psDelegate);
                psThread.Start(info);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Thread entry point: the parameter must be the PointsInformation given to Thread.Start,
        /// and any exception from sending is swallowed.
        /// </summary>
        private static void SendPointsInfoAsyc(object parameter)
        {
            try
            {
                PointsInformation info = (PointsInformation)parameter;
                info.SendInformation();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Blocks Start until a schema runs. Because counter starts at 30, the first pass prints
        /// device info and tries flash at once. After a failed try, counter is reset to 0 and rises
        /// by one each second, so the next try comes about 31 seconds later. The loop ends when
        /// _isStarting turns false, either through a successful flash load here or through
        /// LoadedSchemaStarted.
        /// </summary>
        private static void WaitForSchemaOrLoad()
        {
            LED.SetState(LEDState.Startup);
            int counter = 30;
            while (_isStarting)
            {
                if (counter == 30)
                {
                    PrintDeviceInfo();
                }
                if (counter == 30)
                {
                    MonitorExt.Enter(_loadLock);
                    try
                    {
                        // A schema already taken from the designer wins; flash is then not read at
                        // all.
                        if (!_receivedSchema)
                        {
                            _receivedSchema = true;
                            LogMfc.Debug("Loading from Flash..");
                            Trace = false;
                            SetNetworkTrace();
                            if (SchemaMgr.LoadSchemaFromFlash())
                            {
                                // Clears any pending new schema so the worker loop does not load
                                // another one over the flash schema just started.
                                SchemaMgr.NewSchema = null;
                                SchemaMgr.Start();
                                _isStarting = false;
                            }
                            else
                            {
                                LED.SetState(LEDState.Error);
                                // Releasing the slot lets a designer schema be accepted through
                                // SetNewSchemaToLoad, and lets the next flash try run.
                                _receivedSchema = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        LogMfc.Debug("Error at Waiting for Schema or Loading!");
                    }
                    finally
                    {
                        // Set in finally so that failures and exceptions both wait a full 30
                        // counts before the next try.
                        counter = 0;
                        Monitor.Exit(_loadLock);
                    }
                }
                else
                {
                    counter++;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Run once an hour on its own thread from DoWork; it uses Client without a null check, so
        /// Start must have run first.
        /// </summary>
        public static void RefreshVersion()
        {
            Client.RefreshVersion(Version);
        }

        /// <summary>
        /// Counter rises by one per iteration. Each iteration sleeps about one second, plus up to
        /// seven 50 ms pauses, so counts are close to seconds. Tasks fire when counter is a
        /// multiple of their period: schema check 5, interfaces 30, LED and GC 60, server 120,
        /// client 140, flash save 300, license 600, version 3600. At 3600 every period fires, and
        /// then counter goes back to 0.
        /// </summary>
        private static void DoWork()
        {
            LogMfc.Debug("WorkerThread started!");
            int counter = 0;
            // Every period is divided by this; at 1 the periods are plain iteration counts.
            int checkTimefactor = 1;
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            while (IsRunning)
            {
                try
                {
                    Thread.Sleep(1000 * checkTimefactor);
                    counter++;
                    // Stop may have cleared IsRunning during the sleep; leaving here avoids
                    // running checks while things shut down.
                    if (!IsRunning)
                    {
                        break;
                    }
                    // The per-schema checks run only when a schema is running and no replacement
                    // is waiting or loading.
                    if (SchemaMgr.NewSchema == null && GlobalsMfc.Schema != null && !GlobalsMfc.Schema.IsLoading && GlobalsMfc.Schema.IsRunning)
                    {
                        _tempNotRunningCount = 0;
                        if (counter % (3600 / checkTimefactor) == 0)
                        {
                            ThreadStart ts = RefreshVersion;
                            Thread t = new Thread(ts);
                            t.Start();
                        }
                        Thread.Sleep(50);
                        if (GlobalsMfc.Schema != null)
                        {
                            // Saves either every 300 counts or at once when the schema sets
                            // SaveFlashConfigPack; the flag is cleared before the asynchronous
                            // save starts.
                            if (counter % (5 * 60 / checkTimefactor) == 0 || GlobalsMfc.Schema.SaveFlashConfigPack)
                            {
                                GlobalsMfc.Schema.SaveFlashConfigPack = false;
                                SchemaMgr.SaveConfigToFlashAsyncP();
                            }
                        }
                        Thread.Sleep(50);
                        if (counter % (5 / checkTimefactor) == 0)
                        {
                            CheckSchema();
                        }
                        Thread.Sleep(50);
                        // 140 does not divide 3600, so around the hourly reset the gap changes:
                        // the check fires at 3500, counter resets at 3600, and the next check
                        // comes at count 140, 240 iterations later.
                        if (counter % (140 / checkTimefactor) == 0)
                        {
                            CheckCommunicationClient();
                        }
                        Thread.Sleep(50);
                        if (counter % (30 / checkTimefactor) == 0)
                        {
                            CheckInterfaces();
                        }
                        Thread.Sleep(50);
                        if (counter % (1 * 60 / checkTimefactor) == 0)
                        {
                            LED.CheckWarning();
                        }
                    }
                    else
                    {
                        // During startup WaitForSchemaOrLoad owns loading, so nothing is logged or
                        // restarted here.
                        if (!_isStarting)
                        {
                            if (SchemaMgr.NewSchema != null)
                            {
                                LogMfc.Debug("Running checks not necessary because newSchema not empty!");
                            }
                            else if (GlobalsMfc.Schema == null)
                            {
                                LogMfc.Debug("Running checks not necessary because Schema is empty!");
                            }
                            else if (GlobalsMfc.Schema.IsLoading)
                            {
                                LogMfc.Debug("Running checks not necessary because Schema is loading!");
                            }
                            else if (!GlobalsMfc.Schema.IsRunning)
                            {
                                LogMfc.Debug("Running checks not necessary because Schema is not running!");
                                _tempNotRunningCount++;
                                // Restarts only after 121 consecutive not-running iterations,
                                // about two minutes, and then starts counting again from 0.
                                if (_tempNotRunningCount > 120)
                                {
                                    _tempNotRunningCount = 0;
                                    LogMfc.Debug("Schema will be restarted because it is not running!");
                                    SchemaMgr.Start();
                                }
                            }
                        }
                    }
                    // This is where a schema stored in SchemaMgr.NewSchema by SetNewSchemaToLoad
                    // is actually loaded. It runs in every state, startup included, unless a load
                    // is already in progress.
                    if (SchemaMgr.NewSchema != null && !SchemaMgr.IsLoadingNewSchema)
                    {
                        LogMfc.Debug("Start loading new schema...");
                        SchemaMgr.LoadNewSchemaAsync();
                    }
                    // Runs whatever the schema's state, so a dead server thread is restarted even
                    // with no schema.
                    if (counter % (2 * 60 / checkTimefactor) == 0)
                    {
                        CheckCommunicationServer();
                    }
                    Thread.Sleep(50);
                    if (counter % (1 * 60 / checkTimefactor) == 0)
                    {
                        LogMfc.Debug(DateTime.Now.ToString() + " Micro: Releaseing resources..");
                        GC.Collect();
                    }
                    Thread.Sleep(50);
                    // Every 600 counts, an invalid license leads to the schema's COM ports being
                    // disconnected.
                    if (counter % (10 * 60 / checkTimefactor) == 0 && !LicenseKey.IsValid())
                    {
                        LogMfc.Debug("Service is not activated!");
                        if (GlobalsMfc.Schema != null)
                        {
                            GlobalsMfc.Schema.DisconnectComPorts();
                        }
                    }
                    // Every period divides 3600 except 140, so apart from the client check the
                    // cycle starts over cleanly.
                    if (counter % (1 * 60 * 60 / checkTimefactor) == 0)
                    {
                        counter = 0;
                    }
                }
                catch (Exception innerException)
                {
                    try
                    {
                        MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "Micro Main Loop", innerException);
                    }
                    catch (Exception e)
                    {
                        LogMfc.Debug("EX1: " + innerException.Message + "; EX2: " + e.Message);
                    }
                }
            }
            LogMfc.Debug("WorkerThread stopped!");
        }

        /// <summary>
        /// Every 30 counts, walks the schema's COM ports, holding each port's ConnectInfo lock. A
        /// NoComPort placeholder is rebuilt from its ConnectInfo, and if a real port results it is
        /// swapped into the list and the schema is restarted. Real ports are reconnected. An error
        /// on one port is logged and the walk moves to the next port.
        /// </summary>
        private static void CheckInterfaces()
        {
            if (GlobalsMfc.Schema != null && GlobalsMfc.Schema.IsRunning)
            {
                try
                {
                    LogMfc.Debug(DateTime.Now.ToString() + " Framework: Checking interfaces...");
                    for (int i = 0; i < GlobalsMfc.Schema.ComPorts.Count; i++)
                    {
                        IComPortMfc comPort = GlobalsMfc.Schema.ComPorts[i];
                        MonitorExt.Enter(comPort.ConnectInfo.LockObject);
                        try
                        {
                            if (comPort is NoComPort)
                            {
                                LogMfc.Debug(DateTime.Now.ToString() + " Framework: Check if exists ComPort " + comPort.ConnectInfo.DetailName);
                                IComPortMfc newComPort = comPort.ConnectInfo.ToComPort();
                                if (!(newComPort is NoComPort))
                                {
                                    GlobalsMfc.Schema.ComPorts.Remove(comPort);
                                    GlobalsMfc.Schema.ComPorts.Add(newComPort);
                                    Restart("COM-Port-Connected");
                                }
                            }
                            else
                            {
                                comPort.ReConnect();
                                LogMfc.Debug(DateTime.Now.ToString() + " Framework: " + comPort.ConnectInfo.DetailName + " checked!");
                            }
                        }
                        catch (Exception)
                        {
                            LogMfc.Debug(DateTime.Now.ToString() + " Framework: Error at checking interface " + comPort.ConnectInfo.DetailName);
                        }
                        finally
                        {
                            Monitor.Exit(comPort.ConnectInfo.LockObject);
                        }
                    }
                    LogMfc.Debug(DateTime.Now.ToString() + " Framework: Checking interfaces finished");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Holds the message sent when the server thread was found dead, so that one outage gives
        /// one message; it is cleared once the thread is alive again.
        /// </summary>
        private static MessageItem _miServerInactive;
        /// <summary>
        /// Every 120 counts, restarts the server on a separate thread if its thread has stopped.
        /// RestartServer waits 5 seconds, and that wait does not hold up the worker loop.
        /// </summary>
        private static void CheckCommunicationServer()
        {
            if (Server != null)
            {
                if (ServerThread != null && ServerThread.IsAlive)
                {
                    if (_miServerInactive != null)
                    {
                        _miServerInactive = null;
                    }
                }
                else
                {
                    if (_miServerInactive == null)
                    {
                        _miServerInactive = MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.sngString, "Server", "Server");
                    }
                    ThreadStart tsp = RestartServer;
                    Thread t = new Thread(tsp);
                    t.Start();
                }
                LogMfc.Debug(DateTime.Now.ToString() + " Micro: Server checked!");
            }
        }

        /// <summary>
        /// Stops the server, aborts its thread and waits 5 seconds before starting Server.Start on
        /// a fresh thread.
        /// </summary>
        private static void RestartServer()
        {
            if (ServerThread != null)
            {
                Server.Stop("RestartServer");
                ServerThread.Abort();
                Thread.Sleep(5000);
            }
            // A thread runs once: the server starts again on a new one.
            ServerThread = new Thread(Server.Start);
            ServerThread.Start();
        }

        /// <summary>
        /// Every 140 counts, only when the schema is online and the client is not starting. Under
        /// the client's StartLock, a dead data thread leads to a restart on a new thread.
        /// Otherwise, if the last successful config is older than CommunicationClientInactiveTime
        /// hours, that is logged only; for example, at 12:00 with 6 hours, anything before 06:00
        /// counts.
        /// </summary>
        private static void CheckCommunicationClient()
        {
            if (Client != null && GlobalsMfc.Schema.IsOnline)
            {
                if (!Client.IsStarting)
                {
                    MonitorExt.Enter(Client.StartLock);
                    try
                    {
                        if (Client.DataThread == null || !Client.DataThread.IsAlive)
                        {
                            ThreadStart tsp = RestartClient;
                            Thread t = new Thread(tsp);
                            t.Start();
                        }
                        else if (CommunicationClientInactiveTime > 0)
                        {
                            long lastSucceeded = Client.LastConfigSucceeded;
                            DateTime now = DateTime.Now;
                            now = now.AddHours(-CommunicationClientInactiveTime);
                            // LastConfigSucceeded is compared against DateTime ticks, so it must
                            // hold a DateTime.Ticks value.
                            if (lastSucceeded < now.Ticks)
                            {
                                now = DateTime.Now;
                                LogMfc.Debug(now.ToString() + " Micro: No connection to server possible - Restart required!?");
                            }
                        }
                        DateTime timeStamp = DateTime.Now;
                        LogMfc.Debug(timeStamp.ToString() + " Micro: Client checked!");
                    }
                    finally
                    {
                        Monitor.Exit(Client.StartLock);
                    }
                }
                else
                {
                    DateTime timeStamp = DateTime.Now;
                    LogMfc.Debug(timeStamp.ToString() + " Micro: No Client Check necessary because Client is starting!");
                }
            }
            else
            {
                DateTime timeStamp = DateTime.Now;
                LogMfc.Debug(timeStamp.ToString() + " Micro: No Client Check necessary!");
            }
        }

        /// <summary>
        /// Reports the restart as a schema message, then stops and starts the client on the calling
        /// thread; callers run it on a new thread.
        /// </summary>
        private static void RestartClient()
        {
            MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.sngString, new string[] { "Client", "Client" }, true);
            Client.Stop();
            Client.Start();
        }

        private static void StopClient()
        {
            Client.Stop();
        }

        /// <summary>
        /// Every 5 counts, and only with a valid license and enough points, looks at how long ago
        /// the command queue last ran a command. Over 60 seconds, for example 90, the schema is
        /// restarted. Between 10 and 60 seconds, for example 30, the queue is started again. Under
        /// 10 seconds nothing is done.
        /// </summary>
        private static void CheckSchema()
        {
            bool pollForState = false;
            DateTime tenSecAgo = DateTime.Now.AddSeconds(-10.0);
            DateTime oneMinAgo = DateTime.Now.AddSeconds(-60.0);
            if (IsActivated && GlobalsMfc.Schema.HasEnoughPoints && GlobalsMfc.Schema.CommandQueue.LastCommandTime < oneMinAgo)
            {
                MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.sngString, "Polling", "Schema");
                pollForState = true;
            }
            else if (IsActivated && GlobalsMfc.Schema.HasEnoughPoints && GlobalsMfc.Schema.CommandQueue.LastCommandTime < tenSecAgo)
            {
                LogMfc.Debug(DateTime.Now.ToString() + " CommandQueue has nothing to do! ");
                _activateWatchdogAgain = true;
                GlobalsMfc.Schema.CommandQueue.Start();
            }
            else if (_activateWatchdogAgain)
            {
                _activateWatchdogAgain = false;
            }
            if (pollForState)
            {
                Restart("Polling");
            }
            LogMfc.Debug("Micro: Schema checked!");
        }

        /// <summary>
        /// Stops the schema and frees its COM ports, and resets the client's ticks if it is online
        /// and running. It then waits 5 seconds, reinitialises the COM ports and starts the schema
        /// again, sending a message at each stage. It blocks the caller for at least those 5
        /// seconds.
        /// </summary>
        private static void Restart(string reason)
        {
            MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStops, reason);
            GlobalsMfc.Schema.Stop();
            MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStopped, "Schema");
            GlobalsMfc.Schema.DisconnectComPorts();
            if (Client != null && GlobalsMfc.Schema.IsOnline && Client.IsRunning)
            {
                Client.ResetTicks();
            }
            Thread.Sleep(5000);
            MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaReload);
            GlobalsMfc.Schema.InitializeAndSimulateComPorts();
            GlobalsMfc.Schema.Start();
            MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStarted, "Schema");
        }

        /// <summary>
        /// Does nothing unless Start was given a service. It stops the schema and frees its ports,
        /// each step ignoring its own errors, then runs shutdown.exe with -r -f -t 0, which
        /// restarts Windows at once and forces applications to close.
        /// </summary>
        private static void Reboot()
        {
            if (_service != null)
            {
                try
                {
                    if (GlobalsMfc.Schema != null)
                    {
                        LogMfc.Debug("Stop: Schema..");
                        MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStops, "Service Stop");
                        GlobalsMfc.Schema.Stop();
                        MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.SchemaStopped, "Schema");
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    GlobalsMfc.Schema.DisconnectComPorts();
                }
                catch (Exception)
                {
                    
                }
                ProcessStartInfo start = new ProcessStartInfo
                {
                    FileName = "shutdown.exe",
                    Arguments = "-r -f -t 0",
                    CreateNoWindow = true
                };
                Process.Start(start);
            }
        }

        private static bool Server_IsLicenseActiveFunction()
        {
            return LicenseKey.IsValid();
        }

        /// <summary>
        /// The event's sender is the new NetworkConfiguration; the server's network manager writes
        /// it.
        /// </summary>
        private static void Server_NetworkConfigChanged(object sender)
        {
            NetworkConfiguration networkConfiguration = (NetworkConfiguration)sender;
            Server.NetworkManager.WriteConfig(networkConfiguration);
        }

        private static void Server_TimeConfigChanged(object sender)
        {
        }

        /// <summary>
        /// Unlike the client path, the result of the merge is passed back to the server.
        /// </summary>
        private static bool Server_ConfigLoadedFunction(Stream configPack)
        {
            bool result = LoadMergeConfigPack(configPack);
            ThreadManager.Wait4Single();
            return result;
        }

        private static bool Server_FirmwareLoadedFunction(byte[] firmware)
        {
            return true;
        }

        /// <summary>
        /// Designer schemas carry no RSS data, so null leaves SchemaMgr.NewSchemaRSS as it was.
        /// </summary>
        private static bool Server_SchemaLoadedFunction(byte[] schema)
        {
            return SetNewSchemaToLoad(schema, null);
        }

        /// <summary>
        /// Takes the Server lock and then _loadLock, the same order LoadMergeConfigPack uses when
        /// it calls this while already holding Server. While starting, only the first schema is
        /// taken; once started, every schema is taken. _receivedSchema is true in every branch by
        /// the time of the return, so the result is true.
        /// </summary>
        private static bool SetNewSchemaToLoad(byte[] schema, byte[] schemaRSS)
        {
            MonitorExt.Enter(Server);
            MonitorExt.Enter(_loadLock);
            try
            {
                if (!_isStarting || !_receivedSchema)
                {
                    _receivedSchema = true;
                    LogMfc.Debug("Loading received Schema..");
                    // A first byte of 0 or 1 together with a second byte from 5 to 7 makes the
                    // copy start at index 1 with length Length - 1, which covers the bytes after
                    // the first one. Any other array is stored as it is. An array shorter than two
                    // bytes throws here.
                    if ((schema[0] == 0 || schema[0] == 1) && schema[1] < 8 && schema[1] > 4)
                    {
                        SchemaMgr.NewSchema = ArrayExt.CopyFromByteArray(schema, 1, schema.Length - 1);
                    }
                    else
                    {
                        SchemaMgr.NewSchema = schema;
                    }
                    if (schemaRSS != null)
                    {
                        SchemaMgr.NewSchemaRSS = schemaRSS;
                    }
                }
                return _receivedSchema;
            }
            finally
            {
                Monitor.Exit(_loadLock);
                Monitor.Exit(Server);
            }
        }

        /// <summary>
        /// Clears the flag that both WaitForSchemaOrLoad and DoWork test; after this,
        /// SetNewSchemaToLoad takes every schema.
        /// </summary>
        public static void LoadedSchemaStarted()
        {
            _isStarting = false;
        }

        /// <summary>
        /// Ignores the merge result and always reports success back to the client.
        /// </summary>
        private static bool Client_ConfigLoadedFunction(Stream configPack)
        {
            LoadMergeConfigPack(configPack);
            ThreadManager.Wait4Single();
            return true;
        }

        /// <summary>
        /// Returns false without locking if no schema exists. It holds Client and Server for the
        /// whole merge, and GlobalsMfc.LockObject only while LoadConfigPack runs. LoadConfigPack
        /// returns the restart flag and fills by ref the trace setting, reboot request, embedded
        /// schema and RSS data, and Modbus-slave request, and these are acted on in that order. Any
        /// exception is reported as LoadSchemaFailed and gives false.
        /// </summary>
        private static bool LoadMergeConfigPack(Stream stream)
        {
            if (GlobalsMfc.Schema == null)
            {
                return false;
            }
            MonitorExt.Enter(Client);
            MonitorExt.Enter(Server);
            bool returnValue = false;
            try
            {
                bool restart = false;
                bool unusedFlag = false;
                bool reboot = false;
                bool startModbusSlave = false;
                byte[] byteTemp = null;
                byte[] byteTempRss = null;
                // Saved before loading so that a hostname changed by the pack can be found
                // afterwards and the client restarted.
                string oldClientHostname = string.Copy(GlobalsMfc.Schema.ClientHostname);
                ConfigPack configPack = ConfigPack.Create(GlobalsMfc.Schema.Serializer, stream);
                ThreadManager.Wait4Single();
                MonitorExt.Enter(GlobalsMfc.LockObject);
                try
                {
                    restart = GlobalsMfc.Schema.LoadConfigPack(configPack, ref Trace, ref unusedFlag, ref byteTemp, ref byteTempRss, ref reboot, ref startModbusSlave);
                }
                finally
                {
                    Monitor.Exit(GlobalsMfc.LockObject);
                }
                ThreadManager.Wait4Single();
                if (reboot)
                {
                    Reboot();
                }
                // An embedded schema is queued like one from the designer and loaded later by the
                // worker loop.
                if (byteTemp != null && byteTemp.Length != 0)
                {
                    SetNewSchemaToLoad(byteTemp, byteTempRss);
                }
                // Trace may have been changed through the ref argument, so the new value is pushed
                // to server and client.
                SetNetworkTrace();
                ThreadManager.Wait4Single();
                ThreadManager.Wait4Single();
                if (restart)
                {
                    SchemaMgr.SaveConfigToFlashAsyncPForce();
                }
                if (startModbusSlave)
                {
                    GlobalsMfc.Schema.StartModbusSlave();
                }
                // A new hostname restarts the client; otherwise an online schema starts it, and an
                // offline one stops it. Restarting and stopping run on new threads, but the online
                // case calls Start directly while the locks are held.
                if (oldClientHostname != GlobalsMfc.Schema.ClientHostname)
                {
                    if (Client != null)
                    {
                        ThreadStart tsp2 = RestartClient;
                        Thread t2 = new Thread(tsp2);
                        t2.Start();
                    }
                }
                else if (GlobalsMfc.Schema.IsOnline)
                {
                    Client.Start();
                }
                else if (Client != null)
                {
                    ThreadStart tsp3 = StopClient;
                    Thread t3 = new Thread(tsp3);
                    t3.Start();
                }
                returnValue = true;
            }
            catch (Exception ex)
            {
                returnValue = false;
                MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.LoadSchemaFailed, ex);
            }
            finally
            {
                Monitor.Exit(Server);
                Monitor.Exit(Client);
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the shared Trace flag to the server and, if present, the client; Server must
        /// already be set, as it is once Start has run.
        /// </summary>
        private static void SetNetworkTrace()
        {
            Server.Trace = Trace;
            if (Client != null)
            {
                Client.Trace = Trace;
            }
        }
    }
}
