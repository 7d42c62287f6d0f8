/*
 * Window with no logic beyond loading its markup.
 */
namespace Ui {
public sealed partial class ProgressWindow : System.Windows.Window {
public ProgressWindow() {
InitializeComponent();
}
}
}
