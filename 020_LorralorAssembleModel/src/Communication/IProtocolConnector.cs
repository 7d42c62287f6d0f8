/*
 * Extends IPackageReader with connection control, writes, sync waits and buffer discarding for a
 * protocol link.
 */
using System;

using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication;

public interface IProtocolConnector : IPackageReader
{
    Interfaces.CommunicationInterface ConnectInfo { get; set; }

    ResultInfo Connect();

    bool IsOpen();

    void Disconnect();

    /// <summary>
    /// Follows the Begin/End pattern: the returned IAsyncResult is passed to EndRead to get the
    /// number of bytes read.
    /// </summary>
    IAsyncResult ReadBytesAsync(byte[] data, int inPos, int byte2Read, int timeout, AsyncCallback callback);

    int EndRead(IAsyncResult result);

    bool Wait4Sync(byte[] sync, int timeout);

    byte Wait4Any(byte[] sync, int timeout);

    bool WriteTimed(byte[] data, int timeout);

    bool WriteBytes(byte[] data);

    bool WriteBytes(byte[] data, int length);

    bool DiscardBuffer();
}
