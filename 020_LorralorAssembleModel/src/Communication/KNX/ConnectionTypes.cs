namespace Lorralor.Assemble.Model.Communication.KNX;

/// <summary>
/// The Connectiontype to the KNX Bus
/// </summary>
public enum ConnectionTypes
{
	None = 0,
	IP,
	USB,
	TinySerial
}
