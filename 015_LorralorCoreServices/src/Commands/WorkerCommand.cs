/*
 * Base for commands that run on a background worker and report progress to dependency properties
 * of UI objects. Subclasses supply Execute, CanExecute, Undo and Redo. The command manager in this
 * document sets Worker and WorkEventArgs just before it calls Execute on the worker thread. It
 * writes reported percentages and text to the progress controls, then raises the completion event
 * through DoWorkerComplete.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Lorralor.Core.Services.Commands
{
    public abstract class WorkerCommand : IAdvancedCommand, ICommand
    {
        WorkerCompleteDelegate _workerCompleteEvent;
        public event WorkerCompleteDelegate WorkerCompleteEvent
        {
            add
            {
                _workerCompleteEvent += value;
            }
            remove
            {
                _workerCompleteEvent -= value;
            }
        }
        /// <summary>
        /// The command manager calls this after the worker finishes, whether or not it was
        /// cancelled; with no handlers added, nothing is raised.
        /// </summary>
        public void DoWorkerComplete(RunWorkerCompletedEventArgs e)
        {
            if (_workerCompleteEvent != null)
                _workerCompleteEvent(this, e);
        }
        /// <summary>
        /// The command manager assigns this before Execute runs, so Execute can report progress and
        /// read cancellation through it.
        /// </summary>
        public BackgroundWorker Worker;
        public DoWorkEventArgs WorkEventArgs;

        public WorkerCommand()
            : this(null, null, null, null)
        {
        }
        public WorkerCommand(System.Windows.DependencyObject progressValueControl, DependencyProperty progressValueProperty)
            : this(progressValueControl, progressValueProperty, null, null)
        {
        }
        public WorkerCommand(System.Windows.DependencyObject progressValueControl, DependencyProperty progressValueProperty, System.Windows.DependencyObject progressTextControl, DependencyProperty progressTextProperty)
        {
            ProgressValueControl = progressValueControl;
            ProgressValueProperty = progressValueProperty;
            ProgressTextControl = progressTextControl;
            ProgressTextProperty = progressTextProperty;
            // Captures the dispatcher of whichever thread constructs the command, fixed before the
            // command reaches the worker.
            UiDispatcher = Dispatcher.CurrentDispatcher;
        }

        public abstract bool Undo();
        public abstract bool Redo();

        EventHandler _canExecuteChanged;
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
            }
            remove
            {
                _canExecuteChanged -= value;
            }
        }
        public Dispatcher UiDispatcher { get; set; }

        public DependencyObject ProgressValueControl { get; set; }
        /// <summary>
        /// When the manager writes a progress percentage, Convert.ChangeType converts the int to
        /// this property's PropertyType, so it must be a type an int converts to.
        /// </summary>
        public DependencyProperty ProgressValueProperty { get; set; }
        public DependencyObject ProgressTextControl { get; set; }
        public DependencyProperty ProgressTextProperty { get; set; }
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

       
    }
}
