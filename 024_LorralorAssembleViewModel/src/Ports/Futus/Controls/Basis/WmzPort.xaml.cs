/*
 * A WPF control that shows one port and drives it, with a layout chosen by the port's config type:
 * Wmz, Impuls, or any other type. The constructor fills the type combo box, shows the current pin
 * values and subscribes to the port's pin-value, active and type-changed events. Pin-value events
 * queue a text refresh on the dispatcher. For Wmz and Impuls, the value button starts or stops a
 * 5-second timer that polls the port through the dispatcher; for other types it reads the value
 * once. The isAutomaticUpdateActive flag is shared by the button handler, the deactivation handler
 * and UpdateUI, which picks the button caption from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.ViewModel.Common;
namespace Lorralor.Assemble.ViewModel.Ports.Futus.Controls.Basis {
	public partial class WmzPort : FutusPortControl {
		/// <summary>
		/// True while the poll timer is meant to run; UpdateUI shows Stop or Start from it, and it
		/// is cleared when the port becomes inactive.
		/// </summary>
		private bool isAutomaticUpdateActive;

		public WmzPort(BasicPortBase port) : base(port) {
			InitializeComponent();
			cmbInputType.ItemsSource = CurrentPort.DesignerTypes;
			cmbInputType.SelectedValue = CurrentPort.PortMfc.ConfigType;
			// Fills the text boxes once before the events are hooked, so the view shows current
			// values without waiting for a first event.
			OnPinChangedForTextBox();
			CurrentPort.Current.PinValueChanged += new Lorralor.Assemble.Model.Common.RssEventHandler( OnPinChangedForTextBox );
			CurrentPort.ActiveChanged += new Lorralor.Assemble.Model.Common.RssEventHandler( OnIsActiveChanged );
			CurrentPort.CurrentTypeChanged += new Lorralor.Assemble.Model.Common.RssEventHandler( InputPort_CurrentTypeChanged );
			this.updateTimer.Elapsed += new ElapsedEventHandler( UpdateTimer_Elapsed );
			// Caption and layout are applied here so the control starts in the state of the
			// current config type instead of waiting for a type-change event.
			UpdateUI();
			InputPort_CurrentTypeChanged();
		}

		/// <summary>
		/// Event form: refreshes the caption first, then the layout, because both depend on the new
		/// config type.
		/// </summary>
		void InputPort_CurrentTypeChanged(object sender) {
			UpdateUI();
			InputPort_CurrentTypeChanged();
		}

		/// <summary>
		/// Example: for Wmz, all three value pairs are shown and the button goes to grid column 5.
		/// For Impuls, only the impulse pair is shown, with impulse labels, and the button goes to
		/// column 3. For any other type, all pairs and Reset are hidden.
		/// </summary>
		void InputPort_CurrentTypeChanged() {
			if ( this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Wmz ) {
				this.txtImpValue.Visibility = System.Windows.Visibility.Visible;
				this.txtImpText.Visibility = System.Windows.Visibility.Visible;

				this.txtFlowrateText.Visibility = System.Windows.Visibility.Visible;
				this.txtFlowrateValue.Visibility = System.Windows.Visibility.Visible;

				this.txtFlowrateTotalText.Visibility = System.Windows.Visibility.Visible;
				this.txtFlowrateTotalValue.Visibility = System.Windows.Visibility.Visible;

				this.currentValueTextBlock.Content = Globals.GetResourceViewModelValue( "VL_currentvalue" );
				this.txtImpText.Content = Globals.GetResourceViewModelValue( "VL_Mechanics_TotalValue" );
				this.btnGetCurrentValue.SetValue( Grid.ColumnProperty, 5 );
				this.btnReset.Visibility = System.Windows.Visibility.Visible;
			}
			else if ( this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Impuls ) {
				this.txtImpValue.Visibility = System.Windows.Visibility.Visible;
				this.txtImpText.Visibility = System.Windows.Visibility.Visible;

				this.txtFlowrateText.Visibility = System.Windows.Visibility.Hidden;
				this.txtFlowrateValue.Visibility = System.Windows.Visibility.Hidden;

				this.txtFlowrateTotalText.Visibility = System.Windows.Visibility.Hidden;
				this.txtFlowrateTotalValue.Visibility = System.Windows.Visibility.Hidden;

				this.currentValueTextBlock.Content = Globals.GetResourceViewModelValue( "VL_impuls" );
				this.txtImpText.Content = Globals.GetResourceViewModelValue( "VL_Mechanics_Impvalue" );
				this.btnGetCurrentValue.SetValue( Grid.ColumnProperty, 3 );
				this.btnReset.Visibility = System.Windows.Visibility.Visible;
			}
			else {
				this.txtImpValue.Visibility = System.Windows.Visibility.Hidden;
				this.txtImpText.Visibility = System.Windows.Visibility.Hidden;

				this.txtFlowrateText.Visibility = System.Windows.Visibility.Hidden;
				this.txtFlowrateValue.Visibility = System.Windows.Visibility.Hidden;

				this.txtFlowrateTotalText.Visibility = System.Windows.Visibility.Hidden;
				this.txtFlowrateTotalValue.Visibility = System.Windows.Visibility.Hidden;

				this.currentValueTextBlock.Content = Globals.GetResourceViewModelValue( "VL_currentvalue2" );
				this.btnGetCurrentValue.SetValue( Grid.ColumnProperty, 3 );
				this.btnReset.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// Only deactivation is handled: polling stops, the timer is closed and the caption falls
		/// back to Start.
		/// </summary>
		void OnIsActiveChanged(object sender) {
			if ( !CurrentPort.IsActive ) {
				this.isAutomaticUpdateActive = false;
				updateTimer.Stop();
				updateTimer.Close();
				UpdateUI();
			}
		}


		/// <summary>
		/// A System.Timers.Timer without a synchronizing object raises Elapsed on a thread-pool
		/// thread, so the port read is routed to the UI dispatcher.
		/// </summary>
		private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e) {
			if (this.Dispatcher.CheckAccess()) {
				CurrentPort.GetPortValue();
			}
			else {
				// Invoke blocks the timer thread until GetPortValue has run on the dispatcher
				// thread.
				this.Dispatcher.Invoke( DispatcherPriority.Normal, new GetCurrentValueDelegate( CurrentPort.GetPortValue ) );
			}
		}

		/// <summary>
		/// Matches GetPortValue's bool-returning, parameterless signature so it can be passed to
		/// Dispatcher.Invoke.
		/// </summary>
		public delegate bool GetCurrentValueDelegate();

		/// <summary>
		/// Interval is 5000 ms; the timer is created with the control, but only the value button
		/// starts it.
		/// </summary>
		System.Timers.Timer updateTimer = new System.Timers.Timer( 5000 );

		void OnPinChangedForTextBox(object sender) {
			// BeginInvoke queues the refresh on the dispatcher and returns without waiting for it.
			this.Dispatcher.BeginInvoke( new Action( RefreshPinValues ) );
		}

		/// <summary>
		/// Gives BeginInvoke a parameterless target that runs the text refresh.
		/// </summary>
		private void RefreshPinValues() {
			OnPinChangedForTextBox();
		}

		/// <summary>
		/// The casts assume the port object's class matches ConfigType: Wmz needs the view-model
		/// WmzPort and Impuls needs ImpulsPort, or an InvalidCastException is thrown. The full
		/// namespace keeps the view-model WmzPort apart from this control's own name.
		/// </summary>
		private void OnPinChangedForTextBox() {
			this.inPinValue.Text = CurrentPort.PinValueString;
			if ( this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Wmz ) {
				this.txtImpValue.Text = ((Lorralor.Assemble.ViewModel.Ports.Futus.WmzPort)CurrentPort).DisplayTotalValue;
				this.txtFlowrateValue.Text = ((Lorralor.Assemble.ViewModel.Ports.Futus.WmzPort)CurrentPort).DisplayDurchflussValue;
				this.txtFlowrateTotalValue.Text = ((Lorralor.Assemble.ViewModel.Ports.Futus.WmzPort)CurrentPort).DisplayTotalDurchflussValue;
			} else if ( this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Impuls ) {
				Lorralor.Assemble.ViewModel.Ports.Futus.ImpulsPort imp = ((Lorralor.Assemble.ViewModel.Ports.Futus.ImpulsPort)CurrentPort);
				this.txtImpValue.Text = imp.DisplayTotalValue;
			}
		}

		/// <summary>
		/// cmbInputType_SelectionChanged
		/// </summary>
		private void cmbInputType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// A null selection is ignored. Otherwise the boxed value must be exactly a byte to
			// unbox, and it is written to the config before SetPortConfig applies it.
			if ( this.cmbInputType.SelectedValue != null ) {
				this.CurrentPort.PortMfc.ConfigType = (byte)this.cmbInputType.SelectedValue;
				this.CurrentPort.PortMfc.SetPortConfig();
			}
		}

		/// <summary>
		/// btnCurrentValue_Click
		/// </summary>
		private void btnCurrentValue_Click(object sender, RoutedEventArgs e) {
			// For Wmz and Impuls, the button only toggles polling and the caption, then returns
			// without reading.
			if ( this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Wmz ||
				this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Impuls ) {

				if ( this.isAutomaticUpdateActive ) {
					this.isAutomaticUpdateActive = false;
					this.updateTimer.Stop();
				}
				else {
					this.isAutomaticUpdateActive = true;
					this.updateTimer.Start();
				}

				UpdateUI();
				return;
			}

			// One-shot read: the pin text is copied right after GetPortValue instead of waiting
			// for the pin-value event.
			CurrentPort.GetPortValue();
			this.inPinValue.Text = CurrentPort.PinValueString;

		}

		/// <summary>
		/// Caption: Stop while polling, Start when idle, and a get-value caption for types that do
		/// not poll.
		/// </summary>
		private void UpdateUI() {
			if ( this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Wmz ||
				this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Impuls ) {
				if ( this.isAutomaticUpdateActive ) {
					btnGetCurrentValue.Content = Globals.GetResourceViewModelValue( "VL_Stop" );
				}
				else {
					btnGetCurrentValue.Content = Globals.GetResourceViewModelValue( "VL_Start" );
				}
			}
			else {
				btnGetCurrentValue.Content = Globals.GetResourceViewModelValue( "VL_GetCurrentValue" );
			}
		}

		/// <summary>
		/// btnReset_Click
		/// </summary>
		void btnReset_Click(object sender, RoutedEventArgs e) {
			// The device reset command is sent only when the module's com port is a
			// FutusRS485ComPort; the local values are reset for Wmz and Impuls either way.
			if ( this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Wmz ||
				this.CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Impuls ) {

				// The as cast yields null for other com port types, which skips the device
				// command.
				FutusRS485ComPort rs485 = this.CurrentPort.Modul.ModulMfc.ComPort as FutusRS485ComPort;
				if ( rs485 != null ) {
					if ( CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Impuls ) {
						PortIO.SetConfiguration( rs485.Rs485Instance, CurrentPort.PortMfc, (byte)WARE35Command.ImpulsPort_Reset );
					}
					if ( CurrentPort.PortMfc.ConfigType == (byte)TemperaturePortType.Wmz ) {
						PortIO.SetConfiguration( rs485.Rs485Instance, CurrentPort.PortMfc, (byte)WARE35Command.WMZ_Reset );
					}
				}

				((PortBaseMfc)this.CurrentPort.PortMfc).ResetValues( true );
			}
		}
	}
}
