/*
 * Code-behind for a resource dictionary whose handlers forward add, select and remove actions to
 * the main window's review page, or open a detail window. Application.Current.MainWindow must be a
 * MainWindow2.
 */
namespace Ui {
public sealed partial class ActionStyles : System.Windows.ResourceDictionary {
public ActionStyles() {
}
public void OnPrimaryAction(object sender, System.Windows.RoutedEventArgs e) {
((Ui.MainWindow2)System.Windows.Application.Current.MainWindow).reviewPage.OnAddFunctionClicked(sender,
e);
}
private void OnGotFocus(object sender, System.Windows.RoutedEventArgs e) {
((Ui.MainWindow2)System.Windows.Application.Current.MainWindow).reviewPage.OnFunctionItemClicked(sender,
e);
}
public void OnShowFunction(object sender, System.Windows.RoutedEventArgs e) {
// The clicked button's Tag must hold a Function; the detail window opens non-modally.
FunctionDetailWindow detailWindow = new
FunctionDetailWindow((LANRERO.Generator.Model.Classes.Function)((System.Windows.Controls.Button)sender).Tag);
detailWindow.Show();
}
public void OnTertiaryAction(object sender, System.Windows.RoutedEventArgs e) {
((Ui.MainWindow2)System.Windows.Application.Current.MainWindow).reviewPage.OnRemoveFunctionClicked(sender,
e);
}
/// <summary>
/// Marking the request handled keeps ancestors such as a ScrollViewer from scrolling to the
/// element.
/// </summary>
private void OnRequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e) {
e.Handled = true;
}
}
}
