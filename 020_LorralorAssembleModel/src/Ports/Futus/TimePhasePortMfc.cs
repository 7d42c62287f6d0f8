using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Phase output (0..100 %) that follows Input along a ramp: a change of 100 % takes RampTime
    /// seconds, in steps of a second. On a module the output is written at each step.
    /// </summary>
    public class TimePhasePortMfc : KombiPortBaseMfc, IOutputPort, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Input = 11,
            RampTime = 12
        }

        public PortConnector Input, RampTime;

        private const byte SERIALIZE_VERSION = 1;
        private TimerMfc timer;

        public TimePhasePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.TimePhase)
        {
            CreateConnectors();
        }

        public TimePhasePortMfc(AnyModulMfc modul, ushort iMAddress)
            : base(modul, iMAddress, PortTypes.TimePhase)
        {
            CreateConnectors();
        }

        private void CreateConnectors()
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, 100));
            Input = new PortConnector(this, (byte)Connectors.Input, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, 100));
            Input.IsImportantForLogic = true;
            RampTime = new PortConnector(this, (byte)Connectors.RampTime, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 86400));
            RampTime.Value = 0d;
            RampTime.Send2Flash = true;
            ConnectorList.Add(Current);
            ConnectorList.Add(Input);
            ConnectorList.Add(RampTime);
            timer = new TimerMfc(o => ComputeResult(), null);
            timer.Name = "TimePhasePort " + Name;
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.Stop();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Input)
                    ComputeResult();
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Moves Current one step (a second's share of the ramp) towards Input.
        /// </summary>
        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                timer.Stop();
                if (!FreigabeEuI || !Input.Value.HasValue || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                    return;
                double target = Input.Value.Value, current = Current.Value.GetValueOrDefault(Current.Min);
                double ramp = RampTime.Value.GetValueOrDefault(0d);
                double step = ramp > 0 ? (Current.Max - Current.Min) / ramp : double.MaxValue;
                double next = Math.Abs(target - current) <= step ? target : current + Math.Sign(target - current) * step;
                Current.Value = MathMfc.Round(next, Current.DecimalPlaces);
                if (Modul != null)
                    SetPortValue();
                if (next != target)
                    timer.StartMs(1000);
            }
            catch (Exception exc)
            {
                MsgMfc.SendCRException(this, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            timer.Dispose();
            DisposeConnector(ref Input);
            DisposeConnector(ref RampTime);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("TimePhasePortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
