/*
 * Contracts for EnOcean packets, layered by data bytes: IBasicPacket gives type and serialization,
 * IParseBase adds sender, destination, radio type and status, IParseData0, IParseData1 and
 * IParseData4 each build on the previous with Db0, IsData and Db1 to Db3, and IParseDataVLD
 * carries a variable byte array instead. IRawPacket reads header and payload from an
 * IPackageReader, and IProcessor manages connecting, listening and running.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.common;

public interface IBasicPacket
{
	byte Packettype { get; set; }

	byte[] ToBytes();
}
public interface IProcessor
{
	bool Trace { get; set; }

	void StartListen();

	void StopListen();

	ResultInfo Connect();

	void Disconnect();

	bool IsOpen();

	void Run();

	void ResetPortList();
}
public interface IRawPacket
{
	bool ReadHeader(IPackageReader connector);

	bool ReadPayload(IPackageReader connector);
}
public interface IParseBase : IBasicPacket
{
	EnoceanId SenderId { get; set; }

	EnoceanRadioTypes RadioType { get; set; }

	EnoceanId DestinationId { get; set; }

	byte Status4Bit { get; set; }

	bool NuState { get; }

	bool T21State { get; }
}
public interface IParseData0 : IParseBase, IBasicPacket
{
	byte Db0 { get; set; }
}
public interface IParseData1 : IParseData0, IParseBase, IBasicPacket
{
	bool IsData { get; }
}
public interface IParseData4 : IParseData1, IParseData0, IParseBase, IBasicPacket
{
	byte Db1 { get; set; }

	byte Db2 { get; set; }

	byte Db3 { get; set; }
}
public interface IParseDataVLD : IParseBase, IBasicPacket
{
	byte[] UserData { get; }
}
