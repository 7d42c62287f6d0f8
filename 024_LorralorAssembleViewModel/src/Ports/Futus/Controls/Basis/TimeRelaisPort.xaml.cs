/*
 * Runs a WPF code-behind panel for a time relay port, which lets the user set a normal or kombi
 * mode with a partner port and toggle the output between Min and Max. When PortMfc cannot change
 * kombi mode, the constructor disables the mode boxes and Apply and leaves them empty; otherwise
 * it loads candidates and modes. A pin value change is queued onto the UI thread with
 * Dispatcher.BeginInvoke to relabel the switch. An active change refills the kombi list and
 * reselects mode and partner, and a mode change refills the list and relabels the switch.
 */
using System;
using System.Collections.Generic;
using System.Windows;
namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls.Basis{public partial class TimeRelaisPort:FutusPortControl{public TimeRelaisPort(Lorralor.Assemble.ViewModel.Ports.Futus.TimeRelaisPort port):base(port){InitializeComponent();var current=(Lorralor.Assemble.ViewModel.Ports.Futus.TimeRelaisPort)CurrentPort;if(current.PortMfc.CanChangeKombiMode==false){KombiPortComboBox.IsEnabled=false;PortModeComboBox.IsEnabled=false;ApplyModeButton.IsEnabled=false;}else{KombiPortComboBox.ItemsSource=current.GetKombiModePorts();PortModeComboBox.ItemsSource=current.PortModes;}((Lorralor.Assemble.Model.Ports.PortBaseMfc)current.PortMfc).CurrentPortModeChanged+=new Lorralor.Assemble.Model.Common.RssEventHandler(OnCurrentPortModeChanged);current.ActiveChanged+=new Lorralor.Assemble.Model.Common.RssEventHandler(OnActiveChanged);current.Current.PinValueChanged+=new Lorralor.Assemble.Model.Common.RssEventHandler(OnPinValueChanged);}void OnPinValueChanged(object e){Dispatcher.BeginInvoke(((Action)(RefreshValue)),new object[] {});}void OnActiveChanged(object e){var ports=(Lorralor.Assemble.ViewModel.Ports.Futus.TimeRelaisPort)CurrentPort;UpdateSwitchButton();KombiPortComboBox.ItemsSource=ports.GetKombiModePorts();PortModeComboBox.SelectedValue=(byte)ports.CurrentPortMode;KombiPortComboBox.SelectedValue=ports.CurrentKombiMAddress;}void OnCurrentPortModeChanged(object e) {
// Rebuilds the kombi list and the switch label while keeping the current selections. The partner
// handler below is empty, and the mode handler's null test waits until KombiPortComboBox exists.
var ports=(Lorralor.Assemble.ViewModel.Ports.Futus.TimeRelaisPort)CurrentPort;KombiPortComboBox.ItemsSource=ports.GetKombiModePorts();UpdateSwitchButton();}void KombiPortComboBox_SelectionChanged(object e,System.Windows.Controls.SelectionChangedEventArgs i){}void PortModeComboBox_SelectionChanged(object e,System.Windows.Controls.SelectionChangedEventArgs i){ if(KombiPortComboBox!=null){
// The key of the selected byte/string pair is the mode. Kombi enables the partner list, and
// anything else disables it and clears its selection.
if(((KeyValuePair<byte,string>)PortModeComboBox.SelectedItem).Key==(byte)Lorralor.Assemble.Model.Ports.KombiPortModes.Kombi){KombiPortComboBox.IsEnabled=true;}else{KombiPortComboBox.IsEnabled=false;KombiPortComboBox.SelectedIndex=-1;}}}
/// <summary>
/// Acts only on the Kombi and Normal keys, so any other key changes nothing.
/// </summary>
void ApplyModeButton_Click(object e,System.Windows.RoutedEventArgs i){ var current=(Lorralor.Assemble.ViewModel.Ports.Futus.TimeRelaisPort)CurrentPort;if((byte)PortModeComboBox.SelectedValue==(byte)Lorralor.Assemble.Model.Ports.KombiPortModes.Kombi){
// A missing partner for Kombi shows an error box and stops before any state is written.
if(KombiPortComboBox.SelectedValue==null){MessageBox.Show(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceViewModelValue("MDE0MTg5MjAyNjQxMDIzMDA="),Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("MDE0MTg5MjAyODY0MTMyMTM="),MessageBoxButton.OK,MessageBoxImage.Hand);return;}
// Mode and address are stored before SetPortKombiMode is called, and Normal leaves the stored
// address unchanged.
current.CurrentPortMode=Lorralor.Assemble.Model.Ports.KombiPortModes.Kombi;current.CurrentKombiMAddress=(ushort)KombiPortComboBox.SelectedValue;current.PortMfc.SetPortKombiMode();}else if((byte)PortModeComboBox.SelectedValue==(byte)Lorralor.Assemble.Model.Ports.KombiPortModes.Normal){current.CurrentPortMode=Lorralor.Assemble.Model.Ports.KombiPortModes.Normal;current.PortMfc.SetPortKombiMode();}}
/// <summary>
/// At Min the requested Value becomes Max, and any other pin reading becomes Min. With Min 0 and
/// Max 1, a pin at 1 requests 0.
/// </summary>
void SwitchButton_Click(object e,System.Windows.RoutedEventArgs i){if(CurrentPort.Current.PinValue==CurrentPort.Current.Min){CurrentPort.Current.Value=CurrentPort.Current.Max;}else{CurrentPort.Current.Value=CurrentPort.Current.Min;} CurrentPort.SetPortValue();UpdateSwitchButton();}
/// <summary>
/// Chooses one of two resource label pairs from PinValue, so a switch not yet reflected by the pin
/// keeps the old label until RefreshValue runs.
/// </summary>
void UpdateSwitchButton(){if(CurrentPort.Current.PinValue==CurrentPort.Current.Min){SwitchButton.Content=Lorralor.Assemble.ViewModel.Common.Globals.GetResourceViewModelValue("MDE0MTg5MjAyNjQzNzIzNDM=","MDE0MTg5MjAyNjM4MDEwMzE=");}else{SwitchButton.Content=Lorralor.Assemble.ViewModel.Common.Globals.GetResourceViewModelValue("MDE0MTg5MjAyNjQzNzQ0MzE=","MDE0MTg5MjAyNjQzODEzMzA=");}}
/// <summary>
/// Serves as the Action that OnPinValueChanged queues on the dispatcher.
/// </summary>
void RefreshValue(){UpdateSwitchButton();}}}
