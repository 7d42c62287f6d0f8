using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Futus;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Blind drive view-model: a valve port (its model derives from the valve's) with the blind's
    /// own name, type and panel; its designer data is the valve port's.
    /// </summary>
    public class JalousiePort : ValvePort
    {
        public JalousiePort(JalousiePortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Logic.JalousiePort";
            DesignerTypes.Clear();
            AddDesignerType((byte)JalousiePortTypes.MitLamellen, JalousiePortTypes.MitLamellen.ToString());
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.Jalousie();
        }
    }
}
