/*
 * Lets view-model code act on the main window's commands without knowing the window's types. One
 * method clears all the window's command bindings and announces this; the other forwards a ribbon
 * command to whoever listens.
 */
namespace Lorralor.Assemble.ViewModel.Common
{
    using System.Windows;
    using System.Windows.Input;

    public class ApplicationEventConnector
    {
        public event RoutedEventHandler ApplicationCommandsDeleted;

        public void ClearApplicationCommands()
        {
            Application.Current.MainWindow.CommandBindings.Clear();

            if (this.ApplicationCommandsDeleted != null)
            {
                this.ApplicationCommandsDeleted(this, new RoutedEventArgs());
            }
        }

        public delegate void AddRibbonCommandHandler(ICommand command, string header, string image);
        public event AddRibbonCommandHandler RibbonCommandAdded;

        /// <summary>
        /// Nothing is stored here; without a subscriber the command is simply dropped.
        /// </summary>
        public void AddRibbonCommand(ICommand command, string header, string image)
        {
            if (this.RibbonCommandAdded != null)
            {
                this.RibbonCommandAdded(command, header, image);
            }
        }
    }
}
