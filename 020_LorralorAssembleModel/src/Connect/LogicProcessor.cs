/*
 * Runs one background worker thread that drains a LogicItemQueue of PortConnector items and lets
 * each connector's port react to its changed value. The queue's ItemEnqueued event sets an
 * AutoResetEvent, and the worker sleeps on that event whenever Dequeue returns null. Start and
 * ReStart create the thread. Stop clears isRunning, wakes the worker, waits for it and empties the
 * queue. Start, ReStart and Stop take lockObject while they work. Errors while handling one item
 * are reported and the loop goes on.
 */
using System;
using System.Threading;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Connect
{
    public class LogicProcessor
    {
        private LogicItemQueue queue;
        /// <summary>
        /// Starts unsignaled. Because it is auto-reset, several Set calls while the worker is busy
        /// collapse into one wake-up; the worker keeps dequeuing until the queue returns null
        /// before it waits again, so no item is left behind by that.
        /// </summary>
        private AutoResetEvent itemSignal = new AutoResetEvent(false);
        private Thread workerThread;
        /// <summary>
        /// Read by the worker loop on every pass; clearing it lets the loop end after the current
        /// item or wait.
        /// </summary>
        private bool isRunning;
        private TraceLockObject lockObject = new TraceLockObject(ck.yj(-1314693560));
        public LogicProcessor(LogicItemQueue queue)
        {
            this.queue = queue;
            // From here on every enqueue wakes the worker, even before Start; a Set with no
            // waiting thread stays pending until the first WaitOne.
            this.queue.ItemEnqueued += new RssEventHandler(this.OnItemEnqueued);
        }

        private void OnItemEnqueued(object sender)
        {
            this.SignalWorker();
        }

        private void SignalWorker()
        {
            try
            {
                this.itemSignal.Set();
            }
            catch (Exception ex)
            {
                MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.LogicProcessorStartWorkerError, new string[]
				{
					ex.Message
				}, true);
            }
        }

        public void Start()
        {
            // A second Start while running returns without creating another thread.
            if (this.isRunning)
            {
                return;
            }
            MonitorExt.Enter2(this.lockObject, GlobalsMfc.Schema);
            try
            {
                this.workerThread = new Thread(new ThreadStart(this.ProcessQueue));
                this.workerThread.Name = ck.yj(-1314693528);
                this.workerThread.Priority = ThreadPriority.AboveNormal;
                this.isRunning = true;
                this.workerThread.Start();
                MsgMfc.SendTraceMessage(null, ck.yj(-1314693603));
            }
            finally
            {
                MonitorExt.Exit2(this.lockObject, GlobalsMfc.Schema);
            }
        }

        public void ReStart()
        {
            if (this.isRunning)
            {
                return;
            }
            MonitorExt.Enter2(this.lockObject, GlobalsMfc.Schema);
            try
            {
                // An old worker that is still alive is interrupted; it is joined unless it is
                // currently blocked in a wait, sleep or join, and the reference is then dropped
                // before a new thread replaces it.
                if (this.workerThread != null && this.workerThread.IsAlive)
                {
                    this.workerThread.Interrupt();
                    if (this.workerThread.ThreadState != ThreadState.WaitSleepJoin)
                    {
                        this.workerThread.Join();
                    }
                    this.workerThread = null;
                }
                this.workerThread = new Thread(new ThreadStart(this.ProcessQueue));
                this.workerThread.Name = ck.yj(-1314693528);
                this.workerThread.Priority = ThreadPriority.AboveNormal;
                this.isRunning = true;
                this.workerThread.Start();
                if (this.queue.Trace)
                {
                    MsgMfc.SendTraceMessage(null, ck.yj(-1314693603));
                }
            }
            finally
            {
                MonitorExt.Exit2(this.lockObject, GlobalsMfc.Schema);
            }
        }

        public void Stop()
        {
            MonitorExt.Enter2(this.lockObject, GlobalsMfc.Schema);
            try
            {
                // isRunning is cleared before signalling so that the worker, woken from WaitOne,
                // sees false at the loop check and returns.
                this.isRunning = false;
                this.SignalWorker();
                if (this.workerThread != null)
                {
                    // Waits at most 10000 ms (10 seconds); the thread reference is dropped whether
                    // or not the worker has ended by then.
                    this.workerThread.Join(10000);
                }
                this.workerThread = null;
                // Pending items are discarded, so a later Start begins with an empty queue.
                this.queue.Clear();
                if (this.queue.Trace)
                {
                    MsgMfc.SendTraceMessage(null, ck.yj(-1314693573));
                }
            }
            finally
            {
                MonitorExt.Exit2(this.lockObject, GlobalsMfc.Schema);
            }
        }

        private void ProcessQueue()
        {
            try
            {
                while (this.isRunning)
                {
                    PortConnector portConnector = null;
                    try
                    {
                        portConnector = this.queue.Dequeue();
                        // Connectors whose port or function block is missing are taken off the
                        // queue and skipped.
                        if (portConnector != null)
                        {
                            if (portConnector.Port != null && portConnector.Port.FunctionBlock != null)
                            {
                                portConnector.Port.ConnectorValueChanged(portConnector);
                                ThreadManager.Wait4Single();
                            }
                        }
                        else
                        {
                            // An empty queue puts the worker to sleep until the next enqueue or
                            // Stop sets the event.
                            this.itemSignal.WaitOne();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The report is tied to the connector when one was dequeued, otherwise to
                        // the queue's schema, or to no owner when the queue is null; in each case
                        // the loop carries on with the next item.
                        if (portConnector == null)
                        {
                            if (this.queue != null)
                            {
                                MsgMfc.SendExceptionMessage(this.queue.Schema, ck.yj(-1314693159) + ex.Message + ck.yj(-1314680355) + ex.StackTrace, ex);
                            }
                            else
                            {
                                MsgMfc.SendExceptionMessage(null, ck.yj(-1314693127) + ex.Message + ck.yj(-1314680355) + ex.StackTrace, ex);
                            }
                        }
                        else
                        {
                            MsgMfc.SendExceptionMessage(portConnector, ck.yj(-1314693223) + ex.Message + ck.yj(-1314680355) + ex.StackTrace, ex);
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // Reached only when something throws outside the inner try, such as a reporting
                // call inside the inner catch; the worker thread then ends.
                MsgMfc.SendExceptionMessage(null, ck.yj(-1314693191), ex2);
            }
        }
    }
}
