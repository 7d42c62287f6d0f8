using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Heat meter input of a Futus module: an impulse input that also counts the flow.
    /// </summary>
    public class WmzPort : ImpulsPort
    {
        public WmzPort(ModulBase parent, ushort iMAddress)
            : this(new WmzPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public WmzPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new WmzPortMfc(fb, iFBAddress))
        {
        }

        public WmzPort(WmzPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_WmzPort";
        }

        /// <summary>
        /// The current flow as text.
        /// </summary>
        public string DisplayDurchflussValue
        {
            get { return ((WmzPortMfc)PortMfc).DFCurrent.Value.ToString(); }
        }

        /// <summary>
        /// The total flow as text.
        /// </summary>
        public string DisplayTotalDurchflussValue
        {
            get { return ((WmzPortMfc)PortMfc).DFTotal.Value.ToString(); }
        }
    }
}
