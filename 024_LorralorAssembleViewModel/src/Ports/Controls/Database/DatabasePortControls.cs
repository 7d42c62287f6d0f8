namespace Lorralor.Assemble.ViewModel.Ports.Controls.Database
{
    // The editor panels of the database ports (PortBase.GetPortControl). Their XAML is not in the tree:
    // until the views add it, each is the empty panel of its base, PortControl. Their code-behind (*.xaml.cs) is here but waits for its XAML.
    public partial class CardCheck : PortControl { }
    public partial class ChargePoint : PortControl { }
    public partial class ChargingStation : PortControl { }
    public partial class DataTransfer : PortControl { }
    public partial class EnergyCommunity : PortControl { }
    public partial class EnergyData : PortControl { }
    public partial class Invoice : PortControl { }
    public partial class SystemState : PortControl { }
    public partial class Vehicle : PortControl { }
}
