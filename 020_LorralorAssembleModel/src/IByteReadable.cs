/*
 * Contract for types that read their content from a Zigbee ByteReader.
 */
using Lorralor.Assemble.Model.Communication.Zigbee;

internal interface IByteReadable
{
	void ReadBytes(ByteReader reader);
}
