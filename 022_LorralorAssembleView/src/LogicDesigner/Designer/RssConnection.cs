/*
 * A WPF connection line on a designer canvas that joins two RssConnector ports and colors its
 * stroke from the source port's value and the mapping settings in RssConnectionValues. Handlers on
 * both port connectors and on DirectMoveChanged raise a "StrokeBrush" property change, so whatever
 * is bound to it reads the getter again. Gradient brushes are rebuilt whenever the line's
 * horizontal direction flips, so the first color always sits at the source end. Clicking the line
 * fills the shared property host panel with type selectors, change buttons that open a modal
 * limits editor, and a value-mapping control. Unload and Dispose release the values object;
 * Dispose also releases the port handlers and resets a sink left with no connections.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevComponents.WpfEditors;
using Lorralor.Core.Designer;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
	public class RssConnection : Connection, IDisposable
	{
		/// <summary>
		/// Mapping settings for this connection. The RssConnectionValues setter moves the
		/// DirectMoveChanged subscription whenever this field is replaced.
		/// </summary>
		private RssConnectionValues rssConnectionValues;

		/// <summary>
		/// Two-color brushes are named in source-to-sink order. UpdateGradientBrushes swaps their
		/// actual color order when the line runs right to left.
		/// </summary>
		private LinearGradientBrush greenRedBrush;

		private LinearGradientBrush redGreenBrush;

		private LinearGradientBrush greenOrangeBrush;

		private LinearGradientBrush redOrangeBrush;

		private LinearGradientBrush grayOrangeBrush;

		private LinearGradientBrush grayRedBrush;

		private LinearGradientBrush grayGreenBrush;

		private LinearGradientBrush orangeRedBrush;

		private LinearGradientBrush orangeGreenBrush;

		/// <summary>
		/// Solid brushes are created once in the constructor and never rebuilt.
		/// </summary>
		private SolidColorBrush greenBrush;

		private SolidColorBrush redBrush;

		private SolidColorBrush grayBrush;

		private SolidColorBrush orangeBrush;

		/// <summary>
		/// Last brush the getter picked. It is returned unchanged while either port connector is
		/// null, so a detached line keeps its previous color.
		/// </summary>
		private Brush strokeBrush;

		/// <summary>
		/// Never assigned here, so it stays 0.0, which for LinearGradientBrush gives a horizontal
		/// gradient from start color on the left to end color on the right.
		/// </summary>
		private double gradientAngle;

		/// <summary>
		/// True while the source is left of the sink. UpdatePathGeometry flips it and rebuilds the
		/// gradients.
		/// </summary>
		private bool leftToRight;

		/// <summary>
		/// The setter unsubscribes from the old object and subscribes to the new one, but raises
		/// StrokeBrush only for a non-null value. Setting null, as unload and dispose do, therefore
		/// detaches without a refresh.
		/// </summary>
		public RssConnectionValues RssConnectionValues
		{
			get
			{
				return rssConnectionValues;
			}
			set
			{
				if (rssConnectionValues != null)
				{
					rssConnectionValues.DirectMoveChanged -= RssConnectionValues_DirectMoveChanged;
				}
				rssConnectionValues = value;
				if (rssConnectionValues != null)
				{
					rssConnectionValues.DirectMoveChanged += RssConnectionValues_DirectMoveChanged;
					OnPropertyChanged("StrokeBrush");
				}
			}
		}

		/// <summary>
		/// The getter picks a brush and also stores it in strokeBrush. A Bool source maps on/off to
		/// green/red, or to a gradient toward orange for an intermediate target. A Number source is
		/// orange-tinted. A source with no value uses the empty-value settings.
		/// </summary>
		public Brush StrokeBrush
		{
			get
			{
				if (Source.PortConnector == null || Sink.PortConnector == null)
				{
					return strokeBrush;
				}
				// For a Bool source, any value other than the port's Min counts as on. For
				// example, with Min 0, a value of 1 takes the on branch.
				if (Source.PortConnector.ValueType == PortConnectorValueTypes.Bool)
				{
					if (Source.PortConnector.Value.HasValue)
					{
						// Example: the source is on, DirectMove is false and ToMaxValue is 50.
						// That is neither 100 nor 0, so greenOrangeBrush is used. ToMaxValue 0
						// gives greenRedBrush.
						if (Source.PortConnector.Value.Value != Source.PortConnector.Min)
						{
							if (RssConnectionValues.DirectMove)
							{
								strokeBrush = greenBrush;
							}
							else if (!RssConnectionValues.ToMaxValue.HasValue)
							{
								strokeBrush = grayBrush;
							}
							else if (RssConnectionValues.ToMaxValue.Value == 100.0)
							{
								strokeBrush = greenBrush;
							}
							else if (RssConnectionValues.ToMaxValue.Value == 0.0)
							{
								strokeBrush = greenRedBrush;
							}
							else
							{
								strokeBrush = greenOrangeBrush;
							}
						}
						else if (RssConnectionValues.DirectMove)
						{
							strokeBrush = redBrush;
						}
						else if (!RssConnectionValues.ToMinValue.HasValue)
						{
							strokeBrush = grayBrush;
						}
						else if (RssConnectionValues.ToMinValue.Value == 0.0)
						{
							strokeBrush = redBrush;
						}
						else if (RssConnectionValues.ToMinValue.Value == 100.0)
						{
							strokeBrush = redGreenBrush;
						}
						else
						{
							strokeBrush = redOrangeBrush;
						}
					}
					else if (!RssConnectionValues.PC.CbEmptyChecked)
					{
						strokeBrush = grayBrush;
					}
					else if (RssConnectionValues.EmptyValue == (DoubleN)100.0)
					{
						strokeBrush = grayGreenBrush;
					}
					else if (RssConnectionValues.EmptyValue == (DoubleN)0.0)
					{
						strokeBrush = grayRedBrush;
					}
					else
					{
						strokeBrush = grayOrangeBrush;
					}
				}
				else if (Source.PortConnector.Value.HasValue)
				{
					if (RssConnectionValues.DirectMove)
					{
						strokeBrush = grayBrush;
					}
					else if (Sink.PortConnector.ValueType == PortConnectorValueTypes.Bool)
					{
						// The max range is tested before the min range, so a value inside both
						// counts as green. Example: FromMax 60, ToMax 100 and value 75 give
						// orangeGreenBrush. FromMin 0, ToMin 30 and value 20 give orangeRedBrush.
						// A value of 45 falls in neither and gives gray.
						if (RssConnectionValues.FromMaxValue.HasValue && RssConnectionValues.ToMaxValue.HasValue && Source.PortConnector.Value.Value >= RssConnectionValues.FromMaxValue.Value && Source.PortConnector.Value.Value <= RssConnectionValues.ToMaxValue.Value)
						{
							strokeBrush = orangeGreenBrush;
						}
						else if (RssConnectionValues.FromMinValue.HasValue && RssConnectionValues.ToMinValue.HasValue && Source.PortConnector.Value.Value >= RssConnectionValues.FromMinValue.Value && Source.PortConnector.Value.Value <= RssConnectionValues.ToMinValue.Value)
						{
							strokeBrush = orangeRedBrush;
						}
						else
						{
							strokeBrush = grayBrush;
						}
					}
					else
					{
						strokeBrush = orangeBrush;
					}
				}
				else if (!RssConnectionValues.PC.CbEmptyChecked)
				{
					strokeBrush = grayBrush;
				}
				else if (Sink.PortConnector.ValueType == PortConnectorValueTypes.Bool)
				{
					if (RssConnectionValues.EmptyValue == (DoubleN)100.0)
					{
						strokeBrush = grayGreenBrush;
					}
					else if (RssConnectionValues.EmptyValue == (DoubleN)0.0)
					{
						strokeBrush = grayRedBrush;
					}
					else
					{
						strokeBrush = grayOrangeBrush;
					}
				}
				else
				{
					strokeBrush = grayOrangeBrush;
				}
				return strokeBrush;
			}
			set
			{
				strokeBrush = value;
			}
		}

		/// <summary>
		/// Source and Sink hide the base properties and cast the base endpoints to RssConnector.
		/// The getter throws an InvalidCastException if the base endpoint holds another connector
		/// type.
		/// </summary>
		public new RssConnector Source
		{
			get
			{
				return (RssConnector)base.Source;
			}
			set
			{
				base.Source = value;
			}
		}

		public new RssConnector Sink
		{
			get
			{
				return (RssConnector)base.Sink;
			}
			set
			{
				base.Sink = value;
			}
		}

		/// <summary>
		/// Order matters here. The solid brushes come first, then the gradients, then the
		/// endpoints. The values object is built from both port connectors before its PC converts
		/// its value. Handlers are attached last, and that step needs both port connectors to be
		/// non-null.
		/// </summary>
		public RssConnection(RssConnector source, RssConnector sink, Lorralor.Assemble.ViewModel.Connect.FunctionBlockRss fb)
			: base(source, sink)
		{
			greenBrush = new SolidColorBrush(Colors.Green);
			redBrush = new SolidColorBrush(Colors.Red);
			grayBrush = new SolidColorBrush(Colors.Gray);
			orangeBrush = new SolidColorBrush(Colors.Orange);
			leftToRight = true;
			UpdateGradientBrushes();
			Source = source;
			Sink = sink;
			RssConnectionValues = new RssConnectionValues(fb, source.PortConnector, sink.PortConnector);
			RssConnectionValues.PC.ConvertValue();
			Unloaded += Connection_Unloaded;
			AttachPortConnectorHandlers();
		}

		/// <summary>
		/// Gives other code a way to force the binding to read the brush again. It does nothing
		/// once the values object has been cleared.
		/// </summary>
		public void RefreshStrokeBrush()
		{
			if (RssConnectionValues != null)
			{
				OnPropertyChanged("StrokeBrush");
			}
		}

		/// <summary>
		/// When the line runs right to left, each gradient's colors are reversed so the first-named
		/// color still lands at the source end. For example, greenRedBrush becomes Red→Green,
		/// leaving green on the right where the source is. The change is then raised because the
		/// brush instances are new.
		/// </summary>
		private void UpdateGradientBrushes()
		{
			if (leftToRight)
			{
				greenRedBrush = new LinearGradientBrush(Colors.Green, Colors.Red, gradientAngle);
				redGreenBrush = new LinearGradientBrush(Colors.Red, Colors.Green, gradientAngle);
				greenOrangeBrush = new LinearGradientBrush(Colors.Green, Colors.Orange, gradientAngle);
				redOrangeBrush = new LinearGradientBrush(Colors.Red, Colors.Orange, gradientAngle);
				grayOrangeBrush = new LinearGradientBrush(Colors.Gray, Colors.Orange, gradientAngle);
				grayRedBrush = new LinearGradientBrush(Colors.Gray, Colors.Red, gradientAngle);
				grayGreenBrush = new LinearGradientBrush(Colors.Gray, Colors.Green, gradientAngle);
				orangeRedBrush = new LinearGradientBrush(Colors.Orange, Colors.Red, gradientAngle);
				orangeGreenBrush = new LinearGradientBrush(Colors.Orange, Colors.Green, gradientAngle);
			}
			else
			{
				greenRedBrush = new LinearGradientBrush(Colors.Red, Colors.Green, gradientAngle);
				redGreenBrush = new LinearGradientBrush(Colors.Green, Colors.Red, gradientAngle);
				greenOrangeBrush = new LinearGradientBrush(Colors.Orange, Colors.Green, gradientAngle);
				redOrangeBrush = new LinearGradientBrush(Colors.Orange, Colors.Red, gradientAngle);
				grayOrangeBrush = new LinearGradientBrush(Colors.Orange, Colors.Gray, gradientAngle);
				grayRedBrush = new LinearGradientBrush(Colors.Red, Colors.Gray, gradientAngle);
				grayGreenBrush = new LinearGradientBrush(Colors.Green, Colors.Gray, gradientAngle);
				orangeRedBrush = new LinearGradientBrush(Colors.Red, Colors.Orange, gradientAngle);
				orangeGreenBrush = new LinearGradientBrush(Colors.Green, Colors.Orange, gradientAngle);
			}
			OnPropertyChanged("StrokeBrush");
		}

		/// <summary>
		/// DirectMove affects both the Bool and the Number branches of the getter, so any change to
		/// it needs a refresh.
		/// </summary>
		private void RssConnectionValues_DirectMoveChanged(object e)
		{
			if (RssConnectionValues != null)
			{
				OnPropertyChanged("StrokeBrush");
			}
		}

		/// <summary>
		/// After the base rebuilds the path, the endpoint X positions are compared. Equal X keeps
		/// the current direction. Exceptions are logged at debug level and swallowed, so a failure
		/// leaves the existing brushes in place.
		/// </summary>
		protected override void UpdatePathGeometry()
		{
			try
			{
				base.UpdatePathGeometry();
				if (Source != null && Sink != null && Source.Position != null && Sink.Position != null)
				{
					// Example: source X 300 and sink X 100 means the line now runs right to left,
					// so leftToRight becomes false and the gradients are rebuilt.
					if (leftToRight && Source.Position.X > Sink.Position.X)
					{
						leftToRight = false;
						UpdateGradientBrushes();
					}
					else if (!leftToRight && Source.Position.X < Sink.Position.X)
					{
						leftToRight = true;
						UpdateGradientBrushes();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Debug("ERROR_UPDATE_PATH", ex);
			}
		}

		private void Sink_PortConnector_ValueTypeChanged(object e)
		{
			if (RssConnectionValues != null)
			{
				OnPropertyChanged("StrokeBrush");
			}
		}

		/// <summary>
		/// Stamps the sink with this connection's ID as the last connection that changed it. The
		/// stamp is cleared to Guid.Empty whenever the sink port raises its own ValueChanged.
		/// </summary>
		private void Source_PortConnector_ValueChanged(object e)
		{
			if (Sink != null)
			{
				Sink.LastChangeConnection = ID;
			}
			if (RssConnectionValues != null)
			{
				OnPropertyChanged("StrokeBrush");
			}
		}

		private void Sink_PortConnector_ValueChanged(object e)
		{
			if (Sink != null)
			{
				Sink.LastChangeConnection = Guid.Empty;
			}
			if (RssConnectionValues != null)
			{
				OnPropertyChanged("StrokeBrush");
			}
		}

		/// <summary>
		/// Showing the properties and clearing the canvas's current item before marking the event
		/// handled keeps the click from also reaching the canvas as a selection.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			ShowConnectionProperties();
			RssDesignerCanvas.CurrentDesignerItem = null;
			e.Handled = true;
		}

		/// <summary>
		/// Clears the host panels and reuses the "ConnectionInfo" panel, adding one row each for
		/// the source and the sink. Each row has a type combo box that writes ValueType straight
		/// back on selection, plus a change button. Any failure is logged and reported in a message
		/// box instead of propagating.
		/// </summary>
		private void ShowConnectionProperties()
		{
			try
			{
				DesignerGlobals.ClearHostPanels();
				StackPanel panel = (StackPanel)Lorralor.Assemble.ViewModel.Common.Designer.PropertyPanelFactory.GetOrCreatePanel(DesignerGlobals.HostPanel, "ConnectionInfo", Globals.GetResourceValue("connection_info"));
				if (panel != null)
				{
					ComboBox sourceTypeComboBox = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetValueControl<ComboBox>("SourceType", Source.PortConnector.ValueType, 90, Source.PortConnector.AlternateValueTypes, "Value_Changed", "Value_Changed");
					StackPanel row = Lorralor.Assemble.ViewModel.Common.Designer.PropertyRowFactory.GetRow<StackPanel>("Source", sourceTypeComboBox, Globals.GetPropertyLabel("Type"));
					Button control = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetControl<Button>("ChangeType", Globals.GetResourceValue("change"), 25);
					control.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
					row.Children.Add(control);
					panel.Children.Add(row);
					sourceTypeComboBox.SelectionChanged += delegate
					{
						Source.PortConnector.ValueType = (PortConnectorValueTypes)sourceTypeComboBox.SelectedItem;
					};
					control.Click += SourceChangeType_Click;
					// A type can only be switched when at least two alternate types exist and the
					// port allows it. Otherwise the combo box stays visible but disabled.
					if (Source.PortConnector.AlternateValueTypes.Length <= 1 || !Source.PortConnector.CanChangeValueType)
					{
						sourceTypeComboBox.IsEnabled = false;
					}
					ComboBox sinkTypeComboBox = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetValueControl<ComboBox>("SinkType", Sink.PortConnector.ValueType, 90, Sink.PortConnector.AlternateValueTypes, "Value_Changed", "Value_Changed");
					StackPanel row2 = Lorralor.Assemble.ViewModel.Common.Designer.PropertyRowFactory.GetRow<StackPanel>("Sink", sinkTypeComboBox, Globals.GetPropertyLabel("Type"));
					Button control2 = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetControl<Button>("ChangeType", Globals.GetResourceValue("change"), 25);
					control2.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
					row2.Children.Add(control2);
					panel.Children.Add(row2);
					sinkTypeComboBox.SelectionChanged += delegate
					{
						Sink.PortConnector.ValueType = (PortConnectorValueTypes)sinkTypeComboBox.SelectedItem;
					};
					control2.Click += SinkChangeType_Click;
					if (Sink.PortConnector.AlternateValueTypes.Length <= 1 || !Sink.PortConnector.CanChangeValueType)
					{
						sinkTypeComboBox.IsEnabled = false;
					}
					// The value-mapping control goes under the two type rows in the same panel.
					AddSourceValueControl();
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error showing connection properties", ex);
				MessageBox.Show("The connection properties could not be shown.", "Error", MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// Handlers must be removed before the reference is cleared, otherwise they could no longer
		/// be reached. Afterwards StrokeBrush returns its cached brush.
		/// </summary>
		internal void DetachSinkPort()
		{
			if (Sink.PortConnector != null)
			{
				Sink.PortConnector.ValueChanged -= Sink_PortConnector_ValueChanged;
				Sink.PortConnector.ValueTypeChanged -= Sink_PortConnector_ValueTypeChanged;
			}
			Sink.PortConnector = null;
		}

		/// <summary>
		/// The source side has only a ValueChanged handler to remove; ValueTypeChanged is watched
		/// on the sink alone.
		/// </summary>
		internal void DetachSourcePort()
		{
			if (Source.PortConnector != null)
			{
				Source.PortConnector.ValueChanged -= Source_PortConnector_ValueChanged;
			}
			Source.PortConnector = null;
		}

		/// <summary>
		/// Looks up the same "ConnectionInfo" panel by key. A Table type on either end adds no
		/// control. A Bool source gets the bool control, a Number source gets the range control,
		/// and any other type adds nothing.
		/// </summary>
		private void AddSourceValueControl()
		{
			StackPanel stackPanel = (StackPanel)Lorralor.Assemble.ViewModel.Common.Designer.PropertyPanelFactory.GetOrCreatePanel(DesignerGlobals.HostPanel, "ConnectionInfo", Globals.GetResourceValue("connection_info"));
			if (Sink.PortConnector.ValueType == PortConnectorValueTypes.Table || Source.PortConnector.ValueType == PortConnectorValueTypes.Table)
			{
				return;
			}
			switch (Source.PortConnector.ValueType)
			{
			case PortConnectorValueTypes.Bool:
			{
				ConnectionSourceBoolControl child2 = new ConnectionSourceBoolControl(this);
				stackPanel.Children.Add(child2);
				break;
			}
			case PortConnectorValueTypes.Number:
			{
				ConnectionSourceRangeNumberControl child = new ConnectionSourceRangeNumberControl(this);
				stackPanel.Children.Add(child);
				break;
			}
			}
		}

		/// <summary>
		/// Builds a vertical form with Min, Max and decimal-places inputs prefilled from the port
		/// connector, with empty states disabled. Values are written back only when Save is
		/// clicked, so closing the window any other way discards edits. When limits cannot be
		/// changed, every input and Save are disabled and the dialog is read-only.
		/// </summary>
		private object CreateLimitsEditor(RssConnector connector, Window window)
		{
			StackPanel stackPanel = Lorralor.Assemble.ViewModel.Common.Designer.PropertyRowFactory.GetRow<StackPanel>(Orientation.Vertical);
			PortConnector portConnector = connector.PortConnector;
			Button saveButton = null;
			Label control = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetControl<Label>("XMinLabel", Globals.GetPropertyLabel("MinValue"), 100);
			Label control2 = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetControl<Label>("XMaxLabel", Globals.GetPropertyLabel("MaxValue"), 100);
			Label control3 = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetControl<Label>("YDecimalPlacesLabel", Globals.GetPropertyLabel("DecimalPlaces"), 100);
			DoubleInput minInput = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetValueControl<DoubleInput>("XMin", portConnector.Min, 120);
			minInput.AllowEmptyState = false;
			minInput.ShowClearButton = false;
			StackPanel row = Lorralor.Assemble.ViewModel.Common.Designer.PropertyRowFactory.GetRow<StackPanel>(control, minInput, 5);
			stackPanel.Children.Add(row);
			DoubleInput maxInput = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetValueControl<DoubleInput>("XMax", portConnector.Max, 120);
			maxInput.AllowEmptyState = false;
			maxInput.ShowClearButton = false;
			StackPanel row2 = Lorralor.Assemble.ViewModel.Common.Designer.PropertyRowFactory.GetRow<StackPanel>(control2, maxInput, 5);
			stackPanel.Children.Add(row2);
			IntegerInput decimalPlacesInput = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetValueControl<IntegerInput>("YDecimalPlaces", portConnector.DecimalPlaces, 120, false, 0.0, 5.0);
			decimalPlacesInput.AllowEmptyState = false;
			decimalPlacesInput.ShowClearButton = false;
			StackPanel row3 = Lorralor.Assemble.ViewModel.Common.Designer.PropertyRowFactory.GetRow<StackPanel>(control3, decimalPlacesInput, 5);
			stackPanel.Children.Add(row3);
			saveButton = Lorralor.Assemble.ViewModel.Common.Designer.PropertyControlFactory.GetControl<Button>("saveButton", Globals.GetResourceValue("save"), 220);
			// All three values are copied to the port connector in one click, and the dialog is
			// then closed.
			saveButton.Click += delegate
			{
				portConnector.DecimalPlaces = decimalPlacesInput.Value;
				portConnector.Min = (DoubleN)minInput.Value;
				portConnector.Max = (DoubleN)maxInput.Value;
				window.Close();
			};
			stackPanel.Children.Add(saveButton);
			if (!portConnector.CanChangeLimits)
			{
				saveButton.IsEnabled = false;
				minInput.IsEnabled = false;
				maxInput.IsEnabled = false;
				decimalPlacesInput.IsEnabled = false;
			}
			return stackPanel;
		}

		/// <summary>
		/// The adorner is created once, and only if an adorner layer exists, then reused. designer
		/// is null when the parent is not an RssDesignerCanvas.
		/// </summary>
		protected override void ShowAdorner()
		{
			if (ConnectionAdorner == null)
			{
				RssDesignerCanvas designer = VisualTreeHelper.GetParent(this) as RssDesignerCanvas;
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
				if (adornerLayer != null)
				{
					ConnectionAdorner = new RssConnectionAdorner(designer, this);
					adornerLayer.Add(ConnectionAdorner);
				}
			}
			ConnectionAdorner.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Disposes the values object and sets it to null, which through the setter also drops the
		/// DirectMoveChanged handler. The port connector handlers are left for Dispose.
		/// </summary>
		protected override void Connection_Unloaded(object sender, RoutedEventArgs e)
		{
			if (RssConnectionValues != null)
			{
				RssConnectionValues.Dispose();
				RssConnectionValues = null;
			}
		}

		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			base.OnMouseDoubleClick(e);
		}

		/// <summary>
		/// Because the class lists IDisposable itself, calls through IDisposable reach this method,
		/// while calls through a Connection reference reach the base one. Handlers and values are
		/// released first. Source and Sink are cleared only at the end because every earlier step
		/// dereferences them.
		/// </summary>
		public new void Dispose()
		{
			if (rssConnectionValues != null)
			{
				rssConnectionValues.DirectMoveChanged -= RssConnectionValues_DirectMoveChanged;
			}
			if (Source.PortConnector != null)
			{
				Source.PortConnector.ValueChanged -= Source_PortConnector_ValueChanged;
			}
			if (Sink.PortConnector != null)
			{
				Sink.PortConnector.ValueChanged -= Sink_PortConnector_ValueChanged;
				Sink.PortConnector.ValueTypeChanged -= Sink_PortConnector_ValueTypeChanged;
			}
			if (RssConnectionValues != null)
			{
				RssConnectionValues.Dispose();
				RssConnectionValues = null;
			}
			// A sink with no remaining incoming connections is reset to NullReasons.None. Its
			// value is also pushed, with the current ticks, unless it is a parameter or its port
			// is gone or disposed.
			if (Sink.PortConnector != null && Sink.PortConnector.SinkConnectionsCount == 0)
			{
				Sink.PortConnector.ConnValue = (DoubleN)NullReasons.None;
				if (!Sink.PortConnector.IsParameter && Sink.PortConnector.Port != null && !Sink.PortConnector.Port.IsDisposed)
				{
					Sink.PortConnector.ChangeValue((DoubleN)NullReasons.None, DateTime.Now.Ticks);
				}
			}
			base.Dispose();
			Source = null;
			Sink = null;
		}

		/// <summary>
		/// Moves the handlers from the replaced connectors, which must both be non-null, onto the
		/// current ones. It then refreshes the brush and rebuilds the property panel to show the
		/// new ports.
		/// </summary>
		internal void ReattachPortConnectors(PortConnector oldSource, PortConnector oldSink)
		{
			oldSource.ValueChanged -= Source_PortConnector_ValueChanged;
			oldSink.ValueChanged -= Sink_PortConnector_ValueChanged;
			oldSink.ValueTypeChanged -= Sink_PortConnector_ValueTypeChanged;
			AttachPortConnectorHandlers();
			if (RssConnectionValues != null)
			{
				OnPropertyChanged("StrokeBrush");
			}
			ShowConnectionProperties();
		}

		/// <summary>
		/// Each call adds another subscription, so it must be paired with a detach to avoid
		/// handlers firing twice.
		/// </summary>
		private void AttachPortConnectorHandlers()
		{
			Source.PortConnector.ValueChanged += Source_PortConnector_ValueChanged;
			Sink.PortConnector.ValueChanged += Sink_PortConnector_ValueChanged;
			Sink.PortConnector.ValueTypeChanged += Sink_PortConnector_ValueTypeChanged;
		}

		/// <summary>
		/// Opens a modal 240×140 window holding the limits editor for the source port. ShowDialog
		/// blocks until the window is saved or closed.
		/// </summary>
		private void SourceChangeType_Click(object sender, RoutedEventArgs e)
		{
			Window window = Lorralor.Assemble.ViewModel.Common.Designer.PropertyWindowFactory.CreateWindow(Globals.GetResourceValue("convert"), 240.0, 140.0);
			window.Content = CreateLimitsEditor(Source, window);
			window.ShowDialog();
		}

		/// <summary>
		/// Same as the source version, but edits the sink port's limits.
		/// </summary>
		private void SinkChangeType_Click(object sender, RoutedEventArgs e)
		{
			Window window = Lorralor.Assemble.ViewModel.Common.Designer.PropertyWindowFactory.CreateWindow(Globals.GetResourceValue("convert"), 240.0, 140.0);
			window.Content = CreateLimitsEditor(Sink, window);
			window.ShowDialog();
		}
	}
}
