namespace Lorralor.Assemble.ViewModel.Ports.Controls.Wago
{
    // The editor panels of the Wago ports (PortBase.GetPortControl). Their XAML is not in the tree:
    // until the views add it, each is the empty panel of its base, PortControl.
    public partial class Dali : PortControl { }
    public partial class RBG : PortControl { }
    public partial class ThreePowerMeasure : PortControl { }
}
