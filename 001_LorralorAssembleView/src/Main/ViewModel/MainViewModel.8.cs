/*
 * Loads a schema file on a BackgroundWorker and rebuilds the designers around the result, and
 * creates fresh schemas of a chosen type with a default communication interface.
 * OpenSchemaInternAsync runs on the UI thread: it stops the logic processor, swaps in an empty
 * placeholder schema through SetNewSchema, and starts the worker. The worker runs
 * OpenSchemaIntern, which reports progress to the shared background loader and marshals any dialog
 * or title change through the application dispatcher. RunWorkerCompleted then reopens both
 * designers and re-enables them. Globals.CurrentSchema is the shared state that every method here
 * reads or replaces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Common;
using static Lorralor.Assemble.Model.Common.Processor;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Helpers;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Persistence;
using Lorralor.Assemble.View.Classes;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Main.View;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Common.View;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Communication.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Monitoring;
using Lorralor.Assemble.ViewModel.Server;
using Lorralor.Assemble.ViewModel.UndoRedo;
using Lorralor.Assemble.ViewModel.Updater;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.View.Main.ViewModel
{
    /// <summary>
    ///     The main view model
    /// </summary>
    public partial class MainViewModel : ViewModelBase, Lorralor.Assemble.ViewModel.Common.IInitialized
    {
        #region Methods

        #region BackgroundWorkerOpenModbus
        /// <summary>
        /// Raised on the thread that started the worker; forwards each ReportProgress value (10 to
        /// 75 during a load) to the shared loader's percentage.
        /// </summary>
        private void BackgroundWorkerOpen_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Lorralor.Assemble.ViewModel.Common.Globals.BackgroundLoader.Percentage = e.ProgressPercentage;
        }
        /// <summary>
        /// Runs whether OpenSchemaIntern finished, returned early or hit an exception. In every
        /// case the designers reopen whatever Globals.CurrentSchema holds at that point, which may
        /// still be the empty placeholder set by OpenSchemaInternAsync.
        /// </summary>
        private void BackgroundWorkerOpen_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Opening the schemas and enabling features is dispatched to the logic designer's
            // dispatcher, so it runs on that control's thread rather than the completion thread.
            ContentModules.GetInstance().LogicDesigner.Dispatcher.Invoke(
                        new Action(
                        delegate
                        {
                            ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.OpenSchema();
                            ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.OpenSchema();
                            ContentModules.GetInstance().LogicDesigner.EnableFeatures();
                            ContentModules.GetInstance().VisualDesigner.EnableFeatures();
                        }
                    ));

            // Done after both designers have opened the schema, so the schema manager marks the
            // schema that is now loaded.
            ContentModules.GetInstance().SchemaManager.ConvertedViewModel.MarkOpenedSchema();

            // Undoes the IgnoreLogging = true set during the load, and the loader overlay and
            // designer locks from OpenSchemaInternAsync are released here. The loader never
            // reports 100 because it is hidden directly.
            Globals.CurrentSchema.IgnoreLogging = false;
            Globals.BackgroundLoader.IsLoading = false;
            ContentModules.GetInstance().LogicDesigner.IsEnabled = true;
            ContentModules.GetInstance().VisualDesigner.IsEnabled = true;

        }

        /// <summary>
        /// Worker-thread entry point. The filename arrives as e.Argument from RunWorkerAsync.
        /// </summary>
        private void BackgroundWorkerOpen_DoWork(object sender, DoWorkEventArgs e)
        {
            // Names the worker thread so that log entries and debugger views can tell it apart
            // from the UI thread.
            Thread.CurrentThread.Name = "WorkerOpenSchema";
            OpenSchemaIntern(e.Argument);
        }


        /// <summary>
        /// Must be called on the UI thread because it touches designer controls directly. The order
        /// matters: the designers are locked and reset before the worker starts, so the user cannot
        /// edit a schema that is about to be replaced.
        /// </summary>
        internal void OpenSchemaInternAsync(string filename)
        {
            // Stops the logic processor before the current schema is torn down, so it does not
            // keep running against a schema that is being replaced.
            LogicProcessor.Stop();

            Globals.BackgroundLoader.Percentage = 0;
            Globals.BackgroundLoader.IsLoading = true;
            ContentModules.GetInstance().LogicDesigner.IsEnabled = false;
            ContentModules.GetInstance().VisualDesigner.IsEnabled = false;

            // Installs an empty control-system schema without asking for a controller
            // (askController is false). This detaches the old schema's log handler and gives the
            // designers something valid to show while the file loads.
            SetNewSchema(SchemaTypes.Controlsystem, null, false);

            // The visual designer control and both converted view models are reset so no element
            // of the previous schema stays on screen.
            ContentModules.GetInstance().VisualDesigner.ResetDesigner();
            ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.ResetDesigner();
            ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.ResetDesigner();
            // Pre-load steps count as 10%. The worker continues from 12.
            Globals.BackgroundLoader.Percentage = 10;

            // Throws if the worker is already busy, so a second open must wait for the completion
            // handler.
            BackgroundWorkerOpen.RunWorkerAsync(filename);

        }

        /// <summary>
        /// Runs on the worker thread and takes the filename as object because it arrives from
        /// DoWorkEventArgs. An early return inside the try block still runs the finally block, but
        /// it skips the compatibility check at the end. On success it replaces
        /// Globals.CurrentSchema.
        /// </summary>
        internal void OpenSchemaIntern(object objfilename)
        {
            try
            {
                SchemaRss schema;
                // A null argument leaves the filename empty, which routes the load to the
                // parameterless Loader.OpenSchema overload below.
                string filename = string.Empty;
                if (objfilename != null)
                {
                    filename = (string)objfilename;
                }
                BackgroundWorkerOpen.ReportProgress(12);
                // A filename that is empty or points to a file that does not exist falls back to
                // Loader.OpenSchema() instead of failing.
                if (!string.IsNullOrEmpty(filename) && System.IO.File.Exists(filename))
                {
                    schema = Loader.OpenSchema(filename);
                }
                else
                {
                    schema = Loader.OpenSchema();
                }
                BackgroundWorkerOpen.ReportProgress(40);
                // A null result (for example, nothing chosen or nothing loadable) returns without
                // touching the current schema, so the completion handler reopens the placeholder.
                if (schema == null)
                    return;


                // Rejects schemas saved by a newer program version. Schema versions without a dot
                // skip this check.
                if (!string.IsNullOrEmpty(schema.LastModifiedVersion))
                {
                    if (schema.LastModifiedVersion.Contains("."))
                    {
                        // Both version strings drop their last dot-separated segment before
                        // comparing. For example, "2.5.3" becomes "2.5" and "2.4.9" becomes "2.4",
                        // and a positive comparison result means the schema is newer, so a warning
                        // is shown and loading stops. Versions that differ only in the last
                        // segment, such as "2.4.9" against "2.4.1", compare as equal and load.
                        if (schema.LastModifiedVersion.Remove(schema.LastModifiedVersion.LastIndexOf(".")).CompareVersionNumbers(Globals.ReleaseVersionTS.Remove(Globals.ReleaseVersionTS.LastIndexOf("."))) > 0)
                        {
                            Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                            MessageBox.Show(Application.Current.MainWindow, Globals.GetResourceValue("Lorralor.Assemble.MessageBox.OldAssembleVersion"),
                            Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.WrongVersion"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning)));

                            return;
                        }
                    }
                }

                // A schema with a protection password may load only after the user types that
                // exact password.
                if (!string.IsNullOrEmpty(schema.ProtectionPassword))
                {
                    // The dialog is created and shown on the UI thread through the dispatcher,
                    // because WPF windows cannot be created on the worker thread. Invoke blocks
                    // the worker until the dialog closes and returns its bool.
                    if (!Application.Current.Dispatcher.Invoke(new Func<bool>(() =>
                    {
                        PasswordWindow pw = new PasswordWindow(false);
                        pw.ShowDialog();
                        // The comparison is exact and case-sensitive. An empty entry or a
                        // cancelled dialog counts as a wrong password, which logs an error and
                        // aborts the load.
                        if (!string.IsNullOrEmpty(pw.Text) && pw.Text.Equals(schema.ProtectionPassword))
                        {
                            return true;
                        }
                        else
                        {
                            Log.Error(Globals.GetResourceValue("Web.InvalidPassword"));
                            return false;
                        }
                    })))
                        return;

                }
                // Undo history is cleared only after the version and password checks pass, so a
                // rejected file leaves the history untouched.
                UndoRedoManager.Instance().Clear();


                BackgroundWorkerOpen.ReportProgress(45);
                // Message logging is off during the load and turned back on in the finally block,
                // even after an exception.
                MsgMfc.LogActive = false;
                // Detaches the handler from the schema about to be replaced, which is normally the
                // placeholder that SetNewSchema subscribed. Without this step, the old schema's
                // offline pack would keep calling HandleLogMessages.
                if (Globals.CurrentSchema != null)
                {
                    Globals.CurrentSchema.Packs.OfflineMessagePack.MessageItemsEnqued -= HandleLogMessages;
                }

                Globals.CurrentSchema = schema;

                // ApplicationTitle is set through the application dispatcher because this code
                // runs on the worker thread.
                Application.Current.Dispatcher.Invoke(
                     new Action(
                     delegate
                     {
                         ApplicationTitle = Globals.CurrentSchema.DisplayName + " - Assemble";
                     }
                 ));
                // IgnoreLogging stays true until RunWorkerCompleted clears it, so changes made
                // while the load finishes are not logged. Type changes on the root block are
                // locked for loaded schemas.
                Globals.CurrentSchema.IgnoreLogging = true;
                Globals.CurrentSchema.FunctionBlock.CanChangeType = false;
                BackgroundWorkerOpen.ReportProgress(50);
                Globals.CurrentSchema.FunctionBlock.DoModeChanged();
                BackgroundWorkerOpen.ReportProgress(65);

                // The handler is attached and SendMessage2Offline set only when the loaded schema
                // had the flag off. A schema saved with the flag on is not subscribed here.
                if (!Globals.CurrentSchema.SendMessage2Offline)
                {
                    Globals.CurrentSchema.SendMessage2Offline = true;
                    Globals.CurrentSchema.Packs.OfflineMessagePack.MessageItemsEnqued += HandleLogMessages;
                    SetLogMessageHandlerRecursive(Globals.CurrentSchema.FunctionBlock);
                }

                // If the schema names a server that the server list no longer has, its ServerId is
                // cleared. Any exception from this lookup is swallowed so the load can still
                // succeed.
                try
                {
                    // Check if a Connectserver is assigned with the schema (schema in not committed to connectserver)
                    if (Globals.CurrentSchema.HasServer && (!Servers.GetInstance.ServerExists(Globals.CurrentSchema.ServerId)))
                    {
                        Globals.CurrentSchema.ServerId = string.Empty;
                    }
                }
                catch (Exception)
                {


                }


                // Reports 70 and then 75 back to back. The completion handler hides the loader
                // without reporting a higher value.
                BackgroundWorkerOpen.ReportProgress(70);
                BackgroundWorkerOpen.ReportProgress(75);
            }
            catch (Exception ex)
            {
                // An exception anywhere in the load is reported with the schema current at that
                // moment and logged. It does not propagate, so RunWorkerCompleted still sees no
                // error.
                MsgMfc.SendExceptionMessage(Globals.CurrentSchema, "OpenSchema", ex);
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.OpenSchemaError"));

            }
            finally
            {
                MsgMfc.LogActive = true;
            }
            // Reached only when the try block ran to its end or threw. Early returns skip it. The
            // schema here may still be the placeholder if the exception came before the swap.
            if (Globals.CurrentSchema != null)
            {
                CheckFunctionblockCompatibility(Globals.CurrentSchema.FunctionBlock);
                if (Globals.CurrentSchema.NoModule != null)
                {
                    // Points the schema's NoModule at the simulator COM port singleton, as
                    // SetNewSchema also does for new schemas.
                    Globals.CurrentSchema.NoModule.ModulMfc.ComPort = FutusSimulatorComPort.GetInstance;
                }
            }
        }

        /// <summary>
        /// Walks the block tree depth-first, parent before children, and warns once for each
        /// incompatible block through both a message box and a system message. Recursion ends at
        /// blocks whose FunctionBlockList is empty.
        /// </summary>
        private void CheckFunctionblockCompatibility(FunctionBlockMfc fb)
        {
            if (!fb.IsCompatible)
            {
                MessageBox.Show("Der Funktionsblock " + fb.Name + " hat zu viele Modi! Prüfen Sie den Modus des Funktionsblockes auf Funktionalität!","Regelung inkompatible",MessageBoxButton.OK, MessageBoxImage.Warning);
                MsgMfc.SendMessage(this, SystemMessageId.WarningLogicNotCompatible, new[] { fb.Name, "Zu viele Modi! Prüfen Sie den Modus des Funktionsblockes auf Funktionalität!" });
            }
            foreach (FunctionBlockMfc fbm in fb.FunctionBlockList.Values)
            {
                CheckFunctionblockCompatibility(fbm);
            }
            
        }

        /// <summary>
        /// Entry used for user-created schemas. It always asks for the controller hardware series
        /// when the type needs one.
        /// </summary>
        internal void SetNewSchema(SchemaTypes type)
        {
            SetNewSchema(type, null, true);
        }

        /// <summary>
        /// Replaces Globals.CurrentSchema with either the given schema or a newly built one, then
        /// rewires logging and reopens the designers. Any exception is caught and only logged,
        /// which can leave the schema partly set up.
        /// </summary>
        internal void SetNewSchema(SchemaTypes type, SchemaRss schema, bool askController)
        {
            try
            {
                UndoRedoManager.Instance().Clear();

                // Stops the view model's timer and resets Time to DateTime.MinValue, so elapsed
                // time starts again for the new schema.
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                }
                #region Set time
                Time = DateTime.MinValue;
                #endregion

                // Detaches from the outgoing schema first, so only the schema installed below
                // sends messages to HandleLogMessages.
                if (Globals.CurrentSchema != null)
                {
                    Globals.CurrentSchema.Packs.OfflineMessagePack.MessageItemsEnqued -= HandleLogMessages;
                }

                ContentModules.GetInstance().VisualDesigner.ResetDesigner();
                ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.ResetDesigner();
                ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.ResetDesigner();

                // With no schema given, a new SchemaRss is built, and its root block name and
                // type-change permission depend on the type. A passed-in schema is used as it is,
                // apart from the fields set after this block.
                if (schema == null)
                {
                    Globals.CurrentSchema = new SchemaRss();
                    switch (type)
                    {

                        // Overview schemas are the only type whose root block cannot change type.
                        case SchemaTypes.Overview:
                            {
                                Globals.CurrentSchema.FunctionBlock.Name = Globals.GetResourceValue("Lorralor.Assemble.View.New.Overview");
                                Globals.CurrentSchema.FunctionBlock.CanChangeType = false;
                                break;
                            }
                        case SchemaTypes.Controlsystem:
                            {
                                Globals.CurrentSchema.FunctionBlock.Name = Globals.GetResourceValue("Lorralor.Assemble.View.New.Controlsystem");
                                Globals.CurrentSchema.FunctionBlock.CanChangeType = true;
                                // Only control-system and template schemas ask for a hardware
                                // series and add a matching default interface, and only when
                                // askController is true. OpenSchemaInternAsync passes false, so
                                // its placeholder gets no interface.
                                if (askController)
                                {
                                    Globals.CurrentSchema.HWSerie = AskHWSerie();
                                    AddInterfaceForHWSerie();
                                }
                                break;
                            }
                        case SchemaTypes.Template:
                            {
                                Globals.CurrentSchema.FunctionBlock.Name = Globals.GetResourceValue("Lorralor.Assemble.View.New.Template");
                                Globals.CurrentSchema.FunctionBlock.CanChangeType = true;
                                if (askController)
                                {
                                    Globals.CurrentSchema.HWSerie = AskHWSerie();
                                    AddInterfaceForHWSerie();
                                }
                                break;
                            }
                        // Function-block schemas never get a hardware series or interface here.
                        case SchemaTypes.Functionblock:
                            {
                                Globals.CurrentSchema.FunctionBlock.Name = Globals.GetResourceValue("Lorralor.Assemble.View.New.Functionblock");
                                Globals.CurrentSchema.FunctionBlock.CanChangeType = true;
                                break;
                            }
                    }
                }

                else
                    Globals.CurrentSchema = schema;

                // The handler is subscribed unconditionally here, unlike in OpenSchemaIntern,
                // which checks SendMessage2Offline first.
                Globals.CurrentSchema.Packs.OfflineMessagePack.MessageItemsEnqued += HandleLogMessages;
                SetLogMessageHandlerRecursive(Globals.CurrentSchema.FunctionBlock);

                // Overwrites the schema type even when a schema was passed in, so the caller's
                // type wins over the stored one.
                Globals.CurrentSchema.SchemaType = type;
                // Unlike OpenSchemaIntern, NoModule is not null-checked here. A null would throw
                // into the catch below after the handler is already attached.
                Globals.CurrentSchema.NoModule.ModulMfc.ComPort = FutusSimulatorComPort.GetInstance;
                Globals.CurrentSchema.SendMessage2Offline = true;
                ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.OpenSchema();
                ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.OpenSchema();
                ContentModules.GetInstance().SchemaManager.ConvertedViewModel.MarkSchemasAsClosed();
                ContentModules.GetInstance().LogicDesigner.EnableFeatures();
                ContentModules.GetInstance().VisualDesigner.EnableFeatures();




                // When the application is not in runtime mode, the logic-designer pane is selected
                // and the main window is switched to runtime mode. This relies on the main window
                // being a MainView.
                if (Globals.Mode != AssembleMode.Runtime)
                {
                    ((MainView)Application.Current.MainWindow).NavPaneLD.IsSelected = true;
                    ((MainView)Application.Current.MainWindow).SetMode(AssembleMode.Runtime, ContentModules.GetInstance().LogicDesigner);
                }

                ApplicationTitle = Globals.CurrentSchema.DisplayName + " - Assemble";
            }
            catch (Exception)
            {
                // Only a generic error is logged. The exception itself is discarded.
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.OpenNewSchemaError"));
            }

        }

        /// <summary>
        /// Adds one default communication interface chosen by Globals.CurrentSchema.HWSerie. Two
        /// pairs of series share a factory. A series with no case adds no interface.
        /// </summary>
        private void AddInterfaceForHWSerie()
        {
            switch (Globals.CurrentSchema.HWSerie)
            {
                case HWSeries.Beckhoff:
                    Globals.CurrentSchema.AddInterface(CreateBeckhoffInterface());
                    break;
                case HWSeries.VELVENEX:
                    Globals.CurrentSchema.AddInterface(CreateVELVENEXInterface());
                    break;
                // These two series fall through to the same serial factory.
                case HWSeries.MiniWays:
                case HWSeries.PowerWays:
                    Globals.CurrentSchema.AddInterface(CreateFutusRS485Interface());
                    break;
                case HWSeries.FutusMB:
                    Globals.CurrentSchema.AddInterface(CreateFutusModbusInterface());
                    break;
                case HWSeries.Phoenix:
                    Globals.CurrentSchema.AddInterface(CreatePhoenixAxlInterface());
                    break;
                case HWSeries.Raspberry2:
                case HWSeries.RasPi3:
                    Globals.CurrentSchema.AddInterface(CreateRaspberryInterface());
                    break;
                case HWSeries.WagoPfc:
                    Globals.CurrentSchema.AddInterface(CreateWagoInterface());
                    break;
                case HWSeries.Renvatro:
                    Globals.CurrentSchema.AddInterface(CreateRenvatroInterface());
                    break;
            }
        }

        /// <summary>
        /// Each factory follows the same pattern: it builds a CommunicationInterface bound to the
        /// current schema, sets its Type, stores default settings through AddOrUpdateSetting, and
        /// wraps the result in CommunicationInterfaceRSS. Most values are passed as strings.
        /// </summary>
        private CommunicationInterfaceRSS CreateBeckhoffInterface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.Beckhoff
            };

            ci.AddOrUpdateSetting(InterfaceSettingIndex.Address, "192.168.0.10.1.1");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ConnectionCheckInt, "300");
            // The casts keep the two port settings within ushort range before they are stored as
            // their decimal text.
            ci.AddOrUpdateSetting(InterfaceSettingIndex.BeckhoffPortA, ((ushort)61472).ToString());
            ci.AddOrUpdateSetting(InterfaceSettingIndex.BeckhoffPortE, ((ushort)61488).ToString());
            ci.AddOrUpdateSetting(InterfaceSettingIndex.TcpTimout, "100");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.AutoReconnect, "true");

            return new CommunicationInterfaceRSS(ci);

        }
        /// <summary>
        /// Serial defaults: port, baud, 8 data bits, 1 stop bit, no parity, polling interval,
        /// status update interval and reconnect limit.
        /// </summary>
        private CommunicationInterfaceRSS CreateVELVENEXInterface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.VELVENEX
            };

            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComPort, "COM3");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComBaud, "115200");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComData, "8");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComStop, "1");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComParity, "None");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComInterval, "10");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComOnlineStatusUpdateInterval, "150");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComReconMax, "150");

            return new CommunicationInterfaceRSS(ci);

        }

        private CommunicationInterfaceRSS CreatePhoenixIBILInterface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.PhoenixIBIL
            };

            ci.AddOrUpdateSetting(InterfaceSettingIndex.IpAddress, "192.168.0.10");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.Port, ((int)502).ToString());
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComOnlineStatusUpdateInterval, "250");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComReconMax, "250");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.TcpInterval, "10");

            return new CommunicationInterfaceRSS(ci);

        }

        /// <summary>
        /// Sets only an address setting. No further defaults are written.
        /// </summary>
        private CommunicationInterfaceRSS CreateRaspberryInterface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.RaspberryPi
            };
            ci.AddOrUpdateSetting(InterfaceSettingIndex.Address, "GPIO");
            return new CommunicationInterfaceRSS(ci);
        }
        /// <summary>
        /// Static, like the later factories. It reads the current schema from Globals rather than
        /// from instance state.
        /// </summary>
        private static CommunicationInterfaceRSS CreateFutusModbusInterface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.FutusMB
            };

            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComPort, "COM4");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComBaud, "9600");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComParity, "Even");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComInterval, "1");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComOnlineStatusUpdateInterval, "150");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComReconMax, "150");
            // The timeout and CRC settings are stored as the text "true" rather than as numbers.
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComTimeout, "true");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComCrcCheck, "true");

            return new CommunicationInterfaceRSS(ci);

        }
        private static CommunicationInterfaceRSS CreateFutusRS485Interface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.FutusRs485
            };

            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComPort, "COM4");
            // The baud rate is passed as an int here, while the other factories pass strings.
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComBaud, 9600);

            return new CommunicationInterfaceRSS(ci);

        }
        /// <summary>
        /// Network defaults use the loopback host. Its port differs from the one used by the last
        /// factory.
        /// </summary>
        private static CommunicationInterfaceRSS CreateWagoInterface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.WagoPfc
            };
            ci.AddOrUpdateSetting(InterfaceSettingIndex.IpAddress, "127.0.0.1");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.Port, ((int)500).ToString());
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComOnlineStatusUpdateInterval, "250");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComReconMax, "250");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.TcpInterval, "10");

            return new CommunicationInterfaceRSS(ci);
        }
        /// <summary>
        /// Same network pattern as the previous factory. No TcpInterval is set, and the status
        /// update interval and reconnect limit share one value.
        /// </summary>
        private static CommunicationInterfaceRSS CreateRenvatroInterface()
        {
            var ci = new CommunicationInterface(Globals.CurrentSchema)
            {
                Type = CommunicationInterfaceTypes.RenvatroTcp
            };
            ci.AddOrUpdateSetting(InterfaceSettingIndex.IpAddress, "127.0.0.1");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.Port, ((int)502).ToString());
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComOnlineStatusUpdateInterval, "100");
            ci.AddOrUpdateSetting(InterfaceSettingIndex.ComReconMax, "100");

            return new CommunicationInterfaceRSS(ci);
        }
        #endregion

        #endregion
    }
}
