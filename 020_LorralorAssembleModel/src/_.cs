/*
 * Delegate for SNMP responses: request result, peer endpoint, buffer and byte length.
 */
using System.Net;

using Lorralor.Assemble.Model.Communication.Snmp;

internal delegate void SnmpResponseHandler(AsyncRequestResult result, IPEndPoint peer, byte[] buffer, int length);
