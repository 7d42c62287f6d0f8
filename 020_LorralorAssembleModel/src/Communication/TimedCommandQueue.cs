/*
 * Keeps timed command items in an array sorted by start ticks and runs the due ones on a dedicated
 * worker thread, moving repeating items to their next start and removing one-shot items. Callers
 * add items through EnqueueWithDelay or EnqueueTicks and remove them through Cancel. Each change
 * recalculates the wait time and signals an auto-reset event, so the worker's pending wait ends
 * early and starts again with the new value. The worker collects due items under _lockTime, runs
 * them outside that lock, then recalculates its wait. While a batch runs, a one-shot timer checks
 * the head item's age and either interrupts the worker or replaces it, and Start, Stop, Suspend
 * and Resume serialise on _startStopLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Zyklisch abzuarbeitende Kommandoliste.
    /// Die Laufzeiteigenschaft is geschützt.
    /// </summary>
    public class TimedCommandQueue : IDisposable
    {
        /// <summary>
        /// Name of the item currently executing, or "?" between batches; the watchdog puts it into
        /// its error message when it interrupts the worker.
        /// </summary>
        private string _trace = "?";

        /// <summary>
        /// When true, many steps send trace or debug messages; the scheduling itself does not
        /// depend on it.
        /// </summary>
        public bool Trace;

        /// <summary>
        /// Slots 0 to _iCount-1 are sorted ascending by StartTicks, so slot 0 is always the next
        /// item due; CommandQueueExtend grows the array in steps of 1000.
        /// </summary>
        protected TimedCommandItem[] _commandItems = null;

        /// <summary>
        /// Guards the array, _iCount and the items' start ticks; it is held while items are
        /// enqueued, cancelled, shifted or collected, but not while their commands run.
        /// </summary>
        private TraceLockObject _lockTime;

        /// <summary>
        /// Serialises Start, Stop, Suspend, Resume and CheckIfThreadIsAlive against each other.
        /// </summary>
        private TraceLockObject _startStopLock;

        /// <summary>
        /// Number of occupied slots at the front of _commandItems.
        /// </summary>
        protected int _iCount;

        /// <summary>
        /// Holds only the change event, so WaitAny returns 0 when the event fired and
        /// WaitHandle.WaitTimeout when the wait ran out.
        /// </summary>
        private WaitHandle[] _waitHandles;

        protected SchemaMfc _schema;

        /// <summary>
        /// Der Name der Queue, er wird als Basis für den Thread Name verwendet
        /// </summary>
        protected string _QueueName;

        /// <summary>
        /// Loop condition of WorkThread; Stop and Dispose clear it, and ExecuteCommandItems refuses
        /// to collect while it is false.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// While true, ExecuteCommandItems returns before collecting, so due items stay queued with
        /// their old start until Resume.
        /// </summary>
        private bool _isSuspended;

        private Thread _thread;

        /// <summary>
        /// Minimum interval in ms; a computed wait below it makes the worker poll, sleeping _minMS
        /// between runs.
        /// </summary>
        private int _minMS;

        /// <summary>
        /// Milliseconds until the head item is due, capped at 10000; zero or negative when the head
        /// is already overdue.
        /// </summary>
        private int _reloadMS;

        /// <summary>
        /// UTC time at which the worker entered its polling loop; ToString shows it, and it is
        /// cleared when the loop ends.
        /// </summary>
        private DateTime? _lastThreadSleep;

        /// <summary>
        /// Watchdog timer, created disarmed; armed for 40 s when a batch starts and re-armed for 10
        /// s after each check.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Auto-reset event set on every schedule change, on Stop and on Suspend so the worker
        /// leaves its current wait.
        /// </summary>
        private AutoResetEvent _timetableChangeEvent = new AutoResetEvent(false);

        /// <summary>
        /// True while a batch of commands runs; it raises the age limit in ThreadIsWorking for
        /// external callers from 40 s to 80 s.
        /// </summary>
        private bool _timerModeOn;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public TimedCommandQueue(SchemaMfc schema, string queueName, int minMS)
        {
            // Both locks are named after the queue as passed here; SetName later changes only
            // _QueueName.
            _lockTime = new TraceLockObject(queueName + "_Lock");
            _startStopLock = new TraceLockObject(queueName + "_StartStopLock");
            _QueueName = "CommandQueue_" + queueName;
            _schema = schema;
            _minMS = minMS;
            _reloadMS = 10000;
            // The thread is only created here; Start launches it, and a finished Thread object
            // cannot be started again, so restarts create a new one.
            _thread = new Thread(WorkThread);
            // Infinite due time and period leave the watchdog idle until ExecuteCommandItems arms
            // it for a batch.
            _timer = new Timer(CheckThreadOnTimer, this, Timeout.Infinite, Timeout.Infinite);
            _waitHandles =new WaitHandle[] { _timetableChangeEvent }; 
            // Initial capacity of 1000 slots.
            this._commandItems = new TimedCommandItem[1000];
        }

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
        }

        /// <summary>
        /// When the worker last went through its loop; the runtime restarts a queue (or the
        /// schema) whose worker has not come by for too long.
        /// </summary>
        public DateTime LastCommandTime = DateTime.Now;

        public void SetName(string name)
        {
            // Lock names and the existing thread keep the name given to the constructor.
            _QueueName = "CommandQueue_" + name;
        }

        /// <summary>
        /// Watchdog callback on a timer thread. If ThreadIsWorking(true) still accepts the head
        /// item's age, it only logs. Otherwise a live worker is interrupted, which raises
        /// ThreadInterruptedException at its next blocking call, and a dead worker is replaced
        /// through ThreadRestart.
        /// </summary>
        private void CheckThreadOnTimer(object b)
        {
            try
            {
                if (ThreadIsWorking(true))
                {
                    LogMfc.Debug("CheckThreadOnTimer " + this._QueueName + ": Queue arbeitet aktuell noch");
                }
                else
                    try
                    {
                        // The inner catch swallows exceptions from the thread calls, so a worker
                        // ending at the same moment does not produce an error message.
                        if (_thread.IsAlive)
                        {
                            MsgMfc.SendErrorMessage(_schema, "Thread-Fehler", this._QueueName + ": Queue arbeitet zu lange, das wird unterbrochen. Aktion: " + this._trace, false);
                            _thread.Interrupt();
                        }
                        else
                        {
                            MsgMfc.SendErrorMessage(_schema, "Thread-Fehler", this._QueueName + ": nicht mehr aktiv", false);
                            ThreadRestart();
                        }
                    }
                    catch
                    {
                        // Thread wird gleichzeitig beendet
                    }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler bei CheckThreadOnTimer: " + this._QueueName, ex);
            }
            finally
            {
                // Re-arms the watchdog for one more shot 10 s later whatever the outcome;
                // ExecuteCommandItems disarms it when the batch ends.
                _timer.Change(10000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Returns true for an empty queue and false for a dead thread. Otherwise it compares the
        /// head's StartTicks with now minus a limit: 40 s, or 80 s for external callers while a
        /// batch runs. Example with the head due 50 s ago during a batch: intern gives false
        /// because 50 &gt; 40, external gives true because 50 &lt; 80.
        /// </summary>
        public bool ThreadIsWorking(bool intern = false)
        {
            if (_commandItems.Length < 1 || _commandItems[0] == null)
            {
                return true;
            }

            if (!_thread.IsAlive)
            {
                return false;
            }

            long ticks;
            if (_timerModeOn)
            {
                if (intern)
                {
                    ticks = DateTime.Now.Ticks - 40 * TimeSpan.TicksPerSecond;
                }
                else
                {
                    ticks = DateTime.Now.Ticks - 80 * TimeSpan.TicksPerSecond;
                }
            }
            else
            {
                ticks = DateTime.Now.Ticks - 40 * TimeSpan.TicksPerSecond;
            }

            if (_commandItems[0].StartTicks < ticks)
            {
                LogMfc.Debug("ThreadIsWorking: Älter als 40 Sek " + new DateTime(_commandItems[0].StartTicks).ToString() + " -> " + this.ToString());
                return false;
            }

            if (Trace)
            {
                LogMfc.Debug("ThreadIsWorking: 0k");
            }

            return true;
        }

        /// <summary>
        /// Stamps LastCommandTime on every pass, so the value goes stale only when a pass blocks
        /// longer than its wait, for example in a long command batch.
        /// </summary>
        private void WorkThread()
        {
            MsgMfc.SendTraceMessage(_schema, _QueueName + ": ThreadAlive Start");
            while (_isRunning)
            {
                LastCommandTime = DateTime.Now;
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": ThreadAlive " + _reloadMS.ToString());
                }

                // Sonderfall _minMS > _reloadMS
                try
                {
                    // Polls when the head is due sooner than _minMS, including overdue heads with
                    // negative waits. ExecuteCommandItems recalculates _reloadMS after each run,
                    // and the loop ends once the wait reaches _minMS. Example with _minMS 500 and
                    // a head due in 200 ms: the first run finds nothing, the worker sleeps 500 ms,
                    // the wait becomes -300, and the next run executes the item.
                    if (_reloadMS < _minMS)
                    {
                        _lastThreadSleep = DateTime.UtcNow;
                        while (_reloadMS < _minMS)
                        {
                            ExecuteCommandItems();
                            if (_reloadMS < _minMS && _minMS > 0)
                            {
                                Thread.Sleep(_minMS);
                            }
                        }

                        if (_lastThreadSleep.HasValue)
                        {
                            _lastThreadSleep = null;
                        }
                    }

                    // A return of 0 means the event fired because of a schedule change, Stop or
                    // Suspend, so the loop only starts again with the already recalculated
                    // _reloadMS; a timeout means the head is due and the items are executed.
                    if (WaitHandle.WaitAny(_waitHandles, _reloadMS) != 0)
                    {
                        ExecuteCommandItems();
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // An interrupt from the watchdog ends the worker only if the queue was
                    // stopped; otherwise the loop simply goes on.
                    if (!_isRunning)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Other exceptions are reported and the loop keeps running, so one failing
                    // pass does not end the worker.
                    MsgMfc.SendExceptionMessage(_schema, "Fehler in ThreadAlive " + this._QueueName, ex);
                }
            }

            MsgMfc.SendTraceMessage(_schema, _QueueName + ": ThreadAlive Ende");
        }

        /// <summary>
        /// MultiTasking aktivieren
        /// </summary>
        public void Start()
        {
            // Unlocked check for a quick return, repeated under _startStopLock so two concurrent
            // calls start only one worker.
            if (_isRunning)
            {
                return;
            }

            MonitorExt.Enter2(_startStopLock, _schema);
            try
            {
                if (_isRunning)
                {
                    return;
                }

                if (Trace)
                {
                    MsgMfc.SendMessage(_schema, SystemMessageId.Started, _QueueName);
                }

                // The flag is set before the thread runs so its loop condition holds, and
                // SleepTimeCalculate gives it a first wait.
                _isRunning = true;
                SleepTimeCalculate();
                // Only an unstarted Thread can be started; any other state goes through
                // ThreadRestart, which creates a new Thread object.
                if (_thread.ThreadState == ThreadState.Unstarted)
                {
                    _thread.Start();
                }
                else
                {
                    ThreadRestart();
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in start " + this._QueueName, ex);
            }
            finally
            {
                MonitorExt.Exit2(_startStopLock, _schema);
            }
        }

        /// <summary>
        /// MultiTasking deaktivieren
        /// </summary>
        public void Stop()
        {
            // Same double check as Start, under _startStopLock.
            if (!_isRunning)
            {
                return;
            }

            MonitorExt.Enter2(_startStopLock, _schema);
            try
            {
                if (!_isRunning)
                {
                    return;
                }

                // Clearing the flag first makes ExecuteCommandItems refuse new batches; then every
                // item is removed from the head through Dequeue(0), which clears each item's
                // InQueue.
                _isRunning = false;
                while (_iCount > 0)
                {
                    Dequeue(0);
                }

                // Wakes the worker from WaitAny so it sees the cleared flag and leaves its loop.
                _timetableChangeEvent.Set();
                // Joins only a live worker that is not in WaitSleepJoin; a worker blocked in a
                // wait or sleep is not awaited, and Stop returns without it.
                if (_thread.IsAlive && _thread.ThreadState != ThreadState.WaitSleepJoin)
                {
                    _thread.Join();
                }

                if (Trace)
                {
                    MsgMfc.SendMessage(_schema, SystemMessageId.Stopped, _QueueName);
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in Stop " + this._QueueName, ex);
            }
            finally
            {
                MonitorExt.Exit2(_startStopLock, _schema);
            }
        }

        internal void Suspend()
        {
            MonitorExt.Enter2(_startStopLock, _schema);
            try
            {
                // Signalling makes the worker leave its current wait; while the flag is set,
                // ExecuteCommandItems returns before collecting.
                _isSuspended = true;
                _timetableChangeEvent.Set();
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in Suspend " + this._QueueName, ex);
            }
            finally
            {
                MonitorExt.Exit2(_startStopLock, _schema);
            }
        }

        internal void Resume()
        {
            MonitorExt.Enter2(_startStopLock, _schema);
            try
            {
                // Clearing the flag and recalculating with a signal lets the worker run overdue
                // items on its next pass.
                _isSuspended = false;
                SleepTimeReCalculate();
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in Resume " + this._QueueName, ex);
            }
            finally
            {
                MonitorExt.Exit2(_startStopLock, _schema);
            }
        }

        public void CheckIfThreadIsAlive()
        {
            // Does nothing for a stopped queue. A live worker gets its wait recalculated and is
            // woken; a dead worker is replaced.
            if (!_isRunning)
            {
                return;
            }

            MonitorExt.Enter2(_startStopLock, _schema);
            try
            {
                if (Trace)
                {
                    MsgMfc.SendMessage(_schema, SystemMessageId.Started, _QueueName);
                }

                if (_thread.IsAlive)
                {
                    SleepTimeReCalculate();
                }
                else
                {
                    ThreadRestart();
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler bei CheckIfThreadIsAlive " + this._QueueName, ex);
            }
            finally
            {
                MonitorExt.Exit2(_startStopLock, _schema);
            }
        }

        /// <summary>
        /// automatischen Neustart des Threads ausführen
        /// </summary>
        private void ThreadRestart()
        {
            // Recalculates the wait before starting a fresh Thread on WorkThread, since the old
            // Thread object cannot be started again.
            try
            {
                SleepTimeCalculate();
                _thread = new Thread(this.WorkThread);
                _thread.Start();
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in ThreadRestart " + this._QueueName, ex);
            }
        }

        internal void CorrectTimecodes(long timeOffset)
        {
            // Adds timeOffset ticks to every queued start; all items move by the same amount, so
            // the sort order stays valid and no reordering is needed. Example: an offset of -3600
            // * TimeSpan.TicksPerSecond makes every item due one hour earlier.
            MonitorExt.Enter2(_lockTime, _schema);
            try
            {
                for (int i = 0; i < _iCount; i++)
                {
                    if (_commandItems[i] != null)
                    {
                        _commandItems[i].SetStartTicksIntern(_commandItems[i].StartTicks + timeOffset);
                    }
                }

                SleepTimeReCalculate();
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in CorrectTimecodes " + this._QueueName, ex);
            }
            finally
            {
                MonitorExt.Exit2(_lockTime, _schema);
            }
        }

        public void EnqueueWithDelay(TimedCommandItem item)
        {
            try
            {
                // Only an item that is not queued gets a start of now plus its DelayTicks; a
                // queued item keeps its current start.
                if (!item.InQueue)
                {
                    EnqueueTicks(item, DateTime.Now.Ticks + item.DelayTicks);
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in EnqueWithDelay " + this._QueueName, ex);
            }
        }

        /// <summary>
        /// Die Queue wird nach Ticks sortiert
        /// </summary>
        public void EnqueueTicks(TimedCommandItem item, long ticks)
        {
            try
            {
                // Enqueueing is skipped without a schema or while the schema is neither running
                // nor starting.
                if (_schema == null)
                {
                    return;
                }

                if (!_schema.IsRunning && !_schema.IsStarting)
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + ": Enqueue nicht ausgeführt: " + item.ToString());
                    }

                    return;
                }

                MonitorExt.Enter2(_lockTime, _schema);
                try
                {
                    // The start is set before placing, because both RebuildKey and Insert sort by
                    // StartTicks.
                    item.SetStartTicksIntern(ticks);
                    // A queued item is moved to its new slot instead of being inserted again, so
                    // the array never holds it twice.
                    if (item.InQueue)
                    {
                        RebuildKey(item);
                    }
                    else
                    {
                        Insert(item);
                    }

                    SleepTimeReCalculate();
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(_schema, "Fehler in EnqueueTicks " + this._QueueName, ex);
                }
                finally
                {
                    MonitorExt.Exit2(_lockTime, _schema);
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in enqueueTicks " + this._QueueName, ex);
            }
        }

        /// <summary>
        /// Sucht den Eintrag und setzt Ihn auf die neue Position.
        /// </summary>
        private void RebuildKey(TimedCommandItem item)
        {
            // When InQueue is set but the search finds nothing (index _iCount), the item is
            // inserted as new.
            int i = FindEntry(item);
            if (i < _iCount)
            {
                InternalRebuildKey(i);
            }
            else
            {
                Insert(item);
            }
        }

        private int FindEntry(TimedCommandItem item)
        {
            // Linear search by reference; returns the slot index, or _iCount when the item is not
            // among the occupied slots.
            int i = 0;
            while ((object)_commandItems[i] != (object)item && i < _iCount)
            {
                i++;
            }

            return i;
        }

        /// <summary>
        /// auf dem Queue-Eintrag zitnr wird das Element auf die richtige Position gesetzt
        /// Keine Prüfung ob zitnr vorhanden ist ! Auch muss das Element schon einsortiert sein ! 
        /// </summary>
        private void InternalRebuildKey(int zitnr)
        {
            // One insertion-sort step from the given slot. Later items shift left while the item
            // starts after them, then earlier items shift right while it starts before them.
            // Example: [10,20,30,40] with slot 0 changed to 35 becomes [20,30,35,40].
            TimedCommandItem cli = this._commandItems[zitnr];
            if (zitnr < _iCount)
            {
                int oz = zitnr + 1; //index nach unten
                int uz = zitnr - 1; //index nach oben
                while (oz < _iCount && cli.StartTicks > _commandItems[oz].StartTicks)
                {
                    //previousShift
                    _commandItems[zitnr] = _commandItems[oz];
                    zitnr = oz;
                    oz++;
                }

                while (uz >= 0 && cli.StartTicks < _commandItems[uz].StartTicks)
                {
                    // next shift
                    _commandItems[zitnr] = _commandItems[uz];
                    zitnr = uz;
                    uz--;
                }

                _commandItems[zitnr] = cli;
            }
        }

        private void Insert(TimedCommandItem item)
        {
            // Einfügen am Ende
            int remo = _iCount - 1;
            int insertPos = _iCount;
            _iCount++;
            while (insertPos > 0 && item.StartTicks < _commandItems[remo].StartTicks)
            {
                // aufwärts verschieben
                _commandItems[insertPos] = _commandItems[remo];
                insertPos = remo;
                remo--;
            }

            // jetzt steht InsertPos an der Stelle, wo das Objekt eingefügt wird.
            _commandItems[insertPos] = item;
            if (Trace)
            {
                MsgMfc.SendTraceMessage(_schema, _QueueName + ": Insert " + insertPos.ToString() + " " + _iCount.ToString() + " : " + item.ToString());
            }

            // Marks the item as queued so later EnqueueTicks calls move it instead of adding it
            // again.
            item.InQueue = true;
            // Growing after the insert keeps a free slot at _iCount, because the next Insert
            // writes there before any check.
            CommandQueueExtend();
        }

        private void CommandQueueExtend()
        {
            // Queue erweitern falls notwendig
            if (_iCount >= this._commandItems.Length)
            {
                int newLen = _iCount + 1000;
                int i = 0;
                TimedCommandItem[] newCom = new TimedCommandItem[newLen];
                for (int a = 0; a < _iCount; a++)
                {
                    newCom[i] = this._commandItems[a];
                    this._commandItems[a] = null;
                    i++;
                }

                this._commandItems = newCom;
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": CommandQueueExtend " + Count.ToString() + "/" + _commandItems.Length.ToString());
                }
            }
        }

        private void SleepTimeCalculate()
        {
            try
            {
                // 10000 ms for an empty queue; otherwise the ms until the head's start, capped at
                // 10000. Example: head due in 2.5 s gives 2500, head due 3 s ago gives -3000.
                if (_iCount < 1 || _commandItems == null || _commandItems.Length == 0)
                {
                    _reloadMS = 10000; // 10 sec wenn keine Einträge vorhanden sind
                }
                else
                {
                    TimedCommandItem cli = this._commandItems[0];
                    _reloadMS = (int)((cli.StartTicks - DateTime.Now.Ticks) / TimeSpan.TicksPerMillisecond);
                    if (_reloadMS > 10000)
                    {
                        _reloadMS = 10000;
                    }
                }

                if (Trace)
                {
                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": " + _thread.ThreadState.ToString() + " SleepTimeCalculate: " + _reloadMS.ToString() + " ms, Anzahl: " + _iCount.ToString());
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler bei ReCalculateSleepTime " + this._QueueName, ex);
                // Falls back to the 10000 ms default when the calculation throws.
                _reloadMS = 10000;
            }
        }

        private void SleepTimeReCalculate()
        {
            // Recalculates, then sets the event so the worker abandons its pending wait and starts
            // a new one with the new value.
            SleepTimeCalculate();
            _timetableChangeEvent.Set();
        }

        /// <summary>
        /// Löscht den Job. 
        /// </summary>
        public void Cancel(TimedCommandItem value)
        {
            try
            {
                // On an empty queue it returns at once and leaves the item's InQueue flag
                // unchanged.
                if (_iCount < 1)
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + $": Cancel not running: {value.ToString()}");
                    }
                    return;
                }

                MonitorExt.Enter2(_lockTime, _schema);
                try
                {
                    // The flag is cleared first, and removal is attempted even for an item not
                    // marked as queued.
                    if (value.InQueue)
                    {
                        value.InQueue = false;
                    }
                    else
                    {
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(_schema, _QueueName + $": Cancel not in queue: {value.ToString()}");
                        }
                    }

                    InternalCancel(value);
                    SleepTimeReCalculate();
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(_schema, "Fehler in Cancel ", ex);
                }
                finally
                {
                    MonitorExt.Exit2(_lockTime, _schema);
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler bei Cancel " + this._QueueName, ex);
                // Resets the wait to its 10000 ms default when the outer block fails.
                _reloadMS = 10000;
            }
        }

        private void InternalCancel(TimedCommandItem value)
        {
            try
            {
                // Removes the item only when the reference search finds it among the occupied
                // slots.
                int i = FindEntry(value);
                if (i < _iCount)
                {
                    TimedCommandItem item = Dequeue(i);
                    if (Trace && (object)item != (object)value)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + ": Anderes Element gelöscht: " + item.ToString() + " ! " + value.ToString());
                    }
                }
                else
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + ": Cancel nicht gefunden " + value.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in InternalCancel " + this._QueueName, ex);
            }
        }

        /// <summary>
        /// Removes the slot by shifting every later slot one place left, then decrements _iCount.
        /// Example: removing index 1 of 4 items moves slots 2 and 3 to 1 and 2, leaving a count of
        /// 3. Returns null for an index outside the occupied range.
        /// </summary>
        private TimedCommandItem Dequeue(int zitnr)
        {
            try
            {
                if (zitnr < _iCount)
                {
                    TimedCommandItem item = _commandItems[zitnr];
                    item.InQueue = false;
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + ": Dequeue " + (zitnr + 1).ToString() + " / " + _iCount.ToString() + " " + item.ToString());
                    }

                    for (int i = zitnr + 1; i < _iCount; i++)
                    {
                        _commandItems[zitnr] = _commandItems[i];
                        zitnr = i;
                    }

                    _iCount--;
                    return item;
                }

                // nicht vorhanden zitnr
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": Dequeue False: " + this._iCount.ToString() + " ? " + zitnr.ToString());
                }

                return null;
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in Dequeue " + this._QueueName, ex);
                return null;
            }
        }

        /// <summary>
        /// Liest alle Zeileneinträge der aktuellen Queue aus und stellt diese in einem String dar
        /// </summary>
        public override string ToString()
        {
            // Waits at most one second for _lockTime. If the lock is not acquired, the text is
            // still built from the unlocked fields and marked " Überlauf". Each entry lists its
            // index, start time, repeat ms and name, with ACT for executing and notQ for not
            // queued.
            StringBuilder builder = new StringBuilder("CommandQueueString-");
            bool timeout = false;
            Monitor.TryEnter(_lockTime, 1000, ref timeout);
            try
            {
                builder.Append(this._QueueName);
                if (this._isSuspended)
                {
                    builder.Append(" SUSPEND");
                }

                if (!timeout)
                {
                    builder.Append(" Überlauf");
                }

                if (!_isRunning)
                {
                    builder.Append(" Stop");
                }

                builder.Append(": Count ");
                builder.Append(_iCount);
                builder.Append(", ");
                builder.Append(_thread.ThreadState.ToString());
                builder.Append(", MinMS ");
                builder.Append(_minMS);
                if (_lastThreadSleep.HasValue)
                {
                    builder.Append(", Sleep ");
                    builder.Append(_lastThreadSleep.ToString());
                }

                for (int i = 0; i < _iCount; i++)
                {
                    builder.Append('\n');
                    builder.Append(i);
                    builder.Append(". ch ");
                    builder.Append(new DateTime(_commandItems[i].StartTicks).ToString());
                    builder.Append(", rm ");
                    builder.Append(_commandItems[i].RepeatMS.ToString("### ### ### ###"));
                    builder.Append(" ");
                    builder.Append(_commandItems[i].Name);
                    if (_commandItems[i].IsExecuting)
                    {
                        builder.Append(" ACT");
                    }

                    if (!_commandItems[i].InQueue)
                    {
                        builder.Append(" notQ");
                    }
                }

                return builder.ToString();
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler bei ToString ", ex);
                return builder.ToString();
            }
            finally
            {
                // Releases the lock only when TryEnter acquired it.
                if (timeout)
                {
                    MonitorExt.Exit2(_lockTime, _schema);
                }
            }
        }

        /// <summary>
        /// Ausführen der Kommandos die auf 'StartTick' <= 'Now' eingestellt sind. Die Kommandos sind nach der Ausführung wieder in der Queue und haben einen neuen Startzeitpunkt.
        /// </summary>
        public void ExecuteAndRestartTimer()
        {
            // Runs due items on the caller's thread, then CheckIfThreadIsAlive recalculates and
            // wakes the worker, or restarts it if it has died.
            try
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": CommandQueue ExecuteCommandItems");
                }

                ExecuteCommandItems();
                CheckIfThreadIsAlive();
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": CommandQueue SleepTimeCalculate");
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in ExecuteAndRestartTimer " + this._QueueName, ex);
            }
        }

        /// <summary>
        /// Three phases: collect and reschedule under _lockTime, run the batch outside the lock,
        /// then recalculate the wait under the lock again. Enqueue and Cancel from other threads
        /// are therefore not blocked while commands run.
        /// </summary>
        private void ExecuteCommandItems()
        {
            TimedCommandItem[] items;
            bool sleepNeeded = false;
            try
            {
                MonitorExt.Enter2(_lockTime, _schema);
                try
                {
                    // Suspended or stopped queues return before collecting, so nothing is
                    // rescheduled or removed.
                    if (_isSuspended)
                    {
                        return;
                    }

                    if (!_isRunning)
                    {
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(_schema, _QueueName + ": CommandQueue NichtLaufend");
                        }

                        return;
                    }

                    items = GetCommandsToProcess(out sleepNeeded);
                    if (Trace)
                    {
                        ThreadPool.GetAvailableThreads(out int workCount, out int portCount);
                        MsgMfc.SendTraceMessage(
                            _schema,
                            _QueueName + ": " + items.Length + (sleepNeeded ? " Verzögert" : string.Empty) + " -> " + workCount + " frei " + portCount);
                    }
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(_schema, "Fehler bei ExecuteCommandItems " + this._QueueName, ex);
                    return;
                }
                finally
                {
                    MonitorExt.Exit2(_lockTime, _schema);
                }

                // sleepNeeded is true only when at least one collected item was not already
                // executing. The watchdog is armed for 40 s, and _timerModeOn raises the external
                // age limit for the duration of the batch.
                if (sleepNeeded)
                {
                    _timerModeOn = true;
                    _timer.Change(40000L, Timeout.Infinite);
                    try
                    {
                        ExecuteCommandItems(items);
                    }
                    catch (ThreadInterruptedException)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + ": Verzögerung wurde unterbrochen, Aktion: ");
                    }
                    finally
                    {
                        // Disarms the watchdog and resets the mode when the batch ends, however it
                        // ends.
                        _timerModeOn = false;
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }

                MonitorExt.Enter2(_lockTime, _schema);
                try
                {
                    // Recalculates without signalling; the worker, the usual caller, reads
                    // _reloadMS on its next pass.
                    SleepTimeCalculate();
                }
                catch (Exception ex)
                {
                    MsgMfc.SendExceptionMessage(_schema, "Fehler bei ExecuteCommandItems " + this._QueueName, ex);
                }
                finally
                {
                    MonitorExt.Exit2(_lockTime, _schema);
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler bei ExecuteCommandItems " + this._QueueName, ex);
            }
        }

        private void ExecuteCommandItems(TimedCommandItem[] items)
        {
            try
            {
                // Runs the batch one at a time in start order, skipping null entries left for
                // items that were already executing. _trace names each item for the watchdog.
                for (int i = 0; i < items.Length; i++)
                {
                    TimedCommandItem it = items[i];
                    if (it != null)
                    {
                        _trace = it.Name;

                        ResultInfo r = ExecuteCommandItem(it);
                        // Only results that cannot continue are passed on to MsgMfc.SendResult.
                        if (!r.CanContinue)
                        {
                            MsgMfc.SendResult(_schema, r);
                        }
                    }
                }

                _trace = "?";
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler bei ExecuteCommandItems(TimedCommandItem[] items) " + this._QueueName, ex);
            }
        }

        /// <summary>
        /// Liefert ein Array mit allen zu startenden Kommandos.
        /// </summary>
        private TimedCommandItem[] GetCommandsToProcess(out bool sleepNeeded)
        {
            // Collects the due prefix of the sorted array, moves each item to its next start or
            // removes it, and returns the items to run.
            sleepNeeded = false;
            try
            {
                int i = 0;
                if (_iCount > 0)
                {
                    // The due window ends 1 ms (10000 ticks) after now; because the array is
                    // sorted, the scan stops at the first later item.
                    long ticks = DateTime.Now.Ticks + 10000L;

                    // In der Regel ist der vordere benötigte Teil der Queue deutlich kleiner als die, die hinten nach fortschreitender Zeit wieder sortiert dazu kommen werden.
                    for (; i < _iCount && (_commandItems[i] == null || _commandItems[i].StartTicks < ticks); i++)
                    {
                        // hier wird nur der Wert von i gesucht
                    }

                    if (i > 0)
                    {
                        // The prefix is copied first because RebuildKey and InternalCancel below
                        // reorder the live array.
                        TimedCommandItem[] newList = new TimedCommandItem[i];
                        for (int x = 0; x < i; x++)
                        {
                            TimedCommandItem item = _commandItems[x];
                            if (item == null)
                            {
                                if (Trace)
                                {
                                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": Kein Item Nr. " + x.ToString());
                                }
                            }
                            else
                            {
                                newList[x] = item;
                            }
                        }

                        for (int x = 0; x < i; x++)
                        {
                            TimedCommandItem item = newList[x];
                            if (item != null)
                            {
                                // A repeating item advances by whole RepeatMS steps until it
                                // passes the window, so missed runs are skipped. Example: start
                                // 12:00:00.000, RepeatMS 1000, now 12:00:03.500 gives
                                // 12:00:04.000. RepeatMS of 0 or less makes the item one-shot, and
                                // it is removed.
                                if (item.RepeatMS != -1 && item.RepeatMS > 0)
                                {
                                    long ti = item.StartTicks;
                                    while (ti < ticks)
                                    {
                                        ti += TimeSpan.TicksPerMillisecond * item.RepeatMS;
                                    }

                                    item.SetStartTicksIntern(ti);
                                    RebuildKey(item);
                                }
                                else
                                {
                                    // InternalCancel erfolgt bereits auf der Hauptliste
                                    InternalCancel(item);
                                }

                                // An item whose previous run is still going is rescheduled but
                                // left out of this batch; the others are flagged as executing
                                // before the lock is released.
                                if (item.IsExecuting)
                                {
                                    newList[x] = null; // dieses Element wird nicht nochmal bearbeitet
                                }
                                else
                                {
                                    item.IsExecuting = true;
                                    sleepNeeded = true;
                                }
                            }
                        }

                        return newList;
                    }
                }

                if (Trace)
                {
                    MsgMfc.SendTraceMessage(_schema, _QueueName + ": Keine Liste, Count: " + _iCount.ToString());
                }

                // An empty array means nothing is due and no batch or watchdog follows.
                return new TimedCommandItem[0];
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in GetCommandsToProcess " + this._QueueName, ex);
                return new TimedCommandItem[0];
            }
        }

        public ResultInfo ExecuteCommandItem(TimedCommandItem value)
        {
            // Public, so callers can also run a single item directly. A null item is reported, and
            // OK is returned.
            ResultInfo r = ResultInfo.OK;

            // hier jetzt die abarbeitung der einzelnen Punkte
            try
            {
                if (value == null)
                {
                    MsgMfc.SendMessage(_schema, SystemMessageId.CommandQueueCommandError, "Null", string.Empty);
                    return r;
                }

                try
                {
                    value.IsExecuting = true;
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + ": Execute " + value.ToString());
                    }

                    if (value.Command != null)
                    {
                        // Combines the command's result with OK through ResultInfo.Add; an item
                        // without a command returns OK.
                        r = ResultInfo.Add(r, value.Command(value.Argument));
                    }
                }
                catch (Exception ex)
                {
                    // A throwing command is reported as CommandQueueCommandError with its message,
                    // and the result stays OK.
                    MsgMfc.SendMessage(_schema, SystemMessageId.CommandQueueCommandError, value.Name, ex.Message);
                }
                finally
                {
                    // Clears the executing flag, including the one set by GetCommandsToProcess, so
                    // the item can join later batches.
                    value.IsExecuting = false;
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(_schema, _QueueName + ": Ende " + value.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_schema, "Fehler in ExecuteCommandItem " + this._QueueName, ex);
            }

            return r;
        }

        /// <summary>
        /// Liefert die Anzahl der Kommandos.
        /// </summary>
        public int Count
        {
            get
            {
                return _iCount;
            }
        }

        public void Dispose()
        {
            // The Dispose-methode liberates unmanaged resources. After calling the dispose function the class is not longer useable.
            try
            {
                // Clears the running flag, disposes the change event, drops each item's command
                // and argument references, then releases the array and schema; exceptions are
                // swallowed.
                _isRunning = false;
                _timetableChangeEvent.Dispose();
                if (_commandItems != null)
                {
                    for (int index = 0; index < _commandItems.Length; index++)
                    {
                        if (_commandItems[index] != null)
                        {
                            _commandItems[index].Command = null;
                            _commandItems[index].Argument = null;
                            _commandItems[index] = null;
                        }
                    }
                }

                _commandItems = null;
                _schema = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
