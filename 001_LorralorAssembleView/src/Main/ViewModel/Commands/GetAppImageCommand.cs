using System;
using System.Windows.Controls;
using System.Windows.Input;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Main.ViewModel.Commands
{
    /// <summary>
    /// Kommando zum Übergeben eines Icons von der Kopfzeile im MainWindow
    /// </summary>
    public class GetAppImageCommand : ICommand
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
            _canExecute = false;
            if (CanExecuteChanged != null) { CanExecuteChanged(this, new EventArgs()); }

            // A new 24 by 24 pixel Image is created on each call and replaces the earlier one.
            // Executed handlers are expected to fill in its source.
            Image icon = new Image();
            icon.Width = 24;
            icon.Height = 24;

            Image = icon;

            // Handlers get null args and have to read the Image property from this command.
            if (Executed != null) { Executed(this, null); }
            
            _canExecute = true;
            if (CanExecuteChanged != null) { CanExecuteChanged(this, new EventArgs()); }
        }

        public AssembleVersion Version { get; set; }
        public object Image { get; set; }

    }
}
