using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// CPU PID port that drives a 0-10 V valve (valve output, interval and run time on top of the
    /// CPU PID port).
    /// </summary>
    public class CpuPID010VPort : CpuPIDPort
    {
        public CpuPID010VPort(ModulBase parent, ushort iMAddress)
            : this(new CpuPID010VPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public CpuPID010VPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new CpuPID010VPortMfc(fb, iFBAddress))
        {
        }

        public CpuPID010VPort(CpuPID010VPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_CpuPID010VPort";
        }
    }
}
