using System;
using System.Net.Sockets;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// Socket helpers of the controller's links; timeouts are in milliseconds.
    /// </summary>
    public static class SocketMfc
    {
        /// <summary>
        /// The file the runtime writes its controller id to, beside the program.
        /// </summary>
        public const string CID_FILE_PATH = "cid";

        /// <summary>
        /// Waits up to timeout for the socket to turn readable; readable with nothing to read means
        /// the other side has closed.
        /// </summary>
        public static bool IsConnected(Socket socket, int timeout)
        {
            if (socket == null || !socket.Connected)
            {
                return false;
            }
            return !(socket.Poll(timeout * 1000, SelectMode.SelectRead) && socket.Available == 0);
        }

        /// <summary>
        /// Reads what has arrived, waiting up to timeout for the first byte. Returns an empty string
        /// on success, else the error (data is then empty).
        /// </summary>
        public static string Receive(Socket socket, int timeout, out byte[] data)
        {
            data = new byte[0];
            try
            {
                if (!socket.Poll(timeout * 1000, SelectMode.SelectRead))
                {
                    return "No data within " + timeout + " ms";
                }
                int available = socket.Available;
                if (available == 0)
                {
                    return "Connection closed by the remote side";
                }
                byte[] received = new byte[available];
                int read = socket.Receive(received, 0, available, SocketFlags.None);
                Array.Resize(ref received, read);
                data = received;
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
