using System;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Drives a motor (valve or blind) without position feedback: a new Setpoint in percent
    /// switches Open or Close on for the share of Runtime (seconds from 0 to 100 %) that the move
    /// takes; Current is the position reached. Open and Close are never on together.
    /// </summary>
    public class ValvePortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Runtime = 11,
            Open = 12,
            Close = 13,
            Setpoint = 15
        }

        private const byte serVersion = 1;
        private readonly TimerMfc _moveTimer;
        private long _moveStartTicks;
        private int _direction;

        public PortConnector Runtime;
        public PortConnector Open;
        public PortConnector Close;
        public PortConnector Setpoint;

        public ValvePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : this(fb, iFBAddress, PortTypes.Valve)
        {
        }

        protected ValvePortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            Current.Value = 0d;
            Runtime = new PortConnector(this, (byte)Connectors.Runtime, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 1d, 3600d));
            Runtime.Value = 120d;
            Runtime.Send2Flash = true;
            Open = new PortConnector(this, (byte)Connectors.Open, false, true, PortConnectorValueTypes.Boolean);
            Open.Value = Open.Min;
            Close = new PortConnector(this, (byte)Connectors.Close, false, true, PortConnectorValueTypes.Boolean);
            Close.Value = Close.Min;
            Setpoint = new PortConnector(this, (byte)Connectors.Setpoint, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            ConnectorList.Add(Current);
            ConnectorList.Add(Runtime);
            ConnectorList.Add(Open);
            ConnectorList.Add(Close);
            ConnectorList.Add(Setpoint);
            _moveTimer = new TimerMfc(OnMoveElapsed, null);
            _moveTimer.Name = portType.ToString() + ".Move";
        }

        private double RuntimeTicks
        {
            get { return (Runtime.Value.HasValueGT0 ? Runtime.Value.Value : 120d) * TimeSpan.TicksPerSecond; }
        }

        /// <summary>
        /// Where the motor stands now, counting the part of a running move.
        /// </summary>
        private double Position
        {
            get
            {
                double position = Current.Value.HasValue ? Current.Value.Value : 0d;
                if (_direction != 0)
                    position += _direction * 100d * (DateTime.Now.Ticks - _moveStartTicks) / RuntimeTicks;
                return Math.Max(0d, Math.Min(100d, position));
            }
        }

        public override void ComputeResult()
        {
            if (!Setpoint.Value.HasValue)
                return;
            double position = Position;
            StopMove(position);
            double delta = Setpoint.Value.Value - position;
            if (Math.Abs(delta) < 0.5)
                return;
            _direction = delta > 0 ? 1 : -1;
            _moveStartTicks = DateTime.Now.Ticks;
            (_direction > 0 ? Open : Close).Value = Open.Max;
            _moveTimer.Startticks(_moveStartTicks + (long)(Math.Abs(delta) / 100d * RuntimeTicks));
        }

        private void StopMove(double position)
        {
            _moveTimer.Stop();
            _direction = 0;
            Current.Value = Math.Round(position, 1);
            Open.Value = Open.Min;
            Close.Value = Close.Min;
        }

        private void OnMoveElapsed(object state)
        {
            PortMonitorEnter();
            try
            {
                if (_direction != 0)
                    StopMove(Setpoint.Value.HasValue ? Setpoint.Value.Value : Position);
            }
            catch (Exception ex)
            {
                MsgMfc.SendCRException(this, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Setpoint && FreigabeEuI)
                    ComputeResult();
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            if (_direction != 0)
                StopMove(Position);
        }

        public override void Dispose()
        {
            _moveTimer.Dispose();
            DisposeConnector(ref Runtime);
            DisposeConnector(ref Open);
            DisposeConnector(ref Close);
            DisposeConnector(ref Setpoint);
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
                throw new NotSupportedException(PortType.ToString() + ": Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
