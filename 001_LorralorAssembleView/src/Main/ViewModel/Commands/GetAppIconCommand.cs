using System;
using System.Windows.Input;
using System.Windows.Media;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Main.ViewModel.Commands
{
    /// <summary>
    /// Kommando zum Übergeben eines Icons von der Kopfzeile im MainWindow
    /// </summary>
    public class GetAppIconCommand : ICommand
    {
        /// <summary>
        /// Event zum Erhalt des Systemicons
        /// </summary>
        public event EventHandler Executed;

        private bool _canExecute = true;
        /// <summary>
        /// Ist die Ausführung des Befehls aktuell möglich (Enabled Status des Controls, welches den Befehl aufruft)
        /// Beispiel : CanExecuteCommand -> Button enabled Property
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }
        /// <summary>
        /// Event zum auslösen des Befehls CanExecute
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Ausführung des Befehls
        /// </summary>
        public void Execute(object parameter)
        {
            // CanExecute is false only while the Executed handlers run, which guards against
            // re-entry from inside a handler.
            _canExecute = false;
            if (CanExecuteChanged != null) { CanExecuteChanged(this, new EventArgs()); }

            // Subscribers read Version and Icon while the handler runs; the event passes null args
            // and carries no data itself.
            if (Executed != null) { Executed(this, null); }
            
            _canExecute = true;
            if (CanExecuteChanged != null) { CanExecuteChanged(this, new EventArgs()); }
        }

        public AssembleVersion Version { get; set; }
        public ImageSource Icon { get; set; }

    }
}
