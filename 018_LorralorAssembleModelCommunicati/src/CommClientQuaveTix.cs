/*
 * Runs one side of a message exchange with a controller: incoming frames are decrypted and sorted
 * by message type into typed events, and outgoing requests and configuration packs go out under a
 * shared send lock. Connect opens the transport, and RequestCommunicationVersion asks for a
 * protocol version. The reply calls OnConnected, which marks the client connected and starts a
 * refresh timer that keeps asking for visualization data. Configuration packs wait in a queue and
 * go out one at a time, the next one being sent only when the controller acknowledges the previous
 * one. A shared _state value keeps the timer and the config sender from starting a new exchange
 * while another is still running. The transport hooks ClientConnect, ClientSendData, ClientReceive
 * and ClientDisconnect do nothing in this class, so a real connection comes only from overriding
 * them.
 */
namespace Lorralor.Assemble.Model.Communication
{
    using Compatibility;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Windows;
    using global::System.Windows.Threading;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Communication.EventArgs;
    using Lorralor.Assemble.Model.Points;
    using Lorralor.Assemble.Model.Serializer;
    using Lorralor.Assemble.ViewModel.Connect;
    using SchemaView = Lorralor.Assemble.ViewModel.Visualization.Schema;
    using Lorralor.Core.Globalization;
    using Lorralor.Core.Logging;

    /// <summary>
    /// Extends CommBase, whose DecryptData, SetUseVersion and Trace support are used here, and
    /// implements IDisposable so the refresh timer can be released.
    /// </summary>
    public class CommClientQuaveTix : CommBase, IDisposable
    {
        /// <summary>
        /// Public lock that orders outgoing traffic. Send, Send(ConfigPack), SendNetworkConfig and
        /// AskNetworkConfig enter it through MonitorExt, while the timer callback only tries it
        /// with Monitor.TryEnter and skips that tick if it cannot get it at once.
        /// </summary>
        public TraceLockObject SendLock = new TraceLockObject("SendLock");
        /// <summary>
        /// Written only through SetConnected. OnConnected sets it true, and Disconnect and
        /// OnRemoteSideDisconnected set it false. ReceiveLoop, the acknowledgement sends and the
        /// chained receives all check it before going on.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Refresh period in seconds, which is turned into timer milliseconds by multiplying by
        /// 1000, so 0.5 gives 500 ms. A value of zero or below means OnConnected creates no timer.
        /// </summary>
        private double refreshInterval;
        private bool isExpertMode;
        /// <summary>
        /// Together with isExpertMode, this selects the request message used by OnRequestingData.
        /// </summary>
        private bool lower41Compatibility;
        /// <summary>
        /// Serialized config packs waiting to be sent, oldest first. An entry stays at the head
        /// until a send of it succeeds, and Send(ConfigPack) drops the oldest entry when more than
        /// 100 are pending.
        /// </summary>
        private Queue<byte[]> configQueue;
        /// <summary>
        /// Every serialization and deserialization done in this class goes through this instance.
        /// </summary>
        private SerializeMfc serializer;
        private SerializeMfc alternateSerializer;
        /// <summary>
        /// One shared instance handed to the events that carry no data. OnSendConfig and
        /// OnDataReceivedOK create their own instead.
        /// </summary>
        private global::System.EventArgs emptyEventArgs;
        /// <summary>
        /// Guards waitForSendCommand, because the RSS LoadSchema handler polls that flag from the
        /// receiving thread while other code may set it.
        /// </summary>
        private object waitForSendLock;
        private bool waitForSendCommand;

        /// <summary>
        /// The two bytes are passed unchanged to CommBase. _connect is bound to Connect so that
        /// StartAsync can run it asynchronously.
        /// </summary>
        public CommClientQuaveTix(byte missingByte, byte missingBytePos)
            : base(missingByte, missingBytePos)
        {
            this.configQueue = new Queue<byte[]>();
            this.serializer = new SerializeMfc(true);
            this.alternateSerializer = new SerializeMfc(false);
            this.emptyEventArgs = new global::System.EventArgs();
            this.waitForSendLock = new object();
            this._connect = new AsyncConnectDelegate(this.Connect);
        }

        /// <summary>
        /// Starts a dedicated named thread for ReceiveLoop and keeps no reference to it. Call this
        /// after connecting: if IsConnected is still false, the loop ends at once.
        /// </summary>
        public void ReceiveAsync()
        {
            Thread thread = new Thread(new ThreadStart(this.ReceiveLoop));
            thread.Name = "CommClientQuaveTix-ReceiveAsync";
            thread.Start();
        }

        /// <summary>
        /// Keeps pulling messages until IsConnected turns false. When ClientReceive reports no data
        /// it waits 1000 ms (0x3e8) before polling again, so an idle link is checked about once a
        /// second.
        /// </summary>
        private void ReceiveLoop()
        {
            while (this.IsConnected)
            {
                try
                {
                    if (!this.ClientReceive())
                    {
                        Thread.Sleep(0x3e8);
                    }
                }
                catch (ThreadAbortException)
                {
                    // A ThreadAbortException is raised again by the runtime when this catch block
                    // ends, so an abort still ends the thread after it is logged.
                    Log.Info("ReceiveAsync was aborted");
                }
                catch (Exception exception)
                {
                    // Other exceptions are only logged, and the loop goes on to the next pass
                    // while still connected.
                    Log.Error("Receive async failed", exception);
                }
            }
        }

        /// <summary>
        /// Clears the connected flag before closing the transport, so the receive loop, the timer
        /// callback and the acknowledgement sends stop acting. Only then are listeners told.
        /// </summary>
        protected virtual void OnRemoteSideDisconnected()
        {
            this.SetConnected(false);
            this.ClientDisconnect();
            if (this.RemoteSideDisconnected != null)
            {
                this.RemoteSideDisconnected(this, this.emptyEventArgs);
            }
        }

        protected virtual void OnSchemaNotAvailable()
        {
            // Set before the event is raised, so later SchemaNotAvailable messages raise nothing
            // until Connect resets the flag.
            this._ignoreNotAvailable = true;
            if (this.SchemaNotAvailable != null)
            {
                this.SchemaNotAvailable(this, this.emptyEventArgs);
            }
        }

        protected virtual void OnDisconnected()
        {
            if (this.Disconnected != null)
            {
                this.Disconnected(this, this.emptyEventArgs);
            }
        }

        protected virtual void OnWatchdogIntervalChanged()
        {
            if (this.WatchdogIntervalChanged != null)
            {
                this.WatchdogIntervalChanged(this, this.emptyEventArgs);
            }
        }

        protected virtual void OnMessageReceived(Guid functionBlock, MessageItem item)
        {
            if (this.MessageReceived != null)
            {
                MessageEventArgs args = new MessageEventArgs(functionBlock, item);
                this.MessageReceived(this, args);
            }
        }

        /// <summary>
        /// Reached when the controller's use-version is accepted. It marks the link live, notifies
        /// listeners, and starts periodic data requests.
        /// </summary>
        protected virtual void OnConnected()
        {
            this.SetConnected(true);
            if (this.Connected != null)
            {
                this.Connected(this, this.emptyEventArgs);
            }
            if (this.RefreshInterval > 0.0)
            {
                // The due time of 0 makes the first RequestVisualizationData run right away on a
                // thread-pool thread. The period is RefreshInterval × 1000 ms, so 2.5 gives a
                // request every 2500 ms.
                this.refreshTimer = new Timer(new TimerCallback(this.RequestVisualizationData), null, 0, (int)(this.RefreshInterval * 1000.0));
            }
            if (base.Trace)
            {
                LogMfc.Debug("Connected, becomming visible ( refresh = " + ((object)((int)(this.RefreshInterval * 1000.0))).ToString() + " ms)");
            }
        }

        protected virtual void OnModulAssignmentChanged()
        {
            if (this.ModulAssignmentChanged != null)
            {
                this.ModulAssignmentChanged(this, this.emptyEventArgs);
            }
        }

        protected virtual void OnSendConfig()
        {
            if (this.SendConfig != null)
            {
                this.SendConfig(this, new global::System.EventArgs());
            }
        }

        protected virtual void OnDataReceivedOK()
        {
            if (this.DataReceivedOK != null)
            {
                this.DataReceivedOK(this, new global::System.EventArgs());
            }
        }

        protected virtual void OnDataReceived(string csID, string functionBlock, DataItem value)
        {
            if (this.DataReceived != null)
            {
                DataEventArgs args = new DataEventArgs(csID, functionBlock, value);
                this.DataReceived(this, args);
            }
        }

        protected virtual void OnFullConfigReceived(ConfigPack value)
        {
            if (this.FullConfigReceived != null)
            {
                FullConfigEventArgs args = new FullConfigEventArgs(value);
                this.FullConfigReceived(this, args);
            }
        }

        protected virtual void OnErrorReceived(ErrorMessageEventArgs e)
        {
            if (this.ErrorReceived != null)
            {
                this.ErrorReceived(this, e);
            }
        }

        protected virtual void OnPointsInfoReceived(PointsEventArgs e)
        {
            if (this.PointsInfoReceived != null)
            {
                this.PointsInfoReceived(this, e);
            }
        }

        protected virtual void OnSchemaLoadedReceived(FlagEventArgs e)
        {
            if (this.SchemaLoadedReceived != null)
            {
                this.SchemaLoadedReceived(this, e);
            }
        }

        protected virtual void OnSchemaReceived(SchemaEventArgs e)
        {
            if (this.SchemaReceived != null)
            {
                this.SchemaReceived(this, e);
            }
        }

        protected virtual void OnSchemaRssLoadedReceived(FlagEventArgs e)
        {
            if (this.SchemaRssLoadedReceived != null)
            {
                this.SchemaRssLoadedReceived(this, e);
            }
        }

        protected virtual void OnSchemaRssReceived(SchemaRssEventArgs e)
        {
            if (this.SchemaRssReceived != null)
            {
                this.SchemaRssReceived(this, e);
            }
        }

        protected virtual void OnConfigLoadedReceived(FlagEventArgs e)
        {
            if (this.ConfigLoadedReceived != null)
            {
                this.ConfigLoadedReceived(this, e);
            }
        }

        protected virtual void OnFlashCleared(FlagEventArgs e)
        {
            if (this.FlashClearedReceived != null)
            {
                this.FlashClearedReceived(this, e);
            }
        }

        /// <summary>
        /// Callers hold SendLock, because it runs from RequestVisualizationData. The state moves to
        /// RequestVisualizationData before sending, so later timer ticks return early while this
        /// request is outstanding.
        /// </summary>
        protected virtual void OnRequestingData()
        {
            if (this.RequestingData != null)
            {
                this.RequestingData(this, this.emptyEventArgs);
            }
            this.ChangeState(CommState.RequestVisualizationData);
            // Lower41Compatibility and IsExpertMode both use the Sdk2Controller_RequestData
            // message. Otherwise the RSS request SdkRss2Controller_RequestData is sent. Each
            // request has an empty body.
            if (this.Lower41Compatibility)
            {
                if (!this.SendAndReceive(MessageType.Sdk2Controller_RequestData, new byte[0]))
                {
                    // A failed send or receive puts the state back to None so the next tick can
                    // try again. On success the state stays busy until a handler in
                    // ProcessReceivedData sets None.
                    this.ChangeState(CommState.None);
                }
            }
            else if (this.IsExpertMode)
            {
                if (!this.SendAndReceive(MessageType.Sdk2Controller_RequestData, new byte[0]))
                {
                    this.ChangeState(CommState.None);
                }
            }
            else if (!this.SendAndReceive(MessageType.SdkRss2Controller_RequestData, new byte[0]))
            {
                this.ChangeState(CommState.None);
            }
        }

        protected virtual void OnNetworkConfigReceived(NetworkConfiguration config)
        {
            if (this.NetworkConfigReceived != null)
            {
                this.NetworkConfigReceived(this, new ParameterEventArgs(config));
            }
        }

        protected virtual void OnTimeConfigReceived(DateTime config)
        {
            if (this.TimeConfigReceived != null)
            {
                this.TimeConfigReceived(this, new ParameterEventArgs(config));
            }
        }

        /// <summary>
        /// Resets the exchange state and re-arms the schema-not-available notice before opening the
        /// transport. IsConnected is not set here; OnConnected sets it after the version handshake.
        /// </summary>
        public virtual void Connect()
        {
            this._state = CommState.None;
            this._ignoreNotAvailable = false;
            this.ClientConnect();
        }

        /// <summary>
        /// Runs Connect on a thread-pool thread through the delegate's BeginInvoke, with no
        /// callback. An exception thrown by Connect surfaces only when EndInvoke is called on the
        /// returned result.
        /// </summary>
        public IAsyncResult StartAsync()
        {
            return this._connect.BeginInvoke(null, null);
        }

        /// <summary>
        /// Sets the refresh period
        /// </summary>
        public virtual void SetRefreshPeriod(int period)
        {
            // The period is in seconds and is multiplied by 1000 (0x3e8), so 5 gives 5000 ms, and
            // the next request fires at once. The timer exists only after OnConnected created it
            // with RefreshInterval above zero. RefreshInterval itself keeps its old value.
            this.refreshTimer.Change(0, period * 0x3e8);
            if (base.Trace)
            {
                LogMfc.Debug("Refresh interval changed to " + ((period * 1000)).ToString());
            }
        }

        /// <summary>
        /// Stop the communication afterwards the timer will we disposed. Furthermore the connection will be shutdown
        /// </summary>
        public virtual void Disconnect()
        {
            // The timer is stopped first so that no data request starts while the connection is
            // being taken down.
            if (this.refreshTimer != null)
            {
                this.refreshTimer.Dispose();
                this.refreshTimer = null;
                if (base.Trace)
                {
                    LogMfc.Debug("Refresh Timer Disposed");
                }
            }
            // StopProgram is passed straight to ClientSendData with a null body and length 0,
            // without taking SendLock. The 100 ms pause separates that send from closing the
            // transport.
            this.ClientSendData(MessageType.StopProgram, null, 0);
            Thread.Sleep(100);
            this.SetConnected(false);
            // Pending config packs are dropped, so they are not sent over a later connection.
            this.configQueue.Clear();
            this.ClientDisconnect();
        }

        /// <summary>
        /// All state changes in this class go through here, except the direct reset in Connect, so
        /// that Trace logs every transition.
        /// </summary>
        protected void ChangeState(CommState communicationState)
        {
            this._state = communicationState;
            if (base.Trace)
            {
                LogMfc.Debug("New state " + communicationState.ToString());
            }
        }

        /// <summary>
        /// Process the received data
        /// </summary>
        protected virtual void ProcessData(byte[] receivedDataBytes)
        {
            // An empty frame is ignored. Otherwise DecryptData gives the payload and its message
            // type, and the payload is wrapped in a read-only stream for the handlers.
            if (receivedDataBytes.Length != 0)
            {
                MessageType messageType;
                byte[] buffer = base.DecryptData(receivedDataBytes, out messageType);
                MemoryStream receivedData = new MemoryStream(buffer, false);
                if (base.Trace)
                {
                    LogMfc.Debug("... " + "Received messagetype" + ": " + messageType);
                }
                try
                {
                    this.ProcessReceivedData(messageType, receivedData);
                }
                catch (Exception exception)
                {
                    // Handler exceptions are only logged, with the message type, so one bad
                    // message does not break the caller's receive cycle.
                    LogMfc.Debug("CommClientQuaveTix.cs -> ProcessData() (" + exception.Message + "): " + messageType);
                }
                finally
                {
                    if (receivedData != null)
                    {
                        receivedData.Close();
                        receivedData.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches one decrypted message by type, and message types not listed here are ignored.
        /// Several cases call ClientReceive again, so handling one message can pull in and handle
        /// the next one before this call returns.
        /// </summary>
        protected virtual void ProcessReceivedData(MessageType type, MemoryStream receivedData)
        {
            switch (type)
            {
                case MessageType.Sdk2Controller_UseVersion:
                    {
                        // The version arrives as a serialized count. If SetUseVersion rejects it,
                        // the client disconnects. If it accepts it, OnConnected marks the link
                        // live and starts the refresh timer.
                        uint version = this.serializer.DeSerializeCount(receivedData);
                        if (!base.SetUseVersion(version))
                        {
                            LogMfc.Debug("CommClientQuaveTix.cs:... Wrong comm version " + version.ToString() + " disconnect from controller");
                            this.Disconnect();
                        }
                        else
                        {
                            this.OnConnected();
                        }
                        return;
                    }
                case MessageType.SdkRss2Controller_LoadSchema:
                    {
                        // Polls WaitForSendCommand every 1 ms for at most 1000 rounds, which is at
                        // least about one second. The flag is then cleared anyway, so a flag that
                        // is never released cannot block later messages.
                        int num = 0x3e8;
                        while (this.WaitForSendCommand && (num > 0))
                        {
                            num--;
                            Thread.Sleep(1);
                        }
                        this.WaitForSendCommand = false;
                        // Delivers the data items and acknowledges them. The ClientReceive that
                        // follows fetches the controller's next message.
                        this.ProcessDataPack(receivedData);
                        if (this.IsConnected)
                        {
                            this.ClientReceive();
                        }
                        return;
                    }
                case MessageType.Sdk2Controller_LoadConfigAck:
                    // An acknowledgement is what moves the config queue forward: if packs are
                    // waiting, the next one is sent. Otherwise the exchange is finished, the state
                    // returns to None and DataReceivedOK is raised.
                    if ((this.configQueue.Count != 0) && this.IsConnected)
                    {
                        this.OnSendConfig();
                        this.ChangeState(CommState.SendingConfigData);
                        this.SendConfigData();
                    }
                    else
                    {
                        this.ChangeState(CommState.None);
                        this.OnDataReceivedOK();
                    }
                    return;
                case MessageType.Sdk2Controller_LoadSchema:
                    // Messages are delivered and acknowledged, then the next frame is read while
                    // the link is up.
                    this.ProcessMessages(receivedData);
                    if (this.IsConnected)
                    {
                        this.ClientReceive();
                    }
                    return;
                case MessageType.Sdk2Controller_LoadConfig_:
                    // ProcessFullConfig sends its own acknowledgement, and the state then returns
                    // to None so the timer may ask again.
                    this.ProcessFullConfig(receivedData);
                    this.ChangeState(CommState.None);
                    return;
                case MessageType.Controller2Sdk_LoadConfig:
                    // A first byte of 1 means success. Any other value, including -1 when the
                    // payload is empty, is reported as false. This message type raises
                    // SchemaLoadedReceived.
                    if (receivedData.ReadByte() == 1)
                    {
                        this.OnSchemaLoadedReceived(new FlagEventArgs(true));
                    }
                    else
                    {
                        this.OnSchemaLoadedReceived(new FlagEventArgs(false));
                    }
                    return;
                case MessageType.Controller2Sdk_RequestConfig:
                    // An empty payload and a decoding failure both reach listeners as a null
                    // schema.
                    if (receivedData.Length <= 0L)
                    {
                        this.OnSchemaReceived(new SchemaEventArgs(null));
                        return;
                    }
                    try
                    {
                        this.ReceiveSchemaOnDispatcher(receivedData);
                    }
                    catch (Exception)
                    {
                        this.OnSchemaReceived(new SchemaEventArgs(null));
                    }
                    return;

                case MessageType.ControllerRss2Sdk_RequestConfig:
                    if (receivedData.Length <= 0L)
                    {
                        this.OnSchemaRssReceived(new SchemaRssEventArgs(null));
                        return;
                    }
                    try
                    {
                        // Unlike the plain schema, the RSS schema is decoded on the calling
                        // thread.
                        SchemaRss data = new SchemaRss();
                        data.CreateFromArrayZipped(receivedData.ToArray());
                        this.OnSchemaRssReceived(new SchemaRssEventArgs(data));
                    }
                    catch (Exception)
                    {
                        this.OnSchemaRssReceived(new SchemaRssEventArgs(null));
                    }
                    return;
                case MessageType.ControllerRss2Sdk_LoadConfig:
                    if (receivedData.ReadByte() == 1)
                    {
                        this.OnSchemaRssLoadedReceived(new FlagEventArgs(true));
                    }
                    else
                    {
                        this.OnSchemaRssLoadedReceived(new FlagEventArgs(false));
                    }
                    return;
                case MessageType.Sdk2Controller_LoadConfigFull:
                    // While packs are queued, this message only sends the next one and returns
                    // without reading the flag. ConfigLoadedReceived is raised once the queue is
                    // empty, with true only when the first byte is 1.
                    if ((this.configQueue.Count != 0) && this.IsConnected)
                    {
                        this.OnSendConfig();
                        this.ChangeState(CommState.SendingConfigData);
                        this.SendConfigData();
                        return;
                    }
                    else
                    {
                        this.ChangeState(CommState.None);
                    }
                    if (receivedData.ReadByte() == 1)
                    {
                        this.OnConfigLoadedReceived(new FlagEventArgs(true));
                    }
                    else
                    {
                        this.OnConfigLoadedReceived(new FlagEventArgs(false));
                    }
                    return;

                case MessageType.Controller2Sdk_ClearFlashLoaded:
                    this.OnFlashCleared(new FlagEventArgs(true));
                    return;

                case MessageType.Controller2Sdk_WatchdogIntervalChanged:
                    this.OnWatchdogIntervalChanged();
                    return;

                case MessageType.Controller2Sdk_PointsInfo:
                    // An empty payload and a deserialization failure are both reported as a null
                    // PointsInformation.
                    if (receivedData.Length > 0L)
                    {
                        try
                        {
                            PointsInformation points = new PointsInformation();
                            this.serializer.DeSerialize(receivedData.ToArray(), points);
                            this.OnPointsInfoReceived(new PointsEventArgs(points));
                        }
                        catch (Exception)
                        {
                            this.OnPointsInfoReceived(new PointsEventArgs(null));
                        }
                    }
                    else
                    {
                        this.OnPointsInfoReceived(new PointsEventArgs(null));
                    }
                    return;
                case MessageType.Controller2Sdk_SchemaNotAvailable:
                    // Disconnect runs first: it sends StopProgram, clears the config queue and
                    // closes the transport. The notification is raised only once per Connect,
                    // because OnSchemaNotAvailable sets _ignoreNotAvailable.
                    this.Disconnect();
                    if (!this._ignoreNotAvailable)
                    {
                        this.OnSchemaNotAvailable();
                    }
                    this.ChangeState(CommState.None);
                    return;
                case MessageType.StopProgram:
                    // A StopProgram from the controller is answered with this client's own
                    // StopProgram through Disconnect. Listeners then get RemoteSideDisconnected.
                    this.Disconnect();
                    this.OnRemoteSideDisconnected();
                    this.ChangeState(CommState.None);
                    return;
                case MessageType.SdkTemplate2Controller_NetworkSettings:
                    NetworkConfiguration config = new NetworkConfiguration();
                    // The settings are read from the stream with the shared serializer and handed
                    // to NetworkConfigReceived listeners.
                    config.DeSerialize(this.serializer, receivedData);
                    this.OnNetworkConfigReceived(config);
                    return;
                case MessageType.SdkTemplate2Controller_TimeSettings:
                    {
                        // The payload is deserialized as a DateTime and passed to
                        // TimeConfigReceived listeners.
                        DateTime time = (DateTime)this.serializer.DeSerialize(receivedData, typeof(DateTime));
                        this.OnTimeConfigReceived(time);
                        return;
                    }
            }
        }

        /// <summary>
        /// Kept out of ProcessReceivedData, so that the other messages are handled where WPF cannot
        /// be loaded (the runtime under Mono).
        /// </summary>
        private void ReceiveSchemaOnDispatcher(MemoryStream receivedData)
        {
            // Dispatcher.Invoke is synchronous, so the receiving thread waits while the UI thread
            // builds the schema and runs the SchemaReceived handlers. An exception there comes
            // back to the caller, which reports a null schema. This needs Application.Current to
            // exist.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SchemaView data = new SchemaView();
                    data.CreateFromArrayZipped(receivedData.ToArray());
                    this.OnSchemaReceived(new SchemaEventArgs(data));
                }));
        }

        /// <summary>
        /// A payload of 0 or 1 byte is treated as holding no messages. Items are delivered in queue
        /// order.
        /// </summary>
        private void ProcessMessages(Stream receivedData)
        {
            MessagePack messagePack = new MessagePack();
            if (receivedData.Length > 1L)
            {
                this.serializer.DeSerialize(receivedData, messagePack);
                while (messagePack.Count > 0)
                {
                    MessageItem item = messagePack.Dequeue();
                    Guid empty = Guid.Empty;
                    try
                    {
                        // An FBGuid that does not parse leaves the item tagged with Guid.Empty
                        // instead of dropping it.
                        empty = new Guid(item.FBGuid);
                    }
                    catch
                    {
                    }
                    this.OnMessageReceived(empty, item);
                }
            }
            // A null item with Guid.Empty always follows the batch, even an empty one, so
            // listeners can tell that it is complete.
            this.OnMessageReceived(Guid.Empty, null);
            if (this.IsConnected)
            {
                // The batch is acknowledged with an empty LoadConfigAck only while the link is
                // still up.
                this.Send(MessageType.Sdk2Controller_LoadConfigAck, new byte[0]);
            }
        }

        /// <summary>
        /// A payload of 1 byte or less raises no FullConfigReceived at all. A longer stream already
        /// read to its end raises the event with null. Otherwise the deserialized pack is
        /// delivered. The acknowledgement is sent in every case while connected.
        /// </summary>
        private void ProcessFullConfig(Stream receivedData)
        {
            ConfigPack value = new ConfigPack();
            if (receivedData.Length > 1L)
            {
                if (receivedData.Length <= receivedData.Position)
                {
                    this.OnFullConfigReceived(null);
                }
                else
                {
                    this.serializer.DeSerialize(receivedData, value);
                    this.OnFullConfigReceived(value);
                }
            }
            if (this.IsConnected)
            {
                this.Send(MessageType.Sdk2Controller_LoadConfigAck, new byte[0]);
            }
        }

        private void ProcessDataPack(Stream receivedData)
        {
            DataPack data = new DataPack();
            // The item limit is raised to uint.MaxValue, so a large data pack is deserialized
            // whole.
            data.DataItemsLimit = uint.MaxValue;
            if (receivedData.Length > 1L)
            {
                this.serializer.DeSerialize(receivedData, data);
                bool flag = false;
                // Each item raises DataReceived with the pack's control system GUID. If any item
                // carries the Assignment property, one ModulAssignmentChanged follows after all
                // items. For example, 3 items of which 2 are assignments give 3 DataReceived
                // events and 1 ModulAssignmentChanged.
                while (data.Count > 0)
                {
                    DataItem item = data.Dequeue();
                    if (item.Property == ConfigProperties.Assignment)
                    {
                        flag = true;
                    }
                    this.OnDataReceived(data.ControlSystemGuid, item.FBGuid, item);
                }
                if (flag)
                {
                    this.OnModulAssignmentChanged();
                }
            }
            if (this.IsConnected)
            {
                this.Send(MessageType.Sdk2Controller_LoadConfigAck, new byte[0]);
            }
        }

        /// <summary>
        /// Request and send data to the controller and wait for the reception
        /// </summary>
        public bool SendAndReceive(MessageType type, byte[] data)
        {
            // Evaluation stops early: the receive happens only if the send succeeded and the link
            // is still up. The result is true only when all three steps succeed.
            return (this.Send(type, data) && (this.IsConnected && this.ClientReceive()));
        }

        /// <summary>
        /// The lock is held only around the transport send. data must not be null, because its
        /// Length is read, so callers pass new byte[0] for an empty body.
        /// </summary>
        public bool Send(MessageType type, byte[] data)
        {
            bool result;
            MonitorExt.Enter(this.SendLock);
            try
            {
                result = this.ClientSendData(type, data, data.Length);
            }
            finally
            {
                MonitorExt.Exit(this.SendLock);
            }
            return result;
        }

        /// <summary>
        /// Returns false without queuing when not connected. The pack is serialized into the queue
        /// and then cleared, so the caller's ConfigPack is empty afterwards.
        /// </summary>
        public bool Send(ConfigPack config)
        {
            if (!this.IsConnected)
            {
                return false;
            }
            bool flag = false;
            MonitorExt.Enter(this.SendLock);
            try
            {
                using (MemoryTributary tributary = new MemoryTributary())
                {
                    config.Serialize(this.serializer, tributary);
                    byte[] item = tributary.ToArray();
                    this.configQueue.Enqueue(item);
                    if (this.configQueue.Count > 1)
                    {
                        LogMfc.Debug("Several config write request in the queue: " + this.configQueue.Count.ToString());
                    }
                    // Passing 50 only logs. Passing 100 drops the oldest pack: the 101st enqueue
                    // gives 101 entries, one Dequeue brings it back to 100, and so at most 100
                    // stay pending.
                    if (this.configQueue.Count > 50)
                    {
                        LogMfc.Debug("Config queue exceeded 50 pending requests");
                    }
                    if (this.configQueue.Count > 100)
                    {
                        LogMfc.Debug("Max 100 pending write requests allerd, purging old data");
                        this.configQueue.Dequeue();
                    }
                    config.Clear();
                    // When idle, the queued pack is sent at once. When another exchange is
                    // running, the result is true and the pack waits for the next LoadConfigAck or
                    // LoadConfigFull, which sends it.
                    if (this._state == CommState.None)
                    {
                        this.ChangeState(CommState.SendingConfigData);
                        flag = this.SendConfigData();
                    }
                    else
                    {
                        flag = true;
                        if (base.Trace)
                        {
                            LogMfc.Debug("Send config data processed in next send loop");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogMfc.Debug("Send config failed (" + exception.Message + ")");
                return false;
            }
            finally
            {
                MonitorExt.Exit(this.SendLock);
            }
            return flag;
        }

        /// <summary>
        /// Sends only the head of the queue. It is removed only after a successful send, so a
        /// failed pack stays first and is tried again on the next call. An empty queue returns
        /// true.
        /// </summary>
        protected bool SendConfigData()
        {
            bool flag = true;
            if (this.configQueue.Count > 0)
            {
                if (base.Trace)
                {
                    LogMfc.Debug("Send queueded config");
                }
                byte[] data = this.configQueue.Peek();
                flag = this.Send(MessageType.Sdk2Controller_LoadConfig_, data);
                if (flag)
                {
                    this.configQueue.Dequeue();
                    if (this.IsConnected)
                    {
                        // The reply read here is handled through ProcessReceivedData, whose
                        // acknowledgement cases may call back in to send the next queued pack.
                        this.ClientReceive();
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// SendLock is held across both the send and the wait for the reply, so no other send on
        /// the lock can slip in between. The result is false if the send fails, and otherwise
        /// whatever ClientReceive reports.
        /// </summary>
        public bool SendNetworkConfig(NetworkConfiguration config)
        {
            bool flag;
            MonitorExt.Enter(this.SendLock);
            try
            {
                byte[] data = this.serializer.Serialize(config);
                if (!this.Send(MessageType.SdkTemplate2Controller_NetworkSettings, data))
                {
                    return false;
                }
                flag = this.ClientReceive();
            }
            finally
            {
                MonitorExt.Exit(this.SendLock);
            }
            return flag;
        }

        /// <summary>
        /// Sends an empty request for the network settings and then waits for one reply under the
        /// same lock.
        /// </summary>
        public bool AskNetworkConfig()
        {
            bool flag;
            MonitorExt.Enter(this.SendLock);
            try
            {
                if (!this.Send(MessageType.SdkTemplate2Controller_RequestNetworkSettings, new byte[0]))
                {
                    return false;
                }
                flag = this.ClientReceive();
            }
            finally
            {
                MonitorExt.Exit(this.SendLock);
            }
            return flag;
        }

        /// <summary>
        /// Asks the controller for the protocol version. A failed send or a failed reply is treated
        /// as the remote side going away. A successful reply goes to the UseVersion case, which
        /// accepts or rejects the version.
        /// </summary>
        protected virtual void RequestCommunicationVersion()
        {
            if (base.Trace)
            {
                LogMfc.Debug("Requesting protocol version");
            }
            if (!this.Send(MessageType.Sdk2Controller_RequestUseVersion, this.serializer.SerializeCount(2)))
            {
                this.OnRemoteSideDisconnected();
                return;
            }
            if (!this.ClientReceive())
            {
                this.OnRemoteSideDisconnected();
            }
        }

        /// <summary>
        /// Refresh-timer callback; the state argument is not used. It returns early while an
        /// exchange is running or the link is down. If SendLock is already held, TryEnter lets the
        /// tick pass instead of blocking a pool thread.
        /// </summary>
        protected virtual void RequestVisualizationData(object state)
        {
            if (this._state != CommState.None)
            {
                return;
            }
            if (!this.IsConnected)
            {
                Log.Info(Languages.GetResourceString("RemoteDesk.Connection.TimerNoConnectExist"));
                return;
            }
            if (Monitor.TryEnter(this.SendLock))
            {
                try
                {
                    this.OnRequestingData();
                }
                catch (Exception exception)
                {
                    // Exceptions are logged here so they do not escape on the timer's pool thread.
                    Log.Error("Request data failed", exception);
                }
                finally
                {
                    Monitor.Exit(this.SendLock);
                }
            }
        }

        /// <summary>
        /// A thread-safe flag. The RSS LoadSchema handler waits for it to become false, then clears
        /// it.
        /// </summary>
        public bool WaitForSendCommand
        {
            get
            {
                Monitor.Enter(this.waitForSendLock);
                bool value;
                try
                {
                    value = this.waitForSendCommand;
                }
                finally
                {
                    Monitor.Exit(this.waitForSendLock);
                }
                return value;
            }
            set
            {
                Monitor.Enter(this.waitForSendLock);
                try
                {
                    this.waitForSendCommand = value;
                }
                finally
                {
                    Monitor.Exit(this.waitForSendLock);
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }
        }

        /// <summary>
        /// A plain write without a lock, done only inside this class.
        /// </summary>
        private void SetConnected(bool connected)
        {
            this.isConnected = connected;
        }

        /// <summary>
        /// Seconds between data requests. It is read only when OnConnected creates the timer, so a
        /// change takes effect at the next connection; SetRefreshPeriod changes a running timer
        /// instead.
        /// </summary>
        public double RefreshInterval
        {
            get
            {
                return this.refreshInterval;
            }
            set
            {
                this.refreshInterval = value;
            }
        }

        /// <summary>
        /// When Lower41Compatibility is false, this picks between the plain and the RSS data
        /// request.
        /// </summary>
        public bool IsExpertMode
        {
            get
            {
                return this.isExpertMode;
            }
            set
            {
                this.isExpertMode = value;
            }
        }

        public bool Lower41Compatibility
        {
            get
            {
                return this.lower41Compatibility;
            }
            set
            {
                this.lower41Compatibility = value;
            }
        }

        public event EventHandler<global::System.EventArgs> SendConfig;

        public event EventHandler<global::System.EventArgs> DataReceivedOK;

        public event EventHandler<DataEventArgs> DataReceived;

        public event EventHandler<MessageEventArgs> MessageReceived;

        public event EventHandler<FullConfigEventArgs> FullConfigReceived;

        public event EventHandler<ErrorMessageEventArgs> ErrorReceived;

        public event EventHandler<PointsEventArgs> PointsInfoReceived;

        public event EventHandler<FlagEventArgs> SchemaLoadedReceived;

        public event EventHandler<FlagEventArgs> SchemaRssLoadedReceived;

        public event EventHandler<FlagEventArgs> ConfigLoadedReceived;

        public event EventHandler<FlagEventArgs> FlashClearedReceived;

        public event EventHandler<SchemaRssEventArgs> SchemaRssReceived;

        public event EventHandler<SchemaEventArgs> SchemaReceived;

        public event EventHandler<global::System.EventArgs> Connected;

        public event EventHandler<global::System.EventArgs> Disconnected;

        public event EventHandler<global::System.EventArgs> RemoteSideDisconnected;

        public event EventHandler<global::System.EventArgs> RequestingData;

        public event EventHandler<global::System.EventArgs> SchemaNotAvailable;

        public event EventHandler<global::System.EventArgs> ModulAssignmentChanged;

        public event EventHandler<global::System.EventArgs> WatchdogIntervalChanged;

        public event EventHandler<ParameterEventArgs> NetworkConfigReceived;

        public event EventHandler<ParameterEventArgs> TimeConfigReceived;

        /// <summary>
        /// Bound to Connect in the constructor and started by StartAsync.
        /// </summary>
        protected CommClientQuaveTix.AsyncConnectDelegate _connect;

        /// <summary>
        /// None means idle. Only in that state does the timer request data or Send(ConfigPack) send
        /// at once.
        /// </summary>
        protected CommState _state;

        /// <summary>
        /// Set once SchemaNotAvailable has been raised. Connect clears it again.
        /// </summary>
        protected bool _ignoreNotAvailable;
        /// <summary>
        /// Created by OnConnected, changed by SetRefreshPeriod, and disposed and set to null by
        /// Disconnect and Dispose.
        /// </summary>
        private Timer refreshTimer;

        /// <summary>
        /// Opens the transport, and does nothing in this class.
        /// </summary>
        protected virtual void ClientConnect()
        {
        }

        /// <summary>
        /// Writes one message. The base version sends nothing and returns false, so every Send
        /// fails until this is overridden.
        /// </summary>
        protected virtual bool ClientSendData(MessageType type, byte[] data, int length)
        {
            return false;
        }

        /// <summary>
        /// Reads and handles incoming data. The base version returns false, which makes ReceiveLoop
        /// wait a second on each pass.
        /// </summary>
        protected virtual bool ClientReceive()
        {
            return false;
        }

        protected virtual void ClientDisconnect()
        {
        }

        /// <summary>
        /// Stops the timer and detaches the event handlers listed below. It neither sends
        /// StopProgram nor closes the transport; Disconnect does that.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.refreshTimer != null)
            {
                this.refreshTimer.Dispose();
                this.refreshTimer = null;
            }
            this.DataReceived = null;
            this.MessageReceived = null;
            this.FullConfigReceived = null;
            this.ErrorReceived = null;
            this.SchemaLoadedReceived = null;
            this.ConfigLoadedReceived = null;
            this.FlashClearedReceived = null;
            this.Connected = null;
            this.RemoteSideDisconnected = null;
            this.RequestingData = null;
            this.SchemaNotAvailable = null;
            this.ModulAssignmentChanged = null;
        }

        /// <summary>
        /// Signature of Connect, so that it can be started with BeginInvoke.
        /// </summary>
        protected delegate void AsyncConnectDelegate();
    }
}
