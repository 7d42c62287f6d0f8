/*
 * Contract for reading bytes singly or into a buffer slice with a timeout.
 */
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication;

public interface IPackageReader
{
    bool Trace { get; set; }

    byte ReadByte();

    bool ReadBytes(byte[] data, int inPos, int inLength, int timeout);
}
