using System;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.Network.Client
{
    /// <summary>
    /// Frames the messages of a stream socket: one byte n, the data length in n bytes (least
    /// significant first), then the data.
    /// </summary>
    public static class ApplicationLayerTransmitionControl
    {
        /// <summary>
        /// The data with the length prefix in front.
        /// </summary>
        public static byte[] AddPrefix(byte[] data)
        {
            int count = 1;
            while (count < 4 && (data.Length >> (8 * count)) != 0)
            {
                count++;
            }
            byte[] frame = new byte[1 + count + data.Length];
            frame[0] = (byte)count;
            for (int i = 0; i < count; i++)
            {
                frame[1 + i] = (byte)(data.Length >> (8 * i));
            }
            Buffer.BlockCopy(data, 0, frame, 1 + count, data.Length);
            return frame;
        }

        /// <summary>
        /// Sends one frame holding the type byte and the data; data is replaced by the frame sent.
        /// True once the whole frame is out.
        /// </summary>
        public static bool SendPrefix(Socket socket, byte type, ref byte[] data)
        {
            byte[] message = new byte[] { type }.AddByteArrays(data ?? new byte[0]);
            data = AddPrefix(message);
            int sent = 0;
            while (sent < data.Length)
            {
                sent += socket.Send(data, sent, data.Length - sent, SocketFlags.None);
            }
            return true;
        }

        /// <summary>
        /// True when the buffer holds at least one whole frame.
        /// </summary>
        public static bool IsIntegratedDataWaiting(byte[] buffer)
        {
            int length;
            int start = GetDataStart(buffer, out length);
            return start > 0 && buffer.Length - start >= length;
        }

        /// <summary>
        /// The data of the first frame; buffer keeps what follows it.
        /// </summary>
        public static byte[] ExtractIntegratedDataFromBuffer(ref byte[] buffer)
        {
            int length;
            int start = GetDataStart(buffer, out length);
            if (start <= 0 || buffer.Length - start < length)
            {
                throw new InvalidOperationException("No complete frame in the buffer");
            }
            byte[] data = ArrayExt.CopyFromByteArray(buffer, start, length);
            buffer = ArrayExt.CopyFromByteArray(buffer, start + length, buffer.Length - start - length);
            return data;
        }

        /// <summary>
        /// Where the data of the first frame begins, or 0 while the prefix itself is incomplete.
        /// </summary>
        private static int GetDataStart(byte[] buffer, out int length)
        {
            length = 0;
            if (buffer.Length < 1 || buffer.Length < 1 + buffer[0])
            {
                return 0;
            }
            byte[] lengthBytes = ArrayExt.CopyFromByteArray(buffer, 1, buffer[0]);
            length = lengthBytes.ConvertByteArrayToInt();
            return 1 + buffer[0];
        }
    }
}
