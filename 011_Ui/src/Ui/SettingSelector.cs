/*
 * User control that edits one Setting, held in a dependency property so markup can bind it.
 * Whenever the combo box selection changes, the selected value is parsed as a double and written
 * to Setting.Selected. It also offers PropertyChanged with a lock-free subscription list, though
 * none of its own code raises it.
 */
using LANRERO.Generator.Model.Base;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System;
namespace Ui {
public sealed partial class SettingSelector : System.Windows.Controls.UserControl,
LANRERO.Generator.Model.Classes.IOptionControl, System.ComponentModel.INotifyPropertyChanged {
private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
public SettingSelector() {
this.InitializeComponent();
}
/// <summary>
/// The default metadata holds one Setting created at registration, which every control uses until
/// Setting is assigned.
/// </summary>
public static readonly System.Windows.DependencyProperty SettingProperty =
DependencyProperty.Register("Setting",
typeof(LANRERO.Generator.Model.Classes.Setting), typeof(SettingSelector), new
PropertyMetadata((new LANRERO.Generator.Model.Classes.Setting())));
public LANRERO.Generator.Model.Classes.Setting Setting {
get {
return
(LANRERO.Generator.Model.Classes.Setting)this.GetValue(SettingProperty);
}
set {
this.SetValue(SettingProperty, value);
}
}
/// <summary>
/// Parses the selected value's text: "2.5" sets Selected to 2.5, while text that fails to parse
/// leaves selected at 0, so Selected becomes 0.
/// </summary>
private void OnValueSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
double selected = 0;
double.TryParse(((ComboBox)sender).SelectedValue.ToString(), out selected);
Setting.Selected = selected;
}
/// <summary>
/// Each loop combines the handler with the last delegate read and publishes it only if the field is
/// unchanged; otherwise CompareExchange returns the newer delegate and the loop retries.
/// </summary>
public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
add {
System.ComponentModel.PropertyChangedEventHandler current = propertyChanged;
System.ComponentModel.PropertyChangedEventHandler previous;
do {
previous = current;
System.ComponentModel.PropertyChangedEventHandler combined =
(System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(previous, value);
current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, previous);
} while ((object)current != (object)previous);
}
// Same retry loop using Delegate.Remove; removing an absent handler leaves the list unchanged.
remove {
System.ComponentModel.PropertyChangedEventHandler current = propertyChanged;
System.ComponentModel.PropertyChangedEventHandler previous;
do {
previous = current;
System.ComponentModel.PropertyChangedEventHandler reduced =
(System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(previous, value);
current = System.Threading.Interlocked.CompareExchange(ref propertyChanged, reduced, previous);
} while ((object)current != (object)previous);
}
}
/// <summary>
/// Raises PropertyChanged with the given name, or does nothing without subscribers.
/// </summary>
protected void OnPropertyChanged(string propertyName) {
if (propertyChanged != null) {
propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}
}
}
}
