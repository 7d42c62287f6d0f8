using System.Collections.Generic;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Relay output of a Futus module that switches for a set time; it can be paired like a relay.
    /// </summary>
    public class TimeRelaisPort : KombiPortBase, IOutputPort
    {
        public TimeRelaisPort(ModulBase parent, ushort iMAddress)
            : this(new TimeRelaisPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public TimeRelaisPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new TimeRelaisPortMfc(fb, iFBAddress))
        {
        }

        public TimeRelaisPort(TimeRelaisPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_TimeRelaisPort";
        }

        /// <summary>
        /// A relay is combined with another relay port of the module (relay or time relay), so that
        /// only one of the two is on.
        /// </summary>
        public override Dictionary<ushort, string> GetKombiModePorts()
        {
            return GetKombiModePorts(port => port is RelaisPort || port is TimeRelaisPort);
        }
    }
}
