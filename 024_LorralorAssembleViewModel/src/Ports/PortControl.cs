using System.Windows.Controls;
using System.Windows.Media;

namespace Lorralor.Assemble.ViewModel.Ports
{
    /// <summary>
    /// Base of the editor panels that a port shows in the logic designer (PortBase.GetPortControl);
    /// without a port of its own it is the empty panel of ports that have no settings.
    /// </summary>
    public class PortControl : UserControl
    {
        private readonly PortBase currentPort;

        public PortControl()
        {
        }

        public PortControl(PortBase currentPort)
        {
            this.currentPort = currentPort;
            DataContext = currentPort;
        }

        public PortBase CurrentPort
        {
            get { return currentPort; }
        }

        /// <summary>
        /// The panel's background; the designer marks externally changeable ports with it.
        /// </summary>
        public Brush BackgroundColor
        {
            get { return Background; }
            set { Background = value; }
        }
    }
}
