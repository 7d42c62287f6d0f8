using System;
using System.Text;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// The model's debug log; it writes through the process-wide Lorralor.Core.Logging.Log.
    /// </summary>
    public static class LogMfc
    {
        /// <summary>
        /// Process-wide switch: byte traces are written only while it is set.
        /// </summary>
        public static bool Trace2Debug;

        static LogMfc()
        {
            // Log needs a logger before its first call; a later Initialize with a name is ignored.
            Log.Initialize();
        }

        public static void Debug(string message)
        {
            Log.Debug(message);
        }

        public static void Debug(object message)
        {
            Log.Debug(Convert.ToString(message));
        }

        public static void DebugExc(string message, Exception exception)
        {
            Log.Debug(message, exception);
        }

        public static void TraceBytes(byte[] data, string header)
        {
            TraceBytes(data, 0, data == null ? 0 : data.Length, header);
        }

        public static void TraceBytes(byte[] data, int length, string header)
        {
            TraceBytes(data, 0, length, header);
        }

        /// <summary>
        /// Writes the header and count bytes from offset as hex.
        /// </summary>
        public static void TraceBytes(byte[] data, int offset, int count, string header)
        {
            if (!Trace2Debug) return;
            StringBuilder sb = new StringBuilder(header).Append(" [").Append(count).Append("]");
            for (int i = offset; data != null && i < offset + count && i < data.Length; i++)
            {
                sb.Append(' ').Append(data[i].ToString("X2"));
            }
            Log.Debug(sb.ToString());
        }

        /// <summary>
        /// Writes the header and the registers as hex.
        /// </summary>
        public static void TraceBytes(ushort[] registers, string header)
        {
            if (!Trace2Debug) return;
            StringBuilder sb = new StringBuilder(header).Append(" [").Append(registers.Length).Append("]");
            foreach (ushort register in registers)
            {
                sb.Append(' ').Append(register.ToString("X4"));
            }
            Log.Debug(sb.ToString());
        }

        /// <summary>
        /// The message followed by each exception of the InnerException chain with its type and
        /// text, then the stack trace of the outermost one.
        /// </summary>
        public static string GetExceptionInfo(string message, Exception exception)
        {
            StringBuilder sb = new StringBuilder(message);
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                sb.Append(": ").Append(e.GetType().Name).Append(' ').Append(e.Message);
            }
            if (exception != null) sb.AppendLine().Append(exception.StackTrace);
            return sb.ToString();
        }

        /// <summary>
        /// Appends the exception texts to sb, cut to maxLength characters.
        /// </summary>
        public static void GetExceptionInfoLimited(StringBuilder sb, Exception exception, int maxLength)
        {
            string info = GetExceptionInfo(string.Empty, exception);
            sb.Append(info.Length > maxLength ? info.Substring(0, maxLength) : info);
        }
    }
}
