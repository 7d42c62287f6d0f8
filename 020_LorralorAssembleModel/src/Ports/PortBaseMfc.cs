/*
 * Abstract base for a port that belongs to a FunctionBlockMfc, holds its connectors and decides
 * when the port may produce values. Four local Freigabe flags are combined with the block's
 * FreigabeExt and FreigabeInt into the cached freigabeEuI inside VerifyFreigabeChanged, and that
 * result drives OnFreigabeChanged, ComputeResult and the TimedGetValue countdown. Property setters
 * publish changes through lock-free event accessors and through FunctionBlock.Packs.SendVisual,
 * keyed by the block Guid and FBAddress. Serialize and DeSerialize write and read a versioned byte
 * layout, and the two must stay in the same field order.
 */
using System;
using System.Diagnostics;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Current is dereferenced by OnFreigabeChanged and by DeSerialize but is never assigned in
    /// this class, so derived ports have to set it themselves; ConnectorList may also hold
    /// connectors owned by other ports, which is why several loops compare connector.Port with
    /// this.
    /// </summary>
    public abstract class PortBaseMfc : ISerializeMfc, IDisposable
    {
        /// <summary>
        /// Only stored here and written to or read from the serialized stream, from compatibility
        /// level 6 upward.
        /// </summary>
        private bool _isUsedOnVisualization;
        
        public double OutOfRangeToleranceUp;
        public double OutOfRangeToleranceDown;
        /// <summary>
        /// Starts at 0 and is only ever lowered by the GetValueInterval setter.
        /// </summary>
        private uint _getValueIntervalOrg;
        /// <summary>
        /// Counts TimedGetValue calls between two GetPortValue reads: with 30 and a counter reset
        /// to 1, the first call reads, the next 29 calls only count down from 30 to 1, and the 31st
        /// call reads again, so one read happens per 30 calls.
        /// </summary>
        private uint _getValueInterval = 30;
        /// <summary>
        /// Countdown used by TimedGetValue; OnFreigabeChanged sets it to 1 so the first call after
        /// the port is enabled reads at once.
        /// </summary>
        protected uint _getTimedValueCount;
        protected ushort _getHeartBeatCount;
        public bool IsFastPort;
        /// <summary>
        /// Lock taken by PortMonitorEnter and PortMonitorExit around the Freigabe evaluation and
        /// InitializePort; derived ports can substitute another object through PortBaseLockObject.
        /// </summary>
        private TraceLockObject _portBaseLocking;
        /// <summary>
        /// Together with FunctionBlock.Guid this identifies the port in DataItem messages, in the
        /// temporary flash config items, and in serialized references to foreign connectors.
        /// </summary>
        public ushort FBAddress;
        public ushort MAddress;
        private PortTypes _portType;
        private string _Name;
        /// <summary>
        /// Controls whether the BACnet object ID and type are written at the end of the stream at
        /// compatibility level 7.
        /// </summary>
        private bool _VisibleBacnet;
        public BacnetObjectConfig BacnetConfig;
        private RssEventHandler CurrentPortModeChangedEvent;
        private byte byPortMode;
        /// <summary>
        /// Kept in the range 1 to 16 by the ConnectorCount setter; it is serialized as a single
        /// byte below compatibility level 4, so only the low byte survives there.
        /// </summary>
        protected ushort _connectorCount;
        private bool freigabeExt = true;
        private bool freigabeErr = true;
        private bool freigabeInt = true;
        /// <summary>
        /// Cached combination of all Freigabe flags of the port and its block; it is only
        /// recomputed by VerifyFreigabeChanged, except for a direct assignment in DeSerialize.
        /// </summary>
        private bool freigabeEuI = true;
        private byte _byConfigType;
        private bool bConfigChangeable;
        /// <summary>
        /// When true, losing the Freigabe writes a null value into Current, and FreigabeEIC
        /// requires freigabeEuI; when false, timed reads continue as long as freigabeErr is set.
        /// </summary>
        protected bool AssignFreigabe2Current = true;
        public PortConnector Current;
        /// <summary>
        /// Connector with ConID 2 whose value sets freigabeInt; the loops in VerifyFreigabeChanged
        /// skip ConID 2 so this connector is not re-applied or propagated there.
        /// </summary>
        protected PortConnector FreigabeIntern;
        private FunctionBlockMfc fb;
        private bool bTrace;
        private RssEventHandler ConnectorCountChangedEvent;
        private RssEventHandler GetValueIntervalChangedEvent;
        private RssEventHandler ConfigChangedFbEvent;
        private RssEventHandler ConfigChangedEvent;
        private RssEventHandler FreigabeChangedEvent;
        private RssEventHandler IsExternChangeableChangedEvent;
        private RssEventHandler FreigabeExtChangedEvent;
        /// <summary>
        /// First byte of every serialized port and the switch for which optional fields follow;
        /// SetSerializeCompatiblity lowers it to write older layouts.
        /// </summary>
        private byte _serializeCompatibility = 7;
        /// <summary>
        /// Entries are read by index through Get, and the list can contain connectors whose Port is
        /// another port.
        /// </summary>
        public PortConnectorList ConnectorList;
        public bool IsDisposed;

        /// <summary>
        /// ConnectorList is created before FunctionBlock is assigned because that setter runs
        /// AssignFB, which walks the list. FreigabeIntern starts at its Max value, so it matches
        /// the initial freigabeInt of true, and its limits are locked so Min and Max keep their
        /// meaning for ConnectorValueChangedFreigabe.
        /// </summary>
        public PortBaseMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
        {
            _portBaseLocking = new TraceLockObject("Init PortBaseMfc " + portType.ToString() + " " + iFBAddress.ToString());
            this._portType = portType;
            ConnectorList = new PortConnectorList(this);
            FBAddress = iFBAddress;
            FunctionBlock = fb;
            FreigabeIntern = new PortConnector(this, 2, false, false, PortConnectorValueTypes.AI);
            FreigabeIntern.Value = FreigabeIntern.Max;
            FreigabeIntern.CanChangeLimits = false;
            ConnectorList.Add(FreigabeIntern);
        }

        public bool IsUsedOnVisualization
        {
            get { return _isUsedOnVisualization; }
            set { _isUsedOnVisualization = value; }
        }
        protected virtual TraceLockObject PortBaseLockObject
        {
            get { return _portBaseLocking; }
        }

        public PortTypes PortType
        {
            get { return _portType; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public bool VisibleBacnet
        {
            get { return _VisibleBacnet; }
            set { _VisibleBacnet = value; }
        }

        public bool FreigabeExt
        {
            get { return freigabeExt; }
            // Switching FreigabeExt on also sets freigabeErr to true, so an external release also
            // clears the error flag before the combined state is recomputed; then the new value is
            // sent to the visualization and subscribers are notified.
            set
            {
                if (freigabeExt != value)
                {
                    freigabeExt = value;
                    if (freigabeExt)
                        freigabeErr = true;
                    VerifyFreigabeChanged();
                    FunctionBlock.Packs.SendVisual(new DataItem(ConfigProperties.FreigabeExt, FunctionBlock.Serializer.SerializeBool(freigabeExt), FunctionBlock.Guid, FBAddress), DateTime.Now.Ticks);
                    SignalFreigabeExtChanged();
                }
            }
        }

        public event RssEventHandler FreigabeExtChanged
        {
            // Lock-free subscription: the current delegate is combined with the handler and
            // swapped in with CompareExchange, and the loop retries when another thread changed
            // the field between the read and the swap; every event accessor and the internal
            // handler methods in this class use the same pattern.
            add { RssEventHandler tmp = FreigabeExtChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref FreigabeExtChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
            remove { RssEventHandler tmp = FreigabeExtChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref FreigabeExtChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
        }
        protected void SignalFreigabeExtChanged()
        {
            if (FreigabeExtChangedEvent != null) FreigabeExtChangedEvent(this);
        }
        public bool FreigabeErr
        {
            get { return freigabeErr; }
            set
            {
                // Only a real change triggers VerifyFreigabeChanged, so setting the same value
                // again has no side effects.
                if (freigabeErr != value)
                {
                    freigabeErr = value;
                    VerifyFreigabeChanged();
                }
            }
        }
        public bool FreigabeEIC
        {
            // Example: with AssignFreigabe2Current false and freigabeErr true this returns true
            // even while freigabeEuI is false, so TimedGetValue keeps polling such a port.
            get { return freigabeErr && (freigabeEuI || !AssignFreigabe2Current); }
        }
        public bool FreigabeEuI
        {
            get { return freigabeEuI; }
        }
        public bool FreigabeInt
        {
            get { return freigabeInt; }
        }
        public virtual bool PortMonitorTryEnter(int timeout)
        {
            if (MonitorExt.TryEnter(PortBaseLockObject, timeout))
            {
                return true;
            }
            return false;
        }
        public virtual void PortMonitorEnter()
        {
            MonitorExt.Enter2(PortBaseLockObject, this);
        }
        public virtual void PortMonitorExit()
        {
            MonitorExt.Exit2(PortBaseLockObject, this);
        }
        /// <summary>
        /// Überprüft die Freigabe des Ports
        /// </summary>
        public void VerifyFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                if (freigabeErr && freigabeInt && freigabeExt 
                    && FunctionBlock.FreigabeExt && FunctionBlock.FreigabeInt)
                {
                    if (!freigabeEuI)
                    {
                        // Set before the follow-up calls so that a nested VerifyFreigabeChanged,
                        // for example through OnInitializePort changing FreigabeErr, sees the port
                        // as already enabled and does not repeat this branch.
                        freigabeEuI = true;
                        
                        int j,i2 = ConnectorList.Count ;
                        // One shared tick stamp is used for all re-applied connector values, so
                        // the second loop can find exactly the connectors that still carry this
                        // stamp.
                        long ticks = DateTime.Now.Ticks;
                        for (j = 0; j < i2; j++)
                        {
                            var connector = ConnectorList.Get(j).Connector;
                            if (connector.ConID == 2)
                                continue;
                            // Stored connection values are re-applied without raising change
                            // signals, so nothing is propagated before the port has been
                            // initialized and notified.
                            if (connector.ConnValue.HasValue)
                                connector.ChangeValueWithoutSignal(connector.ConnValue, ticks);
                        }

                        // Fixed order: initialize the port, let it react in OnFreigabeChanged,
                        // inform subscribers, then drop the temporary flash config items of this
                        // port.
                        InitializePort();
                        OnFreigabeChanged();
                        SignalFreigabeChanged();
                        DeleteTemporaryConfigFreigabe();

                        for (int k = 0; k < i2; k++)
                        {
                            var connector = ConnectorList.Get(k).Connector;
                            if (connector.ConID == 2) continue;
                            // Only connectors whose LastModifiedTicks still equals the shared
                            // stamp are propagated now; a connector that was changed again during
                            // the steps above carries another stamp and is skipped.
                            if (connector.LastModifiedTicks == ticks)
                                connector.ProcessSourceConnections();
                        }

                        return;
                    }
                }
                else if (freigabeEuI)
                {
                    // Falling edge: connector values are left untouched here, and
                    // OnFreigabeChanged decides what happens to Current.
                    freigabeEuI = false;
                    OnFreigabeChanged();
                    SignalFreigabeChanged();
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// Die Funktion wird aufgerufen wenn der Schemastart erreicht ist, das System läuft noch nicht
        /// </summary>
        public virtual void SchemaStarted()
        {
        }
        /// <summary>
        /// Die Funktion wird aufgerufen wenn der Schemastop erreicht ist, das System läuft noch
        /// </summary>
        public virtual void SchemaStopping()
        {
        }

        /// <summary>
        /// Removes from the schema's flash config pack every item flagged SaveTemporaryForFreigabe
        /// that belongs to this port (block Guid plus FBAddress). After a removal, i and j are
        /// decremented so the item that moved into the freed slot is checked next. Example: pack [A
        /// match, B]; at i=0 A is removed, i becomes -1 and j 1, and the loop continues with B at
        /// index 0.
        /// </summary>
        private void DeleteTemporaryConfigFreigabe()
        {
            ConfigPack pack = FunctionBlock.Schema.FlashConfigPack;
            int i, j = pack.Count;

            for (i = 0; i < j; i++)
            {
                ConfigItem item = pack.Peek(i);
                if (item != null && item.SaveTemporaryForFreigabe && item.IsFromPort(FunctionBlock.Guid, FBAddress))
                {
                    pack.Remove(item);
                    i--;
                    j--;
                }
            }
        }

        public virtual uint GetValueInterval
        {
            get
            {
                // Non-timed ports report 0 whatever interval is stored, so Serialize writes 0 for
                // them and TimedGetValue treats them as not timed.
                if (_getValueInterval > 0 && IsTimedGetValue())
                    return _getValueInterval;
                return 0;
            }
            set
            {
                if (value != _getValueInterval)
                {
                    _getValueInterval = value;

                    if (_getValueInterval < _getValueIntervalOrg)
                        _getValueIntervalOrg = _getValueInterval;

                    // Clamps the running countdown so a shorter interval takes effect immediately:
                    // counter 25 with new interval 5 becomes 5.
                    if (_getTimedValueCount > _getValueInterval)
                        _getTimedValueCount = _getValueInterval;

                    // Input ports are reordered only when the port is really timed with a positive
                    // interval; the change event is raised in every case.
                    if (FunctionBlock != null && _getValueInterval > 0 && IsTimedGetValue())
                        FunctionBlock.Schema.ReorderInputPorts();
                    SignalGetValueIntervalChanged();
                }
            }
        }

        public virtual byte ConfigType
        {
            get { return _byConfigType; }
            set
            {
                if (value != _byConfigType)
                {
                    _byConfigType = value;
                    // Subscribers are informed before the new config type is sent to the
                    // visualization.
                    SignalConfigChanged();
                    FunctionBlock.Packs.SendVisual(new DataItem(ConfigProperties.ExternConfig, FunctionBlock.Serializer.SerializeByte(_byConfigType), FunctionBlock.Guid, FBAddress), DateTime.Now.Ticks);
                }
            }
        }
        public virtual ushort ConnectorCount
        {
            get { return _connectorCount; }
            set
            {
                // Values outside 1 to 16 are ignored without an error, so 0 or 17 keep the
                // previous count; the ManageMultiPortConnector overloads without explicit counts
                // read this value to size their connector arrays.
                if ((value != _connectorCount) && (value >= 1) && (value <= 16))
                {
                    _connectorCount = value;
                    SignalConnectorCountChanged();
                }
            }
        }
        /// <summary>
        /// Reads the port mode stored by SetCurrentPortMode; the mode is not part of the serialized
        /// data.
        /// </summary>
        public byte GetCurrentPortMode()
        {
            return byPortMode;
        }

        /// <summary>
        /// Changes raise CurrentPortModeChanged before the mode is sent to the visualization;
        /// setting the same mode again does nothing.
        /// </summary>
        public virtual void SetCurrentPortMode(byte value)
        {
            if (value != byPortMode)
            {
                byPortMode = value;
                SignalPortModeChanged();
                FunctionBlock.Packs.SendVisual(new DataItem(ConfigProperties.Mode, FunctionBlock.Serializer.SerializeByte(byPortMode), FunctionBlock.Guid, FBAddress), DateTime.Now.Ticks);
            }
        }
        /// <summary>
        /// A change on FreigabeIntern first updates freigabeInt, which may enable or disable the
        /// port, and only then is the value propagated to the connector's sources and its
        /// HasChanged flag cleared. Exceptions are reported through MsgMfc and not rethrown, so the
        /// caller continues.
        /// </summary>
        public virtual void ConnectorValueChanged(PortConnector connector)
        {
            try
            {
                if (connector == FreigabeIntern)
                    ConnectorValueChangedFreigabe(connector);
                connector.ProcessSourceConnections();
                connector.HasChanged = false;
            }
            catch (Exception e)
            {
                MsgMfc.SendCVCException(connector, e);
            }
        }

        public virtual void SourceConnectionListChanged(PortConnector connector)
        {
        }

        public virtual void SinkConnectionListChanged(PortConnector connector)
        {
        }

        public bool CanChangeConfig
        {
            get { return bConfigChangeable; }
            protected set { bConfigChangeable = value; }
        }

        /// <summary>
        /// The old block is detached through RemoveFB before the new one is attached through
        /// AssignFB; assigning the same block again does nothing.
        /// </summary>
        public FunctionBlockMfc FunctionBlock
        {
            get { return fb; }
            set
            {
                if (fb != value)
                {
                    if (fb != null)
                        RemoveFB();
                    fb = value;

                    AssignFB();
                }
            }
        }
        public event RssEventHandler ConnectorCountChanged
        {
            add { RssEventHandler tmp = ConnectorCountChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref ConnectorCountChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
            remove { RssEventHandler tmp = ConnectorCountChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref ConnectorCountChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
        }
        protected void SignalConnectorCountChanged()
        {
            if (ConnectorCountChangedEvent != null) ConnectorCountChangedEvent(this);
        }
        public event RssEventHandler GetValueIntervalChanged
        {
            add { RssEventHandler tmp = GetValueIntervalChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref GetValueIntervalChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
            remove { RssEventHandler tmp = GetValueIntervalChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref GetValueIntervalChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
        }

        /// <summary>
        /// Internal subscription for ConfigChangedFbEvent, which OnConfigChangedFb raises during
        /// DeSerialize right after the config type has been read.
        /// </summary>
        internal void AddConfigChangedFbHandler(RssEventHandler handler)
        {
            RssEventHandler tmp = ConfigChangedFbEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, handler); tmp = System.Threading.Interlocked.CompareExchange(ref ConfigChangedFbEvent, tmp3, tmp2); } while (tmp != tmp2);
        }
        internal void RemoveConfigChangedFbHandler(RssEventHandler handler)
        {
            RssEventHandler tmp = ConfigChangedFbEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, handler); tmp = System.Threading.Interlocked.CompareExchange(ref ConfigChangedFbEvent, tmp3, tmp2); } while (tmp != tmp2);
        }

        private void SignalGetValueIntervalChanged()
        {
            if (GetValueIntervalChangedEvent != null) GetValueIntervalChangedEvent(this);
        }
        public event RssEventHandler ConfigChanged
        {
            add { RssEventHandler tmp = ConfigChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref ConfigChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
            remove { RssEventHandler tmp = ConfigChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref ConfigChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
        }

        protected virtual void SignalConfigChanged()
        {
            if (ConfigChangedEvent != null) ConfigChangedEvent(this);
        }
        public event RssEventHandler FreigabeChanged
        {
            add { RssEventHandler tmp = FreigabeChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref FreigabeChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
            remove { RssEventHandler tmp = FreigabeChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref FreigabeChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
        }
        protected void SignalFreigabeChanged()
        {
            if (FreigabeChangedEvent != null) FreigabeChangedEvent(this);
        }
        public event RssEventHandler CurrentPortModeChanged
        {
            add { RssEventHandler tmp = CurrentPortModeChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref CurrentPortModeChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
            remove { RssEventHandler tmp = CurrentPortModeChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref CurrentPortModeChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
        }

        protected void SignalPortModeChanged()
        {
            if (CurrentPortModeChangedEvent != null) CurrentPortModeChangedEvent(this);
        }
        public event RssEventHandler IsExternChangeableChanged
        {
            add { RssEventHandler tmp = IsExternChangeableChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Combine(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref IsExternChangeableChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
            remove { RssEventHandler tmp = IsExternChangeableChangedEvent; RssEventHandler tmp2; do { tmp2 = tmp; RssEventHandler tmp3 = (RssEventHandler)Delegate.Remove(tmp2, value); tmp = System.Threading.Interlocked.CompareExchange(ref IsExternChangeableChangedEvent, tmp3, tmp2); } while (tmp != tmp2); }
        }
        /// <summary>
        /// Raises the event with the changed connector as sender, not with the port.
        /// </summary>
        public void OnIsExternChangeableChanged(PortConnector sender)
        {
            if (IsExternChangeableChangedEvent != null) IsExternChangeableChangedEvent(sender);
        }
        public virtual bool Trace
        {
            get { return bTrace; }
            set
            {
                if (bTrace != value)
                {
                    bTrace = value;
                    // Only the visualization is told; Trace itself is checked by ResetValues and
                    // ResetFreigabeExt to decide whether to send reset messages.
                    FunctionBlock.Packs.SendVisual(new DataItem(ConfigProperties.Trace, FunctionBlock.Serializer.SerializeBool(bTrace), FunctionBlock.Guid, FBAddress), DateTime.Now.Ticks);
                }
            }
        }
        /// <summary>
        /// A null value or a value equal to Min clears freigabeInt, and any other value sets it.
        /// Example: with Min 0 and Max 1, the value 0.5 counts as released. VerifyFreigabeChanged
        /// runs only when the flag really changes.
        /// </summary>
        private void ConnectorValueChangedFreigabe(object o)
        {
            if (!FreigabeIntern.Value.HasValue || FreigabeIntern.Value.Value == FreigabeIntern.Min)
            {
                if (freigabeInt)
                {
                    freigabeInt = false;
                    VerifyFreigabeChanged();
                }
            }
            else
            {
                if (!freigabeInt)
                {
                    freigabeInt = true;
                    VerifyFreigabeChanged();
                }
            }
        }
        public virtual string GetModulInfo()
        {
            // Default text for ports that provide no module information of their own.
            return "Error";
        }
        /// <summary>
        /// When the port is enabled, the countdown is set to 1 so TimedGetValue reads immediately;
        /// if that returns false (port not timed, interval 0, or the read failed) ComputeResult is
        /// called instead. When the port is disabled and AssignFreigabe2Current is set, Current
        /// receives a null with reason NoMakeupAir, except for an input connector that feeds no
        /// sinks.
        /// </summary>
        public virtual void OnFreigabeChanged()
        {
            try
            {
                if (FreigabeEuI)
                {
                    _getTimedValueCount = 1; // Reset, weil Systemstart in der Simulation schnell ist
                    if (!TimedGetValue())
                        ComputeResult();
                }
                else
                {
                    if (AssignFreigabe2Current)
                    {
                        if (!Current.IsInput || Current.SinkConnectionsCount > 0)
                            Current.Value = (DoubleN)(NullReasons)NullReasons.NoMakeupAir;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are reported with the method name and swallowed, so
                // VerifyFreigabeChanged continues with its remaining steps.
                MsgMfc.SendExceptionMessage(this, "OnFreigabeChanged", e);

            }
        }

        public virtual void ComputeResult()
        {
        }

        /// <summary>
        /// Default read for timed ports; returning false makes OnFreigabeChanged fall back to
        /// ComputeResult.
        /// </summary>
        public virtual bool GetPortValue()
        {
            return false;
        }

        public virtual bool GetPortValue(PortConnector connector)
        {
            return false;
        }

        /// <summary>
        /// Returns false when FreigabeEIC is false or the effective interval is 0. Below a counter
        /// of 2 it reloads the counter with the interval and returns the result of GetPortValue;
        /// otherwise it only decrements the counter and returns true without reading. With interval
        /// 3 and counter 1 the calls read, count down 3 to 2, 2 to 1, then read again.
        /// </summary>
        public virtual bool TimedGetValue()
        {
            if (!FreigabeEIC)
                return false;

            bool result = false;
            if (GetValueInterval < 1)
                return result;

            if (_getTimedValueCount < 2)
            {
                _getTimedValueCount = GetValueInterval;
                result = GetPortValue();
            }
            else
            {
                result = true;
                _getTimedValueCount--;
            }
            return result;
        }

        public PortConnector FindConnector(ushort conId)
        {
            // Returns null instead of throwing when the list no longer exists.
            if (ConnectorList == null)
                return null;
            return ConnectorList.FindConnectorByConID(conId);
        }

        /// <summary>
        /// Registers the port with the block first, then passes the block on only to connectors
        /// this port owns; connectors of other ports listed here are left alone.
        /// </summary>
        protected virtual void AssignFB()
        {
            fb.AddPort(this);
            for (int i = 0, j = ConnectorList.Count; i < j; i++)
            {
                PortConnector connector = ConnectorList.Get(i).Connector;
                if (connector.Port == this)
                    connector.AssignFB();
            }
        }

        public virtual void TriggerConnectorChanged()
        {
            // Checks only the port's own FreigabeExt and FreigabeInt, not the combined
            // freigabeEuI, so the block flags and freigabeErr do not suppress the trigger.
            if (FreigabeExt && FreigabeInt)
            {
                for (int i = 0; i < ConnectorList.Count; i++)
                {
                    ConnectorList.Get(i).Connector.TriggerConnectorChanged();
                }
            }
        }

        public virtual void ResetPort()
        {
        }

        /// <summary>
        /// The complete argument is not used here. Only connectors marked IsDynamicValue are set to
        /// a null with reason None, and only while FreigabeExt is true; the reset message is sent
        /// only when Trace is on.
        /// </summary>
        public virtual void ResetValues(bool complete)
        {
            if (Trace)
                MsgMfc.SendMessage(this, SystemMessageId.ResetOutput);

            if (FreigabeExt)
            {
                for (int i = 0; i < ConnectorList.Count; i++)
                {
                    PortConnectorEntry entry = ConnectorList.Get(i);
                    if (entry.Connector.IsDynamicValue)
                        entry.Connector.Value = (DoubleN)NullReasons.None;
                }
            }
        }

        public virtual void ResetFreigabeExt()
        {
            // The reset message is sent when FreigabeExt was off or tracing is on; the setter does
            // nothing further if FreigabeExt is already true.
            if (!FreigabeExt || Trace)
                MsgMfc.SendMessage(this, SystemMessageId.ResetOutput);
            FreigabeExt = true;
        }

        public virtual void ResetFreigabeErr()
        {
            // The FreigabeErr setter reruns VerifyFreigabeChanged only if the flag was false.
            FreigabeErr = true;
        }

        /// <summary>
        /// Only ports of type FunctionBlock are checked: the state is invalid when FreigabeIntern
        /// is null or not at Max and nothing is connected to it, so the port is held off by a
        /// stored value that no source can change. Example: value equal to Min and unconnected
        /// gives true.
        /// </summary>
        public bool HasInvalidFreigabeState
        {
            get
            {
                if (PortType == PortTypes.FunctionBlock)
                {
                    if (!FreigabeIntern.Value.HasValue || FreigabeIntern.Value != (DoubleN)FreigabeIntern.Max)
                        return !FreigabeIntern.IsConnected;
                }
                return false;
            }
        }

        public bool HasExternChangeableConnectors
        {
            get
            {
                // Null entries and entries without a connector are skipped instead of throwing.
                foreach (PortConnectorEntry entry in ConnectorList.Values)
                {
                    if (entry != null && entry.Connector != null && entry.Connector.IsExternChangeable)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reverse of AssignFB: owned connectors are detached first, then the port is removed from
        /// the block.
        /// </summary>
        protected virtual void RemoveFB()
        {
            for (int i = 0, j = ConnectorList.Count; i < j; i++)
            {
                PortConnector connector = ConnectorList.Get(i).Connector;
                if (connector.Port == this)
                    connector.RemoveFB();
            }
            fb.RemovePort(this);
        }

        /// <summary>
        /// Clears an error state on initialization; the FreigabeErr setter then reruns
        /// VerifyFreigabeChanged.
        /// </summary>
        public virtual void OnInitializePort()
        {
            if (!FreigabeErr)
                FreigabeErr = true;
        }
        /// <summary>
        /// Holds the port lock while the overridable OnInitializePort runs.
        /// </summary>
        public void InitializePort()
        {
            PortMonitorEnter();
            try
            {
                OnInitializePort();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Resizes two arrays independently to the given counts; it returns early only when both
        /// already match. Example: count1 3 with length 3 and count2 1 with length 2 copies array 1
        /// unchanged and shrinks array 2. Removed connectors are taken out of ConnectorList inside
        /// DecreaseConnectors and disposed afterwards.
        /// </summary>
        protected void ManageMultiPortConnector(ref PortConnector[] pcMultiArray1, ref PortConnector[] pcMultiArray2,CreateMultiPortConnector CreateConnector1, CreateMultiPortConnector CreateConnector2, int count1, int count2)
        {
            if ((count1 == pcMultiArray1.Length) && (count2 == pcMultiArray2.Length)) return;

            if (count1 < pcMultiArray1.Length)
            {
                PortConnector[] tmp;
                
                pcMultiArray1 = DecreaseConnectors(pcMultiArray1, out tmp, count1);
                DisposeConnectors(tmp);
            }
            else
            {
                pcMultiArray1 = IncreaseConnectors(pcMultiArray1, CreateConnector1, count1);
            }

            if (count2 < pcMultiArray2.Length)
            {
                PortConnector[] tmp;
                
                pcMultiArray2 = DecreaseConnectors(pcMultiArray2, out tmp, count2);
                DisposeConnectors(tmp);
            }
            else
            {
                pcMultiArray2 = IncreaseConnectors(pcMultiArray2, CreateConnector2, count2);
            }
            return;
        }
        /// <summary>
        /// Both arrays are sized to ConnectorCount, but only the length of the first array decides
        /// whether to shrink, grow or do nothing, so the two arrays are expected to have equal
        /// length.
        /// </summary>
        protected void ManageMultiPortConnector(ref PortConnector[] pcMultiArray1, ref PortConnector[] pcMultiArray2, CreateMultiPortConnector CreateConnector1, CreateMultiPortConnector CreateConnector2)
        {
            if (this.ConnectorCount == pcMultiArray1.Length) return;
            if (this.ConnectorCount < pcMultiArray1.Length)
            {
                PortConnector[] tmp1;
                PortConnector[] tmp2;
                pcMultiArray1 = DecreaseConnectors(pcMultiArray1, out tmp1);
                pcMultiArray2 = DecreaseConnectors(pcMultiArray2, out tmp2);
                DisposeConnectors(tmp1);
                DisposeConnectors(tmp2);
            }
            else
            {
                pcMultiArray1 = IncreaseConnectors(pcMultiArray1, CreateConnector1);
                pcMultiArray2 = IncreaseConnectors(pcMultiArray2, CreateConnector2);
            }
        }
        protected void ManageMultiPortConnector(ref PortConnector[] pcMultiArray, CreateMultiPortConnector CreateConnector)
        {
            ManageMultiPortConnector(ref pcMultiArray, CreateConnector, false, false);
        }
        /// <summary>
        /// The hide flags are passed to ConnectorList.Add only for newly created connectors;
        /// existing ones keep their settings.
        /// </summary>
        protected void ManageMultiPortConnector(ref PortConnector[] pcMultiArray, CreateMultiPortConnector CreateConnector, bool hideInput, bool hideOutput)
        {
            if (this.ConnectorCount == pcMultiArray.Length) return;
            if (this.ConnectorCount < pcMultiArray.Length)
            {
                PortConnector[] tmp;
                pcMultiArray = DecreaseConnectors(pcMultiArray, out tmp);
                DisposeConnectors(tmp);
            }
            else
            {
                pcMultiArray = IncreaseConnectors(pcMultiArray, CreateConnector, hideInput, hideOutput);
            }

        }
        private PortConnector[] DecreaseConnectors(PortConnector[] tmp, out PortConnector[] toBeRemoved)
        {
            return DecreaseConnectors(tmp, out toBeRemoved, ConnectorCount);
        }
        /// <summary>
        /// Keeps the first iCount connectors and moves the rest, from the last index down, into
        /// toBeRemoved while removing them from ConnectorList and clearing their slots in the old
        /// array. Example: length 5 and iCount 2 gives result [0,1] and toBeRemoved [4,3,2].
        /// Callers use it only when iCount is smaller than the array length.
        /// </summary>
        private PortConnector[] DecreaseConnectors(PortConnector[] tmp, out PortConnector[] toBeRemoved, int iCount)
        {
            PortConnector[] result = new PortConnector[iCount];
            
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = tmp[i];
            }
            toBeRemoved = new PortConnector[tmp.Length - result.Length];
            int j = 0;
            for (int i = tmp.Length - 1; i >= result.Length; i--)
            {
                toBeRemoved[j] = tmp[i];
                ConnectorList.Remove(tmp[i]);
                tmp[i] = null;
                j++;
            }
            return result;
        }
        private PortConnector[] IncreaseConnectors(PortConnector[] pcArray, CreateMultiPortConnector CreateConnector)
        {
            return IncreaseConnectors(pcArray, CreateConnector, false, false,ConnectorCount);
        }
        private PortConnector[] IncreaseConnectors(PortConnector[] pcArray, CreateMultiPortConnector CreateConnector, int iCount)
        {
            return IncreaseConnectors(pcArray, CreateConnector, false, false, iCount);
        }
        private PortConnector[] IncreaseConnectors(PortConnector[] pcArray, CreateMultiPortConnector CreateConnector, bool hideInput, bool hideOutput)
        {
            return IncreaseConnectors(pcArray, CreateConnector, hideInput, hideOutput, ConnectorCount);
        }
        /// <summary>
        /// Copies the existing connectors and creates the missing ones through the factory with
        /// their array index, adding each to ConnectorList. Example: growing from 2 to 4 calls
        /// CreateConnector(2) and CreateConnector(3).
        /// </summary>
        private PortConnector[] IncreaseConnectors(PortConnector[] pcArray, CreateMultiPortConnector CreateConnector, bool hideInput, bool hideOutput, int iCount)
        {
            PortConnector[] result = new PortConnector[iCount];
            for (int i = 0; i < pcArray.Length; i++)
                result[i] = pcArray[i];
            for (int i = pcArray.Length; i < result.Length; i++)
            {
                result[i] = CreateConnector(i);
                ConnectorList.Add(result[i], hideInput, hideOutput);
            }
            return result;
        }
        /// <summary>
        /// IsDisposed is set first; Current and FreigabeIntern are disposed through
        /// DisposeConnector, which also removes them from their owner's list. The port is removed
        /// from the block directly, without RemoveFB, before the whole list is disposed.
        /// </summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
            DisposeConnector(ref Current);
            DisposeConnector(ref FreigabeIntern);
            if (fb != null)
                fb.RemovePort(this);
            ConnectorList.Dispose();
            fb = null;
            ConfigChangedEvent = null;
            ConnectorCountChangedEvent = null;
            CurrentPortModeChangedEvent = null;
            FreigabeChangedEvent = null;
            FreigabeExtChangedEvent = null;
        }
        /// <summary>
        /// Removes the connector from the list of the port that owns it, which may be another port,
        /// then disposes it. A connector without a Port is not disposed, but the reference is
        /// cleared in both cases.
        /// </summary>
        public void DisposeConnector(ref PortConnector con)
        {
            if (con != null)
            {
                if (con.Port != null)
                {
                    con.Port.ConnectorList.Remove(con);
                    con.Dispose();
                }
                con = null;
            }
        }

        /// <summary>
        /// Each array slot is passed by reference, so every element of the array is null
        /// afterwards.
        /// </summary>
        protected void DisposeConnectors(PortConnector[] cons)
        {
            for (int i = 0; i < cons.Length; i++)
            {
                DisposeConnector(ref cons[i]);
            }
        }
        public virtual bool IsTimedGetValue()
        {
            // A port counts as timed only when its runtime type implements ITimedGetValue.
            return this is ITimedGetValue;
        }
        public virtual void SendTraceMessage(string message)
        {
            MsgMfc.SendTraceMessage(this, Name + " (" + message);
        }


        public virtual void SendCurrentPortValueMessage(string message)
        {
            MsgMfc.SendMessage(this, SystemMessageId.CurrentPortValue, message);
        }
        public virtual void SendAndLogException(string location, Exception exc)
        {
            MsgMfc.SendExceptionMessage(this, Name + " (" + location, exc);
        }

        /// <summary>
        /// Both stream overloads take the serializer from FunctionBlock, so a block has to be
        /// assigned first.
        /// </summary>
        public void Serialize(Stream stream)
        {
            Serialize(this.FunctionBlock.Serializer, stream);
        }
        public void DeSerialize(Stream stream)
        {
            DeSerialize(this.FunctionBlock.Serializer, stream);
        }
        /// <summary>
        /// Maps a target version to the layout level used by Serialize. Example: V33x gives 4, so
        /// the connector count is written as a ushort but neither the VisibleBacnet nor the
        /// visualization byte is written. Unknown versions fall back to 7.
        /// </summary>
        public virtual void SetSerializeCompatiblity(SerializeVersion version)
        {
            switch (version)
            {
                case SerializeVersion.V312:
                    {
                        _serializeCompatibility = 3;
                        break;
                    }
                case SerializeVersion.V32x:
                    {
                        _serializeCompatibility = 3;
                        break;
                    }
                case SerializeVersion.V33x:
                    {
                        _serializeCompatibility = 4;
                        break;
                    }
                case SerializeVersion.V400:
                    {
                        _serializeCompatibility = 5;
                        break;
                    }
                case SerializeVersion.V410:
                case SerializeVersion.V420:
                case SerializeVersion.V500:
                        {
                            _serializeCompatibility = 6;
                            break;
                        }
                case SerializeVersion.V501:
                        {
                            _serializeCompatibility = 7;
                            break;
                        }
                default:
                    {
                        _serializeCompatibility = 7;
                        break;
                    }
            }
        }

        /// <summary>
        /// Layout: level byte, name, addresses unless COPYMODE, FreigabeExt, interval, connector
        /// count, config type, then VisibleBacnet from level 5, IsUsedOnVisualization from level 6,
        /// the connector list, and BACnet IDs from level 7. DeSerialize reads the same fields in
        /// the same order, so both methods must change together.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(_serializeCompatibility);
            stream.Write(serializer.SerializeString(this.Name));
            if (!serializer.COPYMODE)
            {
                stream.Write(serializer.SerializeUshort(this.FBAddress));
                stream.Write(serializer.SerializeUshort(this.MAddress));
            }
            stream.WriteByte(serializer.SerializeBoolToByte(freigabeExt));
            // Writes the effective interval from the getter, so a non-timed port stores 0 rather
            // than its stored interval.
            serializer.SerializeCount(stream, this.GetValueInterval);
            if (_serializeCompatibility < 4)
                stream.WriteByte((byte)_connectorCount);
            else
                stream.Write(serializer.SerializeUshort(_connectorCount));
            stream.WriteByte(this._byConfigType);
            if (_serializeCompatibility > 4)
                stream.WriteByte(serializer.SerializeBoolToByte(VisibleBacnet));

            if (_serializeCompatibility > 5)
                stream.WriteByte(serializer.SerializeBoolToByte(IsUsedOnVisualization));
            
            serializer.SerializeCount(stream, (uint)this.ConnectorList.Count);
            for (int i = 0, j = this.ConnectorList.Count; i < j;i++)
            {
                PortConnectorEntry connectorEntry = (PortConnectorEntry)this.ConnectorList.Get(i);
                // The ConID is written as a single byte, followed by a flag that tells whether
                // this port owns the connector.
                stream.WriteByte(connectorEntry.Connector.ConID);

                if (this == connectorEntry.Connector.Port)
                {
                    stream.WriteByte(serializer.SerializeBoolToByte(true));
                    // Owned connectors are written in full; connectors of other ports are written
                    // only as a reference, the owner's block Guid and FBAddress, so DeSerialize
                    // can find them in the list again.
                    serializer.Serialize(stream, connectorEntry.Connector);

                }
                else
                {
                    stream.WriteByte(serializer.SerializeBoolToByte(false));
                    stream.Write(serializer.SerializeString(connectorEntry.Connector.Port.FunctionBlock.Guid));
                    stream.Write(serializer.SerializeUshort(connectorEntry.Connector.Port.FBAddress));

                }
                // The list entry data is written for owned and foreign connectors alike.
                serializer.Serialize(stream, connectorEntry);
            }
            if (_serializeCompatibility > 6 && VisibleBacnet)
            {
                stream.Write(serializer.SerializeUint(BacnetConfig.ObjectID));
                stream.Write(serializer.SerializeUint((uint)BacnetConfig.ObjectType));
            }
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Levels 2 to 7 share one code path in which optional fields are read according to the
            // level; any other first byte raises NotSupportedException.
            byte serializeCompatibility = (byte)stream.ReadByte();
            switch (serializeCompatibility)
            {
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                        Name = serializer.DeSerializeString(stream);
                        if (!serializer.COPYMODE)
                {
                    this.FBAddress = serializer.DeSerializeUshort(stream);
                    this.MAddress = serializer.DeSerializeUshort(stream);
                }
                freigabeExt = serializer.DeSerializeBool(stream);
                // The cached freigabeEuI is computed directly from the loaded flag and the block
                // flags, without VerifyFreigabeChanged, so no events, visual messages or
                // initialization happen here; the block has to be assigned before loading.
                freigabeEuI = freigabeExt && this.fb.FreigabeExt && this.fb.FreigabeInt;
                // Goes through the property setter, so it can reorder the schema's input ports and
                // raise GetValueIntervalChanged.
                this.GetValueInterval = serializer.DeSerializeCount(stream);
                ushort connectorCount = 0;
                // Level 2 data has no connector count, and ConnectorCount then keeps its current
                // value.
                if (serializeCompatibility > 2)
                {
                    if (serializeCompatibility < 4)
                        connectorCount = (byte)stream.ReadByte();
                    else
                        connectorCount = serializer.DeSerializeUshort(stream);
                }
                _byConfigType = (byte)stream.ReadByte();
                // Raised after the config type is known but before the connector count and the
                // connector data are applied.
                OnConfigChangedFb();
                if (serializeCompatibility > 4)
                    VisibleBacnet = serializer.DeSerializeBool(stream);
                if (serializeCompatibility > 5)
                    IsUsedOnVisualization = serializer.DeSerializeBool(stream);
                // Applied through the setter, which ignores 0 or values above 16 and only raises
                // ConnectorCountChanged; the setter does not resize any connector arrays itself.
                if (serializeCompatibility > 2)
                    ConnectorCount = connectorCount;

                uint connectorListCount = serializer.DeSerializeCount(stream);
                
                // Scratch connector and entry: data for a connector that is not found is read into
                // these, so the stream position still moves past its bytes and the following
                // connectors line up.
                PortConnector con = new PortConnector(this, 0, false, false, PortConnectorValueTypes.AI);
                PortConnectorEntry pce = new PortConnectorEntry(this, 0, con, false, false);
                for (int i = 0; i < (long)connectorListCount; i++)
                {
                    byte conId = (byte)stream.ReadByte();
                    bool SerializePort = serializer.DeSerializeBool(stream);
                    bool currentfound = false;
                    if (SerializePort)
                    {
                        // An owned connector is matched by ConID among the connectors whose Port
                        // is this port.
                        for (int j = 0, k = this.ConnectorList.Count; j < k; j++)
                        {
                            PortConnectorEntry currentPce = (PortConnectorEntry)this.ConnectorList.Get(j);
                            if (this == currentPce.Connector.Port 
                                && conId == currentPce.Connector.ConID)
                            {
                                
                                serializer.DeSerialize(stream, currentPce.Connector);
                                serializer.DeSerialize(stream, currentPce);
                                currentfound = true;
                                break;
                            }
                        }

                        if (!currentfound)
                        {
                            LogMfc.Debug("Port: " + conId.ToString() + "not found!");
                            serializer.DeSerialize(stream, con);
                            serializer.DeSerialize(stream, pce);
                        }
                    }
                    else
                    {
                        //Anhand der PortAdresse 
                        string fbGuid = serializer.DeSerializeString(stream);
                        // A foreign connector is matched by ConID together with the owner's
                        // FBAddress and block Guid, as written by Serialize; only the entry data
                        // follows in the stream.
                        uint fbPortAdd = serializer.DeSerializeUshort(stream);
                        for (int j = 0, k = this.ConnectorList.Count; j < k; j++)
                        {
                            PortConnectorEntry currentPce = (PortConnectorEntry)this.ConnectorList.Get(j);
                            if (currentPce.Connector.ConID == conId
                                && currentPce.Connector.Port.FBAddress == fbPortAdd
                                && currentPce.Connector.Port.FunctionBlock.Guid == fbGuid)
                            {
                                serializer.DeSerialize(stream, currentPce);
                                currentfound = true;
                                break;
                            }
                        }
                        if (!currentfound)
                        {
                            LogMfc.Debug("Port: " + fbGuid + "," + fbPortAdd.ToString() + "," + conId.ToString() + "not found!");
                            serializer.DeSerialize(stream, pce);
                        }
                    }
                }
                if (serializeCompatibility > 6 && VisibleBacnet)
                {
                        // A new config object is created each time; its Min, Max and decimal
                        // places are copied from Current, and only the object ID and type come
                        // from the stream.
                        this.BacnetConfig = new BacnetObjectConfig();
                    
                    BacnetConfig.DecimalPlaces = Current.DecimalPlaces;
                    BacnetConfig.Max = Current.Max;
                    BacnetConfig.Min = Current.Min;
                    BacnetConfig.ObjectID = serializer.DeSerializeUint(stream);
                    BacnetConfig.ObjectType = (BacnetObjectType)serializer.DeSerializeUint(stream);
                }

                // ConfigChanged is raised once after all fields and connectors have been loaded.
                OnConfigChanged();
                break;
                default:
                {
                    throw new NotSupportedException("Unknown Serialize Compatibility" + serializeCompatibility.ToString());
                }
            }
        }
        public void OnConfigChanged()
        {
            if (ConfigChangedEvent != null) ConfigChangedEvent(this);
        }
        internal void OnConfigChangedFb()
        {
            if (ConfigChangedFbEvent != null)
                ConfigChangedFbEvent(this);
        }


        /// <summary>
        /// Removes the connector from this port's list whatever its owner, disposes it and clears
        /// the caller's reference; a null reference is ignored.
        /// </summary>
        public void RemoveNewFeatureConnector(ref PortConnector connector)
        {
            if (connector != null)
            {
                ConnectorList.Remove(connector);
                connector.Dispose();
                connector = null;
            }
        }

    }

}
