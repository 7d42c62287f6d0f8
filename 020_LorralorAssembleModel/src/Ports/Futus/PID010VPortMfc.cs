using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// PID of a Torvonix module with a 0-10 V output (Ventil): besides the CPU PID's values it has
    /// the output and process value ranges, the down position with its start option, and the
    /// output frequency; the module reads them back.
    /// </summary>
    public class PID010VPortMfc : CpuPIDPortMfc
    {
        public new enum Connectors : byte
        {
            Ventil = 18,
            OutputMin = 21,
            OutputMax = 22,
            ProcessValueMin = 23,
            ProcessValueMax = 24,
            DownPos = 25,
            Frequence = 26,
            StartAtDownPosition = 27
        }

        public PortConnector Ventil, OutputMin, OutputMax, ProcessValueMin, ProcessValueMax, DownPos, Frequence, StartAtDownPosition;

        public PID010VPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.PID010V)
        {
            Create();
        }

        public PID010VPortMfc(AnyModulMfc modul, ushort iMAddress)
            : base(modul, iMAddress, PortTypes.PID010V)
        {
            Create();
        }

        private PortConnector Parameter(Connectors id, double min, double max)
        {
            PortConnector parameter = Parameter((CpuPIDPortMfc.Connectors)id, 1, min, max);
            ConnectorList.Add(parameter);
            return parameter;
        }

        private void Create()
        {
            Ventil = Output(CpuPIDPortMfc.Connectors.Ventil);
            ConnectorList.Add(Ventil);
            OutputMin = Parameter(Connectors.OutputMin, 0, 100);
            OutputMax = Parameter(Connectors.OutputMax, 0, 100);
            ProcessValueMin = Parameter(Connectors.ProcessValueMin, -1000, 1000);
            ProcessValueMax = Parameter(Connectors.ProcessValueMax, -1000, 1000);
            DownPos = Parameter(Connectors.DownPos, 0, 100);
            Frequence = Parameter(Connectors.Frequence, 0, 1000);
            StartAtDownPosition = Parameter(Connectors.StartAtDownPosition, 0, 1);
        }

        public override void Dispose()
        {
            DisposeConnector(ref Ventil);
            DisposeConnector(ref OutputMin);
            DisposeConnector(ref OutputMax);
            DisposeConnector(ref ProcessValueMin);
            DisposeConnector(ref ProcessValueMax);
            DisposeConnector(ref DownPos);
            DisposeConnector(ref Frequence);
            DisposeConnector(ref StartAtDownPosition);
            base.Dispose();
        }
    }
}
