/*
 * Part of the main view model that handles live-debug data, the live-debug start and stop
 * commands, reopening recent schemas and the toolbar list windows. Client_DataReceived takes one
 * data item, checks that it belongs to the current schema's control system, and writes the value
 * to a function block, port or connector on the dispatcher thread. The start and stop CanExecute
 * handlers enable the commands based on the user mode, IsLiveDebug and the schema's state.
 * StopLiveDebug_Executed clears the state that Client_DataReceived checks, so items that arrive
 * after a stop are ignored. The remaining handlers each open a modal window that hosts a list or
 * settings control bound to Globals.CurrentSchema.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Controls.Lists;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Logging;



namespace Lorralor.Assemble.View.Main.ViewModel
{
    public partial class MainViewModel : ViewModelBase, IInitialized
    {
        /// <summary>
        /// Routes a received item by its address fields. FBAddress 0xFFFF targets the function
        /// block itself. Otherwise FBAddress is a port address: ConnectorID 0xFF then targets that
        /// port, and any other ConnectorID targets a connector of that port. For example, FBAddress
        /// 3, ConnectorID 0xFF and Property Trace set Trace on port 3 of the block found by GUID.
        /// </summary>
        private void Client_DataReceived(object sender, Lorralor.Assemble.Model.Communication.EventArgs.DataEventArgs e)
        {
            // Items are dropped while live debug is off, so data that arrives after
            // StopLiveDebug_Executed clears IsLiveDebug never changes the schema.
            if (!IsLiveDebug)
                return;

            // An item with no payload carries nothing to apply, so it is ignored.
            if (e.Item == null)
                return;

            // This check runs before the try block, so an exception raised by this cast is not
            // caught by the handler below. When the control system GUID differs, the client is
            // disconnected and the item is discarded instead of being applied.
            if (e.CsID != ((SchemaMfc) Globals.CurrentSchema).ControlSystemGuid)
            {
                DisconnectClient();
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.InvalidControlSystem"));
                return;
            }

            try
            {
                // An item whose function block GUID equals the control system GUID is skipped here
                // without changing anything.
                if (((SchemaMfc)Globals.CurrentSchema).ControlSystemGuid == e.FunctionBlock)
                {
                    return;
                }

                // Looks up the block by GUID. A null result, meaning the block is not in the
                // current schema, drops the item without an error.
                FunctionBlockRss fbrss = Globals.CurrentSchema.FunctionBlock.FindFBGuid(e.FunctionBlock);

                if (fbrss == null)
                    return;

                // 0xFFFF in FBAddress selects block-level properties instead of a port lookup.
                if (e.Item.FBAddress == 0xFFFF)
                {
                    #region FBMfc

                    // Dispatcher.Invoke runs the assignment synchronously on the dispatcher
                    // thread, so the schema objects bound to the UI change on that thread while
                    // this handler waits for the update to finish.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Only Freigabe, Trace and Modus are handled at block level; any other
                        // property is ignored. Each cast unboxes the serializer's object, so it
                        // succeeds only if DeSerialize returns exactly the requested type. For
                        // example, a boxed int cannot be cast to byte.
                        switch (e.Item.Property)
                        {
                            case ConfigProperties.Freigabe:
                                // A received Freigabe is written to FreigabeExt rather than to any
                                // other enable property.
                                fbrss.FreigabeExt = (bool)_serializer.DeSerialize(e.Item.Value, typeof(bool));
                                break;


                            case ConfigProperties.Trace:
                                fbrss.Trace = (bool)_serializer.DeSerialize(e.Item.Value, typeof(bool));
                                break;

                            case ConfigProperties.Modus:
                                fbrss.Modus = (byte)_serializer.DeSerialize(e.Item.Value, typeof(byte));
                                break;
                        }
                    }));

                    #endregion
                }
                else
                {
                    #region Port oder Connector

                    // In this branch FBAddress is a port address within the block. If no port has
                    // that address, the item is dropped.
                    var portbase = fbrss.FindPort(e.Item.FBAddress);

                    if (portbase == null)
                        return;

                    // Data is applied only through the port's PortMfc part. A port without one
                    // ignores the item.
                    var portmfc = portbase.PortMfc;
                    if (portmfc == null)
                        return;

                    // 0xFF in ConnectorID selects port-level properties. Any other value is
                    // treated as a connector ID.
                    if (e.Item.ConnectorID == 0xFF)
                    {
                        #region PortMfc

                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Only these five port properties are handled. Any other property
                            // leaves the port unchanged.
                            switch (e.Item.Property)
                            {
                                    case ConfigProperties.Freigabe:
                                        portmfc.FreigabeExt = (bool)_serializer.DeSerialize(e.Item.Value, typeof(bool));
                                        break;

                                    
                                    case ConfigProperties.ConfigType:
                                        portmfc.ConfigType = (byte)_serializer.DeSerialize(e.Item.Value, typeof(byte));
                                        break;
                                    
                                    case ConfigProperties.Modus:
                                        // The mode goes through SetCurrentPortMode rather than a
                                        // plain property assignment, so whatever that method does
                                        // beyond storing the byte takes effect.
                                        portmfc.SetCurrentPortMode((byte)_serializer.DeSerialize(e.Item.Value, typeof(byte)));
                                        break;


                                    case ConfigProperties.Trace:
                                        portmfc.Trace = (bool)_serializer.DeSerialize(e.Item.Value, typeof(bool));
                                        break;

                                    case ConfigProperties.GetValueInterval:
                                        // The interval is unboxed as uint, so the serializer must
                                        // return exactly that type.
                                        portmfc.GetValueInterval = (uint)_serializer.DeSerialize(e.Item.Value, typeof(uint));
                                        break;

                            }
                        }));

                        #endregion
                    }
                    else
                    {
                        #region Konnectoren

                        // ConnectorID is narrowed to ushort for the lookup. If no connector
                        // matches, the item is dropped.
                        var con = portmfc.FindConnector((ushort)e.Item.ConnectorID);

                        if (con == null)
                            return;

                        Dispatcher.Invoke(new Action(() =>
                        {
                            // For Value, the payload is a DoubleN. HasValue decides between
                            // storing a value and clearing it. Modus 0xFF targets the connector's
                            // main Value. Any other Modus selects the per-mode entry returned by
                            // GetModusValue, and that entry is skipped when the lookup returns
                            // null.
                            if (e.Item.Property == ConfigProperties.Value)
                            {
                                DoubleN store = (DoubleN)_serializer.DeSerialize(e.Item.Value, typeof(DoubleN));
                                if (store.HasValue)
                                {
                                    // Example: Modus 0xFF writes con.Value, while Modus 2 writes
                                    // the Value of GetModusValue(2).
                                    if (e.Item.Modus == 0xFF)
                                    {

                                        // Text connectors store the received value's string form
                                        // wrapped in a new DoubleN. Numeric connectors store
                                        // store.Value cast to DoubleN.
                                        if (con.ValueType == PortConnectorValueTypes.Text)
                                        {
                                            con.Value = new DoubleN(store.ToString());
                                            // NullReason is copied even when a value is present,
                                            // so a reason left from an earlier null value is
                                            // replaced by the received one.
                                            con.NullReason = store.NullReason;
                                        }
                                        else
                                        {
                                            con.Value = (DoubleN) store.Value;
                                            con.NullReason = store.NullReason;
                                        }
                                    }
                                    else
                                    {

                                        // The per-mode branch sets only the value. NullReason is
                                        // copied only on the main-value path above.
                                        if (con.ValueType == PortConnectorValueTypes.Text)
                                        {
                                            // GetModusValue is called once for the null check and
                                            // again for the assignment.
                                            if (con.GetModusValue((int) e.Item.Modus) != null)
                                                con.GetModusValue((int) e.Item.Modus).Value = new DoubleN(store.ToString());
                                        }
                                        else
                                        {
                                            if (con.GetModusValue((int) e.Item.Modus) != null)
                                                con.GetModusValue((int) e.Item.Modus).Value = (DoubleN) store.Value;
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a value, the target is set to null and NullReason
                                    // records the received reason.
                                    if (e.Item.Modus == 0xFF)
                                    {
                                        con.Value = null;
                                        con.NullReason = store.NullReason;
                                    }
                                    else
                                    {
                                        if (con.GetModusValue((int) e.Item.Modus) != null)
                                        {
                                            con.GetModusValue((int) e.Item.Modus).Value = null;
                                            con.GetModusValue((int) e.Item.Modus).Value.NullReason = store.NullReason;
                                        }
                                    }
                                }
                            }
                            else if (e.Item.Property == ConfigProperties.GetHistoryInterval)
                            {
                                // The history interval is unboxed as uint and stored in
                                // GetHistoryInterval1.
                                con.GetHistoryInterval1 = (uint) _serializer.DeSerialize(e.Item.Value, typeof(uint));
                            }
                            else if (e.Item.Property == ConfigProperties.VirtualGroup)
                            {
                                // The virtual group is deserialized as a string. A null result is
                                // assigned as it is, because a reference cast of null succeeds.
                                con.VirtualConnectionGroup = (string) _serializer.DeSerialize(e.Item.Value, typeof(string));
                            }
                        }));

                        #endregion
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception raised in the try block, such as a failed unboxing cast, drops the
                // item. The details are logged at debug level and a localized message at error
                // level, so the handler never passes the exception on.
                Log.Debug("Invalid DataItem", ex);
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Visualization.Messages.InvalidDataItem"));
            }
        }

        /// <summary>
        /// Start is enabled only in User or Administrator mode, only when no live debug is active,
        /// and only when a schema is loaded that is neither running nor starting. In addition, no
        /// interface of the schema may be in the middle of connecting; a count of 0 means none are.
        /// </summary>
        private void StartLiveDebug_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.User || Globals.Mode == AssembleMode.Administrator))
            {
                if (!IsLiveDebug && Globals.CurrentSchema != null && !Globals.CurrentSchema.IsRunning && !Globals.CurrentSchema.IsStarting)
                {
                    if (Globals.CurrentSchema.InterfacesRss.Count(i => i.IsConnecting) == 0)
                    {
                        e.CanExecute = true;
                        return;
                    }
                }
            }

            // Every case that does not meet all the conditions above ends here with the command
            // disabled.
            e.CanExecute = false;
        }

        /// <summary>
        /// Tears down a live-debug session step by step: the timer, the displayed time, the client,
        /// the web client timer, the change date, the IsLiveDebug flag, the COM port, the Freigabe
        /// errors, and finally the simulation flag.
        /// </summary>
        private void StopLiveDebug_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The timer is stopped first, so no further tick runs while the session state
                // below is being reset.
                this._timer.Stop();

                this.Time = DateTime.MinValue;

                this.DisconnectClient();
                // The web client timer may not exist. It is disposed and nulled only when present,
                // so a later session can test it for null again.
                if (_webclientTimer != null)
                {
                    _webclientTimer.Dispose();
                    _webclientTimer = null;
                }

                this._lastChangeDate = DateTime.MinValue;
                // From here on, Client_DataReceived discards incoming items, and the CanExecute
                // handlers see the session as ended.
                this.IsLiveDebug = false;

                ((SchemaMfc) Globals.CurrentSchema).IgnoreQueueClear = true;
                // IgnoreQueueClear on the schema is set to true right before the COM port is
                // disconnected.
                CurrentComPort.GetInstance().ComPort.Disconnect();

                ((SchemaMfc) Globals.CurrentSchema).ResetFreigabeErr();

                NoSimulation = true;
            }
            catch (Exception)
            {
                // A failure at any step skips all the steps after it and only logs a localized
                // error. The session may therefore be only partly reset, for example with
                // IsLiveDebug still true if DisconnectClient threw.
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaStopError"));
            }
        }

        /// <summary>
        /// Stop is enabled only in User or Administrator mode, and only while live debug is active
        /// with a schema loaded.
        /// </summary>
        private void StopLiveDebug_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((Globals.Mode == AssembleMode.User || Globals.Mode == AssembleMode.Administrator))
            {
                if (IsLiveDebug && Globals.CurrentSchema != null)
                {
                    e.CanExecute = true;
                    return;
                }
            }

            e.CanExecute = false;
        }

        /// <summary>
        /// The command parameter is a schema name that is resolved through the user's Recent
        /// folder. For example, the name Plant looks for Plant.lnk there, reads that shortcut's
        /// target through the Windows Script Host, and opens the target file if it exists.
        /// </summary>
        private void MostRecentlyUsedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // If a schema is open and SaveAndContinue returns false, nothing else happens.
                // This check runs before the parameter is read, so even an empty name can trigger
                // the save prompt.
                if (Globals.CurrentSchema != null && !SaveAndContinue())
                    return;

                // A null parameter throws here. The catch below turns that into the localized
                // open-error message.
                string schemaname = (e.Parameter.ToString());

                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);

                // An empty name returns before any file access.
                if (string.IsNullOrEmpty(schemaname))
                    return;
                string file = Path.Combine(folderPath, schemaname);
                file += ".lnk";
                // A name without a matching shortcut in the Recent folder returns silently. Only a
                // shortcut whose target is missing produces a warning.
                if (File.Exists(file))
                {
                    IWshRuntimeLibrary.IWshShell shell = new IWshRuntimeLibrary.WshShellClass();
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(file);

                    if (File.Exists(shortcut.TargetPath))
                    {
                        // OpenSchemaInternAsync is called without awaiting it, so this handler
                        // returns right after the call.
                        OpenSchemaInternAsync(shortcut.TargetPath);
                    }
                    else
                        Log.Warn(String.Format(Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaLinkNotFound"), shortcut.TargetPath));
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.OpenRecentDocError"));
            }
        }

        /// <summary>
        /// The recent-documents command is always enabled. The Executed handler deals with missing
        /// names and files.
        /// </summary>
        private void MostRecentlyUsedCommand_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Each list handler follows the same pattern. It creates the control, binds it to the
        /// current schema, and gets a window titled from a resource key. The window is resizable
        /// with a grip, manually sized and at least 600 by 650, and it is shown modally. ShowDialog
        /// blocks until the window closes, and any exception is swallowed without a message.
        /// </summary>
        private void ShowListChangeableByVisu_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListChangeableByVisu changablelist = new ListChangeableByVisu();
                changablelist.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.ChangeableByVisu"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = changablelist;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the list of mode-changeable items for the current schema in the standard modal
        /// list window.
        /// </summary>
        private void ShowListChangeableModus_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListModusChangeable list = new ListModusChangeable();
                list.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.ChangeableModus"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = list;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ListConstantValues is reused for many lists, and ListType chooses the content. The
        /// handlers below differ only in ListType and the title resource key.
        /// </summary>
        private void ShowListConstantValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues consts = new ListConstantValues();
                consts.ListType = ConstantTypes.Constanten;
                consts.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.ConstantValues"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = consts;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the StatisticIntervals list type in the shared constant-values control.
        /// </summary>
        private void ShowListStatisticIntervals_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues intervals = new ListConstantValues();
                intervals.ListType = ConstantTypes.StatisticIntervals;
                intervals.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.StatisticIntervals"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = intervals;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the Times list type, with the toolbar Times resource as title.
        /// </summary>
        private void ShowListTimeValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues timers = new ListConstantValues();
                timers.ListType = ConstantTypes.Times;
                timers.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.Times"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = timers;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the Outputs list type.
        /// </summary>
        private void ShowListOutputValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues outputs = new ListConstantValues();
                outputs.ListType = ConstantTypes.Outputs;
                outputs.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.Outputs"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = outputs;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the Freigaben list type under the MissingFreigaben title.
        /// </summary>
        private void ShowListMissingFreigaben_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues freigaben = new ListConstantValues();
                freigaben.ListType = ConstantTypes.Freigaben;
                freigaben.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.MissingFreigaben"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = freigaben;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the Inputs list type.
        /// </summary>
        private void ShowListInputValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues inputs = new ListConstantValues();
                inputs.ListType = ConstantTypes.Inputs;
                inputs.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.Inputs"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = inputs;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the Messages list type.
        /// </summary>
        private void ShowListMessageValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues messages = new ListConstantValues();
                messages.ListType = ConstantTypes.Messages;
                messages.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.Messages"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = messages;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the NetworkInputs list type under the Network title key.
        /// </summary>
        private void ShowListNetworkValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues network = new ListConstantValues();
                network.ListType = ConstantTypes.NetworkInputs;
                network.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.Network"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = network;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the BusSlaveValues list type. Its title key comes from the Modbus resource group
        /// rather than the toolbar list keys.
        /// </summary>
        private void ShowListBusSlaveValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues network = new ListConstantValues();
                network.ListType = ConstantTypes.BusSlaveValues;
                network.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Modbus.BusSlavePorts"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = network;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the BacnetObjects list type, titled from the Bacnet resource group.
        /// </summary>
        private void ShowListBacnetObjects_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues network = new ListConstantValues();
                network.ListType = ConstantTypes.BacnetObjects;
                network.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Bacnet.Objects"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = network;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the Summaries list type.
        /// </summary>
        private void ShowListSummaryValues_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues summaries = new ListConstantValues();
                summaries.ListType = ConstantTypes.Summaries;
                summaries.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.Summaries"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = summaries;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows a dedicated hardware-assignment control instead of ListConstantValues, bound to
        /// the current schema in the same way.
        /// </summary>
        private void ShowListHardwareAssignment_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListHardwareAssignment hardwareList = new ListHardwareAssignment();
                hardwareList.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.HardwareAssignment"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = hardwareList;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the order list control, titled from the General.Orderlist key.
        /// </summary>
        private void ShowListOrder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListOrder orderList = new ListOrder();
                orderList.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("General.Orderlist"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = orderList;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the control that lists items used on the visualization.
        /// </summary>
        private void ShowListUsedOnVisu_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListUsedOnVisu usedList = new ListUsedOnVisu();
                usedList.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.VisualizationItems"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = usedList;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the SaveToFlash list type.
        /// </summary>
        private void ShowListSaveToFlash_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ListConstantValues saveToFlash = new ListConstantValues();
                saveToFlash.ListType = ConstantTypes.SaveToFlash;
                saveToFlash.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.SaveToFlash"));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = saveToFlash;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike the list windows, the connection settings window sizes its height to the content,
        /// uses a fixed width of 600, and keeps the window's default resize mode. Exceptions are
        /// swallowed the same way.
        /// </summary>
        private void ShowConnectionSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ConnectionSettings connectionSettings = new ConnectionSettings();
                connectionSettings.Schema = Globals.CurrentSchema;
                var window = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.ConnectionSettings"));
                window.SizeToContent = SizeToContent.Height;
                window.Width = 600;
                window.Content = connectionSettings;
                window.ShowDialog();
            }
            catch (Exception)
            {
            }
        }



    }
}
