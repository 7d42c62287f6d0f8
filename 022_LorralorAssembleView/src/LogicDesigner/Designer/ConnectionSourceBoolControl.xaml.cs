/*
 * Edits how one connection maps its boolean source onto its sink through three nested editors,
 * configured in the constructor, for the value used when the source is empty, the value for the on
 * state and the value for the off state. Each check box handler writes its flag into the
 * connection's stored settings, reloads them with LoadValues, and then lets SetDefaultAndUpdate
 * copy the stored flags back into the check boxes and panels, so the UI follows the model. When
 * the view model supplies a change-all list, an edit reaches every listed connection with the same
 * source and sink value types, not just this one. Checking the on or off mapping clears direct
 * move, and checking direct move clears both mappings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.View.LogicDesigner.ViewModel;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    /// <summary>
    /// Interaction logic for ConnectionSourceBoolControl.xaml
    /// </summary>
    public partial class ConnectionSourceBoolControl : UserControl
    {
        private RssConnection _parentConnection;
        /// <summary>
        /// Value types are read once at construction; they decide whether direct move is offered
        /// and which listed connections a change-all edit reaches.
        /// </summary>
        private PortConnectorValueTypes _sourceType;
        private PortConnectorValueTypes _sinkType;

        public ConnectionSourceBoolControl(RssConnection parentConnection)
        {
            InitializeComponent();
            ParentConnection = parentConnection;
            SourceType = parentConnection.Source.PortConnector.ValueType;
            SinkType = parentConnection.Sink.PortConnector.ValueType;

            // The empty editor always converts from BOOL, while the on and off editors convert
            // from the source port's actual type and write to the to-max and to-min properties.
            EmptySink.Configure(SinkType, PortConnectorValueTypes.BOOL, ParentConnection, RssConnectionValues.EmptyValueProperty);
            OnSourceSink.Configure(SinkType, SourceType, ParentConnection, RssConnectionValues.ToMaxValueProperty);
            OffSourceSink.Configure(SinkType, SourceType, ParentConnection, RssConnectionValues.ToMinValueProperty);

            // Direct move is offered only when source and sink share a value type; Hidden still
            // reserves the box's layout space.
            if (SinkType == SourceType)
                DirectMoveCheckBox.Visibility = Visibility.Visible;
            else
                DirectMoveCheckBox.Visibility = Visibility.Hidden;
            // Brings the check boxes and panel enablement in line with the connection's stored
            // settings before the control is first displayed.
            SetDefaultAndUpdate();

        }

        public RssConnection ParentConnection { get {
                return _parentConnection;
            }
            set {
                _parentConnection = value;
            } 
        }
        public PortConnectorValueTypes SourceType { get {
                return _sourceType;
            }
            set {
                _sourceType = value;
            } 
        }
        public PortConnectorValueTypes SinkType {get {
                return _sinkType;
            }
            set {
                _sinkType = value;
            } 
        }

        /// <summary>
        /// Copies the stored flags into the four check boxes, then enables the empty, on and off
        /// panels to match. The on and off flags exist only on PortConnectionMfc, so the casts
        /// throw InvalidCastException if PC holds another type. In WPF, assigning IsChecked raises
        /// Checked or Unchecked when the value actually changes, so handlers tied to these boxes
        /// can run again from here.
        /// </summary>
        private void SetDefaultAndUpdate()
        {
            OffSourceCheckBox.IsChecked = ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOffSourceChecked;
            OnSourceCheckBox.IsChecked = ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOnSourceChecked;
            EmptyCheckBox.IsChecked = ParentConnection.RssConnectionValues.PC.CbEmptyChecked;
            DirectMoveCheckBox.IsChecked = ParentConnection.RssConnectionValues.DirectMove;
            // IsChecked was just assigned from the stored flags, so Value reads them back; direct
            // move has no panel of its own to toggle.
            CbOnSourceControl_Checked(OnSourceCheckBox.IsChecked.Value);
            CbOffSourceControl_Checked(OffSourceCheckBox.IsChecked.Value);
            CbEmptySourceControl_Checked(EmptyCheckBox.IsChecked.Value);
        }

        /// <summary>
        /// Turns on the empty-value mapping. A null change-all list means only the parent
        /// connection is edited; otherwise each listed connection whose sink and source types both
        /// equal this control's gets the flag. For example, if this connection runs BOOL to BOOL, a
        /// listed BOOL-to-BOOL connection changes but a BOOL-to-INT one is skipped. LoadValues
        /// follows each flag change so the connection's values reflect it before the UI is
        /// refreshed.
        /// </summary>
        private void CbEmptySource_Checked(object sender, RoutedEventArgs e)
        {
            var allList =LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList !=null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType==SourceType))
                {
                    item.RssConnectionValues.PC.CbEmptyChecked = true;
                    item.RssConnectionValues.LoadValues();
                }
            }
            else
            {
                ParentConnection.RssConnectionValues.PC.CbEmptyChecked = true;
                ParentConnection.RssConnectionValues.LoadValues();
            }
            
            // The UI is refreshed only after all model changes, then the empty editor reloads its
            // values and its panel is enabled.
            SetDefaultAndUpdate();
            EmptySink.SetCurrentValues();
            CbEmptySourceControl_Checked(true);
        }
        /// <summary>
        /// Same flow as the empty case for the on mapping, but it also clears direct move on each
        /// affected connection, keeping direct move and the on/off mappings exclusive.
        /// </summary>
        private void CbOnSource_Checked(object sender, RoutedEventArgs e)
        {
            var allList = LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList != null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType == SourceType))
                {
                    item.RssConnectionValues.DirectMove = false;
                    ((PortConnectionMfc)item.RssConnectionValues.PC).CbOnSourceChecked = true;
                    item.RssConnectionValues.LoadValues();
                }
            }
            else
            {
                ParentConnection.RssConnectionValues.DirectMove = false;
                ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOnSourceChecked = true;
                ParentConnection.RssConnectionValues.LoadValues();
            }
            
            SetDefaultAndUpdate();
            OnSourceSink.SetCurrentValues();
            CbOnSourceControl_Checked(true);
        }
        /// <summary>
        /// Mirrors the on handler for the off mapping and the to-min editor, also clearing direct
        /// move.
        /// </summary>
        private void CbOffSource_Checked(object sender, RoutedEventArgs e)
        {
            var allList = LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList != null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType == SourceType))
                {
                    item.RssConnectionValues.DirectMove = false;
                    ((PortConnectionMfc)item.RssConnectionValues.PC).CbOffSourceChecked = true;
                    item.RssConnectionValues.LoadValues();
                }
            }
            else
            {
                ParentConnection.RssConnectionValues.DirectMove = false;
                ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOffSourceChecked = true;
                ParentConnection.RssConnectionValues.LoadValues();
            }
            
            SetDefaultAndUpdate();
            OffSourceSink.SetCurrentValues();
            CbOffSourceControl_Checked(true);
        }

        /// <summary>
        /// Clears the empty flag across the same set of connections as checking does, reloads their
        /// values and disables the empty panel.
        /// </summary>
        private void CbEmptySource_Unchecked(object sender, RoutedEventArgs e)
        {
            var allList = LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList != null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType == SourceType))
                {
                    item.RssConnectionValues.PC.CbEmptyChecked = false;
                    item.RssConnectionValues.LoadValues();
                }
            }
            else
            {
                ParentConnection.RssConnectionValues.PC.CbEmptyChecked = false;
                ParentConnection.RssConnectionValues.LoadValues();
            }
            
            SetDefaultAndUpdate();
            EmptySink.SetCurrentValues();
            CbEmptySourceControl_Checked(false);
        }
        /// <summary>
        /// Clears only the on flag; unlike checking, direct move is left unchanged.
        /// </summary>
        private void CbOnSource_Unchecked(object sender, RoutedEventArgs e)
        {
            var allList = LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList != null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType == SourceType))
                {
                    ((PortConnectionMfc)item.RssConnectionValues.PC).CbOnSourceChecked = false;
                    item.RssConnectionValues.LoadValues();
                }
            }
            else
            {
                ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOnSourceChecked = false;
                ParentConnection.RssConnectionValues.LoadValues();
            }
           
            SetDefaultAndUpdate();
            OnSourceSink.SetCurrentValues();
            CbOnSourceControl_Checked(false);
        }
        /// <summary>
        /// Clears only the off flag; direct move is left unchanged.
        /// </summary>
        private void CbOffSource_Unchecked(object sender, RoutedEventArgs e)
        {
            var allList = LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList != null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType == SourceType))
                {
                    ((PortConnectionMfc)item.RssConnectionValues.PC).CbOffSourceChecked = false;
                    item.RssConnectionValues.LoadValues();
                }
            }
            else
            {
                ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOffSourceChecked = false;
                ParentConnection.RssConnectionValues.LoadValues();
            }

            SetDefaultAndUpdate();
            OffSourceSink.SetCurrentValues();
            CbOffSourceControl_Checked(false);
        }

        /// <summary>
        /// Enables direct move and clears both the on and off flags on each affected connection,
        /// then refreshes both editors and disables both panels. The empty mapping is left as it
        /// was.
        /// </summary>
        private void CbDirectMove_Checked(object sender, RoutedEventArgs e)
        {
            var allList = LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList != null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType == SourceType))
                {
                    item.RssConnectionValues.DirectMove = true;
                    ((PortConnectionMfc)item.RssConnectionValues.PC).CbOffSourceChecked = false;
                    ((PortConnectionMfc)item.RssConnectionValues.PC).CbOnSourceChecked = false;
                    item.RssConnectionValues.LoadValues();
                }
            }
            else
            {
                ParentConnection.RssConnectionValues.DirectMove = true;
                ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOffSourceChecked = false;
                ((PortConnectionMfc)ParentConnection.RssConnectionValues.PC).CbOnSourceChecked = false;
                ParentConnection.RssConnectionValues.LoadValues();
            }
           
            SetDefaultAndUpdate();
            OffSourceSink.SetCurrentValues();
            OnSourceSink.SetCurrentValues();
            CbOffSourceControl_Checked(false);
            CbOnSourceControl_Checked(false);
        }

        /// <summary>
        /// Only clears the direct move flag: no LoadValues call, no editor refresh and no panel
        /// change follow, so the on and off mappings stay cleared until they are checked again.
        /// </summary>
        private void CbDirectMove_Unchecked(object sender, RoutedEventArgs e)
        {
            var allList = LogicDesignerViewModel.ChangeAllList<RssConnection>();
            if (allList != null)
            {
                foreach (var item in allList.Where(f => f.Sink.PortConnector.ValueType == SinkType && f.Source.PortConnector.ValueType == SourceType))
                {
                    item.RssConnectionValues.DirectMove = false;
                }
            }
            else
            {
                ParentConnection.RssConnectionValues.DirectMove = false;
            }
        }

        /// <summary>
        /// These three helpers take the desired enabled state rather than event arguments and only
        /// switch the matching panel's IsEnabled.
        /// </summary>
        private void CbEmptySourceControl_Checked(bool e)
        {
            EmptyPanel.IsEnabled = e;
        }

        private void CbOnSourceControl_Checked(bool e)
        {
            OnSourcePanel.IsEnabled = e;
        }

        private void CbOffSourceControl_Checked(bool e)
        {
            OffSourcePanel.IsEnabled = e;
        }
    }
}
