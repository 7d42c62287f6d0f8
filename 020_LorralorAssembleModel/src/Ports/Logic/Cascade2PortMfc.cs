using System;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Stage cascade that switches one stage at a time, StepDelay seconds apart.
    /// </summary>
    public class Cascade2PortMfc : CascadePortMfc
    {
        public PortConnector StepDelay;

        private readonly TimerMfc timer;

        public Cascade2PortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Cascade2)
        {
            StepDelay = new PortConnector(this, (byte)Connectors.StepDelay, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 86400));
            StepDelay.Value = 60d;
            StepDelay.Send2Flash = true;
            ConnectorList.Add(StepDelay);
            timer = new TimerMfc(o => ComputeResult(), null);
            timer.Name = "Cascade2Port " + iFBAddress.ToString();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.Stop();
        }

        public override void Dispose()
        {
            timer.Dispose();
            DisposeConnector(ref StepDelay);
            base.Dispose();
        }

        protected override void ComputeStages()
        {
            if (timer.IsRunning)
                return;
            if (Step(Wanted) && FunctionBlock.Schema.IsRunning)
                timer.StartMs((long)(StepDelay.Value.GetValueOrDefault(0d) * 1000));
        }
    }
}
