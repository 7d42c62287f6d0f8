namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls.Logic
{
    // The editor panels of the Futus logic ports (PortBase.GetPortControl). Their XAML is not in the tree:
    // until the views add it, each is the empty panel of its base, PortControl.
    public partial class Bit : PortControl { }
    public partial class Cascade2 : PortControl { }
    public partial class TextPort : PortControl { }
    public partial class Timetable : PortControl { }
    public partial class Valve : PortControl { }
}
