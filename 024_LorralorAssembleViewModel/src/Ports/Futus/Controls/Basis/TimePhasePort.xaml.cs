/*
 * Runs a WPF code-behind panel for a time-phase port, which sets the port's kombi mode and
 * partner, picks its configuration type and writes a value chosen on a slider bounded by
 * Current.Min and Current.Max. When kombi mode can be changed, the constructor fills both mode
 * boxes and preselects the stored mode and partner; otherwise it disables them and Apply. Pin
 * value changes are queued onto the UI thread with Dispatcher.BeginInvoke to move the slider. An
 * active change refills the kombi list and reselects mode and partner, and a mode change only
 * refills the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls.Basis{public partial class TimePhasePort:FutusPortControl {public TimePhasePort(Lorralor.Assemble.ViewModel.Ports.Futus.TimePhasePort port):base(port){InitializeComponent();var current=(Lorralor.Assemble.ViewModel.Ports.Futus.TimePhasePort)CurrentPort;if(current.PortMfc.CanChangeKombiMode==false){KombiPortComboBox.IsEnabled=false;PortModeComboBox.IsEnabled=false;ApplyModeButton.IsEnabled=false;}else{KombiPortComboBox.ItemsSource=current.GetKombiModePorts();PortModeComboBox.ItemsSource=current.PortModes;PortModeComboBox.SelectedValue=(byte)current.CurrentPortMode;KombiPortComboBox.SelectedValue=current.CurrentKombiMAddress;}ConfigTypeComboBox.ItemsSource=CurrentPort.DesignerTypes;ConfigTypeComboBox.SelectedValue=((Lorralor.Assemble.Model.Ports.PortBaseMfc)CurrentPort.PortMfc).ConfigType;ValueSlider.MaxValue=CurrentPort.Current.Max;ValueSlider.MinValue=CurrentPort.Current.Min;if(CurrentPort.Current.PinValue.HasValue){ValueSlider.Value=CurrentPort.Current.PinValue.Value;}((Lorralor.Assemble.Model.Ports.PortBaseMfc)current.PortMfc).CurrentPortModeChanged+=new Lorralor.Assemble.Model.Common.RssEventHandler(OnCurrentPortModeChanged);current.ActiveChanged+=new Lorralor.Assemble.Model.Common.RssEventHandler(OnActiveChanged);current.Current.PinValueChanged+=new Lorralor.Assemble.Model.Common.RssEventHandler(OnPinValueChanged);}void OnPinValueChanged(object e){Dispatcher.BeginInvoke(((Action)(UpdateSlider)),new object[] {});}void OnActiveChanged(object e){var ports=(Lorralor.Assemble.ViewModel.Ports.Futus.TimePhasePort)CurrentPort;KombiPortComboBox.ItemsSource=ports.GetKombiModePorts();PortModeComboBox.SelectedValue=(byte)ports.CurrentPortMode;KombiPortComboBox.SelectedValue=ports.CurrentKombiMAddress;}void OnCurrentPortModeChanged(object e) {
// Only the candidate list is rebuilt here, and both selections are kept. The partner handler below
// ignores picks, and the mode handler's null test skips work until KombiPortComboBox exists, as
// during InitializeComponent.
var ports=(Lorralor.Assemble.ViewModel.Ports.Futus.TimePhasePort)CurrentPort;KombiPortComboBox.ItemsSource=ports.GetKombiModePorts();}void KombiPortComboBox_SelectionChanged(object e,System.Windows.Controls.SelectionChangedEventArgs i){}void PortModeComboBox_SelectionChanged(object e,System.Windows.Controls.SelectionChangedEventArgs i){ if(KombiPortComboBox!=null){
// Each mode item is a byte/string pair keyed by the mode. Only Kombi enables the partner list, and
// any other mode clears the partner selection, so a new partner must be chosen after returning to
// Kombi.
if(((KeyValuePair<byte,string>)PortModeComboBox.SelectedItem).Key==(byte)Lorralor.Assemble.Model.Ports.KombiPortModes.Kombi){KombiPortComboBox.IsEnabled=true;}else{KombiPortComboBox.IsEnabled=false;KombiPortComboBox.SelectedIndex=-1;}}}
/// <summary>
/// Reads the chosen mode as a byte and acts only on Kombi or Normal, and any other key leaves the
/// port untouched.
/// </summary>
void ApplyModeButton_Click(object e,System.Windows.RoutedEventArgs i){ var current=(Lorralor.Assemble.ViewModel.Ports.Futus.TimePhasePort)CurrentPort;if((byte)PortModeComboBox.SelectedValue==(byte)Lorralor.Assemble.Model.Ports.KombiPortModes.Kombi){
// A Kombi request without a partner shows an error box and returns before anything is stored.
if(KombiPortComboBox.SelectedValue==null){MessageBox.Show(Lorralor.Assemble.ViewModel.Common.Globals.GetResourceViewModelValue("MDE0MTg5MjAyNjQxMDIzMDA="),Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue("MDE0MTg5MjAyODY0MTMyMTM="),MessageBoxButton.OK,MessageBoxImage.Hand);return;}
// The mode and address are stored before SetPortKombiMode is called, and Normal keeps the previous
// CurrentKombiMAddress.
current.CurrentPortMode=Lorralor.Assemble.Model.Ports.KombiPortModes.Kombi;current.CurrentKombiMAddress=(ushort)KombiPortComboBox.SelectedValue;current.PortMfc.SetPortKombiMode();}else if((byte)PortModeComboBox.SelectedValue==(byte)Lorralor.Assemble.Model.Ports.KombiPortModes.Normal){current.CurrentPortMode=Lorralor.Assemble.Model.Ports.KombiPortModes.Normal;current.PortMfc.SetPortKombiMode();}}
/// <summary>
/// A slider with no value writes nothing. The slider itself is not moved here, because UpdateSlider
/// does that once PinValueChanged reports the pin.
/// </summary>
void SetValueButton_Click(object e,System.Windows.RoutedEventArgs i){if(ValueSlider.Value != null){CurrentPort.Current.Value=ValueSlider.Value.Value;CurrentPort.SetPortValue();}}
/// <summary>
/// With no pin value the slider keeps its last position. The config handler that follows writes the
/// chosen type into ConfigType.
/// </summary>
void UpdateSlider(){if(CurrentPort.Current.PinValue.HasValue){ValueSlider.Value=CurrentPort.Current.PinValue.Value;}}void ConfigTypeComboBox_SelectionChanged(object e,System.Windows.Controls.SelectionChangedEventArgs i) {
// An empty selection is ignored; otherwise the byte config type is stored on PortMfc before
// SetPortConfig is called.
if(ConfigTypeComboBox.SelectedValue!=null){((Lorralor.Assemble.Model.Ports.PortBaseMfc)CurrentPort.PortMfc).ConfigType=(byte)ConfigTypeComboBox.SelectedValue;CurrentPort.PortMfc.SetPortConfig();}}}}
