/*
 * Shows one port of a logic function block as a WPF item on a designer canvas, with name, value
 * and assignment labels, connectors and property controls. Setting Port subscribes to feature,
 * option-flag and extern-changeable events, whose handlers rebuild the UI, raise a property change
 * or recolor the content. SaveOldConnections records each connected connector in the shared
 * oldConnections list as ConnectionIdentification records, and RestoreConnections later
 * re-attaches them to newly loaded connectors by function block address, guid and connector ID.
 * SetOldConnectionsToLoad and SetAutoConnectPending set pending flags that DesignerItem_Loaded
 * acts on once the template exists. CollectPortAddresses and ApplyPortModuls walk nested function
 * blocks recursively to record and reapply module assignments, keyed by nesting depth.
 */
using DevComponents.WpfEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorralor.Assemble.Common.Enums;
using System.Windows.Markup;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.View.Common.Converter;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.ViewModel.Ports.Extensions;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core;
using Lorralor.Core.Designer.Controls;
using Lorralor.Assemble.Model.Connect;
using System.Xml.Linq;
using Lorralor.Core.Designer;
using Lorralor.Assemble.Model.Envelope;
using Lorralor.Assemble.ViewModel.Envelope;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    /// <summary>
    /// Logic Designer item.
    /// </summary>
    public partial class RssDesignerItem : Lorralor.Core.Designer.DesignerItem, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Port; the setter also subscribes this item to the port's change
        /// events.
        /// </summary>
        private PortBase port;
        private TextBlock nameTextBlock;
        private TextBlock nameLabel;
        private TextBlock assignmentLabel;
        private RssEventHandler portRenamedHandler;
        private List<RssConnector> rssConnectors;
        private List<RssDesignerItemControls> propertyControls;
        /// <summary>
        /// Guards the template part lookup and event subscriptions in DesignerItem_Loaded, so they
        /// run once even though a WPF Loaded event can be raised more than once.
        /// </summary>
        private bool templateApplied;
        /// <summary>
        /// Index passed to LoadOldVisualizationAssignments and ClearVisualizationAssignments while
        /// a pending restore is handled; reset to 0 afterwards.
        /// </summary>
        private int referenceIndex;
        /// <summary>
        /// Set through SetAutoConnectPending; when true, DesignerItem_Loaded connects connectors
        /// whose AutoConnectName matches connectors on other items.
        /// </summary>
        private bool autoConnectPending;
        /// <summary>
        /// Set by SetOldConnectionsToLoad and reset to false in DesignerItem_Loaded after the saved
        /// connections and visualization assignments are restored.
        /// </summary>
        private bool loadOldVisualizationPending;
        private bool isAutoLayoutPending;
        private bool isChecked;
        private bool isExpanded;
        private bool isEditing;

        private IntegerInput firstIntegerInput;
        private IntegerInput positionYInput;
        private IntegerInput connectorCountInput;
        private IntegerInput heightInput;
        private DoubleInput delayHoursInput;
        private IntegerInput cornerRadiusInput;

        private DoubleInput marginInput;
        private DoubleInput opacityInput;
        private DoubleInput rotationInput;
        private DoubleInput fontSizeInput;
        private DoubleInput lineWidthInput;
        private TextBox descriptionBox;
        private CheckBox showNameCheck;
        private CheckBox firstCheckBox;
        private CheckBox showAssignmentCheck;
        private CheckBox showDescriptionCheck;
        private CheckBox showTypeCheck;
        private CheckBox secondCheckBox;
        private CheckBox showRangeCheck;
        private CheckBox fourthCheckBox;
        private TextBox firstTextBox;
        private TextBox secondTextBox;
        private TextBox thirdTextBox;
        private TextBox minBox;
        private TextBox maxBox;
        private TextBox commentBox;
        private ComboBox configComboBox;
        private Button actionButton;
        private ComboBox dataTypeCombo;
        private ComboBox directionCombo;
        private Button colorButton;
        private DevComponents.WPF.Controls.ColorControl colorControl;
        private bool isLoaded;
        private bool isControlUpdating;
        private bool isUpdatingColor;
        private PropertyChangedEventHandler propertyChangedHandler;

        /// <summary>
        /// Overrides the default style key so WPF looks up the theme style keyed by RssDesignerItem
        /// rather than by the base DesignerItem; the PART_ names and labels searched in
        /// DesignerItem_Loaded come from that style's template.
        /// </summary>
        static RssDesignerItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RssDesignerItem), new FrameworkPropertyMetadata(typeof(RssDesignerItem)));
        }

        /// <summary>
        /// Shared connection snapshot: SaveOldConnections clears and refills it,
        /// SetOldConnectionsToLoad replaces it with the caller's list, and DesignerItem_Loaded
        /// clears it after restoring.
        /// </summary>
        List<ConnectionIdentification> oldConnections = new List<ConnectionIdentification>();
        BoolToBrushConverter boolToBrushConverter = new BoolToBrushConverter();

        #region Konstruktoren

        /// <summary>
        /// Initializes a new instance of the <see cref="RssDesignerItem"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public RssDesignerItem(Guid id)
            : base(id)
        {
            this.Unloaded += new RoutedEventHandler(HandleUnloaded);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RssDesignerItem"/> class.
        /// </summary>
        public RssDesignerItem()
            : this(Guid.NewGuid())
        {
        }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public PortBase Port
        {
            get
            {
                return this.port;
            }
            set
            {
                this.port = value;

                // Nothing is subscribed unless both the port and its PortMfc exist, because the
                // extern-changeable event lives on PortMfc; a port without PortMfc is stored but
                // not wired.
                if (this.port != null && this.port.PortMfc != null)
                {
                    this.port.FeaturesChanged += new RssEventHandler(HandleRefresh);
                    this.port.OptionsFlagChanged += new RssEventHandler(HandleOptionsFlagChanged);
                    this.port.PortMfc.IsExternChangeableChanged += new RssEventHandler(HandleExternChangeableChanged);
                }
            }
        }

        /// <summary>
        /// Clears the property controls before RefreshUI, so that the CreatePropertyControls call
        /// at the end of RefreshUI starts from an empty list.
        /// </summary>
        private void HandleRefresh(object e)
        {
            ClearPropertyControls();
            RefreshUI();
        }

        /// <summary>
        /// Raises the change for PortConnectorMin so bindings re-read it, then calls
        /// CheckLinkAndOptions with true.
        /// </summary>
        private void HandleOptionsFlagChanged(object e)
        {
            this.OnPropertyChanged("PortConnectorMin");
            CheckLinkAndOptions(true);
        }


        private void HandleExternChangeableChanged(Object e)
        {
            UpdateExternChangeableState();
        }

        /// <summary>
        /// Returns early while Content is still null, i.e. before the template has produced
        /// content. Otherwise it copies PortMfc.HasExternChangeableConnectors onto
        /// Port.IsExternChangeable and tints the PortControl light blue when true and white when
        /// false. Content must be a PortControl, or the cast throws.
        /// </summary>
        void UpdateExternChangeableState()
        {
            if (this.Content == null)
                return;

            if (this.port.PortMfc.HasExternChangeableConnectors)
            {
                this.Port.IsExternChangeable = true;

                ((PortControl)this.Content).BackgroundColor = new SolidColorBrush(Color.FromRgb(211, 227, 243));

            }
            else
            {
                this.Port.IsExternChangeable = false;

                ((PortControl)this.Content).BackgroundColor = Brushes.White;
            }
        }

        /// <summary>
        /// Gets or sets the port renamed event method.
        /// </summary>
        /// <value>
        /// The port renamed event method.
        /// </value>
        public RssEventHandler PortRenamedEventMethod
        {
            get
            {
                return this.portRenamedHandler;
            }
            set
            {
                this.portRenamedHandler = value;
            }
        }

        /// <summary>
        /// Gets the rss connectors.
        /// </summary>
        /// <value>
        /// The rss connectors.
        /// </value>
        public List<RssConnector> RssConnectors
        {
            // Created on first read, so callers never get null; the list stays empty until
            // connectors are loaded.
            get
            {
                if (this.rssConnectors == null)
                {
                    this.rssConnectors = new List<RssConnector>();
                }

                return this.rssConnectors;
            }
            private set
            {
                this.rssConnectors = value;
            }
        }

        /// <summary>
        /// Gets the RSS controls.
        /// </summary>
        /// <value>
        /// The rss controls.
        /// </value>
        public List<RssDesignerItemControls> PropertyControls
        {
            // Created on first read, so callers never get null.
            get
            {
                if (this.propertyControls == null)
                {
                    this.propertyControls = new List<RssDesignerItemControls>();
                }

                return this.propertyControls;
            }
            private set
            {
                this.propertyControls = value;
            }
        }

        #endregion

        #region Methoden/UI

        void HandleUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// DesignerItem Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void DesignerItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception in the whole Loaded handling is logged under the "error.rss.unload"
            // resource key instead of propagating.
            try
            {

                // templateApplied is set at the end of this block even when Template is null, so
                // the lookup is not retried on a later Loaded event.
                if (!this.templateApplied)
                {
                    if (this.Template != null)
                    {
                        // The visual content is found through the PART_Decorator_Vis content
                        // presenter of this item's template.
                        ContentPresenter contentPresenter = this.Template.FindName("PART_Decorator_Vis", this) as ContentPresenter;

                        if (contentPresenter != null)
                        {
                            //force layout update, so the contentpresenter generate its content
                            if (!this.ParentCanvas.IsMeasureValid)
                            {
                                // Layout runs only when the canvas measure is invalid, which
                                // avoids an extra layout pass when the child already exists.
                                this.ParentCanvas.UpdateLayout();
                            }

                            if (VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                            {
                                // Only the first visual child of the presenter is used, both for
                                // the hit-test change and for building the drag thumb template.
                                UIElement visual = VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement;
                                if (visual != null)
                                {
                                    //for free move, move with dragthumb, and not with the whole item
                                    visual.IsHitTestVisible = false;


                                    DragThumb dragThumb = this.Template.FindName("PART_DragThumb", this) as DragThumb;

                                    if (dragThumb != null)
                                    {
                                        // The drag thumb keeps its current template when
                                        // GetDragThumbTemplate returns null.
                                        ControlTemplate dragThumbtemplate = GetDragThumbTemplate(visual);
                                        if (dragThumbtemplate != null)
                                        {
                                            dragThumb.Template = dragThumbtemplate;
                                        }
                                    }


                                }
                            }
                        }

                        // Group items skip all label lookup, connector loading and port event
                        // wiring below.
                        if (!this.IsGroup)
                        {
                            // The three labels are looked up by name with "as", so a template
                            // without one of these parts leaves the field null.
                            this.nameTextBlock = this.Template.FindName("PortIndex", this) as TextBlock;
                            this.assignmentLabel = this.Template.FindName("ValuePosition", this) as TextBlock;
                            this.nameLabel = this.Template.FindName("NamePosition", this) as TextBlock;


                            // The labels are filled once here; after that the value, custom name,
                            // type and module handlers subscribed below call these same methods
                            // again on each change.
                            ShowName();
                            ShowValue();
                            ShowAssignment();



                            // Connectors are loaded before the restore and auto-connect blocks
                            // further down, which both work on RssConnectors.
                            LoadConnectors();
                            // The function block address of the port becomes the selection order
                            // number, cast to uint.
                            if (this.Port != null && this.Port.PortMfc != null)
                                this.SelectionOrderNumber = (uint)this.Port.PortMfc.FBAddress;

                            // The value, custom name and type change subscriptions are made only
                            // when Port.Current exists.
                            if (this.Port.Current != null)
                            {

                                this.Port.Current.ValueChanged += new RssEventHandler(HandleValueChanged);
                                Port.CustomNameChanged += new RssEventHandler(HandleCustomNameChanged);
                                Port.CurrentTypeChanged += new RssEventHandler(HandleCurrentTypeChanged);
                                // Only a BasicPortBase raises ModulChanged; for any other port
                                // type the assignment label is collapsed.
                                BasicPortBase bpb = Port as BasicPortBase;
                                if (bpb != null)
                                    bpb.ModulChanged += new RssEventHandler(HandleModulChanged);
                                else
                                    assignmentLabel.Visibility = Visibility.Collapsed;

                            }
                            // Called here because Content now exists, so the extern-changeable
                            // tint can be applied for the first time.
                            UpdateExternChangeableState();
                        }

                    }

                    this.templateApplied = true;
                }

                // The pending restore first re-attaches the saved connections with isSource true,
                // then empties the list and resets the flag, so a later Loaded event does not
                // restore again.
                if (this.loadOldVisualizationPending)
                {
                    this.RestoreConnections(this.oldConnections, true);
                    this.oldConnections.Clear();

                    this.loadOldVisualizationPending = false;

                    // This path casts Port to FunctionBlockPort; another port type throws here and
                    // the exception reaches the outer catch.
                    FunctionBlockPort port = (FunctionBlockPort)Port;
                    Port.LoadOldVisualizationAssignments(port, 0, this.referenceIndex);
                    // After loading the old assignments for referenceIndex, the temporary
                    // assignments marked with that same index are cleared before the index goes
                    // back to 0.
                    this.ClearVisualizationAssignments(this.referenceIndex);
                    this.referenceIndex = 0;

                    // Globals.BlockVisualizationRefresh is set to false before the current canvas
                    // refreshes its visualization.
                    Globals.BlockVisualizationRefresh = false;
                    DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.RefreshVisualization(true);

                }

                // Auto-connect gathers this item's inputs and outputs that have a non-empty
                // AutoConnectName, and the same for every other RssDesignerItem on the parent
                // canvas. Each own input is then connected to every other output with an equal
                // name, and each own output to every other input with an equal name. Example: an
                // own input named "A" and two other items each with an output "A" give two Connect
                // calls.
                if (this.autoConnectPending)
                {
                    try
                    {
                        List<RssConnector> myInputRssConnectors = new List<RssConnector>();
                        List<RssConnector> myOutputRssConnectors = new List<RssConnector>();

                        List<RssConnector> otherOutputRssConnectors = new List<RssConnector>();
                        List<RssConnector> otherInputRssConnectors = new List<RssConnector>();


                        foreach (var input in RssConnectors.OfType<RssConnectorInput>())
                        {
                            if (!string.IsNullOrEmpty(input.PortConnector.AutoConnectName))
                            {
                                myInputRssConnectors.Add(input);
                            }
                        }
                        foreach (var input in RssConnectors.OfType<RssConnectorOutput>())
                        {
                            if (!string.IsNullOrEmpty(input.PortConnector.AutoConnectName))
                            {
                                myOutputRssConnectors.Add(input);
                            }
                        }

                        // The other items on the canvas are scanned only when this item has at
                        // least one named connector.
                        if (myInputRssConnectors.Count != 0 || myOutputRssConnectors.Count != 0)
                        {
                            // ToList takes a snapshot of the other items before any Connect call
                            // runs.
                            foreach (var item2 in ParentCanvas.Children.OfType<RssDesignerItem>().Where(r => r != this).ToList())
                            {
                                foreach (var output in item2.RssConnectors.OfType<RssConnectorInput>())
                                {
                                    if (!string.IsNullOrEmpty(output.PortConnector.AutoConnectName))
                                    {
                                        otherInputRssConnectors.Add(output);
                                    }
                                }

                                foreach (var output in item2.RssConnectors.OfType<RssConnectorOutput>())
                                {
                                    if (!string.IsNullOrEmpty(output.PortConnector.AutoConnectName))
                                    {
                                        otherOutputRssConnectors.Add(output);
                                    }
                                }
                            }

                            foreach (var inputConnector in myInputRssConnectors)
                            {

                                foreach (var myConnnection in otherOutputRssConnectors.Where(e => e.PortConnector.AutoConnectName == inputConnector.PortConnector.AutoConnectName))
                                {
                                    // Connect receives the input connector first and the output
                                    // second; the call for own outputs below keeps the same order.
                                    ParentCanvas.Connect(inputConnector, myConnnection);
                                }

                            }

                            foreach (var myoutputConnector in myOutputRssConnectors)
                            {

                                foreach (var myConnnection in otherInputRssConnectors.Where(e => e.PortConnector.AutoConnectName == myoutputConnector.PortConnector.AutoConnectName))
                                {
                                    ParentCanvas.Connect(myConnnection, myoutputConnector);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Auto-connect failures are logged under their own resource key and do not
                        // reach the outer catch.
                        Log.Error(Globals.GetResourceValue("error.mfc.connector.checkconnector"), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Globals.GetResourceValue("error.rss.unload"), ex);
            }
        }
        /// <summary>
        /// Gets or sets the reference index.
        /// </summary>
        /// <value>
        /// The reference index.
        /// </value>
        public int ReferenceIndex
        {
            get
            {
                return this.referenceIndex;
            }
            set
            {
                this.referenceIndex = value;
            }
        }

        /// <summary>
        /// Clears the temporary visualization assignments of the given index.
        /// </summary>
        private void ClearVisualizationAssignments(int index)
        {
            // Visits every visualization item in every visualization block of the current schema's
            // function block. For items marked with the given index, it resets the mark to 0 and
            // removes the assigned objects that carry a non-empty TempFBGuid. With index 0, every
            // item whose mark is already 0 matches as well.
            foreach (VisualizationBlock block in Globals.CurrentSchema.FunctionBlock.VisualizationBlocks)
            {
                foreach (VisualizationItem visItem in block.VisualizationItems)
                {
                    if (visItem.KeepVisualizationAssignmentAtDelete == index)
                    {
                        visItem.KeepVisualizationAssignmentAtDelete = 0;
                        // Matches are collected first and removed in a second loop, because
                        // removing from a collection while a foreach is enumerating it throws.
                        List<ObjectIdentification> toRemove = new List<ObjectIdentification>();
                        foreach (ObjectIdentification oi in visItem.AssignedObjects)
                        {
                            if (!string.IsNullOrEmpty(oi.TempFBGuid))
                            {
                                toRemove.Add(oi);
                            }
                        }
                        foreach (ObjectIdentification oi in toRemove)
                        {
                            visItem.AssignedObjects.Remove(oi);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Deletes the connectors and its connections.
        /// </summary>
        /// <param name="portConnectors">The port connectors.</param>
        public void DeleteConnectors(PortConnector[] portConnectors)
        {
            // Works only while the parent is an RssDesignerCanvas; otherwise the call does
            // nothing. Each connector whose PortConnector is in the given array has all its
            // connections disconnected from that canvas.
            RssDesignerCanvas canvas = this.Parent as RssDesignerCanvas;

            if (canvas != null)
            {
                foreach (RssConnector rssconnector in this.RssConnectors)
                {
                    if (portConnectors.Contains(rssconnector.PortConnector))
                    {
                        foreach (RssConnection connection in rssconnector.Connections)
                        {
                            canvas.Disconnect(connection);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Refresh the ui part.
        /// </summary>
        public void RefreshUI()
        {
            // Order matters: connections are snapshotted before the connectors are rebuilt, and
            // the connector decorator template is reapplied and laid out before the connectors are
            // loaded. The saved snapshot is then redrawn onto the new connectors, and the property
            // controls are created last.
            RssDesignerCanvas myparent = this.Parent as RssDesignerCanvas;

            // With false, the connections stay attached to their connectors; only the snapshot is
            // taken, and connectors that have no Port are disconnected.
            SaveOldConnections(false);

            if (myparent != null)
                myparent.SetConnectorDecoratorTemplate(this);

            this.UpdateLayout();

            LoadConnectors();
            ReDrawConnections(this.oldConnections);

            CreatePropertyControls();
        }

        /// <summary>
        /// Reload the connectors.
        /// </summary>
        public void ReloadConnectors()
        {
            // Unlike RefreshUI, nothing is snapshotted or redrawn: only connections on connectors
            // without a Port are dropped before the connectors and property controls are rebuilt.
            RssDesignerCanvas myparent = this.Parent as RssDesignerCanvas;

            ClearOldConnections();

            if (myparent != null)
                myparent.SetConnectorDecoratorTemplate(this);

            this.UpdateLayout();

            LoadConnectors();

            CreatePropertyControls();
        }

        /// <summary>
        /// Reload connections.
        /// </summary>
        public void ReloadConnections(List<ConnectionIdentification> oldConnections)
        {
            // Uses isSource true, which also refreshes the connection values and disconnects
            // connections whose ends cannot be resolved; ReDrawConnections uses false and only
            // re-attaches ends.
            RestoreConnections(oldConnections, true);
        }

        /// <summary>
        /// Clears the old connections without redraw.
        /// </summary>
        public void ClearOldConnections()
        {
            // Disconnects through the global current canvas, and only for connectors that are
            // connected but whose PortConnector has no Port.
            foreach (RssConnector connector in this.RssConnectors)
            {
                if (connector.PortConnector != null && connector.PortConnector.IsConnected && connector.PortConnector.Port == null)
                {
                    foreach (var connection in connector.Connections)
                    {
                        DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.Disconnect(connection);
                    }
                }
            }
        }

        internal void SetAutoConnectPending(bool autoConnect)
        {
            this.autoConnectPending = autoConnect;
        }

        /// <summary>
        /// Sets the old connections to load.
        /// </summary>
        /// <param name="oldConnections">The old connections.</param>
        public void SetOldConnectionsToLoad(List<ConnectionIdentification> oldConnections)
        {
            // The caller's list object itself is kept, so the Clear in DesignerItem_Loaded also
            // empties that caller's list.
            this.oldConnections = oldConnections;
            this.loadOldVisualizationPending = true;
        }

        /// <summary>
        /// Redraw RssConnections.
        /// This works if any port value or port numer has changes.
        /// </summary>
        public void ReDrawConnections(List<ConnectionIdentification> oldConnections)
        {
            RestoreConnections(oldConnections, false);
        }

        /// <summary>
        /// Sets the connectors.
        /// </summary>
        internal void RestoreConnections(List<ConnectionIdentification> conns, bool isSource)
        {
            {

                // For each saved record and each of its sub-connections, first the source end and
                // then the sink end is re-resolved against this item's connectors. If both ends
                // then have a PortConnector and isSource is true, the connection values are
                // refreshed and the saved conversion values are reloaded, but only when both value
                // types still equal the saved ones. If an end is still unresolved, the connection
                // is disconnected when isSource is true and left as it is otherwise.
                foreach (var connections in conns)
                {
                    foreach (ConnectionMerker connection in connections.Connections)
                    {
                        this.RestoreSourceConnection(connections, connection, isSource);
                        this.RestoreSinkConnection(connections, connection, isSource);

                        if (connection.Connection.Sink != null && connection.Connection.Sink.PortConnector != null && connection.Connection.Source != null && connection.Connection.Source.PortConnector != null)
                        {
                            if (isSource)
                            {
                                connection.Connection.RssConnectionValues.Refresh(this.Port.FunctionBlock, connection.Connection.Source.PortConnector, connection.Connection.Sink.PortConnector);
                                connection.Connection.pk(connection.Connection.Source.PortConnector, connection.Connection.Sink.PortConnector);


                                // Left and Top orientations treat the record's own connector as
                                // the sink end. Example: a record with orientation Left and type
                                // Int, and a sub-record with type Bool, reload their values only
                                // if the sink is Int and the source is Bool.
                                if (connections.Orientation == ConnectorOrientation.Left || connections.Orientation == ConnectorOrientation.Top)
                                {
                                    if (connection.Connection.Sink.PortConnector.ValueType == connections.ValueType &&
                                       connection.Connection.Source.PortConnector.ValueType == connection.ValueType)
                                    {
                                        connection.Connection.RssConnectionValues.LoadValues(connection.ConvertValues);
                                    }
                                }
                                else
                                {
                                    if (connection.Connection.Source.PortConnector.ValueType == connections.ValueType &&
                                        connection.Connection.Sink.PortConnector.ValueType == connection.ValueType)
                                    {
                                        connection.Connection.RssConnectionValues.LoadValues(connection.ConvertValues);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (isSource)
                            {
                                ParentCanvas.Disconnect(connection.Connection);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the sink end has lost its PortConnector. The sink is searched with the
        /// outer record's function block address and guid. isSource true takes ConId and FBTag from
        /// the outer record too, false takes them from the sub-record. A connector also matches
        /// without an equal ConID when its BasicPortBase is extern-changeable, has
        /// extern-changeable connectors and has an equal FBTag.
        /// </summary>
        private void RestoreSinkConnection(ConnectionIdentification connections, ConnectionMerker connection, bool isSource)
        {
            if (connection.Connection.Sink.PortConnector == null)
            {
                if (Port.PortMfc is PluginPortMfc)
                {
                    // For plugin ports, the record's ConId is replaced by the ID that
                    // GetConIdMultiForName returns for the saved connector name; if no ID is
                    // found, the connection is disconnected and the method stops.
                    if (!String.IsNullOrEmpty(connections.ConnectorName))
                    {
                        byte? conid2 = (Port.PortMfc as PluginPortMfc).GetConIdMultiForName(connections.ConnectorName);
                        if (!conid2.HasValue)
                        {
                            ParentCanvas.Disconnect(connection.Connection);
                            return;
                        }
                        else
                            connections.ConId = conid2.Value;
                    }
                }

                RssConnector connector;

                if (isSource)
                    connector = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connections.FBAddress
                        && c.PortConnector.Port.FunctionBlock.Guid == connections.FBGuid && (c.PortConnector.ConID == connections.ConId ||
                        (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connections.FBTag))));
                else
                    connector = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connections.FBAddress
                        && c.PortConnector.Port.FunctionBlock.Guid == connections.FBGuid && (c.PortConnector.ConID == connection.ConId ||
                        (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connection.FBTag))));

                if (connector != null)
                {
                    connection.Connection.Sink = connector;

                    // Once the sink is set, an unresolved source end is searched here as well,
                    // with the sub-record's address and guid; isSource true takes the sub-record's
                    // ConId and FBTag, false takes the outer record's.
                    if (connection.Connection.Source.PortConnector == null)
                    {
                        if (Port.PortMfc is PluginPortMfc)
                        {
                            if (!String.IsNullOrEmpty(connection.ConnectorName))
                            {
                                byte? conid2 = (Port.PortMfc as PluginPortMfc).GetConIdMultiForName(connection.ConnectorName);
                                if (!conid2.HasValue)
                                {
                                    ParentCanvas.Disconnect(connection.Connection);
                                    return;
                                }
                                else
                                    connection.ConId = conid2.Value;
                            }
                        }

                        RssConnector connector2;

                        if (isSource)
                            connector2 = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connection.FBAddress
                                && c.PortConnector.Port.FunctionBlock.Guid == connection.FBGuid && (c.PortConnector.ConID == connection.ConId ||
                                (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connection.FBTag))));
                        else
                            connector2 = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connection.FBAddress
                                && c.PortConnector.Port.FunctionBlock.Guid == connection.FBGuid && (c.PortConnector.ConID == connections.ConId ||
                                (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connections.FBTag))));

                        if (connector2 != null)
                            connection.Connection.Source = connector2;

                    }

                }
            }
        }

        /// <summary>
        /// Mirror of RestoreSinkConnection for a source end that lost its PortConnector. Address
        /// and guid come from the sub-record; isSource true also takes ConId and FBTag from the
        /// sub-record, false takes them from the outer record. After the source is set, an
        /// unresolved sink is searched the same way.
        /// </summary>
        private void RestoreSourceConnection(ConnectionIdentification connections, ConnectionMerker connection, bool isSource)
        {

            if (connection.Connection.Source.PortConnector == null)
            {
                if (Port.PortMfc is PluginPortMfc)
                {
                    // The plugin name lookup writes the returned ID into the outer record's ConId;
                    // if no ID is found, the connection is disconnected and the method returns.
                    if (!String.IsNullOrEmpty(connections.ConnectorName))
                    {
                        byte? conid2 = (Port.PortMfc as PluginPortMfc).GetConIdMultiForName(connections.ConnectorName);
                        if (!conid2.HasValue)
                        {
                            ParentCanvas.Disconnect(connection.Connection);
                            return;
                        }
                        else
                            connections.ConId = conid2.Value;
                    }
                }

                RssConnector connector;

                if (isSource)
                    connector = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connection.FBAddress
                        && c.PortConnector.Port.FunctionBlock.Guid == connection.FBGuid && (c.PortConnector.ConID == connection.ConId ||
                        (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connection.FBTag))));
                else
                    connector = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connection.FBAddress
                        && c.PortConnector.Port.FunctionBlock.Guid == connection.FBGuid && (c.PortConnector.ConID == connections.ConId ||
                        (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                        ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connections.FBTag))));

                if (connector != null)
                {
                    connection.Connection.Source = connector;

                    if (connection.Connection.Sink.PortConnector == null)
                    {
                        if (Port.PortMfc is PluginPortMfc)
                        {
                            if (!String.IsNullOrEmpty(connection.ConnectorName))
                            {
                                byte? conid2 = (Port.PortMfc as PluginPortMfc).GetConIdMultiForName(connection.ConnectorName);
                                if (!conid2.HasValue)
                                {
                                    ParentCanvas.Disconnect(connection.Connection);
                                    return;
                                }
                                else
                                    connection.ConId = conid2.Value;
                            }
                        }

                        RssConnector connector2;

                        if (isSource)
                            connector2 = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connection.FBAddress
                                && c.PortConnector.Port.FunctionBlock.Guid == connection.FBGuid && (c.PortConnector.ConID == connection.ConId ||
                                (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connection.FBTag))));
                        else
                            connector2 = this.RssConnectors.FirstOrDefault(c => c.PortConnector.Port != null && c.PortConnector.Port.FBAddress == connection.FBAddress
                                && c.PortConnector.Port.FunctionBlock.Guid == connection.FBGuid && (c.PortConnector.ConID == connections.ConId ||
                                (c.PortConnector.Port is BasicPortBase && ((BasicPortBase)c.PortConnector.Port).IsExternChangeable &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.HasExternChangeableConnectors &&
                                ((BasicPortBase)c.PortConnector.Port).PortMfc.FBTag.Equals(connections.FBTag))));

                        if (connector2 != null)
                            connection.Connection.Sink = connector2;
                    }

                }
            }
        }

        /// <summary>
        /// Saves the old connections.
        /// </summary>
        /// <returns></returns>
        public List<ConnectionIdentification> SaveOldConnections(bool saveConnections)
        {
            oldConnections.Clear();

            for (int i = 0; i < this.RssConnectors.Count; i++)
            {
                var conn = this.RssConnectors[i];

                if (conn.PortConnector.IsConnected)
                {
                    // A connected connector without a Port has its connections disconnected
                    // through the global canvas and gets no record.
                    if (conn.PortConnector.Port == null)
                    {
                        foreach (var option in conn.Connections)
                        {
                            DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.Disconnect(option);
                        }
                        continue;
                    }

                    ConnectionIdentification cor = new ConnectionIdentification();
                    cor.ConId = conn.PortConnector.ConID;

                    for (int j = 0; j < conn.Connections.Count; j++)
                    {
                        var option = conn.Connections[j];

                        ConnectionMerker subCon = new ConnectionMerker();

                        subCon.Connection = option;

                        option.RssConnectionValues.SaveValues(subCon.ConvertValues);

                        // For inputs and parameters the far end is the connection's source; for
                        // any other connector it is the sink. A sub-connection whose far end has
                        // no PortConnector is not added.
                        if (conn is RssConnectorInput || conn is RssConnectorParameter)
                        {
                            if (option.Source != null && option.Source.PortConnector != null)
                            {
                                subCon.ConId = option.Source.PortConnector.ConID;
                                subCon.FBAddress = option.Source.PortConnector.Port.FBAddress;
                                subCon.FBGuid = option.Source.PortConnector.Port.FunctionBlock.Guid;
                                subCon.Orientation = option.Source.Orientation;
                                subCon.ValueType = option.Source.PortConnector.ValueType;

                                cor.Connections.Add(subCon);
                            }
                        }
                        else
                        {
                            if (option.Sink != null && option.Sink.PortConnector != null)
                            {
                                subCon.ConId = option.Sink.PortConnector.ConID;
                                subCon.FBAddress = option.Sink.PortConnector.Port.FBAddress;
                                subCon.FBGuid = option.Sink.PortConnector.Port.FunctionBlock.Guid;
                                subCon.Orientation = option.Sink.Orientation;
                                subCon.ValueType = option.Sink.PortConnector.ValueType;

                                cor.Connections.Add(subCon);
                            }

                        }
                    }

                    cor.FBAddress = conn.PortConnector.Port.FBAddress;
                    cor.FBGuid = conn.PortConnector.Port.FunctionBlock.Guid;
                    cor.Orientation = conn.Orientation;
                    cor.ValueType = conn.PortConnector.ValueType;

                    // The label is stored so that the restore methods can look up a new connector
                    // ID through GetConIdMultiForName.
                    if (conn.PortConnector.Port is PluginPortMfc)
                        cor.ConnectorName = (conn.PortConnector.Port as PluginPortMfc).GetConnectorLabel(conn.PortConnector.ConID);

                    oldConnections.Add(cor);

                    // With saveConnections true, each recorded connection has the end that points
                    // at this connector reset through the silent setter, and then the connector's
                    // own connection list is cleared. Connections that were not recorded are left
                    // as they are.
                    if (saveConnections)
                    {
                        for (int j = 0; j < cor.Connections.Count; j++)
                        {
                            var connection = cor.Connections[j];
                            if (connection.Connection.Source == conn)
                            {
                                connection.Connection.SetConnectorSourceSilently();
                            }
                            if (connection.Connection.Sink == conn)
                            {
                                connection.Connection.SetConnectorSinkSilently();
                            }
                        }

                        conn.ClearConnections();
                    }
                }
            }

            return oldConnections.ToList();
        }




        /// <summary>
        /// Gets the subview PVS.
        /// </summary>
        /// <param name="fb">The fb.</param>
        /// <param name="referenceIndex">Index of the reference.</param>
        /// <returns></returns>
        internal List<PortAddress> CollectPortAddresses(Lorralor.Assemble.ViewModel.Ports.Logic.FunctionBlockPort fb, int referenceIndex)
        {
            // Recursively collects a PortAddress for each BasicPortBase in the sub function block
            // of fb whose module is not a function block module. Each address holds the FB
            // address, the sub block guid, the module ID, the MAddress and the depth. Nested
            // function block ports are visited with depth plus one. Example: ports of fb get 0,
            // ports one level down get 1, and ports below that get 2.
            List<PortAddress> retvalue = new List<PortAddress>();

            PortAddress subview;


            // SubFunctionBlock is cast to FunctionBlockRss here and to FunctionBlockMfc for its
            // guid, so it must be both types.
            FunctionBlockRss mfc = (FunctionBlockRss)fb.PortMfc.SubFunctionBlock;
            foreach (var port in mfc.PortListRss.Values.OfType<BasicPortBase>().ToList())
            {
                if (port.Modul.ModulType != ModulTypes.FunctionBlock)
                {
                    subview = new PortAddress();


                    subview.SetFBAddress(((PortBaseMfc)port.PortMfc).FBAddress);
                    subview.SetFBGuid(((FunctionBlockMfc)mfc).Guid);
                    subview.SetModulGuid(port.Modul.ID);
                    subview.SetMAddress(port.MAddress);
                    subview.SetReferenceIndex(referenceIndex);

                    retvalue.Add(subview);
                }

            }

            foreach (var fbLoop in mfc.PortListRss.Values.OfType<FunctionBlockPort>().ToList())
            {
                retvalue.AddRange(CollectPortAddresses(fbLoop, referenceIndex + 1));
            }

            return retvalue.ToList();
        }

        /// <summary>
        /// Sets the subview PVS.
        /// </summary>
        /// <param name="fb">The fb.</param>
        /// <param name="referenceIndex">Index of the reference.</param>
        /// <param name="subviewPVS">The subview PVS.</param>
        internal void ApplyPortModuls(Lorralor.Assemble.ViewModel.Ports.Logic.FunctionBlockPort fb, int referenceIndex, List<PortAddress> subviewPVS)
        {
            PortAddress subview;


            // Reverse of CollectPortAddresses: for each BasicPortBase, the entry with the same FB
            // address, block guid and depth is looked up in subviewPVS. The port is assigned to
            // that module at the saved MAddress only if the module exists in the current schema
            // and has no port at that address yet; otherwise the port is left unchanged. Nested
            // blocks are handled with depth plus one.
            FunctionBlockRss mfc = (FunctionBlockRss)fb.PortMfc.SubFunctionBlock;
            foreach (var port in mfc.PortListRss.Values.OfType<BasicPortBase>().ToList())
            {
                subview = subviewPVS.FirstOrDefault(e => e.GetFBAddress() == ((PortBaseMfc)port.PortMfc).FBAddress
                    && e.GetFBGuid() == ((FunctionBlockMfc)mfc).Guid
                    && e.GetReferenceIndex() == referenceIndex);
                {
                    if (subview != null && Globals.CurrentSchema.FindModul(subview.GetModulGuid()) != null)
                    {
                        if (Globals.CurrentSchema.FindModul(subview.GetModulGuid()).ModulMfc.FindMAddress((int)subview.GetMAddress()) == null)
                            port.SetModul(Globals.CurrentSchema.FindModul(subview.GetModulGuid()), subview.GetMAddress());
                    }
                }

            }



            foreach (var fbLoop in mfc.PortListRss.Values.OfType<FunctionBlockPort>().ToList())
            {

                ApplyPortModuls(fbLoop, referenceIndex + 1, subviewPVS);
            }
        }


        /// <summary>
        /// Updates the assignment label first. For a CustomProtocolPort whose config combo exists,
        /// the combo is then disabled while the port is assigned and enabled otherwise. Any
        /// exception from this enable step is caught and ignored, so the label update stays in
        /// effect.
        /// </summary>
        void HandleModulChanged(object e)
        {
            ShowAssignment();
            try
            {
                if (Port is CustomProtocolPort && configComboBox != null)
                {
                    if ((Port as BasicPortBase).IsAssigned == true)
                    {
                        configComboBox.IsEnabled = false;
                    }
                    else
                        configComboBox.IsEnabled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Subscribed in DesignerItem_Loaded; a change of the current type refreshes the value
        /// label.
        /// </summary>
        void HandleCurrentTypeChanged(object e)
        {
            ShowValue();
        }

        /// <summary>
        /// Subscribed in DesignerItem_Loaded; a custom name change refreshes the name label.
        /// </summary>
        void HandleCustomNameChanged(object e)
        {
            ShowName();
        }

        /// <summary>
        /// Subscribed on Port.Current in DesignerItem_Loaded; each value change refreshes the value
        /// label.
        /// </summary>
        void HandleValueChanged(object e)
        {
            ShowValue();
        }

        #endregion
    }
}
