using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Energy meter. As Kwh, Impulse is a pulse count and Current the energy in kWh (pulses
    /// divided by PulsesPerKwh); as Pwm, Impulse is the duty cycle in percent of a load of
    /// NominalPower kW and Current sums up its energy. Power is the kW of the last interval; the
    /// timed reads (GetValueInterval) advance the sums.
    /// </summary>
    public class KwhPortMfc : LogicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        public enum KwhPortTypes : byte
        {
            Kwh, Pwm
        }

        private const byte serVersion = 1;
        private long _lastTicks;
        private double _lastEnergy = double.NaN;

        public PortConnector Impulse;
        public PortConnector PulsesPerKwh;
        public PortConnector Power;
        public PortConnector NominalPower;

        public KwhPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Kwh)
        {
            GetValueInterval = 10;
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0d, int.MaxValue));
            Current.Send2Flash = true;
            PulsesPerKwh = new PortConnector(this, 11, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 1d, 100000d));
            PulsesPerKwh.Value = 1000d;
            PulsesPerKwh.Send2Flash = true;
            Power = new PortConnector(this, 12, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0d, 100000d));
            NominalPower = new PortConnector(this, 13, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0d, 100000d));
            NominalPower.Send2Flash = true;
            Impulse = new PortConnector(this, 14, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, int.MaxValue));
            ConnectorList.Add(Current);
            ConnectorList.Add(PulsesPerKwh);
            ConnectorList.Add(Power);
            ConnectorList.Add(NominalPower);
            ConnectorList.Add(Impulse);
        }

        public override bool GetPortValue()
        {
            ComputeResult();
            return true;
        }

        public override void ComputeResult()
        {
            long now = DateTime.Now.Ticks;
            double hours = _lastTicks == 0 ? 0d : (double)(now - _lastTicks) / TimeSpan.TicksPerHour;
            _lastTicks = now;
            if (!Impulse.Value.HasValue)
                return;
            if (ConfigType == (byte)KwhPortTypes.Pwm)
            {
                double kw = Impulse.Value.Value / 100d * (NominalPower.Value.HasValue ? NominalPower.Value.Value : 0d);
                Power.Value = kw;
                Current.Value = (Current.Value.HasValue ? Current.Value.Value : 0d) + kw * hours;
                return;
            }
            if (!PulsesPerKwh.Value.HasValueGT0)
                return;
            double energy = Impulse.Value.Value / PulsesPerKwh.Value.Value;
            if (!double.IsNaN(_lastEnergy) && hours > 0d && energy >= _lastEnergy)
                Power.Value = (energy - _lastEnergy) / hours;
            _lastEnergy = energy;
            Current.Value = energy;
        }

        public override void Dispose()
        {
            DisposeConnectors(new[] { Impulse, PulsesPerKwh, Power, NominalPower });
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("KwhPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
