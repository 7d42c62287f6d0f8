/*
 * Command handlers of the main window that save the current schema, print the active designer
 * view, start and stop the schema simulation, and run a live-debug session against a control
 * system. Saving and simulation both work on the shared Globals.CurrentSchema, and each save path
 * first applies the same activation and data-point guard. Live debug gets data in one of two ways,
 * chosen from the toolbar selection. One is a TCP client whose events update the online/offline
 * display. The other is a timer that polls the upload web service, deserializes any ConfigPack it
 * returns and writes it into the schema on the dispatcher thread. The IsLiveDebug flag is checked
 * again at each step, so turning it off stops a poll that is already under way from changing the
 * schema.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Core.Encryption;
using System.IO;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core.Logging;
using System.Windows;
using Lorralor.Assemble.View.Classes;
using Lorralor.Assemble.ViewModel.Communication.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules.ClassesRss;
using System.Windows.Media;
using Lorralor.Assemble.Model.Communication;
using System.Threading;
using Lorralor.Assemble.Model.Communication.EventArgs;
using System.Windows.Threading;
using Lorralor.Assemble.ViewModel.Services;
using Lorralor.Assemble.ViewModel.UploadService;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common.Config;
using System.ServiceModel;
using Lorralor.Assemble.View.Expression;

namespace Lorralor.Assemble.View.Main.ViewModel
{
    /// <summary>
    /// ViewModel für das Hauptfenster.
    /// </summary>
    public partial class MainViewModel : ViewModelBase, IInitialized
    {
        #region "Schemaänderungen"

        internal void SaveCurrentSchemaWithBackup(string backupName)
        {
            try
            {
                // Without activation a schema may have at most 32 data points: with 33 the message
                // is shown and the method returns before any backup or save happens, while exactly
                // 32 still saves.
                if (!Globals.IsActivated(true) && Globals.CurrentSchema.GetDataPoints() > 32)
                {
                    MessageBox.Show(Application.Current.MainWindow, Globals.GetResourceValue("Abo.TooManyDataPointsInfo"), Globals.GetResourceValue("Abo.InvalidVersion"), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                // The backup is taken from the file at FileName before Saver overwrites it, so the
                // previous contents stay under backupName. If the backup throws, the save is
                // skipped and the same error message is shown.
                BinaryExport.BackupSchemaNamed(Globals.CurrentSchema.FileName, backupName);
                this.Saver.Save(Globals.CurrentSchema);

            }
            catch (Exception ex)
            {
                // Every failure of a save path ends here: the error is logged twice, shown to the
                // user and logged again with the exception at debug level, so no exception leaves
                // the handler.
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveError"));
                Log.Error(ex.Message);
                MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveErrorSchema"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Stop);
                Log.Debug("Error at saving: ", ex);
            }
        }

        /// <summary>
        /// Same guard and error handling as SaveCurrentSchemaWithBackup, but writes the schema
        /// without making a backup first.
        /// </summary>
        private void SaveCurrentSchema()
        {
            try
            {
                if (!Globals.IsActivated(true) && Globals.CurrentSchema.GetDataPoints() > 32)
                {
                    MessageBox.Show(Application.Current.MainWindow, Globals.GetResourceValue("Abo.TooManyDataPointsInfo"), Globals.GetResourceValue("Abo.InvalidVersion"), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                this.Saver.Save(Globals.CurrentSchema);


            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveError"));
                Log.Error(ex.Message);
                MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveErrorSchema"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Stop);
                Log.Debug("Error at saving: ", ex);
            }
        }

        private void Save_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Save command is disabled only when no schema is loaded.
            if (Globals.CurrentSchema == null)
                e.CanExecute = false;
            else
                e.CanExecute = true;
        }

        /// <summary>
        /// Uses the same activation guard as the other save paths. It differs only in the extra
        /// true argument passed to Saver.Save.
        /// </summary>
        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Globals.IsActivated(true) && Globals.CurrentSchema.GetDataPoints() > 32)
                {
                    MessageBox.Show(Application.Current.MainWindow, Globals.GetResourceValue("Abo.TooManyDataPointsInfo"), Globals.GetResourceValue("Abo.InvalidVersion"), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                this.Saver.Save(Globals.CurrentSchema, true);
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveError"));
                Log.Error(ex.Message);
                MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveErrorSchema"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.OK, MessageBoxImage.Stop);
                Log.Debug("Error at saving: ", ex);
            }
        }

        #endregion



        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Each designer mode prints through its own module. Any other mode does nothing,
                // which matches the modes that Print_Enabled allows.
                if (Globals.Mode == AssembleMode.LogicDesigner)
                {
                    ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.Print();
                }
                else if (Globals.Mode == AssembleMode.LayoutDesigner)
                {
                    ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.Print();
                }
                else if (Globals.Mode == AssembleMode.UserInterface)
                {
                    ContentModules.GetInstance().SchemaManager.Print();
                }
            }
            catch (Exception)
            {
                // The exception is dropped and only the localized print error is logged.
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.PrintError"));
            }
        }

        private void Print_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LayoutDesigner || Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.UserInterface)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        #region StartSimulation / StopSimulation

        private void StartSimulation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The timer is only started when it is not already running, so a second start
                // keeps the original _simulationStartTicks instead of resetting it.
                if (!_timer.IsEnabled)
                {
                    _simulationStartTicks = DateTime.Now.Ticks;
                    _timer.Start();
                }
                // Points the module's ComPort at the simulator singleton, so the simulation runs
                // against the simulator instead of a real port.
                Globals.CurrentSchema.NoModule.ModulMfc.ComPort = FutusSimulatorComPort.GetInstance;
                Globals.CurrentSchema.ResetFreigabeErr();
                // Every RSS interface is initialised before the schema starts, because Start runs
                // on its own thread right after this loop.
                foreach (CommunicationInterfaceRSS team in Globals.CurrentSchema.InterfacesRss)
                {
                    team.InitializeStart();
                }
                // Start runs on a separate thread so that the command handler returns and the UI
                // thread is not blocked while the schema starts.
                var thrd = new System.Threading.Thread(Globals.CurrentSchema.Start); thrd.Name = "StartSimulation"; thrd.Start();
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaStartError"));
            }
        }

        private void StartSimulation_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.LayoutDesigner)
            {
                if (IsLiveDebug == false)
                {
                    if (Globals.CurrentSchema != null && Globals.CurrentSchema.IsRunning == false && Globals.CurrentSchema.IsStarting == false)
                    {
                        // Example: in LayoutDesigner, with live debug off and the schema neither
                        // running nor starting, the command is still disabled while even one RSS
                        // interface reports IsConnecting.
                        if (Globals.CurrentSchema.InterfacesRss.Count(i => i.IsConnecting) == 0)
                            e.CanExecute = true;
                        else
                            e.CanExecute = false;
                    }
                    else
                        e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else
                e.CanExecute = false;
        }

        private void StopSimulation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                _timer.Stop();
                // Resetting Time to DateTime.MinValue clears the displayed simulation time along
                // with the stopped timer.
                Time = DateTime.MinValue;
                // The flag is set before the Stop thread is created, so Stop already sees it when
                // it runs.
                Globals.CurrentSchema.IgnoreQueueClear = true;
                var thrd = new System.Threading.Thread(Globals.CurrentSchema.Stop); thrd.Name = "StopSimulation"; thrd.Start();
                // The shared port is disconnected at once on this thread, without waiting for the
                // Stop thread to finish.
                var comport = CurrentComPort.GetInstance();
                comport.ComPort.Disconnect();
                Globals.CurrentSchema.ResetFreigabeErr();
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaStopError"));
            }
        }

        private void StopSimulation_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.Mode == AssembleMode.LogicDesigner || Globals.Mode == AssembleMode.LayoutDesigner)
            {
                if (IsLiveDebug == false)
                {
                    // The counterpart of StartSimulation_Enabled: stopping is allowed while the
                    // schema is running or still starting, but not during live debug or outside
                    // the two designer modes.
                    if (Globals.CurrentSchema != null && (Globals.CurrentSchema.IsRunning == true || Globals.CurrentSchema.IsStarting == true))
                        e.CanExecute = true;
                    else
                        e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else
                e.CanExecute = false;
        }
        #endregion

        #region LiveDebug

        private void StartLiveDebug_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // IsLiveDebug is set before the worker starts, because GetLiveDataFromServer and
                // LoadConfigPack return at once while it is false.
                IsLiveDebug = true;
                NoSimulation = false;

                if (!_timer.IsEnabled)
                {
                    _simulationStartTicks = DateTime.Now.Ticks;
                    _timer.Start();
                }
                Globals.CurrentSchema.NoModule.ModulMfc.ComPort = FutusSimulatorComPort.GetInstance;
                Globals.CurrentSchema.ResetFreigabeErr();

                // GetLiveData runs on its own thread, so the client setup does not block the UI.
                var thrd = new System.Threading.Thread(GetLiveData);
                thrd.Name = "StartLiveDebug";
                thrd.Start();

            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaStartError"));
            }
        }

        private void GetLiveData()
        {
            var isNetwork = false;

            // The toolbar selection is compared with the localized "Network" text, so the choice
            // follows the current language's resource value. Any other selection uses the
            // web-service path.
            if (SelectedLiveDebugItem.Equals(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Config.Network")))
            {
                isNetwork = true;
            }
            try
            {
                if (isNetwork)
                {
                    RenewClient();
                    // An ActiveIP that cannot be parsed makes IPAddress.Parse throw, and the catch
                    // below logs it without starting the client.
                    _client.IpAddress = System.Net.IPAddress.Parse(Globals.CurrentSchema.ActiveIP);
                    _client.RefreshInterval = LiveDebugInterval;
                    _client.StartAsync();
                }
                else
                {
                    RenewClient(Globals.CurrentSchema);
                    // The timer fires at once and then every LiveDebugInterval seconds, converted
                    // to milliseconds. For example, an interval of 2 gives a period of 2000 ms.
                    _webclientTimer = new Timer(GetLiveDataFromServer, null, 0, (int)(LiveDebugInterval * 1000));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error at LiveDebug: ", ex);
            }
        }

        public void RenewClient(SchemaRss schema)
        {
            // An empty or null URL falls back to the shared default upload client. Otherwise a
            // separate client is created for the schema's customer service URL.
            var url = schema.ActiveCustomerServiceUrl;

            if (string.IsNullOrEmpty(url))
            {
                _clientWebserver = WebServices.GetInstance().UploadService;
            }
            else
            {
                _clientWebserver = WebServices.GetInstance().GetNewUploadServiceClient(url);
            }
        }

        private void GetLiveDataFromServer(Object sender)
        {
            // TryEnter does not wait: if the previous tick still holds the lock, this tick is
            // skipped instead of piling up requests behind it.
            if (Monitor.TryEnter(LockObject))
            {
                try
                {
                    if (!IsLiveDebug)
                        return;

                    if (_clientWebserver.IsAlive())
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // Checked again on the UI thread, because live debug may have been
                            // switched off while the alive check was running.
                            if (!IsLiveDebug)
                                return;

                            SetLiveDebugConnectionState(true);
                        });

                        if (!IsLiveDebug)
                            return;

                        // The password is encrypted with TripleDES before it is sent, and
                        // _lastChangeDate asks for changes made since the previous poll.
                        var data = _clientWebserver.DownloadLiveData(Globals.CurrentSchema.ActiveCustomerServiceUser, Encrypt.EncryptTripleDes(Globals.CurrentSchema.ActiveCustomerServicePassword), PrivateConfig.CustomerID, new Guid(Globals.CurrentSchema.ControlSystemGuid), _lastChangeDate);

                        // The date is updated even when nothing came back, so the next poll covers
                        // only the period after this request.
                        _lastChangeDate = DateTime.UtcNow;

                        if (data != null && data.Length > 0)
                        {
                            var cPack = new ConfigPack();
                            using (Stream changeStream = new MemoryStream(data))
                            {
                                // The pack is deserialized on the timer thread, and only loading
                                // into the schema is moved to the dispatcher.
                                cPack.DeSerialize(_serializer, changeStream);
                            }

                            this.Dispatcher.Invoke(() =>
                            {
                                LoadConfigPack(cPack);
                            });
                        }
                    }
                    else
                    {
                        Log.Error(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ServiceTestFailed"));
                        this.Dispatcher.Invoke(() =>
                        {
                            SetLiveDebugConnectionState(false);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a bad ControlSystemGuid string in the Guid
                    // constructor, shows the connection as offline. The lock is still released in
                    // the finally block.
                    Log.Error("Error at GetLiveDataFromServer: ", ex);
                    this.Dispatcher.Invoke(() =>
                    {
                        SetLiveDebugConnectionState(false);
                    });
                }
                finally
                {
                    Monitor.Exit(LockObject);
                }
            }
        }

        private void LoadConfigPack(ConfigPack loadedpack)
        {
            if (!IsLiveDebug)
                return;

            var sameId = false;
            // A pack whose ControlSystemGuid differs from the schema's is only applied when the
            // user answers Yes. No and Cancel both leave the schema unchanged.
            if (Globals.CurrentSchema.ControlSystemGuid != loadedpack.ControlSystemGuid)
            {
                // Das Schema gehört zu einer anderen Steuerung.
                this.Dispatcher.Invoke(() =>
                {
                    if (MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ConfigLoadFailed3"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.LoadError"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        sameId = true;
                });
            }
            else
            {
                sameId = true;
            }

            if (sameId)
            {
                var loader = new LoadConfigPack(Globals.CurrentSchema, Application.Current.MainWindow);
                loader.Load(loadedpack);
                // Every item in the loaded pack is marked for loading, so SaveToSchema applies the
                // whole pack without any selection by the user.
                foreach (LoadConfigItem item in loader.Items)
                {
                    item.LoadConfig = true;
                }

                try
                {
                    // MsgMfc logging is switched off while the pack is written. The finally block
                    // turns it back on even if SaveToSchema throws.
                    MsgMfc.LogActive = false;
                    loader.SaveToSchema();
                }
                finally
                {
                    MsgMfc.LogActive = true;
                }
            }
        }

        private void RenewClient()
        {
            // The handlers are detached from the old client before the reference is dropped, so
            // events from that instance no longer reach this view model. The old client is not
            // disconnected here.
            if (_client != null)
            {
                _client.DataReceived -= Client_DataReceived;
                _client.ErrorReceived -= Client_ErrorReceived;
                _client.Connected -= Client_Connected;
                _client.RemoteSideDisconnected -= Client_RemoteSideDisconnected;
                _client.SchemaNotAvailable -= Client_SchemaNotAvailable;

                _client = null;
            }
            var interval = "21";
            var retries = "3";
            // The interval and retry strings are converted with Convert.ToByte, so they must be
            // whole numbers from 0 to 255, or the conversion throws.
            _client = new CommClientVMTCP(System.Convert.ToByte(interval), System.Convert.ToByte(retries));
            _client.DataReceived += Client_DataReceived;
            _client.ErrorReceived += Client_ErrorReceived;
            _client.Connected += Client_Connected;
            _client.RemoteSideDisconnected += Client_RemoteSideDisconnected;
            _client.SchemaNotAvailable += Client_SchemaNotAvailable;
            _client.IsExpertMode = true;
            _client.Trace = false;
        }

        public void DisconnectClient()
        {
            try
            {
                // A missing or unconnected client is not an error, and exceptions from Disconnect
                // are only logged at debug level.
                if (_client != null)
                {
                    if (_client.IsConnected)
                        _client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Disconnect failed: ", ex);
            }
            finally
            {
                // Runs in every case, so the toolbar shows offline after any disconnect attempt.
                SetLiveDebugConnectionState(false);
            }
        }

        /// <summary>
        /// Sets the toolbar's live-debug text and colour together, so the two always agree: green
        /// with the online text, red with the offline text.
        /// </summary>
        private void SetLiveDebugConnectionState(bool connected)
        {
            if (connected)
            {
                IsConnectedStringLiveDebug = Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.State.Online");
                IsConnectedColorLiveDebug = Brushes.Green;
            }
            else
            {
                IsConnectedStringLiveDebug = Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Simulation.State.Offline");
                IsConnectedColorLiveDebug = Brushes.Red;
            }
        }
        private void Client_SchemaNotAvailable(object sender, EventArgs e)
        {
            // SchemaNotAvailable, RemoteSideDisconnected and ErrorReceived all disconnect first,
            // which sets the state to offline, and then log the reason.
            this.DisconnectClient();
            Log.Error(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.ControlSystemNotAvailable"));
        }

        private void Client_RemoteSideDisconnected(object sender, EventArgs e)
        {
            this.DisconnectClient();
            Log.Error(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.InvalidConnection"));
        }

        private void Client_Connected(object sender, EventArgs e)
        {
            // Only the Connected event sets the TCP path online. The web-service path sets its
            // state from the IsAlive check instead.
            this.SetLiveDebugConnectionState(true);
        }

        private void Client_ErrorReceived(object sender, ErrorMessageEventArgs e)
        {
            this.DisconnectClient();
            Log.Error(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.InvalidConnection"));
        }

        #endregion
    }
}
