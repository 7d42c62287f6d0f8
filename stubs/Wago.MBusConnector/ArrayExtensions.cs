// Stand-in for the WAGO M-Bus connector library: hex text of frames for the log.
using System.Text;

namespace Wago.MBusConnector.MBusTunnelProtocol.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Two hex digits a byte, separated by blanks, e.g. "10 7B 01 7C 16".
        /// </summary>
        public static string ToHexString(this byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
