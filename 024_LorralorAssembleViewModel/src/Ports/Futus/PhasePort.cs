using System.Collections.Generic;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Dimmer output of a Futus module (phase angle or full waves); in Kombi mode it is paired with another phase output.
    /// </summary>
    public class PhasePort : KombiPortBase, ITimedGetValue, IOutputPort
    {
        public PhasePort(ModulBase parent, ushort iMAddress)
            : this(new PhasePortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public PhasePort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new PhasePortMfc(fb, iFBAddress))
        {
        }

        public PhasePort(PhasePortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_PhasePort";
            AddDesignerType((byte)PhasePortType.Phasenanschnitt, PhasePortType.Phasenanschnitt.ToString());
            AddDesignerType((byte)PhasePortType.Wellenpaket, PhasePortType.Wellenpaket.ToString());
        }

        public override string GetCurrentTypeName()
        {
            return ((PhasePortType)PortMfc.ConfigType).ToString();
        }

        /// <summary>
        /// A phase output is combined with another phase output of the module (phase or time phase).
        /// </summary>
        public override Dictionary<ushort, string> GetKombiModePorts()
        {
            return GetKombiModePorts(port => port is PhasePort || port is TimePhasePort);
        }
    }
}
