using System.Collections.Generic;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    /// <summary>
    /// Relay output of a Futus module; in Kombi mode it is paired with another relay so only one of them is on.
    /// </summary>
    public class RelaisPort : KombiPortBase, ITimedGetValue, IOutputPort
    {
        public RelaisPort(ModulBase parent, ushort iMAddress)
            : this(new RelaisPortMfc(parent.ModulMfc, iMAddress))
        {
            InitModul(parent);
        }

        public RelaisPort(FunctionBlockRss fb, ushort iFBAddress)
            : this(new RelaisPortMfc(fb, iFBAddress))
        {
        }

        public RelaisPort(RelaisPortMfc mfcPort)
            : base(mfcPort)
        {
            ResourceName = "VL_Assemble_RelaisPort";
            AddDesignerType((byte)RelaisPortTypes.Standard, RelaisPortTypes.Standard.ToString());
            AddDesignerType((byte)RelaisPortTypes.Manual, RelaisPortTypes.Manual.ToString());
        }

        public override string GetCurrentTypeName()
        {
            return ((RelaisPortTypes)PortMfc.ConfigType).ToString();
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
