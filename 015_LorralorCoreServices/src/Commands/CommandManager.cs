using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace Lorralor.Core.Services.Commands
{
    /// <summary>
    /// Singleton that runs commands directly or queues worker commands on one shared background
    /// worker, keeping undo and redo stacks only while undo is enabled.
    /// </summary>
    public class CommandManager
    {
        //In the form of a stack
        private static Stack<ICommand> _backCommands;
        /// <summary>
        /// Both stacks are null while undo is off, so every access is guarded by _bUndoable.
        /// </summary>
        private static Stack<ICommand> _forwardCommands;
        Queue<WorkerCommand> _workerCommandQueue = new Queue<WorkerCommand>();
        WorkerCommand _workerCommandProgress;

        /// <summary>
        /// Private so the only instance comes from GetInstance. The worker is static, so handlers
        /// must be wired only once.
        /// </summary>
        private CommandManager()
        {
            //Assign delegates to the BW
            _workCommandBW.DoWork += new DoWorkEventHandler(worker_DoWork);
            _workCommandBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _workCommandBW.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _workCommandBW.WorkerReportsProgress = true;
            _workCommandBW.WorkerSupportsCancellation = true;
        }


        /// <summary>
        /// Sets whether the command executed will be undoable.  The default is false.
        /// </summary>
        /// <param name="bUndoable"></param>
        public static void SetUndoable(bool bUndoable)
        {
            // Turning undo off discards both histories; turning it on again starts with empty
            // stacks.
            if (_bUndoable != bUndoable)
            {
                if (bUndoable == true)
                {
                    _backCommands = new Stack<ICommand>();
                    _forwardCommands = new Stack<ICommand>();
                }
                else
                {
                    if (_backCommands !=null)
                    {
                        _backCommands.Clear();
                        _backCommands = null;
                    }

                    if (_forwardCommands != null)
                    {
                        _forwardCommands.Clear();
                        _forwardCommands = null;
                    }
                }

                _bUndoable = bUndoable;
            }
        }

        static object _syncObject = new object();
        static CommandManager _instance = null;
        static BackgroundWorker _workCommandBW = new BackgroundWorker();
        static bool _bUndoable = false;

        /// <summary>
        /// GetInstance returns a singleton CommandManager
        /// </summary>
        public static CommandManager GetInstance
        {
            get
            {
                // The null check sits outside the lock and is not repeated inside it, so two
                // threads that pass it together each create an instance.
                if (_instance == null)
                {
                    lock (_syncObject)
                    {
                        _instance = new CommandManager();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Executes the command passed based on the command type.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        public void Execute(ICommand command, object parameter)
        {
            // Worker commands run one at a time in arrival order. Only the first queued command
            // starts the worker with this parameter.
            if (command is WorkerCommand)
            {
                _workerCommandQueue.Enqueue((WorkerCommand)command);
                // If the worker is busy, the command waits and is started later with no argument,
                // so its parameter is lost.
                if (!_workCommandBW.IsBusy)
                    _workCommandBW.RunWorkerAsync(parameter);
            }
            else
            {
                //We execute all non-WorkerCommands within the context of the UI thread.
                command.Execute(parameter);
                // Plain commands are pushed as soon as they run. Worker commands are pushed only
                // on completion.
                if (_bUndoable)
                    _backCommands.Push(command);
            }
        }

        /// <summary>
        /// Under MVC pattern we cannot allow the command buttons in the View to enable/disable due to  the peek of either stack.  This has to be done within the Controller and exposed in the model.
        /// </summary>
        /// <returns></returns>
        public bool Redo()
        {
            if (!_bUndoable)
                return false;

            // Only IAdvancedCommand entries can be redone. Any other command on top blocks redo
            // until new history replaces it.
            if (_forwardCommands.Count > 0 && _forwardCommands.Peek() is IAdvancedCommand)
            {
                IAdvancedCommand command = (IAdvancedCommand)_forwardCommands.Pop();
                bool bRedo = command.Redo();
                // The command moves back to the undo stack even when Redo returns false.
                _backCommands.Push(command);
                return bRedo;
            }
            else
                return false;
        }

        /// <summary>
        /// Under MVC pattern we cannot allow the command buttons in the View to enable/disable due to the peek of either stack.  This has to be done within the Controller and exposed in the model.
        /// </summary>
        /// <returns></returns>
        public bool Undo()
        {
            if (!_bUndoable)
                return false;

            // Undo pops only IAdvancedCommand entries, so a plain command on top blocks every undo
            // below it.
            if (_backCommands.Count > 0 && _backCommands.Peek() is IAdvancedCommand)
            {
                IAdvancedCommand command = (IAdvancedCommand)_backCommands.Pop();
                bool bUndo = command.Undo();
                // The command moves to the redo stack even when Undo returns false.
                _forwardCommands.Push(command);
                return bUndo;
            }
            else
                return false;
        }
        /// <summary>
        /// Returns the type name of the most recent undoable command, or null when undo is off or
        /// nothing has run.
        /// </summary>
        public string GetHistory()
        {
            if (!_bUndoable || _backCommands.Count == 0)
                return null;

            return _backCommands.Peek().GetType().Name;
        }

        #region Event handlers for the BW

        /// <summary>
        /// Runs on the background thread. Worker and WorkEventArgs are set before Execute so the
        /// command can report progress and check for cancellation.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            _workerCommandProgress = _workerCommandQueue.Dequeue();
            _workerCommandProgress.Worker = _workCommandBW;
            _workerCommandProgress.WorkEventArgs = e;
            _workerCommandProgress.Execute(e.Argument);
        }
        /// <summary>
        /// Runs on the thread that started the worker, so bound controls can be updated there. The
        /// percentage is converted to the target property's type, for example 50 becomes 50.0 for a
        /// double.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (_workerCommandProgress.ProgressTextControl != null && _workerCommandProgress.ProgressTextProperty != null && e.UserState is String)
                _workerCommandProgress.ProgressTextControl.SetValue(_workerCommandProgress.ProgressTextProperty, (string)e.UserState);
            if (_workerCommandProgress.ProgressValueControl != null && _workerCommandProgress.ProgressValueProperty != null)
                    _workerCommandProgress.ProgressValueControl.SetValue(_workerCommandProgress.ProgressValueProperty, System.Convert.ChangeType(e.ProgressPercentage, _workerCommandProgress.ProgressValueProperty.PropertyType));
            
        }
        public void CancelWorker()
        {
            _workCommandBW.CancelAsync();
        }

        /// <summary>
        /// A faulted run still counts as not cancelled and is pushed for undo. Subscribers must
        /// check e.Error.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                //Enqueue for Undo and Redo but only if it executed properly
                if (_bUndoable)
                    _backCommands.Push(_workerCommandProgress);
            }

            // Notify before starting the next command, because the next run replaces
            // _workerCommandProgress.
            _workerCommandProgress.DoWorkerComplete(e);

            //Support subsequent background command here
            if (_workerCommandQueue.Count > 0)
                _workCommandBW.RunWorkerAsync();
        }
        #endregion
    }
}
