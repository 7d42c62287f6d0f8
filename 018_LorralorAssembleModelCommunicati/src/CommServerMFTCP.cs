/*
 * Runs a TCP accept loop on ServerPort and wraps each accepted socket in a MySocketThread, which
 * gets its own thread, the shared Schema and a reference back to this server, and is kept in the
 * clients list. Received bytes are passed through OnSchemaLoaded, OnFirmwareLoaded and
 * OnConfigLoaded to delegates the host assigns, and the On...Changed methods raise the matching
 * events. Append2DataPacks and Append2MessagePacks copy a batch of items into the packs of every
 * other subscribed client. The Schema's SendVisual2Offline and SendPortMessage2Offline flags are
 * switched on when a client subscribes and cleared by ClosedClient once no subscribed client
 * remains. Start blocks its caller until Stop or a thread interrupt ends the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using System.Threading;

namespace Lorralor.Assemble.Model.Communication
{
    public class CommServerMFTCP
    {
        public delegate bool SchemaLoadedFunctionDelegate(byte[] schema);
        /// <summary>
        /// Receives the raw schema bytes from OnSchemaLoaded, and its return value becomes that
        /// method's result; when it is unset, OnSchemaLoaded returns false without closing any
        /// client.
        /// </summary>
        public SchemaLoadedFunctionDelegate SchemaLoadedFunction;

        public delegate bool FirmwareLoadedFunctionDelegate(byte[] firmware);
        /// <summary>
        /// Called by OnFirmwareLoaded with the received bytes; when it is unset, the firmware load
        /// reports false.
        /// </summary>
        public FirmwareLoadedFunctionDelegate FirmwareLoadedFunction;

        /// <summary>
        /// Called by OnConfigLoaded with a MemoryStream over the received bytes; the stream is
        /// disposed as soon as the call returns, so the handler must finish reading before it
        /// returns.
        /// </summary>
        public ConfigLoadedFunctionDelegate ConfigLoadedFunction;

        public delegate bool IsLicenseActiveDelegate();
        /// <summary>
        /// Copied into each MySocketThread when StartListening accepts its connection.
        /// </summary>
        public IsLicenseActiveDelegate IsLicenseActiveFunction;

        /// <summary>
        /// Backing delegates for the four public events; the add and remove accessors combine into
        /// them, and the On... methods invoke them only when at least one handler is attached.
        /// </summary>
        private RssEventHandler watchdogIntervalChanged;
        private RssEventHandler networkConfigChanged;
        private RssEventHandler timeConfigChanged;
        private RssEventHandler licenseKeyChanged;

        #region ListenerDeclarations

        /// <summary>
        /// Client whose upload started the current schema load: OnSchemaLoaded keeps it open while
        /// closing all others, and SendLoadAnswer replies to it and then clears this field.
        /// </summary>
        public MySocketThread SchemaLoadClient;
        private bool blockVisualizationData;
        private bool isTrace;
        private Socket listenerSocket;
        /// <summary>
        /// Holds each accepted MySocketThread until ClosedClient removes it; the loops in Stop,
        /// OnSchemaLoaded and StopNetClients do not advance past a closed client, so they end only
        /// if Close takes that client out of this list.
        /// </summary>
        private ArrayList clients = new ArrayList();
        private byte[] allRessourcesResponse = new byte[0];
        private bool isRunning;
        private bool aborted;

        /// <summary>
        /// Bound on all IPv4 addresses by ListenAtPort; a change takes effect the next time the
        /// listener is bound.
        /// </summary>
        public int ServerPort = 50000;

        /// <summary>
        /// Given to every accepted client; SetSchemaSendVisuOn, SetSchemaSendMsgOn and the check
        /// methods read and write its flags directly, so it must not be null when they run.
        /// </summary>
        public SchemaMfc Schema;

        private INetworkManager networkManager;

        #endregion

        #region Events

        public event RssEventHandler WatchdogIntervalChanged
        {
            add { watchdogIntervalChanged += value; }
            remove { watchdogIntervalChanged -= value; }
        }


        public event RssEventHandler NetworkConfigChanged
        {
            add { networkConfigChanged += value; }
            remove { networkConfigChanged -= value; }
        }

        public event RssEventHandler TimeConfigChanged
        {
            add { timeConfigChanged += value; }
            remove { timeConfigChanged -= value; }
        }

        public event RssEventHandler LicenseKeyChanged
        {
            add { licenseKeyChanged += value; }
            remove { licenseKeyChanged -= value; }
        }




        #endregion //Events

        #region Properties

        public bool BlockVisualizationData
        {
            get { return blockVisualizationData; }
            set { blockVisualizationData = value; }
        }

        public bool Trace
        {
            get { return isTrace; }
            // Besides storing the value, copies it to each client already in the list.
            set
            {
                isTrace = value;

                for (int i = 0; i < clients.Count; i++)
                {
                    MySocketThread client = (MySocketThread)clients[i];
                    if (client != null)
                    {
                        client.Trace = isTrace;
                    }
                }


            }
        }

        public bool IsRunning
        {
            get { return isRunning; }
        }

        public bool Aborted
        {
            get { return aborted; }
            set { aborted = value; }
        }

        public INetworkManager NetworkManager
        {
            get { return networkManager; }
        }

        #endregion



        /// <summary>
        /// Only stores the network manager; Schema and the delegates are assigned afterwards, and
        /// Start opens the port.
        /// </summary>
        public CommServerMFTCP(INetworkManager networkManager)
        {
            this.networkManager = networkManager;
        }


        /// <summary>
        /// Runs the accept loop of StartListening on the calling thread and returns only when that
        /// loop ends.
        /// </summary>
        public virtual void Start()
        {
            isRunning = true;
            StartListening();
        }

        private void StartListening()
        {
            // Releases any socket left from an earlier run before binding again, so the new Bind
            // does not clash with it on the same port.
            CloseListener();

            // Returns only after a successful bind, because ListenAtPort retries without limit.
            ListenAtPort();
            
            while (isRunning)
            {
                try
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(Schema, "SMS waiting for connection");
                    }
                    else
                    {
                        LogMfc.Debug(DateTime.Now.ToString() + "SMS waiting....");
                    }

                    // Each connection gets its own MySocketThread and thread running AcceptData;
                    // it is added to clients before its thread starts, so it is already listed
                    // when its own work begins.
                    MySocketThread myst = new MySocketThread();
                    myst.IsLicenseActiveFunction = IsLicenseActiveFunction;
                    // Blocks until a client connects; closing the listener, as Stop does, makes
                    // this throw and leads into the general catch below.
                    myst.MySocket = listenerSocket.Accept();
                    myst.Schema = Schema;
                    myst.MyServer = this;
                    myst.MyThread = new Thread(myst.AcceptData);
                    clients.Add(myst);
                    myst.MyThread.Start();
                }
                catch (ThreadInterruptedException)
                {
                    LogMfc.Debug("SMS interrupted");
                    isRunning = false;
                }
                catch (Exception e)
                {
                    // Any other failure drops the listener and waits 3 seconds before binding
                    // again, so a lasting error does not spin the loop.
                    MsgMfc.SendExceptionMessage(Schema, "SMS Error while waiting for request", e);
                    CloseListener();
                    Thread.Sleep(3000);
                    // Stop also ends Accept with an exception; the port is bound again only while
                    // the server is still meant to run.
                    if (isRunning)
                    {
                        ListenAtPort();
                    }
                }
            }


            if (Trace)
            {
                MsgMfc.SendTraceMessage(Schema, "SMS waiting ended");
            }
            else
            {
                LogMfc.Debug(DateTime.Now.ToString() + "SMS ended");
            }
        }

        /// <summary>
        /// Returns false when no handler is set, otherwise whatever FirmwareLoadedFunction returns.
        /// </summary>
        public bool OnFirmwareLoaded(byte[] _responseValue)
        {
            if (this.FirmwareLoadedFunction != null)
            {
                return FirmwareLoadedFunction(_responseValue);
            }
            return false;
        }

        /// <summary>
        /// Closes every client except SchemaLoadClient before passing the bytes on; with no handler
        /// set, nothing is closed and false is returned.
        /// </summary>
        public bool OnSchemaLoaded(byte[] _responseValue)
        {
            if (this.SchemaLoadedFunction != null)
            {
                //kill the other clients - because schema has changed
                int i = 0;
                // Example, if each Close removes its client: with clients [A, B, C] and B as
                // SchemaLoadClient, A is closed and drops out, B is kept and i becomes 1, C is
                // then at index 1 and is closed, leaving [B].
                while (i < clients.Count && clients.Count > 0)
                {
                    MySocketThread client = (MySocketThread)clients[i];
                    if (client == this.SchemaLoadClient)
                    {
                        LogMfc.Debug("OnSchemaLoaded: not closing client " + client.MyId + " because  this is the newly connected client");
                        i++;// only inrement if we do not remove, on remove the inrement is done automatically
                        continue;
                    }
                    else
                    {
                        LogMfc.Debug("OnSchemaLoaded: closing client " + client.MyId + " because schema has changed");
                        client.Close();
                    }
                }
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(Schema, "OnSchemaLoaded: serializing and saving our current schema");
                }
                return SchemaLoadedFunction(_responseValue);
            }
            return false;
        }

        /// <summary>
        /// Raises WatchdogIntervalChanged with the new interval as the handler argument; with no
        /// subscribers nothing happens.
        /// </summary>
        public void OnWatchdogIntervalChanged(int interval)
        {
            if (this.watchdogIntervalChanged != null)
                this.watchdogIntervalChanged(interval);
        }

        public void OnNetworkConfigChanged(NetworkConfiguration config)
        {
            if (this.networkConfigChanged != null)
                this.networkConfigChanged(config);
        }

        /// <summary>
        /// Passes null as the argument, so handlers learn only that the key changed, not its value.
        /// </summary>
        public void OnLicenseKeyChanged()
        {
            if (this.licenseKeyChanged != null)
                this.licenseKeyChanged(null);
        }

        public void OnTimeChanged(DateTime config)
        {
            if (this.timeConfigChanged != null)
                this.timeConfigChanged(config);
        }

        /// <summary>
        /// Creates, binds and starts a fresh IPv4 TCP socket with a backlog of 10 pending
        /// connections; on any failure it reports the error and retries every 10 seconds, so it can
        /// block indefinitely, for example while another process holds ServerPort.
        /// </summary>
        private void ListenAtPort()
        {
            bool bound = false;
            while (!bound)
            {
                try
                {
                    listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    listenerSocket.Bind(new IPEndPoint(IPAddress.Any, ServerPort));
                    listenerSocket.Listen(10);
                    bound = true;
                    if (Trace)
                    {
                        LogMfc.Debug("listening");
                    }
                }
                catch (SocketException ex)
                {
                    MsgMfc.SendTraceMessage(Schema, "BindingException: " + ex.ErrorCode.ToString());
                    Thread.Sleep(10000);
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(Schema, "SMS Error while starting listener", ex);
                    Thread.Sleep(10000);
                }
            }
        }





        /// <summary>
        /// Sets the field to null even when Close throws, so a second call does nothing and
        /// ListenAtPort always starts from a new socket.
        /// </summary>
        private void CloseListener()
        {
            if (listenerSocket != null)
            {
                try
                {
                    listenerSocket.Close();
                    if (Trace)
                    {
                        LogMfc.Debug(DateTime.Now.ToString() + "listener socket closed");
                    }
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(Schema, "SMS Exception while closing listener", ex);
                }
                finally
                {
                    listenerSocket = null;
                }

            }

        }


        /// <summary>
        /// Removes the client and, if it had subscribed to visualization or messages, rechecks
        /// whether any remaining client still has; exceptions are reported, not passed to the
        /// caller.
        /// </summary>
        public void ClosedClient(MySocketThread myth)
        {


            try
            {
                clients.Remove(myth);
                if(myth.IsVisualizing)
                {
                    checkVisualization();
                }

                if (myth.IsMessageing)
                {
                    checkMessageing();
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(Schema, "SMSExc3", ex);
            }

        }

        /// <summary>
        /// Subscribes a client to visualization data; the block is skipped only when the client is
        /// already visualizing and the schema flag is already on, so a repeated request does not
        /// mark it as a first request again.
        /// </summary>
        public void SetSchemaSendVisuOn(MySocketThread myst)
        {
            if (!myst.IsVisualizing || !Schema.SendVisual2Offline)
            {
                myst.IsVisualizing = true;
                myst.IsFirstVisualizationRequest = true;
                Schema.SendVisual2Offline = true;
            }
        }

        /// <summary>
        /// Turns SendVisual2Offline off only when no client left in the list is visualizing; with
        /// two visualizing clients, removing one leaves the flag on and removing the second clears
        /// it.
        /// </summary>
        private void checkVisualization()
        {

            if (!Schema.SendVisual2Offline)
                return;



            for (int i = 0; i < clients.Count; i++)
            {
                if (((MySocketThread)clients[i]).IsVisualizing)
                {
                    return;
                }
            }

            //immer noch hier
            Schema.SendVisual2Offline = false;

        }

        /// <summary>
        /// Works like SetSchemaSendVisuOn for port messages, without a first-request marker.
        /// </summary>
        public void SetSchemaSendMsgOn(MySocketThread myst)
        {
            if (!myst.IsMessageing || !Schema.SendPortMessage2Offline)
            {
                myst.IsMessageing = true;
                Schema.SendPortMessage2Offline = true;

            }
        }

        /// <summary>
        /// Clears SendPortMessage2Offline once no listed client is still messaging.
        /// </summary>
        private void checkMessageing()
        {
            if (!Schema.SendPortMessage2Offline)
                return;

            for (int i = 0; i < clients.Count; i++)
            {
                if (((MySocketThread)clients[i]).IsMessageing)
                {
                    return;
                }
            }

            //bis hier
            Schema.SendPortMessage2Offline = false;

        }



        /// <summary>
        /// isRunning is cleared before the listener is closed, so the accept loop does not bind
        /// again; the from argument only names the caller in the trace message.
        /// </summary>
        public void Stop(string from = "?")
        {
            MsgMfc.SendTraceMessage(Schema, "SMS stopping " + from);
            isRunning = false;
            CloseListener();
            while (clients.Count > 0)
            {
                ((MySocketThread)clients[0]).Close();
            }
            if (Trace)
            {
                MsgMfc.SendTraceMessage(Schema, "SMS received stop request");
            }
        }

        /// <summary>
        /// Returns false when no handler is set; the stream is created only when there is one.
        /// </summary>
        public bool OnConfigLoaded(byte[] _responseValue)
        {
            if (this.ConfigLoadedFunction != null)
            {
                using (MemoryStream memStream = new MemoryStream(_responseValue))
                {
                    return ConfigLoadedFunction(memStream);
                }
            }

            return false;

        }

        /// <summary>
        /// Replies once to the client that started the schema load and then forgets it, so later
        /// calls do nothing until SchemaLoadClient is set again.
        /// </summary>
        public void SendLoadAnswer(bool success)
        {
            if (SchemaLoadClient != null)
            {
                SchemaLoadClient.SendLoadAnswer(success);
                SchemaLoadClient = null;
            }
        }

        /// <summary>
        /// Stop all netclients... as reaction on schema changed from this process
        /// </summary>
        public void StopNetClients()
        {
            int i = 0;

            // Only clients with IsNetClient are closed; i advances past the others, and a closed
            // client is expected to leave the list so that the next one moves to index i.
            while (i < clients.Count && clients.Count > 0)
            {
                MySocketThread client = (MySocketThread)clients[i];

                if (client.IsNetClient)
                {
                    client.Close();// việc i sẽ xảy ra vì mang máykhách bị xóa
                }
                else
                {
                    i++;    //vi xac khach van o day 
                }


            }
            if (Trace)
            {
                MsgMfc.SendTraceMessage(Schema, "SMS stopped NetClients");
            }


        }


        /// <summary>
        /// Copies one batch of data items into the DeltaPack of every visualizing client except
        /// currentThread, so the batch is not sent back to the client passed as currentThread.
        /// </summary>
        public void Append2DataPacks(ArrayList ml, MySocketThread currentThread, long startTicks, string controlsystemID)
        {
            for (int i = 0; i < clients.Count; i++)
            {

                MySocketThread curMyst = (MySocketThread)clients[i];

                if (curMyst.IsVisualizing && curMyst != currentThread)
                {

                    try
                    {

                        // The pack is created lazily from the first item's FBGuid, so an empty ml
                        // with no existing pack throws here; the catch logs it and goes on with
                        // the next client.
                        if (curMyst.DeltaPack == null)
                        {
                            curMyst.DeltaPack = new DataPack(true, 20, controlsystemID, ((DataItem)ml[0]).FBGuid);
                        }

                        for (int j = 0; j < ml.Count; j++)
                        {
                            DataItem curItem = (DataItem)ml[j];
                            // Each client gets its own new DataItem, so no two packs hold the same
                            // item instance; the time comes from GetTimeTicks relative to
                            // startTicks.
                            curMyst.DeltaPack.Enqueue(new DataItem(curItem.Property, curItem.Value, curItem.FBGuid, curItem.FBAddress, curItem.ConnectorID, curItem.ConnectionID, curItem.Modus), curItem.GetTimeTicks(startTicks), false);

                        }

                        if (Trace)
                        {
                            LogMfc.Debug("Append: appended " + ml.Count.ToString() + " items to client with id " + curMyst.MyId + " count is " + curMyst.DeltaPack.Count.ToString());
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failure for one client is only logged, and the loop continues with the
                        // remaining clients.
                        LogMfc.Debug("Exc Append: appended " + ml.Count.ToString() + " items to client with id " + curMyst.MyId + "Exc:" + exc.Message + "\r" + exc.StackTrace);
                    }

                }
            }
        }







        /// <summary>
        /// Works like Append2DataPacks for message items: messaging clients other than
        /// currentThread get copies in their MessagePack, created lazily from the first item's
        /// FBGuid, with no time passed.
        /// </summary>
        public void Append2MessagePacks(ArrayList ml, MySocketThread currentThread, string controlsystemID)
        {
            for (int i = 0; i < clients.Count; i++)
            {

                MySocketThread curMyst = (MySocketThread)clients[i];

                if (curMyst.IsMessageing && curMyst != currentThread)
                {

                    try
                    {

                        if (curMyst.MessagePack == null)
                        {
                            curMyst.MessagePack = new MessagePack(((MessageItem)ml[0]).FBGuid, controlsystemID);
                        }

                        for (int j = 0; j < ml.Count; j++)
                        {
                            MessageItem curItem = (MessageItem)ml[j];
                            curMyst.MessagePack.Enqueue(new MessageItem(curItem.ResultType, curItem.FBGuid, curItem.FBAddress, curItem.ConnectorID, curItem.ConnectionID, curItem.MessageID, curItem.MessageText, curItem.StackTrace));

                        }

                        if (Trace)
                        {
                            LogMfc.Debug("Append: appended " + ml.Count.ToString() + " items to client with id " + curMyst.MyId + " count is " + curMyst.MessagePack.Count.ToString());
                        }
                    }
                    catch (Exception exc)
                    {
                        LogMfc.Debug("Exc Append: appended " + ml.Count.ToString() + " items to client with id " + curMyst.MyId + "Exc:" + exc.Message + "\r" + exc.StackTrace);
                    }

                }
            }

        }

    }
}
