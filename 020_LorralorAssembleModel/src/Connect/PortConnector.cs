/*
 * Represents one connector on a port of a function block: it holds a value, a value type and
 * limits per operating mode and pushes value changes into the logic processor and out to history,
 * visualization and flash packs. Each mode has its own PortConnectorValues in modeProps;
 * propDefault (entry 0 once registered or loaded) supplies type and limits, and currentMode
 * supplies the value whenever its mode is active. ChangeValue stores a value, enqueues the
 * connector on Processor.LogicQueue and raises ValueChanged; a calls-per-millisecond check
 * throttles this, with a one-shot timer that retries later. Connection lists are fetched from the
 * function block by Guid, FBAddress and ConID, and their counts are cached in sCon and sinkCon.
 * Periodic Get* methods compare last-sent ticks with LastModifiedTicks to decide what to resend,
 * and Serialize and DeSerialize write and read one header byte followed by version-gated fields in
 * matching order.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Compatibility;
using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Connect
{
	/// <summary>
	/// The IModeObject members (AssignFB, RemoveFB, DoModeChanged) tie the connector to the
	/// function block's mode handling, so switching the mode swaps which PortConnectorValues the
	/// Value property reads and writes.
	/// </summary>
	public class PortConnector : IModeObject, IDisposable, ISerializeMfc
	{

        public bool SetNull;
		private string autoConnectName;
		/// <summary>
		/// Connectors that PropagateVirtual pushes this connector's Value into through their full
		/// ChangeValue path, skipping null entries and those whose port has FreigabeEIC off.
		/// </summary>
		public List<PortConnector> VirtualSourceConnections = new List<PortConnector>();

		//WM3 3->4:
		private bool ignoreEmptyValues;
		private string virtualConnectionGroup;
        /// <summary>
        /// When false, AddSinkConnection returns at once without adding the connection and without
        /// throwing.
        /// </summary>
        public bool SinkConnectionListRequired = true;
        /// <summary>
        /// When false, CanAddSourceConnection accepts only a first connection, and
        /// AddSourceConnection throws InvalidOperationException for any further one;
        /// AllowManySinkConnections does the same for sinks.
        /// </summary>
        public bool AllowManySourceConnections = true;
        public bool AllowManySinkConnections = true;
        private bool isUsedOnVisualization;

        private bool importantForLogic;

        /// <summary>
        /// Read by ResetOnNull(bool) as a threshold; ResetOnNull() sets it back to zero, and it is
        /// not incremented in this class.
        /// </summary>
        internal int numOfNotNull;

        public bool IsImportantForLogic
        {
            get { return importantForLogic; }
            set { importantForLogic = value; }
        }

        /// <summary>
        /// Clears a held value only when b is true, the counter is above 1 and Value currently has
        /// a value; e.g. numOfNotNull 2 with value 5 assigns NullReasons.SetPin through the Value
        /// setter and returns true, while numOfNotNull 1 leaves the value and returns false.
        /// </summary>
        internal bool ResetOnNull(bool b)
        {
            if (b)
            {
                if (numOfNotNull > 1)
                {
                    if (this.Value.HasValue)
                    { 
                        // Goes through the Value setter, so the full ChangeValue path runs: logic
                        // enqueue, ValueChanged and a possible history send.
                        this.Value = NullReasons.SetPin;
                        return true;
                    }
                }
            }
            return false;
        }
        internal void ResetOnNull()
        {
            numOfNotNull = 0;
        }

        /// <summary>
        /// Gets/Sets wether the connector is put first into the logic queue.
        /// </summary>
        public bool SendImmediately;

	    /// <summary>
	    /// Is Connector in queue for LogicProcessor?
	    /// </summary>
	    private bool inLogicQueue;

	    /// <summary>
	    /// Identifies the connector within its port; together with the function block Guid and
	    /// port.FBAddress it keys the connection lists and every DataItem and ConfigItem built
	    /// here.
	    /// </summary>
	    public byte ConID;

	    /// <summary>
        /// Zeigt an, wann der Wert zuletzt geändert wurde.
	    /// </summary>
        public long LastModifiedTicks = DateTime.Now.Ticks;
	    
        /// <summary>
        /// One PortConnectorValues per mode; the function block fills it on registration or
        /// DeSerialize resizes it, and entry 0 then serves as propDefault.
        /// </summary>
        private PortConnectorValuesList modeProps;
	    /// <summary>
	    /// sCon and sinkCon cache connection counts and are updated only by ConSourceListChanged
	    /// and ConSinkListChanged, so they are accurate only when lists change through this class's
	    /// add and remove methods.
	    /// </summary>
	    private int sCon;
	    private int sinkCon;
	    private PortBaseMfc port;
	    private double scale = 1;
	    /// <summary>
	    /// Passed by reference to every connection-list lookup, so the function block's list may
	    /// read or advance it.
	    /// </summary>
	    private int nextId;
	    public bool CanSend2Flash = true;
	    private bool send2Flash;
        private bool externChangeable;
        private bool showExternChangeable;
	    private bool input;
        private bool output;
	    private bool parameter;
	    private RssEventHandler eValueChanged;
	    private RssEventHandler ePinValueChanged;
	    private RssEventHandler eSetLimits;
	    private RssEventHandler eSetValueType;
	    private RssEventHandler eSetSinkConection;
	    private RssEventHandler eRemoveSinkConnection;
	    private PortConnectorValues currentMode;
	    private PortConnectorValues propDefault;
        /// <summary>
        /// 10,000,000 ticks of 100 ns each is one second; the history interval properties multiply
        /// and divide by it to convert between seconds and ticks.
        /// </summary>
        private long dbHistoTicks = 10000000L; //check for history every second
	    /// <summary>
	    /// Set through GetVisualInterval: -1 for uint.MaxValue, 0 for zero, otherwise seconds times
	    /// 10,000,000. Only a positive value makes the visual sends time-based; 0 and -1 both fall
	    /// back to sending on modification.
	    /// </summary>
	    private long visualOfflineTicks;
	    /// <summary>
	    /// Derived by SetHistoryinterval from the two intervals; it starts at -1, so
	    /// GetHistory(long) does nothing until an interval is set.
	    /// </summary>
	    private long sendHistNextTicks = -1;
	    /// <summary>
	    /// Both interval fields use -1 for off (uint.MaxValue), 0 for "send on every change" and a
	    /// positive tick count otherwise; only interval 1 at 0 makes SignalVisualAndHisto send
	    /// immediately.
	    /// </summary>
	    private long historyInterval1Ticks = -1;
	    private long historyInterval2Ticks = -1;
	    /// <summary>
	    /// Header byte codes for Serialize: 1 value only, 2 adds Send2Flash, 3 adds history
	    /// interval 1, 4 adds both, and scaleInxex (5) is added when Scale is not 1. E.g.
	    /// Send2Flash on, interval set and Scale 2 give 4 + 5 = 9, which DeSerialize reduces back
	    /// to 4 with the scale flag set.
	    /// </summary>
	    private byte valueIndex = 1;
	    private byte internalIndex = 2;
	    private byte valueDefaultIndex = 3;
	    private byte internalDefaultIndex = 4;
	    private byte scaleInxex = 5;
        /// <summary>
        /// When true, ChangeValue enqueues logic and raises ValueChanged even if the incoming value
        /// equals the stored one.
        /// </summary>
        public bool SignalUnchangedValues;
		/// <summary>
		/// Counts consecutive ChangeValue signals arriving within 10,000 ticks (1 ms) of the
		/// previous one, and is reset to 0 after any longer gap; OldValidation compares it with the
		/// sink count.
		/// </summary>
		public int CallsPerMillisecond;
	    /// <summary>
	    /// Holds the LastModifiedTicks last put into the flash config pack; GetFlash enqueues again
	    /// only when LastModifiedTicks has moved past it.
	    /// </summary>
	    internal long flash2DeviceLastPort;
	    private long lastSendHistory;
	    private long visual2OnlineLastSend;
	    private long visual2OfflineLastSend;
	    private bool blockConnections;
	    /// <summary>
	    /// One-shot timer created disabled (due -1, period -1); the throttle branch in ChangeValue
	    /// arms it, and each Change call replaces the pending due time, so at most one
	    /// RecallProcessor call is waiting.
	    /// </summary>
	    private Timer t;

	    /// <summary>
	    /// Raised after type changes; handlers receive this connector.
	    /// </summary>
	    public void SignalValueTypeChanged()
	    {
	        if (eSetValueType != null)
	        {
	            eSetValueType(this);
	        }
	    }

	    /// <summary>
	    /// Raised by SetValueTypeOrLimits when only limits changed; a simultaneous type change
	    /// raises ValueTypeChanged instead.
	    /// </summary>
	    public void SignalLimitsChanged()
	    {
	        if (eSetLimits != null)
	        {
	            eSetLimits(this);
	        }
	    }

	    public event RssEventHandler ValueChanged
	    {
	        // Lock-free subscribe: it reads the current delegate, builds the combined one and
	        // stores it with CompareExchange only if the field still holds what was read, retrying
	        // when another thread changed it in between. Every event accessor in this class
	        // follows the same loop, with Delegate.Remove used for unsubscribing.
	        add
	        {
	            RssEventHandler eValueChangedInlocked;
	            RssEventHandler eValueChangedInMtLocked1;
	            do
	            {
	                eValueChangedInMtLocked1 = this.eValueChanged;
	                RssEventHandler eValueChangedInMtLocked2 = (RssEventHandler)System.Delegate.Combine(eValueChangedInMtLocked1, value);
	                eValueChangedInlocked = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eValueChanged, eValueChangedInMtLocked2, eValueChangedInMtLocked1);
	            }
	            while ((object)eValueChangedInlocked != (object)eValueChangedInMtLocked1);
	        }
	        remove
	        {
	            RssEventHandler eValueChangedInlocked1;
	            RssEventHandler eValueChangedInPocoLocked1;
	            do
	            {
	                eValueChangedInPocoLocked1 = this.eValueChanged;
	                RssEventHandler eValueChangedInPocoLocked2 = (RssEventHandler)System.Delegate.Remove(eValueChangedInPocoLocked1, value);
	                eValueChangedInlocked1 = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eValueChanged, eValueChangedInPocoLocked2, eValueChangedInPocoLocked1);
	            }
	            while ((object)eValueChangedInlocked1 != (object)eValueChangedInPocoLocked1);
	        }
	    }

	    public event RssEventHandler PinValueChanged
	    {
	        add
	        {
                RssEventHandler ePinValueChangedInLocked;
                RssEventHandler ePinValueChangedInMtLocked1;
	            do
	            {
                    ePinValueChangedInMtLocked1 = this.ePinValueChanged;
                    RssEventHandler ePinValueChangedInMtLocked2 = (RssEventHandler)System.Delegate.Combine(ePinValueChangedInMtLocked1, value);
                    ePinValueChangedInLocked = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.ePinValueChanged, ePinValueChangedInMtLocked2, ePinValueChangedInMtLocked1);
	            }
                while ((object)ePinValueChangedInLocked != (object)ePinValueChangedInMtLocked1);
	        }
	        remove
	        {
	            RssEventHandler ePinValueChangedInlocked1;
	            RssEventHandler ePinValueChangedInPocoLocked1;
	            do
	            {
                    ePinValueChangedInPocoLocked1 = this.ePinValueChanged;
                    RssEventHandler ePinValueChangedInPocoLocked2 = (RssEventHandler)System.Delegate.Remove(ePinValueChangedInPocoLocked1, value);
                    ePinValueChangedInlocked1 = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.ePinValueChanged, ePinValueChangedInPocoLocked2, ePinValueChangedInPocoLocked1);
	            }
                while ((object)ePinValueChangedInlocked1 != (object)ePinValueChangedInPocoLocked1);
	        }
	    }

	    public event RssEventHandler LimitsChanged
	    {
	        add
	        {
	            RssEventHandler eSetLimitsInlocked;
	            RssEventHandler eSetLimitsInMtLocked1;
	            do
	            {
	                eSetLimitsInMtLocked1 = this.eSetLimits;
	                RssEventHandler eSetLimitsInMtLocked2 = (RssEventHandler)System.Delegate.Combine(eSetLimitsInMtLocked1, value);
	                eSetLimitsInlocked = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eSetLimits, eSetLimitsInMtLocked2, eSetLimitsInMtLocked1);
	            }
	            while ((object)eSetLimitsInlocked != (object)eSetLimitsInMtLocked1);
	        }
	        remove
	        {
	            RssEventHandler eSetLimitsInlocked1;
	            RssEventHandler eSetLimitsInPocoLocked1;
	            do
	            {
	                eSetLimitsInPocoLocked1 = this.eSetLimits;
	                RssEventHandler eSetLimitsInPocoLocked2 = (RssEventHandler)System.Delegate.Remove(eSetLimitsInPocoLocked1, value);
	                eSetLimitsInlocked1 = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eSetLimits, eSetLimitsInPocoLocked2, eSetLimitsInPocoLocked1);
	            }
	            while ((object)eSetLimitsInlocked1 != (object)eSetLimitsInPocoLocked1);
	        }
	    }

	    public event RssEventHandler ValueTypeChanged
	    {
	        add
	        {
	            RssEventHandler eSetValueTypeInlocked;
	            RssEventHandler eSetValueTypeInMtLocked1;
	            do
	            {
	                eSetValueTypeInMtLocked1 = this.eSetValueType;
	                RssEventHandler eSetValueTypeInMtLocked2 = (RssEventHandler)System.Delegate.Combine(eSetValueTypeInMtLocked1, value);
	                eSetValueTypeInlocked = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eSetValueType, eSetValueTypeInMtLocked2, eSetValueTypeInMtLocked1);
	            }
	            while ((object)eSetValueTypeInlocked != (object)eSetValueTypeInMtLocked1);
	        }
	        remove
	        {
	            RssEventHandler eSetValueTypeInlocked1;
	            RssEventHandler eSetValueTypeInPocoLocked1;
	            do
	            {
	                eSetValueTypeInPocoLocked1 = this.eSetValueType;
	                RssEventHandler eSetValueTypeInPocoLocked2 = (RssEventHandler)System.Delegate.Remove(eSetValueTypeInPocoLocked1, value);
	                eSetValueTypeInlocked1 = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eSetValueType, eSetValueTypeInPocoLocked2, eSetValueTypeInPocoLocked1);
	            }
	            while ((object)eSetValueTypeInlocked1 != (object)eSetValueTypeInPocoLocked1);
	        }
	    }

	    public event RssEventHandler SinkConnectionAdded
	    {
	        add
	        {
	            RssEventHandler eSetSinkConectionInlocked;
	            RssEventHandler eSetSinkConectionInMtLocked1;
	            do
	            {
	                eSetSinkConectionInMtLocked1 = this.eSetSinkConection;
	                RssEventHandler eSetSinkConectionInMtLocked2 = (RssEventHandler)System.Delegate.Combine(eSetSinkConectionInMtLocked1, value);
	                eSetSinkConectionInlocked = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eSetSinkConection, eSetSinkConectionInMtLocked2, eSetSinkConectionInMtLocked1);
	            }
	            while ((object)eSetSinkConectionInlocked != (object)eSetSinkConectionInMtLocked1);
	        }
	        remove
	        {
	            RssEventHandler eSetSinkConectionInlocked1;
	            RssEventHandler eSetSinkConectionInPocoLocked1;
	            do
	            {
	                eSetSinkConectionInPocoLocked1 = this.eSetSinkConection;
	                RssEventHandler eSetSinkConectionInPocoLocked2 = (RssEventHandler)System.Delegate.Remove(eSetSinkConectionInPocoLocked1, value);
	                eSetSinkConectionInlocked1 = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eSetSinkConection, eSetSinkConectionInPocoLocked2, eSetSinkConectionInPocoLocked1);
	            }
	            while ((object)eSetSinkConectionInlocked1 != (object)eSetSinkConectionInPocoLocked1);
	        }
	    }

	    public event RssEventHandler SinkConnectionRemoved
	    {
	        add
	        {
	            RssEventHandler eRemoveSinkConnectionInlocked;
	            RssEventHandler eRemoveSinkConnectionInMtLocked1;
	            do
	            {
	                eRemoveSinkConnectionInMtLocked1 = this.eRemoveSinkConnection;
	                RssEventHandler eRemoveSinkConnectionInMtLocked2 = (RssEventHandler)System.Delegate.Combine(eRemoveSinkConnectionInMtLocked1, value);
	                eRemoveSinkConnectionInlocked = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eRemoveSinkConnection, eRemoveSinkConnectionInMtLocked2, eRemoveSinkConnectionInMtLocked1);
	            }
	            while ((object)eRemoveSinkConnectionInlocked != (object)eRemoveSinkConnectionInMtLocked1);
	        }
	        remove
	        {
	            RssEventHandler eRemoveSinkConnectionInlocked1;
	            RssEventHandler eRemoveSinkConnectionInPocoLocked1;
	            do
	            {
	                eRemoveSinkConnectionInPocoLocked1 = this.eRemoveSinkConnection;
	                RssEventHandler eRemoveSinkConnectionInPocoLocked2 = (RssEventHandler)System.Delegate.Remove(eRemoveSinkConnectionInPocoLocked1, value);
	                eRemoveSinkConnectionInlocked1 = System.Threading.Interlocked.CompareExchange<RssEventHandler>(ref this.eRemoveSinkConnection, eRemoveSinkConnectionInPocoLocked2, eRemoveSinkConnectionInPocoLocked1);
	            }
	            while ((object)eRemoveSinkConnectionInlocked1 != (object)eRemoveSinkConnectionInPocoLocked1);
	        }
	    }

	    /// <summary>
	    /// SinkConnectionAdded and SinkConnectionRemoved pass the connection object to handlers,
	    /// not this connector.
	    /// </summary>
	    private void OnSinkConnectionAdded(PortConnectionMfc pcon)
	    {
	        if (eSetSinkConection != null)
	        {
	            eSetSinkConection(pcon);
	        }
	    }

	    private void OnSinkConnectionRemoved(PortConnectionMfc pcon)
	    {
	        if (eRemoveSinkConnection != null)
	        {
	            eRemoveSinkConnection(pcon);
	        }
	    }

	    private void OnPinValueChanged()
	    {
	        // PinValueChanged is not raised when there is no port or function block, or while the
	        // schema is loading.
	        if (port != null && (port.FunctionBlock != null && (!port.FunctionBlock.Schema.IsLoading && ePinValueChanged != null)))
	        {
	            ePinValueChanged(this);
	        }
	    }

		public void OnValueChanged()
		{
			// A throwing handler is caught and logged at debug level, so ChangeValue continues;
			// handlers after the failing one in the invocation list are not called for that
			// change.
			if (eValueChanged != null)
			{
				try
				{
					eValueChanged(this);
				}
				catch (Exception ex) { LogMfc.Debug(ck.yj(-1314695035)+ex.Message); }
			}
		}

		/// <summary>
		/// Adds this connector to the logic queue.
		/// </summary>
		/// <param name="allowImmediately">The connector is put first into the logic queue.</param>
	    private void ExecuteLogic(bool allowImmediately)
	    {

            // Needs both a port and a function block; without them nothing is queued and no event
            // is raised.
            if (port == null || Port.FunctionBlock == null)
            {
                return;
            }
	        // While the schema resets values, only ValueChanged fires and the logic queue is left
	        // untouched.
	        if (port.FunctionBlock.Schema.ResettingValues)
	        {
	            OnValueChanged();
	            return;
	        }
	        // HasChanged is set before enqueueing so the processor sees the flag when it dequeues;
	        // allowImmediately (SendImmediately from callers) puts the connector at the front of
	        // the queue instead of the back.
	        if (!allowImmediately)
	        {
	            HasChanged = true;
	            Processor.LogicQueue.Enqueue(this);
	        }
	        else
	        {
	            HasChanged = true;
	            Processor.LogicQueue.EnqueueFirst(this);
                
	        }
	        
	    }

	    private void ConSinkListChanged(PortConnectionMfcList pcom)
	    {
	        // The cached count is updated before the port is told, so the port reads the new count
	        // through SinkConnectionsCount.
	        sinkCon = pcom.Count;
	        port.SinkConnectionListChanged(this);
	    }

	    private void ConSourceListChanged(PortConnectionMfcList pcom)
	    {
	        sCon = pcom.Count;
	        port.SourceConnectionListChanged(this);
	    }

	    public void SignalModeChanged()
	    {
	        // Acts only when at least one mode entry is active; it stamps the time, queues logic
	        // at the back and raises ValueChanged, and it dereferences port, which must not be
	        // null.
	        if (port.FunctionBlock != null && !port.FunctionBlock.Schema.IsLoading && IsModusConfigurated)
	        {
	            LastModifiedTicks = DateTime.Now.Ticks;
	            ExecuteLogic(false);
	            OnValueChanged();
	        }
	    }

	    public void TriggerConnectorChanged()
	    {
	        // Same as SignalModeChanged without the active-mode condition; use it to force a
	        // recalculation when the value itself did not change.
	        if (port.FunctionBlock != null && !port.FunctionBlock.Schema.IsLoading)
	        {
	            LastModifiedTicks = DateTime.Now.Ticks;
	            ExecuteLogic(false);
	            OnValueChanged();
	        }
	    }

	    /// <summary>
	    /// Gets/Sets wether the SourceConnector values have chaged since the last logic cycle
	    /// </summary>
	    public bool HasChanged;

	    /// <summary>
	    /// (kann als Flag genutzt werden)
	    /// </summary>
        public NullReasons NullReason;

		#region Eigenschaften
		/// <summary>
		/// Name for traces and lists: the port's name and the connector ID, e.g. "Pump:1".
		/// </summary>
		public string Name
		{
			// A null port gives an empty port part, e.g. ":3".
			get { return (Port == null ? string.Empty : Port.Name) + ":" + ConID.ToString(); }
		}

		/// <summary>
		/// Gets/Sets AutoConnectName.
		/// </summary>
		public string AutoConnectName
		{
			get { return autoConnectName; }
			set { autoConnectName = value; }
		}

		/// <summary>
		/// Gets wether PortConnector should ignore empty values (!value.HasValue)
		/// </summary>
		public bool IgnoreEmptyValues
		{
			get { return ignoreEmptyValues; }
			set { ignoreEmptyValues = value; }
		}

		public string VirtualConnectionGroup
		{
			get { return virtualConnectionGroup; }
			set { virtualConnectionGroup = value; }
		}

		/// <summary>
		/// Wether Connector is used in visualization
		/// </summary>
		public bool IsUsedOnVisualization
		{
			get { return isUsedOnVisualization; }
			set { isUsedOnVisualization = value; }
		}

	    /// <summary>
        /// Especially for WM1: indicates wether connector is in queue to be recalculated after all PISO were executed.
	    /// </summary>
	    public bool IsInLogicQueue
	    {
            get { return inLogicQueue; }
	        set { inLogicQueue = value; }
	    }

	    /// <summary>
	    /// Gets the number of sinkconnections
	    /// </summary>
	    public int SinkConnectionsCount
	    {
	        // Returns the cached sinkCon, not a fresh lookup.
	        get { return sinkCon; }
	    }

	    /// <summary>
	    /// Gets the number of source connections.
	    /// </summary>
	    public int SourceConnectionsCount
	    {
	        get { return sCon; }
	    }

	    /// <summary>
	    /// Gets/Sets wether the value may be extern changed.
	    /// </summary>
	    public bool IsExternChangeable
	    {
	        get { return externChangeable; }
	        // Setting always notifies the port, even if the value is unchanged.
	        set
	        {
	            externChangeable = value;
	            this.Port.OnIsExternChangeableChanged(this);
	        }
	    }

	    /// <summary>
	    /// Gets wether the value may ever be extern changed. Either the generalconstruction may not or the default instance will hide the option, because the plugin is never showing settings to the extern visual user
	    /// </summary>
	    public bool ShowExternChangeable
	    {
	        get { return showExternChangeable; }
            set { showExternChangeable = value; }
	    }

	    /// <summary>
	    /// Gets the ConnectionOrientedObject
	    /// </summary>
	    public PortBaseMfc Port
	    {
	        get { return port; }
	    }

	    private void SetPort(PortBaseMfc value)
	    {
	        port = value;
	    }

	    /// <summary>
	    /// Gets/Sets the collection of Connections where this Connector is sink.
	    /// </summary>
	    public PortConnectionMfcList SourceConnectionList
	    {
	        // Looks the list up each time from the function block's PortConnectionList; any
	        // exception during the lookup, such as a missing port or function block, returns null,
	        // which ProcessSourceConnections checks for.
	        get
	        {
	            try
	            {

	                return port.FunctionBlock.PortConnectionList.GetSourceConnectionList(
                        port.FunctionBlock.Guid, port.FBAddress, ConID, ref nextId);
	            }
	            catch (Exception)
	            {
	                return null;
	            }
	        }
	    }

	    /// <summary>
	    /// Gets/Sets the collection of Connections where this Connector is source.
	    /// </summary>
	    public PortConnectionMfcList SinkConnectionList
	    {
	        get
	        {
	            try
	            {
	                return port.FunctionBlock.PortConnectionList.GetSinkConnectionList(port.FunctionBlock.Guid,
                        port.FBAddress, ConID, ref nextId);
	            }
	            catch (Exception)
	            {
	                return null;
	            }
	        }
	    }

	    /// <summary>
	    /// Gets wether this Connector is connected locally.
	    /// </summary>
	    public bool IsConnected
	    {
	        // Uses the cached counts, so no lookup happens here.
	        get { return SourceConnectionsCount > 0 || SinkConnectionsCount > 0; }
	    }

        /// <summary>
        /// Gets wether this connector may have non default values
        /// </summary>
        public bool IsDynamicValue
        {
            // Inputs and parameters count as dynamic only when at least one sink connection
            // exists; outputs always count as dynamic.
            get
            {
                if (this.IsInput || this.IsParameter)
                {
                    if (this.SinkConnectionsCount > 0)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }

	    /// <summary>
	    /// Gets wether the SourceConnector can be converted type and limits to the HitConnector.
	    /// </summary>
	    /// <param name="SourceConnector">The Connector that should change type and limits.</param>
	    /// <param name="HitConnector">The Connector that should change its type or limits to became comvertible with connection source.</param>
	    /// <returns>true on success, otherwise false.</returns>
	    public static bool CanConvert(PortConnector SourceConnector, PortConnector HitConnector)
	    {

	        // A String on exactly one side passes only if the other side can change to String or
	        // is LinkOnly; e.g. a String source with a non-String hit that can do neither returns
	        // false. Otherwise the result comes from PortConnectorValues.CanConvert on the
	        // original two types.
	        PortConnectorValueTypes sourceValueType = SourceConnector.ValueType;
	        PortConnectorValueTypes hitValueType = HitConnector.ValueType;

	        if (SourceConnector.ValueType == PortConnectorValueTypes.String && HitConnector.ValueType != PortConnectorValueTypes.String)
	        {
	        if (!HitConnector.CanChangeValueTypeTo(PortConnectorValueTypes.String) && HitConnector.ValueType != PortConnectorValueTypes.LinkOnly)
	        {
	            return false;
	        }
	        }

	        if (HitConnector.ValueType == PortConnectorValueTypes.String && SourceConnector.ValueType != PortConnectorValueTypes.String)
	        {
	        if (!SourceConnector.CanChangeValueTypeTo(PortConnectorValueTypes.String) && SourceConnector.ValueType != PortConnectorValueTypes.LinkOnly)
	        {
	            return false;
	        }
	        }

	        return PortConnectorValues.CanConvert(sourceValueType, hitValueType);
	    }

	    /// <summary>
	    /// Gets/Sets if this Connector is Input.
	    /// </summary>
	    public bool IsInput
	    {
	        get { return input; }
	        set { input = value; }
	    }

	    /// <summary>
	    /// Gets/Sets if this Connector is Output.
	    /// </summary>
	    public bool IsOutput
	    {
	        get { return output; }
	        set { output = value; }
	    }

	    /// <summary>
	    /// Gets/Sets if this Connector is Parameter (neither Output nor Input).
	    /// </summary>
	    public bool IsParameter
	    {
	        get { return parameter; }
	        set { parameter = value; }
	    }

	    /// <summary>
	    /// Gets the mode support.
	    /// </summary>
	    protected PortConnectorValues ModeProp
	    {
	        get { return this.currentMode; }
	    }

	    /// <summary>
	    /// Gets the mode support.
	    /// </summary>
	    protected PortConnectorValues ModePropDefault
	    {
	        get { return this.propDefault; }
	    }

	    public PortConnectorValues GetModusValue()
	    {
	        // Returns the default (mode 0) values, not those of the current mode.
	        return this.ModePropDefault;
	    }

	    public PortConnectorValues GetModusValue(int modus)
	    {

	        try
	        {
	            // Catching and rethrowing leaves the exception as is; an index beyond the mode
	            // count throws IndexOutOfRangeException.
	            return modeProps.Values[modus];
	        }
	        catch (Exception)
	        {
	            throw;
	        }
	    }

	    public byte GetModusCount
	    {
	        get
	        {
	            return (byte) modeProps.Values.Length;
	        }
	    }

	    public bool IsModusConfigurated
	    {
	        get
	        {
	            // Entry 0 is included, and null entries are skipped; one active entry is enough to
	            // return true.
	            foreach (PortConnectorValues value in modeProps.Values)
	            {
	                if (value != null)
	                {
	                    if (value.IsModeActive)
	                    {
	                        return true;
	                    }
	                }
	            }
	            return false;
	        }
	    }

		/// <summary>
		/// Gets the ValueType.
		/// </summary>
		public PortConnectorValueTypes ValueType
		{
            // Type, limits and the CanChange flags are read from the default mode only, even while
            // another mode is current.
            get { return this.ModePropDefault.ValueType; }
		}

		/// <summary>
		/// Gets/Sets wether this connector may change its limits.
		/// </summary>
		public bool CanChangeLimits
		{
            get { return this.ModePropDefault.CanChangeCurrentTypeLimits(); }
			set { ModePropDefault.CanChangeLimits = value;}
		}

		/// <summary>
		/// Gets wether this connector may change type to the given type.
		/// </summary>
		/// <param name="vtNew">The ValueType that should be compared.</param>
		/// <returns>true on success, otherwise false.</returns>
		public bool CanChangeValueTypeTo(PortConnectorValueTypes vtNew)
		{
			// Both conditions must hold: the default mode allows type changes and vtNew appears in
			// AlternateValueTypes. The main constructor seeds that array with the initial type
			// only, so by default no other type is accepted until the array is replaced.
			if (ModePropDefault.CanChangeValueType)
			{
				int iLen = AlternateValueTypes.Length;
			    
				for (int i=0; i<iLen; i++)
				{
					if (AlternateValueTypes[i] == vtNew)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets Mim.
		/// </summary>
		public double Min
		{
			get { return ModePropDefault.Min; }
		}

		/// <summary>
		/// Gets Max.
		/// </summary>
		public double Max
		{
			get { return ModePropDefault.Max; }
		}

		/// <summary>
		/// Gets Decimalplaces.
		/// </summary>
		public byte DecimalPlaces
		{
			get { return ModePropDefault.DecimalPlaces; }
		}

		/// <summary>
		/// Gets/Sets wether Type may be changed.
		/// </summary>
		public bool CanChangeValueType
		{
			get { return ModePropDefault.CanChangeValueType; }
			set { ModePropDefault.CanChangeValueType = value; }
		}

	    #endregion

		/// <summary>
		/// Empty after the parameterless constructor, which makes CanChangeValueTypeTo false for
		/// every type.
		/// </summary>
		public PortConnectorValueTypes[] AlternateValueTypes = new PortConnectorValueTypes[0];

		#region Methoden

		public void ChangeValueType(PortConnectorValueTypes newValueType, PortConnector matchConnector)
		{
			// No-op when the type already matches or the change is not allowed, and then no event
			// is raised.
			if (ModePropDefault.ValueType == newValueType) return;
			if (!CanChangeValueTypeTo(newValueType)) return;
			
			// Only the default mode's type changes here; SetValueTypeOrLimits instead writes every
			// mode.
			ModePropDefault.ValueType = newValueType;
			// Limits are copied from matchConnector when it has the new type, otherwise taken from
			// a fresh PortConnectorValues for that type; matchConnector is dereferenced only when
			// limits may change.
			if (CanChangeLimits)
			{
				if (newValueType == matchConnector.ValueType)
				{
					ModePropDefault.Min = matchConnector.Min;
					ModePropDefault.Max = matchConnector.Max;
					ModePropDefault.DecimalPlaces = matchConnector.DecimalPlaces;
				}
				else
				{
					PortConnectorValues pcvNew = new PortConnectorValues(newValueType);
					ModePropDefault.Min = pcvNew.Min;
					ModePropDefault.Max = pcvNew.Max;
					ModePropDefault.DecimalPlaces = pcvNew.DecimalPlaces;
				}
			}
			SignalValueTypeChanged();
		}

		public void MatchTypesAndLimits(PortConnector sourceConnector)
		{
			// Brings this connector (the view side) and sourceConnector to one type and one set of
			// limits; nothing happens if either is LinkOnly or if both already have connections.
			if (ValueType == PortConnectorValueTypes.LinkOnly || sourceConnector.ValueType == PortConnectorValueTypes.LinkOnly) return;

			if (sourceConnector.IsConnected && IsConnected) return;

			PortConnectorValueTypes sourceValueType = sourceConnector.ValueType;
			PortConnectorValueTypes viewValueType = ValueType;
			bool bChangeSource = false;
			bool bChangeView = false;

			double sourceMin = sourceConnector.Min;
			double sourceMax = sourceConnector.Max;
			byte sourceDecimal = sourceConnector.DecimalPlaces;
			double viewMin = Min;
			double viewMax = Max;
			byte viewDecimal = DecimalPlaces;

			// On a type mismatch the unconnected source is retyped first if it can take this type;
			// only otherwise is this connector retyped to the source's type. If neither is
			// possible the types stay different and the limit step below is skipped.
			if (viewValueType != sourceValueType)
			{
				if (!sourceConnector.IsConnected && sourceConnector.CanChangeValueTypeTo(ValueType))
				{
					sourceValueType = ValueType;
					bChangeSource = true;
				}
				else if (!IsConnected && CanChangeValueTypeTo(sourceConnector.ValueType))
				{
					viewValueType = sourceConnector.ValueType;
					bChangeView = true;

				}
			}
			if (viewValueType == sourceValueType)
			{
				// After retyping this side, limits go preferably to this side from the source; if
				// this side cannot take them, the source takes this side's current limits instead.
				if (bChangeView)
				{
					if (!IsConnected && ModePropDefault.CanChangeLimits)
					{
						viewMin = sourceConnector.Min;
						viewMax = sourceConnector.Max;
						viewDecimal = sourceConnector.DecimalPlaces;
					}
					else if (!sourceConnector.IsConnected && sourceConnector.ModePropDefault.CanChangeLimits)
					{
						sourceMin = Min;
						sourceMax = Max;
						sourceDecimal = DecimalPlaces;
						bChangeSource = true;
					}
				}
				else
				{
					// With equal types and no retyping, the source preferably takes this side's
					// limits, and only otherwise this side takes the source's. E.g. both of one
					// type, source unconnected with CanChangeLimits: the source gets this Min, Max
					// and DecimalPlaces.
					if (!sourceConnector.IsConnected && sourceConnector.ModePropDefault.CanChangeLimits)
					{
						sourceMin = Min;
						sourceMax = Max;
						sourceDecimal = DecimalPlaces;
						bChangeSource = true;
					}
					else if (!IsConnected && ModePropDefault.CanChangeLimits)
					{
						viewMin = sourceConnector.Min;
						viewMax = sourceConnector.Max;
						viewDecimal = sourceConnector.DecimalPlaces;
						bChangeView = true;
					}
				}
			}

			if (bChangeSource)
			{
				// Passing false makes SetValueTypeOrLimits check CanChangeValueTypeTo and
				// CanChangeLimits again before writing.
				sourceConnector.SetValueTypeOrLimits(sourceValueType, sourceMin, sourceMax, sourceDecimal, false);
			}
			if (bChangeView)
			{
				SetValueTypeOrLimits(viewValueType, viewMin, viewMax, viewDecimal, false);
			}
		}

		public void SetValueTypeAndLimitsLike(PortConnector pc)
		{
			SetValueTypeAndLimitsLike(pc, true);
		}

		public void SetValueTypeAndLimitsLike(PortConnector pc, bool bInitializeLimits)
		{
			// Passes true, so the CanChange checks in SetValueTypeOrLimits are bypassed and pc's
			// type and limits are written to every mode.
			SetValueTypeOrLimits(pc.ValueType, pc.Min, pc.Max, pc.DecimalPlaces, true);
		}

		public void SetValueTypeAndInitialLimits(PortConnectorValueTypes type, bool bAllModes)
		{
			// The default mode always gets the type and its initial limits; with bAllModes every
			// modeProps entry gets them too, which includes entry 0 again when it is the default.
			ModePropDefault.ValueType = type;
			ModePropDefault.SetInitialLimits(type);
			if (bAllModes)
			{
                int iLen = this.modeProps.Values.Length;
				for (int i=0; i<iLen; i++)
				{
                    this.modeProps.Values[i].ValueType = type;
                    this.modeProps.Values[i].SetInitialLimits(type);
				}
			}
			SignalValueTypeChanged();

		}

		public void SetValueTypeOrLimits(PortConnectorValueTypes type, double dMin, double dMax, byte iDecimalPlaces, bool bInitializeLimits)
		{
			int i;
			bool limitsChanged = false;
			bool typeChanged = false;

			// Compares against the default mode but writes every mode, so all modes share one type
			// and one set of limits afterwards.
			if (ModePropDefault.ValueType != type)
			{
				if (bInitializeLimits || CanChangeValueTypeTo(type))
				{
					int iLen = this.modeProps.Values.Length;
					for (int j = 0; j < iLen; j++)
					{
						this.modeProps.Values[j].ValueType = type;
					}
					typeChanged = true;
				}
			}
			// E.g. same type, Max differing and CanChangeLimits true: Min, Max and DecimalPlaces
			// are written to every mode and LimitsChanged fires.
			if (bInitializeLimits || CanChangeLimits)
			{
				if (ModePropDefault.Min != dMin || ModePropDefault.Max != dMax || ModePropDefault.DecimalPlaces != iDecimalPlaces)
				{
					int iLen = this.modeProps.Values.Length;
					for (i = 0; i < iLen; i++)
					{
						this.modeProps.Values[i].Min = dMin;
						this.modeProps.Values[i].Max = dMax;
						this.modeProps.Values[i].DecimalPlaces = iDecimalPlaces;
					}
					limitsChanged = true;

				}
			}
			// Only one event fires; a type change takes precedence over a limits change.
			if (typeChanged) SignalValueTypeChanged();
			else if (limitsChanged) SignalLimitsChanged();
		}

		/// <summary>
		/// Gets/Sets the value.
		/// </summary>
		public DoubleN Value
		{
			get
			{
                // Reads the current mode's value while that mode is active, otherwise the default
                // mode's; the setter stamps local DateTime.Now ticks and runs the full ChangeValue
                // path.
                if (!this.ModeProp.IsModeActive)
                {
                    return this.ModePropDefault.Value;
                }
                else
                {
                    return this.ModeProp.Value;
                }
			}
			set { ChangeValue(value, DateTime.Now.Ticks); }
		}

	    public void SetValueFromPin(DoubleN dvalue, bool bReadBeforeWrite)
	    {
	        SetValueFromPin(dvalue, bReadBeforeWrite, false);
	    }

	    public void SetValueFromPin(DoubleN value, bool bReadBeforeWrite, bool forceSignalChange)
	    {
	        SetValueFromPin(value, bReadBeforeWrite, forceSignalChange, DateTime.Now);
	    }

	    public void SetValueFromPin(DoubleN value, bool bReadBeforeWrite, bool forceSignalChange, DateTime itemTime)
    	{

			// A value resets ReadCount and TimeoutCount and marks NullReason as HasValue; numeric
			// values are rounded with MathMfc.Round to DecimalPlaces before being stored, strings
			// are stored unchanged.
			if (value.HasValue)
			{
				if (value.IsString)
				{
					this.PinValue = value;
				}
				else
				{
					this.PinValue = MathMfc.Round(value.Value, DecimalPlaces);
				}
			    this.NullReason = NullReasons.HasValue;
			    ReadCount = TimeoutCount = 0;
			}
			else
			{
				// A missing value is stored as is and its own NullReason is copied over.
				this.PinValue = value;
                this.NullReason = value.NullReason;
            }

			// In read-before-write mode only PinValue is updated (raising PinValueChanged); Value
			// stays untouched.
			if (bReadBeforeWrite) return;
            // Inputs get the value without logic signalling unless forceSignalChange is set;
            // outputs and parameters always go through ChangeValue. Both use itemTime as the
            // modification time.
            if (!IsInput | forceSignalChange)
			{
				this.ChangeValue(PinValue, itemTime.Ticks);
			}
			else
			{
				this.ChangeValueWithoutSignal(PinValue, itemTime.Ticks);
			}
		}

		private DoubleN pinValueLocal;

		/// <summary>
		/// Reads a driver requested for this connector since it last got a value from the device.
		/// </summary>
		public int ReadCount;

		/// <summary>
		/// Timeouts a driver met on this connector since it last got a value from the device.
		/// </summary>
		public int TimeoutCount;

		/// <summary>
		/// Gets the last PinValue in async mode
		/// </summary>
		public DoubleN PinValue
		{
			// Every set raises PinValueChanged, even when the value is equal to the previous one.
			get { return this.pinValueLocal; }
			set { this.pinValueLocal = value; OnPinValueChanged(); }
		}

	    public void SetValueFromFlash(DoubleN inValue, long lTicks)
	    {
	        // Zeroing the flash stamp makes it lower than any LastModifiedTicks, so the next
	        // GetFlash enqueues the value again when flash sending applies.
	        flash2DeviceLastPort = 0;
	        ChangeValue(inValue, lTicks);
	    }

	    /// <summary>
		/// Changes value without signaling the logic processor and other known implicit objects aktivates eValueChanged
		/// </summary>
		/// <param name="value">The new value to set.</param>
		/// <param name="lTicks">The time of the change.</param>
		public  void ChangeValueWithoutSignal(DoubleN value, long lTicks)
		{
		    try
		    {
		        // No logic enqueue and no throttle check, but ValueChanged still fires on a real
		        // change and history still goes out when interval 1 is 0.
		        if (IgnoreEmptyValues && !value.HasValue) return;
		        bool valueChanged = false;
		        // The value goes into the active mode or the default, matching where the Value
		        // getter reads from; LastModifiedTicks moves only on a real change.
		        if (value != Value)
		        {
		            valueChanged = true;
                    if (this.ModeProp.IsModeActive)
                    {
                        this.ModeProp.Value = value;
                    }
                    else
                    {
                        this.ModePropDefault.Value = value;
                    }
		            LastModifiedTicks = lTicks;
		        }

		        if (valueChanged) OnValueChanged();

		        SignalVisualAndHisto(lTicks, valueChanged);
		    }
		    catch (Exception ex)
		    {
		        // Any exception is reported through MsgMfc instead of reaching the caller.
		        MsgMfc.SendExceptionMessage(this,ck.yj(-1314694996), ex);
		    }
		}

	    private bool OldValidation()
	    {


	        // Compares UtcNow against the previous call: within 10,000 ticks (1 ms) the counter
	        // grows, after a longer gap it restarts at 0. E.g. with 3 sink connections the limit
	        // is 53, so the 53rd back-to-back call within 1 ms of each other returns false.
	        long allSinkesLimit = DateTime.UtcNow.Ticks;

	        if (stopCounting + 10000 > allSinkesLimit)
	        {
	            CallsPerMillisecond += 1;
	        }
	        else
	        {
	            CallsPerMillisecond = 0;
	        }
	        stopCounting = allSinkesLimit;

	        return CallsPerMillisecond < this.sinkCon + 50;
	    }

	    /// <summary>
		/// Changes Value and signals the logic processor.
		/// </summary>
		/// <param name="value">The new value to set.</param>
		public void ChangeValue(DoubleN value, long lTicks)
		{
		    try
		    {
		        // Order matters: an empty value can be dropped, then the value is stored, then
		        // signalling is skipped without a function block or schema or while loading, so
		        // loading stores values without queueing logic or writing history.
		        if (IgnoreEmptyValues && !value.HasValue) return;

		        bool valueChanged = false;

		        if (value != Value)
		        {
		            valueChanged = true;
                    if (this.ModeProp.IsModeActive)
                    {
                        this.ModeProp.Value = value;
                    }
                    else
                    {
                        this.ModePropDefault.Value = value;
                    }                    
		            LastModifiedTicks = lTicks;
		        }
		        if (this.port.FunctionBlock == null) return;
		        if (port.FunctionBlock.Schema == null) return;
		        if (port.FunctionBlock.Schema.IsLoading) return;

		        bool valid = true;

		        // The throttle counter only advances when a signal would actually be sent.
		        if (valueChanged || SignalUnchangedValues)
		        {
		            valid = OldValidation();
		        }

		        // A changed value or SignalUnchangedValues leads to the same action: enqueue logic
		        // (front of the queue if SendImmediately) and raise ValueChanged.
		        if (valid)
		        {
		            if (valueChanged)
		            {
                        ExecuteLogic(SendImmediately);
		                OnValueChanged();
                        
		            }
		            else if (SignalUnchangedValues)
		            {
                        ExecuteLogic(SendImmediately);
		                OnValueChanged();
		            }
		        }
		        else
		        {
		            // When throttled the value stays stored but signalling is deferred to the
		            // timer. After a window has expired a new 1 s window starts with a retry in
		            // 200 ms; inside an open window the retry is 5 s with the window extended to 6
		            // s from now.
		            long now = DateTime.UtcNow.Ticks;

		            if (stop < now)
		            {
		                stop = DateTime.UtcNow.Ticks + (10*1000*1000);
		                t.Change(200, -1);
		            }
		            else
		            {
		                // Once stop2 has passed, a RecursiveOperation message is sent with the
		                // connector ID, port and function block names and the call count, the
		                // retry is set to 1 s, and stop2 moves 600,000,000 ticks (60 s) ahead, so
		                // the message repeats at most once a minute while the load lasts.
		                if (stop2 < DateTime.UtcNow.Ticks)
		                {
		                    t.Change(1000, -1);
		                    stop = DateTime.UtcNow.Ticks + (1000*1000*2*10);
		                    stop2 = DateTime.UtcNow.Ticks + 600*1000000;
		                    MsgMfc.SendMessage(this, SystemMessageId.RecursiveOperation,
		                        new[]
		                        {
		                            ConID + ck.yj(-1314695093) + Port.Name + ck.yj(-1314695045) +
		                            port.FunctionBlock.Name + ck.yj(-1314695063) + CallsPerMillisecond +
		                            ck.yj(-1314695142)
		                        }, true);
		                }
		                else
		                {
		                    stop = DateTime.UtcNow.Ticks + (1000*1000*6*10);
		                    t.Change(5000, -1);
		                }
		            }
		        }
		        // History is handled even when signalling was throttled, so an interval-1 value of
		        // 0 still records each change.
		        SignalVisualAndHisto(lTicks, valueChanged);
		    }
		    catch (Exception ex)
		    {
		        // Any exception is reported through MsgMfc instead of reaching the caller.
		        MsgMfc.SendExceptionMessage(this,ck.yj(-1314695156), ex);
		    }
		}

	    /// <summary>
	    /// stopCounting holds the previous ChangeValue signal time, stop the end of the current
	    /// throttle window and stop2 the earliest time for the next warning message; all are UtcNow
	    /// ticks.
	    /// </summary>
	    long stopCounting;
	    long stop;
	    long stop2;

        private void RecallProcessor(object state)
        {
            // Runs on a thread-pool thread when the timer fires and queues the connector again
            // with no throttle check; nothing runs after Dispose has cleared the port.
            if (port == null || Port.FunctionBlock == null) return;

            ExecuteLogic(SendImmediately);
            OnValueChanged();
        }

		private void SignalVisualAndHisto(long lTicks, bool valueChanged)
		{
            // Only an interval-1 of 0 sends here, on each change; positive intervals rely on the
            // periodic GetHistory(long) calls.
            if (valueChanged && historyInterval1Ticks == 0) //Send directly
            {
                SendValue2History(lTicks);
            }
		}

		/// <summary>
		/// Gets wether this Connector can be scaled (true) or it must have full resolution (false).
		/// </summary>
		public bool CanScale
		{
		    get { return canScale; }
			set { canScale = value; }
		}


		/// <summary>
		/// Gets/Sets the Scale factor. This is used to scale the Connectors Decimal values while sending with a given factor.
		/// </summary>
		public double Scale
		{
			// Serialize adds a scale field and raises the header code by 5 whenever this is not
			// exactly 1.
			get { return scale; }
			set { scale = value; }
		}

		/// <summary>
		/// Gets/Sets wether Connector should be savend and loaded in flash only mode
		/// </summary>
		public bool Send2Flash
		{
			get { return send2Flash; }
			// The setter always raises Send2FlashChanged, even for an unchanged value, which
			// includes assignments made by DeSerialize.
			set { send2Flash = value; OnSend2FlashChanged(); }
		}

        public event RssEventHandler Send2FlashChanged
        {
            add
            {
                RssEventHandler eSend2FlashChangedInlocked;
                RssEventHandler eSend2FlashChangedInMtLocked1;
                do
                {
                    eSend2FlashChangedInMtLocked1 = this.eSend2FlashChanged;
                    RssEventHandler eSend2FlashChangedInMtLocked2 =
                        (RssEventHandler) System.Delegate.Combine(eSend2FlashChangedInMtLocked1, value);
                    eSend2FlashChangedInlocked = System.Threading.Interlocked.CompareExchange(ref eSend2FlashChanged, eSend2FlashChangedInMtLocked2, eSend2FlashChangedInMtLocked1);
                }
                while ((object)eSend2FlashChangedInlocked != (object)eSend2FlashChangedInMtLocked1);
            }
            remove
            {
                RssEventHandler eSend2FlashChangedInlocked1;
                RssEventHandler eSend2FlashChangedInPocoLocked1;
                do
                {
                    eSend2FlashChangedInPocoLocked1 = this.eSend2FlashChanged;
                    RssEventHandler eSend2FlashChangedInPocoLocked2 =
                        (RssEventHandler) System.Delegate.Remove(eSend2FlashChangedInPocoLocked1, value);
                    eSend2FlashChangedInlocked1 = System.Threading.Interlocked.CompareExchange(ref eSend2FlashChanged, eSend2FlashChangedInPocoLocked2, eSend2FlashChangedInPocoLocked1);
                }
                while ((object)eSend2FlashChangedInlocked1 != (object)eSend2FlashChangedInPocoLocked1);
            }
        }

        private RssEventHandler eSend2FlashChanged;
		private bool canScale;

		private void OnSend2FlashChanged()
		{
			if (eSend2FlashChanged != null)
			{
				eSend2FlashChanged(this);
			}
		}

        /// <summary>
        /// BlockConnections snapshots Value into this when blocking is switched on for a connector
        /// without sink connections.
        /// </summary>
        public DoubleN ConnValue { get; set; }


        /// <summary>
        /// Gets/Sets the History Interval in seconds
        /// </summary>
        public virtual uint GetHistoryInterval1
        {
            get
            {
                // Converts back to seconds: e.g. 3,000,000,000 ticks / 10,000,000 gives 300; -1 is
                // reported as uint.MaxValue (off) and 0 as 0.
                if (historyInterval1Ticks < 0) return uint.MaxValue;
                if (historyInterval1Ticks > 0) return (uint)(historyInterval1Ticks/dbHistoTicks);
                return 0;
            }
            set
            {
                // Besides storing the interval, the setter recomputes sendHistNextTicks and
                // immediately runs a history check, which can send a value right away.
                SetHistoryInterval1(value);
                SetHistoryinterval(true);
            }
        }

        private void SetHistoryInterval1(uint value)
		{
			if (value == uint.MaxValue)
			{
				historyInterval1Ticks = -1;
			}
			else if (value == 0)
			{
				historyInterval1Ticks = 0;
			}
			else
			{
				// uint times long gives a long, so even uint.MaxValue - 1 seconds (about 4.3e16
				// ticks) fits without overflow.
				historyInterval1Ticks = value*dbHistoTicks;
			}
		}

	    public void SetHistoryIntervalFromFlash(uint interval)
	    {
            // Same conversion as the setter, but no immediate history check or send.
            SetHistoryInterval1(interval);
            SetHistoryinterval(false);
	    }

		/// <summary>
		/// Gets/Sets the History Iterval 2 in seconds
		/// </summary>
		public virtual uint GetHistoryInterval2
		{
			// Same encoding and conversion as interval 1.
			get
			{
				if (historyInterval2Ticks < 0)
				{
					return uint.MaxValue;
				}
				else if (historyInterval2Ticks > 0)
				{
					return (uint)(historyInterval2Ticks/dbHistoTicks);
				}
				else
				{
					return 0;
				}
			}
			set
			{
				if (value == uint.MaxValue)
				{
					historyInterval2Ticks = -1;
				}
				else if (value == 0)
				{
					historyInterval2Ticks = 0;
				}
				else
				{
					historyInterval2Ticks = value*dbHistoTicks;
				}
				SetHistoryinterval(true);
			}
		}
        private void SetHistoryinterval(bool bUpdateSendHistoryTimer)
		{
			// Interval 2 wins unless it is off (-1), in which case interval 1 is used. E.g.
			// interval 1 off with interval 2 at 10 s gives 10 s; interval 1 at 60 s with interval
			// 2 off gives 60 s; interval 1 at 60 s with interval 2 at 0 gives 0.
			if (historyInterval1Ticks < 0 || historyInterval2Ticks < 0)
			{
				if (historyInterval2Ticks < 0)
				{
					sendHistNextTicks = historyInterval1Ticks;
				}
				else
				{
					sendHistNextTicks = historyInterval2Ticks;
				}
			}
			else
			{
				sendHistNextTicks = historyInterval2Ticks;
			}
            if (bUpdateSendHistoryTimer)
			{
				// A result of 0 sends at once if modified; otherwise the private GetHistory sends
				// only when the interval has passed and the value was modified. With a result of
				// -1 that elapsed-time check never holds back the send.
				if (sendHistNextTicks == 0)
				{
					SendHistoryIfModified();
				}
				else
				{
					GetHistory();
				}
			}
        }

		/// <summary>
		/// Sends History if Valuenode has been modified since last Sending history.
		/// </summary>
		public void SendHistoryIfModified()
		{
		    // Uses LastModifiedTicks as the history timestamp, so a resend carries the time of the
		    // change, not the time of sending.
		    if (lastSendHistory >= LastModifiedTicks) return;
		    SendHistory(LastModifiedTicks);
		}

        public void SendHistory(long currentTimeTicks)
        {
            SendValue2History(currentTimeTicks);
        }


        private void SendValue2History(long time)
        {
            // The stamp is set before sending, so later checks see this time even if the pack call
            // throws.
            lastSendHistory = time;
            port.FunctionBlock.Packs.SendHistory(CreateValueDataItem(), time);
            // Once the online history pack exceeds its FullLimit, the schema's HistoryIsFull flag
            // is set; it is not cleared here.
            if (port.FunctionBlock.Packs.OnlineHistoryPack.Count > port.FunctionBlock.Packs.OnlineHistoryPack.FullLimit)
            {
                port.FunctionBlock.Schema.HistoryIsFull = true;
            }

		}

		/// <summary>
		/// Gets/Sets the visual interval in seconds
		/// </summary>
		public virtual uint GetVisualInterval
		{
			// Same encoding as the history intervals, but with the literal 10,000,000 ticks per
			// second.
			get
			{
				if (visualOfflineTicks < 0)
				{
					return uint.MaxValue;
				}
				else if (visualOfflineTicks > 0)
				{
					return (uint)(visualOfflineTicks/10000000);
				}
				else
				{
					return 0;
				}
			}
			set
			{
				if (value == uint.MaxValue)
				{
					visualOfflineTicks = -1;
				}
				else if (value == 0)
				{
					visualOfflineTicks = 0;
				}
				else
				{
					visualOfflineTicks = value*10000000;
				}
			}
		}

		/// <summary>
		/// Gets/Sets wether the SinkConnections are blocked.
		/// </summary>
		public bool BlockConnections
		{
			get { return blockConnections; }
			set
			{
				// ConnValue is captured only on the transition to blocked and only when there are
				// no sink connections; unblocking leaves it as it was.
				if (value != blockConnections)
				{
					blockConnections = value;
					if (blockConnections && sinkCon < 1)
					{
						ConnValue = Value;
					}
				}
			}
		}

		#endregion Eigenschaften
		#region Konstruktoren

		public PortConnector()
		{
		    // Leaves port, modeProps and AlternateValueTypes unset or empty, so members that
		    // dereference them need a port and mode list set up first; default and current mode
		    // start as separate objects.
		    this.currentMode = new PortConnectorValues();
			this.propDefault = new PortConnectorValues();
			this.flash2DeviceLastPort = this.LastModifiedTicks;

		    t = new Timer(RecallProcessor, null, -1, -1);
		}

		/// <summary>
		/// A boolean output connector.
		/// </summary>
		public PortConnector(PortBaseMfc pPort, byte iConID)
			: this(pPort, iConID, false, true, PortConnectorValueTypes.Boolean)
		{
		}

		/// <summary>
		/// A boolean input connector, or an output one when bIsInput is false.
		/// </summary>
		public PortConnector(PortBaseMfc pPort, byte iConID, bool bIsInput)
			: this(pPort, iConID, bIsInput, !bIsInput, PortConnectorValueTypes.Boolean)
		{
		}

		public PortConnector(PortBaseMfc pPort, byte iConID, bool bIsInput, bool bIsOutput, PortConnectorValueTypes portValueType)
			: this(pPort, iConID, bIsInput, bIsOutput, new PortConnectorValues(portValueType))
		{
		}

	    /// <summary>
	    /// pPort must not be null, since its FunctionBlock is read; the timer is created first so a
	    /// throttled ChangeValue can always arm it.
	    /// </summary>
	    public PortConnector(PortBaseMfc pPort, byte iConID, bool bIsInput, bool bIsOutput, PortConnectorValues portMode)
	    {
	        t = new Timer(RecallProcessor, null, -1, -1);
	        this.flash2DeviceLastPort = this.LastModifiedTicks;

	        this.SetPort(pPort);
	        this.ConID = iConID;

	        AlternateValueTypes = new[] {portMode.ValueType};


	        IsInput = bIsInput;
	        IsOutput = bIsOutput;
	        // IsParameter covers the case where neither flag is set, so ShowExternChangeable ends
	        // up true for every combination of flags.
	        IsParameter = !(bIsInput || bIsOutput);
	        ShowExternChangeable = bIsInput || IsParameter || bIsOutput;

	        this.modeProps = new PortConnectorValuesList();
	        this.currentMode = portMode;

	        // Registration lets the function block fill modeProps, and entry 0 becomes the
	        // default; without a function block the default and current mode are the same object.
	        if (this.port.FunctionBlock != null)
	        {
	            this.port.FunctionBlock.AddConnectorModeClient(this, portMode, this.modeProps);
	            this.propDefault = modeProps.Values[0];
	        }
	        else
	        {
	            this.propDefault = this.currentMode;
	        }
	    }
	    #endregion

		#region IModeObject Members

		public void AssignFB()
		{
		    // Registers the current mode values and mode list again, e.g. after the port was
		    // attached to a function block.
		    if (this.port.FunctionBlock != null)
		    {
                this.port.FunctionBlock.AddConnectorModeClient(this, this.currentMode, this.modeProps);
		    }
		}

		public void RemoveFB()
		{
		    if (this.port.FunctionBlock != null)
		    {
                this.port.FunctionBlock.RemoveConnectorModeClient(this);
		    }
		}

	    #endregion

		public void AddSourceConnection(PortConnectionMfc pcon)
		{
			// Fetches the list from the function block, adds the connection, then updates the
			// cached count and notifies the port; no event is raised for source connections.
			if (CanAddSourceConnection())
			{
				PortConnectionMfcList pcom = SourceConnectionList;
                pcom.Add(pcon);
				ConSourceListChanged(pcom);
			}
			else
			{
                throw new InvalidOperationException(ck.yj(-1314695106));
			}
		}


		public DataItem CreateValueDataItem()
		{
            // The first constructor argument is 0, and the value is serialized with the function
            // block's serializer; the overload below also carries the mode index.
            return new DataItem(0, this.Value.Serialize(port.FunctionBlock.Serializer), port.FunctionBlock.Guid, port.FBAddress, ConID);
		}

		public DataItem CreateValueDataItem(DoubleN value, byte modus)
		{
            return new DataItem(0, value.Serialize(port.FunctionBlock.Serializer), port.FunctionBlock.Guid, port.FBAddress, ConID,modus);
		}

		public DataItem CreateHistoryIntervalDataItem()
		{
            return new DataItem(ConfigProperties.GetHistoryInterval1, port.FunctionBlock.Serializer.SerializeUint(GetHistoryInterval1), port.FunctionBlock.Guid, port.FBAddress, ConID);
		}

		public ConfigItem CreateHistoryIntervalConfigItem()
		{
		    return new ConfigItem(0, ConfigProperties.GetHistoryInterval1, port.FunctionBlock.Serializer.SerializeUint(GetHistoryInterval1),
		        port.FunctionBlock.Guid, port.FBAddress, ConID);
		}

		public ConfigItem CreateModeValueConfigItem(byte modi)
		{
            PortConnectorValues pcv = this.GetModusValue(modi);
            // Mode 0 is always written, other modes only when active; null is returned otherwise,
            // so callers must allow for it.
            if (modi == 0 || pcv.IsModeActive)
			{
                return new ConfigItem(modi, 0, pcv.Value.Serialize(port.FunctionBlock.Serializer), port.FunctionBlock.Guid, port.FBAddress, ConID);
			}
			return null;
		}

		public ConfigItem CreateValueConfigItem(byte modi)
		{
            return new ConfigItem(modi, 0, Value.Serialize(port.FunctionBlock.Serializer), port.FunctionBlock.Guid, port.FBAddress, ConID);
		}


		public bool CanAddSourceConnection()
		{
			// E.g. with AllowManySourceConnections false and one connection already present, 1 < 1
			// is false and the add is refused.
			return AllowManySourceConnections || SourceConnectionsCount < 1;
		}

		public bool CanAddSinkConnection()
		{
			return AllowManySinkConnections || SinkConnectionsCount < 1;
		}

		public bool RemoveSourceConnection(PortConnectionMfc pcon)
		{
			if (port == null) return false;
			if (port.FunctionBlock == null) return false;
			if (port.FunctionBlock.Schema == null) return false;
            // False when the connection is not in the list; the list is looked up again before
            // refreshing the cached count.
            bool blRet=SourceConnectionList.Remove(pcon);
            if (blRet)
            {
                ConSourceListChanged(SourceConnectionList);
            }
            return blRet;
		}

		public void AddSinkConnection(PortConnectionMfc pcon)
		{
            // A connector that needs no sink list silently ignores the add.
            if (!SinkConnectionListRequired) return;
            if (CanAddSinkConnection())
			{
				PortConnectionMfcList pcom = SinkConnectionList;
			    pcom.Add(pcon);
				ConSinkListChanged(pcom);
                // The event fires after the count is updated, so handlers see the new
                // SinkConnectionsCount.
                OnSinkConnectionAdded(pcon);
			}
			else
			{
			    throw new InvalidOperationException(
			        ck.yj(-1314694672));
			}
		}

        /// <summary>
        /// Löscht alle Leitungen an diesem Connector von dieser Seite.
        /// </summary>
        public bool RemoveConnections(bool sink, bool source)
        {
            // Removes from the end of each list one at a time, looking the list up again on each
            // pass, and returns false if any single removal returned false.
            if (port == null) return false;
            if (port.FunctionBlock == null) return false;
            if (port.FunctionBlock.Schema == null) return false;
            bool ret = true;
            if (sink)
            {
                while (this.SinkConnectionList.Count > 0)
                {
                    PortConnectionMfc pcon = this.SinkConnectionList.Value(this.SinkConnectionList.Count - 1);
                    if (!this.RemoveSinkConnection(pcon))
                    {
                        ret = false;
                    }
                }
            }
            if (source)
            {
                while (SourceConnectionList.Count > 0)
                {
                    PortConnectionMfc pcon = this.SourceConnectionList.Value(SourceConnectionList.Count - 1);
                    if (!this.RemoveSourceConnection(pcon))
                    {
                        ret = false;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Löscht die angegebene Leitung, an der dieser Connector Quelle ist.
        /// </summary>
		public bool RemoveSinkConnection(PortConnectionMfc pcon)
		{
			// Refreshes the cached sink count and raises SinkConnectionRemoved only when the
			// connection was actually in the list.
			if (port == null) return false;
			if (port.FunctionBlock == null) return false;
			if (port.FunctionBlock.Schema == null) return false;
            bool ret = SinkConnectionList.Remove(pcon);
            if (ret)
            {
                ConSinkListChanged(SinkConnectionList);
                OnSinkConnectionRemoved(pcon);
		}
            return ret;
		}

		#region IDisposable Members

		public virtual void Dispose()
		{
			// Handlers are cleared first so that nothing is raised while the connector is being
			// torn down.
			eSend2FlashChanged = null;
			eSetValueType = null;
			eValueChanged = null;
			ePinValueChanged = null;
			eSetLimits = null;
			eSetValueType = null;
			eSetSinkConection = null;
			eRemoveSinkConnection = null;

			if (this.port != null)
			{
                // The two unregistration steps are wrapped separately, so a failure in one is
                // reported and the other still runs.
                try
                {
                    this.RemoveFB();
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(this, ck.yj(-1314694736), ex);
                }
                try
				{
                    if (this.port.FunctionBlock != null)
					{
						this.port.FunctionBlock.RemoveSchemaConnectionItem(this.port.FBAddress, ConID);
					}
				}
				catch (Exception ex)
				{
                    MsgMfc.SendExceptionMessage(this, ck.yj(-1314694737), ex);
				}
				// After this the port is null, so the port guards in methods such as ExecuteLogic,
				// RecallProcessor and the Remove methods return early.
				this.port = null;
			}
		}

	    #endregion

		public void DoModeChanged(object oValues, int modus)
		{
			// Called on a mode switch; from then on Value reads and writes this entry while its
			// mode is active. A non-PortConnectorValues argument throws InvalidCastException.
			this.currentMode = (PortConnectorValues)oValues;
		}

		public bool ForceDirectMove(PortConnector sink)
		{
			// Decided entirely by the two default-mode value sets.
			return ModePropDefault.ForceDirectMove(sink.ModePropDefault);
		}

	    public void GetHistory(long currentTicks)
	    {
            // Periodic history path: nothing when sendHistNextTicks is 0 or negative, otherwise a
            // send once the interval has elapsed, whether or not the value changed. E.g. with 10 s
            // and a last send at T, a call at T+9.9 s returns and a call at T+10 s sends, stamped
            // with currentTicks.
            if (sendHistNextTicks <= 0) return;
            if (currentTicks - lastSendHistory < sendHistNextTicks) return;
            SendHistory(currentTicks);
	    }

	    private void GetHistory()
	    {
            // Unlike the public overload this uses local DateTime.Now and sends only if the value
            // was modified since the last history send.
            if (DateTime.Now.Ticks - lastSendHistory < sendHistNextTicks) return;
            SendHistoryIfModified();
	    }

		/// <summary>
		/// Load offline Visuals as they are in Flash
		/// </summary>
		public void GetVisualOffline()
		{
			// Gated by the schema's SendVisual2Offline flag; with a positive interval it sends
			// once that much time has passed, otherwise only after a modification.
			if (this.port.FunctionBlock.Schema.SendVisual2Offline)
			{
				if (visualOfflineTicks > 0)
				{
					if (DateTime.Now.Ticks - visual2OfflineLastSend >= visualOfflineTicks)
					{
						SendVisualOffline();
					}
				}
				else if (visual2OfflineLastSend < LastModifiedTicks)
				{
                    SendVisualOffline();
				}
			}
		}

        internal void SendVisual2OfflineTime()
        {
            // Marks the offline visual as sent now without sending, so the on-change path waits
            // for the next modification.
            visual2OfflineLastSend = DateTime.Now.Ticks;
        }


        private void SendVisualOffline()
        {
            visual2OfflineLastSend = DateTime.Now.Ticks;
            // With a mode array, mode 0 and every active mode are sent tagged with their index,
            // followed by the current Value without a mode tag.
            if (port.FunctionBlock.SendModusArray && this.IsModusConfigurated)
            {
                for (byte i = 0; i < modeProps.Values.Length; i++)
                {
                    PortConnectorValues value = modeProps.Values[i];
                    if (value != null)
                    {
                        if (value.IsModeActive || i == 0)
						{
							port.FunctionBlock.Packs.SendVisualOffline(CreateValueDataItem(value.Value, i));
						}
                    }
                }
                port.FunctionBlock.Packs.SendVisualOffline(CreateValueDataItem());
            }
            else
            {
                port.FunctionBlock.Packs.SendVisualOffline(CreateValueDataItem());
            }
        }

		/// <summary>
		/// Load online Visuals from PIS
		/// </summary>
		public void GetVisualOnline(bool force = false)
		{
            // force skips only the schema flag; the interval or modification check still applies.
            if (this.port.FunctionBlock.Schema.SendVisual2Online || force)
			{
				if (visualOfflineTicks > 0)
				{
					if (DateTime.Now.Ticks - visual2OnlineLastSend >= visualOfflineTicks)
					{
						SendVisualOnline();
					}
				}
				else if (visual2OnlineLastSend < LastModifiedTicks)
                {
                    SendVisualOnline();
                }
            }
        }

        private void SendVisualOnline()
        {

            visual2OnlineLastSend = DateTime.Now.Ticks;
            if (port.FunctionBlock.SendModusArray && this.IsModusConfigurated)
            {
                for (byte i = 0; i < modeProps.Values.Length; i++)
                {
                    PortConnectorValues value = modeProps.Values[i];
                    if (value != null)
                    {
                        if (value.IsModeActive || i == 0)
						{
							port.FunctionBlock.Packs.SendVisualOnline(CreateValueDataItem(value.Value, i));
						}
                    }
                }
                port.FunctionBlock.Packs.SendVisualOnline(CreateValueDataItem());
            }
            else
            {
                port.FunctionBlock.Packs.SendVisualOnline(CreateValueDataItem());
            }
        }

		/// <summary>
		/// UpLoad or remove actual configfromflash
		/// </summary>
		public void GetFlash()
		{
			// Applies when Send2Flash is set or the port's FreigabeExt is off; each modification
			// is enqueued once, for the function block's current mode.
			if (Send2Flash || !Port.FreigabeExt)
			{
				if (flash2DeviceLastPort < LastModifiedTicks)
				{
					flash2DeviceLastPort = LastModifiedTicks;
                    port.FunctionBlock.Schema.FlashConfigPack.Enqueue(CreateValueConfigItem(port.FunctionBlock.Modus), LastModifiedTicks);
				}
			}
		}

		/// <summary>
		/// Ruft die aktuellen DataItems ab.
		/// </summary>
		public void AddValueDataItem(DataPack dataPack)
		{
			// Stamped with LastModifiedTicks, while the overload below lets the caller choose the
			// timestamp.
			dataPack.Enqueue(CreateValueDataItem(), LastModifiedTicks, false);
		}

        /// <summary>
        /// Ruft die aktuellen DataItems ab.
        /// </summary>
        public void AddValueDataItem(DataPack dataPack, long ticks)
        {
            dataPack.Enqueue(CreateValueDataItem(), ticks, false);
        }

        /// <summary>
        /// Ruft die aktuellen DataItems ab.
        /// </summary>
		public void AddValueDataItemQuick(DataPack dataPack)
		{
		    // The Quick variants enqueue without a timestamp argument.
		    dataPack.Enqueue(CreateValueDataItem());
		}

        public void AddValueDataItemModusQuick(DataPack dataPack)
        {
            // Unlike the visual sends, this emits mode items without checking SendModusArray or
            // whether any mode is active; mode 0 is always included.
            for (byte i = 0; i < modeProps.Values.Length; i++)
            {
                PortConnectorValues value = modeProps.Values[i];
                if (value != null)
                {
                    if (value.IsModeActive || i == 0)
                    {
                        dataPack.Enqueue(CreateValueDataItem(value.Value, i));
                    }
                }
            }
            dataPack.Enqueue(CreateValueDataItem());
        }


		public void AddHistoryIntervalDataItem(DataPack dataPack, long ticks)
		{
		    dataPack.Enqueue(CreateHistoryIntervalDataItem(), ticks, false);
		}

		public void AddHistoryIntervalDataItemQuick(DataPack dataPack)
		{
		    dataPack.Enqueue(CreateHistoryIntervalDataItem());
		}

		/// <summary>
		/// Resets the Datatimestamps to get new visual and history informations(aftersending actual visual and histo appends by preconfigure)
		/// </summary>
		public void ResetVisualAndHistoryTicks()
		{
			// Zeroing the sent stamps and moving LastModifiedTicks to now makes every on-change
			// path treat the value as new, and GetFlash will enqueue it again as well.
			lastSendHistory = 0;
			visual2OfflineLastSend = 0;
			visual2OnlineLastSend = 0;
            LastModifiedTicks = DateTime.Now.Ticks;
		}


		public virtual void Serialize(SerializeMfc serializer, Stream stream)
		{
			// Interval 1 off (uint.MaxValue) selects codes 1 or 2 with no interval field; any
			// other interval selects 3 or 4 and writes it. The Send2Flash byte is written only
			// when Send2Flash is true.
			if (GetHistoryInterval1 == uint.MaxValue)
			{
				if (Send2Flash)
				{
					byte b = this.internalIndex;
				    if (Scale != 1) b += this.scaleInxex;

					stream.WriteByte(b);
					stream.WriteByte(serializer.SerializeBoolToByte(Send2Flash));
				}
				else
				{
					byte b = this.valueIndex;
                    if (Scale != 1) b += this.scaleInxex;
					stream.WriteByte(b);
				}
			}
			else
			{
				if (Send2Flash)
				{
					byte b = this.internalDefaultIndex;
				    if (Scale != 1) b += this.scaleInxex;

					stream.WriteByte (b);
					stream.WriteByte(serializer.SerializeBoolToByte(Send2Flash));
				}
				else
				{
					byte b = this.valueDefaultIndex;
                    if (Scale != 1) b += this.scaleInxex;
					stream.WriteByte(b);
				}
				stream.Write(serializer.SerializeUint(GetHistoryInterval1));
			}
            // The field order (Send2Flash, interval, scale, extern flag, modes) must match the
            // cases in DeSerialize.
            if (Scale != 1) stream.Write(serializer.SerializeDouble(Scale));
			stream.WriteByte(serializer.SerializeBoolToByte(IsExternChangeable));
            serializer.Serialize(stream, this.modeProps);
		    // Each later field is written only above the schema version checked, and
		    // DeSerializeVariabel checks the same versions in the same order.
		    if (port.FunctionBlock.Schema.VersionNumber > 6)
			{
				stream.WriteByte(serializer.SerializeBoolToByte(SignalUnchangedValues));
			}
			if (port.FunctionBlock.Schema.VersionNumber > 15)
			{
				stream.Write(serializer.SerializeString(VirtualConnectionGroup));
			}
			//WM3
			if (port.FunctionBlock.Schema.VersionNumber > 18)
			{
				stream.WriteByte(serializer.SerializeBoolToByte(IgnoreEmptyValues));
			}
			//WM3 3->4
			if (port.FunctionBlock.Schema.VersionNumber > 20)
			{
				stream.Write(serializer.SerializeString(AutoConnectName));
			}
            if (port.FunctionBlock.Schema.VersionNumber > 23)
            {
                stream.WriteByte(serializer.SerializeBoolToByte(IsUsedOnVisualization));
            }
        }

        public virtual void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Codes above 4 carry a scale and are reduced by 5. A stream already at its end
            // returns -1, which becomes 255, then 250, and ends in NotSupportedException.
            byte valueData = (byte)stream.ReadByte();
            bool withScale = false;
            if (valueData > 4)
            {
                valueData -= scaleInxex;
                withScale = true;
            }

            switch (valueData)
            {
                case 1:
                    Send2Flash = false;
                    if (withScale)
                    {
                        Scale = serializer.DeSerializeDouble(stream);
                    }
                    DeSerializeVariabel(serializer, stream);
                    break;
                case 2:
                    Send2Flash = serializer.DeSerializeBool(stream);
                    if (withScale)
                    {
                        Scale = serializer.DeSerializeDouble(stream);
                    }
                    DeSerializeVariabel(serializer, stream);
                    break;
                case 3:
                    Send2Flash = false;
                    // Assigning through the property also recomputes sendHistNextTicks and runs
                    // the immediate history check, so a connector must already have its port and
                    // function block when it is loaded.
                    GetHistoryInterval1 = serializer.DeSerializeUint(stream);
                    if (withScale)
                    {
                        Scale = serializer.DeSerializeDouble(stream);
                    }
                    DeSerializeVariabel(serializer, stream);
                    break;
                case 4:
                    Send2Flash = serializer.DeSerializeBool(stream);
                    GetHistoryInterval1 = serializer.DeSerializeUint(stream);
                    if (withScale)
                    {
                        Scale = serializer.DeSerializeDouble(stream);
                    }
                    DeSerializeVariabel(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException(ck.yj(-1314694848) + valueData.ToString());
            }
        }


        private void DeSerializeVariabel(SerializeMfc serializer, Stream stream)
        {
            // Reads the remaining fields in the order Serialize writes them; the mode list is read
            // into the existing modeProps object.
            IsExternChangeable = serializer.DeSerializeBool(stream);
            serializer.DeSerialize(stream, this.modeProps);
            // A stored mode count that differs from the function block's is adjusted before
            // indexing, so Modus and 0 below point into a list of the right size.
            if (this.modeProps.Values.Length != this.port.FunctionBlock.Modes)
            {
                this.modeProps.AdjustCountNew(this.port.FunctionBlock.Modes);
            }
            this.currentMode = this.modeProps.Values[this.port.FunctionBlock.Modus];
            this.propDefault = this.modeProps.Values[0];
            if (port.FunctionBlock.Schema.VersionNumber > 6)
            {
                SignalUnchangedValues = serializer.DeSerializeBool(stream);
            }
            if (port.FunctionBlock.Schema.VersionNumber > 15)
            {
                VirtualConnectionGroup = serializer.DeSerializeString(stream);
            }
            //WM3
            if (port.FunctionBlock.Schema.VersionNumber > 18)
            {
                IgnoreEmptyValues = serializer.DeSerializeBool(stream);
            }
            //WM3 3->4
            if (port.FunctionBlock.Schema.VersionNumber > 20)//Ab Version 21
            {
                this.AutoConnectName = serializer.DeSerializeString(stream);
            }
            // Files from version 24 onward store the flag; older ones derive it from ConID
            // membership in a fixed set.
            if (port.FunctionBlock.Schema.VersionNumber > 23)//Ab Version 24
            {
                IsUsedOnVisualization = serializer.DeSerializeBool(stream);
            }
            else
            {
                IsUsedOnVisualization = ConID == (byte)(1) || ConID == (byte)(4) || ConID == (byte)(2) || ConID == (byte)(11) || ConID == (byte)(15) || ConID == (byte)(19) || ConID == (byte)(14) || ConID == (byte)(11) || ConID == (byte)(13);
            }
        }

	    /// <summary>
	    /// Meldet Sourceconnections, daß der neue Wert an der Quelle fertig berechnet wurde; nur bei Single-Verhalten wie bei PIS
	    /// </summary>
        public void ProcessSourceConnections()
        {
            // The cached count avoids the list lookup when there are no source connections; each
            // connection's ConvertValue does the per-connection work.
            if (sCon > 0)
            {
                PortConnectionMfcList pcom = SourceConnectionList;
                if (pcom == null)
                {
                    return;
                }
                int count = pcom.Count;

                for (int i = 0; i < count; i++)
                {
                    PortConnectionMfc sourceConnection = pcom.Value(i);

                    if (sourceConnection != null)
                    {
                        sourceConnection.ConvertValue();
                    }
                }
            }
            // Virtual propagation runs even without source connections.
            PropagateVirtual();
        }

        internal void PropagateVirtual()
        {
            // The current LastModifiedTicks becomes the timestamp on each virtual target.
            PropagateVirtual(LastModifiedTicks);
        }

        /// <summary>
        /// Überträgt den Wert an die virtuell verbundenen Connectoren.
        /// </summary>
        internal void PropagateVirtual(long ticks)
        {
            // Each target gets the full ChangeValue, so its own throttle, logic enqueue and
            // history handling apply; the count is read on each loop pass.
            if (VirtualSourceConnections.Count > 0)
            {
                for (int i = 0; i < VirtualSourceConnections.Count; i++)
                {
                    PortConnector virtualConnector = VirtualSourceConnections[i];
                    if (virtualConnector != null && virtualConnector.Port.FreigabeEIC)
                    {
                        virtualConnector.ChangeValue(Value, ticks);
                    }
                }
            }
        }
	}
}
