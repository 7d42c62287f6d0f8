/*
 * Shows an about box with the application version, the licence serial number and holder name, and
 * the own address from the app settings. Property getters read these on demand, and bindings reach
 * them because the window is its own DataContext. The key-entry button is hidden whenever the
 * shared licence is unlocked, checked at construction and again after each key entry.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;
using System;
namespace Ui {
public sealed partial class AboutWindow : System.Windows.Window,
System.ComponentModel.INotifyPropertyChanged {
private readonly string validUntil;
private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
public AboutWindow() {
// Copies the main window's icon, so the application's main window must already exist when this
// window is built.
Icon = System.Windows.Application.Current.MainWindow.Icon;
// Set before InitializeComponent so bindings from the markup resolve against this window's
// properties.
this.DataContext = this;
InitializeComponent();
if (Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.IsUnlocked)
{
this.EnterKeyButton.Visibility = System.Windows.Visibility.Collapsed;
}
}
public string Version {
get {
return
System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
}
}
/// <summary>
/// Returns an empty string while the shared licence is locked; the holder name below follows the
/// same rule.
/// </summary>
public string SerialNumber {
get {
if (Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.IsUnlocked)
{
return Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.SerialNumber;
}
else
{
return string.Empty;
}
}
}
public string ValidUntil {
get {
return validUntil;
}
}
public string CusName {
get {
if (Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.IsUnlocked)
{
return Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.Username;
}
else
{
return string.Empty;
}
}
}
/// <summary>
/// Reads the AppConfig stored under "Settings" in the application properties on every get; that
/// entry must exist and be an AppConfig. The other address getters follow the same rule.
/// </summary>
public string CusStreet {
get {
var appConfig =
(LANRERO.Generator.Model.Classes.AppConfig)System.Windows.Application.Current.Properties["Settings"];
return appConfig.OwnAddress.Street;
}
}
public string CusPostcode {
get {
var appConfig =
(LANRERO.Generator.Model.Classes.AppConfig)System.Windows.Application.Current.Properties["Settings"];
return appConfig.OwnAddress.Postcode;
}
}
public string CusPlace {
get {
var appConfig =
(LANRERO.Generator.Model.Classes.AppConfig)System.Windows.Application.Current.Properties["Settings"];
return appConfig.OwnAddress.Place;
}
}
public string CusCountry {
get {
var appConfig =
(LANRERO.Generator.Model.Classes.AppConfig)System.Windows.Application.Current.Properties["Settings"];
return appConfig.OwnAddress.Country;
}
}
/// <summary>
/// The close button lives in the window template and can only be found once the template is
/// applied, hence hooking it on load.
/// </summary>
private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
((Ui.ImageButton)this.Template.FindName("CloseButton", this)).Click += new
System.Windows.RoutedEventHandler(OnCloseButtonClick);
}
private void OnRequestNavigate(object sender,
System.Windows.Navigation.RequestNavigateEventArgs e) {
// Starts a process with the link's absolute URI as file name; marking the event handled stops
// further navigation handling.
new System.Diagnostics.Process
{StartInfo = { FileName = e.Uri.AbsoluteUri }}.Start();
e.Handled = true;
}
private void OnCloseButtonClick(object sender, System.Windows.RoutedEventArgs e) {
System.Windows.Window window = this;
if (window != null) {
window.Close();
}
}
/// <summary>
/// Any exception from key entry is logged and swallowed, leaving the button as it was.
/// </summary>
private void OnEnterKeyClick(object sender, System.Windows.RoutedEventArgs e) {
try {
Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().EnterNewKey();
this.OnPropertyChanged("IsUnlocked");
if
(Lorralor.Assemble.Licensing.AnlagenGenerator.Validator.GetInstance().SharedLicense.IsUnlocked)
{
this.EnterKeyButton.Visibility = System.Windows.Visibility.Collapsed;
}
} catch (System.Exception exception) {
Lorralor.Core.Logging.Log.Error("Version page couldn't enter new key", exception);
}
}
private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
// DragMove needs the left button held down, so both the changed button and its current state are
// checked.
if (e.ChangedButton == System.Windows.Input.MouseButton.Left &&
e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
{
DragMove();
}
}
/// <summary>
/// Lock-free subscribe: builds a combined delegate from the last value read and publishes it only
/// if the field still holds that value, otherwise retries with the newer one, so concurrent
/// subscriptions are not lost.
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
protected void OnPropertyChanged(string propertyName) {
if (propertyChanged != null) {
propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}
}
}
}
