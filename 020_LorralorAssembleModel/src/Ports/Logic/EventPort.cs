/*
 * Event-driven logic port. EventPortMfc owns a Current output and an Input connector, and hands
 * all timing work to an EventTimerBase built on those two connectors. Schema start and stop, value
 * changes, release changes, result computation, reset and serialize-compatibility calls are
 * forwarded to the timer alongside the base-class handling, and value and release changes run
 * inside the port monitor. Serialization puts a one-byte format version in front of the base data,
 * and DeSerialize checks that byte before reading anything else.
 */
using System;
using System.IO;


using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Compatibility;


namespace Lorralor.Assemble.Model.Ports.Logic
{
    public class EventPortMfc : LogicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {

        /// <summary>
        /// These values are the ConIDs given to the PortConnectors, and ResetValues matches
        /// Laufzeit by its ID. The explicit 1 and 11 make Freigabe 2 and the members after Input 12
        /// to 19.
        /// </summary>
        public enum Connectors : byte
        {
            Current = 1,
            Freigabe,
            Input = 11,
            OnTimeMax,
            OnTimeMin,
            OffTimeMax,
            OffTimeMin,
            Nachlaufzeit,
            Verzoegerung,
            Laufzeit,
            Reset
        }

        public PortConnector Input = null;

        /// <summary>
        /// Format version written in front of the base data. DeSerialize accepts only the value 1.
        /// </summary>
        byte versionChecker = 1;

        EventTimerBase _EventTimerBase;

        public EventPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Event)
        {
            Current = new PortConnector(this, (byte)Connectors.Current);
            Current.CanChangeLimits = false;

            // Input starts with no value (null reason Defined) and may be Boolean or Number. Its
            // current type selects the branch taken in EventTimerBase.IsInputOff.
            Input = new PortConnector(this, (byte)Connectors.Input, true);
            Input.Value = (DoubleN)NullReasons.Defined;
            Input.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Boolean, PortConnectorValueTypes.Number };
            Input.CanChangeLimits = true;
            Input.IsImportantForLogic = true;

            // The timer is built last, so it receives the fully configured Current and Input
            // connectors.
            _EventTimerBase = new EventTimerBase(Current, Input);
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            _EventTimerBase.SchemaStarted();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            _EventTimerBase.SchemaStopping();
        }

        public override void Dispose()
        {
            // The timer is disposed and dropped before Input and the base-class connectors are
            // released.
            _EventTimerBase.Dispose();
            _EventTimerBase = null;

            DisposeConnector(ref Input);

            base.Dispose();
        }

        /** 
 * eindeutige Reihenfolge der Ausfuehrung
 * */
        public override void TriggerConnectorChanged()
        {
            // Each of the three gates ends the call silently: no external release, no internal
            // release, or a delayed start still pending in the timer. Only when all three pass is
            // every connector re-triggered, in ConnectorList order.
            if (!FreigabeExt) /* block release from external */
                return;
            if (!FreigabeInt)
                return;

            if (_EventTimerBase.IsDelayedStart)
                return;
            LogMfc.Debug("EventPort.TriggerConnectorChanged FBAddr:" + FBAddress);
            for (int i = 0, c = ConnectorList.Count; i < c; i++)
            {
                var entry = ConnectorList.Get(i);
                entry.Connector.TriggerConnectorChanged();
            }
        }

        /// <summary>
        /// Parameter complete intially was added to make compatible with dynamic connector
        /// to remove dynamic connector we should remove this perameter
        /// </summary>
        public override void ResetValues(bool complete)
        {
            // A complete reset is left entirely to the base class. A partial reset clears only
            // dynamic values, and only when the block is externally released; Laufzeit is skipped
            // so its value survives the reset. In both cases the timer state is reset afterwards.
            if (complete)
            {
                base.ResetValues(complete);
            }
            else
            {
                if (Trace)
                    MsgMfc.SendMessage(this, SystemMessageId.ResetOutput);
                if (FreigabeExt)//also value should reset at start after loading.
                {
                    for (int i = 0, c = ConnectorList.Count; i < c; i++)
                    {
                        PortConnectorEntry entry = ConnectorList.Get(i);

                        if (entry.Connector.IsDynamicValue && entry.Connector.ConID != (byte)Connectors.Laufzeit)
                        {
                            entry.Connector.Value = (DoubleN)NullReasons.Defined;
                        }
                    }
                }
            }
            _EventTimerBase.ResetValues(complete);


        }

        public override bool GetPortValue()
        {
            // Returns false without touching the timer when the block is not released. Otherwise
            // it asks the timer to update its run time, ignores that call's result, and reports
            // true.
            if (!FreigabeEuI)// FBs in a boundary must be released
            {
                return false;
            }

            _EventTimerBase.GetLaufzeit();
            return true;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                // The base class runs first, then the timer. An exception from either is reported
                // through SendCVCException and not rethrown, and finally always releases the
                // monitor.
                base.ConnectorValueChanged(connector);

                _EventTimerBase.ConnectorValueChanged(connector);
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

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                // There is no catch here, unlike ConnectorValueChanged, so an exception reaches
                // the caller; finally still releases the monitor.
                base.OnFreigabeChanged();
                _EventTimerBase.OnFreigabeChanged();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ComputeResult()
        {
            if (!FreigabeEuI)
                return;
            _EventTimerBase.ComputeResult();
        }

        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            // The timer receives the version before the base class does.
            _EventTimerBase.SetSerializeCompatiblity(version);
            base.SetSerializeCompatiblity(version);
        }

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
                throw new NotSupportedException("ev.de.v" + v);
        }
    }


    /// <summary>
    /// Timer used by event ports. Its on-value is Current's maximum, it ignores changes to Input's
    /// type or limits, and IsInputOff decides off or on differently for Boolean and numeric inputs.
    /// </summary>
    public class EventTimerBase : TimerBaseMfc
    {
        /// <summary>
        /// Last numeric Input value seen. It is cleared whenever Input has no value, which makes
        /// the next numeric value count as the first again.
        /// </summary>
        DoubleN _inputLaufzeit = (DoubleN)NullReasons.Defined;
        /// <summary>
        /// Holds the last decision of the Boolean branch, which is returned again while Input stays
        /// at its minimum.
        /// </summary>
        bool firstTime = true;

        public EventTimerBase(PortConnector pcCurrent, PortConnector pcInput)
            : base(pcCurrent, pcInput)
        {
            // Read once, at construction. EventPortMfc sets Current.CanChangeLimits to false.
            dOnValue = Current.Max;
        }

        /// <summary>
        /// Overridden with no body, so changes to Input's type or limits trigger nothing in this
        /// timer.
        /// </summary>
        protected override void Input_ValueTypeOrLimitsChanged(object sender)
        {
        }

        protected override bool IsInputOff()
        {
            DoubleN vin = Input.Value;
            // An input without a value always counts as off.
            if (!vin.HasValue)
            {
                _inputLaufzeit = null; //not allow updations of timers when inputs in invalid
                return true;
            }

            if (Input.ValueType == PortConnectorValueTypes.Boolean)
            {
                // Current is read only when Input is away from its minimum. The field becomes true
                // when Current is also away from its minimum and false when Current is at it; a
                // Current without value returns true and leaves the field unchanged. Example with
                // minima 0: Input 1 and Current 0 give false, Input 1 and Current 1 give true.
                if (Input.Value.Value != Input.Min)
                {
                    vin = Current.Value;
                    if (!vin.HasValue)
                        return true;
                    firstTime = vin.Value != Current.Min;
                }
                return firstTime;
            }
            else
            {
                // This local hides the field of the same name, so the numeric branch never changes
                // the field. The branch returns true for the first value after construction or
                // after an invalid input, and false for each later value. Example: the inputs
                // null, 5, 7 return true, true, false.
                bool firstTime = true;
                if (_inputLaufzeit.HasValue)
                    firstTime = false; //2nd OR more  value change condition

                _inputLaufzeit = Input.Value;
            

            return firstTime;
            }
        }
    }
}
