/*
 * A WPF connector element on the logic designer canvas, bound to a model PortConnector. Hovering
 * sets an orange selection brush, lazily builds a shared tooltip control, fills it from the model,
 * positions it beside the connector's centre and adds it to the canvas; leaving removes it again.
 * The colour bar is picked from three gradient brushes shared by all instances, according to the
 * connector's model state. Right-click opens the connector window, double-click opens the virtual
 * connection window for grouped connectors, and a left-button drag on a left-oriented connector
 * adds a connection adorner. CalculatePosition must run before the tooltip is added or removed,
 * because it stores the canvas that DisplayToolTip and HideToolTip use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Lorralor.Core.Designer;
using Lorralor.Assemble.Model;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Connect;
using System.Windows.Controls;
using Lorralor.Core.Logging;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    public class RssConnector : Connector
    {
        #region Member

        /// <summary>
        /// Created on the first hover by RefreshToolTipControl2 and then reused, so one tooltip
        /// instance per connector is added to and removed from the canvas.
        /// </summary>
        private ConnectorToolTipControl _toolTip;
        /// <summary>
        /// The three brushes are static and built once on the first UpdateColorIsImportant call, so
        /// every connector shares the same brush objects.
        /// </summary>
        private static LinearGradientBrush _linearGradientBrushIsImportant;
        private static LinearGradientBrush _linearGradientBrushIsImportantAndWarning;
        private static LinearGradientBrush _linearGradientBrushNormal;
        /// <summary>
        /// Only stored and returned by LastChangeConnection in this class, and starts as
        /// Guid.Empty.
        /// </summary>
        private Guid _lastChangeConnection = Guid.Empty;
        /// <summary>
        /// Set by every CalculatePosition call, even to null, and read by DisplayToolTip and
        /// HideToolTip to add or remove the tooltip.
        /// </summary>
        private RssDesignerCanvas _theCanvas;
        #endregion

        #region c'tor

        public RssConnector()
        {
            this.Background = Brushes.White;
            this.Loaded += new RoutedEventHandler(RssConnector_Loaded);
            this.MouseRightButtonDown += new MouseButtonEventHandler(RssConnector_MouseRightButtonDown);
            // Overload resolution binds the MouseButtonEventArgs overload of RssConnector_Loaded
            // here, so a double-click runs the virtual connection handler, not the Loaded colour
            // refresh.
            this.MouseDoubleClick += new MouseButtonEventHandler(RssConnector_Loaded);
        }

        #endregion

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(RssConnector), new UIPropertyMetadata(Brushes.White));
        public static readonly DependencyProperty ColorSelectionProperty = DependencyProperty.Register("ColorSelection", typeof(Brush), typeof(RssConnector), new UIPropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty ColorIsImportantProperty = DependencyProperty.Register("ColorIsImportant", typeof(Brush), typeof(RssConnector), new UIPropertyMetadata(Brushes.Gray));

        #region Properties

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public Brush ColorSelection
        {
            get { return (Brush)GetValue(ColorSelectionProperty); }
            set { SetValue(ColorSelectionProperty, value); }
        }

        public Brush ColorIsImportant
        {
            get { return (Brush)GetValue(ColorIsImportantProperty); }
            set { SetValue(ColorIsImportantProperty, value); }
        }

        public Guid LastChangeConnection
        {
            get { return _lastChangeConnection; }
            set { _lastChangeConnection = value; }
        }

        /// <summary>
        /// Get the RSS-main-control item which contains the connector item.
        /// </summary>
        public RssDesignerItem ParentDesignerItem
        {
            get { return (RssDesignerItem)base.ParentDesignerItem; }
        }

        public static readonly DependencyProperty PortConnectorProperty = DependencyProperty.Register("PortConnector", typeof(PortConnector), typeof(RssConnector), new UIPropertyMetadata(null));

        public PortConnector PortConnector
        {
            get { return (PortConnector)GetValue(PortConnectorProperty); }
            set { SetValue(PortConnectorProperty, value); }
        }

        /// <summary>
        /// The Connections property returns a copy, so this is the way to empty the underlying base
        /// collection.
        /// </summary>
        internal void ClearConnections()
        {
            base.Connections.Clear();
        }

        /// <summary>
        /// Builds a new list on every call and casts each base connection to RssConnection, so
        /// adding to or removing from the result does not change the connector.
        /// </summary>
        public List<RssConnection> Connections
        {
            get
            {
                List<RssConnection> result = new List<RssConnection>();
                foreach (Connection c in base.Connections)
                {
                    result.Add((RssConnection)c);
                }
                return result;
            }
        }

        private void RssConnector_Loaded(object sender, MouseButtonEventArgs e)
        {
            // Every link from the parent item to its port model and the bound PortConnector must
            // be present; otherwise the double-click is ignored.
            if (ParentDesignerItem != null && ParentDesignerItem.Port != null && ParentDesignerItem.Port.PortMfc != null && PortConnector != null)
            {
                // The model list is searched by the connector ID converted to ushort; a null
                // result means the model has no entry for it.
                var portConnectorEntry = ParentDesignerItem.Port.PortMfc.ConnectorList.FindConnectorEntryByConID((ushort) PortConnector.ConID);

                //is this a virtual connection ?
                if (portConnectorEntry != null && portConnectorEntry.Connector != null && !string.IsNullOrEmpty(portConnectorEntry.Connector.VirtualConnectionGroup))
                {
                    // A left-oriented connector opens the window with insideView set to true, and
                    // any other orientation with false.
                    var insideView = Orientation == ConnectorOrientation.Left;
                    this.ParentDesignerItem.OpenVirtualConnectionWindow(insideView, portConnectorEntry.Connector);
                    return;
                }
            }
        }

        private void RssConnector_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((ParentDesignerItem != null) && (ParentDesignerItem.Port != null) && (ParentDesignerItem.Port.PortMfc != null) && (PortConnector != null))
            {
                PortConnectorEntry elt = ParentDesignerItem.Port.PortMfc.ConnectorList.FindConnectorEntryByConID((ushort)PortConnector.ConID);

                if (elt != null)
                {
                    // bGauche is true only for a left-oriented connector and is passed to
                    // ShowConnectorWindow as the side flag.
                    bool bGauche = (Orientation == ConnectorOrientation.Left);
                    ParentDesignerItem.ShowConnectorWindow(elt, bGauche);
                }
            }
        }

        private void RssConnector_Loaded(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the colour update to run later on the dispatcher instead of
            // inside the Loaded event.
            Dispatcher.BeginInvoke(new Action(RefreshToolTipControl3));
        }

        /// <summary>
        /// Does nothing until the tooltip exists and a PortConnector is bound, so it is safe to
        /// call before the first hover.
        /// </summary>
        public void RefreshToolTipControl()
        {
            if (_toolTip != null)
            {
                if (PortConnector != null)
                {
                    //Get the real name from model
                    if (ParentDesignerItem == null)
                    {
                        _toolTip.ConnectorName = "";
                    }
                    else
                    {
                        _toolTip.ConnectorName = PortBase.GetDisplayConnectorName(ParentDesignerItem.Port, PortConnector);
                    }
                    // if multi lines description make then single line
                    if (!string.IsNullOrEmpty(_toolTip.ConnectorName))
                    {
                        // Newlines become spaces so a multi-line name fits on one row, for example
                        // "Speed\nLimit" becomes "Speed Limit".
                        _toolTip.ConnectorName = _toolTip.ConnectorName.Replace('\n', ' ');
                    }
                    _toolTip.ConnectorMax = PortConnector.Max;
                    _toolTip.ConnectorMin = PortConnector.Min;
                    _toolTip.ConnectorDez = (int)PortConnector.DecimalPlaces;

                    // This is the same test that selects the red warning brush in
                    // UpdateColorIsImportant: important for logic, no value yet and zero sink
                    // connections.
                    if (PortConnector != null && PortConnector.IsImportantForLogic && !PortConnector.Value.HasValue && PortConnector.SinkConnectionsCount == 0)
                    {
                        _toolTip.ConnectorText = Globals.GetResourceValue("ToolTipControl_Waiting");
                    }
                    else
                    {
                        _toolTip.ConnectorText = string.Empty;
                    }

                    //Virtual connection group info
                    if (!string.IsNullOrEmpty(PortConnector.VirtualConnectionGroup))
                    {
                        _toolTip.GroupVisibility = Visibility.Visible;
                        _toolTip.ConnectorGroup = PortConnector.VirtualConnectionGroup;
                        // The taller height leaves room for the group row, which is collapsed in
                        // the 82 case.
                        _toolTip.ControlHeight = 96;
                    }
                    else
                    {
                        _toolTip.GroupVisibility = Visibility.Collapsed;
                        _toolTip.ConnectorGroup = string.Empty;
                        _toolTip.ControlHeight = 82;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the canvas and sets Position to the connector's centre in canvas coordinates,
        /// which DisplayToolTip uses to place the tooltip.
        /// </summary>
        public void CalculatePosition()
        {
            try
            {
                RssDesignerCanvas canvas = (RssDesignerCanvas)GetDesignerCanvas(this);
                _theCanvas = canvas;

                if (canvas != null)
                {
                    // The centre point is local, for example Width 12 and Height 8 give (6, 4),
                    // and it is then transformed into the canvas's coordinate space.
                    Position = this.TransformToAncestor(canvas).Transform(new Point(this.Width / 2, this.Height / 2));
                }
            }
            catch (Exception ex)
            {
                // Failures such as the canvas not being an ancestor are logged and leave Position
                // unchanged.
                Log.Error(Globals.GetResourceValue("RssConnector_Log_Position"), ex);
            }
        }

        /// <summary>
        /// Walks this connector's source connection list and returns true only when one entry
        /// matches all six fields, with this connector's block, address and ID as source and
        /// sinkConnector's as sink; an empty list returns false. Both connectors must have a
        /// PortConnector.
        /// </summary>
        public bool HasConnectionTo(RssConnector sinkConnector)
        {

            for (int i = 0; i < PortConnector.SourceConnectionsCount; ++i)
            {
                PortConnectionMfc current = PortConnector.SourceConnectionList.Value(i);

                if ((current.SourceFBGuid == PortConnector.Port.FunctionBlock.Guid) && (current.SourceFBAddress == PortConnector.Port.FBAddress) && (current.SourcePortConID == PortConnector.ConID)
                   && (current.SinkFBGuid == sinkConnector.PortConnector.Port.FunctionBlock.Guid) && (current.SinkFBAddress == sinkConnector.PortConnector.Port.FBAddress) && (current.SinkPortConID == sinkConnector.PortConnector.ConID))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region last change connection

        /// <summary>
        /// Each brush is a vertical gradient whose colour covers the top 76 percent, then switches
        /// almost at once to white at 0.761, giving a coloured bar over a white bottom.
        /// </summary>
        internal void UpdateColorIsImportant()
        {
            //Builder coice gradient color
            if (_linearGradientBrushIsImportantAndWarning == null)
            {
                _linearGradientBrushIsImportantAndWarning = new LinearGradientBrush();
                _linearGradientBrushIsImportantAndWarning.StartPoint = new Point(0.5, 0);
                _linearGradientBrushIsImportantAndWarning.EndPoint = new Point(0.5, 1);
                _linearGradientBrushIsImportantAndWarning.GradientStops.Add(new GradientStop(Colors.Red, 0.76));
                _linearGradientBrushIsImportantAndWarning.GradientStops.Add(new GradientStop(Colors.White, 0.761));
            }
            if (_linearGradientBrushIsImportant == null)
            {
                _linearGradientBrushIsImportant = new LinearGradientBrush();
                _linearGradientBrushIsImportant.StartPoint = new Point(0.5, 0);
                _linearGradientBrushIsImportant.EndPoint = new Point(0.5, 1);
                _linearGradientBrushIsImportant.GradientStops.Add(new GradientStop(Colors.Blue, 0.76));
                _linearGradientBrushIsImportant.GradientStops.Add(new GradientStop(Colors.White, 0.761));
            }
            if (_linearGradientBrushNormal == null)
            {
                _linearGradientBrushNormal = new LinearGradientBrush();
                _linearGradientBrushNormal.StartPoint = new Point(0.5, 0);
                _linearGradientBrushNormal.EndPoint = new Point(0.5, 1);
                _linearGradientBrushNormal.GradientStops.Add(new GradientStop(Colors.Gray, 0.76));
                _linearGradientBrushNormal.GradientStops.Add(new GradientStop(Colors.White, 0.761));
            }
            // The warning case is checked first, so an important, unset, unconnected connector
            // shows red even when SignalUnchangedValues is also true.
            if (PortConnector != null && PortConnector.IsImportantForLogic && !PortConnector.Value.HasValue && PortConnector.SinkConnectionsCount == 0)
            {
                this.ColorIsImportant = _linearGradientBrushIsImportantAndWarning;
            }
            else if (PortConnector != null && PortConnector.SignalUnchangedValues)
            {
                this.ColorIsImportant = _linearGradientBrushIsImportant;
            }
            else
            {
                this.ColorIsImportant = _linearGradientBrushNormal;
            }
        }
        #endregion
        #region mouse enter and mouse move

        /// <summary>
        /// Show tooltip
        /// </summary>
        public void DisplayToolTip()
        {
            // The selection brush is set even when the tooltip cannot be created.
            ColorSelection = Brushes.Orange;
            //Use GUI thread this is laggy
            if (_toolTip == null)
            {
                // Invoke runs the creation synchronously on the dispatcher thread, so _toolTip is
                // set or still null when the next check runs.
                Dispatcher.Invoke(new Action(RefreshToolTipControl2));
            }

            if (_toolTip != null)
            {
                try
                {
                    //Fill the tooltip data
                    RefreshToolTipControl();
                    //Calculate the position
                    CalculatePosition();
                    // The tooltip sits 15 units right of the connector centre and 4.5 units above
                    // it, for example centre (100, 50) gives left 115 and top 45.5.
                    Canvas.SetLeft(_toolTip, Position.X + 15);
                    Canvas.SetTop(_toolTip, Position.Y - 4.5);
                    // The Contains check stops a second add on repeated enter events, since WPF
                    // throws when an element that already has a parent is added again.
                    if (_theCanvas != null && !_theCanvas.Children.Contains(_toolTip))
                    {
                        _theCanvas.Children.Add(_toolTip);
                    }
                    // Recolouring on each hover picks up model changes made since the last
                    // refresh.
                    UpdateColorIsImportant();
                }
                catch (Exception ex)
                {
                    Log.Error("RssConnector_Log_ToolTip" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Hide tooltip
        /// </summary>
        public void HideToolTip()
        {
            // Clearing the selection brush happens even if no tooltip was ever created; the
            // recolour below only runs when one exists.
            ColorSelection = Brushes.Transparent;
            if (_toolTip != null)
            {
                if (_theCanvas != null && _theCanvas.Children.Contains(_toolTip))
                {
                    _theCanvas.Children.Remove(_toolTip);
                }
                UpdateColorIsImportant();
            }

        }

        #endregion

        #region MouseEvents

        /// <summary>
        /// The tooltip is shown before the base handler runs.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            DisplayToolTip();
            base.OnMouseEnter(e);
        }


        protected override void OnMouseLeave(MouseEventArgs e)
        {
            HideToolTip();
            base.OnMouseLeave(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Any move without the left button pressed, or on a connector not oriented Left,
            // clears the drag start, so only left-oriented connectors start a drag.
            if ((e.LeftButton != MouseButtonState.Pressed) || (this.Orientation != ConnectorOrientation.Left))
                dragStartPoint = null;
            if (dragStartPoint.HasValue)
            {
                RssDesignerCanvas canvas = (RssDesignerCanvas)GetDesignerCanvas(this);
                if (canvas != null)
                {

                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(canvas);
                    if (layer != null)
                    {
                        // A new adorner is added on each qualifying move, and marking the event
                        // handled keeps it from bubbling further.
                        RssConnectorAdorner adn = new RssConnectorAdorner(canvas, this);
                        if (adn != null)
                        {
                            layer.Add(adn);
                            e.Handled = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region Thread safe dispatcher calls
        /// <summary>
        /// Updates the connector color on the GUI thread.
        /// </summary>
        void RefreshToolTipControl3()
        {
            try
            {
                UpdateColorIsImportant();
            }
            catch (Exception ex)
            {
                Log.Error("RssConnector_Log_ToolTip" + ex.Message);
            }
        }
        /// <summary>
        /// Single connector tooltip dialog
        /// </summary>
        void RefreshToolTipControl2()
        {
            try
            {
                _toolTip = new ConnectorToolTipControl();
                // The maximum Z-index draws the tooltip above every other canvas child that has a
                // lower index.
                Panel.SetZIndex(_toolTip, int.MaxValue);

                RefreshToolTipControl();
            }
            catch (Exception ex)
            {
                Log.Error("RssConnector_Log_ToolTip" + ex.Message);
            }
        }

        #endregion

    }

    /// <summary>
    /// Adds no members and behaves exactly like RssConnector; only the type differs.
    /// </summary>
    public class RssConnectorInput : RssConnector
    {
    }

    /// <summary>
    /// Adds no members and behaves exactly like RssConnector; only the type differs.
    /// </summary>
    public class RssConnectorOutput : RssConnector
    {
    }

    /// <summary>
    /// Adds no members and behaves exactly like RssConnector; only the type differs.
    /// </summary>
    public class RssConnectorParameter : RssConnector
    {
    }

}
