/*
 * Connects an IServer transport to a CommDataServerMulti. Each received request goes to
 * ProcessDataServer.ProcessType with the client's connection properties and is sorted into a
 * TrafficType. The answer is sent back through the transport, and the in and out byte counts are
 * reported with UpdateTraffic. Per-client retry fields in ClientData track repeated failures, and
 * the resulting outcome string picks the log level. Every request records its remote address with
 * a timestamp in readyEvents, and a timer started in Start prunes stale entries; both sides lock
 * that dictionary. Optional Windows performance counters count requests while PerformanceCounting
 * is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Core;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Model.Communication
{

    [Obsolete("Verwendet der neue Multiserver nicht mehr! Wurde ersetzt durch CommDataServerMulti2")]
    public class CommWebServer
    {
        private IServer httpServer;
        private CommDataServerMulti ProcessDataServer;

        private System.Diagnostics.PerformanceCounter performanceBandedTrafficUpload;
        private System.Diagnostics.PerformanceCounter performanceBandedTrafficUploadSec;
        private System.Diagnostics.PerformanceCounter performanceBandedTrafficDownload;
        private System.Diagnostics.PerformanceCounter performanceBandedTrafficDownloadSec;
        private bool traceActive = false;
        /// <summary>
        /// Time of the latest request per remote address; httpServer_EnqueueReadyEvent writes it
        /// and httpServer_cleanupTimer prunes it, each while holding a lock on the dictionary
        /// itself.
        /// </summary>
        private Dictionary<string, DateTime> readyEvents = new Dictionary<string, DateTime>();
        private SerializeMfc CCSerialize = new SerializeMfc(true);

        /// <summary>
        /// Created in Start and disposed unconditionally in Stop, so Stop needs a prior Start.
        /// </summary>
        private System.Threading.Timer cleanupTimer;

        public CommWebServer(IServer server, CommDataServerMulti commDSM)
        {
            this.ProcessDataServer = commDSM;

            //Real-Client-Serializer für die Message um den Webclient zu erkennen
            this.CCSerialize.SERVERMODE = true;

            LogMfc.Trace2Debug = true;

            httpServer = server;
            // DataReceived carries real requests; DataDummyReceived only gets an empty Disconnect
            // answer.
            httpServer.DataReceived += new DataReceivedDelegate(httpServer_DataReceived);
            httpServer.DataDummyReceived += new DataReceivedDelegate(httpServer_DataDummyReceived);
        }

        #region Properties

        public bool Trace { get { return this.traceActive; } set { this.traceActive = value; } }
        public bool PerformanceCounting { get { return ProcessDataServer.PerformanceCounting; } set { ProcessDataServer.PerformanceCounting = value; } }
        /// <summary>
        /// The as-cast gives null when the inner server's Languages is not a
        /// List&lt;ResourceDictionary&gt;.
        /// </summary>
        public List<ResourceDictionary> Languages { get { return ProcessDataServer.Languages as List<ResourceDictionary>; } }

        #endregion Properties

        #region Performance Counter

        protected void SetupPerformanceCounters()
        {
            try
            {
                // The category is deleted and rebuilt on every setup, so its counter definitions
                // always match the collection built below and earlier values are discarded.
                if (System.Diagnostics.PerformanceCounterCategory.Exists("VWS-BandendTraffic"))
                {
                    System.Diagnostics.PerformanceCounterCategory.Delete("VWS-BandendTraffic");
                }

                if (!System.Diagnostics.PerformanceCounterCategory.Exists("VWS-BandendTraffic"))
                {
                    System.Diagnostics.CounterCreationDataCollection counterDataCollection = new System.Diagnostics.CounterCreationDataCollection();

                    #region Upload (Out-Byte)
                    // Sent und Recv - Banded-Traffic
                    System.Diagnostics.CounterCreationData cntSent = new System.Diagnostics.CounterCreationData("Traffic-Out-Byte", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32);
                    System.Diagnostics.CounterCreationData cntSentSec = new System.Diagnostics.CounterCreationData("Traffic-Out-Byte/Sec", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32);
                    counterDataCollection.Add(cntSent);
                    counterDataCollection.Add(cntSentSec);
                    #endregion

                    #region Download (In-Byte) 
                    System.Diagnostics.CounterCreationData cntBanded = new System.Diagnostics.CounterCreationData("Traffic-In-Byte", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32);
                    System.Diagnostics.CounterCreationData cntBandedSec = new System.Diagnostics.CounterCreationData("Traffic-In-Byte/Sec", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32);
                    counterDataCollection.Add(cntBanded);
                    counterDataCollection.Add(cntBandedSec);
                    #endregion


                    System.Diagnostics.PerformanceCounterCategory.Create("VWS-BandendTraffic", "Control-System-Traffic",
                        System.Diagnostics.PerformanceCounterCategoryType.MultiInstance, counterDataCollection);
                }

                //Banded-Traffic
                this.performanceBandedTrafficUploadSec = new PerformanceCounter("VWS-BandendTraffic", "Traffic-Out-Byte/Sec", false);
                this.performanceBandedTrafficUpload = new PerformanceCounter("VWS-BandendTraffic", "Traffic-Out-Byte", false);
                this.performanceBandedTrafficDownload = new PerformanceCounter("VWS-BandendTraffic", "Traffic-In-Byte", false);
                this.performanceBandedTrafficDownloadSec = new PerformanceCounter("VWS-BandendTraffic", "Traffic-In-Byte/Sec", false);

                // The counters are opened writable (readOnly false), which allows every raw value
                // to be reset to zero here.
                this.performanceBandedTrafficUploadSec.RawValue = 0;
                this.performanceBandedTrafficUpload.RawValue = 0;
                this.performanceBandedTrafficDownload.RawValue = 0;
                this.performanceBandedTrafficDownloadSec.RawValue = 0;
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so Start carries on whether or not the
                // counters were created.
                Log.Error("Init Performance-Counter:", ex);
            }
        }

        #endregion Performance Counter

        public virtual void Start()
        {
            // This raises the priority of the whole process, not just this server.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;

            if (this.PerformanceCounting)
            {
                this.SetupPerformanceCounters();
            }

            // The data server starts before the transport, so no request can reach ProcessType
            // before the data server runs.
            this.ProcessDataServer.Start();
            this.httpServer.Start();

            // A due time of 0 runs the first cleanup at once; the period is 5 * 60 * 1000 = 300000
            // ms, five minutes.
            this.cleanupTimer = new System.Threading.Timer(this.httpServer_cleanupTimer, null, 0, 5 * 60 * 1000);

            if (this.Trace)
            {
                LogMfc.Debug(String.Format("Webserver:{0} - RUNING", this.httpServer.EndPoint));
            }
        }

        public virtual void Stop()
        {
            if (this.PerformanceCounting)
            {
                // Shutdown runs in reverse of Start: counters, timer, transport, address table,
                // then the data server, so the transport stops taking requests before the data
                // server stops.
                this.httpServer_ResetPerfCounter();
            }

            this.cleanupTimer.Dispose();

            this.httpServer.Stop();
            this.readyEvents.Clear();

            this.ProcessDataServer.Stop();

            if (this.Trace)
            {
                LogMfc.Debug("Webserver ::>> Server stopped");
            }
        }

        #region Helper

        private void httpServer_ResetPerfCounter()
        {
            this.performanceBandedTrafficDownload.RemoveInstance();
            this.performanceBandedTrafficDownloadSec.RemoveInstance();
            this.performanceBandedTrafficUpload.RemoveInstance();
            this.performanceBandedTrafficUploadSec.RemoveInstance();
        }

        /// <summary>
        /// Expired keys are collected in remList and removed after the loop, because removing from
        /// a Dictionary while enumerating it throws InvalidOperationException. For example, an
        /// address last seen at 10:00 is dropped by the first run after 10:06; with a five-minute
        /// period, an idle address disappears between 6 and 11 minutes after its last request.
        /// </summary>
        void httpServer_cleanupTimer(Object state)
        {
            MonitorExt.Enter(this.readyEvents);
            try
            {
                List<string> remList = new List<string>();
                foreach (KeyValuePair<string, DateTime> e in this.readyEvents)
                {
                    if (e.Value.AddMinutes(6) < DateTime.Now)
                    {
                        LogMfc.Debug("RG-" + e.Key + "::>> REMOVE");
                        remList.Add(e.Key);
                    }
                }

                if (remList.Count > 0)
                {
                    foreach (string item in remList)
                    {
                        this.readyEvents.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Cleanup Timer Error:", ex);
            }
            finally
            {
                // Releases the lock taken at the top of the method even if pruning throws.
                System.Threading.Monitor.Exit(this.readyEvents);
            }
        }

        void httpServer_DataDummyReceived(ClientData cData, string remoteAddress)
        {
            // Dummy requests get Disconnect with an empty payload and bypass ProcessDataServer,
            // the counters, readyEvents and traffic reporting.
            try
            {
                MessageType returnType = MessageType.Disconnect;
                byte[] returnValue = new byte[0];

                cData.CCP.SetResponse(returnType, returnValue);
                httpServer.Send(cData, Trace);
            }
            catch (Exception ex)
            {
                Log.Error("Send - Dummy Response:", ex);
            }
        }

        void httpServer_DataReceived(ClientData cData, string remoteAddress)
        {
            if (PerformanceCounting)
            {
                // Each counter is incremented once per request, so these count requests rather
                // than bytes.
                performanceBandedTrafficUpload.Increment();
                performanceBandedTrafficUploadSec.Increment();
            }

            TrafficType trafficType;

            // The stopwatch covers processing and sending, so the timeout warnings below include
            // send time.
            Stopwatch sw = Stopwatch.StartNew();

            Exception ex = null;
            try
            {
                // The address is stamped before processing, so even a request whose processing
                // throws counts as recent.
                this.httpServer_EnqueueReadyEvent(remoteAddress);
                // ProcessType leaves its answer in cData.CCP; the switch below only classifies the
                // request for traffic statistics and logging and never changes that answer.
                ProcessDataServer.ProcessType(cData.ReadType, cData.ReadValue, remoteAddress, cData.CCP);

                switch (cData.ReadType)
                {
                    case MessageType.CommVersionRequest:
                        trafficType = TrafficType.Other;
                        if (Trace) { LogMfc.Debug("RG-" + remoteAddress + "::>>" + " DB-Verfahren->Version->" + cData.CCP.UseVersion.ToString()); }
                        break;
                    case MessageType.ConfigurationPack:
                        trafficType = TrafficType.Visualization;
                        break;
                    case MessageType.DataPack:
                        trafficType = TrafficType.Statistic;
                        break;
                    case MessageType.MessagePack:
                    case MessageType.MultiMessagePack:
                        trafficType = TrafficType.Message;
                        break;
                    case MessageType.ConfigPack:
                        trafficType = TrafficType.Config;
                        break;
                    case MessageType.ServerIPRequest:
                        trafficType = TrafficType.Other;
                        Log.Info("RG-" + remoteAddress + ":: ServerIPRequest");
                        break;
                    case MessageType.DataPointsPack:
                        trafficType = TrafficType.Statistic;
                        break;
                    case MessageType.PointsPack:
                    case MessageType.NetworkPack:
                        trafficType = TrafficType.Other;
                        break;
                    default:
                        Log.Error("RG-" + remoteAddress + "->Invalid Type->" + cData.ReadType.ToString() + "-No response found!");
                        // An unknown type is only marked Invalid; whatever answer ProcessType left
                        // in cData.CCP is still sent below.
                        trafficType = TrafficType.Invalid;
                        break;
                }
            }
            catch (Exception ex1)
            {
                trafficType = TrafficType.Invalid;
                // The connection properties are marked failed before the retry accounting below
                // reads their response type.
                cData.CCP.ResponseFailed();
                ex = ex1;
            }

            // If httpServer_RestoreRetry throws, sRetry becomes "NONE:ERROR"; if only the send
            // throws it becomes, say, "RETRY:ERROR". Both end in the Warn branch, and toSend stays
            // 0.
            string sRetry = "NONE";
            int toSend = 0;
            try
            {
                sRetry = httpServer_RestoreRetry(cData);
                toSend = httpServer_SendResponse(cData);
            }
            catch (Exception ex2)
            {
                sRetry += ":ERROR";
                ex = ex2;
            }

            sw.Stop();

            // The two thresholds are independent: 6000 ms logs one warning, while 30000 ms logs
            // both.
            if (sw.ElapsedMilliseconds > 5000)
            {
                Log.Warn("RG-" + remoteAddress + "->" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + "-" + cData.ReadType + ":" + "-WARN-@Send-Data-Timeout->" + sw.ElapsedMilliseconds.ToString());
            }

            if (sw.ElapsedMilliseconds > 25000)
            {
                Log.Warn("RG-" + remoteAddress + "->" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + "-" + cData.ReadType + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() +
                    "-" + "->>ERROR-@Send-Data-Max-Timeout->" + sw.ElapsedMilliseconds.ToString());
            }


            // The in-byte count is the payload length plus one, so a 100-byte ReadValue is
            // reported as 101; out bytes come from Send, or 0 if sending threw.
            ProcessDataServer.UpdateTraffic(new UpdateTrafficParameter()
            {
                ControlSystemId = cData.CCP.CsGuid,
                Type = trafficType,
                TrafficOutBytes = toSend,
                TrafficInBytes = cData.ReadValue.Length + 1
            });

            string trace = "RG-" + cData.Key + "->".ToString() + cData.ReadType.ToString() + ":" + sRetry;
            // "SUCCUSS" is logged at debug level and only while Trace is on, "FAIL" as an error,
            // and every other outcome ("NEW", "RETRY", "NONE" or anything ending in ":ERROR") as a
            // warning.
            if (sRetry == "SUCCUSS")
            {
                if (Trace)
                {
                    Log.Debug(trace);
                }
            }
            else if (sRetry == "FAIL")
            {
                if (ex != null)
                {
                    Log.Error(trace, ex);
                }
                else
                {
                    Log.Error(trace);
                }
            }
            else
            {
                if (ex != null)
                {
                    Log.Warn(trace, ex);
                }
                else
                {
                    Log.Warn(trace);
                }
            }
        }

        private static string httpServer_RestoreRetry(ClientData cData)
        {
            // The retry state is kept per client in cData.ErrorHash and cData.ErrorCount. Starting
            // from count 0, a first failure with a new hash gives "NEW" and count 1, a repeat with
            // the same hash gives "RETRY" and count 2, and the next repeat gives "FAIL".
            string sRetry = "NONE";
            if (cData.CCP.ResponseType == MessageType.ResponseFailed)
            {
                // The request type hash and the payload hash are combined with XOR to identify a
                // repeat of the same failing request.
                int errorHash = cData.ReadType.GetHashCode() ^ cData.ReadValue.GetHashCode();

                if (errorHash == cData.ErrorHash)
                {
                    if (cData.ErrorCount >= 2)
                    {
                        sRetry = "FAIL";
                        // On "FAIL" the failed response is switched to OK before it is sent, and
                        // the retry state is cleared so the next failure starts again at "NEW".
                        cData.CCP.ResponseOk();

                        cData.ErrorHash = 0;
                        cData.ErrorCount = 0;
                    }
                    else
                    {
                        sRetry = "RETRY";
                        cData.ErrorCount++;
                    }
                }
                else
                {
                    sRetry = "NEW";
                    cData.ErrorCount++;
                    cData.ErrorHash = errorHash;
                }
            }
            else
            {
                // Any response that is not ResponseFailed clears the retry state.
                cData.ErrorHash = 0;
                cData.ErrorCount = 0;

                sRetry = "SUCCUSS";
            }

            return sRetry;
        }

        private int httpServer_SendResponse(ClientData cData)
        {
            // Send returns the number of bytes sent, which DataReceived reports as
            // TrafficOutBytes.
            return httpServer.Send(cData, Trace);
        }

        private void httpServer_EnqueueReadyEvent(string remoteAddress)
        {
            MonitorExt.Enter(this.readyEvents);
            try
            {
                // The first request from an address adds an entry, and later requests overwrite
                // its timestamp.
                if (!this.readyEvents.ContainsKey(remoteAddress))
                {
                    this.readyEvents.Add(remoteAddress, DateTime.Now);
                }
                else
                {
                    this.readyEvents[remoteAddress] = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Log.Error("ReadyEvent hinzufügen:", ex);
            }
            finally
            {
                System.Threading.Monitor.Exit(this.readyEvents);
            }
        }

        #endregion Helper
    }
}
