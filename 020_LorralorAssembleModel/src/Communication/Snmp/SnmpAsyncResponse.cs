using SnmpSharpNet;
using System;

namespace Lorralor.Assemble.Model.Communication.Snmp
{
    /// <summary>
    /// Delegate that's invoked when we receive a response to an asynchronous request.
    /// </summary>
    /// <param name="result">
    /// Asynchronous request has completed with this result.
    /// </param>
    /// <param name="packet">
    /// A valid ResponsePacket if result is <see cref="AsyncRequestResult.NoError"/>. Otherwise,
    /// this parameter may be null.
    /// </param>
    /// <remarks>
    /// <para>
    /// This is a should-be-fully-documented-in-each-implementation delegate.
    /// </para>
    /// </remarks>
    public delegate void SnmpAsyncResponse(AsyncRequestResult result, SnmpPacket packet);
}
