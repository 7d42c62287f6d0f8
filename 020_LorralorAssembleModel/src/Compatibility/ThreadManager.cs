using System.Threading;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// Thread scheduling of the runtime: long loops yield between items, and the physical module
    /// I/O and the RS485 bus are each used by one thread at a time.
    /// </summary>
    public static class ThreadManager
    {
        private static readonly object PhysIOLock = new object();
        private static readonly object RS485Lock = new object();

        /// <summary>
        /// Gives the rest of the time slice to other waiting threads.
        /// </summary>
        public static void Wait4Single()
        {
            Thread.Sleep(0);
        }

        public static void EnterPhysIO()
        {
            MonitorExt.Enter(PhysIOLock);
        }

        public static void ExitPhysIO()
        {
            Monitor.Exit(PhysIOLock);
        }

        public static void EnterRS485()
        {
            MonitorExt.Enter(RS485Lock);
        }

        /// <summary>
        /// Does nothing when this thread does not hold the bus.
        /// </summary>
        public static void ExitRS485()
        {
            if (Monitor.IsEntered(RS485Lock)) Monitor.Exit(RS485Lock);
        }
    }
}
