namespace Lorralor.Assemble.ViewModel.Ports.Controls.Extensions
{
    // The editor panels of the interface ports (PortBase.GetPortControl). Their XAML is not in the tree:
    // until the views add it, each is the empty panel of its base, PortControl.
    public partial class Bacnet : PortControl { }
    public partial class Codesys : PortControl { }
    public partial class CustomProtocol : PortControl { }
    public partial class DundH : PortControl { }
    public partial class Enocean : PortControl { }
    public partial class File : PortControl { }
    public partial class KNXIn : PortControl { }
    public partial class KNXOut : PortControl { }
    public partial class MBus : PortControl { }
    public partial class Modbus : PortControl { }
    public partial class MQTT : PortControl { }
    public partial class Nayax : PortControl { }
    public partial class OCPPClient : PortControl { }
    public partial class OpcXml : PortControl { }
    public partial class Roomi : PortControl { }
    public partial class Smi : PortControl { }
    public partial class Sms : PortControl { }
    public partial class Snmp : PortControl { }
}
