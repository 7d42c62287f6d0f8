using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Common;

public interface IPortFactoryMfc
{
	/// <summary>
	/// Two overloads separate ports on function blocks from ports on modules; the address is a
	/// ushort in both.
	/// </summary>
	PortBaseMfc CreatePort(PortTypes portType, FunctionBlockMfc fb, ushort iFBAddress);

	BasicPortBaseMfc CreatePort(PortTypes portType, AnyModulMfc modul, ushort iMAddress);
}
