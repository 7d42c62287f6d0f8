/*
 * Holds the property-panel logic of an RssDesignerItem. Editor event handlers copy an entered
 * value to ports in one of two ways: if LogicDesignerViewModel.ChangeAllList returns a list, every
 * listed item whose port passes a mode filter is changed; if it returns null, only this item's
 * port is changed. OnPortPropertyChanged works the other way round. It copies port values back
 * into the editors and raises isChecked or isAutoLayoutPending while it does so, which makes the
 * editor handlers return early. GetPortConnectorControl builds and subscribes one
 * RssDesignerItemControls entry per connector, DisplayProperties places the entries into host
 * panels, and ClearPropertyControls unhooks them and drops them. ShowConnectorWindow sizes and
 * opens a modal settings dialog for one connector.
 */
namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    using Lorralor.Assemble.View;
    using Lorralor.Assemble.View.Common;
    using Lorralor.Assemble.View.Common.Designer;
    using Lorralor.Assemble.View.Common.NumericInput;
    using Lorralor.Assemble.View.LogicDesigner.ViewModel;
    using DevComponents.WpfEditors;
    using Lorralor.Core.Logging;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Assemble.ViewModel.Common.Designer;
    using Lorralor.Assemble.ViewModel.Ports;
    using Lorralor.Core.Designer;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class RssDesignerItem : DesignerItem, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Fires when the connector-count editor changes and writes its value into ConnectorCount.
        /// The editor is the sender, so the handler reads the sender's value rather than a field.
        /// </summary>
        private void OnConnectorCountChanged(object sender, RoutedEventArgs e)
        {
            // OnPortPropertyChanged raises isChecked while it pushes a port's ConnectorCount into
            // this editor. Returning here stops that push from being written back out to every
            // port.
            if (this.isChecked)
            {
                return;
            }
            // A null result means only this item is changed (the else branch). A non-null list
            // makes the change apply to each listed item that passes the filter below.
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                // Only ports with PortMode 6 are touched. This item is changed here only if the
                // list contains it and its port has that mode.
                foreach (RssDesignerItem item in (from t in items
                                                  where t.Port.PortMfc.PortMode == 6
                                                  select t))
                {
                    // The editor's int value is cast to ushort. RefreshUI is called per item so
                    // each item redraws with its new connector count.
                    item.Port.ConnectorCount = (ushort)(sender as IntegerInput).Value.Value;
                    item.RefreshUI();
                }
            }
            else
            {
                // Single-item path. It writes the count and refreshes only this item.
                this.Port.ConnectorCount = (ushort)(sender as IntegerInput).Value.Value;
                this.RefreshUI();
            }
        }

        /// <summary>
        /// Pressing Return re-applies the editor's current value through the same list-or-single
        /// logic as OnConnectorCountChanged. Unlike that handler, it does not check isChecked.
        /// </summary>
        private void OnConnectorCountKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
                if (items != null)
                {
                    foreach (RssDesignerItem item in (from t in items
                                                      where t.Port.PortMfc.PortMode == 6
                                                      select t))
                    {
                        item.Port.ConnectorCount = (ushort)(sender as IntegerInput).Value.Value;
                        item.RefreshUI();
                    }
                }
                else
                {
                    this.Port.ConnectorCount = (ushort)(sender as IntegerInput).Value.Value;
                    this.RefreshUI();
                }
            }
        }

        /// <summary>
        /// Writes the heartbeat editor value into the manufacturer-side port configuration, which
        /// is cast to BasicPortBaseMfc.
        /// </summary>
        private void OnHeartBeatChanged(object sender, RoutedEventArgs e)
        {
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                // The filter keeps items whose connector mode, as read through
                // PropertyControlFactory.GetPortConnectorMode, is 3 or 4.
                foreach (RssDesignerItem item in items.Where(r => (PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3 || PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)4)))
                {
                    ((BasicPortBaseMfc)item.Port.PortMfc).HeartBeat = (ushort)(sender as IntegerInput).Value.Value;
                }
            }
            else
            {
                ((BasicPortBaseMfc)this.Port.PortMfc).HeartBeat = (ushort)(sender as IntegerInput).Value.Value;
            }
        }

        /// <summary>
        /// Copies the editor value into GetValueInterval as a uint. The handler returns while
        /// isAutoLayoutPending is raised, because OnPortPropertyChanged raises that flag when it
        /// writes a port value into the editor.
        /// </summary>
        private void OnGetValueIntervalChanged(object sender, RoutedEventArgs e)
        {
            if (this.isAutoLayoutPending)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                // Only items whose connector mode is 0 receive the interval.
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)0
                                                  select r))
                {
                    item.Port.GetValueInterval = (uint)(sender as IntegerInput).Value.Value;
                }
            }
            else
            {
                this.Port.GetValueInterval = (uint)(sender as IntegerInput).Value.Value;
            }
        }

        /// <summary>
        /// Same pattern as OnGetValueIntervalChanged, but it targets GetValueIntervalHours and only
        /// items with connector mode 4. Each matching port is cast to the MBusPort extension type
        /// to reach that property.
        /// </summary>
        private void OnGetValueIntervalHoursChanged(object sender, RoutedEventArgs e)
        {
            if (this.isAutoLayoutPending)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)4
                                                  select r))
                {
                    ((Lorralor.Assemble.ViewModel.Ports.Extensions.MBusPort)item.Port).GetValueIntervalHours = (uint)(sender as IntegerInput).Value.Value;
                }
            }
            else
            {
                ((Lorralor.Assemble.ViewModel.Ports.Extensions.MBusPort)this.Port).GetValueIntervalHours = (uint)(sender as IntegerInput).Value.Value;
            }
        }

        /// <summary>
        /// Keeps the editors in step with the port. For each property name it recognises, it copies
        /// the port value into the matching editor or check box. Names it does not list are
        /// ignored.
        /// </summary>
        private void OnPortPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If either flag is already raised, this item is in the middle of its own update, and
            // handling the event again would re-enter the same code.
            if (this.isChecked || this.isAutoLayoutPending)
            {
                return;
            }
            // "Requery" rebuilds the whole control set instead of updating one editor.
            if (e.PropertyName == "Requery")
            {
                this.CreatePropertyControls();
            }
            if (e.PropertyName == "GetValueIntervalHours")
            {
                // isAutoLayoutPending stays raised only while firstIntegerInput is assigned. The
                // interval handlers check this flag, so they return without pushing the value back
                // out to other ports.
                this.isAutoLayoutPending = true;
                if (this.firstIntegerInput != null)
                {
                    // Both "GetValueIntervalHours" and "GetValueInterval" write to
                    // firstIntegerInput. Each value is cast from uint to int before it is wrapped
                    // as int?.
                    this.firstIntegerInput.Value = new int?((int)this.Port.GetValueIntervalHours);
                }
                this.isAutoLayoutPending = false;
            }
            if (e.PropertyName == "GetValueInterval")
            {
                this.isAutoLayoutPending = true;
                if (this.firstIntegerInput != null)
                {
                    this.firstIntegerInput.Value = new int?((int)this.Port.GetValueInterval);
                }
                this.isAutoLayoutPending = false;
            }
            // The connector-count and simulate branches guard with isChecked instead. That is the
            // flag the connector-count handler and the simulate handlers check.
            if (e.PropertyName == "ConnectorCount")
            {
                this.isChecked = true;
                if (this.connectorCountInput != null)
                {
                    this.connectorCountInput.Value = new int?((int)this.Port.ConnectorCount);
                }
                this.isChecked = false;
            }
            // Maps the port's ISimulate flags onto check boxes. Simulate goes to
            // showAssignmentCheck, SimulateRaise to showDescriptionCheck, and SimulateFall to
            // showTypeCheck.
            if (e.PropertyName == "Simulate")
            {
                this.isChecked = true;
                ISimulate simulate = (ISimulate)this.Port;
                if (this.showAssignmentCheck != null)
                {
                    this.showAssignmentCheck.IsChecked = new bool?(simulate.Simulate);
                }
                this.isChecked = false;
            }
            if (e.PropertyName == "SimulateRaise")
            {
                this.isChecked = true;
                ISimulate simulate = (ISimulate)this.Port;
                if (this.showDescriptionCheck != null)
                {
                    this.showDescriptionCheck.IsChecked = new bool?(simulate.SimulateRaise);
                }
                this.isChecked = false;
            }
            if (e.PropertyName == "SimulateFall")
            {
                this.isChecked = true;
                ISimulate simulate = (ISimulate)this.Port;
                if (this.showTypeCheck != null)
                {
                    this.showTypeCheck.IsChecked = new bool?(simulate.SimulateFall);
                }
                this.isChecked = false;
            }
            // The simulate numeric values are DoubleN, so ToNullableDouble converts each one for
            // its DoubleInput. The same holds for SimulateRaiseValue, SimulateMax and SimulateMin
            // below.
            if (e.PropertyName == "SimulateFallValue")
            {
                this.isChecked = true;
                ISimulate simulate = (ISimulate)this.Port;
                if (this.rotationInput != null)
                {
                    DoubleInput input = this.rotationInput;
                    DoubleN value = simulate.SimulateFallValue;
                    input.Value = value.ToNullableDouble();
                }
                this.isChecked = false;
            }
            if (e.PropertyName == "SimulateRaiseValue")
            {
                this.isChecked = true;
                ISimulate simulate = (ISimulate)this.Port;
                if (this.opacityInput != null)
                {
                    DoubleInput input = this.opacityInput;
                    DoubleN value = simulate.SimulateRaiseValue;
                    input.Value = value.ToNullableDouble();
                }
                this.isChecked = false;
            }
            if (e.PropertyName == "SimulateMax")
            {
                this.isChecked = true;
                ISimulate simulate = (ISimulate)this.Port;
                if (this.fontSizeInput != null)
                {
                    DoubleInput input = this.fontSizeInput;
                    DoubleN value = simulate.SimulateMax;
                    input.Value = value.ToNullableDouble();
                }
                this.isChecked = false;
            }
            if (e.PropertyName == "SimulateMin")
            {
                this.isChecked = true;
                ISimulate simulate = (ISimulate)this.Port;
                if (this.lineWidthInput != null)
                {
                    DoubleInput input = this.lineWidthInput;
                    DoubleN value = simulate.SimulateMin;
                    input.Value = value.ToNullableDouble();
                }
                this.isChecked = false;
            }
            // In these last three branches, the value moves from this item's editor into the
            // port's IAbsPortConfig. That is the opposite direction to the branches above.
            if (e.PropertyName == "OnVal")
            {
                this.isChecked = true;
                if (this.marginInput != null)
                {
                    ((IAbsPortConfig)this.Port.PortMfc).OnValue = this.marginInput.Value.Value;
                }
                this.isChecked = false;
            }
            if (e.PropertyName == "RunSec")
            {
                this.isChecked = true;
                if (this.cornerRadiusInput != null)
                {
                    ((IAbsPortConfig)this.Port.PortMfc).RuntimeSEC = (uint)this.cornerRadiusInput.Value.Value;
                }
                this.isChecked = false;
            }
            // The editor holds hours and DelaySEC holds seconds. For example, 2 in delayHoursInput
            // gives 2 * 3600 = 7200 seconds.
            if (e.PropertyName == "DelayHour")
            {
                this.isChecked = true;
                if (this.delayHoursInput != null)
                {
                    ((IAbsPortConfig)this.Port.PortMfc).DelaySEC = (uint)(this.delayHoursInput.Value.Value * 3600);
                }
                this.isChecked = false;
            }
        }

        /// <summary>
        /// Applies the marginInput value as OnValue to the ports with connector mode 1, or to this
        /// port alone when the list is null.
        /// </summary>
        private void ApplyOnValueToAll(object sender, RoutedEventArgs e)
        {
            // An empty editor changes nothing, so Value.Value is read only after HasValue is
            // confirmed.
            if (this.marginInput.Value.HasValue)
            {
                List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
                if (items != null)
                {
                    foreach (RssDesignerItem item in (from r in items
                                                      where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)1
                                                      select r))
                    {
                        ((IAbsPortConfig)item.Port.PortMfc).OnValue = this.marginInput.Value.Value;
                        // After each write, "OnVal" is raised on that item's port, so that item's
                        // OnPortPropertyChanged runs. The single-item branch raises nothing.
                        item.Port.RaisePropertyChanged("OnVal");
                    }
                }
                else
                {
                    ((IAbsPortConfig)this.Port.PortMfc).OnValue = this.marginInput.Value.Value;
                }
            }
        }

        /// <summary>
        /// Same pattern as ApplyOnValueToAll for RuntimeSEC. The cornerRadiusInput value is cast to
        /// uint, and "RunSec" is raised for each listed mode-1 port.
        /// </summary>
        private void ApplyRuntimeSecondsToAll(object sender, RoutedEventArgs e)
        {
            if (this.cornerRadiusInput.Value.HasValue)
            {
                List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
                if (items != null)
                {
                    foreach (RssDesignerItem item in (from r in items
                                                      where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)1
                                                      select r))
                    {
                        ((IAbsPortConfig)item.Port.PortMfc).RuntimeSEC = (uint)this.cornerRadiusInput.Value.Value;
                        item.Port.RaisePropertyChanged("RunSec");
                    }
                }
                else
                {
                    ((IAbsPortConfig)this.Port.PortMfc).RuntimeSEC = (uint)this.cornerRadiusInput.Value.Value;
                }
            }
        }

        /// <summary>
        /// Same pattern for DelaySEC. The hours value is multiplied by 3600 before the uint cast,
        /// and "DelayHour" is raised for each listed mode-1 port.
        /// </summary>
        private void ApplyDelayHoursToAll(object sender, RoutedEventArgs e)
        {
            if (this.delayHoursInput.Value.HasValue)
            {
                List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
                if (items != null)
                {
                    foreach (RssDesignerItem item in (from r in items
                                                      where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)1
                                                      select r))
                    {
                        ((IAbsPortConfig)item.Port.PortMfc).DelaySEC = (uint)(this.delayHoursInput.Value.Value * 3600);
                        item.Port.RaisePropertyChanged("DelayHour");
                    }
                }
                else
                {
                    ((IAbsPortConfig)this.Port.PortMfc).DelaySEC = (uint)(this.delayHoursInput.Value.Value * 3600);
                }
            }
        }

        /// <summary>
        /// This handler and the five after it set one ISimulate flag (Simulate, SimulateRaise or
        /// SimulateFall) to a fixed true or false on ports with connector mode 3. They return while
        /// isChecked is raised, so check boxes that OnPortPropertyChanged updates do not echo the
        /// change back.
        /// </summary>
        private void DisableSimulateToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).Simulate = false;
                }
            }
            else
            {
                ((ISimulate)this.Port).Simulate = false;
            }
        }

        private void EnableSimulateToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).Simulate = true;
                }
            }
            else
            {
                ((ISimulate)this.Port).Simulate = true;
            }
        }

        private void DisableSimulateRaiseToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateRaise = false;
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateRaise = false;
            }
        }

        private void EnableSimulateRaiseToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateRaise = true;
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateRaise = true;
            }
        }

        private void DisableSimulateFallToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateFall = false;
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateFall = false;
            }
        }

        private void EnableSimulateFallToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateFall = true;
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateFall = true;
            }
        }

        private void ApplySimulateRaiseValueToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateRaiseValue = this.opacityInput.Value.ToDoubleN();
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateRaiseValue = this.opacityInput.Value.ToDoubleN();
            }
        }

        private void ApplySimulateFallValueToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateFallValue = this.rotationInput.Value.ToDoubleN();
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateFallValue = this.rotationInput.Value.ToDoubleN();
            }
        }

        private void ApplySimulateMaxToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateMax = this.fontSizeInput.Value.ToDoubleN();
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateMax = this.fontSizeInput.Value.ToDoubleN();
            }
        }

        private void ApplySimulateMinToAll(object sender, RoutedEventArgs e)
        {
            if (this.isChecked)
            {
                return;
            }
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in (from r in items
                                                  where PropertyControlFactory.GetPortConnectorMode(r.Port) == (byte)3
                                                  select r))
                {
                    ((ISimulate)item.Port).SimulateMin = this.lineWidthInput.Value.ToDoubleN();
                }
            }
            else
            {
                ((ISimulate)this.Port).SimulateMin = this.lineWidthInput.Value.ToDoubleN();
            }
        }

        /// <summary>
        /// Detaches every entry built by GetPortConnectorControl and then empties PropertyControls.
        /// The next DisplayProperties call therefore rebuilds the controls from scratch.
        /// </summary>
        private void ClearPropertyControls()
        {
            foreach (RssDesignerItemControls control in this.PropertyControls)
            {
                if (control.PortConnector != null)
                {
                    // These are the stored handler instances. Removing the same instance is what
                    // takes them off the connector's ValueChanged and ValueTypeChanged events.
                    control.PortConnector.ValueChanged -= control.ValueChangedEventMethod;
                    control.PortConnector.ValueTypeChanged -= control.ValueTypeChangedEventMethod;
                }
                if (control.Control != null)
                {
                    // A new delegate over the same target and method compares equal to the one
                    // that was added, so this removes the right-click handler.
                    control.Control.MouseRightButtonDown -= new MouseButtonEventHandler(this.OpenSameConnectorDialog);
                    control.Control.Tag = null;
                }
                control.Control = null;
            }
            this.PropertyControls.Clear();
        }

        /// <summary>
        /// Fills the shared host panels with this item's property rows. It clears whatever another
        /// item placed there first.
        /// </summary>
        public void DisplayProperties()
        {
            DesignerGlobals.ClearHostPanels();
            // An empty list means the controls have not been built yet, or ClearPropertyControls
            // has dropped them, so they are created lazily here.
            if (this.PropertyControls.Count == 0)
            {
                this.CreatePropertyControls();
            }
            foreach (RssDesignerItemControls item in this.PropertyControls)
            {
                // Panels are looked up by name and group header, so rows that share a
                // HostPanelName end up in one StackPanel.
                StackPanel stackPanel = (StackPanel)PropertyPanelFactory.GetOrCreatePanel(DesignerGlobals.HostPanel, item.HostPanelName, item.HostPanelGroupHeader);
                if (item.Control != null)
                {
                    // A WPF element can have only one logical parent. A control still attached to
                    // an earlier panel must be detached before it is added again.
                    if (item.Control.Parent != null)
                    {
                        ((StackPanel)item.Control.Parent).Children.Remove(item.Control);
                    }
                    stackPanel.Children.Add(item.Control);
                }
                // A panel left with no rows is removed together with its parent container, so no
                // empty group header stays visible.
                if (stackPanel.Children.Count == 0)
                {
                    DesignerGlobals.HostPanel.Children.Remove((UIElement)stackPanel.Parent);
                }
            }
        }

        /// <summary>
        /// Builds the row for one connector. The row holds the connector's editor, an assign button
        /// when the editor asks for one, and a label whose colour follows Send2Flash. The connector
        /// event handlers are stored in the returned entry.
        /// </summary>
        public RssDesignerItemControls GetPortConnectorControl(PortConnectorEntry connectorEntry, int iIndex)
        {
            RssDesignerItemControls rssDesignerItemControl = new RssDesignerItemControls();
            StackPanel stackPanel = null;
            PropertyControl propertyControl = null;
            // num is passed to CreateConnectorControl, and 120 - num, which is 33, goes to the
            // button factory. Changing num shifts both controls together.
            int num = 87;
            Button control = PropertyControlFactory.GetControl<Button>(string.Format("_Button_{0}", iIndex), Globals.GetResourceValue("Button.Assign"), 120 - num);
            // The lambda captures connectorEntry and control, so each button reports its own
            // connector and itself to assignFlashPage_Click.
            control.Click += (RoutedEventHandler)((e, a) => this.assignFlashPage_Click(connectorEntry, control));
            bool flag;
            // CreateConnectorControl reports through flag whether the assign button belongs in the
            // row. When propertyControl is null, no handlers are hooked and no row is built.
            propertyControl = this.CreateConnectorControl(connectorEntry.Connector, num, false, out flag);
            if (propertyControl != null)
            {
                // Each handler is kept in the entry as well as subscribed, so that
                // ClearPropertyControls can later unsubscribe that exact instance.
                rssDesignerItemControl.ValueChangedEventMethod = (RssEventHandler)((e, a) => this.PortConnector_ValueChanged(connectorEntry, a.Value));
                connectorEntry.Connector.ValueChanged += rssDesignerItemControl.ValueChangedEventMethod;
                rssDesignerItemControl.ValueTypeChangedEventMethod = (RssEventHandler)((s, e) => this.GetConnectorKey(connectorEntry.Connector));
                connectorEntry.Connector.ValueTypeChanged += rssDesignerItemControl.ValueTypeChangedEventMethod;
                rssDesignerItemControl.LimitsChangedEventMethod = (RssEventHandler)((s, e) => this.PortConnector_LimitsChanged(connectorEntry, s));
                connectorEntry.Connector.LimitsChanged += rssDesignerItemControl.LimitsChangedEventMethod;
                if (flag)
                {
                    StackPanel stackPanel1 = PropertyRowFactory.GetRow<StackPanel>(propertyControl, control, 5);
                    // Lvds editors get a -35 left margin on the combined editor-and-button row.
                    if (connectorEntry.Connector.ValueType == PortConnectorValueTypes.Lvds)
                    {
                        stackPanel1.Margin = new Thickness(-35, 0, 0, 0);
                    }
                    stackPanel = PropertyRowFactory.GetRow<StackPanel>(this.GetConnectorKey(connectorEntry.Connector), stackPanel1, PortBase.GetDisplayConnectorName(this.Port, connectorEntry));
                }
                else
                {
                    stackPanel = PropertyRowFactory.GetRow<StackPanel>(this.GetConnectorKey(connectorEntry.Connector), propertyControl, this.Port.GetConnectorLabel(connectorEntry.Connector.ConID));
                }
                // isControlUpdating is true only while UpdateControl applies the HideShow update.
                // Any code that reads the flag sees true only during that call.
                this.isControlUpdating = true;
                PropertyControlFactory.UpdateControl(propertyControl, this.Port, connectorEntry, PropertyControlFactory.UpdateTypes.HideShow);
                this.isControlUpdating = false;
                // The first Label in the row is coloured from Send2Flash through
                // boolToBrushConverter. The Send2FlashChanged subscription then recolours it
                // whenever the value changes.
                Label label = stackPanel.Children.OfType<Label>().FirstOrDefault<Label>();
                if(label != null)
                {
                    Brush brush = (SolidColorBrush)this.boolToBrushConverter.Convert(connectorEntry.Connector.Send2Flash, typeof(bool), null, CultureInfo.CurrentCulture);
                    label.Foreground = brush;
                    connectorEntry.Connector.Send2FlashChanged += delegate (object s, RssEventHandlerArgs e)
                    {
                        Brush brush2 = (SolidColorBrush)this.boolToBrushConverter.Convert(e.Value, typeof(bool), null, CultureInfo.CurrentCulture);
                        label.Foreground = brush2;
                    };
                }
            }
            // The entry is returned even when no editor was built. In that case its Control is
            // null, and DisplayProperties and ClearPropertyControls skip it.
            rssDesignerItemControl.Control = stackPanel;
            rssDesignerItemControl.PortConnector = connectorEntry.Connector;
            return rssDesignerItemControl;
        }

        /// <summary>
        /// Chooses the dialog size from the connector's capabilities, then shows the panel built by
        /// BuildPropertyPanel in a modal window. num1 goes to CreateWindow before num.
        /// </summary>
        internal void ShowConnectorWindow(PortConnectorEntry connectorEntry, bool bExtern)
        {
            int num = 310;
            int num1 = 370;
            // The order of the checks matters. Lvds sets 570 and 900, but a CanScale check
            // afterwards replaces them with 360 and 370. The additions come next: +20 for
            // Send2Flash, +90 for changeable limits, and -30 for Bool. Example: a Bool connector
            // that can change limits but cannot scale or flash gives num = 310 + 90 - 30 = 370,
            // with num1 = 370.
            if (connectorEntry.Connector.ValueType == PortConnectorValueTypes.Lvds)
            {
                num = 570;
                num1 = 900;
            }
            if (connectorEntry.Connector.CanScale)
            {
                num = 360;
                num1 = 370;
            }
            if (connectorEntry.Connector.CanSend2Flash)
            {
                num = num + 20;
            }
            if (connectorEntry.Connector.CanChangeLimits)
            {
                num = num + 90;
            }
            if (connectorEntry.Connector.ValueType == PortConnectorValueTypes.Bool)
            {
                num = num - 30;
            }
            // Failures while building or showing the window are caught and logged, so they do not
            // propagate to the caller.
            try
            {
                Window window = PropertyWindowFactory.CreateWindow(Globals.GetResourceValue("Window.Title.PortConnectorSettings"), (double)num1, (double)num);
                window.Content = this.BuildPropertyPanel(connectorEntry, window, bExtern);
                window.ShowDialog();
            }
            catch (Exception exception)
            {
                Log.Error("PortConnectorSettings Window (RssDesignerItem.cs) generated: " + exception.Message, exception);
            }
        }
    }
}
