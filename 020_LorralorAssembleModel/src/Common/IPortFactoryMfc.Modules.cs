using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Common;

public partial interface IPortFactoryMfc
{
	BasicPortBaseMfc CreatePort(PortTypes portType, AnyModulMfc modul, ushort iMAddress);
}
