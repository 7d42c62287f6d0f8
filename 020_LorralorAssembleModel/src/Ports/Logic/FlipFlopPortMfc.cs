/*
 * Configurable flip-flop port that works as an RS flip-flop, a D latch, a monoflop or an astable
 * multivibrator, chosen by ConfigType. The ConfigChanged handler reshapes ConnectorList to the
 * connectors of the chosen type; when connectors are already wired, it instead infers ConfigType
 * from the connectors present. ConnectorValueChanged routes SetVal and Reset changes to
 * ComputeResult, and Input and InputOff changes to their own handlers. For monoflop and astable
 * operation, ComputeResult opens an on phase stamped in _ton and arms a one-shot TimerMfc; its
 * callback TimerCB ends that phase, opens the off phase in _toff and, for the astable type,
 * alternates between the two. The paths that change state run under the port monitor.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /* Remarks
     * Connectors Order:
     * Current
     * SetVal
     * Reset
     * Input
     * InputOff
     * OnTime
     * OffTime
     * 
     * Connectors not needed by the current config type are removed in the config changed event handler.
     *  */
    public class FlipFlopPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        /// <summary>
        /// The ConfigChanged handler looks connectors up by these IDs to infer the type, so each ID
        /// must stay distinct.
        /// </summary>
        public enum Connectors : byte
        {
            Current = 1,
            SetVal = 11,
            Reset = 12,
            Input = 13,
            OnTime = 14,
            OffTime = 15,
            InputOff = 16,
        }

        /// <summary>
        /// SetVal acts in every type. The ConfigChanged handler keeps Reset for RS and DLatch;
        /// Input and InputOff for DLatch, Monoflop and AStabMul; OnTime for Monoflop and AStabMul;
        /// and OffTime only for AStabMul.
        /// </summary>
        public PortConnector SetVal;
        public PortConnector InputOff;
        public PortConnector Reset;
        public PortConnector Input;


        public PortConnector OnTime;
        public PortConnector OffTime;
        /// <summary>
        /// Used as a one-shot timer: TimerCB stops it on every call and re-arms it only when
        /// another deadline is needed.
        /// </summary>
        TimerMfc _timer;

        /**
         * Context Variables
         * */
        DateTime _ton = DateTime.MinValue;
        /// <summary>
        /// _ton, declared just above, and _toff mark the start of the current on or off phase, and
        /// DateTime.MinValue means that phase is inactive. ComputeResult, TimerCB and ResetTonToff
        /// each leave at most one of the two set.
        /// </summary>
        DateTime _toff = DateTime.MinValue;

        /// <summary>
        /// Running total of the connectors actually added over all known config changes.
        /// ConnectorsRemoved, by contrast, holds only those removed by the latest known change.
        /// </summary>
        public int ConnectorsAdded = 0;
        public PortConnector[] ConnectorsRemoved = null;

        /// <summary>
        /// Set only on the known-config path of the ConfigChanged handler.
        /// </summary>
        public string ConfigTypeName;

        /// <summary>
        /// Format version written in front of the base data. DeSerialize accepts only the value 1.
        /// </summary>
        byte versionChecker = 1;

        public FlipFlopPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.FlipFlop)
        {
            Current = new PortConnector(this, (byte)Connectors.Current);
            Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Boolean, PortConnectorValueTypes.Number };
            Current.CanChangeLimits = true;
            ConfigChanged += new RssEventHandler(FlipFlopPortMfc_ConfigChanged);

            SetVal = new PortConnector(this, (byte)Connectors.SetVal, true);
            SetVal.CanChangeLimits = false;
            Reset = new PortConnector(this, (byte)Connectors.Reset, true);
            Reset.CanChangeLimits = false;
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, int.MaxValue));
            Input.Value = Input.Min;
            Input.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Boolean, PortConnectorValueTypes.Number };
            Input.CanChangeLimits = true;
            InputOff = new PortConnector(this, (byte)Connectors.InputOff, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, int.MaxValue));
            // InputOff is initialised from Input.Min; both were built with the same
            // PortConnectorValues arguments.
            InputOff.Value = Input.Min;
            InputOff.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Boolean, PortConnectorValueTypes.Number };
            InputOff.CanChangeLimits = true;
            // OnTime and OffTime are used as seconds: they feed the AddSeconds deadlines and the
            // elapsed-time comparisons in ComputeResult and TimerCB.
            OnTime = new PortConnector(this, (byte)Connectors.OnTime, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 1, int.MaxValue));
            OnTime.Send2Flash = true;
            OnTime.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            OffTime = new PortConnector(this, (byte)Connectors.OffTime, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 1, int.MaxValue));
            OffTime.Send2Flash = true;
            OffTime.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };

            //Connectors must be added in the correct order. See documentation in the header of this class.
            ConnectorList.Add(Current);
            ConnectorList.Add(SetVal);
            ConnectorList.Add(Reset);
            ConnectorList.Add(Input);
            ConnectorList.Add(InputOff);
            ConnectorList.Add(OnTime);
            ConnectorList.Add(OffTime);            

            // The callback receives a null state. The timer is not started here, only by
            // StartTimer.
            _timer = new TimerMfc(new System.Threading.TimerCallback(TimerCB), null);
            _timer.Name = "FlipFlopPortMfc.timer:FBaddr:" + Name;
        }

        private void FlipFlopPortMfc_ConfigChanged(object sender)
        {
            // Only Add and Remove calls that return true are recorded, in connectorsAdded and
            // connectorsRemoved.
            int connectorsAdded = 0;
            ArrayList connectorsRemoved = new ArrayList(3);
            bool knownConfig = true;

            // If any of these connectors is wired (SetVal is not checked), the list is left as it
            // is and the type is inferred further down.
            if (Input.IsConnected || InputOff.IsConnected || Current.IsConnected || Reset.IsConnected || OffTime.IsConnected || OnTime.IsConnected)
            {
                knownConfig = false;//New value type will be set while replacing config is possible in new codition
            }
            else
            {
                // Each case removes the connectors its type does not use and adds the ones it
                // does. Example for Monoflop: if Remove(OffTime) returns false and the other four
                // calls return true, ConnectorsRemoved becomes [Reset] and ConnectorsAdded grows
                // by 3.
                switch ((FlipFlopPortTypes)ConfigType)
                {
                    case FlipFlopPortTypes.RS:
                        if (ConnectorList.Remove(OffTime))
                        {
                            connectorsRemoved.Add(OffTime);
                        }
                        if (ConnectorList.Remove(OnTime))
                        {
                            connectorsRemoved.Add(OnTime);
                        }
                        if (ConnectorList.Remove(Input))
                        {
                            connectorsRemoved.Add(Input);
                        }
                        if (ConnectorList.Remove(InputOff))
                        {
                            connectorsRemoved.Add(InputOff);
                        }
                        if (ConnectorList.Add(Reset))
                        {
                            connectorsAdded++;
                        }
                        if (!FunctionBlock.Schema.IsLoading)//if its loading value type we be negotiate other wise it may show error
                        {
                            // RS makes Current Boolean. The three other cases make it Number with
                            // int.MinValue and int.MaxValue as arguments.
                            Current.SetValueTypeOrLimits(PortConnectorValueTypes.Boolean, 0, 100, 0, true);
                        }
                        break;
                    case FlipFlopPortTypes.DLatch:
                        if (ConnectorList.Remove(OffTime))
                        {
                            connectorsRemoved.Add(OffTime);
                        }
                        if (ConnectorList.Remove(OnTime))
                        {
                            connectorsRemoved.Add(OnTime);
                        }
                        if (ConnectorList.Add(Reset))
                        {
                            connectorsAdded++;
                        }
                        if (ConnectorList.Add(Input))
                        {
                            connectorsAdded++;
                        }
                        if (ConnectorList.Add(InputOff))
                        {
                            connectorsAdded++;
                        }
                        if (!FunctionBlock.Schema.IsLoading)//if its loading value type we be negotiate other wise it may show error
                        {
                            Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, int.MinValue, int.MaxValue, 3, true);
                        }
                        break;
                    case FlipFlopPortTypes.Monoflop:
                        if (ConnectorList.Remove(OffTime))
                        {
                            connectorsRemoved.Add(OffTime);
                        }
                        if (ConnectorList.Remove(Reset))
                        {
                            connectorsRemoved.Add(Reset);
                        }
                        if (ConnectorList.Add(Input))
                        {
                            connectorsAdded++;
                        }
                        if (ConnectorList.Add(InputOff))
                        {
                            connectorsAdded++;
                        }
                        if (ConnectorList.Add(OnTime))
                        {
                            connectorsAdded++;
                        }
                        if (!FunctionBlock.Schema.IsLoading)//if its loading value type we be negotiate other wise it may show error
                        {
                            Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, int.MinValue, int.MaxValue, 3, true);
                        }
                        break;
                    case FlipFlopPortTypes.AStabMul:
                        if (ConnectorList.Remove(Reset))
                        {
                            connectorsRemoved.Add(Reset);
                        }
                        if (ConnectorList.Add(Input))
                        {
                            connectorsAdded++;
                        }
                        if (ConnectorList.Add(InputOff))
                        {
                            connectorsAdded++;
                        }
                        if (ConnectorList.Add(OnTime))
                        {
                            connectorsAdded++;
                        }
                        if (ConnectorList.Add(OffTime))
                        {
                            connectorsAdded++;
                        }
                        if (!FunctionBlock.Schema.IsLoading)//if its loading value type we be negotiate other wise it may show error
                        {
                            Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, int.MinValue, int.MaxValue, 3, true);
                        }
                        break;
                }
            }
            // A ConfigType not listed in the switch changes nothing but still counts as known.
            // ConfigTypeName becomes the enum's numeric text and ConnectorsRemoved an empty array.
            if (knownConfig)
            {
                ConfigTypeName = ((FlipFlopPortTypes)ConfigType).ToString();
                ConnectorsAdded += connectorsAdded;
                ConnectorsRemoved = (PortConnector[])connectorsRemoved.ToArray(typeof(PortConnector));
                return;
            }
            //Detect current config
            if (ConnectorList.FindConnectorByConID((byte)Connectors.OffTime) != null)
            {
                ConfigType = (byte)FlipFlopPortTypes.AStabMul;
            }
            else if (ConnectorList.FindConnectorByConID((byte)Connectors.OnTime) != null)
            {
                ConfigType = (byte)FlipFlopPortTypes.Monoflop;
            }
            else if (ConnectorList.FindConnectorByConID((byte)Connectors.Input) != null)
            {
                ConfigType = (byte)FlipFlopPortTypes.DLatch;
            }
            else
                ConfigType = (byte)FlipFlopPortTypes.RS;
        }


        /* _ton/_toff will be reset in case the status changes in FF monoflop/AStab during delay period */
        void ResetTonToff()
        {
            _ton = DateTime.MinValue;
            _toff = DateTime.MinValue;
        }

        #region Mfc methods

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            // Both phases are cleared on every start, so a phase left over from before
            // SchemaStopping is forgotten. If the block is released and the schema is already
            // running, the result is computed at once.
            ResetTonToff();            
            if (FreigabeEuI)
            {
                if (FunctionBlock.Schema.IsRunning)
                    ComputeResult();
            }
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            // The timer is stopped before Current is set to its resting value: InputOff, or
            // Current's minimum when InputOff has no value.
            StopTimer();
            if (InputOff.Value.HasValue)
                Current.Value = InputOff.Value;
            else
                Current.Value = Current.Min;
        }

        public override void Dispose()
        {
            _timer.Dispose();
            // Delegate equality compares target and method, so this new delegate instance detaches
            // the handler that the constructor added.
            ConfigChanged -= new RssEventHandler(FlipFlopPortMfc_ConfigChanged);
            DisposeConnector(ref SetVal);
            DisposeConnector(ref Reset);
            DisposeConnector(ref Input);
            DisposeConnector(ref InputOff);
            DisposeConnector(ref OnTime);
            DisposeConnector(ref OffTime);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                // Changes to OnTime and OffTime reach only the base class; their new values are
                // read at the next ComputeResult or TimerCB. An exception from any branch is
                // reported through SendCVCException and not rethrown.
                if (connector == SetVal || connector == Reset)
                {
                    ComputeResult();
                }
                else if (connector == Input)
                {
                    Input_Changed();
                }
                else if (connector == InputOff)
                {
                    InputOff_Changed();
                }
            }
            catch (Exception exp)
            {
                MsgMfc.SendCVCException(connector, exp);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private void Input_Changed()
        {
            // These gates run before the monitor is entered, so an early return has nothing to
            // release. Input is passed on only while the block is released and SetVal has a value
            // other than its minimum.
            if (!FreigabeEuI)
                return;
            if (!SetVal.Value.HasValue)
                return;
            if (SetVal.Value == SetVal.Min)
                return;

            PortMonitorEnter();
            try
            {
                byte ct = ConfigType;
                // DLatch copies Input to Current directly, while Monoflop and AStabMul pass it on
                // only during an on phase. RS returns without a trace message, and that return
                // inside try still releases the monitor through finally.
                if (ct == (byte)FlipFlopPortTypes.DLatch)
                {
                    Current.Value = Input.Value;
                }
                else if (ct == (byte)FlipFlopPortTypes.Monoflop || ct == (byte)FlipFlopPortTypes.AStabMul)
                {
                    if (_ton != DateTime.MinValue)//Valid a Monoflop/AStab Ontime. When a valid timer is in progress, the change will be allowed.
                    {
                        Current.Value = Input.Value;
                    }
                }
                else//not for this ConfigType
                    return;

                if (Trace)
                    MsgMfc.SendTraceMessage(this, "=>" + Current.Value.ToString() + "=InputChanged");
            }
            catch (Exception exp)
            {
                MsgMfc.SendCRException(this, exp);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private void InputOff_Changed()
        {
            if (!FreigabeEuI)
                return;
            
            PortMonitorEnter();
            try
            {
                byte ct = ConfigType;
                // In DLatch, InputOff reaches Current only while the latch is held in reset:
                // SetVal empty or at its minimum, and Reset with a value other than its minimum.
                // Monoflop and AStabMul accept InputOff whenever no on phase is running, whether
                // in an off phase or idle.
                if (ct == (byte)FlipFlopPortTypes.DLatch)
                {
                    if ((!SetVal.Value.HasValue || SetVal.Value == SetVal.Min) && Reset.Value.HasValue && Reset.Value != Reset.Min)
                        Current.Value = InputOff.Value;
                }
                else if (ct == (byte)FlipFlopPortTypes.Monoflop || ct == (byte)FlipFlopPortTypes.AStabMul)
                {
                    if (_ton == DateTime.MinValue)//No Monoflop/AStab Ontime in progress, the off value is allowed.
                    {
                        Current.Value = InputOff.Value;
                    }
                }
                else//not for this ConfigType
                    return;

                if (Trace)
                    MsgMfc.SendTraceMessage(this, "=>" + Current.Value.ToString() + "=InputOffChanged");
            }
            catch (Exception exp)
            {
                MsgMfc.SendCRException(this, exp);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private void TimerCB(object ra)
        {
            // Stopped first on every call, so the timer runs again only if a branch below re-arms
            // it. When the block is not released, or the type is not Monoflop or AStabMul, it
            // stays stopped.
            _timer.Stop();// called everytime 

            if (!FreigabeEuI)
                return;

            switch ((FlipFlopPortTypes)ConfigType)
            {
                case FlipFlopPortTypes.Monoflop:
                case FlipFlopPortTypes.AStabMul:
                    break;
                default:
                    return;
            }
            PortMonitorEnter();
            try
            {
                DateTime n = DateTime.Now;
                // The phases are handled only while the schema is running or starting; at any
                // other time Current is simply set to Input's value.
                if (FunctionBlock.Schema.IsRunning || FunctionBlock.Schema.IsStarting)
                {
                    bool isTon = _ton != DateTime.MinValue;
                    bool isToff = _toff != DateTime.MinValue;
                    double ondelay = 0;
                    if (isTon)
                    {
                        // Seconds elapsed in the on phase, measured from _ton to the callback time
                        // n.
                        ondelay = n.Subtract(_ton).GetTotalSeconds(); //Total elepsed time
                    }

                    DateTime setOn = DateTime.Now;
                    long setTicks = setOn.Ticks;//eliminating taking dateobject.

                    //case 1 // restart timer / shortten the timer, if already running
                    if (isTon)
                    {
                        // A missing or non-positive OnTime neither ends the on phase nor re-arms
                        // it, so Current keeps following Input. Once the deadline has passed, the
                        // off phase starts at n, the callback time. Example: OnTime 3 and a
                        // callback at exactly 3.0 s; 3.0 is not greater than 3, so the timer is
                        // re-armed for _ton plus 3 s and the switch happens on the next callback.
                        if (OnTime.Value.HasValueGT0)
                        {
                            if (ondelay > OnTime.Value.Value)// OnValueChange will not trigger here
                            {
                                isTon = false;
                                isToff = true;
                                _toff = n;
                                _ton = DateTime.MinValue;
                                if (OffTime.Value.HasValueGT0 && ConfigType == (byte)FlipFlopPortTypes.AStabMul)
                                {
                                    setTicks = _toff.AddSeconds(OffTime.Value.Value).Ticks;
                                    StartTimer(setTicks);
                                }
                            }
                            else
                            {
                                // Reached when the callback runs before the deadline, for example
                                // after a retrigger moved _ton forward. The timer is then set
                                // again for _ton plus OnTime.
                                setTicks = _ton.AddSeconds(OnTime.Value.Value).Ticks;
                                StartTimer(setTicks);
                            }
                        }
                    }
                    else if (isToff && ConfigType == (byte)FlipFlopPortTypes.AStabMul)
                    {
                        if (OffTime.Value.HasValueGT0)
                        {
                            double offDelay = n.Subtract(_toff).GetTotalSeconds(); //Total elepsed time

                            //case 1 restartTimer / shortten the timer, if already running
                            if (offDelay > OffTime.Value.Value)//OffValueChange will not trigger here
                            {
                                isToff = false;
                                _toff = DateTime.MinValue;
                                // A new on phase starts only if OnTime and SetVal are both
                                // positive; otherwise both stamps stay cleared and the oscillation
                                // stops. Example: OnTime 3, OffTime 2 and SetVal 1 give on from 0
                                // to about 3 s, off to about 5 s, then on again, each boundary
                                // taken from the callback time.
                                if (OnTime.Value.HasValueGT0 && SetVal.Value.HasValueGT0)
                                {
                                    isTon = true;
                                    _ton = n; //StartTime
                                    setTicks = _ton.AddSeconds(OnTime.Value.Value).Ticks;
                                    StartTimer(setTicks);
                                }
                            }
                            else
                            {
                                setTicks = _toff.AddSeconds(OffTime.Value.Value).Ticks;
                                StartTimer(setTicks);
                            }
                        }
                    }

                    // Current is written after the phase is decided: Input in the on phase, and
                    // InputOff or Current's minimum in the off phase. With neither flag set,
                    // Current is left unchanged.
                    if (isTon)
                    {
                        Current.Value = Input.Value;
                    }
                    if (isToff)
                    {
                        if (InputOff.Value.HasValue)
                            Current.Value = InputOff.Value;
                        else
                            Current.Value = Current.Min;
                    }
                }
                else
                {
                    Current.Value = Input.Value.Value;
                }

                if (Trace)
                    MsgMfc.SendTraceMessage(this, "=>" + Current.Value.ToString());
            }
            catch (Exception exp)
            {
                // Exceptions are reported and not rethrown, and finally still releases the
                // monitor.
                MsgMfc.SendExceptionMessage(this, "FlipFlop.OnValueChanged", exp);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ComputeResult()
        {
            if (!FreigabeEuI)      //freigabe must be valid
                return;

            // These gates run before the monitor is entered, so returning here leaves nothing to
            // release.
            if (!SetVal.Value.HasValue)// If SetVal is null/not set we will not compute
                return;

            PortMonitorEnter();
            try
            {
                switch (ConfigType)
                {
                    case (byte)FlipFlopPortTypes.RS:
                        {
                            // A Reset with a value equal to SetVal changes nothing, whether both
                            // are set or both are cleared. Otherwise a SetVal away from its
                            // minimum sets Current to its maximum, and a SetVal at its minimum
                            // with a Reset away from its minimum sets Current to its minimum.
                            // Example with minima 0: SetVal 1 and Reset 0 give Max, SetVal 0 and
                            // Reset 1 give Min, and 1 with 1 keeps Current. A Reset without value
                            // never resets.
                            if (Reset.Value.HasValue && SetVal.Value == Reset.Value)//invalid condition
                                return;
                            if (SetVal.Value == SetVal.Min)
                            {
                                if (Reset.Value.HasValue && Reset.Value != Reset.Min)
                                {
                                    Current.Value = Current.Min;
                                }
                            }

                            if (SetVal.Value != SetVal.Min)
                            {
                                Current.Value = Current.Max;
                            }
                        }
                        break;
                    case (byte)FlipFlopPortTypes.DLatch: //DLatch
                        {
                            // Same set/reset rule as RS. Set copies Input to Current; reset copies
                            // InputOff, or Current's minimum when InputOff has no value.
                            if (Reset.Value.HasValue && SetVal.Value == Reset.Value)//invalid condition
                                return;

                            if (SetVal.Value == SetVal.Min)
                            {
                                if (Reset.Value.HasValue && Reset.Value != Reset.Min)
                                {
                                    if (InputOff.Value.HasValue)
                                    {
                                        Current.Value = InputOff.Value;
                                    }
                                    else
                                        Current.Value = Current.Min;
                                }
                            }

                            if (SetVal.Value != SetVal.Min)
                            {
                                Current.Value = Input.Value;
                            }
                        }
                        break;

                    case (byte)FlipFlopPortTypes.Monoflop: //Monoflop
                    case (byte)FlipFlopPortTypes.AStabMul:  //AStab                        
                        // Only a SetVal away from its minimum acts. It restarts the on phase at
                        // now and clears any off phase; SetVal returning to its minimum does not
                        // end the phase, the timer does. A retrigger moves _ton forward but
                        // StartTimer keeps the earlier deadline, and TimerCB then re-arms for the
                        // new _ton plus OnTime. If OnTime has no value, no timer is armed.
                        if (SetVal.Value != SetVal.Min)
                        {
                            Current.Value = Input.Value;
                            _ton = DateTime.Now;
                            _toff = DateTime.MinValue;
                            if (OnTime.Value.HasValue)
                                StartTimer(_ton.AddSeconds(OnTime.Value.Value).Ticks);
                        }
                        break;
                    default:
                        // The return inside try skips the trace message, but finally still
                        // releases the monitor.
                        return;
                }
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, "=>" +
                        Current.Value.ToString() + "=SetVal:" +
                        SetVal.Value.ToString() + ",Reset:" +
                        Reset.Value.ToString() + ",fr:");
                }
            }
            catch (Exception exp)
            {
                MsgMfc.SendCRException(this, exp);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        #endregion

        #region Timer:

        void StopTimer()
        {
            if (_timer.IsRunning == true)
            {
                _timer.Stop();
                if (Trace)
                    MsgMfc.SendTraceMessage(this, "Timer.Stop()");
            }
        }

        void StartTimer(long ticks)
        {
            // A running timer whose deadline is at or before the requested one is kept, so this
            // call can only move a running deadline earlier. Later deadlines are reached because
            // TimerCB stops the timer and arms it again after the earlier deadline fires.
            if (_timer.IsRunning && _timer.StartTicks <= ticks)//timer already running and start time is less it will make GC busy.
            {
                return;
            }
            _timer.Startticks(ticks);
        }

        #endregion

        #region serialization

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(versionChecker);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, and the byte cast turns that into 255, so an
            // empty stream also ends in NotSupportedException.
            byte v = (byte)stream.ReadByte();
            if (v == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException("FF.ds.v" + v);
        }
        #endregion
    }


}
