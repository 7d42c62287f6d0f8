/*
 * Implements an arithmetic logic port that combines Value1 and Value2 into Current, choosing add,
 * subtract, multiply or divide from ConfigType. It recomputes whenever either operand changes and
 * whenever ConfigChanged fires. It subscribes to ConfigChanged in the constructor and unsubscribes
 * in Dispose. Results are only written while FreigabeEuI is set and inside the port monitor.
 * Serialization uses the same one-byte sub-version prefix as ComparePortMfc.
 */
using System;
using System.IO;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;

namespace Lorralor.Assemble.Model.Ports.Logic {
  public class ComputePortMfc : LogicPortBaseMfc, ISerializeMfc, IDisposable {
    public enum Connectors : byte {
      Current = 1,
      Value1 = 11,
      Value2 = 12
    }

    public PortConnector Value1, Value2;

    public ComputePortMfc(FunctionBlockMfc fb, UInt16 iFBAddress)
      : base(fb, iFBAddress, PortTypes.Compute) {
      Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
      // Subscribing here lets a configuration change recompute Current without any operand change.
      this.ConfigChanged += this_ConfigChanged;
      Value1 = new PortConnector(this, (byte)Connectors.Value1, true, false, PortConnectorValueTypes.Number);
      Value1.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
      Value1.IsImportantForLogic = true;
      Value2 = new PortConnector(this, (byte)Connectors.Value2, true, false, PortConnectorValueTypes.Number);
      Value2.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
      Value2.IsImportantForLogic = true;
      
      this.ConnectorList.Add(this.Current);
      this.ConnectorList.Add(this.Value1);
      this.ConnectorList.Add(this.Value2);
    }

    public override void Dispose() {
      // The handler is detached first, so no recompute runs against connectors that are being
      // disposed.
      this.ConfigChanged -= this_ConfigChanged;
      DisposeConnector(ref Value1);
      DisposeConnector(ref Value2);
      base.Dispose();
    }

    public override void ConnectorValueChanged(PortConnector connector) {
      PortMonitorEnter();
      try {
        base.ConnectorValueChanged(connector);
        // Changes on Current itself do not trigger a recompute, so writing the result cannot loop
        // back here.
        if (connector == Value1 || connector == Value2) {
          ComputePortMfc_ConnectorValueChanged(connector);
        }
      }
      catch (Exception exc) {
        MsgMfc.SendCVCException(connector, exc);
      }
      finally {
        PortMonitorExit();
      }
    }

    private void ComputePortMfc_ConnectorValueChanged(object pCls) {
      this.ComputeResult();
    }

    private void this_ConfigChanged(object pCls) {
      this.ComputeResult();
      return;
    }

    public override void ComputeResult() {
      PortMonitorEnter();
      try {
        // While FreigabeEuI is false Current keeps its last value.
        if (FreigabeEuI) {
          if (Value1.Value.HasValue) {
            if (Value2.Value.HasValue) {
              double result = 0;
              // ConfigType 0 adds, 1 subtracts, 2 multiplies and 3 divides; ConfigType 1 with
              // Value1 10 and Value2 4 gives 6. Only division is rounded.
              switch (ConfigType) {
              case 0: 
                result = Value1.Value.Value + Value2.Value.Value;
                break;
              case 1:
                result = Value1.Value.Value - Value2.Value.Value;
                break;
              case 2:
                result = Value1.Value.Value * Value2.Value.Value;
                break;
              case 3:
                // Division by zero sends a DividedZero message and leaves result at 0, so Current
                // is then set to 0.
                if (Value2.Value.Value == 0) {
                  MsgMfc.SendMessage(this, SystemMessageId.DividedZero, new string[0], true);
                }
                else
                {
                  // The quotient is rounded to Current.DecimalPlaces through MathMfc.Round.
                  result = MathMfc.Round(Value1.Value.Value / Value2.Value.Value, Current.DecimalPlaces);
                }
                break;
              // An unknown ConfigType marks Current invalid and returns early, skipping the trace;
              // finally still releases the monitor.
              default:
                Current.Value = (DoubleN)NullReasons.NullOutInvalid;
                return;
              }
              Current.Value = result;
              if (Trace) {
                MsgMfc.SendTraceMessage(this, "+BNE+CompPort>Algorithmus. Current=" + Current.Value.ToString() + " V1=" 
                  + Value1.Value.ToString() + " V2=" + Value2.Value.ToString() + "<+BNE+");
              }
            }
            else {
              // A missing operand marks Current invalid instead of keeping a stale result.
              Current.Value = (DoubleN)NullReasons.NullOutInvalid;
            }
          }
          else {
            Current.Value = (DoubleN)NullReasons.NullOutInvalid;
          }
        }
      }
      catch (Exception exc) {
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
      // Only sub-version 1 is accepted; an end-of-stream -1 casts to 255 and throws.
      var sversion = (byte)stream.ReadByte();
      if (sversion == mcs_SubVersion) {
        base.DeSerialize(serializer, stream);
      }
      else {
        throw new NotSupportedException("ComputePortMfc.DeSerialize " + sversion);
      }
    }
  }
}
