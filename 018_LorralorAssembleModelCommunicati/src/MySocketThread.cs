/*
 * Serves one accepted TCP connection for the CommServerMFTCP server: AcceptData loops, reading a
 * framed request from the socket, and WasSocketOk dispatches on the received message type and
 * answers through SendData. Requests can load or save visualization and RSS schemas, return or
 * apply flash, network, time, license and points data, and stream visualization or message data,
 * either in full or as a delta from DeltaPack or MessagePack. Sends, Close and most handlers run
 * under myListLock, and Close sets mIsAborting, which ends the receive loop and stops further
 * reads. Unhandled responses count toward SendRetryValue, after which SendData refuses to send and
 * the loop gives up.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication.Network.Client;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Points;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Implements IProcessDataClient for a single remote peer; it stores itself in PDC when
    /// constructed and reports to MyServer through ClosedClient when its socket is closed.
    /// </summary>
    public class MySocketThread : ProcessDataClientBase, IProcessDataClient
    {
        /// <summary>
        /// Optional callback read when points information is requested with a non-empty payload;
        /// when it is null the license is reported as not active.
        /// </summary>
        public CommServerMFTCP.IsLicenseActiveDelegate IsLicenseActiveFunction;

        public Thread MyThread;
        /// <summary>
        /// Set to null by Close, so each reader checks it first; a null socket makes IsConnected
        /// and GetResponseFromSocket report failure and SendData return false.
        /// </summary>
        public Socket MySocket;
        /// <summary>
        /// Owning server; its Trace, Aborted and IsRunning flags are combined with this client's
        /// own, and it receives loaded schemas, configuration changes and the closed notification.
        /// </summary>
        public CommServerMFTCP MyServer;
        private bool mAborted = false;
        /// <summary>
        /// Guards SendData, Close and the state-changing handlers in WasSocketOk; nested calls such
        /// as SendData or SendDisconnect inside a handler enter it again while it is already held.
        /// </summary>
        private TraceLockObject myListLock = new TraceLockObject("CommClient DataProcessor List Access");
        /// <summary>
        /// Not read or written by the code here; only IsNetClient below is set, by the
        /// network-client handler.
        /// </summary>
        public bool IsVisualizing;
        public bool IsMessageing;
        public bool IsNetClient;

        /// <summary>
        /// Pending visualization changes for this client; when null or empty a data request falls
        /// back to gathering the full offline data instead of sending a delta.
        /// </summary>
        public DataPack DeltaPack;
        /// <summary>
        /// Pending message changes; when null or empty a messaging request sends all messages
        /// instead.
        /// </summary>
        public MessagePack MessagePack;
        /// <summary>
        /// Consecutive unhandled responses counted by AcceptData and reset to zero after each
        /// handled one; SendLoadAnswer jumps it straight to the limit on an exception.
        /// </summary>
        private int SendRetryCount;
        /// <summary>
        /// Limit at which the AcceptData loop stops and SendData refuses to transmit; with 10, ten
        /// unhandled responses in a row end the session.
        /// </summary>
        private int SendRetryValue = 10;
        /// <summary>
        /// Receive timeout passed to SocketMfc.Receive; ProcessType raises it to 60000 for one
        /// request and reply and restores 10000 on every exit.
        /// </summary>
        private int ReceiveRetryValue = 10000;


        /// <summary>
        /// Once true, the receive loop ends and IsConnected and GetResponseFromSocket report no
        /// data; set by Close, SendDisconnect and a lost connection, and cleared only through the
        /// IsAborting setter.
        /// </summary>
        private bool mIsAborting = false;
        /// <summary>
        /// Result of the latest socket probe in IsConnected; Close clears it, and IsAvailable and
        /// IsConnAlive read it without probing again.
        /// </summary>
        private bool mIsConnAlive;

        /// <summary>
        /// Static, so the count is shared by all instances and each accepted connection gets its
        /// own number in MyId.
        /// </summary>
        static ulong Nr = 0;
        /// <summary>
        /// Tracing is on if either the server or this client asks for it; the setter changes only
        /// the client's own flag, so it cannot turn off tracing the server has enabled.
        /// </summary>
        public bool Trace
        {
            get
            {
                return MyServer.Trace || base.Trace;
            }
            set
            {
                base.Trace = value;
            }
        }


        /// <summary>
        /// Stores this instance in PDC, so the base class works with this object as its processing
        /// client.
        /// </summary>
        public MySocketThread()
        {
            PDC = this;
        }

        /// <summary>
        /// Reads as aborted when either the server or this client is aborted; setting it changes
        /// only the client's own flag.
        /// </summary>
        public bool Aborted
        {
            get
            {
                return MyServer.Aborted || mAborted;
            }
            set
            {
                mAborted = value;
            }
        }

        /// <summary>
        /// The client has no running state of its own and mirrors the server.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return MyServer.IsRunning;
            }
        }

        public bool IsAborting
        {
            get
            {
                return mIsAborting;
            }
            set
            {
                mIsAborting = value;
            }
        }

        /// <summary>
        /// The message type is not consulted: availability depends only on the server running, the
        /// last probe having succeeded and no abort pending.
        /// </summary>
        public bool IsAvailable(MessageType type)
        {
            return MyServer.IsRunning && mIsConnAlive && !mIsAborting;
        }


        public bool IsConnAlive
        {
            get { return mIsConnAlive && !mIsAborting; }
        }

        #region process Client Methods

        /// <summary>
        /// Runs the conversation for one connection until the socket is lost, an abort is pending
        /// or SendRetryValue unhandled responses come in a row, then closes the connection.
        /// </summary>
        public void AcceptData()
        {
            // The third accepted connection, for example, gets an id of the form Nr3@ followed by
            // the remote address and #, which prefixes every trace and log line of this client.
            Nr++;
            // Evaluated before the try block, so an exception from this cast or from a null socket
            // reaches the caller rather than the handlers below.
            string ip = ((IPEndPoint)MySocket.RemoteEndPoint).Address.ToString();

            MyId = "Nr" + Nr.ToString() + "@" + ip + "#";

            try
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(Schema, MyId + "Incoming accepted!");

                }


                // Each pass probes the socket, reads one request and dispatches it; a handled
                // request resets the counter, an unhandled or failed one adds one and sleeps one
                // second. With a limit of 10, ten failures in a row end the loop.
                SendRetryCount = 0;
                while (SendRetryCount < SendRetryValue && mIsAborting == false)
                {
                    if (IsConnected())
                    {
                        ProcessAndGetResponse();
                        if (WasSocketOk())
                        {
                            SendRetryCount = 0;
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(Schema, MyId + "Ok, Socket is alive!");
                            }
                        }
                        else
                        {
                            SendRetryCount++;
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(Schema, MyId + "X: "+SendRetryCount.ToString()+" times failed to reconnect!");
                            }
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(Schema, MyId + "Socket has lost connection, thread quitting!");
                        }
                        // A dead socket ends the loop at once instead of counting as a retry.
                        mIsAborting = true;
                    }
                }
                // Distinguishes the two ways out of the loop: a pending abort, or running out of
                // retries.
                if (mIsAborting)
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(Schema, MyId + "Aborting thread!");
                    }
                    else
                    {
                        LogMfc.Debug(DateTime.Now.ToString() + ":" + MyId + "Aborting thread!");
                    }
                }
                else
                {
                    // Reached only when SendRetryCount has reached SendRetryValue, so it is always
                    // reported, traced or not.
                    MsgMfc.SendTraceMessage(Schema, MyId + "Guess Client is gone! retry: " + SendRetryCount.ToString());
                }
            }
            catch (ThreadInterruptedException)
            {
                // An interrupted thread returns from here and does not reach the Close call below.
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(Schema, MyId + "Ended by interruption!");
                }
                return;
            }
            catch (SocketException e)
            {
                MsgMfc.SendTraceMessage(Schema, MyId + "Socket Exception, ErrorCode: " + e.ErrorCode.ToString());
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(Schema, MyId + "->unexpected Exception: ", e);
            }
            // Every other exit, including the caught socket and general exceptions, closes the
            // socket and lets the server drop this client.
            Close();
            if (Trace)
            {
                MsgMfc.SendTraceMessage(Schema, MyId + "Aborting thread [END]!");
            }
        }
        /// <summary>
        /// Probes the socket through SocketMfc.IsConnected with 500 as its wait argument and caches
        /// the outcome in mIsConnAlive; any exception leaves the result false. Socket exceptions
        /// are only reported while no abort is pending and the socket is still set.
        /// </summary>
        private bool IsConnected()
        {
            if (MySocket == null || mIsAborting)
            {
                return false;
            }

            bool res = false;
            try
            {
                res = SocketMfc.IsConnected(MySocket, 500);
            }
            catch (SocketException e)
            {
                if (!mIsAborting && MySocket != null)
                {
                    MsgMfc.SendExceptionMessage(Schema, MyId + "SocketException!->isLocked(check if Socket locked) Error: " + e.ErrorCode.ToString(), e);
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(Schema, MyId + "->isLocked Exception", e);
            }
            // Written on every probe that gets past the first check, so a failed probe also marks
            // the connection dead for IsAvailable and IsConnAlive.
            mIsConnAlive = res;
            return res;
        }

        /// <summary>
        /// Sends the load answer only when the probe succeeds; an exception sets the retry count to
        /// the limit, so SendData refuses later sends and AcceptData leaves its loop at the next
        /// check.
        /// </summary>
        public override void SendLoadAnswer(bool successfully)
        {
            try
            {
                if (IsConnected())
                {
                    base.SendLoadAnswer(successfully);
                }
            }catch(Exception)
            {
                SendRetryCount = SendRetryValue;
            }
        }

        /// <summary>
        /// Skipped without any reply when the probe fails, so the peer gets no result at all in
        /// that case.
        /// </summary>
        protected override void SendConfigResult(bool successfully)
        {
            if (IsConnected())
            {
                base.SendConfigResult(successfully);
            }
        }

        /// <summary>
        /// Frames and sends one message of the given type and returns what SendPrefix reports. Null
        /// data is rejected before the lock is taken; with a null socket, or once the retry limit
        /// is reached, it returns false without sending; an exception closes the connection and
        /// returns false.
        /// </summary>
        public override bool SendData(MessageType type, byte[] dataBytes)
        {
            ThreadManager.Wait4Single();
            if (dataBytes == null)
            {
                LogMfc.Debug(MyId + "[" + type.ToString() + "] dataBytes==null, send nothing");
                return false;
            }
            // Taken only after the null check, so rejected calls never wait on the lock.
            MonitorExt.Enter(myListLock);
            bool res = false;
            try
            {
                if (Trace)
                {
                    int trueLength = 0;
                    if (dataBytes != null) trueLength = dataBytes.Length;
                    MsgMfc.SendMessage(Schema, SystemMessageId.ConnectionSendingData, new string[] { MyId, type.ToString() + "(" + trueLength.ToString() + " Bytes)#" });
                }
                if (MySocket != null)
                {
                    if (SendRetryCount < SendRetryValue)
                    {
                        // The payload may be encrypted before framing, and the message type
                        // travels as a single byte code next to it.
                        byte[] encryptedData = EncryptDataIfPossible(dataBytes);
                        res = ApplicationLayerTransmitionControl.SendPrefix(MySocket, (byte)type, ref encryptedData);
                    }
                    else
                    {
                        if (Trace)
                        {
                            LogMfc.Debug(MyId + "SendData too much retry.");
                        }
                        // Returning inside the try still runs the finally block, so the lock is
                        // released.
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(Schema, MyId + "->unexpected Exception! On " + this.ResponseType.ToString() + "#", e);
                // Close takes myListLock again while it is still held here, then marks the client
                // as aborting.
                Close();
                LogMfc.Debug(MyId + "Connection for client is closed.");
            }
            finally
            {
                MonitorExt.Exit(myListLock);
            }
            ThreadManager.Wait4Single();
            return res;
        }

        /// <summary>
        /// Sends one request and reads its reply with the longer 60000 receive timeout; the finally
        /// block restores 10000 on every exit, including the early return. A failed send marks the
        /// response failed without reading, and an end-of-transmission reply closes the connection.
        /// </summary>
        public virtual void ProcessType(MessageType type, byte[] data, string remoteAddress)
        {
            try
            {
                ReceiveRetryValue = 60000;
                if (SendData(type, data))
                {
                    ProcessAndGetResponse();
                    if (ResponseType == MessageType.COMMMESSAGE_END_OF_TRANSMISSION)
                    {
                        Close();
                        return;
                    }
                }
                else
                {
                    ResponseFailed();
                }
            }
            finally
            {
                ReceiveRetryValue = 10000;
            }
        }
        #endregion



        /// <summary>
        /// Reads from the socket until ApplicationLayerTransmitionControl reports a complete frame,
        /// joining each chunk, then extracts the frame and passes it to GetResponseTypeAndValue. An
        /// empty or failed first read, a failed later read, or any exception while assembling calls
        /// ResponseFailed instead.
        /// </summary>
        private void ProcessAndGetResponse()
        {
            bool successReceive = true;

            byte[] dataFromSocket = GetResponseFromSocket(out successReceive);
            if (dataFromSocket.Length > 0 && successReceive)
            {
                try
                {
                    // A frame split over three reads, for example, is joined as first plus second
                    // plus third before extraction; if the second read returns nothing, the
                    // exception below abandons the whole frame.
                    while (ApplicationLayerTransmitionControl.IsIntegratedDataWaiting(dataFromSocket) == false)
                    {
                        byte[] data = GetResponseFromSocket(out successReceive);
                        if (data.Length > 0 && successReceive)
                        {
                            dataFromSocket = ArrayExt.AddByteArrays(dataFromSocket, data);
                        }
                        else
                        {
                            throw new InvalidOperationException(MyId + "Expected data waiting is missing, aborting...");
                        }
                    }
                    // The extracted payload replaces the assembled buffer before it is handed on.
                    dataFromSocket = ApplicationLayerTransmitionControl.ExtractIntegratedDataFromBuffer(ref dataFromSocket);
                    GetResponseTypeAndValue(dataFromSocket);
                }
                catch (Exception e)
                {
                    MsgMfc.SendExceptionMessage(Schema, MyId + "->ProcessResponse", e);
                    ResponseFailed();
                }
            }
            else
            {
                ResponseFailed();
            }
        }
        /// <summary>
        /// Returns an empty array with success false when the socket is gone or an abort is
        /// pending; otherwise any error text from SocketMfc.Receive marks the read as failed.
        /// </summary>
        private byte[] GetResponseFromSocket(out bool success)
        {
            byte[] dataFromServer;
            if (MySocket == null || mIsAborting)
            {
                dataFromServer = new byte[0];
                success = false;
            }
            else
            {
                string error = SocketMfc.Receive(MySocket, ReceiveRetryValue, out dataFromServer);

                if (error == String.Empty)
                {
                    success = true;
                    if (Trace)
                    {
                        int byteSize = 0;
                        // The trace treats a null buffer as zero bytes.
                        if (dataFromServer != null)
                        {
                            byteSize = dataFromServer.Length;
                        }
                        MsgMfc.SendTraceMessage(Schema, MyId + "Server receivedbytes: " + byteSize.ToString() + "\n");
                    }
                }
                else
                {
                    success = false;
                    if (Trace)
                    {
                        MsgMfc.SendMessage(Schema, SystemMessageId.ConnectionReceivingData, new string[] { MyId, error }, true);
                    }
                }
            }
            return dataFromServer;

        }
        /// <summary>
        /// Callback for SendOfflineVisualizationData: forwards only items with WasSerialized set,
        /// in pack order, with the pack's start ticks and control system guid, and skips the server
        /// call when none qualify.
        /// </summary>
        private void Append2MyDataPack(DataPack pack)
        {
            ArrayList dataItemList = new ArrayList(pack.Count);
            for (int i = 0; i < pack.Count; i++)
            {
                DataItem item = pack.Peek(i);
                if (item.WasSerialized)
                {
                    dataItemList.Add(item);
                }
            }
            if (dataItemList.Count > 0)
            {
                MyServer.Append2DataPacks(dataItemList, this, pack.StartTicks, pack.ControlSystemGuid);
            }
        }
        /// <summary>
        /// Callback for SendMessageData with the same filter as Append2MyDataPack, passing only the
        /// pack's control system guid to the server.
        /// </summary>
        private void Append2MyMessagePack(MessagePack pack)
        {
            ArrayList dataItemList = new ArrayList(pack.Count);
            for (int i = 0; i < pack.Count; i++)
            {
                MessageItem item = pack.Peek(i);
                if (item.WasSerialized)
                {
                    dataItemList.Add(item);
                }
            }
            if (dataItemList.Count > 0)
            {
                MyServer.Append2MessagePacks(dataItemList, this, pack.ControlSystemGuid);
            }
        }

        /// <summary>
        /// Handles the last received ResponseType and answers the peer. Returns true when the
        /// request was handled, so AcceptData resets its retry count, and false for end of
        /// transmission, not-acceptable, unknown types and exceptions. The serializer s is created
        /// for each call and cleared in finally.
        /// </summary>
        private bool WasSocketOk()
        {
            SerializeMfc s = new SerializeMfc(true);

            try
            {
                MessageType resposeType = ResponseType;
                switch (resposeType)
                {
                    case MessageType.COMMMESSAGE_SENDING_NET_CLIENT: //Network Client has connected
                        // Marks the peer as a network client before ProcessResponseNetSnd handles
                        // the rest of the exchange.
                        IsNetClient = true;
                         ProcessResponseNetSnd();
                        break;
                    case MessageType.COMMMESSAGE_GET_COM_VERSION:
                        // The visualization date is sent only after a successful version exchange
                        // and only while a schema is loaded.
                        if (ProcessResponseComVersionRequest())
                        {
                            if (Schema != null)
                            {
                                DateTime visuDate = ModulIO.GetVisualizationDate();
                                LogMfc.Debug("Com Date send " + visuDate.ToString());
                                Schema.Packs.SendVisualOffline(new DataItem(ConfigProperties.VISUALIZATION_CONTROLDATE, _serializer.SerializeDateTime(visuDate), Schema.ControlSystemGuid), true);
                            }
                        }
                        break;
                    case MessageType.COMMMESSAGE_ASK_IF_OPC:
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(Schema, MyId + "Ask if Opc...");
                        }
                        // Answers with an empty payload of the answer type.
                        SendData(MessageType.COMMMESSAGE_ANSWER_IF_OPC, new byte[0]);
                        break;
                    case MessageType.COMMMESSAGE_END_OF_TRANSMISSION:
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(Schema, MyId + "Received end of transmission!");
                        }
                        // Closes and returns false; Close also sets mIsAborting, so AcceptData
                        // leaves its loop at the next check after its one-second wait.
                        Close();
                        return false;
                    case MessageType.COMMMESSAGE_LOAD_VISUALIZATION:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(Schema, MyId + "LoadWatchdog");
                            }
                            // The loading client is recorded on the server before OnSchemaLoaded
                            // runs with the received payload.
                            MyServer.SchemaLoadClient = this;
                            MyServer.OnSchemaLoaded(ResponseValue);
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_LOAD_SAVED_VISUALIZATION:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(Schema, MyId + "Loesche altes Watchdog-Projekt, hole Definition, starte Watchdog-Projekt");
                            }
                            // The stored visualization is sent back as a load-visualization
                            // message, the type handled by the case above.
                            SendData(MessageType.COMMMESSAGE_LOAD_VISUALIZATION, Lorralor.Assemble.Model.Communication.Torvonix.ModulIO.LoadVisualization());
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_SAVE_CURRENT_RSS_SCHEMA:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(Schema, MyId + "Save current Rss");
                            }
                            // Replies with a one-byte payload, 1 when the save result allows
                            // continuing and 0 otherwise, waits 300 ms, then SendDisconnect ends
                            // the session.
                            if(Lorralor.Assemble.Model.Communication.Torvonix.ModulIO.SaveRssSchema(ResponseValue).CanContinue)
                            {
                                SendData(MessageType.COMMMESSAGE_SETTING_CURRENT_RSS_SCHEMA, new byte[] { 1});
                            }
                            else
                            {
                                SendData(MessageType.COMMMESSAGE_SETTING_CURRENT_RSS_SCHEMA, new byte[1]);
                            }
                            Thread.Sleep(300);
                            SendDisconnect();
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_LOAD_CURRENT_RSS_SCHEMA:
                        MonitorExt.Enter2(myListLock, Schema);
                        try
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(Schema, MyId + "Load current Rss");
                            }
                            // The stored RSS schema goes back under the save type, the type that
                            // the case above accepts for storing.
                            SendData(MessageType.COMMMESSAGE_SAVE_CURRENT_RSS_SCHEMA, Lorralor.Assemble.Model.Communication.Torvonix.ModulIO.LoadRssSchema());
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_RESET_FLASH:
                        // Flash is reset before the confirmation is sent.
                        FlashMfc.ResetFlash();
                        SendData(MessageType.COMMMESSAGE_FLASH_RESET, new byte[0]);
                        break;
                    case MessageType.COMMMESSAGE_SET_WATCHDOG_INTERVAL:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            using (MemoryStream m = new MemoryStream(ResponseValue))
                            {
                                // The new interval is read as a serialized count and cast to int
                                // before the server applies it.
                                int newWatchdogInterval = (int)_serializer.DeSerializeCount(m);
                                MyServer.OnWatchdogIntervalChanged(newWatchdogInterval);
                            }
                            SendData(MessageType.COMMMESSAGE_WATCHDOGINTERVAL_SET, new byte[0]);
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_NEW_DATA_REQUEST:
                        // Visualization data is served only when a schema exists, is running, is
                        // not loading and the server does not block it; otherwise NOT_AVAILABLE is
                        // sent.
                        if ((Schema != null) && (!Schema.IsLoading) && (Schema.IsRunning == true) && (!MyServer.BlockVisualizationData))
                        {
                            MonitorExt.Enter(myListLock);
                            try
                            {
                                MyServer.SetSchemaSendVisuOn(this);
                                // The first request, or one that follows an app-data request, gets
                                // a full send from the schema and clears both flags; with no
                                // pending delta the offline data is gathered through
                                // Append2MyDataPack; otherwise the delta is sent. A plain request
                                // right after NEW_APP_DATA_REQUEST finds AppDataOnly true and so
                                // gets a full send again.
                                if (IsFirstVisualizationRequest || AppDataOnly)
                                {
                                    AppDataOnly = false;
                                    IsFirstVisualizationRequest = false;
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "First Visualization request...");
                                    }
                                    Schema.SendVisualizationDataOffline(this, Trace, s, String.Empty, false);
                                }
                                else if (DeltaPack == null || DeltaPack.Count < 1)
                                {
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "Send offline visualization data...");
                                    }
                                    SendOfflineVisualizationData(this.Append2MyDataPack, false);
                                }
                                else
                                {
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "Send visualization delta...");
                                    }
                                    DeltaPack.SendToDataClient(MessageType.COMMMESSAGE_SETTING_VISUALIZATION, s, this, String.Empty, null);
                                }
                            }
                            finally
                            {
                                MonitorExt.Exit(myListLock);
                            }
                            // OK follows the data and is sent after the lock is released.
                            SendData(MessageType.COMMMESSAGE_OK, new byte[0]);
                        }
                        else
                        {
                            SendData(MessageType.COMMMESSAGE_NOT_AVAILABLE, new byte[0]);
                        }
                        break;
                    case MessageType.COMMMESSAGE_NEW_APP_DATA_REQUEST:
                        if ((Schema != null) && (!Schema.IsLoading) && (Schema.IsRunning == true) && (!MyServer.BlockVisualizationData))
                        {
                            MonitorExt.Enter(myListLock);
                            try
                            {
                                // Setting AppDataOnly here makes the next plain data request do a
                                // full send rather than a delta.
                                AppDataOnly = true;
                                MyServer.SetSchemaSendVisuOn(this);
                                if (IsFirstVisualizationRequest)
                                {
                                    IsFirstVisualizationRequest = false;
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "First Visualization request...");
                                    }
                                    Schema.SendVisualizationDataOffline(this, Trace, s, String.Empty, true);
                                }
                                else if (DeltaPack == null || DeltaPack.Count < 1)
                                {
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "Send offline visualization data...");
                                    }
                                    SendOfflineVisualizationData(this.Append2MyDataPack, true);
                                }
                                else
                                {
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "Send visualization delta...");
                                    }
                                    DeltaPack.SendToDataClient(MessageType.COMMMESSAGE_SETTING_VISUALIZATION, s, this, String.Empty, null);
                                }
                            }
                            finally
                            {
                                MonitorExt.Exit(myListLock);
                            }
                            SendData(MessageType.COMMMESSAGE_OK, new byte[0]);
                        }
                        else
                        {
                            SendData(MessageType.COMMMESSAGE_NOT_AVAILABLE, new byte[0]);
                        }
                        break;
                    case MessageType.COMMMESSAGE_SETTING_FLASHDATA:
                        // Flash configuration is accepted while no schema is loading; the result
                        // of OnConfigLoaded goes back through SendConfigResult.
                        if ((Schema != null) && (!Schema.IsLoading))
                        {
                            MonitorExt.Enter(myListLock);
                            try
                            {
                                SendConfigResult(MyServer.OnConfigLoaded(ResponseValue));
                            }
                            finally
                            {
                                MonitorExt.Exit(myListLock);
                            }
                        }
                        else
                        {
                            SendData(MessageType.COMMMESSAGE_NOT_AVAILABLE, new byte[0]);
                        }
                        break;
                    case MessageType.COMMMESSAGE_NEW_MESSAGEING_DATA_REQUEST:
                        if ((Schema != null) && (!Schema.IsLoading))
                        {
                            MonitorExt.Enter(myListLock);
                            try
                            {
                                MyServer.SetSchemaSendMsgOn(this);
                                // Sends pending message changes when MessagePack has any,
                                // otherwise all messages through Append2MyMessagePack.
                                if (MessagePack != null && MessagePack.Count > 0)
                                {
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "Send message delta...");
                                    }
                                    MessagePack.SendToDataClient(s, this, String.Empty, null);
                                }
                                else
                                {
                                    if (Trace)
                                    {
                                        LogMfc.Debug(MyId + "Send all Messages...");
                                    }
                                    SendMessageData(Append2MyMessagePack);
                                }
                            }
                            finally
                            {
                                MonitorExt.Exit(myListLock);
                            }
                            SendData(MessageType.COMMMESSAGE_OK, new byte[0]);
                        }
                        else
                        {
                            SendData(MessageType.COMMMESSAGE_NOT_AVAILABLE, new byte[0]);
                        }
                        break;
                    case MessageType.COMMMESSAGE_GET_FLASHDATA:
                        if ((Schema != null) && (!Schema.IsLoading))
                        {
                            MonitorExt.Enter(myListLock);
                            try
                            {
                                // The pack is tagged with the schema's control system guid before
                                // the schema fills it.
                                ConfigPack configureSchema = new ConfigPack();
                                configureSchema.ControlSystemGuid = Schema.ControlSystemGuid;
                                LogMfc.Debug("Start reading flash data here!");
                                Schema.GetAllFlashData(configureSchema);
                                LogMfc.Debug("End reading flash data here!");
                                SendData(MessageType.COMMMESSAGE_SETTING_FLASHDATA, s.Serialize(configureSchema));
                            }
                            finally
                            {
                                MonitorExt.Exit(myListLock);
                            }
                        }
                        else
                        {
                            SendData(MessageType.COMMMESSAGE_NOT_AVAILABLE, new byte[0]);
                        }
                        break;
                    case MessageType.COMMMESSAGE_ASK_POINTS_INFORMATION:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            PointsInformation info;
                            // An empty request gets a default info object with version 1; any
                            // other payload gets the license state and CID, the CID read from
                            // SocketMfc.CID_FILE_PATH or empty when that file does not exist. The
                            // payload content is not otherwise read.
                            if (ResponseValue == null || ResponseValue.Length == 0)
                            {
                                info = new PointsInformation(true);
                                info.SetVersion(1);
                            }
                            else
                            {
                                bool isActivated;
                                if (IsLicenseActiveFunction == null)
                                {
                                    isActivated = false;
                                }
                                else
                                {
                                    isActivated = IsLicenseActiveFunction();
                                }
                                info = new PointsInformation(false);
                                if (File.Exists(SocketMfc.CID_FILE_PATH))
                                {
                                    info.CID = File.ReadAllText(SocketMfc.CID_FILE_PATH);
                                }
                                else
                                {
                                    info.CID = String.Empty;
                                }
                                info.IsActivated = isActivated;
                            }
                            SendData(MessageType.COMMMESSAGE_SETTING_POINTS_INFORMATION, s.Serialize(info));
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_SETTING_POINTS_INFORMATION:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            try
                            {
                                // The incoming points are merged with a 24-hour span; success
                                // answers OK, any exception answers NOT_ACCEPTABLE, and both count
                                // as handled.
                                Lorralor.Assemble.Model.Points.Pools.MergeSdPoolWithTime(ResponseValue, new TimeSpan(24, 00, 00));
                                SendData(MessageType.COMMMESSAGE_OK, new byte[0]);
                                LogMfc.Debug("New points loaded!");
                            }
                            catch (Exception e2)
                            {
                                LogMfc.Debug("Error on new points loaded: o" + e2.Message);
                                SendData(MessageType.COMMMESSAGE_NOT_ACCEPTABLE, new byte[0]);
                            }
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_SET_LICENSE_KEY:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            try
                            {
                                using (MemoryStream m = new MemoryStream(ResponseValue))
                                {
                                    // The key arrives as a serialized byte array; the server is
                                    // notified only after the key is saved.
                                    LicenseKey.SaveNewKey(_serializer.DeSerializeByteArray(m));
                                    MyServer.OnLicenseKeyChanged();
                                }
                                SendData(MessageType.COMMMESSAGE_OK, new byte[0]);
                                LogMfc.Debug("New license key loaded!");
                            }
                            catch (Exception e2)
                            {
                                LogMfc.Debug("Error on new key load; e: " + e2.Message);
                                SendData(MessageType.COMMMESSAGE_NOT_ACCEPTABLE, new byte[0]);
                            }
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_GET_NETWORK_CONFIG:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            NetworkConfiguration ncfg = new NetworkConfiguration();
                            // The newly created object is replaced by the configuration ReadConfig
                            // returns.
                            ncfg = MyServer.NetworkManager.ReadConfig();
                            SendData(MessageType.COMMMESSAGE_SETTING_NETWORK_CONFIG, s.Serialize(ncfg));
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_SETTING_NETWORK_CONFIG:
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            using (MemoryStream m = new MemoryStream(ResponseValue))
                            {
                                NetworkConfiguration ncfg = new NetworkConfiguration();
                                // The configuration reads its own fields from the stream before
                                // the server applies it.
                                ncfg.DeSerialize(_serializer, m);

                                MyServer.OnNetworkConfigChanged(ncfg);

                            }
                            SendData(MessageType.COMMMESSAGE_OK, new byte[0]);
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;
                    case MessageType.COMMMESSAGE_SEND_TIME:
                        LogMfc.Debug("RC -> SET TIME");
                        MonitorExt.Enter(myListLock);
                        try
                        {
                            DateTime newTime;
                            using (MemoryStream m = new MemoryStream(ResponseValue))
                            {
                                // The new time is deserialized as DateTime and passed to the
                                // server before OK is sent.
                                newTime = (DateTime)_serializer.DeSerialize(m, typeof(System.DateTime));
                                MyServer.OnTimeChanged(newTime);
                            }
                            SendData(MessageType.COMMMESSAGE_OK, new byte[0]);
                        }
                        finally
                        {
                            MonitorExt.Exit(myListLock);
                        }
                        break;

                    case MessageType.COMMMESSAGE_NOT_ACCEPTABLE:
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(Schema, MyId + "Command is not acceptable/processable!");
                        }
                        // The peer rejected a command; returning false counts as a failure in
                        // AcceptData.
                        return false;
                    case MessageType.COMMMESSAGE_OK:
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(Schema, MyId + "Target is ready!");
                        }
                        // An OK from the peer counts as a handled response.
                        return true;
                    default:
                        // Unknown types are reported even without tracing and count as a failure.
                        MsgMfc.SendTraceMessage(Schema, MyId + "Response unknown!" + ResponseType.ToString());
                        return false;
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(Schema, MyId + "->Unexpected Response/" + ResponseType.ToString() + "!", e);
                // Any handler exception is answered with NOT_ACCEPTABLE and counts as a failure.
                SendData(MessageType.COMMMESSAGE_NOT_ACCEPTABLE, new byte[0]);
                return false;
            }
            finally
            {
                s = null;
            }
            // Reached by every case that breaks out of the switch.
            return true;
        }
        /// <summary>
        /// Only closes the connection; AcceptData then sees mIsAborting and leaves its loop.
        /// </summary>
        public void Stop()
        {
            if (Trace)
            {
                LogMfc.Debug(DateTime.Now.ToString() + MyId + "before close!");
            }
            Close();
        }
        /// <summary>
        /// The parameter is not used.
        /// </summary>
        public void Start(object parameter)
        {
            Start();
        }
        /// <summary>
        /// Only logs; the conversation itself runs in AcceptData.
        /// </summary>
        public void Start()
        {
            LogMfc.Debug(DateTime.Now.ToString() + MyId + ":Client is empty!");

        }
        /// <summary>
        /// The socket is closed, set to null and the server notified at most once, since later
        /// calls find MySocket null; mIsAborting is set after the lock is released, on every call.
        /// </summary>
        public void Close()
        {
            MonitorExt.Enter(myListLock);
            try
            {
                mIsConnAlive = false;
                if ((MySocket != null))
                {
                    try
                    {
                        MySocket.Close();
                    }
                    finally
                    {
                        // Cleared even when Close throws, so no later call touches that socket
                        // again.
                        MySocket = null;
                    }
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(Schema, MyId + "is closed (P1)!");
                    }
                    else
                    {
                        LogMfc.Debug(DateTime.Now.ToString() + ":" + MyId + ":Client is closed now(P1)!");
                    }
                    // Skipped if closing the socket threw, since the exception goes to the catch
                    // below first.
                    MyServer.ClosedClient(this);
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(Schema, MyId + "->Client.Abort Exception!", e);
            }
            finally
            {
                MonitorExt.Exit(myListLock);
            }
            mIsAborting = true;
        }

        /// <summary>
        /// Sends END_OF_TRANSMISSION, stops new reads, waits one second while holding myListLock
        /// and then closes, so no other send can start on this client before the socket is gone.
        /// </summary>
        public override void SendDisconnect()
        {

            MonitorExt.Enter(myListLock);
            try
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(Schema, MyId + "Send disconnect...");
                }
                SendData(MessageType.COMMMESSAGE_END_OF_TRANSMISSION, new byte[0]);
                mIsAborting = true;
                Thread.Sleep(1000);
                Close();
            }
            catch (Exception e)
            {
                MsgMfc.SendExceptionMessage(Schema, MyId + "->Client.Abort Exception!", e);
            }
            finally
            {
                MonitorExt.Exit(myListLock);
            }
        }
    }
}
