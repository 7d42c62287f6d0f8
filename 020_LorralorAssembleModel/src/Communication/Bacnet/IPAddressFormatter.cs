/*
 * Converts between dotted IPv4 text and a 64-bit integer, and checks whether a string parses as an
 * IP address.
 */
using System.Net;

namespace Lorralor.Assemble.Model.Communication.Bacnet
{
    public static class IPAddressFormatter
    {
        public static long IPToLong(string ipString)
        {
            IPAddress ipAddress;
            if (IPAddress.TryParse(ipString, out ipAddress))
            {
                byte[] bytes = ipAddress.GetAddressBytes();
                return (long)bytes[0] << 24 |
                    (long)bytes[1] << 16 |
                    (long)bytes[2] << 8 |
                    (long)bytes[3];
            }
            return 0;
        }

        /// <summary>
        /// Relies on IPAddress.TryParse reading a single decimal number as a 32-bit IPv4 value,
        /// which reverses IPToLong; when parsing fails it returns an empty string.
        /// </summary>
        public static string LongToIP(long ipAddress)
        {
            IPAddress ip;
            string res;
            if (IPAddress.TryParse(ipAddress.ToString(), out ip))
            {
                try
                {
                    res = ip.ToString();
                }catch(System.Exception e)
                {
                    res = e.Message;
                }
            }
            else
            {
                return string.Empty;
            }

            return res;
        }

        /// <summary>
        /// Returns true for anything IPAddress.TryParse accepts, IPv6 text included.
        /// </summary>
        public static bool IsValid(string ipString)
        {
            IPAddress ipAddress;
            if (IPAddress.TryParse(ipString, out ipAddress))
            {
                return true;
            }
            return false;
        }
    }
}
