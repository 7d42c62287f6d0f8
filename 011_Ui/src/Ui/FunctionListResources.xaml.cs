/*
 * Handles events raised by controls inside a resource dictionary's templates. Function buttons
 * open detail windows, and list selection and drop events are passed to the main window's
 * outputPage. Item bring-into-view scrolling is suppressed, and a hover cursor is swapped in and
 * out. Every forwarding call casts Application.Current.MainWindow to MainWindow2 and throws if the
 * main window is another type.
 */
using LANRERO.Generator.Model.Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui
{
    /// <summary>
    /// Interaction logic for FunctionListResources.xaml
    /// </summary>
    public sealed partial class FunctionListResources : ResourceDictionary
    {
        //-------------------------------------------------------
        //
        // Event Handlers
        //
        //-------------------------------------------------------
        #region Controls
        #region Buttons
        private void FunctionDetailButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold a Function, or the cast throws. Every click creates a new
            // window.
            var window = new FunctionDetailWindow((Function)((Button)sender).Tag);
            // Show opens the window modelessly, so several detail windows can be open at once.
            window.Show();
        } // FunctionDetailButton_Click
        #endregion // Buttons

        #region Lists
        private void FunctionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((MainWindow2)Application.Current.MainWindow).outputPage.OnSelectionChanged(sender, e);
        } // FunctionList_SelectionChanged

        private void FunctionList_Drop(object sender, DragEventArgs e)
        {
            ((MainWindow2)Application.Current.MainWindow).outputPage.lvFunctions_Drop(sender, e);
        } // FunctionList_Drop

        private void ListItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the enclosing ScrollViewer from jumping to an item
            // when it gets focus or is selected.
            e.Handled = true;
        } // ListItem_RequestBringIntoView
        #endregion // Lists

        #region Borders
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor comes from a FrameworkElement stored under that application resource key.
            // OverrideCursor applies to the whole application until the leave handler resets it.
            Mouse.OverrideCursor = (Application.Current.Resources["CursorResourceKey"] as FrameworkElement).Cursor;
        } // Border_MouseEnter

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resets the cursor to the arrow rather than clearing the override.
            Mouse.OverrideCursor = Cursors.Arrow;
        } // Border_MouseLeave
        #endregion // Borders
        #endregion // Controls

    } // FunctionListResources
} // Ui
