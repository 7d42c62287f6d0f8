namespace Lorralor.Assemble.ViewModel.Ports.Controls.Futus
{
    // The editor panels of the Futus module ports (PortBase.GetPortControl). Their XAML is not in the tree:
    // until the views add it, each is the empty panel of its base, PortControl.
    public partial class Analog_Ausgang_010V : PortControl { }
    public partial class Analog_Ausgang_420MA : PortControl { }
    public partial class Analog_Ausgang_PWM : PortControl { }
    public partial class Analog_Eingang_010V : PortControl { }
    public partial class Analog_Eingang_420MA : PortControl { }
    public partial class Analog_Eingang_PWM : PortControl { }
    public partial class CpuPID : PortControl { }
    public partial class FastDI : PortControl { }
    public partial class PID010V : PortControl { }
    public partial class TemperatureCustom : PortControl { }
}
