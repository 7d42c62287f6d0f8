/*
 * Event handlers for a shared resource dictionary that mostly forward to the main window's
 * content. This requires Application.Current.MainWindow to be a MainWindow2. ShowFunctionWindow
 * instead opens a new non-modal FunctionWindow for the Function stored in the clicked button's
 * Tag.
 */
using LANRERO.Generator.Model.Classes;
using System.Windows;
using System.Windows.Controls;

namespace Assemble.Views
{
    /// <summary>Ressourcen mit den Aktionsschaltflächen, die an das Hauptfenster weiterleiten.</summary>
    public sealed partial class ActionResources : ResourceDictionary
    {
        public ActionResources()
        {
        }

        public void HandleFirstAction(object sender, RoutedEventArgs e)
        {
            ((MainWindow2)Application.Current.MainWindow).MainContent.HandleFirstAction(sender, e);
        }

        private void Item_GotFocus(object sender, RoutedEventArgs e)
        {
            ((MainWindow2)Application.Current.MainWindow).MainContent.HandleGotFocus(sender, e);
        }

        public void ShowFunctionWindow(object sender, RoutedEventArgs e)
        {
            Function func = (Function)((Button)sender).Tag;

            FunctionWindow fc = new FunctionWindow(func);
            fc.Show();
        }

        public void HandleThirdAction(object sender, RoutedEventArgs e)
        {
            ((MainWindow2)Application.Current.MainWindow).MainContent.HandleThirdAction(sender, e);
        }

        /// <summary>
        /// Marking the request handled stops a focused or selected item from scrolling its
        /// container to bring itself into view.
        /// </summary>
        private void Item_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
