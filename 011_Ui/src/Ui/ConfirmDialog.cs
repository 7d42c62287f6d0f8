/*
 * Modal yes/no dialog: the yes button closes with DialogResult true, the template's close button
 * with false. Setting DialogResult requires the window to have been opened with ShowDialog, which
 * then returns that value.
 */
using System.Windows;
using System.Windows.Controls;
using Ui;
using Lorralor.Assemble.Model.Base;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Licensing.AnlagenGenerator;
namespace Ui {
public sealed partial class ConfirmDialog : System.Windows.Window {
public ConfirmDialog() {
this.Icon = System.Windows.Application.Current.MainWindow.Icon;
this.DataContext = this;
InitializeComponent();
this.Loaded += new System.Windows.RoutedEventHandler(HandleLoadedEvent);
}
/// <summary>
/// The close button is in the template, so it is found only after loading.
/// </summary>
private void HandleLoadedEvent(object sender, System.Windows.RoutedEventArgs e) {
((Ui.ImageButton)this.Template.FindName("CloseButton", this)).Click += new
System.Windows.RoutedEventHandler(HandleCloseButtonClick);
}
private void HandleCloseButtonClick(object sender,
System.Windows.RoutedEventArgs e) {
System.Windows.Window window = this;
window.DialogResult = false;
if (window != null) {
window.Close();
}
}
private void HandleYesButtonClick(object sender, System.Windows.RoutedEventArgs e) {
System.Windows.Window window = this;
window.DialogResult = true;
if (window != null) {
window.Close();
}
}
}
}
