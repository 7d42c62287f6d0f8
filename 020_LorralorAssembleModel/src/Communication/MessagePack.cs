/*
 * Collects MessageItem entries in a queue built from result chains, exceptions and port messages,
 * and sends them to a data client with a begin, commit or rollback cycle. Every enqueue path locks
 * the instance with MonitorExt.Enter and Monitor.Exit and appends at _iTail. It raises
 * MessageItemsEnqued only after the lock is released. Items beyond MessageItemsLimit are dropped
 * and counted in MessageItemsDropped until the next commit. Serialize writes a version byte, the
 * pack properties and then the items from _iPeek to _iTail, and DeSerialize reads them back in the
 * same order, checking the stored counts before it allocates the array.
 */
namespace Lorralor.Assemble.Model.Communication
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Serializer;

    [Serializable]
    public class MessagePack : BasePack, ISerializeMfc, IDisposable
    {
        /// <summary>
        /// Incremented once per item dropped by KeepMessageItemsBellowLimits and reset to zero by
        /// SerializeCommit, so each send reports only the drops since the last successful commit.
        /// </summary>
        public uint MessageItemsDropped;
        /// <summary>
        /// Filter mask: an entry from a ResultInfo is stored only when all of its ResultType bits
        /// are in this mask, and the PORTMESSAGE bit gates port-message enqueueing. TRACE is not in
        /// the default, so trace results are only logged. Only the low eight bits are serialized.
        /// </summary>
        public ResultTypes MessageItemTypes = (((((ResultTypes.NONE | ResultTypes.INFO) | ResultTypes.WARNING) | ResultTypes.ERROR) | ResultTypes.ALARM) | ResultTypes.PORTMESSAGE);
        /// <summary>
        /// The trim loop uses a strict greater-than test, so with 100 up to 100 items stay; at 101
        /// the first is dropped.
        /// </summary>
        public uint MessageItemsLimit = 100;
        /// <summary>
        /// Holds the version byte read by DeSerialize and is exposed through Version;
        /// _versionNumber is what Serialize writes.
        /// </summary>
        private byte _loadedVersion;

        // Fields
        private byte _versionNumber = 2;
        /// <summary>
        /// When true, every enqueued item is also written to the debug log, not just TRACE items.
        /// </summary>
        public bool Trace;
        /// <summary>
        /// When false and FBGuids has entries, exception-derived items take FBGuids[0] instead of
        /// the passed guid.
        /// </summary>
        public bool AllowMultiGuid;

        // Events
        public event RssEventHandler MessageItemsEnqued;

        // Methods
        public MessagePack()
        {
            // The array is created with element type MessageItem so that the casts to MessageItem
            // throughout this class hold.
            base.ItemArray = new MessageItem[_iFreeSizeLimit];
        }

        public MessagePack(string pFbGuid, string controlSystemId)
            : base(pFbGuid, controlSystemId)
        {
            base.ItemArray = new MessageItem[_iFreeSizeLimit];
        }

        /// <summary>
        /// Catches and logs handler exceptions so a failing subscriber cannot break the enqueue
        /// call that raised the event.
        /// </summary>
        protected void OnMessageItemsEnqued()
        {
            if (MessageItemsEnqued != null)
            {
                try
                {
                    MessageItemsEnqued(this);
                }
                catch (Exception exception)
                {
                    LogMfc.Debug("MessagePack.OnMessageItemsEnqued: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Lets the base pack create MessageItem arrays whenever it builds a new item array.
        /// </summary>
        protected override BaseItem[] CreateItemArray(int iSize)
        {
            return new MessageItem[iSize];
        }

        public MessageItem Peek()
        {
            return (MessageItem)base.Peek();
        }

        public MessageItem Peek(int i)
        {
            return (MessageItem)base.Peek(i);
        }

        /// <summary>
        /// Wraps DequeueIntern(true) in the instance lock. The Peek overloads above only cast the
        /// base result and take no lock.
        /// </summary>
        public MessageItem Dequeue()
        {
            MonitorExt.Enter(this);
            try
            {
                return (MessageItem)base.DequeueIntern(true);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Returns null without storing anything when PORTMESSAGE is filtered out. Connector 0xff
        /// and connection 0xffff mark those ids as absent, so GetMessageEnd prints only guid and
        /// address. This path does no limit trimming, and the event fires from the finally block
        /// even if the append throws.
        /// </summary>
        public virtual MessageItem Enqueue(SystemMessageId messageId, string fbGuid, ushort fbAddress, string[] messageText)
        {
            if ((MessageItemTypes & ResultTypes.PORTMESSAGE) != ResultTypes.PORTMESSAGE)
            {
                return null;
            }
            MonitorExt.Enter(this);
            try
            {
                MessageItem y = new MessageItem(ResultTypes.PORTMESSAGE, fbGuid, fbAddress, 0xff, 0xffff, messageId, messageText, null);
                this.EnqueueInternal(y);
                return y;
            }
            finally
            {
                Monitor.Exit(this);
                this.OnMessageItemsEnqued();
            }
        }

        /// <summary>
        /// Stores the result, its SubInfo chain and any exception chain, and returns only the items
        /// this call added. The event is raised only when at least one item was added. Any
        /// exception is logged and null is returned.
        /// </summary>
        public virtual MessageItem[] Enqueue(ResultInfo ri, ushort fbAddress, byte bConId, string fbGuid, ushort connectionID)
        {
            MonitorExt.Enter(this);
            bool flag = false;
            try
            {
                // The count before the append; CreateNewMessageArray takes the difference to know
                // how many items are new.
                int num = _iCount;
                this.EnqueueInternal(ri, fbAddress, bConId, fbGuid, connectionID);
                MessageItem[] x = this.CreateNewMessageArray(num);
                flag = (x != null) && (x.Length != 0);
                return x;
            }
            catch (Exception exception)
            {
                LogMfc.Debug("MessagePack.Enqueue: " + exception.Message);
                return null;
            }
            finally
            {
                Monitor.Exit(this);
                if (flag)
                {
                    this.OnMessageItemsEnqued();
                }
            }
        }

        /// <summary>
        /// Trims before appending, so this path can leave the queue one item above
        /// MessageItemsLimit until the next trim. The event is raised outside the finally block, so
        /// it is skipped when the append throws.
        /// </summary>
        public void Enqueue(MessageItem value)
        {
            MonitorExt.Enter(this);
            try
            {
                if (_iCount > 0)
                {
                    KeepMessageItemsBellowLimits(1);
                }
                this.EnqueueInternal(value);
            }
            finally
            {
                Monitor.Exit(this);
            }
            this.OnMessageItemsEnqued();
        }

        /// <summary>
        /// Removes items through DequeueIntern(false) and disposes each one until _iCount is no
        /// longer above MessageItemsLimit.
        /// </summary>
        private void KeepMessageItemsBellowLimits(int val)
        {
            while (_iCount > MessageItemsLimit)
            {
                ((MessageItem)base.DequeueIntern(false)).Dispose();
                this.MessageItemsDropped += 1;
            }
        }

        /// <summary>
        /// Copies the newest entries, taking them as the contiguous slots just before _iTail. For
        /// example, iOldCount 3, _iCount 5 and _iTail 7 copy slots 5 and 6. It then trims the queue
        /// to the limit. Returns null when nothing was added or when copying fails.
        /// </summary>
        protected MessageItem[] CreateNewMessageArray(int iOldCount)
        {
            MessageItem[] y = null;
            try
            {
                int num3;
                int length = _iCount - iOldCount;
                if (length > 0)
                {
                    y = new MessageItem[length];
                    int num2 = _iTail - length;
                    int num4 = y.Length;
                    for (num3 = 0; num3 < num4; num3++)
                    {
                        y[num3] = (MessageItem)base.ItemArray[num2];
                        num2++;
                    }
                    KeepMessageItemsBellowLimits(0);
                }
            }
            catch (Exception exception)
            {
                LogMfc.Debug("MessagePack.CreateNewMessageArray: " + exception.Message);
            }
            return y;
        }

        /// <summary>
        /// Reallocates as a MessageItem array after the base clear so later casts keep working.
        /// </summary>
        public void Clear()
        {
            base.Clear();
            base.ItemArray = new MessageItem[_iFreeSizeLimit];
        }

        /// <summary>
        /// A null result or the shared ResultInfo.OK instance (compared by reference) ends the
        /// walk, and its SubInfo is not followed. For anything else, its own item is stored or
        /// logged first, then recursion continues into SubInfo whether or not this level passed the
        /// filter.
        /// </summary>
        protected virtual void EnqueueInternal(ResultInfo ri, ushort fbAddress, byte bConId, string fbGuid, ushort connectionID)
        {
            if (ri != null)
            {
                if ((object)ri != (object)ResultInfo.OK)
                {
                    // True only when every bit of ResultType is also in MessageItemTypes; a
                    // combined type with one excluded bit is rejected.
                    if ((ResultTypes)(ri.ResultType & MessageItemTypes) == ri.ResultType)
                    {
                        if (ri.Exception == null)
                        {
                            this.EnqueueInternal(new MessageItem(ri.ResultType, fbGuid, fbAddress, bConId, connectionID, ri.MessageID, ri.Info, null));
                        }
                        else if (ri.Info.Length != 0)
                        {
                            this.EnqueueInternal(ri.ResultType, ri.Exception, ri.Info[0], fbGuid, fbAddress, bConId, connectionID);
                        }
                        else
                        {
                            this.EnqueueInternal(ri.ResultType, ri.Exception, string.Empty, fbGuid, fbAddress, bConId, connectionID);
                        }
                    }
                    else if (ri.ResultType == ResultTypes.TRACE)
                    {
                        MessageItem value = new MessageItem(ri.ResultType, fbGuid, fbAddress, bConId, connectionID, ri.MessageID, ri.Info, null);
                        LogMfc.Debug(GetDefaultMessage(value));
                    }
                    this.EnqueueInternal(ri.SubInfo, fbAddress, bConId, fbGuid, connectionID);
                }
            }
        }

        /// <summary>
        /// Builds one item per exception level, recursing through InnerException. The text is "info
        /// + space + exc.Message", or exc.Message alone when info is empty. The message id comes
        /// from the result type and the stack trace is attached. Inner levels pass null info, so
        /// they carry only their own message.
        /// </summary>
        protected virtual void EnqueueInternal(ResultTypes type, Exception exc, string info, string fbGuid, ushort fbAddress, byte bConId, ushort connectionID)
        {
            if (!AllowMultiGuid && FBGuids.Length > 0)
            {
                fbGuid = FBGuids[0];
            }
            if (info.IsNullOrEmpty())
            {
                this.EnqueueInternal(new MessageItem(type, fbGuid, fbAddress, bConId, connectionID, ResultInfo.GetMessageIDForResultType(type), new[] { exc.Message }, exc.StackTrace));
            }
            else
            {
                this.EnqueueInternal(new MessageItem(type, fbGuid, fbAddress, bConId, connectionID, ResultInfo.GetMessageIDForResultType(type), new[] { info + " " + exc.Message }, exc.StackTrace));
            }
            if (exc.InnerException != null)
            {
                this.EnqueueInternal(type, exc.InnerException, null, fbGuid, fbAddress, bConId, connectionID);
            }
        }

        /// <summary>
        /// Central append used by every enqueue path: optional logging, then stamping with
        /// DateTime.Now.Ticks. The item is stored at _iTail, count and tail advance, and
        /// SortLastEntry and Resize run last. No limit check happens here.
        /// </summary>
        protected virtual void EnqueueInternal(MessageItem value)
        {
            if (Trace || (value.ResultType == ResultTypes.TRACE))
            {
                LogMfc.Debug(GetDefaultMessage(value));
                if (!value.StackTrace.IsNullOrEmpty())
                {
                    LogMfc.Debug("MessagePack trace" + value.StackTrace);
                }
            }
            SetInternalItemValues(value, DateTime.Now.Ticks);
            base.ItemArray[_iTail] = value;
            _iCount++;
            _iTail++;
            SortLastEntry();
            Resize();
        }

        /// <summary>
        /// Every prefix is 13 characters wide so the log texts line up; unknown types get an empty
        /// prefix.
        /// </summary>
        private string GetSerializePrefix(ResultTypes item)
        {
            switch (item)
            {
                case ResultTypes.INFO:
                    return "Information: ";

                case ResultTypes.WARNING:
                    return "Warning:     ";

                case ResultTypes.ERROR:
                    return "Error:       ";

                case ResultTypes.ALARM:
                    return "Alarm:       ";

                case ResultTypes.TRACE:
                    return "Trace:       ";

                case ResultTypes.PORTMESSAGE:
                    return "Port message:";
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a log line from the type prefix, a template chosen by MessageID with MessageText
        /// as its argument, and the GetMessageEnd suffix.
        /// </summary>
        protected string GetDefaultMessage(MessageItem mi)
        {
            string serializePrefix = GetSerializePrefix(mi.ResultType);
            switch (mi.MessageID)
            {
                case SystemMessageId.None:
                    serializePrefix = serializePrefix + StringMfc.Format("{0}", mi.MessageText);
                    break;

                case SystemMessageId.Trace:
                    serializePrefix = serializePrefix + StringMfc.Format("{0}", mi.MessageText);
                    break;

                case SystemMessageId.ComPortMissing:
                    serializePrefix = serializePrefix + StringMfc.Format("Failed to open the com port {0}", mi.MessageText);
                    break;

                case SystemMessageId.ComPortSlow:
                    serializePrefix = serializePrefix + StringMfc.Format("The com port {0} is too slow for transmission - reduce bit rate", mi.MessageText);
                    break;

                case SystemMessageId.CantConnect:
                    serializePrefix = serializePrefix + StringMfc.Format("Couldn't connect with {0}", mi.MessageText);
                    break;

                case SystemMessageId.RTCOutOfOrder:
                    serializePrefix = serializePrefix + "RTC of Phoenix (buffered in computer) is not working";
                    break;

                case SystemMessageId.DataRepairedByCRC:
                    serializePrefix = serializePrefix + "Data Repaired By CRC";
                    break;

                case SystemMessageId.ComPortConnected:
                    serializePrefix = serializePrefix + StringMfc.Format("The com port {0} is connected", mi.MessageText);
                    break;

                case SystemMessageId.ComPortDisconnected:
                    serializePrefix = serializePrefix + StringMfc.Format("The com port {0} is disconnected since the last bit of data sent left 1 second ago", mi.MessageText);
                    break;

                case SystemMessageId.ComPortCommandError:
                    serializePrefix = serializePrefix + StringMfc.Format("The com port {0} replied syntax command error", mi.MessageText);
                    break;

                case SystemMessageId.ComPortTimeout:
                    serializePrefix = serializePrefix + StringMfc.Format("The com port {0} reached its send timeout", mi.MessageText);
                    break;

                case SystemMessageId.InitializePortError:
                    serializePrefix = serializePrefix + StringMfc.Format("Initialization failed for the port {0}", mi.MessageText);
                    break;

                case SystemMessageId.AddressOutOfRange:
                    serializePrefix = serializePrefix + "Address out of range";
                    break;

                case SystemMessageId.InvalidPortType:
                    serializePrefix = serializePrefix + StringMfc.Format("Invalid port type for the {0} function of the component, check config", mi.MessageText);
                    break;

                case SystemMessageId.ValueOutOfRange:
                    serializePrefix = serializePrefix + StringMfc.Format("Set value out of range on port {0}", mi.MessageText);
                    break;

                case SystemMessageId.InputNotConnected:
                    serializePrefix = serializePrefix + StringMfc.Format("Input port {0} could not be locked, check schema", mi.MessageText);
                    break;

                case SystemMessageId.OutputNotConnected:
                    serializePrefix = serializePrefix + StringMfc.Format("Output port {0} could not be locked, check schema", mi.MessageText);
                    break;

                case SystemMessageId.ComPortCommandRetries:
                    serializePrefix = serializePrefix + StringMfc.Format("{0} suspicious retries", mi.MessageText);
                    break;

                case SystemMessageId.SensorNotConnected:
                    serializePrefix = serializePrefix + StringMfc.Format("The {0} sensor doesn't seem to be connected", mi.MessageText);
                    break;

                case SystemMessageId.SendDataOfType:
                    serializePrefix = serializePrefix + StringMfc.Format("SendData, type {0}", mi.MessageText);
                    break;

                case SystemMessageId.SaveDataOfType:
                    serializePrefix = serializePrefix + StringMfc.Format("SaveToFile {0}", mi.MessageText);
                    break;

                case SystemMessageId.LoadDataOfType:
                    serializePrefix = serializePrefix + StringMfc.Format("LoadFromFile {0}", mi.MessageText);
                    break;

                case SystemMessageId.InitializePort:
                    serializePrefix = serializePrefix + StringMfc.Format("InitializePort {0}", mi.MessageText);
                    break;

                case SystemMessageId.RecursiveOperation:
                    serializePrefix = serializePrefix + StringMfc.Format("Recursive operation not supported for port {0}", mi.MessageText);
                    break;

                case SystemMessageId.ComPortByteSkipped:
                    serializePrefix = serializePrefix + StringMfc.Format("One byte skipped while reading the com port {0}", mi.MessageText);
                    break;

                case SystemMessageId.CurrentPortValue:
                    serializePrefix = serializePrefix + StringMfc.Format("Current value of the port {0}", mi.MessageText);
                    break;

                case SystemMessageId.UnInitializePort:
                    serializePrefix = serializePrefix + StringMfc.Format("UnInitializing port {0}", mi.MessageText);
                    break;

                case SystemMessageId.ResetOutput:
                    serializePrefix = serializePrefix + StringMfc.Format("Resetting output {0}", mi.MessageText);
                    break;

                case SystemMessageId.DividedZero:
                    serializePrefix = serializePrefix + StringMfc.Format("Divided by zero in the formula of {0}", mi.MessageText);
                    break;

                case SystemMessageId.Started:
                    serializePrefix = serializePrefix + StringMfc.Format("Started the {0}", mi.MessageText);
                    break;

                case SystemMessageId.Changed:
                    serializePrefix = serializePrefix + StringMfc.Format("Changed the {0}", mi.MessageText);
                    break;

                case SystemMessageId.Stopped:
                    serializePrefix = serializePrefix + StringMfc.Format("Stopped the {0}", mi.MessageText);
                    break;

                case SystemMessageId.Connected:
                    serializePrefix = serializePrefix + StringMfc.Format("Connected the {0}", mi.MessageText);
                    break;

                case SystemMessageId.Disconnected:
                    serializePrefix = serializePrefix + StringMfc.Format("Disconnected the {0}", mi.MessageText);
                    break;

                case SystemMessageId.ControlSystemNotConnected:
                    serializePrefix = serializePrefix + StringMfc.Format("{0} not connected", mi.MessageText);
                    break;

                case SystemMessageId.ControlSystemConnected:
                    serializePrefix = serializePrefix + StringMfc.Format("{0} connected", mi.MessageText);
                    break;

                case SystemMessageId.LoadDataOfTypeFailed:
                    serializePrefix = serializePrefix + StringMfc.Format("LoadFromFile {0} failed", mi.MessageText);
                    break;

                case SystemMessageId.SendDataOfTypeFailed:
                    serializePrefix = serializePrefix + StringMfc.Format("SendData, type {0} failed", mi.MessageText);
                    break;

                case SystemMessageId.SaveDataOfTypeFailed:
                    serializePrefix = serializePrefix + StringMfc.Format("SaveToFile {0} failed", mi.MessageText);
                    break;

                case SystemMessageId.LoadConfigPackError:
                    serializePrefix = serializePrefix + StringMfc.Format("LoadConfigPack {0} failed", mi.MessageText);
                    break;

                case SystemMessageId.CommandQueueCommandError:
                    serializePrefix = serializePrefix + StringMfc.Format("CommandQueueCommand {0} failed", mi.MessageText);
                    break;

                case SystemMessageId.LogicProcessorStartWorkerError:
                    serializePrefix = serializePrefix + StringMfc.Format("LogicProcessor StartWorker {0} failed", mi.MessageText);
                    break;

                case SystemMessageId.SchemaStartError:
                    serializePrefix = serializePrefix + StringMfc.Format("Schema start error {0}.", mi.MessageText);
                    break;

                case SystemMessageId.SchemaStopError:
                    serializePrefix = serializePrefix + StringMfc.Format("Schema stop error {0}.", mi.MessageText);
                    break;

                case SystemMessageId.PollingError:
                    serializePrefix = serializePrefix + StringMfc.Format("Polling {0} port not family, check schema", mi.MessageText);
                    break;

                case SystemMessageId.PortGetValueFailed:
                    serializePrefix = serializePrefix + StringMfc.Format("Port {0} GetValue error", mi.MessageText);
                    break;

                case SystemMessageId.PortSetValueFailed:
                    serializePrefix = serializePrefix + StringMfc.Format("Port {0} SetValue error", mi.MessageText);
                    break;

                case SystemMessageId.PortComputeValueFailed:
                    serializePrefix = serializePrefix + StringMfc.Format("Port {0} ComputeValue error", mi.MessageText);
                    break;

                case SystemMessageId.LoadError:
                    serializePrefix = serializePrefix + StringMfc.Format("Error deserializing file {0}", mi.MessageText);
                    break;

                case SystemMessageId.OutOfMemory:
                    serializePrefix = serializePrefix + StringMfc.Format("Insufficient memory {0}", mi.MessageText);
                    break;

                case SystemMessageId.UnkownError:
                    serializePrefix = serializePrefix + StringMfc.Format("Unkown error {0}", mi.MessageText);
                    break;

                case SystemMessageId.ObjectInactive:
                    serializePrefix = serializePrefix + StringMfc.Format("Object inactive {0}", mi.MessageText);
                    break;

                case SystemMessageId.SchemaStopping:
                    serializePrefix = serializePrefix + StringMfc.Format("Stopping all schemas {0}", mi.MessageText);
                    break;

                case SystemMessageId.SchemaRestarting:
                    serializePrefix = serializePrefix + StringMfc.Format("Restarting schema {0}", mi.MessageText);
                    break;

                case SystemMessageId.InvalidVersionReceived:
                    serializePrefix = serializePrefix + StringMfc.Format("Invalid reception version {0}", mi.MessageText);
                    break;

                case SystemMessageId.NoVersionReceived:
                    serializePrefix = serializePrefix + StringMfc.Format("No version received {0}", mi.MessageText);
                    break;

                case SystemMessageId.ClientCantConnect:
                    serializePrefix = serializePrefix + StringMfc.Format("Client failed connecting {0}", mi.MessageText);
                    break;

                case SystemMessageId.ConnectSkipped:
                    serializePrefix = serializePrefix + StringMfc.Format("Connect skipped {0}", mi.MessageText);
                    break;

                case SystemMessageId.ReceiveDataFailed:
                    serializePrefix = serializePrefix + StringMfc.Format("Receive data failed {0}", mi.MessageText);
                    break;

                case SystemMessageId.SchemaStarted:
                    serializePrefix = serializePrefix + StringMfc.Format("Started schema {0}.", mi.MessageText);
                    break;

                case SystemMessageId.PortMessageOnValue:
                    serializePrefix = serializePrefix + StringMfc.Format("On: {0}", mi.MessageText);
                    break;

                case SystemMessageId.PortMessageOffValue:
                    serializePrefix = serializePrefix + StringMfc.Format("Off: {0}", mi.MessageText);
                    break;

                case SystemMessageId.PortMessageRaisedValue:
                    serializePrefix = serializePrefix + StringMfc.Format("Raised: {0}", mi.MessageText);
                    break;

                default:
                    // Replaces the type prefix entirely, yet the location suffix is still appended
                    // below.
                    serializePrefix = "Serialization: reached unknown system message id " + ((int)mi.MessageID).ToString() + " while reading the messages";
                    break;
            }
            serializePrefix = serializePrefix + GetMessageEnd(mi);
            return serializePrefix;
        }

        /// <summary>
        /// Each part is added only when the one before it is present: address needs a guid,
        /// connector needs an address other than 0xffff, and connection needs a connector other
        /// than 0xff. For example, guid G, address 5 and connector 0xff give "  GUID: G, 5  ". An
        /// empty guid gives an empty string.
        /// </summary>
        protected static string GetMessageEnd(MessageItem mi)
        {
            string str = string.Empty;
            if (!mi.FBGuid.IsNullOrEmpty())
            {
                str = "  GUID: " + mi.FBGuid;
                if (mi.FBAddress != 0xffff)
                {
                    str = str + ", " + mi.FBAddress.ToString();
                    if (mi.ConnectorID != 0xff)
                    {
                        str = str + ", " + mi.ConnectorID.ToString();
                        if (mi.ConnectionID != 0xffff)
                        {
                            str = str + ", " + mi.ConnectionID.ToString();
                        }
                    }
                }
                str = str + "  ";
            }
            return str;
        }

        /// <summary>
        /// Returns false without serializing when the client is not available for message data.
        /// Otherwise the queue is serialized under the lock, but the send happens outside it. On
        /// DataReceivedOk the optional callback runs, then SerializeCommit; any other response
        /// rolls back.
        /// </summary>
        public bool SendToDataClient(SerializeMfc serializer, IProcessDataClient ipdc, string remoteAddress, BeforeCommitFunctionDelegate bcf)
        {
            if (!ipdc.IsAvailable(MessageType.MessageData))
            {
                return false;
            }
            byte[] buffer;
            using (MemoryTributary tributary = new MemoryTributary())
            {
                this.SerializeBegin(serializer, tributary);
                buffer = tributary.ToArray();
            }
            ipdc.ProcessType(MessageType.MessageData, buffer, remoteAddress);
            if (ipdc.ResponseType == MessageType.DataReceivedOk)
            {
                if (bcf != null)
                {
                    bcf(this);
                }
                // Items enqueued after serialization are not flagged WasSerialized, so the commit
                // leaves them for the next send.
                this.SerializeCommit();
                return true;
            }
            this.SerializeRollback();
            return false;
        }

        /// <summary>
        /// Only produces bytes; items stay queued until SerializeCommit.
        /// </summary>
        public byte[] SerializeBegin(SerializeMfc serializer)
        {
            MonitorExt.Enter(this);
            try
            {
                byte[] buffer;
                using (MemoryTributary tributary = new MemoryTributary())
                {
                    this.Serialize(serializer, tributary);
                    buffer = tributary.ToArray();
                }
                return buffer;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void SerializeBegin(SerializeMfc serializer, Stream stream)
        {
            MonitorExt.Enter(this);
            try
            {
                this.Serialize(serializer, stream);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Pops items from the head while they are flagged WasSerialized, disposing each and
        /// clearing its slot. It stops at the first unflagged item. The base commit then runs and
        /// the drop counter restarts at zero.
        /// </summary>
        public void SerializeCommit()
        {
            MonitorExt.Enter(this);
            try
            {
                while ((_iCount > 0) && ((MessageItem)base.ItemArray[_iPeek]).WasSerialized)
                {
                    ((MessageItem)base.ItemArray[_iPeek]).Dispose();
                    base.ItemArray[_iPeek] = null;
                    _iPeek++;
                    _iCount--;
                }
                base.SerializeCommit();
                this.MessageItemsDropped = 0;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public byte Version
        {
            get
            {
                return this._loadedVersion;
            }
        }

        /// <summary>
        /// Layout is the version byte, the pack properties, then each item from _iPeek up to but
        /// not including _iTail. ThreadManager.Wait4Single is called after every item.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeByte(this._versionNumber));
            this.SerializePackProperties(serializer, stream);
            for (int i = _iPeek; i < _iTail; i++)
            {
                ((MessageItem)base.ItemArray[i]).Serialize(serializer, stream);
                ThreadManager.Wait4Single();
            }
        }

        /// <summary>
        /// The write order here must match DeserializePackProperties exactly.
        /// </summary>
        protected void SerializePackProperties(SerializeMfc serializer, Stream stream)
        {
            base.Serialize(serializer, stream);
            stream.Write(serializer.SerializeCount(MessageItemsLimit));
            stream.Write(serializer.SerializeCount(MessageItemsDropped));
            stream.Write(serializer.SerializeByte((byte)MessageItemTypes));
        }

        /// <summary>
        /// Accepts versions 1 and 2 only. The stored counts are validated before allocating, and
        /// the seekable-stream check allows at least one byte per item.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, which casts to 255, so an empty stream ends in
            // NotSupportedException.
            byte num = (byte)stream.ReadByte();
            this._loadedVersion = num;
            if ((num >= 1) && (num <= 2))
            {
                this.DeserializePackProperties(serializer, stream);
                // Requires count and peek non-negative, peek not above tail, tail at most count
                // plus one, and no more items than count.
                if ((_iCount < 0) || (_iPeek < 0) || (_iTail < _iPeek) || ((long)_iTail > (long)_iCount + 1) || ((long)_iTail - _iPeek > _iCount))
                {
                    throw new InvalidDataException("Inconsistent Messagepack item count: " + _iCount.ToString());
                }
                if (stream.CanSeek && ((long)_iTail - _iPeek > stream.Length - stream.Position))
                {
                    throw new InvalidDataException("Messagepack item count exceeds the available data: " + _iCount.ToString());
                }
                // Length count plus one keeps every slot up to _iTail minus one in range. For
                // example, count 3, peek 0 and tail 3 give length 4 and fill slots 0 to 2.
                base.ItemArray = new MessageItem[_iCount + 1];
                for (int i = _iPeek; i < _iTail; i++)
                {
                    base.ItemArray[i] = new MessageItem();
                    serializer.DeSerialize(stream, base.ItemArray[i]);
                    this.GetInternalItemValues(base.ItemArray[i]);
                    ThreadManager.Wait4Single();
                }
            }
            else
            {
                throw new NotSupportedException("Version of Messagepack data not supported: " + num.ToString());
            }
        }

        /// <summary>
        /// Reads in the same order SerializePackProperties writes; the type mask is a single byte.
        /// </summary>
        protected void DeserializePackProperties(SerializeMfc serializer, Stream stream)
        {
            base.DeSerialize(serializer, stream);
            this.MessageItemsLimit = serializer.DeSerializeCount(stream);
            this.MessageItemsDropped = serializer.DeSerializeCount(stream);
            this.MessageItemTypes = (ResultTypes)stream.ReadByte();
        }

        // Nested Types
        public delegate void BeforeCommitFunctionDelegate(MessagePack pack);
        #region IDisposable Member

        /// <summary>
        /// Only detaches event subscribers.
        /// </summary>
        public void Dispose()
        {
            MessageItemsEnqued = null;
        }

        #endregion
    }
}
