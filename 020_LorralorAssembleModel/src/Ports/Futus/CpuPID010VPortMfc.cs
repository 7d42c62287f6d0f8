using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// CPU module PID with a 0-10 V valve output (Ventil), its sample Interval (s) and the valve's
    /// Runtime (s) instead of a minimum speed.
    /// </summary>
    public class CpuPID010VPortMfc : CpuPIDPortMfc
    {
        public new enum Connectors : byte
        {
            Ventil = 18,
            Interval = 19,
            Runtime = 20
        }

        public PortConnector Ventil, Interval, Runtime;

        public CpuPID010VPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.CpuPID010V)
        {
            Create();
        }

        public CpuPID010VPortMfc(AnyModulMfc modul, ushort iMAddress)
            : base(modul, iMAddress, PortTypes.CpuPID010V)
        {
            Create();
        }

        private void Create()
        {
            Ventil = Output(CpuPIDPortMfc.Connectors.Ventil);
            Interval = Parameter((CpuPIDPortMfc.Connectors)Connectors.Interval, 0, 1, 3600);
            Runtime = Parameter((CpuPIDPortMfc.Connectors)Connectors.Runtime, 0, 1, 3600);
            ConnectorList.Add(Ventil);
            ConnectorList.Add(Interval);
            ConnectorList.Add(Runtime);
        }

        public override void Dispose()
        {
            DisposeConnector(ref Ventil);
            DisposeConnector(ref Interval);
            DisposeConnector(ref Runtime);
            base.Dispose();
        }
    }
}
