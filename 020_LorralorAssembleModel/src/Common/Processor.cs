using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Common
{
    /// <summary>
    /// The one logic queue of the process and the worker that empties it: a changed connector is
    /// queued here and its port takes the change in on the worker thread. The running schema
    /// starts and stops the worker.
    /// </summary>
    public static class Processor
    {
        public static readonly LogicItemQueue LogicQueue = new LogicItemQueue();

        public static readonly LogicProcessor LogicProcessor = new LogicProcessor(LogicQueue);
    }
}
