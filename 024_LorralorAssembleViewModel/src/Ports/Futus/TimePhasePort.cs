using System.Collections.Generic;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Dimmer output of a Futus module that follows its input along a ramp; it can be paired like a phase output.
    /// </summary>
    public class TimePhasePort : KombiPortBase, IOutputPort
    {
        public TimePhasePort(ModulBase parent, ushort iMAddress)
            : this(new TimePhasePortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public TimePhasePort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new TimePhasePortMfc(fb, iFBAddress))
        {
        }

        public TimePhasePort(TimePhasePortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_TimePhasePort";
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
