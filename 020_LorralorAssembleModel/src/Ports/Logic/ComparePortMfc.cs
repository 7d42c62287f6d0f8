/*
 * Implements a comparison logic port. When either operand or either limit changes, it subtracts
 * Value2 from Value1 and publishes the difference on Current. It then drives the IsGT, IsEQ and
 * IsLT outputs through a hysteresis band set by OnLimit and OffLimit. Results are only recomputed
 * while FreigabeEuI is set; clearing it resets the three outputs to null so the next enabled
 * computation writes fresh values. Value handlers and ComputeResult run between PortMonitorEnter
 * and PortMonitorExit. Serialization puts a one-byte sub-version before the base port data, and
 * deserialization must match it.
 */
using System;
using System.IO;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;

namespace Lorralor.Assemble.Model.Ports.Logic {
  public class ComparePortMfc : LogicPortBaseMfc, ISerializeMfc {
    public enum Connectors : byte {
      Current = 1,
      Value1 = 11,
      Value2 = 12,
      OnLimit = 13,
      OffLimit = 14,
      IsGT = 15,
      IsEQ = 16,
      IsLT = 17
    }

    /// <summary>
    /// Operands, threshold inputs and the three comparison results; Current is inherited and
    /// carries the difference.
    /// </summary>
    public PortConnector Value1, Value2, OnLimit, OffLimit, IsGT, IsEQ, IsLT;

    public ComparePortMfc(FunctionBlockMfc fb, UInt16 iFBAddress)
      : base(fb, iFBAddress, PortTypes.Compare) {
      Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
      // Current is built with the same constructor flags as the result connectors, then has
      // IsOutput cleared explicitly.
      Current.IsOutput = false;
      Value1 = new PortConnector(this, (byte)Connectors.Value1, true, false, PortConnectorValueTypes.Number);
      Value1.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
      Value1.IsImportantForLogic = true;
      Value2 = new PortConnector(this, (byte)Connectors.Value2, true, false, PortConnectorValueTypes.Number);
      Value2.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
      Value2.IsImportantForLogic = true;
      OnLimit = new PortConnector(this, (byte)Connectors.OnLimit, false, false, PortConnectorValueTypes.Number);
      OnLimit.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
      // Limits start at 0; with both at 0 the port is a plain sign test of Value1 - Value2.
      OnLimit.Value = (DoubleN)0;
      OnLimit.Send2Flash = true;
      OffLimit = new PortConnector(this, (byte)Connectors.OffLimit, false, false, PortConnectorValueTypes.Number);
      OffLimit.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
      OffLimit.Value = (DoubleN)0;
      OffLimit.Send2Flash = true;
      IsGT = new PortConnector(this, (byte)Connectors.IsGT, false, true, PortConnectorValueTypes.None);
      // ComputeResult writes each result connector's own Min or Max as its state, and limit
      // changes are switched off for all three.
      IsGT.CanChangeLimits = false;
      IsEQ = new PortConnector(this, (byte)Connectors.IsEQ, false, true, PortConnectorValueTypes.None);
      IsEQ.CanChangeLimits = false;
      IsLT = new PortConnector(this, (byte)Connectors.IsLT, false, true, PortConnectorValueTypes.None);
      IsLT.CanChangeLimits = false;

      this.ConnectorList.Add(this.Current);
      this.ConnectorList.Add(this.Value1);
      this.ConnectorList.Add(this.Value2);
      this.ConnectorList.Add(this.OnLimit);
      this.ConnectorList.Add(this.OffLimit);
      this.ConnectorList.Add(this.IsGT);
      this.ConnectorList.Add(this.IsEQ);
      this.ConnectorList.Add(this.IsLT);
    }

    /// <summary>
    /// Only the connectors declared here are disposed before the base; Current is not disposed
    /// here.
    /// </summary>
    public override void Dispose() {
      DisposeConnector(ref Value1);
      DisposeConnector(ref Value2);
      DisposeConnector(ref OnLimit);
      DisposeConnector(ref OffLimit);
      DisposeConnector(ref IsGT);
      DisposeConnector(ref IsEQ);
      DisposeConnector(ref IsLT);
      base.Dispose();
    }

    public override void ConnectorValueChanged(PortConnector connector) {
      PortMonitorEnter();
      try {
        base.ConnectorValueChanged(connector);
        // Only operand and limit changes trigger a recompute, so the writes ComputeResult makes to
        // Current and the results do not re-enter it through this path.
        if (connector == Value1 || connector == Value2 || connector == OffLimit || connector == OnLimit) {
          ComparePortMfc_ConnectorValueChanged(connector);
        }
      }
      catch (Exception exc) {
        // Exceptions are reported through MsgMfc and swallowed, and the monitor is still released
        // in finally.
        MsgMfc.SendCVCException(connector, exc);
      }
      finally {
        PortMonitorExit();
      }
    }

    private void ComparePortMfc_ConnectorValueChanged(object pCls) {
      ComputeResult();
    }

    /// <summary>
    /// Has no catch block, so an exception from the base handler propagates to the caller after the
    /// monitor is released.
    /// </summary>
    public override void OnFreigabeChanged() {
      PortMonitorEnter();
      try {
        base.OnFreigabeChanged();
        if (!this.FreigabeEuI) {// IsGT darf erst ueberschrieben werden, wenn die PortState auf ueberschreiben steht
          // Es muss auf Null zurueckgesetzt werden, sonst macht es beim naechsten Execute nichts (Wert ist schon vorhanden !)
          IsGT.Value = (DoubleN)NullReasons.NullOutStackOvFlow;
          IsEQ.Value = (DoubleN)NullReasons.NullOutStackOvFlow;
          IsLT.Value = (DoubleN)NullReasons.NullOutStackOvFlow;
        }
      }
      finally {
        PortMonitorExit();
      }
    }

    /// <summary>
    /// While FreigabeEuI is false nothing is written, so outputs keep their last values or the null
    /// set by OnFreigabeChanged.
    /// </summary>
    public override void ComputeResult() {
      PortMonitorEnter();
      try {
        if (FreigabeEuI) {
          if (Value1.Value.HasValue) {
            if (Value2.Value.HasValue) {
              // Current is the raw difference: Value1 8 and Value2 3 give 5.
              var valueDiff = Value1.Value.Value - Value2.Value.Value;
              Current.Value = valueDiff;
              DoubleN inLimit = null;
              // A missing OnLimit or OffLimit counts as 0.
              DoubleN limitOn = 0, limitOff = 0;
              if (OnLimit.Value.HasValue) {
                limitOn = OnLimit.Value;
              }
              if (OffLimit.Value.HasValue) {
                limitOff = OffLimit.Value;
              }

              // Normal band when OnLimit >= OffLimit: above OnLimit selects IsGT.Max, below
              // OffLimit selects IsGT.Min, and anything between leaves inLimit null. With OnLimit
              // 5 and OffLimit 2, a difference of 7 gives Max, 1 gives Min and 3 gives null.
              if (limitOn.Value >= limitOff.Value) {// #### wenn EIN-reiben groesser als AUS-wenn also aktive bei grosseren Werten
                if (valueDiff > limitOn.Value) {
                  inLimit = IsGT.Max;
                }

                if (valueDiff < limitOff.Value) {
                  inLimit = IsGT.Min;
                }
              }
              else {
                // Inverted band when OnLimit < OffLimit: with OnLimit 2 and OffLimit 5, a
                // difference of 1 gives Max and 6 gives Min.
                if (valueDiff < limitOn.Value) {
                  inLimit = IsGT.Max;
                }

                if (valueDiff > limitOff.Value) {
                  inLimit = IsGT.Min;
                }
              }

              // Outside the band IsEQ goes to Min, IsGT takes inLimit and IsLT takes the opposite
              // state.
              if (inLimit.HasValue) {
                IsEQ.Value = IsEQ.Min;
                IsGT.Value = inLimit;
                if (inLimit == (DoubleN)IsGT.Max) {
                  IsLT.Value = IsLT.Min;
                }
                else {
                  IsLT.Value = IsLT.Max;
                }
              }
              else {
                // Inside the band IsEQ goes to Max and IsGT and IsLT keep their previous states,
                // which is the hysteresis. They are set to Min only when they are null, as on the
                // first run or after a disable.
                IsEQ.Value = IsEQ.Max;
                if (!IsGT.Value.HasValue) {
                  IsGT.Value = IsGT.Min;
                }

                if (!IsLT.Value.HasValue) {
                  IsLT.Value = IsLT.Min;
                }
              }

              // Trace only: it reports which result is at Max and changes no connector.
              if (Trace) {
                if (IsEQ.Value == (DoubleN)IsEQ.Max) {
                  if (IsGT.Value == (DoubleN)IsGT.Max) {
                    MsgMfc.SendTraceMessage(this, "ComparePortMfc.ComputeResult, İn Grenze Isgt true");
                  }
                  else {
                    if (IsLT.Value == (DoubleN)IsLT.Max) {
                      MsgMfc.SendTraceMessage(this, "ComparePortMfc.ComputeResult, İn Grenze Islt true");
                    }
                    else {
                      MsgMfc.SendTraceMessage(this, "CCP.ComputeResult, CCP.ConSrc nicht True");
                    }
                  }
                }
                else {
                  if (IsGT.Value == (DoubleN)IsGT.Max) {
                    MsgMfc.SendTraceMessage(this, "CCP.ComputeResult, Isgt true");
                  }
                  else {
                    if (IsLT.Value == (DoubleN)IsLT.Max) {
                      MsgMfc.SendTraceMessage(this, "CCP.ComputeResult, Islt true");
                    }
                  }
                }
              }
            }
            else {
              // A missing operand marks Current and all three results invalid rather than leaving
              // stale states.
              IsEQ.Value = (DoubleN)NullReasons.NullOutInvalid;
              IsLT.Value = (DoubleN)NullReasons.NullOutInvalid;
              IsGT.Value = (DoubleN)NullReasons.NullOutInvalid;
              Current.Value = (DoubleN)NullReasons.NullOutInvalid;
              if (Trace) {
                MsgMfc.SendTraceMessage(this, "ComparePortMfc.ComputeResult, Value2 ungültig");
              }
            }
          }
          else {
            IsEQ.Value = (DoubleN)NullReasons.NullOutInvalid;
            IsLT.Value = (DoubleN)NullReasons.NullOutInvalid;
            IsGT.Value = (DoubleN)NullReasons.NullOutInvalid;
            Current.Value = (DoubleN)NullReasons.NullOutInvalid;
            if (Trace) {
              MsgMfc.SendTraceMessage(this, "ComparePortMfc.ComputeResult, Value1 ungültig");
            }
          }
        }
      }
      catch (Exception exc) {
        // Exceptions go to MsgMfc.SendCRException and are not rethrown.
        MsgMfc.SendCRException(this, exc);
      }
      finally {
        PortMonitorExit();
      }
    }

    private const byte mcs_SubVersion = 1;

    public void Serialize(SerializeMfc serializer, Stream stream) {
      stream.WriteByte(mcs_SubVersion);
      base.Serialize(serializer, stream);
    }

    public void DeSerialize(SerializeMfc serializer, Stream stream) {
      // ReadByte returns -1 at end of stream, which casts to 255, fails the check and throws.
      var sversion = (byte)stream.ReadByte();
      if (sversion == mcs_SubVersion) {
        base.DeSerialize(serializer, stream);
      }
      else {
        throw new NotSupportedException("ComparePortMfc.DeSerialize " + sversion);
      }
    }
  }
}
