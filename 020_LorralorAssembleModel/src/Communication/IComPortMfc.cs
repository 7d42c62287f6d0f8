/*
 * Contract for a port to a module bus: the connection is described by ConnectInfo and managed by
 * Connect, Disconnect and ReConnect, CanConnect tests a given interface, and Initialize takes a
 * schema while InitializeModul and UnInitializeModul handle single modules. Port values, configs
 * and Kombi port modes are read and written per port, and every call returns a ResultInfo.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication;

public interface IComPortMfc
{
	bool Trace { get; set; }

	CommunicationInterface ConnectInfo { get; set; }

	bool IsConnected { get; }

	ResultInfo Connect();

	ResultInfo Connect(CommunicationInterface oConnectInfo);

	ResultInfo Disconnect();

	ResultInfo ReConnect();

	ResultInfo CanConnect(CommunicationInterface oConnectInfo);

	ResultInfo Initialize(SchemaMfc schema);

	ResultInfo InitializeModul(Modules.AnyModulMfc modul);

	ResultInfo UnInitializeModul(Modules.AnyModulMfc modul);

	ResultInfo ChangeAddress(ulong iOldAddress, ulong iNewAddress);

	ResultInfo GetModulType(int timeout, ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware);

	/// <summary>
	/// Unlike GetModulType, which queries a known address, this hands back the address through an
	/// out parameter, along with type and firmware strings.
	/// </summary>
	ResultInfo GetFirstModulType(int timeout, out ulong iAddress, out int iFutusType, out string strFirmware, out string strFullFirmware);

	ResultInfo ResetModul(ulong iAddress);

	ResultInfo SetPortValue(BasicPortBaseMfc port);

	ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector);

	ResultInfo GetPortValue(BasicPortBaseMfc port);

	ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector);

	ResultInfo SetPortConfig(BasicPortBaseMfc port);

	ResultInfo GetPortConfig(BasicPortBaseMfc port);

	ResultInfo SetPortMode(KombiPortBaseMfc port);

	ResultInfo GetPortMode(KombiPortBaseMfc port);
}
