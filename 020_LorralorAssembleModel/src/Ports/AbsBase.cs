/*
 * Two helpers that a port owns. AbsBaseMfc is a two-stage timed switch: when OnOffChanged reports
 * the input going off and its gates hold (activated, enabled, schema running, both durations at
 * least one second), a delay timer runs for DelaySEC. When it fires, the state turns on and a
 * runtime timer keeps it on for RuntimeSEC before switching off, raising StateChanged at each
 * edge. AlarmBaseMfc registers quit, alarm and either limit or invert connectors on the port and
 * keeps them in step with the source connector's value type. It writes the alarm connector's Max,
 * Min or a NullReasons value from the source. Many methods catch exceptions and report them
 * through MsgMfc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using System.Threading;
using System.IO;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Timed switch for one port. isOff holds the last input state reported to OnOffChanged and
    /// isOn the output state. isActive and freigabeAbs gate whether any timer may start. Both timer
    /// callbacks take the port monitor before touching this state.
    /// </summary>
    public class AbsBaseMfc : IDisposable
    {
        /// <summary>
        /// Durations are kept in ticks of 100 ns but set only in whole seconds through DelaySEC and
        /// RuntimeSEC. The start value of zero keeps StartDelay and OnOffChanged from starting
        /// anything, since both require at least one second.
        /// </summary>
        long delayTicks = 0L;
        long runtimeTicks = 0L;
        PortBaseMfc port;
        TimerMfc delayTimer;
        TimerMfc runtimeTimer;
        bool isOff;
        RssEventHandler stateChanged;
        bool isOn;
        bool isActive;
        bool freigabeAbs;

        public AbsBaseMfc(PortBaseMfc port)
        {
            this.port = port;
            delayTimer = new TimerMfc(new TimerCallback(OnDelayElapsed), null);
            delayTimer.Name = ck.yj(-1314700899);
            runtimeTimer = new TimerMfc(new TimerCallback(OnRuntimeElapsed), null);
            runtimeTimer.Name = ck.yj(-1314700914);
        }
        public uint DelaySEC
        {
            // Integer division truncates, e.g. 25,000,000 ticks reads back as 2. Values written
            // through the setter are whole seconds, so they round-trip exactly.
            get { return (uint)(delayTicks / TimeSpan.TicksPerSecond); }
            set
            {
                // Widening to long before multiplying keeps the product from overflowing: even
                // 4,294,967,295 s times 10,000,000 fits in a long. StartDelay then arms the delay
                // only if the input is already off and every gate holds.
                delayTicks = ((long)value) * TimeSpan.TicksPerSecond;
                StartDelay();
            }
        }
        public uint RuntimeSEC
        {
            get { return (uint)(runtimeTicks / TimeSpan.TicksPerSecond); }
            set
            {
                // Same conversion as DelaySEC. The runtime timer is not restarted here, so only
                // the next on phase uses the new value; StartDelay may arm the delay as with
                // DelaySEC.
                runtimeTicks = ((long)value) * TimeSpan.TicksPerSecond;
                StartDelay();
            }
        }
        public event RssEventHandler StateChanged
        {
            add { stateChanged += value; }
            remove { stateChanged -= value; }
        }
        /// <summary>
        /// Raises StateChanged with this instance as sender, after isOn has changed.
        /// </summary>
        protected void SignalStateChanged()
        {
            if (stateChanged != null) stateChanged(this);
        }
        public bool StateIsOn { get { return isOn; } }
        /// <summary>
        /// Only a real change acts. Enabling tries to arm the delay. Disabling stops a pending
        /// delay and the runtime timer, and switches an on state off.
        /// </summary>
        public bool FreigabeAbs
        {
            get { return freigabeAbs; }
            set
            {
                if (freigabeAbs != value)
                {
                    freigabeAbs = value;
                    if (freigabeAbs)
                    {
                        StartDelay();
                        return;
                    }
                    if (delayTimer.IsRunning) delayTimer.Stop();
                    // isOn is checked as well, so an on state is cleared even when the runtime
                    // timer no longer reports running.
                    if (runtimeTimer.IsRunning || isOn)
                    {
                        runtimeTimer.Stop();
                        if (isOn) SwitchOff();
                    }
                }
            }
        }
        /// <summary>
        /// Delay expiry starts the on phase, but only while the schema runs; otherwise the callback
        /// does nothing and isOn stays false.
        /// </summary>
        private void OnDelayElapsed(object state)
        {
            port.PortMonitorEnter();
            try
            {
                if (port.FunctionBlock.Schema.IsRunning)
                {
                    if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314700879));
                    // The runtime end is the delay timer's StartTicks plus runtimeTicks, not the
                    // current time plus runtimeTicks, so it does not move with when this callback
                    // ran.
                    runtimeTimer.Startticks(delayTimer.StartTicks + runtimeTicks);
                    isOn = true;
                    SignalStateChanged();
                }
            }
            catch (Exception x)
            {
                // The exception is reported here so it does not leave the timer callback; finally
                // releases the monitor on every path.
                MsgMfc.SendMessage(this, SystemMessageId.PortComputeValueFailed, x, true);
            }
            finally
            {
                port.PortMonitorExit();
            }
        }
        /// <summary>
        /// Runtime expiry, under the same monitor as the delay callback.
        /// </summary>
        private void OnRuntimeElapsed(object state)
        {
            port.PortMonitorEnter();
            try
            {
                SwitchOff();
            }
            catch (Exception x)
            {
                MsgMfc.SendMessage(this, SystemMessageId.PortComputeValueFailed, x, true);
            }
            finally
            {
                port.PortMonitorExit();
            }
        }
        /// <summary>
        /// Clears isOn and raises the event only while the schema runs. With the schema stopped,
        /// isOn keeps its value and no event is raised.
        /// </summary>
        private void SwitchOff()
        {
            if (port.FunctionBlock.Schema.IsRunning)
            {
                if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314700965));
                isOn = false;
                SignalStateChanged();
            }
        }
        public void Activate()
        {
            // Takes the enable state from the port's FreigabeEuI.
            Activate(port.FreigabeEuI);
        }
        public void Activate(bool bFreigabeAbs)
        {
            try
            {
                if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314700986) + bFreigabeAbs);
                // The field is written directly, bypassing the FreigabeAbs setter. Activating
                // therefore never arms or stops a timer and never switches an on state off; Resume
                // or a later OnOffChanged does the arming.
                this.freigabeAbs = bFreigabeAbs;
                this.isActive = true;
            }
            catch (Exception x)
            {
                MsgMfc.SendExceptionMessage(port, ck.yj(-1314700960), x);
            }
        }
        /// <summary>
        /// Re-arms after Suspend. The delay counts afresh from now, and StartDelay still requires
        /// the input to be off and the schema running.
        /// </summary>
        internal void Resume()
        {
            if (isActive && freigabeAbs)
            {
                StartDelay();
            }
        }
        /// <summary>
        /// Stops both timers without clearing isOn, so an on state stays set. Nothing is stopped
        /// when the port, function block, schema or command queue is missing.
        /// </summary>
        internal void Suspend()
        {
            if (isActive && port != null && port.FunctionBlock != null)
            {
                if (port.FunctionBlock.Schema != null && port.FunctionBlock.Schema.CommandQueue != null)
                {
                    delayTimer.Stop();
                    runtimeTimer.Stop();
                }
            }
        }
        public void Dispose()
        {
            // Timers are released first, then Deactivate runs while port is still set. Dropping
            // port makes a second call skip Deactivate.
            runtimeTimer.Dispose();
            delayTimer.Dispose();
            if (port != null)
            {
                Deactivate();
                port = null;
            }
        }
        /// <summary>
        /// Clearing isActive blocks new starts in StartDelay and OnOffChanged. Timers already
        /// running are not stopped here.
        /// </summary>
        public void Deactivate()
        {
            try
            {
                if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314701025));
                isActive = false;
            }
            catch (Exception x)
            {
                MsgMfc.SendExceptionMessage(port, ck.yj(-1314700997), x);
            }
        }
        private void StartDelay()
        {
            // Every gate must hold, and the input must currently be off; isOff is the state last
            // passed to OnOffChanged. With DelaySEC 5 the delay is due 50,000,000 ticks after this
            // call.
            if (isActive && freigabeAbs && port.FunctionBlock.Schema.IsRunning && delayTicks >= TimeSpan.TicksPerSecond && runtimeTicks >= TimeSpan.TicksPerSecond)
                if (isOff)
                {
                    if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314701012));
                    delayTimer.Startticks(DateTime.Now.Ticks + delayTicks);
                }
        }
        /// <summary>
        /// Reacts only to edges of the input. An on-to-off edge starts the delay. An off-to-on edge
        /// stops a pending delay but leaves a running on phase to end on its runtime timer.
        /// Repeating the same state only traces.
        /// </summary>
        public void OnOffChanged(bool bIsOff)
        {
            try
            {
                if (isActive && FreigabeAbs && port.FunctionBlock.Schema.IsRunning && delayTicks >= TimeSpan.TicksPerSecond && runtimeTicks >= TimeSpan.TicksPerSecond)
                    if (bIsOff)
                    {
                        if (!isOff)
                        {
                            if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314700552) + isOn);
                            delayTimer.Startticks(DateTime.Now.Ticks + delayTicks);
                        }
                        else if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314700653) + isOn);
                    }
                    else
                    {
                        if (isOff)
                        {
                            if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314700625) + isOn);
                            delayTimer.Stop();
                        }
                        else if (port.Trace) MsgMfc.SendTraceMessage(this, ck.yj(-1314700679) + isOn);
                    }
                // Stored even when a gate fails, so a later StartDelay or Resume sees the real
                // input state.
                isOff = bIsOff;
            }
            catch (Exception x)
            {
                MsgMfc.SendMessage(this, SystemMessageId.PortComputeValueFailed, x, true);
            }

        }
        /// <summary>
        /// Delay first, then runtime, as whole-second counts; DeSerialize reads in the same order.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            serializer.SerializeCount(stream, DelaySEC);
            serializer.SerializeCount(stream, RuntimeSEC);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // Goes through the property setters, so loading also tries StartDelay after each
            // value.
            DelaySEC = serializer.DeSerializeCount(stream);
            RuntimeSEC = serializer.DeSerializeCount(stream);
        }
    }

    /// <summary>
    /// Alarm logic attached to one source connector of a port. Connectors are created here but
    /// become visible only once added to port.ConnectorList. Whether the Quit connector is listed
    /// marks whether this alarm is currently registered.
    /// </summary>
    public class AlarmBaseMfc : IDisposable
    {
        private PortConnector pcSource;
        private PortConnector pcQuit;
        private PortConnector pcAlarm;
        private PortConnector pcAMin;
        private PortConnector pcAMax;
        private PortConnector pcHysterese;
        private PortConnector pcInvert4Flash;
        private PortBaseMfc port;
        /// <summary>
        /// activated gates Recompute. stopped makes source changes be ignored, while quit and
        /// invert changes still recompute.
        /// </summary>
        private bool activated = false;
        private bool stopped = false;

        public AlarmBaseMfc(PortConnector pcCurrent)
        {
            port = pcCurrent.Port;
            pcSource = pcCurrent;
            pcQuit = new PortConnector(port, (byte)Connectors.Quit, false, false, PortConnectorValueTypes.Boolean);
            pcQuit.CanChangeLimits = false;
            pcQuit.Send2Flash = true;
            pcAlarm = new PortConnector(port, (byte)Connectors.Alarm, false, true, PortConnectorValueTypes.Boolean);
            pcAlarm.CanChangeLimits = false;
            pcAlarm.Send2Flash = true;
            // Only the set matching the source type is created up front. Activate creates any that
            // are still missing for the type it is given.
            if (pcSource.ValueType == PortConnectorValueTypes.Number) CreateNumberConnectors();
            if (pcSource.ValueType == PortConnectorValueTypes.Boolean) CreateInvertConnector();
            Activate(pcSource.ValueType);
        }
        /// <summary>
        /// Aligns the listed connectors with valueType. It creates missing ones, removes the other
        /// type's set, and refreshes number limits when already registered. On the first
        /// registration, marked by Quit being absent, it adds quit and alarm and hooks both change
        /// handlers, so they are subscribed once per activation.
        /// </summary>
        public void Activate(PortConnectorValueTypes valueType)
        {
            try
            {
                if (valueType == PortConnectorValueTypes.Number && pcAMax == null) CreateNumberConnectors();
                if (valueType == PortConnectorValueTypes.Boolean && pcInvert4Flash == null) CreateInvertConnector();
                // A listed AMin connector means the number set is registered.
                if (valueType != PortConnectorValueTypes.Number && port.ConnectorList.FindConnectorByConID((byte)Connectors.AMin) != null)
                {
                    port.ConnectorList.Remove(pcAMax);
                    port.ConnectorList.Remove(pcAMin);
                    port.ConnectorList.Remove(pcHysterese);
                }
                if (valueType != PortConnectorValueTypes.Boolean && port.ConnectorList.FindConnectorByConID((byte)Connectors.Invers) != null)
                {
                    port.ConnectorList.Remove(pcInvert4Flash);
                }
                if (port.ConnectorList.FindConnectorByConID((byte)Connectors.Quit) != null)
                {
                    if (valueType == PortConnectorValueTypes.Number)
                    {
                        // Limits follow the source range. Hysteresis runs from 0 to one tenth of
                        // the source span, e.g. a 0..100 source gives 0..10.
                        pcAMax.SetValueTypeAndLimitsLike(pcSource);
                        pcAMin.SetValueTypeAndLimitsLike(pcSource);
                        pcHysterese.SetValueTypeOrLimits(pcSource.ValueType, 0, (pcSource.Max - pcSource.Min) / 10, 1, true);
                    }
                }
                else
                {
                    port.ConnectorList.Add(pcQuit);
                    port.ConnectorList.Add(pcAlarm);
                    port.AddConfigChangedFbHandler(OnPortConfigChanged);
                    pcSource.ValueTypeChanged += new RssEventHandler(OnSourceValueTypeChanged);
                }
                if (valueType == PortConnectorValueTypes.Number)
                {
                    port.ConnectorList.Add(pcAMin);
                    port.ConnectorList.Add(pcAMax);
                    port.ConnectorList.Add(pcHysterese);
                }
                if (valueType == PortConnectorValueTypes.Boolean)
                {
                    port.ConnectorList.Add(pcInvert4Flash);
                }
                activated = true;
            }
            catch (Exception x)
            {
                MsgMfc.SendExceptionMessage(port, ck.yj(-1314700960), x);
            }
        }

        /// <summary>
        /// Only KNXIn and Temperature ports derive a new value type from their configuration; every
        /// other port type ignores config changes here.
        /// </summary>
        private void OnPortConfigChanged(object b)
        {
            if (port.PortType == PortTypes.KNXIn || port.PortType == PortTypes.Temperature)
            {
                PortConnectorValueTypes valueType = GetValueType(port);
                Activate(valueType);
            }
        }

        /// <summary>
        /// Temperature with ConfigType 4 and KNXIn with ConfigType 1 map to Boolean. Every other
        /// config value and port type maps to Number.
        /// </summary>
        private PortConnectorValueTypes GetValueType(PortBaseMfc pb)
        {
            switch (pb.PortType)
            {
                case PortTypes.Temperature:
                    if (pb.ConfigType == 4) return PortConnectorValueTypes.Boolean;
                    return PortConnectorValueTypes.Number;
                case PortTypes.KNXIn:
                    if (pb.ConfigType == 1) return PortConnectorValueTypes.Boolean;
                    return PortConnectorValueTypes.Number;
            }
            return PortConnectorValueTypes.Number;
        }

        /// <summary>
        /// Deactivate unregisters first, then each owned connector is handed to the port for
        /// disposal. The source connector is not disposed; only the reference is dropped.
        /// </summary>
        public void Dispose()
        {
            if (port != null)
            {
                Deactivate();
                port.DisposeConnector(ref pcAMin);
                port.DisposeConnector(ref pcAMax);
                port.DisposeConnector(ref pcHysterese);
                port.DisposeConnector(ref pcInvert4Flash);
                port.DisposeConnector(ref pcAlarm);
                port.DisposeConnector(ref pcQuit);
                port = null;
            }
            if (pcSource != null)
            {
                pcSource = null;
            }
        }
        /// <summary>
        /// Undoes Activate only while Quit is still listed, so a repeated call does nothing. Which
        /// optional connectors are removed depends on the source's current value type; a String
        /// source removes all four.
        /// </summary>
        public void Deactivate()
        {
            try
            {
                if (port.ConnectorList.FindConnectorByConID((byte)Connectors.Quit) != null)
                {
                    if (pcSource.ValueType == PortConnectorValueTypes.String)
                    {
                        if (pcAMin != null) port.ConnectorList.Remove(pcAMin);
                        if (pcAMax != null) port.ConnectorList.Remove(pcAMax);
                        if (pcHysterese != null) port.ConnectorList.Remove(pcHysterese);
                        if (pcInvert4Flash != null) port.ConnectorList.Remove(pcInvert4Flash);
                    }
                    if (pcSource.ValueType == PortConnectorValueTypes.Number)
                    {
                        if (pcAMin != null) port.ConnectorList.Remove(pcAMin);
                        if (pcAMax != null) port.ConnectorList.Remove(pcAMax);
                        if (pcHysterese != null) port.ConnectorList.Remove(pcHysterese);
                    }
                    if (pcSource.ValueType == PortConnectorValueTypes.Boolean)
                    {
                        if (pcInvert4Flash != null) port.ConnectorList.Remove(pcInvert4Flash);
                    }
                    // Removing with a fresh delegate works because delegate removal matches on
                    // target and method, not on the instance.
                    pcSource.ValueTypeChanged -= new RssEventHandler(OnSourceValueTypeChanged);
                    port.RemoveConfigChangedFbHandler(OnPortConfigChanged);
                    port.ConnectorList.Remove(pcAlarm);
                    port.ConnectorList.Remove(pcQuit);
                    activated = false;
                }
            }
            catch (Exception x)
            {
                MsgMfc.SendExceptionMessage(port, ck.yj(-1314700997), x);
            }
        }
        /// <summary>
        /// Byte connector IDs used to create the connectors and to find them with
        /// FindConnectorByConID.
        /// </summary>
        public enum Connectors : byte
        {
            Quit = 3,
            Alarm = 4,
            AMin = 5,
            AMax = 6,
            Hysterese = 8,
            Invers = 10
        }
        
        private void CreateNumberConnectors()
        {
            // AMin and AMax take the source's decimal places and range. Hysteresis has one decimal
            // place, a range of 0 to a tenth of the source span and starts at 0. None of them is
            // listed yet; callers add them.
            pcAMin = new PortConnector(port, (byte)Connectors.AMin, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, pcSource.DecimalPlaces, pcSource.Min, pcSource.Max));
            pcAMin.Send2Flash = true;
            pcAMin.CanChangeLimits = false;
            pcAMax = new PortConnector(port, (byte)Connectors.AMax, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, pcSource.DecimalPlaces, pcSource.Min, pcSource.Max));
            pcAMax.Send2Flash = true;
            pcAMax.CanChangeLimits = false;
            pcHysterese = new PortConnector(port, (byte)Connectors.Hysterese, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, (pcSource.Max - pcSource.Min) / 10));
            pcHysterese.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            pcHysterese.Value = 0;
            pcHysterese.Send2Flash = true;
        }
        private void CreateInvertConnector()
        {
            // Starts at 0, which ComputeAlarm treats as not inverted; callers add it to the list.
            pcInvert4Flash = new PortConnector(port, (byte)Connectors.Invers, false, false, new PortConnectorValues(PortConnectorValueTypes.Boolean, 0, 0, 100));
            pcInvert4Flash.Send2Flash = true;
            pcInvert4Flash.CanChangeLimits = false;
            pcInvert4Flash.Value = 0;
        }
        /// <summary>
        /// Swaps the connector set when the source changes between Number and Boolean, recomputing
        /// after each swap. Other value types leave the connectors as they are.
        /// </summary>
        private void OnSourceValueTypeChanged(object b)
        {
            if (pcSource.ValueType == PortConnectorValueTypes.Number)
            {
                if (pcInvert4Flash != null)
                {
                    port.DisposeConnector(ref pcInvert4Flash);
                    ComputeAlarm();
                }
                if (pcAMax == null)
                {
                    CreateNumberConnectors();
                    port.ConnectorList.Add(pcAMin);
                    port.ConnectorList.Add(pcAMax);
                    port.ConnectorList.Add(pcHysterese);
                    ComputeAlarm();
                }
            }
            else if (pcSource.ValueType == PortConnectorValueTypes.Boolean)
            {
                if (pcAMax != null)
                {
                    port.DisposeConnector(ref pcAMin);
                    port.DisposeConnector(ref pcAMax);
                    port.DisposeConnector(ref pcHysterese);
                    ComputeAlarm();
                }
                if (pcInvert4Flash == null)
                {
                    CreateInvertConnector();
                    port.ConnectorList.Add(pcInvert4Flash);
                    ComputeAlarm();
                }
            }
        }
        internal void Recompute()
        {
            // Does nothing before Activate has completed or after Deactivate.
            if (this.activated)
            {
                this.ComputeAlarm();
            }
        }

        internal void Reinitialize()
        {
        }

        /// <summary>
        /// The alarm follows its source from the schema's start until it stops.
        /// </summary>
        public void StartMonitoring()
        {
            // Recomputing at once makes the alarm reflect the source value it reached while
            // stopped.
            stopped = false;
            Recompute();
        }

        public void StopMonitoring()
        {
            // Only source changes are ignored while stopped. Quit, invert, OnFreigabeChanged and
            // Recompute still update the alarm.
            stopped = true;
        }

        /// <summary>
        /// Dispatches by reference identity. Changes on the limit or hysteresis connectors do not
        /// recompute here.
        /// </summary>
        public void ConnectorValueChanged(PortConnector connector)
        {
            try
            {
                if (connector == pcSource)
                {
                    if (stopped)
                        return;
                    ComputeAlarm();
                    return;
                }
                if (connector == pcQuit)
                {
                    ComputeAlarm();
                    return;
                }
                if (connector == pcInvert4Flash)
                {
                    ComputeAlarm();
                    return;
                }
            }
            catch (Exception x)
            {
                MsgMfc.SendCVCException(connector, x);
            }
        }

        public void OnFreigabeChanged()
        {
            // With the port's enable off, the alarm gets NullReasons.glInaktiv instead of a
            // computed value.
            if (!port.FreigabeEuI)
            {
                pcAlarm.Value = NullReasons.glInaktiv;
                return;
            }
            ComputeAlarm();
        }

        private void ComputeAlarm()
        {
            try
            {
                // An alarm counts as on when its value equals its own Max.
                bool alarm = pcAlarm.Value.HasValue && pcAlarm.Value.Value == pcAlarm.Max;
                if (pcAlarm.Value.HasValue && pcAlarm.Value.Value == pcAlarm.Max)
                {
                    // While the alarm is on and Quit is above zero, the alarm is left unchanged.
                    if (pcQuit.Value.HasValueGT0)
                    {
                        return;
                    }
                }
                bool bAlarm = false;
                if (pcSource.ValueType == PortConnectorValueTypes.Number)
                {
                    if ((pcAMax != null) && (pcAMin != null))
                        if ((pcAMax.Value.HasValue) || (pcAMin.Value.HasValue))
                        {
                            double dbHys = 0;
                            // Hysteresis applies only while the alarm is on, narrowing the band
                            // the source must re-enter to clear it. With AMin 10, AMax 50 and
                            // hysteresis 2, the alarm clears only once the source is at least 12
                            // and at most 48.
                            if (alarm)
                            {
                                if (pcHysterese.Value.HasValueGT0)
                                {
                                    dbHys = pcHysterese.Value.Value;
                                }
                            }
                            // With both limits set, both sides are checked; with one, only that
                            // side. A source without a value gives NullReasons.gtICS.
                            if ((pcAMin.Value.HasValue) && (pcAMax.Value.HasValue))
                            {
                                if (pcSource.Value.HasValue)
                                {
                                    bAlarm = (pcSource.Value.Value < pcAMin.Value.Value + dbHys) || ((DoubleN)pcSource.Value.Value > pcAMax.Value - (DoubleN)dbHys);
                                }
                                else {
                                    pcAlarm.Value = NullReasons.gtICS;
                                    return;
                                }
                            }
                            else if (pcAMin.Value.HasValue)
                            {
                                if (pcSource.Value.HasValue)
                                {
                                    bAlarm = (pcSource.Value.Value < pcAMin.Value.Value + dbHys);
                                }
                                else
                                {
                                    pcAlarm.Value = NullReasons.gtICS;
                                    return;
                                }
                            }
                            else
                            {
                                if (pcSource.Value.HasValue)
                                {
                                    bAlarm = ((DoubleN)pcSource.Value.Value > pcAMax.Value - (DoubleN)dbHys);
                                }
                                else
                                {
                                    pcAlarm.Value = NullReasons.gtICS;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // No limit has a value: the alarm gets EnOnll.
                            pcAlarm.Value = NullReasons.EnOnll;
                            return;
                        }
                    else
                    {
                        // The limit connectors do not exist: the alarm also gets EnOnll.
                        pcAlarm.Value = NullReasons.EnOnll;
                        return;
                    }
                }
                else if (pcSource.ValueType == PortConnectorValueTypes.Boolean)
                {
                    // An invert flag above zero flips the boolean test.
                    if (pcInvert4Flash != null && pcInvert4Flash.Value.HasValueGT0)
                        bAlarm = !pcSource.Value.HasValueGT0;
                    else bAlarm = pcSource.Value.HasValueGT0;
                }
                else {
                    // Source types other than Number and Boolean give NullReasons.vnt23.
                    pcAlarm.Value = NullReasons.vnt23;
                    return;
                }
                // The alarm connector's own Max and Min stand for on and off.
                if (bAlarm) { pcAlarm.Value = pcAlarm.Max; }
                else pcAlarm.Value = pcAlarm.Min;
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(port, ck.yj(-1314700779), ex);
            }
        }

        public string GetAlarmMinValue()
        {
            // Empty string when no limit connectors exist, as for a boolean source.
            if (pcAMin != null) return pcAMin.Value.ToString();
            return string.Empty;
        }

        public string GetAlarmMaxValue()
        {
            if (pcAMax != null) return pcAMax.Value.ToString();
            return string.Empty;
        }
    }
}
