using System;
using System.Windows;
using System.Windows.Input;

namespace Lorralor.Assemble.View.Main.ViewModel.Commands
{
    /// <summary>
    /// Kommando zum Anzeigen des Info-Dialogs
    /// </summary>
    class DisplayAboutCommand : ICommand
    {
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
            // The command is disabled while the dialog is open, so a bound button cannot open a
            // second about window.
            _canExecute = false;
            if(CanExecuteChanged != null) { CanExecuteChanged.Invoke(this, new EventArgs()); }

            System.Windows.Window about = new About();
            about.ShowInTaskbar = false;
            about.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog blocks until the window closes, and only then is the command enabled
            // again.
            about.ShowDialog();
            
            _canExecute = true;
            if(CanExecuteChanged != null) { CanExecuteChanged.Invoke(this, new EventArgs()); }
        }
    }
}
