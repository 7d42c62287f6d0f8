namespace Lorralor.Assemble.ViewModel.Ports.Controls.Logic
{
    // The editor panels of the logic ports (PortBase.GetPortControl). Their XAML is not in the tree:
    // until the views add it, each is the empty panel of its base, PortControl.
    public partial class Alarm : PortControl { }
    public partial class Awattar : PortControl { }
    public partial class Boolean : PortControl { }
    public partial class BusSlaveRcv : PortControl { }
    public partial class BusSlaveSnd : PortControl { }
    public partial class Calc : PortControl { }
    public partial class Cascade : PortControl { }
    public partial class ChargeOptimizer : PortControl { }
    public partial class Color : PortControl { }
    public partial class Comment : PortControl { public Comment(PortBase port) : base(port) { } }
    public partial class Compute : PortControl { }
    public partial class Convert : PortControl { }
    public partial class Date : PortControl { }
    public partial class Delay : PortControl { }
    public partial class Emsel : PortControl { }
    public partial class Event : PortControl { }
    public partial class FunctionBlock : PortControl { }
    public partial class Heating : PortControl { }
    public partial class Heatlin : PortControl { }
    public partial class Heatout : PortControl { }
    public partial class History : PortControl { }
    public partial class Hysterese : PortControl { }
    public partial class Jalousie : PortControl { }
    public partial class Kwh : PortControl { }
    public partial class Lan : PortControl { }
    public partial class Licht : PortControl { }
    public partial class Memory : PortControl { }
    public partial class Message : PortControl { }
    public partial class MinMax : PortControl { }
    public partial class Mixing2 : PortControl { }
    public partial class Mux : PortControl { }
    public partial class NetRcv : PortControl { }
    public partial class NetSnd : PortControl { }
    public partial class Owm : PortControl { }
    public partial class Parameter : PortControl { }
    public partial class PID : PortControl { }
    public partial class Plugin : PortControl { }
    public partial class Priority : PortControl { }
    public partial class Scale : PortControl { }
    public partial class Sine : PortControl { }
    public partial class Summary : PortControl { }
    public partial class Sun : PortControl { }
    public partial class Switch : PortControl { }
    public partial class SystemInfo : PortControl { }
    public partial class TimeRange : PortControl { }
    public partial class Timer : PortControl { }
    public partial class UpDownCounter : PortControl { }
}
