using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Sine generator: while the schema runs, Current = Offset + Amplitude * sin(2 pi t / Period),
    /// t in seconds since the start, renewed every Interval seconds.
    /// </summary>
    public class SinePortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Period = 11,
            Amplitude = 12,
            Offset = 13,
            Interval = 14
        }

        public PortConnector Period, Amplitude, Offset, Interval;

        private const byte SERIALIZE_VERSION = 1;
        private readonly TimerMfc timer;
        private DateTime start;

        public SinePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Sine)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 2, -1000000, 1000000));
            Period = Parameter(Connectors.Period, 60d);
            Amplitude = Parameter(Connectors.Amplitude, 1d);
            Offset = Parameter(Connectors.Offset, 0d);
            Interval = Parameter(Connectors.Interval, 1d);
            ConnectorList.Add(Current);
            ConnectorList.Add(Period);
            ConnectorList.Add(Amplitude);
            ConnectorList.Add(Offset);
            ConnectorList.Add(Interval);
            timer = new TimerMfc(o => ComputeResult(), null);
            timer.Name = "SinePort " + iFBAddress.ToString();
        }

        private PortConnector Parameter(Connectors id, double value)
        {
            var parameter = new PortConnector(this, (byte)id, false, false, PortConnectorValueTypes.Number);
            parameter.Value = value;
            parameter.Send2Flash = true;
            return parameter;
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            start = DateTime.Now;
            ComputeResult();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.Stop();
        }

        public override void Dispose()
        {
            timer.Dispose();
            DisposeConnector(ref Period);
            DisposeConnector(ref Amplitude);
            DisposeConnector(ref Offset);
            DisposeConnector(ref Interval);
            base.Dispose();
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                    return;
                double period = Period.Value.GetValueOrDefault(0d);
                if (period > 0)
                {
                    double t = (DateTime.Now - start).TotalSeconds;
                    Current.Value = MathMfc.Round(Offset.Value.GetValueOrDefault(0d) + Amplitude.Value.GetValueOrDefault(0d) * Math.Sin(2 * Math.PI * t / period), Current.DecimalPlaces);
                }
                else
                {
                    Current.Value = NullReasons.NullOutInvalid;
                }
                timer.StartMs((long)(Math.Max(Interval.Value.GetValueOrDefault(1d), 0.1) * 1000));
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

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("SinePortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
