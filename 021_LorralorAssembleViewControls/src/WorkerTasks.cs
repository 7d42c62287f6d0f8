/*
 * Runs the tool's long operations on BackgroundWorker threads and shows their steps as rows of a
 * shared TaskList dialog. The operations are web uploads and downloads, save-as, statistic upload,
 * and export to or import from a controller over TCP, serial ports or an SD card. Run methods are
 * called on the UI thread; each renews the upload client, opens a fresh TaskList, starts a worker
 * and shows the dialog modally. For controller links the worker connects, then blocks on
 * connectionEvent while the comm clients' events drive the exchange, until FinishExport or
 * FinishImport stores the outcome in succeeded and releases it. Progress code: -1 appends a row,
 * int.MaxValue marks every unfinished row, and any other number addresses a row by position.
 */
using _4CReeS.Win.UI;
using Lorralor.Assemble.Model.Backup;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.EventArgs;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Setup;
using Lorralor.Assemble.View.Controls.Settings;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel.Server;
using Lorralor.Assemble.ViewModel.Serializer;
using Lorralor.Assemble.ViewModel.Services;
using Lorralor.Assemble.ViewModel.UploadService;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Core.Encryption;
using Lorralor.Core.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using MessageType = Lorralor.Assemble.Model.Communication.MessageType;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Static, so all state below is shared by every caller and every worker. Only one export and
    /// one import can be tracked at a time, because currentExport, currentImport, succeeded,
    /// finished and connectionEvent each exist once.
    /// </summary>
    public static class WorkerTasks
    {
        /// <summary>
        /// Full serializer (forOnlyFb false); used here to wrap the point-pool ID bytes sent with
        /// PointCountIdRequested.
        /// </summary>
        private static SerializeMfc serializer;

        /// <summary>
        /// Serializer built with forOnlyFb true. It writes the schema sent with SetSchema and the
        /// ConfigPack that carries the visualization in the bootloader path.
        /// </summary>
        private static SerializeMfc functionBlockSerializer;

        /// <summary>
        /// Web-service client shared by every worker. RenewClient replaces it before each run,
        /// either with the default instance or with one for the schema's ActiveCustomerServiceUrl.
        /// A worker uses whatever client was current when its Run method started, except that the
        /// upload worker renews it per template.
        /// </summary>
        private static UploadServiceClient uploadClient;

        /// <summary>
        /// Progress dialog of the current run. ProgressChanged handlers write into its TaskItems by
        /// index, so a row must already exist, added by a -1 report or by the caller, before a
        /// numbered report for it arrives.
        /// </summary>
        private static TaskList taskList;

        /// <summary>
        /// One worker per operation. RunWorkerAsync throws InvalidOperationException while that
        /// worker is still busy, so the same operation cannot run twice at once.
        /// </summary>
        private static BackgroundWorker downloadWorker;

        private static BackgroundWorker uploadWorker;

        private static BackgroundWorker statisticWorker;

        private static BackgroundWorker saveAsWorker;

        private static BackgroundWorker exportWorker;

        private static BackgroundWorker importWorker;

        private static BackgroundWorker multiExportWorker;

        /// <summary>
        /// Starts signaled. ExportWorker_RunWorkerCompleted sets it when MultiExport is true,
        /// marking the end of one export in a multi-export run; being auto-reset, each Set releases
        /// one waiter.
        /// </summary>
        private static readonly AutoResetEvent multiExportDone;

        /// <summary>
        /// When true, a finished export signals multiExportDone instead of switching the dialog's
        /// buttons.
        /// </summary>
        public static bool MultiExport = false;

        /// <summary>
        /// Raised just before the bootloader-path visualization pack is sent, and cleared by
        /// OnConfigLoadedReceived. That handler therefore acts on the ConfigLoaded reply to this
        /// pack and ignores any other.
        /// </summary>
        private static bool visualizationSent;

        /// <summary>
        /// False from the moment SendConfig has sent the schema until OnSchemaRssLoadedReceived or
        /// FinishExport sets it back. KeepAlive reads it after the link drops: a drop while it is
        /// false and before any finish counts as a failed export, while a drop with it true is left
        /// alone.
        /// </summary>
        private static bool configLoadDone = true;

        /// <summary>
        /// Set when SendConfig sends the schema and cleared when the SchemaLoaded reply arrives.
        /// </summary>
        private static bool schemaSent;

        /// <summary>
        /// When true, the upload and save-as workers reload each schema from its FileName through
        /// the importer instead of using the object they were handed.
        /// </summary>
        public static bool OpenFile = true;

        /// <summary>
        /// Reads schemas from disk for the upload and save-as workers.
        /// </summary>
        private static IImport importer;

        /// <summary>
        /// Writes the save-as result, the visualizations and the imported schemas.
        /// </summary>
        private static IExport exporter;

        /// <summary>
        /// Result of SaveAsNewControlSystem, handed from the save-as worker thread to its completed
        /// handler, which writes it with the exporter. It is cleared at the start of each save-as
        /// run.
        /// </summary>
        private static SchemaRss savedControlSystem;

        /// <summary>
        /// TCP client used for the ComPort connection type. It is subscribed to all eleven comm
        /// events, including the points, config and data replies of the export exchange.
        /// </summary>
        private static CommClientVMTCP tcpClient;

        /// <summary>
        /// Serial client used for the Network connection type and tried port by port in ConnectUsb.
        /// It is subscribed to six events, so any ConfigLoaded, PointsInfo, DataReceivedOK or
        /// disconnect event it raises finds no handler here.
        /// </summary>
        private static CommClientVMUSB usbClient;

        /// <summary>
        /// Options of the running export. A non-null value tells the shared comm handlers that
        /// their events belong to an export; the export worker sets it before connecting and its
        /// completed handler clears it.
        /// </summary>
        private static ExportOptions currentExport;

        /// <summary>
        /// Created fresh for each connection attempt. The worker thread waits on it after
        /// connecting, FinishExport or FinishImport sets it from an event thread, and the worker
        /// then closes it.
        /// </summary>
        private static ManualResetEvent connectionEvent;

        /// <summary>
        /// Port names from the last ConnectUsb scan.
        /// </summary>
        private static string[] comPorts;

        /// <summary>
        /// Set by OnConnected for either client. ConnectUsb clears it before scanning and stops
        /// trying ports once it turns true, and the Network cases check it after a short pause.
        /// </summary>
        private static bool isConnected;

        /// <summary>
        /// Outcome of the last finished step. NewTaskList clears it; FinishExport and FinishImport
        /// set it, and so do the SD-card and server import branches. Workers read it after
        /// connectionEvent is released to decide whether to go on.
        /// </summary>
        private static bool succeeded;

        /// <summary>
        /// True once FinishExport or FinishImport has run; ConnectTcp and ConnectUsb reset it
        /// before connecting. KeepAlive and the import polling loop check it, so a dropped link is
        /// not reported as a second failure.
        /// </summary>
        private static bool finished;

        /// <summary>
        /// Lock taken by the export, import, save-as and statistic progress handlers, by KeepAlive
        /// around each send, by FinishExport and by OnSchemaRssLoadedReceived. Monitor is
        /// reentrant, so FinishExport can be called while KeepAlive already holds it.
        /// </summary>
        private static readonly object syncRoot;

        /// <summary>
        /// Options of the running import; a non-null value tells the shared comm handlers that
        /// events belong to an import. The completed handler clears it after opening the result.
        /// </summary>
        private static ImportOptions currentImport;

        /// <summary>
        /// Builds every worker and both comm clients once per process and wires their events. The
        /// two strings obtained below are turned into bytes by Convert.ToByte, so each must parse
        /// as a number from 0 to 255; otherwise the type initializer throws and the class cannot be
        /// used at all.
        /// </summary>
        static WorkerTasks()
        {
            serializer = new SerializeMfc(forOnlyFb: false);
            functionBlockSerializer = new SerializeMfc(forOnlyFb: true);
            taskList = new TaskList();
            downloadWorker = new BackgroundWorker();
            uploadWorker = new BackgroundWorker();
            statisticWorker = new BackgroundWorker();
            saveAsWorker = new BackgroundWorker();
            exportWorker = new BackgroundWorker();
            importWorker = new BackgroundWorker();
            multiExportWorker = new BackgroundWorker();
            multiExportDone = new AutoResetEvent(initialState: true);
            MultiExport = false;
            visualizationSent = false;
            configLoadDone = true;
            schemaSent = false;
            OpenFile = true;
            importer = new BinaryImport();
            exporter = new BinaryExport();
            savedControlSystem = null;
            currentExport = null;
            connectionEvent = null;
            comPorts = null;
            isConnected = false;
            succeeded = false;
            finished = false;
            syncRoot = new object();
            currentImport = null;
            // Picks up the current shared upload client; RenewClient replaces it again before each
            // run.
            uploadClient = WebServices.GetInstance().UploadService;
            string text = _4CReeS.Win.UI.w.ex(-241551516);
            string text2 = _4CReeS.Win.UI.w.ex(-241551597);
            // Both clients are built with the same two byte values.
            tcpClient = new CommClientVMTCP(Convert.ToByte(text), Convert.ToByte(text2));
            // These events carry the export and import exchange forward. The handlers decide by
            // currentExport and currentImport which operation an event belongs to.
            tcpClient.Connected += OnConnected;
            tcpClient.ErrorReceived += OnErrorReceived;
            tcpClient.SchemaLoadedReceived += OnSchemaLoadedReceived;
            tcpClient.SchemaNotAvailable += OnSchemaNotAvailable;
            tcpClient.SchemaRssReceived += OnSchemaRssReceived;
            tcpClient.SchemaRssLoadedReceived += OnSchemaRssLoadedReceived;
            tcpClient.ConfigLoadedReceived += OnConfigLoadedReceived;
            tcpClient.PointsInfoReceived += OnPointsInfoReceived;
            tcpClient.DataReceivedOK += OnDataReceivedOK;
            tcpClient.RemoteSideDisconnected += OnRemoteSideDisconnected;
            tcpClient.Disconnected += OnDisconnected;
            usbClient = new CommClientVMUSB(Convert.ToByte(text), Convert.ToByte(text2));
            usbClient.Connected += OnConnected;
            usbClient.ErrorReceived += OnErrorReceived;
            usbClient.SchemaLoadedReceived += OnSchemaLoadedReceived;
            usbClient.SchemaNotAvailable += OnSchemaNotAvailable;
            usbClient.SchemaRssReceived += OnSchemaRssReceived;
            usbClient.SchemaRssLoadedReceived += OnSchemaRssLoadedReceived;
            // WorkerReportsProgress must be true before ReportProgress is called, otherwise
            // BackgroundWorker throws InvalidOperationException.
            downloadWorker.DoWork += DownloadWorker_DoWork;
            downloadWorker.ProgressChanged += DownloadWorker_ProgressChanged;
            downloadWorker.RunWorkerCompleted += DownloadWorker_RunWorkerCompleted;
            downloadWorker.WorkerReportsProgress = true;
            uploadWorker.DoWork += UploadWorker_DoWork;
            uploadWorker.ProgressChanged += UploadWorker_ProgressChanged;
            uploadWorker.RunWorkerCompleted += UploadWorker_RunWorkerCompleted;
            uploadWorker.WorkerReportsProgress = true;
            multiExportWorker.DoWork += MultiExportWorker_DoWork;
            multiExportWorker.ProgressChanged += MultiExportWorker_ProgressChanged;
            multiExportWorker.RunWorkerCompleted += MultiExportWorker_RunWorkerCompleted;
            multiExportWorker.WorkerReportsProgress = true;
            statisticWorker.DoWork += StatisticWorker_DoWork;
            statisticWorker.ProgressChanged += StatisticWorker_ProgressChanged;
            statisticWorker.RunWorkerCompleted += StatisticWorker_RunWorkerCompleted;
            statisticWorker.WorkerReportsProgress = true;
            saveAsWorker.DoWork += SaveAsWorker_DoWork;
            saveAsWorker.ProgressChanged += SaveAsWorker_ProgressChanged;
            saveAsWorker.RunWorkerCompleted += SaveAsWorker_RunWorkerCompleted;
            saveAsWorker.WorkerReportsProgress = true;
            exportWorker.DoWork += ExportWorker_DoWork;
            exportWorker.ProgressChanged += ExportWorker_ProgressChanged;
            exportWorker.RunWorkerCompleted += ExportWorker_RunWorkerCompleted;
            exportWorker.WorkerReportsProgress = true;
            // Only the export and import workers support cancellation; CancelAsync on any other
            // worker would throw InvalidOperationException.
            exportWorker.WorkerSupportsCancellation = true;
            importWorker.DoWork += ImportWorker_DoWork;
            importWorker.ProgressChanged += ImportWorker_ProgressChanged;
            importWorker.RunWorkerCompleted += ImportWorker_RunWorkerCompleted;
            importWorker.WorkerReportsProgress = true;
            importWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Upload client as currently set; it changes whenever RenewClient runs.
        /// </summary>
        public static UploadServiceClient Client => uploadClient;

        /// <summary>
        /// Current progress dialog. NewTaskList disposes and replaces it, so an instance read
        /// earlier may already be disposed.
        /// </summary>
        public static TaskList TaskList => taskList;

        /// <summary>
        /// Tears down all shared state for shutdown: disposes the event and the dialog, detaches
        /// every handler and drops every reference. Afterwards the workers and clients are null, so
        /// no Run, Cancel or Report method may be called again.
        /// </summary>
        public static void Dispose()
        {
            currentExport = null;
            currentImport = null;
            if (connectionEvent != null)
            {
                connectionEvent.Dispose();
                connectionEvent = null;
            }

            savedControlSystem = null;
            exporter = null;
            importer = null;
            serializer = null;
            functionBlockSerializer = null;
            uploadClient = null;

            if (taskList != null)
            {
                taskList.Dispose();
                taskList = null;
            }

            // Handlers are removed before the references are dropped, so the clients keep no
            // delegates into this class.
            tcpClient.Connected -= OnConnected;
            tcpClient.ErrorReceived -= OnErrorReceived;
            tcpClient.SchemaLoadedReceived -= OnSchemaLoadedReceived;
            tcpClient.SchemaNotAvailable -= OnSchemaNotAvailable;
            tcpClient.SchemaRssReceived -= OnSchemaRssReceived;
            tcpClient.SchemaRssLoadedReceived -= OnSchemaRssLoadedReceived;
            tcpClient.ConfigLoadedReceived -= OnConfigLoadedReceived;
            tcpClient.PointsInfoReceived -= OnPointsInfoReceived;
            tcpClient.DataReceivedOK -= OnDataReceivedOK;
            tcpClient.Disconnected -= OnDisconnected;
            tcpClient.RemoteSideDisconnected -= OnRemoteSideDisconnected;
            tcpClient = null;

            usbClient.Connected -= OnConnected;
            usbClient.ErrorReceived -= OnErrorReceived;
            usbClient.SchemaLoadedReceived -= OnSchemaLoadedReceived;
            usbClient.SchemaNotAvailable -= OnSchemaNotAvailable;
            usbClient.SchemaRssReceived -= OnSchemaRssReceived;
            usbClient.SchemaRssLoadedReceived -= OnSchemaRssLoadedReceived;
            usbClient = null;

            downloadWorker.DoWork -= DownloadWorker_DoWork;
            downloadWorker.ProgressChanged -= DownloadWorker_ProgressChanged;
            downloadWorker.RunWorkerCompleted -= DownloadWorker_RunWorkerCompleted;
            downloadWorker = null;

            uploadWorker.DoWork -= UploadWorker_DoWork;
            uploadWorker.ProgressChanged -= UploadWorker_ProgressChanged;
            uploadWorker.RunWorkerCompleted -= UploadWorker_RunWorkerCompleted;
            uploadWorker = null;

            multiExportWorker.DoWork -= MultiExportWorker_DoWork;
            multiExportWorker.ProgressChanged -= MultiExportWorker_ProgressChanged;
            multiExportWorker.RunWorkerCompleted -= MultiExportWorker_RunWorkerCompleted;
            multiExportWorker = null;

            statisticWorker.DoWork -= StatisticWorker_DoWork;
            statisticWorker.ProgressChanged -= StatisticWorker_ProgressChanged;
            statisticWorker.RunWorkerCompleted -= StatisticWorker_RunWorkerCompleted;
            statisticWorker = null;

            saveAsWorker.DoWork -= SaveAsWorker_DoWork;
            saveAsWorker.ProgressChanged -= SaveAsWorker_ProgressChanged;
            saveAsWorker.RunWorkerCompleted -= SaveAsWorker_RunWorkerCompleted;
            saveAsWorker = null;

            exportWorker.DoWork -= ExportWorker_DoWork;
            exportWorker.ProgressChanged -= ExportWorker_ProgressChanged;
            exportWorker.RunWorkerCompleted -= ExportWorker_RunWorkerCompleted;
            exportWorker = null;

            importWorker.DoWork -= ImportWorker_DoWork;
            importWorker.ProgressChanged -= ImportWorker_ProgressChanged;
            importWorker.RunWorkerCompleted -= ImportWorker_RunWorkerCompleted;
            importWorker = null;

            // Failures while aborting are swallowed so shutdown goes on.
            try
            {
                if (uploadClient != null)
                {
                    uploadClient.Abort();
                }
            }
            catch (Exception)
            {
            }

            // Also aborts the shared instance held by WebServices, which can differ from
            // uploadClient after a schema-specific client was chosen.
            try
            {
                WebServices.GetInstance().UploadService.Abort();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets to the shared default upload client.
        /// </summary>
        public static void RenewClient()
        {
            uploadClient = WebServices.GetInstance().UploadService;
        }

        /// <summary>
        /// Uses a client for the schema's own service URL when one is set, else the shared default;
        /// schema must not be null.
        /// </summary>
        public static void RenewClient(SchemaRss schema)
        {
            string activeCustomerServiceUrl = schema.ActiveCustomerServiceUrl;
            if (string.IsNullOrEmpty(activeCustomerServiceUrl))
            {
                uploadClient = WebServices.GetInstance().UploadService;
            }
            else
            {
                uploadClient = WebServices.GetInstance().GetNewUploadServiceClient(activeCustomerServiceUrl);
            }
        }

        /// <summary>
        /// Clears succeeded so an earlier run's outcome cannot carry into the next, then replaces
        /// the dialog. A new window is created, so call this on the UI thread.
        /// </summary>
        public static void NewTaskList()
        {
            succeeded = false;
            if (taskList != null)
            {
                taskList.Dispose();
                taskList = null;
            }

            taskList = new TaskList();
        }

        /// <summary>
        /// Opens no dialog of its own. The caller must already have filled taskList with one row
        /// per list item, since progress is reported by item position.
        /// </summary>
        public static void RunDownloadWorker(object parameter)
        {
            RenewClient();
            downloadWorker.RunWorkerAsync(parameter);
        }

        /// <summary>
        /// Same rule as the download: the rows must already exist, one per list item.
        /// </summary>
        public static void RunUploadWorker(object parameter)
        {
            RenewClient();
            uploadWorker.RunWorkerAsync(parameter);
        }

        /// <summary>
        /// Hides btq until the run completes. SaveAsWorker_RunWorkerCompleted closes the dialog on
        /// success or shows btq again on error. ShowDialog blocks this thread until the dialog
        /// closes.
        /// </summary>
        public static void RunSaveAsSystem(object parameter)
        {
            RenewClient();
            NewTaskList();
            TaskList.Title = Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241556964));
            TaskList.btq.Visibility = Visibility.Hidden;
            saveAsWorker.RunWorkerAsync(parameter);
            TaskList.ShowDialog();
        }

        /// <summary>
        /// parameter must be a SchemaRss; its service URL chooses the client.
        /// </summary>
        public static void RunUploadStatistic(object parameter)
        {
            RenewClient((SchemaRss)parameter);
            NewTaskList();
            TaskList.Title = Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555359)) + _4CReeS.Win.UI.w.ex(-241536219) + Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555395));
            statisticWorker.RunWorkerAsync(parameter);
            TaskList.ShowDialog();
        }

        /// <summary>
        /// Wires the dialog for cancellation: clicking btr and closing the window both cancel the
        /// worker, and clicking btq may close the export window. The handlers are attached before
        /// the worker starts and removed when ShowDialog returns, because the modal dialog stays
        /// open for the whole run. Any exception, such as a parameter that is not ExportOptions, is
        /// only logged.
        /// </summary>
        public static void RunExportSystem(object parameter)
        {
            try
            {
                SchemaRss schema = ((ExportOptions)parameter).Schema;
                RenewClient(schema);
                NewTaskList();
                TaskList.Title = string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555208)), schema.DisplayName);
                TaskList.Parameter = parameter;
                TaskList.btq.Visibility = Visibility.Hidden;
                TaskList.btr.Visibility = Visibility.Visible;
                TaskList.btr.Click += OnExportCancelClick;
                TaskList.btq.Click += OnExportCloseClick;
                TaskList.Closed += OnExportTaskListClosed;
                exportWorker.RunWorkerAsync(parameter);
                TaskList.ShowDialog();
                TaskList.btr.Click -= OnExportCancelClick;
                TaskList.btq.Click -= OnExportCloseClick;
                TaskList.Closed -= OnExportTaskListClosed;
            }
            catch (Exception x)
            {
                Log.Error(_4CReeS.Win.UI.w.ex(-241555320), x);
            }
        }

        /// <summary>
        /// Closing the dialog mid-run asks the worker to cancel; errors from CancelAsync are
        /// ignored.
        /// </summary>
        private static void OnExportTaskListClosed(object sender, EventArgs args)
        {
            try
            {
                exportWorker.CancelAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the multi-export worker on list; as with the download, the dialog rows must
        /// already exist.
        /// </summary>
        public static void RunExportMultiSystem(SchemaRss template, List<SchemaRss> list)
        {
            RenewClient();
            multiExportWorker.RunWorkerAsync(list);
        }

        /// <summary>
        /// Closes the export window from btq only when no row shows an error and the options ask
        /// for it.
        /// </summary>
        private static void OnExportCloseClick(object sender, RoutedEventArgs args)
        {
            ExportOptions exportOptions = (ExportOptions)TaskList.Parameter;
            if (!TaskList.HasErrors() && exportOptions.CloseWindow)
            {
                exportOptions.ExportWindow?.Close();
            }
        }

        private static void OnExportCancelClick(object sender, RoutedEventArgs args)
        {
            CancelExportProgress();
        }

        /// <summary>
        /// Same wiring as RunExportSystem, with the import handlers.
        /// </summary>
        public static void RunImportSystem(object parameter)
        {
            try
            {
                RenewClient(((ImportOptions)parameter).Schema);
                NewTaskList();
                TaskList.Title = Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555279));
                TaskList.Parameter = parameter;
                TaskList.btq.Visibility = Visibility.Hidden;
                TaskList.btr.Visibility = Visibility.Visible;
                TaskList.btr.Click += OnImportCancelClick;
                TaskList.btq.Click += OnImportCloseClick;
                TaskList.Closed += OnImportTaskListClosed;
                importWorker.RunWorkerAsync(parameter);
                TaskList.ShowDialog();
                TaskList.btr.Click -= OnImportCancelClick;
                TaskList.btq.Click -= OnImportCloseClick;
                TaskList.Closed -= OnImportTaskListClosed;
            }
            catch (Exception e)
            {
                Log.Error(_4CReeS.Win.UI.w.ex(-241559743), e);
            }
        }

        private static void OnImportTaskListClosed(object sender, EventArgs args)
        {
            try
            {
                importWorker.CancelAsync();
            }
            catch (Exception)
            {
            }
        }

        private static void OnImportCancelClick(object sender, RoutedEventArgs args)
        {
            CancelImportProgress();
        }

        /// <summary>
        /// Unlike the export version, no CloseWindow flag is checked: any run without errors closes
        /// the window.
        /// </summary>
        private static void OnImportCloseClick(object sender, RoutedEventArgs args)
        {
            ImportOptions importOptions = (ImportOptions)TaskList.Parameter;
            if (!TaskList.HasErrors())
            {
                importOptions.ExportWindow?.Close();
            }
        }

        /// <summary>
        /// Only sets the request. The worker and the comm handlers poll CancellationPending at
        /// their checkpoints and finish the export as failed there.
        /// </summary>
        public static void CancelExportProgress()
        {
            exportWorker.CancelAsync();
        }

        /// <summary>
        /// Same as the export cancel, for the import worker.
        /// </summary>
        public static void CancelImportProgress()
        {
            importWorker.CancelAsync();
        }

        /// <summary>
        /// Let other code write into the rows of a running download, upload or multi-export; the
        /// same index and state rules as the ProgressChanged handlers apply.
        /// </summary>
        public static void ReportDownloadProgress(int percentProgress, object userState)
        {
            downloadWorker.ReportProgress(percentProgress, userState);
        }

        public static void ReportUploadProgress(int percentProgress, object userState)
        {
            uploadWorker.ReportProgress(percentProgress, userState);
        }

        public static void ReportMultiExportProgress(int percentProgress, object userState)
        {
            multiExportWorker.ReportProgress(percentProgress, userState);
        }

        /// <summary>
        /// Disconnect notices need no action here; KeepAlive and the import polling loop notice a
        /// lost link when IsConnected turns false.
        /// </summary>
        private static void OnDisconnected(object sender, EventArgs args)
        {
        }

        private static void OnRemoteSideDisconnected(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// A device error fails whichever operation is running. The sender is cast to
        /// CommClientQuaveTix so the finish can disconnect it.
        /// </summary>
        private static void OnErrorReceived(object sender, ErrorMessageEventArgs args)
        {
            if (currentExport != null)
            {
                FinishExport(false, (CommClientQuaveTix)sender);
            }

            if (currentImport != null)
            {
                FinishImport(false, (CommClientQuaveTix)sender);
            }
        }

        /// <summary>
        /// The device reports no schema; this is handled like an error.
        /// </summary>
        private static void OnSchemaNotAvailable(object sender, EventArgs args)
        {
            if (currentExport != null)
            {
                FinishExport(false, (CommClientQuaveTix)sender);
            }

            if (currentImport != null)
            {
                FinishImport(false, (CommClientQuaveTix)sender);
            }
        }

        /// <summary>
        /// Reply to the visualization pack sent by the bootloader path of OnConnected. The flag is
        /// checked and cleared first, so other ConfigLoaded replies are ignored, and a closed link
        /// ends here without a finish. A true flag marks the NextIndex row succeeded and ends the
        /// export as a success; false marks it failed.
        /// </summary>
        private static void OnConfigLoadedReceived(object sender, FlagEventArgs args)
        {
            if (visualizationSent)
            {
                visualizationSent = false;
                CommClientQuaveTix commClientQuaveTix = (CommClientQuaveTix)sender;
                if (!commClientQuaveTix.IsConnected)
                {
                    return;
                }

                if (args.Flag)
                {
                    try
                    {
                        exportWorker.ReportProgress(currentExport.NextIndex, TaskOperations.Succedeed);
                        FinishExport(true, commClientQuaveTix);
                    }
                    catch (Exception)
                    {
                        FinishExport(false, commClientQuaveTix);
                    }
                }
                else
                {
                    exportWorker.ReportProgress(currentExport.NextIndex, TaskOperations.Failure);
                    FinishExport(false, commClientQuaveTix);
                }
            }
        }

        /// <summary>
        /// Drives the first step after a link comes up, on whatever thread the client raises
        /// Connected. For an export it starts KeepAlive and then sends the visualization pack in
        /// bootloader mode, or asks the device for its configuration so the points check can run.
        /// For an import it requests the stored system and polls until the link drops. Each branch
        /// ends in a send whose reply comes back through another handler.
        /// </summary>
        private static void OnConnected(object sender, EventArgs args)
        {
            CommClientQuaveTix client = (CommClientQuaveTix)sender;
            isConnected = true;
            if (currentExport != null)
            {
                try
                {
                    // The heartbeat runs on its own thread for as long as the link stays up.
                    Thread thread = new Thread(KeepAlive);
                    thread.Start(client);
                    // Bootloader exports transfer only the visualization. The connect row
                    // NextIndex is marked done, a new row is appended, and NextIndex moves on to
                    // it; for example, NextIndex 5 marks row 5, and row 6 becomes processing.
                    if (currentExport.ConnectionType == ConnectionTypes.Bootloader)
                    {
                        exportWorker.ReportProgress(currentExport.NextIndex, TaskOperations.Succedeed);
                        exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241559702)));
                        currentExport.NextIndex++;
                        exportWorker.ReportProgress(currentExport.NextIndex, TaskOperations.Processing);
                        if (exportWorker.CancellationPending)
                        {
                            FinishExport(false, client);
                        }
                        else
                        {
                            using (MemoryTributary memoryTributary = new MemoryTributary())
                            {
                                byte[] array = currentExport.Schema.ToVisualizationArrayZipped();
                                ConfigPack configPack = new ConfigPack();
                                // Schemas with SerializeVersion below 4 get the pack in serialize
                                // version 1.
                                if (currentExport.Schema.SerializeVersion < 4)
                                {
                                    configPack.SetSerializeVersion(1);
                                }

                                // The item's time stamp is one second ahead of now, in ticks.
                                configPack.Enqueue(new ConfigItem(0, ConfigProperties.VisualizationSchema, array, currentExport.Schema.ControlSystemGuid), DateTime.Now.AddSeconds(1.0).Ticks);
                                byte[] byteArray = null;
                                using (MemoryTributary memoryTributary2 = new MemoryTributary())
                                {
                                    configPack.Serialize(functionBlockSerializer, memoryTributary2);
                                    byteArray = memoryTributary2.ToArray();
                                    configPack.Clear();
                                }

                                // The flag is set before sending so that a fast ConfigLoaded reply
                                // already sees it.
                                visualizationSent = true;
                                client.Send(MessageType.RemoteProcedureCall, byteArray);
                                client.ReceiveAsync();
                            }
                        }
                    }
                    else
                    {
                        // Non-bootloader exports: row 0 (the connection) is done, a row naming the
                        // schema version is appended as row 1 and set to processing.
                        exportWorker.ReportProgress(0, TaskOperations.Succedeed);
                        exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241559766)) + _4CReeS.Win.UI.w.ex(-241545090) + Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241559561)) + _4CReeS.Win.UI.w.ex(-241544824) + SchemaRss.GetVersionName(currentExport.Schema.CurrentVersion) + _4CReeS.Win.UI.w.ex(-241545107));
                        exportWorker.ReportProgress(1, TaskOperations.Processing);
                        if (exportWorker.CancellationPending)
                        {
                            FinishExport(false, client);
                        }
                        else if (currentExport.Schema.SerializeVersion > 6)
                        {
                            client.Send(MessageType.PropertyConfig, new byte[1]
                            {
                                1
                            });
                            client.ReceiveAsync();
                        }
                        else
                        {
                            PointsSummary pointsSummary = new PointsSummary();
                            Calculator.GetTotalPoints(pointsSummary, currentExport.Schema);
                            currentExport.PointsSummary = pointsSummary;
                            if (pointsSummary.TotalPoints > 0)
                            {
                                client.Send(MessageType.PropertyConfig, new byte[0]);
                                client.ReceiveAsync();
                            }
                            else
                            {
                                SendConfig(client);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    FinishExport(false, client);
                }
            }
            else if (currentImport != null)
            {
                try
                {
                    // Import: row 0 (the connection) is done, a receiving row is appended as row
                    // 1, then UploadRequested asks the device for its system.
                    importWorker.ReportProgress(0, TaskOperations.Succedeed);
                    importWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241559634)));
                    importWorker.ReportProgress(1, TaskOperations.Processing);
                    if (importWorker.CancellationPending)
                    {
                        FinishImport(false, client);
                    }
                    else
                    {
                        client.Send(MessageType.UploadRequested, new byte[0]);
                        client.ReceiveAsync();
                        if (importWorker.CancellationPending)
                        {
                            FinishImport(false, client);
                        }
                        else
                        {
                            // Polls every five seconds while the link is up, keeping this event
                            // thread busy. The loop ends when a finish disconnects the client, for
                            // example after OnSchemaRssReceived, or on cancel.
                            Thread.Sleep(5000);
                            while (client.IsConnected)
                            {
                                try
                                {
                                    client.Send(MessageType.SchemaRssLoaded, new byte[0]);
                                }
                                catch (Exception)
                                {
                                    FinishImport(false, client);
                                }
                                if (importWorker.CancellationPending)
                                {
                                    FinishImport(false, client);
                                    return;
                                }
                                Thread.Sleep(5000);
                            }
                            // A lost link with no prior finish counts as a failed import.
                            if (!finished)
                            {
                                FinishImport(false, client);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    FinishImport(false, client);
                }
            }
        }

        /// <summary>
        /// Sends the schema, written by the function-block serializer, with SetSchema;
        /// OnSchemaLoadedReceived clears schemaSent and continues from there. It then marks row 1
        /// done and appends row 2 naming the firmware version, using a fixed text when the version
        /// is empty. configLoadDone goes false last, so from then on a dropped link makes KeepAlive
        /// fail the export; a pending cancel finishes before that point.
        /// </summary>
        private static void SendConfig(CommClientQuaveTix client)
        {
            using (MemoryTributary memoryTributary = new MemoryTributary())
            {
                functionBlockSerializer.Serialize(memoryTributary, currentExport.Schema);
                schemaSent = true;
                client.Send(MessageType.SetSchema, memoryTributary.ToArray());
                client.ReceiveAsync();
            }

            string firmwareVersion = string.IsNullOrEmpty(currentExport.FirmwareVersion) ? _4CReeS.Win.UI.w.ex(-241536638) : currentExport.FirmwareVersion;
            exportWorker.ReportProgress(1, TaskOperations.Succedeed);
            exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241559957)) + _4CReeS.Win.UI.w.ex(-241545090) + Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560016)) + _4CReeS.Win.UI.w.ex(-241544824) + firmwareVersion + _4CReeS.Win.UI.w.ex(-241545107));
            exportWorker.ReportProgress(2, TaskOperations.Processing);
            if (exportWorker.CancellationPending)
            {
                FinishExport(false, client);
                return;
            }

            configLoadDone = false;
        }

        /// <summary>
        /// Handles the device's points information during an export. It records the firmware
        /// version and stops when CheckFirmwareCompatiblity returns true. It then makes sure the
        /// device has enough points before SendConfig: newer schemas check activation, older ones
        /// compare the device's points with the schema total and may top them up from the local
        /// pool. Dialogs run through Dispatcher.Invoke, which waits, so the user's answer is set by
        /// the time the following code reads it.
        /// </summary>
        private static void OnPointsInfoReceived(object sender, PointsEventArgs x)
        {
            CommClientQuaveTix commClientQuaveTix = (CommClientQuaveTix)sender;
            try
            {
                currentExport.FirmwareVersion = x.Points.FirmwareVersion;
                if (string.IsNullOrEmpty(x.Points.FirmwareVersion))
                {
                    // An empty firmware version only shows a message; the export carries on.
                    TaskList.Dispatcher.Invoke(delegate
                    {
                        MessageBox.Show(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668403486)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668403455)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                }
                else if (ConvertExt.CheckFirmwareCompatiblity((int)currentExport.Schema.CurrentVersion, currentExport.FirmwareVersion))
                {
                    TaskList.Dispatcher.Invoke(delegate
                    {
                        MessageBox.Show(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668403532)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668403455)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                    FinishExport(false, commClientQuaveTix);
                    return;
                }

                // SerializeVersion above 6: an unactivated device needs the user's consent. After
                // a Yes the ID bytes are serialized and sent with PointCountIdRequested; declining
                // ends the export.
                if (currentExport.Schema.SerializeVersion > 6)
                {
                    if (!x.Points.IsActivated)
                    {
                        byte[] ba = null;
                        TaskList.Dispatcher.Invoke(delegate
                        {
                            MessageBoxResult messageBoxResult = MessageBox.Show(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668405606)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668405641)), MessageBoxButton.YesNo, MessageBoxImage.Hand);
                            if (messageBoxResult == MessageBoxResult.Yes)
                            {
                                ba = x.Points.ID.ToByteArray();
                            }
                            else
                            {
                                ba = null;
                            }
                        });
                        if (ba != null)
                        {
                            commClientQuaveTix.Send(MessageType.PointCountIdRequested, serializer.SerializeByteArray(ba));
                            commClientQuaveTix.ReceiveAsync();
                        }
                        else
                        {
                            FinishExport(false, commClientQuaveTix);
                        }
                    }
                    else
                    {
                        SendConfig(commClientQuaveTix);
                    }
                }
                else if (x.Points.Points < currentExport.PointsSummary.TotalPoints)
                {
                    Pool pool = new Pool();
                    int points = pool.GetPoints();
                    int totalRequiredPoint = (int)currentExport.PointsSummary.TotalPoints - x.Points.Points;
                    if (totalRequiredPoint > points)
                    {
                        TaskList.Dispatcher.Invoke(delegate
                        {
                            MessageBox.Show(string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668405747)), x.Points.Points, points, totalRequiredPoint), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668405710)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        });
                        FinishExport(false, commClientQuaveTix);
                    }
                    else
                    {
                        MessageBoxResult dialogResult = MessageBoxResult.No;
                        TaskList.Dispatcher.Invoke(delegate
                        {
                            dialogResult = MessageBox.Show(string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668422379)), x.Points.Points, totalRequiredPoint, points), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668422350)), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        });
                        if (dialogResult == MessageBoxResult.Yes)
                        {
                            // Yes builds a pool record from the Base64 ID for totalRequiredPoint
                            // points (IsVersion32 below SerializeVersion 3) and sends it with
                            // SetPoints. NeededPoints is kept so OnDataReceivedOK can deduct it
                            // from the pool. No and Cancel end the export.
                            SdCardPool sdCardPool = new SdCardPool(Convert.FromBase64String(x.Points.ID))
                            {
                                IsVersion32 = (currentExport.Schema.SerializeVersion < 3)
                            };
                            sdCardPool.Name = pool.Name;
                            byte[] data = sdCardPool.SetDbPoints(totalRequiredPoint);
                            currentExport.NeededPoints = totalRequiredPoint;
                            commClientQuaveTix.Send(MessageType.SetPoints, data);
                            commClientQuaveTix.ReceiveAsync();
                        }
                        else
                        {
                            FinishExport(false, commClientQuaveTix);
                        }
                    }
                }
                else
                {
                    // Enough points already, so the schema is sent straight away.
                    SendConfig(commClientQuaveTix);
                }
            }
            catch (Exception)
            {
                // Any error, including a missing currentExport, fails the export.
                FinishExport(false, commClientQuaveTix);
            }
        }

        /// <summary>
        /// Reply confirming SetPoints. The pool is charged NeededPoints through AddPoints with a
        /// negative amount, the count is reset to 0 so it is not charged twice, and then the schema
        /// is sent.
        /// </summary>
        private static void OnDataReceivedOK(object sender, EventArgs args)
        {
            CommClientQuaveTix commClientQuaveTix = (CommClientQuaveTix)sender;
            try
            {
                Pool pool = new Pool();
                pool.GetPoints();
                pool.AddPoints(-currentExport.NeededPoints, pool.Name);
                currentExport.NeededPoints = 0;
                SendConfig(commClientQuaveTix);
            }
            catch (Exception)
            {
                FinishExport(false, commClientQuaveTix);
            }
        }

        /// <summary>
        /// Heartbeat thread started by OnConnected for exports. After one second it sends
        /// SchemaRssLoaded once per second while the link is up, under syncRoot, so a send never
        /// overlaps FinishExport or OnSchemaRssLoadedReceived. A failed send or a pending cancel
        /// finishes the export as failed; because Monitor is reentrant, FinishExport can take the
        /// lock again inside.
        /// </summary>
        private static void KeepAlive(object state)
        {
            CommClientQuaveTix client = (CommClientQuaveTix)state;
            Thread.Sleep(1000);
            while (client.IsConnected)
            {
                Monitor.Enter(syncRoot);
                try
                {
                    client.Send(MessageType.SchemaRssLoaded, new byte[0]);
                }
                catch (Exception)
                {
                    FinishExport(false, client);
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
                if (exportWorker.CancellationPending)
                {
                    FinishExport(false, client);
                    break;
                }

                Thread.Sleep(1000);
            }

            // After the loop, a lost link fails the export only if the schema was sent but not yet
            // confirmed (configLoadDone false) and no finish has run. Example: the link drops
            // after SendConfig but before SchemaRssLoaded arrives, leaving finished and
            // configLoadDone both false.
            Monitor.Enter(syncRoot);
            try
            {
                if (!finished && !configLoadDone)
                {
                    FinishExport(false, client);
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Import reply carrying the device's system. A schema is stored in currentImport, row 1 is
        /// marked done and the import finishes as a success, which releases the worker; a null
        /// schema fails the import. Nothing happens once the link is closed.
        /// </summary>
        private static void OnSchemaRssReceived(object sender, SchemaRssEventArgs args)
        {
            CommClientQuaveTix commClientQuaveTix = (CommClientQuaveTix)sender;
            if (commClientQuaveTix.IsConnected)
            {
                if (args.Schema != null)
                {
                    try
                    {
                        currentImport.ImportedSchema = args.Schema;
                        importWorker.ReportProgress(1, TaskOperations.Succedeed);
                        FinishImport(true, commClientQuaveTix);
                    }
                    catch (Exception)
                    {
                        FinishImport(false, commClientQuaveTix);
                    }
                }
                else
                {
                    importWorker.ReportProgress(1, TaskOperations.Failure);
                    FinishImport(false, (CommClientQuaveTix)sender);
                }
            }
        }

        /// <summary>
        /// Reply to SetSchema. On success row 2 is done; importable schemas go on to send the
        /// zipped system array with SetBackup as row 3, and others finish here. Points written into
        /// the schema are settled first: on success the pool is charged and the points cleared, on
        /// failure they are cleared without a charge.
        /// </summary>
        private static void OnSchemaLoadedReceived(object sender, FlagEventArgs args)
        {
            schemaSent = false;
            CommClientQuaveTix commClientQuaveTix = (CommClientQuaveTix)sender;
            if (commClientQuaveTix.IsConnected)
            {
                if (args.Flag)
                {
                    try
                    {
                        exportWorker.ReportProgress(2, TaskOperations.Succedeed);
                        if (currentExport.Schema.IsImportable)
                        {
                            exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241559833)));
                            exportWorker.ReportProgress(3, TaskOperations.Processing);
                            if (currentExport.Schema.Points.Length != 0)
                            {
                                Pool pool = new Pool();
                                pool.GetPoints();
                                pool.AddPoints(-currentExport.NeededPoints, pool.Name);
                                currentExport.Schema.Points = new byte[0];
                                currentExport.NeededPoints = 0;
                            }

                            byte[] byteArray = currentExport.Schema.ToSystemArrayZipped();
                            commClientQuaveTix.Send(MessageType.SetBackup, byteArray);
                            commClientQuaveTix.ReceiveAsync();
                        }
                        else
                        {
                            FinishExport(true, commClientQuaveTix);
                        }
                    }
                    catch (Exception)
                    {
                        FinishExport(false, commClientQuaveTix);
                    }
                }
                else
                {
                    if (currentExport.Schema.Points.Length != 0)
                    {
                        currentExport.Schema.Points = new byte[0];
                        currentExport.NeededPoints = 0;
                    }

                    // On failure FinishExport is not called here; the export ends through
                    // whichever finish runs next.
                    exportWorker.ReportProgress(2, TaskOperations.Failure);
                }
            }
        }

        /// <summary>
        /// Reply to SetBackup. configLoadDone goes true first, under the lock KeepAlive holds for
        /// its exit check, so the link closed by the finish below is not reported as a second
        /// failure. Row 3 then shows the flag and the export finishes.
        /// </summary>
        private static void OnSchemaRssLoadedReceived(object sender, FlagEventArgs args)
        {
            _ = (CommClientQuaveTix)sender;
            Monitor.Enter(syncRoot);
            try
            {
                configLoadDone = true;
                if (args.Flag)
                {
                    exportWorker.ReportProgress(3, TaskOperations.Succedeed);
                    FinishExport(true, (CommClientQuaveTix)sender);
                }
                else
                {
                    exportWorker.ReportProgress(3, TaskOperations.Failure);
                    FinishExport(false, (CommClientQuaveTix)sender);
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Uploads each listed schema in turn, reporting by list position, and reloads it from its
        /// file when OpenFile is set. Only schemas of type Template are uploaded, through a client
        /// renewed for that schema; any other type leaves flag false and is marked failed.
        /// list.IndexOf finds the first equal entry, so a duplicate reports into the first row that
        /// holds it.
        /// </summary>
        private static void UploadWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            // Each worker names its thread and pauses 20 ms before starting.
            Thread.CurrentThread.Name = _4CReeS.Win.UI.w.ex(-241559892);
            Thread.Sleep(20);
            if (args.Argument is List<object> list && list.Count > 0)
            {
                foreach (object item in list)
                {
                    uploadWorker.ReportProgress(list.IndexOf(item), TaskOperations.Uploading);
                    try
                    {
                        SchemaRss schemaMfc = (SchemaRss)item;
                        SchemaRss schemaMfc2 = null;
                        schemaMfc2 = ((!OpenFile) ? schemaMfc : importer.OpenSchema(schemaMfc.FileName));
                        byte[] byteArray = schemaMfc2.ToMFSystemArray();
                        bool flag = false;
                        if (schemaMfc2.SchemaType == SchemaTypes.Template)
                        {
                            RenewClient(schemaMfc2);
                            // The password passes through Encrypt.EncryptTripleDes before it is
                            // sent, as in every service call here that takes one.
                            flag = uploadClient.UploadTemplate(schemaMfc2.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(schemaMfc2.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, schemaMfc2.ControlSystemGuid, schemaMfc2.DisplayName, false, schemaMfc2.ToSystemArrayZipped(), schemaMfc2.ToVisualizationArrayZipped(), byteArray);
                        }

                        if (flag)
                        {
                            uploadWorker.ReportProgress(list.IndexOf(item), TaskOperations.Succedeed);
                        }
                        else
                        {
                            uploadWorker.ReportProgress(list.IndexOf(item), TaskOperations.Failure);
                        }
                    }
                    catch (Exception)
                    {
                        uploadWorker.ReportProgress(list.IndexOf(item), TaskOperations.Failure);
                    }
                }
            }
        }

        private static void UploadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
        }

        private static void UploadWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            // UserState is a TaskOperations value, and the row at that position must exist.
            taskList.TaskItems[args.ProgressPercentage].SetOperation((TaskOperations)args.UserState);
        }

        /// <summary>
        /// Pushes each schema of the list to its system with UploadTemplateToSystem, through the
        /// client chosen when the run started. Progress is reported by position, as in the upload
        /// worker.
        /// </summary>
        private static void MultiExportWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            Thread.CurrentThread.Name = _4CReeS.Win.UI.w.ex(-241560239);
            Thread.Sleep(20);
            if (args.Argument is List<SchemaRss> list && list.Count > 0)
            {
                foreach (SchemaRss item in list)
                {
                    multiExportWorker.ReportProgress(list.IndexOf(item), TaskOperations.Uploading);
                    try
                    {
                        SchemaRss schemaMfc = item;
                        schemaMfc.SetConnectorVisualizationUsing();
                        byte[] byteArray = schemaMfc.ToMFSystemArray();
                        if (uploadClient.UploadTemplateToSystem(schemaMfc.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(schemaMfc.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, schemaMfc.ControlSystemGuid, schemaMfc.ToSystemArrayZipped(), schemaMfc.ToVisualizationArrayZipped(), byteArray))
                        {
                            multiExportWorker.ReportProgress(list.IndexOf(item), TaskOperations.Succedeed);
                        }
                        else
                        {
                            multiExportWorker.ReportProgress(list.IndexOf(item), TaskOperations.Failure);
                        }
                    }
                    catch (Exception)
                    {
                        multiExportWorker.ReportProgress(list.IndexOf(item), TaskOperations.Failure);
                    }
                }
            }
        }

        private static void MultiExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
        }

        private static void MultiExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            taskList.TaskItems[args.ProgressPercentage].SetOperation((TaskOperations)args.UserState);
        }

        /// <summary>
        /// Uploads the statistic configuration of one schema as row 0. The caption uses resource
        /// keys formed from a fixed prefix plus the StatisticMode name, with a different pair of
        /// prefixes when the mode's value is above 6. The upload runs only when the service answers
        /// IsAlive and IsRecorded; otherwise row 0 fails.
        /// </summary>
        private static void StatisticWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                Thread.CurrentThread.Name = _4CReeS.Win.UI.w.ex(-241560199);
                Thread.Sleep(20);

                if (args.Argument is SchemaRss schemaMfc)
                {
                    if ((int)schemaMfc.StatisticMode > 6)
                    {
                        statisticWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560219)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560278) + schemaMfc.StatisticMode.ToString()), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560128) + schemaMfc.StatisticMode.ToString()), schemaMfc.DisplayName));
                    }
                    else
                    {
                        statisticWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560219)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560182) + schemaMfc.StatisticMode.ToString()), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560147) + schemaMfc.StatisticMode.ToString()), schemaMfc.DisplayName));
                    }

                    bool flag = false;
                    if (uploadClient.IsAlive() && uploadClient.IsRecorded(schemaMfc.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(schemaMfc.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID))
                    {
                        schemaMfc.SetStatisticConfig();
                        Schema schema = schemaMfc.ToVisualizationSchema();
                        // The static StatisticConfigSerializeOverload is on only while this schema
                        // is serialized. The finally block below resets it even when serialization
                        // throws, so later serializations are unaffected.
                        Schema.StatisticConfigSerializeOverload = true;
                        byte[] byteArray = Lorralor.Assemble.ViewModel.Serializer.SerializeSilverlight.Serialize(schema);
                        Schema.StatisticConfigSerializeOverload = false;
                        flag = uploadClient.UploadStatisticConfig(schemaMfc.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(schemaMfc.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, schemaMfc.ControlSystemGuid, ZipManager.Zip(byteArray));
                    }

                    if (flag)
                    {
                        statisticWorker.ReportProgress(0, TaskOperations.Succedeed);
                    }
                    else
                    {
                        statisticWorker.ReportProgress(0, TaskOperations.Failure);
                    }
                }
            }
            catch (Exception)
            {
                statisticWorker.ReportProgress(0, TaskOperations.Failure);
            }
            finally
            {
                Schema.StatisticConfigSerializeOverload = false;
            }
        }

        private static void StatisticWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
        }

        private static void StatisticWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            Monitor.Enter(syncRoot);
            try
            {
                // A -1 report appends a Waiting row captioned with the user state text; any other
                // value updates the row at that position.
                if (args.ProgressPercentage == -1)
                {
                    TaskListItem item = new TaskListItem
                    {
                        Object = args.UserState.ToString()
                    };
                    item.SetOperation(TaskOperations.Waiting);
                    TaskList.TaskItems.Add(item);
                }
                else
                {
                    taskList.TaskItems[args.ProgressPercentage].SetOperation((TaskOperations)args.UserState);
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        private static void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
        }

        private static void DownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            // UserStateWithInfo adds text shown beside the state, such as the saved file path.
            if (args.UserState is UserStateWithInfo)
            {
                taskList.TaskItems[args.ProgressPercentage].SetOperation(((UserStateWithInfo)args.UserState).Operation, ((UserStateWithInfo)args.UserState).AdditionalInfo);
            }
            else
            {
                taskList.TaskItems[args.ProgressPercentage].SetOperation((TaskOperations)args.UserState);
            }
        }

        /// <summary>
        /// Downloads each listed system with the default server's credentials, saves it and reports
        /// the saved path; each item must be a ControlSystemInfos. Rows go from Downloading to
        /// Saving, then to Succedeed or Failure.
        /// </summary>
        private static void DownloadWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            Thread.CurrentThread.Name = _4CReeS.Win.UI.w.ex(-241560452);
            Thread.Sleep(20);
            if (args.Argument is List<object> list && list.Count > 0)
            {
                foreach (object item in list)
                {
                    downloadWorker.ReportProgress(list.IndexOf(item), TaskOperations.Downloading);
                    try
                    {
                        ControlSystemInfos controlSystemInfos = (ControlSystemInfos)item;
                        byte[] byteArray = uploadClient.DownloadSystem(Servers.GetInstance.GetDefaultServer().Username, Encrypt.EncryptTripleDes(Servers.GetInstance.GetDefaultServer().Password), Config.PrivateConfig.CustomerID, controlSystemInfos.ControlSystemID);
                        downloadWorker.ReportProgress(list.IndexOf(item), TaskOperations.Saving);
                        string text = SaveDownloadedSystem(byteArray, controlSystemInfos);
                        UserStateWithInfo userState = new UserStateWithInfo
                        {
                            Operation = TaskOperations.Succedeed,
                            AdditionalInfo = _4CReeS.Win.UI.w.ex(-241560473) + text + _4CReeS.Win.UI.w.ex(-241545107)
                        };
                        downloadWorker.ReportProgress(list.IndexOf(item), userState);
                    }
                    catch (Exception)
                    {
                        downloadWorker.ReportProgress(list.IndexOf(item), TaskOperations.Failure);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a downloaded system to disk and returns its path. A missing file name becomes
        /// DisplayName plus a fixed suffix under Config.ControlSystemPath; FindSchemaFile may
        /// redirect it to an existing copy, and a timed backup is taken before writing. Data from
        /// the default server is saved as received with its schema version (0 when unknown). From
        /// another server, the schema is re-tagged with the default server's ID and saved from the
        /// object.
        /// </summary>
        private static string SaveDownloadedSystem(byte[] data, ControlSystemInfos infos)
        {
            SchemaRss schemaRss = DeserializeSystem(data, infos);
            if (schemaRss != null)
            {
                IExport export = new BinaryExport();
                if (string.IsNullOrEmpty(schemaRss.FileName))
                {
                    schemaRss.FileName = Path.Combine(Config.ControlSystemPath, schemaRss.DisplayName + _4CReeS.Win.UI.w.ex(-241560545));
                }

                string text = FindSchemaFile(schemaRss.FileName);
                schemaRss.FileName = text;
                BinaryExport.BackupSchemaTimed(text);
                // string.Compare with two arguments is case-sensitive, so IDs that differ only in
                // case count as different servers.
                if (string.Compare(schemaRss.ServerId, Servers.GetInstance.GetDefaultServer().ID) == 0)
                {
                    export.Save(data, schemaRss.FileName, infos.SchemaVersion.GetValueOrDefault(0));
                }
                else
                {
                    schemaRss.ServerId = Servers.GetInstance.GetDefaultServer().ID;
                    export.Save(schemaRss, false);
                }

                return text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves where a system file should go: the given path if it exists, else the first file
        /// of the same name found under Config.ControlSystemPath, else that name placed directly in
        /// Config.ControlSystemPath.
        /// </summary>
        private static string FindSchemaFile(string fileName)
        {
            _ = Path.GetDirectoryName(fileName);
            string name = Path.GetFileName(fileName);
            if (File.Exists(fileName))
            {
                return fileName;
            }

            string text = FindFileInDirectory(Config.ControlSystemPath, name);
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            return Path.Combine(Config.ControlSystemPath, name);
        }

        /// <summary>
        /// Depth-first search: this directory is checked before its subdirectories, and the first
        /// hit is returned. Subdirectories whose path ends with a fixed suffix are skipped.
        /// Directory.GetDirectories throws for a missing or unreadable directory; here that reaches
        /// the download worker's catch and marks the item failed.
        /// </summary>
        private static string FindFileInDirectory(string directory, string fileName)
        {
            string text = Path.Combine(directory, fileName);
            if (File.Exists(text))
            {
                return text;
            }

            string[] directories = Directory.GetDirectories(directory);
            foreach (string path in directories)
            {
                if (!path.EndsWith(_4CReeS.Win.UI.w.ex(-241560565)))
                {
                    string found = FindFileInDirectory(path, fileName);
                    if (!string.IsNullOrEmpty(found))
                    {
                        return found;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Data with SchemaVersion above 14 arrives zipped and is unzipped first. A null
        /// SchemaVersion compares false with 14, so such data is read as unzipped. Deserializes
        /// with a full serializer (forOnlyFb false).
        /// </summary>
        private static SchemaRss DeserializeSystem(object data, ControlSystemInfos infos)
        {
            SchemaRss schemaRss = new SchemaRss();
            byte[] array = new byte[0];
            array = ((!(infos.SchemaVersion > 14)) ? ((byte[])data) : ZipManager.UnZip((byte[])data));
            SerializeMfc serializeMfc = new SerializeMfc(false);
            using (MemoryStream serializationStream = new MemoryStream(array))
            {
                schemaRss.DeSerialize(serializeMfc, serializationStream);
            }
            return schemaRss;
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends. Without errors the dialog closes, the new
        /// system is saved, and a confirmation is shown when it has a file name; with errors btq is
        /// shown so the user can close the dialog.
        /// </summary>
        private static void SaveAsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (!TaskList.HasErrors())
            {
                TaskList.Close();
                if (savedControlSystem != null)
                {
                    exporter.SaveControlSystem(savedControlSystem);
                }

                if (!string.IsNullOrEmpty(savedControlSystem.FileName))
                {
                    MessageBox.Show(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241545688)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560570)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                TaskList.btq.Visibility = Visibility.Visible;
            }
        }

        private static void SaveAsWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            Monitor.Enter(syncRoot);
            try
            {
                // Same row code: -1 appends a Waiting row, any other value updates that row.
                if (args.ProgressPercentage == -1)
                {
                    TaskListItem item = new TaskListItem
                    {
                        Object = args.UserState.ToString()
                    };
                    item.SetOperation(TaskOperations.Waiting);
                    TaskList.TaskItems.Add(item);
                }
                else
                {
                    taskList.TaskItems[args.ProgressPercentage].SetOperation((TaskOperations)args.UserState);
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Creates a new control system from the given schema. With OpenFile there are two rows,
        /// open (0) and save (1); without it, a single save row 0. On any exception row 0 is marked
        /// failed, and row 1 as well when OpenFile is set, even if row 0 had already succeeded. An
        /// argument that is not a SchemaRss adds no rows.
        /// </summary>
        private static void SaveAsWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                Thread.CurrentThread.Name = _4CReeS.Win.UI.w.ex(-241560370);
                Thread.Sleep(20);
                savedControlSystem = null;
                if (args.Argument is SchemaRss schemaMfc)
                {
                    if (OpenFile)
                    {
                        saveAsWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560331)), schemaMfc.DisplayName));
                        saveAsWorker.ReportProgress(0, TaskOperations.Processing);
                        schemaMfc = importer.OpenSchema(schemaMfc.FileName);
                        saveAsWorker.ReportProgress(0, TaskOperations.Succedeed);
                        saveAsWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560441)), schemaMfc.DisplayName));
                        saveAsWorker.ReportProgress(1, TaskOperations.Processing);
                        savedControlSystem = schemaMfc.SaveAsNewControlSystem();
                        saveAsWorker.ReportProgress(1, TaskOperations.Succedeed);
                    }
                    else
                    {
                        saveAsWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560441)), schemaMfc.DisplayName));
                        savedControlSystem = schemaMfc.SaveAsNewControlSystem();
                        saveAsWorker.ReportProgress(0, TaskOperations.Succedeed);
                    }
                }
            }
            catch (Exception)
            {
                saveAsWorker.ReportProgress(0, TaskOperations.Failure);
                if (OpenFile)
                {
                    saveAsWorker.ReportProgress(1, TaskOperations.Failure);
                }
            }
        }

        private static void ExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Runs on the UI thread; clearing currentExport stops later comm events from being
            // taken as part of this export.
            currentExport = null;
            if (MultiExport)
            {
                multiExportDone.Set();
                return;
            }

            TaskList.btq.Visibility = Visibility.Visible;
            TaskList.btr.Visibility = Visibility.Hidden;
        }

        private static void ExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            Monitor.Enter(syncRoot);
            try
            {
                // Same row code as the other handlers. int.MaxValue sets every row not yet
                // finished, which is how a failure is spread over all open steps.
                if (args.ProgressPercentage == -1)
                {
                    TaskListItem item = new TaskListItem
                    {
                        Object = args.UserState.ToString()
                    };
                    item.SetOperation(TaskOperations.Waiting);
                    TaskList.TaskItems.Add(item);
                }
                else if (args.ProgressPercentage == int.MaxValue)
                {
                    foreach (TaskListItem item2 in taskList.TaskItems.Where(delegate (TaskListItem item)
                    {
                        return !item.IsFinished;
                    }))
                    {
                        item2.SetOperation((TaskOperations)args.UserState);
                    }
                }
                else
                {
                    taskList.TaskItems[args.ProgressPercentage].SetOperation((TaskOperations)args.UserState);
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Performs one export described by ExportOptions, setting currentExport before any
        /// connection so the comm handlers find it. Non-bootloader exports stamp the export date
        /// and host, set the statistic config and reset values if asked. The connection type picks
        /// the route: ComPort and Network talk to the device and wait on connectionEvent, SdCard
        /// writes files, ServerComDevice uploads only, and Bootloader sends visualizations. Server
        /// upload, message configs and visualization files follow at the next free row index. Any
        /// exception is logged and fails every open row.
        /// </summary>
        private static void ExportWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                Thread.CurrentThread.Name = _4CReeS.Win.UI.w.ex(-241560746);
                Thread.Sleep(20);
                ExportOptions exportOptions = (ExportOptions)args.Argument;
                SchemaRss schema = exportOptions.Schema;
                // A missing schema ends the run quietly, with no rows.
                if (schema == null)
                {
                    return;
                }

                currentExport = exportOptions;
                if (exportOptions.ConnectionType != ConnectionTypes.Bootloader)
                {
                    schema.ControlSystemExportDate = DateTime.Now;
                    schema.ClientHostname = schema.ActiveServerHostname;
                    schema.SetStatisticConfig();
                    if (exportOptions.ResetValues)
                    {
                        schema.ResetValues(false);
                    }
                }

                schema.SetConnectorVisualizationUsing();
                switch (exportOptions.ConnectionType)
                {
                    case ConnectionTypes.ComPort:
                        {
                            connectionEvent = new ManualResetEvent(initialState: false);
                            exportWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560709)), schema.ActiveConnection));
                            exportWorker.ReportProgress(0, TaskOperations.Processing);
                            // ConnectTcp only starts the link; WaitOne blocks until a finish sets
                            // the event. Rows 0 to 2, plus row 3 for importable schemas, belong to
                            // the device exchange, so the next free row is 3 or 4.
                            if (ConnectTcp(schema))
                            {
                                connectionEvent.WaitOne();
                                connectionEvent.Close();
                                if (!succeeded)
                                {
                                    break;
                                }

                                // A completed device load clears
                                // Globals.HasConfigLoadBeforeExport.
                                Globals.HasConfigLoadBeforeExport = false;
                                if (exportWorker.CancellationPending)
                                {
                                    // A cancel after the device load ends the export before any
                                    // upload.
                                    FinishExport(false, null);
                                    return;
                                }

                                int num3 = 3;
                                if (exportOptions.Schema.IsImportable)
                                {
                                    num3++;
                                }

                                // Example: for an importable schema num3 is 4; ExportToServer with
                                // server upload and web visualization fills rows 4 and 5 and
                                // returns 6, which ExportMessageConfigs uses next.
                                int num4 = ExportToServer(exportOptions, num3);
                                if (exportWorker.CancellationPending)
                                {
                                    FinishExport(false, null);
                                    break;
                                }

                                num4 = ExportMessageConfigs(exportOptions, num4);
                                SaveVisualization(exportOptions, num4);
                                // The last step reconnects in bootloader mode to send the
                                // visualization with logic, when that option is set.
                                ExportVisualizationWithLogicByNetwork(exportOptions, num4);
                                break;
                            }

                            // A link that is not configured fails the export at once.
                            FinishExport(false, null);
                            break;
                        }
                    case ConnectionTypes.Network:
                        {
                            connectionEvent = new ManualResetEvent(initialState: false);
                            exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560832)));
                            exportWorker.ReportProgress(0, TaskOperations.Processing);
                            // ConnectUsb tries the serial ports. If no Connected event has set
                            // isConnected within 500 ms, the export fails. This route skips
                            // message configs and the logic visualization.
                            if (ConnectUsb(exportOptions.Schema))
                            {
                                Thread.Sleep(500);
                                if (isConnected)
                                {
                                    connectionEvent.WaitOne();
                                    connectionEvent.Close();
                                    if (!succeeded)
                                    {
                                        break;
                                    }

                                    Globals.HasConfigLoadBeforeExport = false;
                                    if (exportWorker.CancellationPending)
                                    {
                                        FinishExport(false, null);
                                        return;
                                    }

                                    int num = 3;
                                    if (exportOptions.Schema.IsImportable)
                                    {
                                        num++;
                                    }

                                    int num2 = ExportToServer(exportOptions, num);
                                    if (exportWorker.CancellationPending)
                                    {
                                        FinishExport(false, null);
                                        break;
                                    }

                                    SaveVisualization(exportOptions, num2);
                                    break;
                                }

                                FinishExport(false, null);
                                break;
                            }

                            FinishExport(false, null);
                            break;
                        }
                    case ConnectionTypes.SdCard:
                        {
                            // The card folder is a fixed subfolder of the drive when it exists,
                            // else the drive root.
                            string driveName = exportOptions.Drive.Name;
                            string text = Path.Combine(driveName, _4CReeS.Win.UI.w.ex(-241560630));
                            if (!Directory.Exists(text))
                            {
                                text = driveName;
                            }

                            exportWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560581)), text));
                            exportWorker.ReportProgress(0, TaskOperations.Processing);
                            if (!string.IsNullOrEmpty(text) && Directory.Exists(text))
                            {
                                PointsSummary pointsSummary = new PointsSummary();
                                Calculator.GetTotalPoints(pointsSummary, exportOptions.Schema);
                                exportOptions.PointsSummary = pointsSummary;
                                // Points are checked against files on the card. The count file is
                                // parsed with Convert.ToInt32 (a missing file means 0; non-numeric
                                // content throws into the outer catch), and a second file must
                                // exist. Example: total 120, card 100 and pool 50 mean 20 points
                                // are needed; the user is asked, and Yes stores the SetDbPoints
                                // result in Schema.Points.
                                if (pointsSummary.TotalPoints > 0)
                                {
                                    int cardPoints = 0;
                                    string path = Path.Combine(text, _4CReeS.Win.UI.w.ex(-241560696));
                                    string path2 = Path.Combine(text, _4CReeS.Win.UI.w.ex(-241560650));
                                    if (File.Exists(path))
                                    {
                                        cardPoints = Convert.ToInt32(File.ReadAllText(path));
                                    }

                                    if (!File.Exists(path2))
                                    {
                                        TaskList.Dispatcher.Invoke(delegate
                                        {
                                            MessageBox.Show(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668405030)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668404919)), MessageBoxButton.OK, MessageBoxImage.Hand);
                                        });
                                        FinishExport(false, null);
                                        return;
                                    }

                                    if (cardPoints < exportOptions.PointsSummary.TotalPoints)
                                    {
                                        Pool pool = new Pool();
                                        int poolPoints = pool.GetPoints();
                                        int requiredPoints = (int)exportOptions.PointsSummary.TotalPoints - cardPoints;
                                        if (requiredPoints > poolPoints)
                                        {
                                            TaskList.Dispatcher.Invoke(delegate
                                            {
                                                MessageBox.Show(string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668405100)), cardPoints, pool.GetPoints(), requiredPoints), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668405075)), MessageBoxButton.OK, MessageBoxImage.Hand);
                                            });
                                            FinishExport(false, null);
                                            return;
                                        }

                                        MessageBoxResult dialogResult = MessageBoxResult.No;
                                        TaskList.Dispatcher.Invoke(delegate
                                        {
                                            dialogResult = MessageBox.Show(string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555367)), cardPoints, poolPoints, requiredPoints), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555335)), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                        });
                                        if (dialogResult == MessageBoxResult.Yes)
                                        {
                                            SdCardPool sdCardPool = new SdCardPool(path2)
                                            {
                                                IsVersion32 = (exportOptions.Schema.SerializeVersion < 3)
                                            };
                                            sdCardPool.Name = pool.Name;
                                            byte[] array = sdCardPool.SetDbPoints(requiredPoints);
                                            exportOptions.Schema.Points = array;
                                            exportOptions.NeededPoints = requiredPoints;
                                        }
                                        else
                                        {
                                            FinishExport(false, null);
                                            return;
                                        }
                                    }
                                }

                                try
                                {
                                    // The firmware version comes from a file on the card and is
                                    // empty when the file is missing. CheckFirmwareCompatiblity
                                    // returning true stops the export, while errors in reading are
                                    // only logged and the export goes on.
                                    string path3 = Path.Combine(text, _4CReeS.Win.UI.w.ex(-241560997));
                                    if (File.Exists(path3))
                                    {
                                        exportOptions.FirmwareVersion = File.ReadAllText(path3);
                                    }
                                    else
                                    {
                                        exportOptions.FirmwareVersion = string.Empty;
                                    }

                                    if (ConvertExt.CheckFirmwareCompatiblity((int)exportOptions.Schema.CurrentVersion, exportOptions.FirmwareVersion))
                                    {
                                        TaskList.Dispatcher.Invoke(delegate
                                        {
                                            MessageBox.Show(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668403532)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668403455)), MessageBoxButton.OK, MessageBoxImage.Hand);
                                        });
                                        FinishExport(false, null);
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(_4CReeS.Win.UI.w.ex(-241561012), ex);
                                }

                                // These paths are built by plain string concatenation onto the
                                // card folder.
                                string text2 = text + _4CReeS.Win.UI.w.ex(-241560987);
                                if (!Directory.Exists(text2))
                                {
                                    _ = Directory.CreateDirectory(text2);
                                }

                                string path4 = text2 + _4CReeS.Win.UI.w.ex(-241561065);
                                string path5 = text2 + _4CReeS.Win.UI.w.ex(-241561032);
                                // The device array is written with a CRC. Only when WriteFileCrc
                                // reports CanContinue does the export count as written, and
                                // importable schemas then also get the zipped system array beside
                                // it.
                                if (ModulIO.WriteFileCrc(exportOptions.Schema.ToMFSystemArray(), path5).CanContinue)
                                {
                                    if (exportOptions.Schema.IsImportable)
                                    {
                                        byte[] contents = exportOptions.Schema.ToSystemArrayZipped();
                                        File.WriteAllBytes(path4, contents);
                                    }

                                    succeeded = true;
                                }

                                // Once the files are written, points stored in the schema are
                                // charged to the pool and cleared; a failed write clears them
                                // without a charge.
                                if (succeeded)
                                {
                                    Globals.HasConfigLoadBeforeExport = false;
                                    if (exportOptions.Schema.Points.Length != 0)
                                    {
                                        Pool pool2 = new Pool();
                                        pool2.GetPoints();
                                        pool2.AddPoints(-exportOptions.NeededPoints, pool2.Name);
                                        exportOptions.Schema.Points = new byte[0];
                                        exportOptions.NeededPoints = 0;
                                    }

                                    exportWorker.ReportProgress(0, TaskOperations.Succedeed);
                                    if (exportWorker.CancellationPending)
                                    {
                                        FinishExport(false, null);
                                        break;
                                    }

                                    // Server rows start at 1 because the card step uses only row
                                    // 0; the logic visualization is saved into the card folder.
                                    int num5 = ExportToServer(exportOptions, 1);
                                    if (exportWorker.CancellationPending)
                                    {
                                        FinishExport(false, null);
                                        break;
                                    }

                                    num5 = ExportMessageConfigs(exportOptions, num5);
                                    SaveVisualizationWithLogic(exportOptions, num5, text);
                                }
                                else
                                {
                                    if (exportOptions.Schema.Points.Length != 0)
                                    {
                                        exportOptions.Schema.Points = new byte[0];
                                        exportOptions.NeededPoints = 0;
                                    }

                                    FinishExport(false, null);
                                }
                            }
                            else
                            {
                                FinishExport(false, null);
                            }
                            break;
                        }
                    case ConnectionTypes.ServerComDevice:
                        {
                            // Server-only export: publicRelease is true, row 0 mirrors the server
                            // result, and the server rows start at 1.
                            exportWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561053)), schema.ActiveCustomerServiceUrl));
                            exportWorker.ReportProgress(0, TaskOperations.Processing);
                            int num5 = ExportToServer(exportOptions, 1, publicRelease: true, out TaskOperations operations);
                            if (operations == TaskOperations.Succedeed)
                            {
                                Globals.HasConfigLoadBeforeExport = false;
                                exportWorker.ReportProgress(0, TaskOperations.Succedeed);
                            }
                            else
                            {
                                exportWorker.ReportProgress(0, TaskOperations.Failure);
                            }

                            if (exportWorker.CancellationPending)
                            {
                                FinishExport(false, null);
                                break;
                            }

                            num5 = ExportMessageConfigs(exportOptions, num5);
                            SaveVisualization(exportOptions, num5);
                            break;
                        }
                    case ConnectionTypes.Bootloader:
                        // Bootloader: each part runs only when its option is set, with rows
                        // counted from 0.
                        if (exportOptions.ExportWebvisu || exportOptions.ExportOverview)
                        {
                            ExportToServer(exportOptions, 0);
                        }

                        if (exportOptions.ExportVisu)
                        {
                            SaveVisualization(exportOptions, 0);
                        }

                        if (exportOptions.ExportVisuByNetwork)
                        {
                            ExportVisualizationByNetwork(exportOptions, 0);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and fails every row not yet finished.
                Log.Error(ex.Message);
                exportWorker.ReportProgress(int.MaxValue, TaskOperations.Failure);
            }
        }

        /// <summary>
        /// Appends a row, marks it Saving at index, and on the UI thread lets the user pick
        /// visualization parts; OK saves the chosen parts, and any other result saves the full
        /// visualization. index must be the position of the row just appended. Errors mark that row
        /// failed.
        /// </summary>
        private static void SaveVisualization(ExportOptions options, int index)
        {
            if (!options.ExportVisu)
            {
                return;
            }

            exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560855)));
            exportWorker.ReportProgress(index, TaskOperations.Saving);
            try
            {
                Schema schema = options.Schema.ToVisualizationSchema();
                TaskList.Dispatcher.Invoke(delegate
                {
                    VisualizationPartsWindow visualizationPartsWindow = new VisualizationPartsWindow(schema);
                    bool? flag = visualizationPartsWindow.ShowDialog();
                    if (flag.HasValue && flag.Value)
                    {
                        exporter.SaveVisualizationParts(options.Schema, visualizationPartsWindow.Schema);
                    }
                    else
                    {
                        exporter.SaveVisualization(options.Schema);
                    }
                });
                exportWorker.ReportProgress(index, TaskOperations.Succedeed);
            }
            catch (Exception)
            {
                exportWorker.ReportProgress(index, TaskOperations.Failure);
            }
        }

        /// <summary>
        /// Saves the visualization into a fixed subfolder of directory, created when missing, under
        /// a fixed file name; this runs only when ExportVisuWithLogic is set.
        /// </summary>
        private static void SaveVisualizationWithLogic(ExportOptions options, int index, string directory)
        {
            if (!options.ExportVisuWithLogic)
            {
                return;
            }

            string text = directory + _4CReeS.Win.UI.w.ex(-241560900);
            if (!Directory.Exists(text))
            {
                _ = Directory.CreateDirectory(text);
            }

            string text2 = text + _4CReeS.Win.UI.w.ex(-241560921);
            exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241560855)));
            exportWorker.ReportProgress(index, TaskOperations.Saving);
            try
            {
                Schema schema = options.Schema.ToVisualizationSchema();
                schema.FileName = text2;
                exporter.SaveVisualization(schema);
                exportWorker.ReportProgress(index, TaskOperations.Succedeed);
            }
            catch (Exception)
            {
                exportWorker.ReportProgress(index, TaskOperations.Failure);
            }
        }

        /// <summary>
        /// Opens a TCP link for a bootloader export. OnConnected then sends the visualization pack,
        /// and OnConfigLoadedReceived finishes the export, which releases the wait below. The
        /// connect row uses position 0.
        /// </summary>
        private static void ExportVisualizationByNetwork(ExportOptions options, int index)
        {
            if (!options.ExportVisuByNetwork)
            {
                return;
            }

            try
            {
                connectionEvent = new ManualResetEvent(initialState: false);
                exportWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561266)), options.Schema.ActiveConnection));
                exportWorker.ReportProgress(0, TaskOperations.Processing);
                if (ConnectTcp(options.Schema))
                {
                    connectionEvent.WaitOne();
                    connectionEvent.Close();
                    if (succeeded && exportWorker.CancellationPending)
                    {
                        FinishExport(false, null);
                    }
                }
                else
                {
                    FinishExport(false, null);
                }
            }
            catch (Exception)
            {
                exportWorker.ReportProgress(index, TaskOperations.Failure);
            }
        }

        /// <summary>
        /// Reuses the device link for the logic visualization after a normal export. Setting
        /// NextIndex to index and ConnectionType to Bootloader makes OnConnected mark this row
        /// done, append the next row and send the visualization pack; for example, index 6 marks
        /// row 6 and processes row 7. It waits one second before connecting.
        /// </summary>
        private static void ExportVisualizationWithLogicByNetwork(ExportOptions options, int index)
        {
            if (!options.ExportVisuWithLogic)
            {
                return;
            }

            try
            {
                options.NextIndex = index;
                connectionEvent = new ManualResetEvent(initialState: false);
                exportWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561266)), options.Schema.ActiveConnection));
                exportWorker.ReportProgress(options.NextIndex, TaskOperations.Processing);
                options.ConnectionType = ConnectionTypes.Bootloader;
                Thread.Sleep(1000);
                if (ConnectTcp(options.Schema))
                {
                    connectionEvent.WaitOne();
                    connectionEvent.Close();
                    if (succeeded && exportWorker.CancellationPending)
                    {
                        FinishExport(false, null);
                    }
                }
                else
                {
                    FinishExport(false, null);
                }
            }
            catch (Exception)
            {
                exportWorker.ReportProgress(options.NextIndex, TaskOperations.Failure);
            }
        }

        /// <summary>
        /// Uploads the default message settings when asked and returns the next free row index:
        /// index + 1 after using one row, otherwise index unchanged. Example: 6 in, 7 out when
        /// enabled.
        /// </summary>
        private static int ExportMessageConfigs(ExportOptions options, int index)
        {
            if (options.ExportMessageConfigs)
            {
                exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561330)));
                exportWorker.ReportProgress(index, TaskOperations.Uploading);
                List<UserToMessageData> list = new List<UserToMessageData>();
                list.AddRange(CreateDefaultMessageConfigs(options.Schema));
                if (uploadClient.UploadMessageConfig(options.Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(options.Schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, options.Schema.ControlSystemGuid, list))
                {
                    exportWorker.ReportProgress(index, TaskOperations.Succedeed);
                }
                else
                {
                    exportWorker.ReportProgress(index, TaskOperations.Failure);
                }

                return index + 1;
            }

            return index;
        }

        /// <summary>
        /// Builds three fixed settings for the system, each for all function blocks (Guid.Empty,
        /// address -1), with e-mail on and alarm and push off. new Guid throws FormatException when
        /// ControlSystemGuid is not a GUID string.
        /// </summary>
        private static List<UserToMessageData> CreateDefaultMessageConfigs(SchemaRss schema)
        {
            List<UserToMessageData> list = new List<UserToMessageData>();
            UserToMessageData userToMessageData = new UserToMessageData
            {
                ControlSystemID = new Guid(schema.ControlSystemGuid),
                FunctionBlockID = Guid.Empty,
                ResultType = 0,
                MessageID = 3004,
                FBAddress = -1,
                SendEmail = true,
                SendAlarm = false,
                SendPush = false
            };
            UserToMessageData userToMessageData2 = new UserToMessageData
            {
                ControlSystemID = new Guid(schema.ControlSystemGuid),
                FunctionBlockID = Guid.Empty,
                ResultType = 0,
                MessageID = 3901,
                FBAddress = -1,
                SendEmail = true,
                SendAlarm = false,
                SendPush = false
            };
            UserToMessageData userToMessageData3 = new UserToMessageData
            {
                ControlSystemID = new Guid(schema.ControlSystemGuid),
                FunctionBlockID = Guid.Empty,
                ResultType = 32,
                MessageID = -1,
                FBAddress = -1,
                SendEmail = true,
                SendAlarm = false,
                SendPush = false
            };
            list.Add(userToMessageData);
            list.Add(userToMessageData2);
            list.Add(userToMessageData3);
            return list;
        }

        /// <summary>
        /// Private release, with the outcome discarded.
        /// </summary>
        private static int ExportToServer(ExportOptions options, int index)
        {
            return ExportToServer(options, index, publicRelease: false, out TaskOperations _);
        }

        /// <summary>
        /// Uploads to the web service and returns the next free row index. With both ExportToServer
        /// and ExportWebvisu it uses rows x and x+1 and returns x+2. With ExportWebvisu alone or
        /// ExportOverview alone it uses row x and returns x+1. Otherwise nothing is uploaded,
        /// taskOperation stays Waiting and x is returned. Points are counted on currentExport,
        /// which the export worker set to the same options as e.
        /// </summary>
        private static int ExportToServer(ExportOptions e, int x, bool publicRelease, out TaskOperations taskOperation)
        {
            taskOperation = TaskOperations.Waiting;
            PointsSummary pointsSummary = new PointsSummary();
            Calculator.GetTotalPoints(pointsSummary, currentExport.Schema);
            currentExport.PointsSummary = pointsSummary;
            bool flag = false;
            if (e.ExportToServer && e.ExportWebvisu)
            {
                exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561137)));
                exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561193)));
                exportWorker.ReportProgress(x, TaskOperations.Uploading);
                exportWorker.ReportProgress(x + 1, TaskOperations.Uploading);
                // When points are needed, the server's count for the system is compared with the
                // total, and missing information fails both rows. Example: total 120, server 100
                // and pool 50 mean 20 are needed; once the user confirms, the pool record goes
                // into Schema.Points and travels with the upload.
                if (pointsSummary.TotalPoints > 0)
                {
                    PointsInformation pointsInformation = uploadClient.GetPointCountOfSystem(e.Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(e.Schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, new Guid(e.Schema.ControlSystemGuid));
                    if (pointsInformation == null || string.IsNullOrEmpty(pointsInformation.ID))
                    {
                        TaskList.Dispatcher.Invoke(delegate
                        {
                            _ = MessageBox.Show(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668402120)), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(668403455)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        });
                        exportWorker.ReportProgress(x, TaskOperations.Failure);
                        exportWorker.ReportProgress(x + 1, TaskOperations.Failure);
                        taskOperation = TaskOperations.Failure;
                        return x + 2;
                    }

                    if (pointsInformation.Points < currentExport.PointsSummary.TotalPoints)
                    {
                        Pool pool = new Pool();
                        int poolPoints = pool.GetPoints();
                        int requiredPoints = (int)currentExport.PointsSummary.TotalPoints - pointsInformation.Points;
                        if (requiredPoints > poolPoints)
                        {
                            TaskList.Dispatcher.Invoke(delegate
                            {
                                _ = MessageBox.Show(string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555053)), pointsInformation.Points, poolPoints, requiredPoints), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555012)), MessageBoxButton.OK, MessageBoxImage.Hand);
                            });
                            exportWorker.ReportProgress(x, TaskOperations.Failure);
                            exportWorker.ReportProgress(x + 1, TaskOperations.Failure);
                            taskOperation = TaskOperations.Failure;
                            return x + 2;
                        }

                        MessageBoxResult dialogResult = MessageBoxResult.No;
                        TaskList.Dispatcher.Invoke(delegate
                        {
                            dialogResult = MessageBox.Show(string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555367)), pointsInformation.Points, poolPoints, requiredPoints), Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241555335)), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        });
                        if (dialogResult == MessageBoxResult.Yes)
                        {
                            SdCardPool sdCardPool = new SdCardPool(Convert.FromBase64String(pointsInformation.ID))
                            {
                                IsVersion32 = (currentExport.Schema.SerializeVersion < 3)
                            };
                            sdCardPool.Name = pool.Name;
                            byte[] data = sdCardPool.SetDbPoints(requiredPoints);
                            currentExport.Schema.Points = data;
                            currentExport.NeededPoints = requiredPoints;
                        }
                        else
                        {
                            exportWorker.ReportProgress(x, TaskOperations.Failure);
                            exportWorker.ReportProgress(x + 1, TaskOperations.Failure);
                            taskOperation = TaskOperations.Failure;
                            return x + 2;
                        }
                    }
                }

                // TemplateUpload pushes the template into the system; otherwise the web
                // visualization is published with publicRelease as given.
                if (e.TemplateUpload)
                {
                    flag = uploadClient.UploadTemplateToSystem(e.Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(e.Schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, e.Schema.ControlSystemGuid, e.Schema.ToSystemArrayZipped(), e.Schema.ToVisualizationArrayZipped(), e.Schema.ToMFSystemArray());
                }
                else
                {
                    flag = uploadClient.UploadWebVisualization(e.Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(e.Schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, e.Schema.ControlSystemGuid, e.Schema.DisplayName, e.Schema.ToSystemArrayZipped(), e.Schema.ToVisualizationArrayZipped(), true, publicRelease, e.Schema.ToMFSystemArray(), e.TemplateID);
                }

                // On success the pool is charged for any points sent, and the web export date is
                // stamped except for template uploads. On failure the points are cleared without a
                // charge.
                if (flag)
                {
                    exportWorker.ReportProgress(x, TaskOperations.Succedeed);
                    exportWorker.ReportProgress(x + 1, TaskOperations.Succedeed);
                    taskOperation = TaskOperations.Succedeed;
                    if (currentExport.Schema.Points.Length != 0)
                    {
                        Pool pool2 = new Pool();
                        pool2.GetPoints();
                        pool2.AddPoints(-currentExport.NeededPoints, pool2.Name);
                        currentExport.Schema.Points = new byte[0];
                        currentExport.NeededPoints = 0;
                    }

                    if (!e.TemplateUpload)
                    {
                        currentExport.Schema.WebExportDate = DateTime.Now;
                    }
                }
                else
                {
                    exportWorker.ReportProgress(x, TaskOperations.Failure);
                    exportWorker.ReportProgress(x + 1, TaskOperations.Failure);
                    taskOperation = TaskOperations.Failure;
                    if (currentExport.Schema.Points.Length != 0)
                    {
                        currentExport.Schema.Points = new byte[0];
                        currentExport.NeededPoints = 0;
                    }
                }

                return x + 2;
            }

            // Web visualization alone: published with both flags false and no points check.
            if (e.ExportWebvisu)
            {
                exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561137)));
                exportWorker.ReportProgress(x, TaskOperations.Uploading);
                flag = uploadClient.UploadWebVisualization(e.Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(e.Schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, e.Schema.ControlSystemGuid, e.Schema.DisplayName, e.Schema.ToSystemArrayZipped(), e.Schema.ToVisualizationArrayZipped(), false, false, e.Schema.ToMFSystemArray(), e.TemplateID);
                if (flag)
                {
                    exportWorker.ReportProgress(x, TaskOperations.Succedeed);
                    taskOperation = TaskOperations.Succedeed;
                    e.Schema.WebExportDate = DateTime.Now;
                }
                else
                {
                    exportWorker.ReportProgress(x, TaskOperations.Failure);
                    taskOperation = TaskOperations.Failure;
                }

                return x + 1;
            }

            // Overview upload, using one row.
            if (e.ExportOverview)
            {
                exportWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561137)));
                exportWorker.ReportProgress(x, TaskOperations.Uploading);
                flag = uploadClient.UploadOverview(e.Schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(e.Schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, e.Schema.ControlSystemGuid, e.Schema.DisplayName, e.Schema.ToSystemArrayZipped(), e.Schema.ToVisualizationArrayZipped());
                if (flag)
                {
                    exportWorker.ReportProgress(x, TaskOperations.Succedeed);
                    taskOperation = TaskOperations.Succedeed;
                    e.Schema.WebExportDate = DateTime.Now;
                }
                else
                {
                    exportWorker.ReportProgress(x, TaskOperations.Failure);
                    taskOperation = TaskOperations.Failure;
                }

                return x + 1;
            }

            return x;
        }

        /// <summary>
        /// Ends an export under syncRoot. It records finished and the outcome, sets configLoadDone
        /// so KeepAlive does not report again, fails every open row on failure, disconnects the
        /// client when one is given, and releases the waiting worker. A null or already closed
        /// connectionEvent makes Set throw, which is ignored, and so is a failed progress report.
        /// </summary>
        private static void FinishExport(bool worked, CommClientQuaveTix client)
        {
            Monitor.Enter(syncRoot);
            try
            {
                finished = true;
                configLoadDone = true;
                succeeded = worked;
                if (!worked)
                {
                    try
                    {
                        exportWorker.ReportProgress(int.MaxValue, TaskOperations.Failure);
                    }
                    catch (Exception)
                    {
                    }
                }

                client?.Disconnect();
                try
                {
                    connectionEvent.Set();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Returns false when the schema has no configured link. Otherwise it drops any existing
        /// link, points the TCP client at ActiveIP and ControlSystemPort with no refresh interval
        /// (IPAddress.Parse throws on an invalid address), clears finished and connects. true means
        /// the attempt was made; the outcome arrives through the client's events and
        /// connectionEvent.
        /// </summary>
        private static bool ConnectTcp(SchemaRss schema)
        {
            if (ConnectionCheck.IsConfigured(ConnectionTypes.ComPort, schema))
            {
                if (tcpClient != null && tcpClient.IsConnected)
                {
                    tcpClient.Disconnect();
                }

                tcpClient.IpAddress = System.Net.IPAddress.Parse(schema.ActiveIP);
                tcpClient.Port = schema.ControlSystemPort;
                tcpClient.RefreshInterval = 0.0;
                finished = false;
                tcpClient.Connect();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the physical ports from last to first and stops once OnConnected has set
        /// isConnected. Returns true whenever the link is configured, even with no ports or no
        /// answer, so callers check isConnected after a pause.
        /// </summary>
        private static bool ConnectUsb(SchemaRss schema)
        {
            if (ConnectionCheck.IsConfigured(ConnectionTypes.Network, schema))
            {
                comPorts = CurrentComPort.GetPhysicalPorts();
                isConnected = false;
                for (int i = comPorts.Length - 1; i > -1; i--)
                {
                    if (isConnected)
                    {
                        break;
                    }

                    string comPort = comPorts[i];
                    usbClient.ComPort = comPort;
                    finished = false;
                    usbClient.Connect();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks for the SD drive on the UI thread and returns its name, or an empty string when
        /// the link is not configured or no drive is found.
        /// </summary>
        private static string FindSdDrive(SchemaRss schema)
        {
            string originalString = string.Empty;
            if (ConnectionCheck.IsConfigured(ConnectionTypes.SdCard, schema))
            {
                TaskList.Dispatcher.Invoke(delegate
                {
                    CurrentSdDrive currentSdDrive = new CurrentSdDrive();
                    if (currentSdDrive.FindSdDrive())
                    {
                        originalString = currentSdDrive.Drive.Name;
                    }
                });
            }

            return originalString;
        }

        /// <summary>
        /// Performs one import described by ImportOptions; Bootloader is not supported and fails at
        /// once. Device links wait on connectionEvent and leave the save row at 2, while SD card
        /// and server fetch the zipped system themselves and use row 1. When succeeded is set, the
        /// imported schema takes the local file name and server ID, loses stored points, gets a web
        /// export date if it had none, and is saved.
        /// </summary>
        private static void ImportWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                Thread.CurrentThread.Name = _4CReeS.Win.UI.w.ex(-241561510);
                Thread.Sleep(20);
                ImportOptions importOptions = (ImportOptions)args.Argument;
                SchemaRss schema = importOptions.Schema;
                if (schema == null)
                {
                    return;
                }

                currentImport = importOptions;
                if (importOptions.ConnectionType == ConnectionTypes.Bootloader)
                {
                    importWorker.ReportProgress(int.MaxValue, TaskOperations.Failure);
                    return;
                }

                int progress = 0;

                switch (importOptions.ConnectionType)
                {
                    case ConnectionTypes.ComPort:
                        {
                            connectionEvent = new ManualResetEvent(initialState: false);
                            importWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561569)), schema.ActiveConnection));
                            importWorker.ReportProgress(0, TaskOperations.Processing);
                            if (ConnectTcp(schema))
                            {
                                connectionEvent.WaitOne();
                                connectionEvent.Close();
                                // Rows 0 and 1 belong to the device exchange, so the save row is
                                // 2.
                                progress = 2;
                                break;
                            }

                            FinishImport(false, null);
                            break;
                        }
                    case ConnectionTypes.Network:
                        {
                            connectionEvent = new ManualResetEvent(initialState: false);
                            importWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561564)));
                            importWorker.ReportProgress(0, TaskOperations.Processing);
                            if (ConnectUsb(importOptions.Schema))
                            {
                                Thread.Sleep(500);
                                if (isConnected)
                                {
                                    connectionEvent.WaitOne();
                                    connectionEvent.Close();
                                    progress = 2;
                                    break;
                                }

                                FinishImport(false, null);
                                break;
                            }

                            FinishImport(false, null);
                            break;
                        }
                    case ConnectionTypes.SdCard:
                        {
                            // Reads the zipped system file from the card into a new schema.
                            string text = FindSdDrive(importOptions.Schema);
                            importWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561362)), text));
                            importWorker.ReportProgress(0, TaskOperations.Processing);
                            if (!string.IsNullOrEmpty(text) && Directory.Exists(text))
                            {
                                string text2 = text + _4CReeS.Win.UI.w.ex(-241561065);
                                if (File.Exists(text2))
                                {
                                    byte[] data = File.ReadAllBytes(text2);
                                    SchemaRss importedSchema = new SchemaRss();
                                    importedSchema.CreateFromArrayZipped(data);
                                    currentImport.ImportedSchema = importedSchema;
                                    importWorker.ReportProgress(0, TaskOperations.Succedeed);
                                    progress = 1;
                                    succeeded = true;
                                }
                                else
                                {
                                    FinishImport(false, null);
                                }
                            }
                            else
                            {
                                FinishImport(false, null);
                            }

                            break;
                        }
                    case ConnectionTypes.ServerComDevice:
                        {
                            importWorker.ReportProgress(-1, string.Format(Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241561421)), schema.ActiveCustomerServiceUrl));
                            importWorker.ReportProgress(0, TaskOperations.Processing);
                            byte[] array = new byte[0];
                            // Overview schemas are fetched with DownloadOverview and others with
                            // DownloadSystem; an empty array fails the import.
                            array = ((schema.SchemaType != SchemaTypes.Overview) ? uploadClient.DownloadSystem(schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, new Guid(schema.ControlSystemGuid)) : uploadClient.DownloadOverview(schema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, new Guid(schema.ControlSystemGuid)));
                            if (array.Length != 0)
                            {
                                SchemaRss importedSchema2 = new SchemaRss();
                                importedSchema2.CreateFromArrayZipped(array);
                                currentImport.ImportedSchema = importedSchema2;
                                importWorker.ReportProgress(0, TaskOperations.Succedeed);
                                progress = 1;
                                succeeded = true;
                            }
                            else
                            {
                                FinishImport(false, null);
                            }

                            break;
                        }
                }

                // On device routes succeeded comes from FinishImport; on the card and server
                // routes the branches above set it.
                if (!succeeded)
                {
                    return;
                }

                if (importWorker.CancellationPending)
                {
                    FinishExport(false, null);
                    return;
                }

                importWorker.ReportProgress(-1, Globals.GetResourceValue(_4CReeS.Win.UI.w.ex(-241557639)));
                importWorker.ReportProgress(progress, TaskOperations.Processing);
                try
                {
                    // A schema whose WebExportDate is DateTime.MinValue gets the current time.
                    if (currentImport.ImportedSchema.WebExportDate == DateTime.MinValue)
                    {
                        currentImport.ImportedSchema.WebExportDate = DateTime.Now;
                    }

                    currentImport.ImportedSchema.FileName = currentImport.Schema.FileName;
                    if (currentImport.ImportedSchema.Points.Length != 0)
                    {
                        currentImport.ImportedSchema.Points = new byte[0];
                    }

                    currentImport.ImportedSchema.ServerId = schema.ServerId;
                    exporter.Save(currentImport.ImportedSchema, false);
                    importWorker.ReportProgress(progress, TaskOperations.Succedeed);
                }
                catch (Exception ex)
                {
                    Log.Error(_4CReeS.Win.UI.w.ex(-241557748), ex);
                    importWorker.ReportProgress(progress, TaskOperations.Failure);
                }
            }
            catch (Exception)
            {
                importWorker.ReportProgress(int.MaxValue, TaskOperations.Failure);
            }
        }

        /// <summary>
        /// Waits half a second, then opens the imported schema on the UI thread. After a failed
        /// import ImportedSchema may be missing, and the resulting error is only logged. It then
        /// clears currentImport and switches the buttons back.
        /// </summary>
        private static void ImportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                Thread.Sleep(500);
                Globals.OpenSchemaRss(currentImport.ImportedSchema);
            }
            catch (Exception e2)
            {
                Log.Error(_4CReeS.Win.UI.w.ex(-241557721), e2);
            }

            currentImport = null;
            TaskList.btq.Visibility = Visibility.Visible;
            TaskList.btr.Visibility = Visibility.Hidden;
        }

        private static void ImportWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            Monitor.Enter(syncRoot);
            try
            {
                // Same row code as the export handler.
                if (args.ProgressPercentage == -1)
                {
                    TaskListItem item = new TaskListItem
                    {
                        Object = args.UserState.ToString()
                    };
                    item.SetOperation(TaskOperations.Waiting);
                    TaskList.TaskItems.Add(item);
                }
                else if (args.ProgressPercentage == int.MaxValue)
                {
                    foreach (TaskListItem item2 in taskList.TaskItems.Where(delegate (TaskListItem item)
                    {
                        return !item.IsFinished;
                    }))
                    {
                        item2.SetOperation((TaskOperations)args.UserState);
                    }
                }
                else
                {
                    taskList.TaskItems[args.ProgressPercentage].SetOperation((TaskOperations)args.UserState);
                }
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Ends an import: records finished and the outcome, fails the open rows on failure,
        /// disconnects the client when one is given, and releases the worker if an event exists.
        /// Unlike FinishExport, it takes no lock.
        /// </summary>
        private static void FinishImport(bool worked, CommClientQuaveTix client)
        {
            finished = true;
            succeeded = worked;
            if (!worked)
            {
                importWorker.ReportProgress(int.MaxValue, TaskOperations.Failure);
            }

            client?.Disconnect();
            connectionEvent?.Set();
        }
    }
}
