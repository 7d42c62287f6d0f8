/*
 * Lists one SystemType per member of the SystemTypes enum and keeps a Configuration's chosen
 * system type and cost type in step with the list selection. A Configuration must be supplied,
 * through the property or LoadConfiguration, before the control loads. On load, the list gets its
 * items and the selection is restored from the configuration's selected system type Id. Selecting
 * an item writes both the system type and the matching cost type from the app settings back into
 * the configuration.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System;
namespace Ui {
public sealed partial class SystemTypeSelector : System.Windows.Controls.UserControl,
System.ComponentModel.INotifyPropertyChanged {
private LANRERO.Generator.Model.Classes.Configuration configuration;
private System.Collections.ObjectModel.ObservableCollection<LANRERO.Generator.Model.Classes.SystemType> systemTypes;
private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
public SystemTypeSelector() {
// Items are added in enum value order, each built from the member's integer value.
SystemTypes = new
System.Collections.ObjectModel.ObservableCollection<LANRERO.Generator.Model.Classes.SystemType>();
foreach (LANRERO.Generator.Model.Classes.SystemTypes item in
System.Enum.GetValues(typeof(LANRERO.Generator.Model.Classes.SystemTypes)).Cast<LANRERO.Generator.Model.Classes.SystemTypes>()) {
SystemTypes.Add(new LANRERO.Generator.Model.Classes.SystemType((int)item));
}
this.DataContext = this;
this.InitializeComponent();
}
public LANRERO.Generator.Model.Classes.Configuration Configuration {
get {
return configuration;
}
set {
configuration = value;
// The Id is used directly as the list index, so an item's position must equal its Id. This holds
// when the enum values run 0, 1, 2 and so on.
this.SystemTypeList.SelectedIndex = configuration.SystemInfo.SelectedSystemType.Id;
this.OnPropertyChanged("Configuration");
}
}
public System.Collections.ObjectModel.ObservableCollection<LANRERO.Generator.Model.Classes.SystemType>
SystemTypes {
get {
return systemTypes;
}
set {
systemTypes = value;
}
}
/// <summary>
/// ItemsSource is assigned here and the index is applied again, because the setter may run before
/// the items exist.
/// </summary>
private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
this.SystemTypeList.ItemsSource = SystemTypes;
this.SystemTypeList.SelectedIndex = Configuration.SystemInfo.SelectedSystemType.Id;
}
/// <summary>
/// Same as assigning the Configuration property.
/// </summary>
public void LoadConfiguration(LANRERO.Generator.Model.Classes.Configuration configuration) {
Configuration = configuration;
}
private void OnSelectionChanged(object sender,
System.Windows.Controls.SelectionChangedEventArgs e) {
// Stores the clicked item as the selected system type, then copies the cost type of the first
// app-settings mapping for that item; First throws if no mapping matches.
Configuration.SystemInfo.SelectedSystemType = (LANRERO.Generator.Model.Classes.SystemType)((System.Windows.Controls.ListView)sender).SelectedItem;
var appConfig = (LANRERO.Generator.Model.Classes.AppConfig)System.Windows.Application.Current.Properties["Settings"];
Configuration.Costs.SelectedSystemCostType = appConfig.SystemToCostTypes.Where(costType =>
costType.SystemType == ((System.Windows.Controls.ListView)sender).SelectedItem).First().SystemCostType;
}
/// <summary>
/// Lock-free subscribe: retries the combine until CompareExchange confirms no other thread changed
/// the field meanwhile.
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
// Same retry loop using Delegate.Remove.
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
/// Raises PropertyChanged with the given name; used by the Configuration setter.
/// </summary>
protected void OnPropertyChanged(string propertyName) {
if (propertyChanged != null) {
propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}
}
}
}
