/*
 * A tree item that shows a port. Its header is bound to the port's display name. One of three
 * Activate methods chooses which port events the item listens to. Connector style tracks the
 * port's module and colours UseStatus red or green. Sub-function-block style reflects focus and
 * external changeability in the background and enables dragging. The second sub-function-block
 * style toggles the visualization marker and drag permission. Dispose detaches every handler and
 * releases the port, since the port's events otherwise keep the item referenced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.View.Common;

namespace Lorralor.Assemble.View.Controls
{
	public class PortTreeviewItem : Treeview.TreeviewItemBase, IDisposable
	{
		public PortTreeviewItem(PortBase port)
			: base()
		{
			// The item is its own data context, so bindings in its template resolve against
			// UseStatus, IsUsedOnVisu and Port.
			DataContext = this;
			Port = port;

			BindingFactory.Bind("DisplayCustomPortName", port, this, System.Windows.Controls.HeaderedItemsControl.HeaderProperty);
			// A focus change reruns the background choice, so the focused brush wins while focused
			// and the state-based brush returns afterwards.
			this.GotFocus += PortTreeviewItem_GotFocus;
			this.LostFocus += PortTreeviewItem_LostFocus;
		}
		private static SolidColorBrush messageBrushRed = new SolidColorBrush(Colors.Red);
		private static SolidColorBrush messageBrushOrange = new SolidColorBrush(Colors.Orange);
		private static SolidColorBrush messageBrushGreen = new SolidColorBrush(Colors.Green);
		private static SolidColorBrush readOnlyBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(211, 227, 243));
		private static SolidColorBrush focusedBrush = new SolidColorBrush(Colors.AliceBlue);

		public static readonly DependencyProperty UseStatusProperty = DependencyProperty.Register("UseStatus", typeof(System.Windows.Media.Brush), typeof(PortTreeviewItem), new UIPropertyMetadata(null));
		/// <summary>
		/// Hidden, unlike Collapsed, keeps the marker's layout space when it is not shown.
		/// </summary>
		public static readonly DependencyProperty IsUsedOnVisuProperty = DependencyProperty.Register("IsUsedOnVisu", typeof(Visibility), typeof(PortTreeviewItem), new UIPropertyMetadata(Visibility.Hidden));


		private void PortTreeviewItem_LostFocus(object sender, RoutedEventArgs e)
		{
			OnPortPropertyChanged();
		}
		private void PortTreeviewItem_GotFocus(object sender, RoutedEventArgs e)
		{
			OnPortPropertyChanged();
		}
		/// <summary>
		/// Only BasicPortBase ports raise ModulChanged. The direct OnModulChanged call sets
		/// UseStatus for the current module before any event arrives. Each call adds another
		/// subscription.
		/// </summary>
		public void ActivateConnectorStyle()
		{
			var port = this.Port as BasicPortBase;

			if (port != null)
			{
				port.ModulChanged += Port_ModulChanged;
			}
			
			OnModulChanged();
		}
		/// <summary>
		/// Subscribes to the port that is current at call time, so set Port before calling this.
		/// </summary>
		public void ActivateSubFunctionblockStyle()
		{
			this.AllowDrag = true;
			
			if (Port != null)
			{
				Port.PropertyChanged += Port_PropertyChanged;
			}
			
			
			OnPortPropertyChanged();
		}
		private void Port_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DisplayCustomPortName")
			{
				this.Header = Port.DisplayCustomPortNameFB;
			}
			if (e.PropertyName == "IsExternChangeable")
			{
				OnPortPropertyChanged();
			}
		}
		/// <summary>
		/// Focus takes precedence over the read-only tint. A focused, externally changeable port
		/// shows the focused brush; once unfocused it shows the read-only brush; otherwise the
		/// background is cleared.
		/// </summary>
		private void OnPortPropertyChanged()
		{
			if (this.IsFocused)
			{
				this.Background = focusedBrush;
			}
			else if (Port != null && Port.IsExternChangeable)
			{
				this.Background = readOnlyBrush;
			}
			else
			{
				this.Background = null;
			}
		}

		public void ActivateSubFunctionblock2Style()
		{
			if (Port != null)
			{
				Port.PropertyChanged += Port_PropertyChanged2;
			}
			
			OnPortPropertyChanged2();
		}
		private void Port_PropertyChanged2(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DisplayCustomPortName")
			{
				this.Header = Port.DisplayCustomPortNameFB;
			}
			if (e.PropertyName == "IsUsedOnVisualization")
			{
				OnPortPropertyChanged2();
			}
			if (e.PropertyName == "IsExternChangeable")
			{
				OnPortPropertyChanged();
			}
		}
		/// <summary>
		/// If the port cannot be used on visualization, the marker keeps its last value and only
		/// dragging is switched off.
		/// </summary>
		private void OnPortPropertyChanged2()
		{
			if (Port != null)
			{
				if (Port.CanUseOnVisualization)
				{
					if (Port.IsUsedOnVisualization)
					{
						this.IsUsedOnVisu = System.Windows.Visibility.Visible;
					}
					else
					{
						this.IsUsedOnVisu = System.Windows.Visibility.Hidden;
					}
					
					this.AllowDrag = true;
				}
				else
				{
					this.AllowDrag = false;
				}
			}
		}

		private void Port_ModulChanged(object sender)
		{
			OnModulChanged();
		}
		private void OnModulChanged()
		{
			var basePort = this.Port as BasicPortBase;

			if (basePort != null)
			{
				// A port whose module equals the schema's NoModule value is shown red, any other
				// module green. Port.FunctionBlock and its Schema must be non-null here.
				if (basePort.Modul == this.Port.FunctionBlock.Schema.NoModule)
				{
					this.UseStatus = messageBrushRed;
				}
				else
				{
					this.UseStatus = messageBrushGreen;
				}
			}
		}
		public Brush UseStatus
		{
			get
			{
				return (Brush)GetValue(UseStatusProperty);
			}
			set
			{
				this.SetValue(UseStatusProperty, value);
			}
		}
		public Visibility IsUsedOnVisu
		{
			get
			{
				return (Visibility)GetValue(IsUsedOnVisuProperty);
			}
			set
			{
				this.SetValue(IsUsedOnVisuProperty, value);
			}
		}
		private PortBase port;
		/// <summary>
		/// Setting Port does not move existing event subscriptions to the new port.
		/// </summary>
		public PortBase Port
		{
			get
			{
				return port;
			}

			set
			{
				port = value;
				OnPropertyChanged("Port");
			}
		}

		#region IDisposable Members

		/// <summary>
		/// All three handler kinds are removed whatever style was activated. Removing a handler
		/// that was never added has no effect. Clearing the port makes a second Dispose do nothing.
		/// </summary>
		public void Dispose()
		{
			if (port != null)
			{
				var basePort = this.Port as BasicPortBase;

				if (basePort != null)
				{
					basePort.ModulChanged -= Port_ModulChanged;
				}

				port.PropertyChanged -= Port_PropertyChanged;
				port.PropertyChanged -= Port_PropertyChanged2;
				port = null;
			}
		}

		#endregion
	}
}
