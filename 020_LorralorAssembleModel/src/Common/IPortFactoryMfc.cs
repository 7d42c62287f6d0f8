using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Common;

public partial interface IPortFactoryMfc
{
	/// <summary>
	/// Two overloads separate ports on function blocks from ports on modules (in
	/// IPortFactoryMfc.Modules.cs); the address is a ushort in both.
	/// </summary>
	PortBaseMfc CreatePort(PortTypes portType, FunctionBlockMfc fb, ushort iFBAddress);
}
