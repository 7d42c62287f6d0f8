using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Port of the schema's charge optimizer with the same OptimizerId as the charge points it
    /// regulates: it passes its enable, start power, hysteresis and delays to the optimizer and,
    /// as Control, the power available for charging (TotalPower, kW); it shows the optimizer's
    /// counts. Current is on while the optimizer regulates.
    /// </summary>
    public class ChargeOptimizerPortMfc : LogicPortBaseMfc, IChargeOptimizerPort, ISerializeMfc
    {
        public enum ChargeOptimizerPortTypes : byte
        {
            Control,
            Configuration
        }

        public enum Connectors : byte
        {
            Current = 1,
            OptimizerId = 11,
            TotalPower = 12,
            StartPower = 13,
            Hysterese = 14,
            OnDelay = 15,
            OffDelay = 16,
            RegisteredPorts = 17,
            CurrentOn = 18,
            CurrentOff = 19,
            SwitchingOn = 20,
            SwitchingOff = 21,
            CurrentPowerTotal = 22
        }

        public PortConnector OptimizerIdConnector, TotalPower, StartPower, Hysterese, OnDelay, OffDelay,
            RegisteredPorts, CurrentOn, CurrentOff, SwitchingOn, SwitchingOff, CurrentPowerTotal;

        private const byte SERIALIZE_VERSION = 1;
        private IChargeOptimizer optimizer;

        public ChargeOptimizerPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.ChargeOptimizer)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            OptimizerIdConnector = Parameter(Connectors.OptimizerId, 0, 99, 1d);
            TotalPower = new PortConnector(this, (byte)Connectors.TotalPower, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, -10000, 10000));
            StartPower = Parameter(Connectors.StartPower, 0, 1000, 4.2d);
            Hysterese = Parameter(Connectors.Hysterese, 0, 1000, 0.5d);
            OnDelay = Parameter(Connectors.OnDelay, 0, 86400, 60d);
            OffDelay = Parameter(Connectors.OffDelay, 0, 86400, 60d);
            RegisteredPorts = Output(Connectors.RegisteredPorts);
            CurrentOn = Output(Connectors.CurrentOn);
            CurrentOff = Output(Connectors.CurrentOff);
            SwitchingOn = Output(Connectors.SwitchingOn);
            SwitchingOff = Output(Connectors.SwitchingOff);
            CurrentPowerTotal = new PortConnector(this, (byte)Connectors.CurrentPowerTotal, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, -10000, 10000));
            foreach (PortConnector connector in new[] { Current, OptimizerIdConnector, TotalPower, StartPower, Hysterese, OnDelay, OffDelay,
                RegisteredPorts, CurrentOn, CurrentOff, SwitchingOn, SwitchingOff, CurrentPowerTotal })
                ConnectorList.Add(connector);
        }

        private PortConnector Parameter(Connectors id, double min, double max, double value)
        {
            var parameter = new PortConnector(this, (byte)id, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, min, max));
            parameter.Value = value;
            parameter.Send2Flash = true;
            return parameter;
        }

        private PortConnector Output(Connectors id)
        {
            return new PortConnector(this, (byte)id, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 1000));
        }

        public int OptimizerId
        {
            get { return (int)OptimizerIdConnector.Value.GetValueOrDefault(0d); }
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            if (OptimizerId > 0)
                optimizer = FunctionBlock.Schema.GetChargePortOptimizer(this);
            ComputeResult();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            if (optimizer != null)
                FunctionBlock.Schema.RemoveChargePortOptimizer(this);
            optimizer = null;
        }

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                ComputeResult();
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
                if (connector == TotalPower || connector == StartPower || connector == Hysterese || connector == OnDelay || connector == OffDelay)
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

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (optimizer == null)
                    return;
                optimizer.StartPower = StartPower.Value.GetValueOrDefault(0d);
                optimizer.Hysterese = Hysterese.Value.GetValueOrDefault(0d);
                optimizer.OnDelayTicks = (long)(OnDelay.Value.GetValueOrDefault(0d) * TimeSpan.TicksPerSecond);
                optimizer.OffDelayTicks = (long)(OffDelay.Value.GetValueOrDefault(0d) * TimeSpan.TicksPerSecond);
                optimizer.Freigabe = FreigabeEuI;
                if (ConfigType == (byte)ChargeOptimizerPortTypes.Control && TotalPower.Value.HasValue)
                    optimizer.SetTotalPower(TotalPower.Value.Value);
                DisplayOutputs();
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

        /// <summary>
        /// Shows the optimizer's state; the optimizer calls it after each change.
        /// </summary>
        public void DisplayOutputs()
        {
            IChargeOptimizer o = optimizer;
            if (o == null || Current == null)
                return;
            Current.Value = o.Freigabe ? Current.Max : Current.Min;
            RegisteredPorts.Value = o.RegisteredPorts;
            CurrentOn.Value = o.CurrentOn;
            CurrentOff.Value = o.CurrentOff;
            SwitchingOn.Value = o.SwitchingOn;
            SwitchingOff.Value = o.SwitchingOff;
            CurrentPowerTotal.Value = o.CurrentPowerTotal;
        }

        public override void Dispose()
        {
            foreach (PortConnector connector in new[] { OptimizerIdConnector, TotalPower, StartPower, Hysterese, OnDelay, OffDelay,
                RegisteredPorts, CurrentOn, CurrentOff, SwitchingOn, SwitchingOff, CurrentPowerTotal })
            {
                PortConnector c = connector;
                DisposeConnector(ref c);
            }
            base.Dispose();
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
                throw new NotSupportedException("ChargeOptimizerPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
