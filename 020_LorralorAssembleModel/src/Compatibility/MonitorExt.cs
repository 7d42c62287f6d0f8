using System.Threading;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// Monitor locking that logs a lock held longer than WaitWarningMs before it goes on waiting.
    /// A TraceLockObject tells its name and the IsBlockingId/BlockingDetails its holder left.
    /// Every Enter is paired with Monitor.Exit, Exit or Exit2.
    /// </summary>
    public static class MonitorExt
    {
        public static int WaitWarningMs = 10000;

        public static void Enter(object lockObject)
        {
            Enter2(lockObject, null);
        }

        /// <summary>
        /// owner names who waits (a schema, port or module), for the log.
        /// </summary>
        public static void Enter2(object lockObject, object owner)
        {
            if (Monitor.TryEnter(lockObject, WaitWarningMs)) return;
            LogMfc.Debug("MonitorExt: waiting for " + Describe(lockObject) + (owner != null ? " by " + owner : string.Empty));
            Monitor.Enter(lockObject);
        }

        public static bool TryEnter(object lockObject, int timeoutMs)
        {
            return Monitor.TryEnter(lockObject, timeoutMs);
        }

        /// <summary>
        /// Enters like Enter, logging after timeoutMs, and then marks the lock with blockingId.
        /// </summary>
        public static void Try2Enter(TraceLockObject lockObject, int blockingId, int timeoutMs)
        {
            if (!Monitor.TryEnter(lockObject, timeoutMs))
            {
                LogMfc.Debug("MonitorExt: " + blockingId + " waiting for " + Describe(lockObject));
                Monitor.Enter(lockObject);
            }
            lockObject.IsBlockingId = blockingId;
        }

        public static void Exit(object lockObject)
        {
            Exit2(lockObject, null);
        }

        public static void Exit2(object lockObject, object owner)
        {
            TraceLockObject traced = lockObject as TraceLockObject;
            if (traced != null && traced.StackTraceAtExit)
            {
                LogMfc.Debug("MonitorExt: exit " + traced.Name + (owner != null ? " by " + owner : string.Empty) + System.Environment.NewLine + System.Environment.StackTrace);
            }
            Monitor.Exit(lockObject);
        }

        private static string Describe(object lockObject)
        {
            TraceLockObject traced = lockObject as TraceLockObject;
            if (traced == null) return lockObject.GetType().Name;
            return traced.Name + " (held at " + traced.IsBlockingId + " " + traced.BlockingDetails + ")";
        }
    }
}
