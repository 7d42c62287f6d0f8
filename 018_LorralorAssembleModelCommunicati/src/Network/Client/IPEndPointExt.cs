using System.Net;

namespace Lorralor.Assemble.Model.Communication.Network
{
    public static class IPEndPointExt
    {
        /// <summary>
        /// The address as text; an IPv4 address mapped into IPv6 is written as IPv4.
        /// </summary>
        public static string ToMappedIPString(this IPEndPoint endPoint)
        {
            IPAddress address = endPoint.Address;
            return address.IsIPv4MappedToIPv6 ? address.MapToIPv4().ToString() : address.ToString();
        }
    }
}
