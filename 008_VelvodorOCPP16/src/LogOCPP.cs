using System;
using System.IO;
using System.Threading;

namespace Velvodor.OCPP16
{
    /// <summary>
    /// Static debug logger of the OCPP library. All writes are serialized on logLock and go to one
    /// log file, which is moved aside once it passes about 1 MB.
    /// </summary>
    public static class LogOCPP
    {
        private static StreamWriter logFile = null;

        private static object logLock = new object();

        public static void DebugExc(string label, Exception ex)
        {
            // Each exception level is logged as its own entry, labelled with its nesting depth.
            for (int indent = 0; ex != null; indent++, ex = ex.InnerException)
                Debug(label + " [" + indent.ToString() + "] " + ex.Message + Environment.NewLine + ex.StackTrace);
        }

        public static void Debug(string message)
        {
            lock (logLock)
            {
                try
                {
                    if (logFile == null)
                        logFile = new StreamWriter(new FileStream(GetFileName(), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    logFile.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + Thread.CurrentThread.ManagedThreadId.ToString() + " | " + message);
                    logFile.Flush();
                    if (logFile.BaseStream.Length > 1024000)
                    {
                        logFile.Close();
                        logFile = null;
                        File.Copy(GetFileName(), GetFileName() + ".old", true);
                        File.Delete(GetFileName());
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LogOCPP: " + ex.Message + " / " + message);
                }
            }
        }

        /// <summary>
        /// The log file; GetDiagnostics uploads it.
        /// </summary>
        public static string GetFileName()
        {
            return Path.Combine(Path.GetTempPath(), "OCPP16.log");
        }
    }
}
