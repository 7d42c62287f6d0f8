/*
 * Wraps one visualization graphic (the Content) as a movable, lockable item on the designer canvas
 * and keeps it in step with a VisualizationItem model. LoadFromVisualizationItem builds the
 * content from the stored content type and restores geometry, view flags, port assignments,
 * rotation and custom data. SaveToVisualizationItem writes the same state back, and the drag-drop
 * and port-removal paths call it after they change assignments. Context-menu routed commands are
 * bound when the item loads, and most of their handlers act on every RssDesignerItem in the
 * current canvas selection, not only on the item that was clicked. Two static members are shared
 * across all items: ItemCursor, and the pending hover-target list filled by SetHoverItem and
 * consumed by the next mouse-down on any item. Keyboard nudges count their steps in _move between
 * key-down and key-up so that one undo entry is pushed per key release.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using DevComponents.WPF.Controls;
using Microsoft.Win32;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.VisualDesigner.Designer.Thumbs;
using Lorralor.Assemble.View.VisualDesigner.View;
using Lorralor.Assemble.View.VisualDesigner.ViewModel;
using Lorralor.Assemble.View.Visualization.Grafics;
using Lorralor.Assemble.View.Visualization.Grafics.Dynamic;
using Lorralor.Assemble.View.Visualization.Grafics.Static;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.UndoRedo;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Core.Designer;
using Lorralor.Core.Designer.Controls;
using Lorralor.Core.Logging;
using Lorralor.Core.PropertyGrid;
using ContentPresenter = System.Windows.Controls.ContentPresenter;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Visibility = System.Windows.Visibility;
using Lorralor.Assemble.ViewModel.Resources;

#endregion

namespace Lorralor.Assemble.View.VisualDesigner.Designer;

[Serializable]
public partial class RssDesignerItem : DesignerItem, IDisposable, INotifyPropertyChanged
{
    #region Card Props

    #region cursor

    /// <summary>
    /// Static, so a single cursor value serves every item at once; SizeAll is the normal state and
    /// Cross marks a pending hover-item link.
    /// </summary>
    private static Cursor _itemCursor = Cursors.SizeAll;

    /// <summary>
    /// The sender is null because the event is static and no instance raises it.
    /// </summary>
    private static void OnItemCursorChanged(string propertyName)
    {
        ItemCursorChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
    }

    public static event EventHandler<PropertyChangedEventArgs> ItemCursorChanged;

    /// <summary>
    /// SetHoverItem_Executed sets this to Cross, and OnPreviewMouseDown restores SizeAll once the
    /// hover target is clicked. The setter raises the change notification on every assignment, even
    /// when the value does not change.
    /// </summary>
    public static Cursor ItemCursor
    {
        get
        {
            return _itemCursor;
        }
        set
        {
            _itemCursor = value;
            OnItemCursorChanged(LookupTables.dn(1055387323));
        }
    }

    #endregion

    #region Menues

    /// <summary>
    /// These commands are static and shared by all items, while each item adds its own handlers
    /// through CommandBindings in RssDesignerItem_Loaded. A command therefore runs against
    /// whichever item the routed event reaches first.
    /// </summary>
    public static RoutedCommand LockItem = new();
    public static RoutedCommand SetViewVisibility = new();
    public static RoutedCommand RemoveViewVisibility = new();
    public static RoutedCommand RemovePorts = new();
    public static RoutedCommand ShowPort = new();
    public static RoutedCommand ShowHelp = new();
    public static RoutedCommand SetHoverItem = new();
    public static RoutedCommand RemoveHoverItem = new();
    public static RoutedCommand SetChangeableByVisu = new();
    public static RoutedCommand RemoveChangeableByVisu = new();
    public static RoutedCommand SaveAsOwnSymbol = new();
    public static RoutedCommand AssignOptions = new();

    #endregion

    #endregion

    #region Constructor

    /// <summary>
    /// Points the default style key at this type so WPF looks up a style and template for
    /// RssDesignerItem rather than the base DesignerItem. The named template parts used by
    /// DesignerItem_Loaded and UpdateLocked come from that template.
    /// </summary>
    static RssDesignerItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(RssDesignerItem), new FrameworkPropertyMetadata(typeof(RssDesignerItem)));
    }

    /// <summary>
    /// The Loaded subscription made here is removed again in Dispose.
    /// </summary>
    public RssDesignerItem(Guid id) : base(id)
    {
        Loaded += RssDesignerItem_Loaded;
    }

    /// <summary>
    /// A newly created item gets a fresh identity instead of reusing a model ID.
    /// </summary>
    public RssDesignerItem() : this(Guid.NewGuid())
    {
    }

    /// <summary>
    /// VisualizationItem has to be assigned before LoadFromVisualizationItem runs, because loading
    /// reads every value from it. The ID comes from the model, so the designer item and its model
    /// share one identity, and item must not be null.
    /// </summary>
    public RssDesignerItem(VisualizationBlock block, VisualizationItem item)
        : this(item.ID)
    {
        VisualizationItem = item;
        LoadFromVisualizationItem(block);
    }

    /// <summary>
    /// Command bindings are attached here rather than in the constructor, so the commands become
    /// active only once the item is in the tree. Item_CanExecute always allows a command,
    /// IsItemPortAble_CanExecute requires assigned objects, and the two hover checks depend on
    /// HoverItemID.
    /// </summary>
    private void RssDesignerItem_Loaded(object sender, RoutedEventArgs e)
    {
        CommandBindings.Add(new CommandBinding(LockItem, LockItem_Executed, Item_CanExecute));
        CommandBindings.Add(new CommandBinding(SetViewVisibility, SetViewVisibility_Executed, Item_CanExecute));
        CommandBindings.Add(new CommandBinding(RemoveViewVisibility, RemoveViewVisibility_Executed, Item_CanExecute));
        CommandBindings.Add(new CommandBinding(RemovePorts, RemovePorts_Executed, IsItemPortAble_CanExecute));
        CommandBindings.Add(new CommandBinding(ShowPort, ShowPort_Executed, IsItemPortAble_CanExecute));
        CommandBindings.Add(new CommandBinding(ShowHelp, ShowHelp_Executed));
        CommandBindings.Add(new CommandBinding(SetHoverItem, SetHoverItem_Executed, CanSetHoverItem));
        CommandBindings.Add(new CommandBinding(RemoveHoverItem, RemoveHoverItem_Executed, CanExecuteHoverCommand));
        CommandBindings.Add(new CommandBinding(SetChangeableByVisu, SetChangeableByVisu_Executed, IsItemPortAble_CanExecute));
        CommandBindings.Add(new CommandBinding(RemoveChangeableByVisu, RemoveChangeableByVisu_Executed, IsItemPortAble_CanExecute));
        CommandBindings.Add(new CommandBinding(SaveAsOwnSymbol, SaveAsOwnSymbol_Executed));
        CommandBindings.Add(new CommandBinding(SaveAsOwnSymbol, SaveAsOwnSymbol_Executed));
        CommandBindings.Add(new CommandBinding(AssignOptions, AssignOptions_Executed, Item_CanExecute));
        AllowDrop = true;
        // For dynamic content, the detail label starts from the control's current port and its
        // first assigned connector, with 0 when it has none. Later port changes reach the label
        // through DynamicControlPropertyChanged.
        if(Content is DynamicControl x)
        {
            var port = x.GetPort();
            byte id = 0;
            if(x.AssignedConnectors.Count > 0)
            {
                id = x.AssignedConnectors[0];
            }

            UpdateItemLabel(port, id);
            x.PropertyChanged += DynamicControlPropertyChanged;
            // ValueArea content lowers the item's minimum size to 1 in each direction, so it can
            // be resized down to almost nothing.
            if(x is ValueArea)
            {
                MinHeight = 1;
                MinWidth = 1;
            }
        }

        // The detail overlay starts out in the state of the global flag at the time the item
        // loads.
        if(DesignerGlobals.IsDetailsInfoVisible)
        {
            ShowDetailInfo();
        }
        else
        {
            HideDetailInfo();
        }
    }

    /// <summary>
    /// Only the "CurrentPort" change matters here; it repeats the label computation from
    /// RssDesignerItem_Loaded and then raises a notification. The cast assumes Content is still the
    /// DynamicControl, and Dispose unsubscribes this handler before it clears Content.
    /// </summary>
    private void DynamicControlPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName == "CurrentPort")
        {
            var ic = (DynamicControl)Content;
            var port = ic.GetPort();
            byte id = 0;
            if(ic.AssignedConnectors.Count > 0)
            {
                id = ic.AssignedConnectors[0];
            }

            UpdateItemLabel(port, id);
            OnPropertyChanged(LookupTables.dn(1055387375));
        }
    }

    #endregion

    #region public  and protected methods

    /// <summary>
    /// Locked items cannot be selected, and an item without a model is always selectable.
    /// </summary>
    public override bool CanSelect()
    {
        return VisualizationItem == null || !VisualizationItem.IsLocked;
    }

    #region Hover Item Binding

    /// <summary>
    /// Guid.Empty means that no hover item is linked.
    /// </summary>
    private Guid _hoverItemID = Guid.Empty;

    /// <summary>
    /// Each assignment recomputes ItemStateColor, so the border color stays in step with the link.
    /// This setter is reached from LoadFromVisualizationItem, from OnPreviewMouseDown and from
    /// RemoveHoverItem_Executed.
    /// </summary>
    public Guid HoverItemID
    {
        get
        {
            return _hoverItemID;
        }
        set
        {
            _hoverItemID = value;
            OnPropertyChanged("HoverItemID");
            UpdateItemStateColor();
        }
    }

    private Brush _itemStateColor = Brushes.Transparent;

    public Brush ItemStateColor
    {
        get
        {
            return _itemStateColor;
        }
        set
        {
            _itemStateColor = value;
            OnPropertyChanged("ItemStateColor");
        }
    }

    private Brush _optionBrush = new SolidColorBrush(Colors.DodgerBlue);

    private Brush _linkOptionBrush = new SolidColorBrush(Colors.Magenta);

    /// <summary>
    /// Picks one of four colors from two facts: whether a hover item is linked and whether any
    /// option flag is above 0. With no link it gives transparent, or DodgerBlue when options are
    /// set. With a link it gives YellowGreen, or Magenta when options are set. Example: HoverItemID
    /// set, OptionFlag 0 and OptionFlagMandatory 0 gives YellowGreen. VisualizationItem must
    /// already be assigned, because this method dereferences it.
    /// </summary>
    private void UpdateItemStateColor()
    {
        if(HoverItemID == Guid.Empty)
        {
            if(VisualizationItem.OptionFlag > 0 || VisualizationItem.OptionFlagMandatory > 0)
            {
                ItemStateColor = _optionBrush;
            }
            else
            {
                ItemStateColor = Brushes.Transparent;
            }
        }
        else
        {
            if(VisualizationItem.OptionFlag > 0 || VisualizationItem.OptionFlagMandatory > 0)
            {
                ItemStateColor = _linkOptionBrush;
            }
            else
            {
                ItemStateColor = Brushes.YellowGreen;
            }
        }
    }

    /// <summary>
    /// Re-evaluated on every read: the menu entry is visible only while a schema is loaded.
    /// </summary>
    public Visibility HoverItemMenueVisibility
    {
        get
        {
            if(Globals.CurrentSchema != null)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    #endregion REgion

    #region Plain properties

    /// <summary>
    /// The model this item loads from and saves to. It stays null until the model constructor
    /// assigns it or SaveToVisualizationItem creates one.
    /// </summary>
    public VisualizationItem VisualizationItem { get; set; }

    /// <summary>
    /// SetContent derives this from the content object, and SaveToVisualizationItem stores it as a
    /// ushort.
    /// </summary>
    public GraficsContentTypes ContentType { get; set; }

    /// <summary>
    /// LoadFromVisualizationItem sets this to true for WebsiteControl content.
    /// </summary>
    public bool DisableRotate { get; set; }

    /// <summary>
    /// An orange glow that UpdateHighlighting applies to dynamic controls without assigned objects.
    /// A ShadowDepth of 0 centers the glow around the control.
    /// </summary>
    private readonly DropShadowEffect _notAssignedEffect = new() { Color = Colors.Orange, ShadowDepth = 0, BlurRadius = 15 };

    #region Deatils

    /// <summary>
    /// Hidden, unlike Collapsed, keeps the overlay's layout space, so showing or hiding the details
    /// does not move anything.
    /// </summary>
    private Visibility _detailInfoVisibilty = Visibility.Hidden;

    public Visibility DetailInfoVisibilty
    {
        get => _detailInfoVisibilty;
        set
        {
            _detailInfoVisibilty = value;
            OnPropertyChanged("DetailInfoVisibilty");
        }
    }

    private string _detailInfoPortName = string.Empty;

    /// <summary>
    /// The setter raises its notification under a name taken from LookupTables, the same name that
    /// DynamicControlPropertyChanged raises.
    /// </summary>
    public string DetailInfoPortName
    {
        get => _detailInfoPortName;
        set
        {
            _detailInfoPortName = value;
            OnPropertyChanged(LookupTables.dn(1055387375));
        }
    }

    private string _detailInfoModulAssignment = string.Empty;

    /// <summary>
    /// Filled by UpdateItemLabel from the port's module assignment, and cleared when the port has
    /// none.
    /// </summary>
    public string DetailInfoModulAssignment
    {
        get => _detailInfoModulAssignment;
        set
        {
            _detailInfoModulAssignment = value;
            OnPropertyChanged("DetailInfoModulAssignment");
        }
    }

    /// <summary>
    /// Starts red; UpdateItemLabel switches it to green when the port belongs to a real module.
    /// </summary>
    private Brush _detailInfoModulAssignmentColor = Brushes.Red;

    public Brush DetailInfoModulAssignmentColor
    {
        get => _detailInfoModulAssignmentColor;
        set
        {
            _detailInfoModulAssignmentColor = value;
            OnPropertyChanged("DetailInfoModulAssignmentColor");
        }
    }

    /// <summary>
    /// Both helpers only toggle DetailInfoVisibilty, and RssDesignerItem_Loaded picks one of them
    /// from the global detail flag.
    /// </summary>
    internal void ShowDetailInfo()
    {
        DetailInfoVisibilty = Visibility.Visible;
    }

    internal void HideDetailInfo()
    {
        DetailInfoVisibilty = Visibility.Hidden;
    }

    #endregion

    public double RotateInitialAngle
    {
        get;
        set;
    }
    #endregion Plain properties

    #region Load Content

    /// <summary>
    /// The order matters here. The content is set first, then its type is derived from the new
    /// content, and only then are link-button handlers attached. LoadFromVisualizationItem creates
    /// content through this method.
    /// </summary>
    public void SetContent(object content)
    {
        Content = content;
        ContentType = GraficsContentFactory.GetContentType(Content);
        OnContentSetToLinkButton();
    }

    /// <summary>
    /// Does nothing unless the content is a LinkButton. The two handlers added here capture this
    /// item, but their bodies work through the whole current canvas selection.
    /// </summary>
    private void OnContentSetToLinkButton()
    {
        if(Content is not LinkButton lb)
        {
            return;
        }

        // Runs only when the PreviewWindow dialog returns true. The chosen page goes into this
        // item's BlockChangeConfiguration, which is created if missing. Each selected item that
        // has a configuration then gets its assigned objects replaced by one block-change entry
        // built from its own configuration, and selected items without one are skipped.
        lb.BlockChangeClick += (_, _) =>
        {
            var pw = new PreviewWindow();
            if(pw.ShowDialog() == true)
            {
                var page = pw.SelectedPage;
                if(VisualizationItem.BlockChangeConfiguration == null)
                {
                    VisualizationItem.BlockChangeConfiguration = new BlockChangeConfiguration();
                }

                VisualizationItem.BlockChangeConfiguration.BlockName1 = page.Name;
                VisualizationItem.BlockChangeConfiguration.BlockId1 = page.Id;
                foreach(var rssDesignerItem in DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>())
                {
                    var bc = rssDesignerItem.VisualizationItem.BlockChangeConfiguration;
                    if(bc == null)
                    {
                        continue;
                    }

                    rssDesignerItem.VisualizationItem.AssignedObjects.Clear();
                    var sbc = new ObjectIdentification()
                    {
                        BlockChangeBlockName = bc.BlockName1,
                        BlockChangeBlockId = bc.BlockId1,
                        CaptionText = rssDesignerItem.VisualizationItem.LinkButtonCaption,
                        IsBlockChangeLink = true
                    };
                    rssDesignerItem.VisualizationItem.AssignedObjects.Add(sbc);
                    // The new configuration and the single settings entry are handed to the
                    // button, and SetProperties refreshes its appearance.
                    if(rssDesignerItem.Content is LinkButton alb)
                    {
                        alb.BlockChangeConfiguration = bc;
                        alb.Settings = new[] { sbc };
                        alb.SetProperties();
                    }
                }
            }
        };
        // No dialog here: each selected item that already has a HyperLinkConfiguration gets its
        // assigned objects replaced by one hyperlink entry built from it. The button content is
        // refreshed only when it already carries a configuration of its own.
        lb.HyperlinkClick += (_, _) =>
        {
            foreach(var rssDesignerItem in DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>())
            {
                var ol = rssDesignerItem.VisualizationItem.HyperLinkConfiguration;
                if(ol != null)
                {
                    rssDesignerItem.VisualizationItem.AssignedObjects.Clear();
                    var sc = new ObjectIdentification()
                    {
                        Url = ol.Url,
                        UrlName = ol.UrlName,
                        RandomNumber = ol.RandomNumber,
                        CaptionText = rssDesignerItem.VisualizationItem.LinkButtonCaption,
                        IsHyperLink = true
                    };
                    rssDesignerItem.VisualizationItem.AssignedObjects.Add(sc);
                    if(rssDesignerItem.Content is LinkButton { HyperLinkConfiguration: not null } labl)
                    {
                        labl.HyperLinkConfiguration = ol;
                        labl.Settings = new[] { sc };
                        labl.SetProperties();
                    }
                }
            }
        };
    }

    #endregion Load

    #region Save

    /// <summary>
    /// Copies the item's full state into the model, creating the model when it is null.
    /// Globals.CurrentSchema must be set, because its SerializeVersion is read first. ParentID is
    /// written with the "B" format, which wraps the GUID in braces, and LoadFromVisualizationItem
    /// parses it back with new Guid.
    /// </summary>
    public void SaveToVisualizationItem()
    {
        var ver = Globals.CurrentSchema.SerializeVersion;

        if(VisualizationItem == null)
        {
            VisualizationItem = new VisualizationItem();
        }

        VisualizationItem.ID = ID;
        VisualizationItem.HoverItemID = HoverItemID;
        VisualizationItem.RssParentID = ParentID.ToString("B");
        VisualizationItem.IsGroup = IsGroup;
        VisualizationItem.Left = Canvas.GetLeft(this);
        VisualizationItem.Top = Canvas.GetTop(this);
        VisualizationItem.ZIndex = Canvas.GetZIndex(this);
        VisualizationItem.Width = Width;
        VisualizationItem.Height = Height;

        // The content type enum is stored as a ushort, and LoadFromVisualizationItem casts it
        // back.
        VisualizationItem.ContentType = (ushort)ContentType;
        if(Content is VisualizationControl vc)
        {
            VisualizationItem.VisibleMobil = vc.VisibleMobil;
            VisualizationItem.VisiblePC = vc.VisiblePC;
            VisualizationItem.VisibleTouch = vc.VisibleTouch;
            VisualizationItem.VisibleWeb = vc.VisibleWeb;
            VisualizationItem.VisibleExpert = vc.VisibleExpert;
        }

        // The model's assigned objects are first rebuilt from the control's list. When CSID is
        // set, that list is discarded again and replaced by a single control-system reference, so
        // CSID takes priority over individual port assignments.
        if(Content is DynamicControl dynamic)
        {
            VisualizationItem.ZallavoPlaceholderText = dynamic.MobileDisplayName;
            VisualizationItem.MobileCategory = dynamic.MobileCategory;
            VisualizationItem.MobilePosition = dynamic.MobilePosition;
            VisualizationItem.ModusIndex = dynamic.ModusIndex;
            VisualizationItem.ModusIndexierung = dynamic.ModusIndexierung;
            VisualizationItem.AssignedObjects.Clear();
            foreach(var ao in dynamic.AssignedObjects)
            {
                var rssao = new ObjectIdentification();
                SchemaRss.ConvertObjectIdentification(rssao, ao);
                VisualizationItem.AssignedObjects.Add(rssao);
            }

            if(!string.IsNullOrEmpty(dynamic.CSID))
            {
                VisualizationItem.AssignedObjects.Clear();
                var sbc = new ObjectIdentification
                {
                    FBAddress = (ushort)dynamic.PortAddress, FunctionBlockGuid = dynamic.FBID, ControlSystemGuid = dynamic.CSID
                };
                VisualizationItem.AssignedObjects.Add(sbc);
            }

            // Connectors are copied in the control's order, including any duplicates the control
            // holds.
            VisualizationItem.AssignedConnectors.Clear();
            foreach(var conni in dynamic.AssignedConnectors)
            {
                VisualizationItem.AssignedConnectors.Add(conni);
            }

            //Winkel mit skalierung
            RotateTransform rotT = null;
            // Where the angle is read depends on the control type. These six types rotate the
            // whole item, while every other dynamic control rotates a named Grid inside itself,
            // which must exist because the cast result is dereferenced. LoadFromVisualizationItem
            // makes the same split, so the two lists have to change together. When no
            // RotateTransform is found, the stored Rotation stays as it was.
            if(dynamic is ValueArea or SensorValueBoxV3 or Modus or ValueButton or ValuePolygon or ValueDisplay)
            {
                rotT = RenderTransform as RotateTransform;
            }
            else
            {
                rotT = ((Grid)dynamic.FindName(LookupTables.dn(1055387342))).RenderTransform as RotateTransform;
            }

            if(rotT != null)
            {
                VisualizationItem.Rotation = rotT.Angle;
            }
        }
        else
        {
            var rotT = RenderTransform as RotateTransform;
            if(rotT != null)
            {
                VisualizationItem.Rotation = rotT.Angle;
            }
        }

        // The schema's serialize version is set on the content before it serializes its objects.
        // If that fails, only a warning is logged and the model keeps its earlier bytes.
        if(Content is ICustomObjects cust)
        {
            try
            {
                cust.SetSerializeCompatiblity(ver);
                VisualizationItem.CustomObjectsBytes = cust.SerializedObjects();
            }
            catch(Exception)
            {
                Log.Warn(Globals.GetResourceValue("SaveToVisualizationItem_CustomObjectsError"));
            }
        }
    }

    #endregion Save

    #region Load

    /// <summary>
    /// Rebuilds the item from VisualizationItem, which the caller must have assigned. The whole
    /// body runs inside one try, so any exception is logged at debug level and the remaining steps
    /// are skipped, leaving the item only partly loaded.
    /// </summary>
    public void LoadFromVisualizationItem(VisualizationBlock block)
    {
        try
        {
            // fbVer selects the format passed to DeserializeObjects. New blocks use their own
            // LoadVersion and all others use the schema's CurrentVersion, and the result is true
            // only above 14. For example, 14 gives false and 15 gives true.
            var fbVer = true;
            if(block is { IsNew: true })
            {
                fbVer = block.LoadVersion > 14;
            }
            else
            {
                fbVer = Globals.CurrentSchema.CurrentVersion > 14;
            }

            // Negative stored sizes are ignored and the element keeps its current Width or Height,
            // while 0 is still applied.
            if(VisualizationItem.Width >= 0)
            {
                Width = VisualizationItem.Width;
            }

            if(VisualizationItem.Height >= 0)
            {
                Height = VisualizationItem.Height;
            }

            IsGroup = VisualizationItem.IsGroup;

            Canvas.SetLeft(this, VisualizationItem.Left);
            Canvas.SetTop(this, VisualizationItem.Top);
            Canvas.SetZIndex(this, VisualizationItem.ZIndex);
            // Setting HoverItemID runs UpdateItemStateColor, which relies on VisualizationItem
            // already being assigned.
            HoverItemID = VisualizationItem.HoverItemID;
            // An empty parent string keeps the current ParentID. Malformed text makes the Guid
            // constructor throw, and the outer catch then ends the load.
            if(!string.IsNullOrEmpty(VisualizationItem.RssParentID))
            {
                ParentID = new Guid(VisualizationItem.RssParentID);
            }

            // Group items get no content and restore only their rotation, in the else branch
            // below.
            if(!VisualizationItem.IsGroup)
            {
                SetContent(GraficsContentFactory.CreateContent((GraficsContentTypes)VisualizationItem.ContentType));
                if(Content is VisualizationControl vc)
                {
                    vc.VisibleMobil = VisualizationItem.VisibleMobil;
                    vc.VisiblePC = VisualizationItem.VisiblePC;
                    vc.VisibleTouch = VisualizationItem.VisibleTouch;
                    vc.VisibleWeb = VisualizationItem.VisibleWeb;
                    vc.VisibleExpert = VisualizationItem.VisibleExpert;
                }

                if(Content is DynamicControl dynamic)
                {
                    dynamic.MobileDisplayName = VisualizationItem.ZallavoPlaceholderText;
                    dynamic.MobileCategory = VisualizationItem.MobileCategory;
                    dynamic.MobilePosition = VisualizationItem.MobilePosition;
                    dynamic.ModusIndex = VisualizationItem.ModusIndex;
                    dynamic.ModusIndexierung = VisualizationItem.ModusIndexierung;
                    // Only these three types receive connectors before the assigned-object loop,
                    // so UpdateItemLabel inside the loop can already see their first connector.
                    // Other dynamic types receive connectors after the loop. Values already
                    // present are skipped.
                    if(dynamic is ValueDisplay or ImagePresenter or SvgPresenter)
                    {
                        dynamic.AssignedConnectors.Clear();
                        foreach(var rssAssignedConnector in VisualizationItem.AssignedConnectors)
                        {
                            if(!dynamic.AssignedConnectors.Contains(rssAssignedConnector))
                            {
                                dynamic.AssignedConnectors.Add(rssAssignedConnector);
                            }
                        }
                    }

                    // Each stored object is either a control-system reference or a port or
                    // function-block reference. A control-system reference writes CSID, FBID and
                    // PortAddress, and with several such entries the last one wins. A port or
                    // function-block reference is converted, added to the control and wired to the
                    // logic.
                    dynamic.AssignedObjects.Clear();
                    foreach(var rss in VisualizationItem.AssignedObjects)
                    {
                        if(!string.IsNullOrEmpty(rss.ControlSystemGuid))
                        {
                            dynamic.CSID = rss.ControlSystemGuid;
                            dynamic.FBID = rss.FunctionBlockGuid;
                            dynamic.PortAddress = rss.FBAddress;
                        }
                        else
                        {
                            var ao = new Objectidentification();
                            SchemaRss.ConvertObjectIdentification(ao, rss);

                            dynamic.AssignedObjects.Add(ao);
                            // The function block is looked up by GUID. When the port exists, it is
                            // marked as used on the visualization, connected, and used for the
                            // label. When only the block exists, the control is connected to the
                            // whole block.
                            var fb = Globals.CurrentSchema.FunctionBlock.FindFBGuid(ao.FunctionBlockGuid);

                            if(fb != null)
                            {
                                var port = fb.FindPort(ao.FBAddress);
                                if(port != null)
                                {
                                    port.IsUsedOnVisualization = true;
                                    dynamic.ConnectWithLogic(port, false);
                                    byte conni = 0;
                                    if(dynamic.AssignedConnectors.Count > 0)
                                    {
                                        conni = dynamic.AssignedConnectors[0];
                                    }

                                    UpdateItemLabel(port, conni);
                                }
                                else if(fb != null)
                                {
                                    dynamic.ConnectWithLogic(fb);
                                }
                            }
                        }
                    }

                    // Connectors are reset only when the model has some, so an empty model list
                    // leaves the control's current connectors in place.
                    if(VisualizationItem.AssignedConnectors.Count > 0)
                    {
                        dynamic.AssignedConnectors.Clear();
                    }

                    foreach(var connection in VisualizationItem.AssignedConnectors)
                    {
                        if(!dynamic.AssignedConnectors.Contains(connection))
                        {
                            dynamic.AssignedConnectors.Add(connection);
                        }
                    }

                    //Winkel mit skalierung
                    RotateTransform rotT = null;
                    // The same six-type split as in SaveToVisualizationItem. The transform origin
                    // is set to (0.5, 0.5) so the rotation turns around the center. When the
                    // current transform is not a RotateTransform, the `as` cast gives null and a
                    // new RotateTransform replaces it.
                    if(dynamic is ValueArea or SensorValueBoxV3 or Modus or ValueButton or ValuePolygon or ValueDisplay)
                    {
                        rotT = RenderTransform as RotateTransform;
                        RenderTransformOrigin = new Point(0.5, 0.5);
                        if(rotT == null)
                        {
                            RenderTransform = new RotateTransform();
                            rotT = RenderTransform as RotateTransform;
                        }
                    }
                    else
                    {
                        var dc = (Grid)dynamic.FindName(LookupTables.dn(1055387342));
                        dc.RenderTransformOrigin = new Point(0.5, 0.5);
                        rotT = dc.RenderTransform as RotateTransform;
                        if(rotT == null)
                        {
                            dc.RenderTransform = new RotateTransform();
                            rotT = dc.RenderTransform as RotateTransform;
                        }
                    }

                    // ValueArea content is made hit-testable again.
                    if(dynamic is ValueArea valueArea)
                    {
                        valueArea.IsHitTestVisible = true;
                    }

                    // WPF's RotateTransform takes its angle in degrees, and the stored Rotation is
                    // applied unchanged.
                    rotT.Angle = VisualizationItem.Rotation;
                    //Binden erst nach laden der Daten
                    dynamic.BindToPort();
                }
                else
                {
                    // Winkel ohne Skalierung
                    var rotT = RenderTransform as RotateTransform;
                    // Content that is not a DynamicControl is rotated on the item itself, around
                    // its center.
                    RenderTransformOrigin = new Point(0.5, 0.5);
                    if(rotT == null)
                    {
                        RenderTransform = new RotateTransform();
                        rotT = RenderTransform as RotateTransform;
                    }

                    rotT.Angle = VisualizationItem.Rotation;
                }

                // Base64 image data requires the content to be an Image, because of the direct
                // cast. The bitmap is decoded with the model's Height as its size argument. The
                // stream is disposed when this block ends.
                if(!string.IsNullOrEmpty(VisualizationItem.ImageData))
                {
                    var image = (Image)Content;
                    using MemoryStream strm = new(Convert.FromBase64String(VisualizationItem.ImageData));
                    image.Source = LocalAppFolderUtility.CreateBitmapImageFromStream(strm, (int)VisualizationItem.Height);
                }

                // If deserialization fails, only a warning is logged, with the content type number
                // between two LookupTables strings, and the load goes on.
                if(Content is ICustomObjects cust)
                {
                    try
                    {
                        var cloneWoRef = VisualizationItem.CustomObjectsBytes.Clone();
                        cust.DeserializeObjects(fbVer, cloneWoRef);
                    }
                    catch(Exception)
                    {
                        Log.Warn(Globals.GetResourceValue("CustomObjectsWarning")
                                 + LookupTables.dn(1055387575) + VisualizationItem.ContentType.ToString() + LookupTables.dn(1055387582));
                    }
                }

                // Example: with TempPlaceholderText "kitchen", the text "Room $ZALLAVO$" becomes
                // "Room kitchen" and "$ZALLAVO_CAPS$" becomes "KITCHEN". ToUpper uses the current
                // culture's casing rules.
                if(Content is TextControl)
                {
                    var tc = (TextControl)Content;
                    // A null placeholder text leaves both tokens in the text. "$ZALLAVO$" does not
                    // occur inside "$ZALLAVO_CAPS$", so the first replacement cannot damage the
                    // second token.
                    if(tc.Text.Contains("$ZALLAVO$") && VisualizationItem.TempPlaceholderText != null)
                    {
                        tc.Text = tc.Text.Replace("$ZALLAVO$", VisualizationItem.TempPlaceholderText);
                    }

                    if(tc.Text.Contains("$ZALLAVO_CAPS$") && VisualizationItem.TempPlaceholderText != null)
                    {
                        tc.Text = tc.Text.Replace("$ZALLAVO_CAPS$", VisualizationItem.TempPlaceholderText.ToUpper());
                    }
                }

                // The same two placeholder replacements are applied to LinkButton captions.
                if(Content is LinkButton)
                {
                    var lb = (LinkButton)Content;
                    if(lb.Text.Contains("$ZALLAVO$") && VisualizationItem.TempPlaceholderText != null)
                    {
                        lb.Text = lb.Text.Replace("$ZALLAVO$", VisualizationItem.TempPlaceholderText);
                    }

                    if(lb.Text.Contains("$ZALLAVO_CAPS$") && VisualizationItem.TempPlaceholderText != null)
                    {
                        lb.Text = lb.Text.Replace("$ZALLAVO_CAPS$", VisualizationItem.TempPlaceholderText.ToUpper());
                    }
                }

                // Website content is never rotatable.
                if(Content is WebsiteControl)
                {
                    DisableRotate = true;
                }
            }
            else
            {
                // Group items restore only their rotation, again around the center and creating a
                // RotateTransform when none exists.
                var rotT = RenderTransform as RotateTransform;
                RenderTransformOrigin = new Point(0.5, 0.5);
                if(rotT == null)
                {
                    RenderTransform = new RotateTransform();
                    rotT = RenderTransform as RotateTransform;
                }

                rotT.Angle = VisualizationItem.Rotation;
            }
        }
        catch(Exception ex)
        {
            Log.Debug(ex.Message);
        }
    }

    #endregion Load

    #region Events
    /// <summary>
    /// The instance notification event, separate from the static ItemCursorChanged.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Uses the logical Parent and returns null when the item is not hosted directly in an
    /// RssDesignerCanvas. Several command and mouse handlers dereference the result directly.
    /// </summary>
    public RssDesignerCanvas ParentCanvas
    {
        get
        {
            if(Parent is RssDesignerCanvas)
            {
                return (RssDesignerCanvas)Parent;
            }

            return null;
        }
    }

    /// <summary>
    /// Looks up the template's content presenter by name and makes its first child ignore the
    /// mouse, so that clicks reach the item for selection and moving. LinkButton, DirectSwitch and
    /// ValueButton stay clickable. The drag thumb can be given a content-specific template, and
    /// then the lock state and highlighting are applied.
    /// </summary>
    protected override void DesignerItem_Loaded(object sender, RoutedEventArgs e)
    {
        if(Template != null)
        {
            var contentPresenter = Template.FindName(LookupTables.dn(1055387548), this) as ContentPresenter;
            if(contentPresenter != null)
            {
                // The presenter has a child only once the template is applied and the content is
                // realized, so the check avoids asking for a child that does not exist yet.
                if(VisualTreeHelper.GetChildrenCount(contentPresenter) > 0)
                {
                    var c = VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement;
                    if(c != null)
                    {
                        c.IsHitTestVisible = false;
                        if(c is LinkButton)
                        {
                            c.IsHitTestVisible = true;
                        }

                        if(c is DirectSwitch)
                        {
                            c.IsHitTestVisible = true;
                        }

                        if(c is ValueButton)
                        {
                            c.IsHitTestVisible = true;
                        }

                        var thumb = Template.FindName(LookupTables.dn(1055387640), this) as DragThumb;
                        if(thumb != null)
                        {
                            var newTemplate = GetDragThumbTemplate(c);
                            if(newTemplate != null)
                            {
                                thumb.Template = newTemplate;
                            }
                        }
                    }
                }

                if(VisualizationItem != null)
                {
                    UpdateLocked(VisualizationItem.IsLocked);
                }
            }
        }

        UpdateHighlighting();
    }

    #endregion Events

    #region DragAndDrop

    /// <summary>
    /// Each arrow key moves every unlocked selected item by one unit, and auto-repeat repeats that
    /// for every key-down. _move counts the steps, decrementing for Left and Up and incrementing
    /// for Right and Down, so OnKeyUp can push a single undo entry for the whole press. Exceptions
    /// are swallowed.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        try
        {
            base.OnKeyDown(e);
            var lst = DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>();
            if(lst.Count() > 0)
            {
                if(e.Key == Key.Left)
                {
                    foreach(var diao in lst)
                    {
                        if(!diao.VisualizationItem.IsLocked)
                        {
                            Canvas.SetLeft(diao, Canvas.GetLeft(diao) - 1);
                        }
                    }

                    _move--;
                }
                else if(e.Key == Key.Right)
                {
                    foreach(var diao in lst)
                    {
                        if(!diao.VisualizationItem.IsLocked)
                        {
                            Canvas.SetLeft(diao, Canvas.GetLeft(diao) + 1);
                        }
                    }

                    _move++;
                }
                else if(e.Key == Key.Up)
                {
                    foreach(var diao in lst)
                    {
                        if(!diao.VisualizationItem.IsLocked)
                        {
                            Canvas.SetTop(diao, Canvas.GetTop(diao) - 1);
                        }
                    }

                    _move--;
                }
                else if(e.Key == Key.Down)
                {
                    foreach(var diao in lst)
                    {
                        if(!diao.VisualizationItem.IsLocked)
                        {
                            Canvas.SetTop(diao, Canvas.GetTop(diao) + 1);
                        }
                    }

                    _move++;
                }
            }
        }
        catch(Exception)
        {
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        try
        {
            // The offset is captured before the base call, and _move is reset in finally, so any
            // key release clears the count. Example: three Left presses give _move -3 and upDript
            // 3, and the Left delegate adds 3 to each unlocked item's Left.
            var upDript = -_move;
            base.OnKeyUp(e);
            if(e.Key == Key.Left)
            {
                // The selection is copied with ToList when the key is released, so the undo
                // delegate later works on those items even if the selection has changed by then.
                var lst = DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>().ToList();
                UndoRedoManager.Instance().Push(new UndoRedoOperation<List<RssDesignerItem>>(delegate(List<RssDesignerItem> properties)
                    {
                        foreach(var diao in properties)
                        {
                            if(!diao.VisualizationItem.IsLocked)
                            {
                                Canvas.SetLeft(diao, Canvas.GetLeft(diao) + upDript);
                            }
                        }
                    },
                    lst, "Cangelt"));
            }
            else if(e.Key == Key.Right)
            {
                var lst = DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>().ToList();
                UndoRedoManager.Instance().Push(new UndoRedoOperation<List<RssDesignerItem>>(delegate(List<RssDesignerItem> properties)
                    {
                        foreach(var diao in properties)
                        {
                            if(!diao.VisualizationItem.IsLocked)
                            {
                                Canvas.SetLeft(diao, Canvas.GetLeft(diao) - upDript);
                            }
                        }
                    },
                    lst, "Cangelt"));
            }
            else if(e.Key == Key.Up)
            {
                var lst = DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>().ToList();
                UndoRedoManager.Instance().Push(new UndoRedoOperation<List<RssDesignerItem>>(delegate(List<RssDesignerItem> properties)
                    {
                        foreach(var diao in properties)
                        {
                            if(!diao.VisualizationItem.IsLocked)
                            {
                                Canvas.SetTop(diao, Canvas.GetTop(diao) + upDript);
                            }
                        }
                    },
                    lst, "Cangelt"));
            }
            else if(e.Key == Key.Down)
            {
                var lst = DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>().ToList();
                UndoRedoManager.Instance().Push(new UndoRedoOperation<List<RssDesignerItem>>(delegate(List<RssDesignerItem> properties)
                    {
                        foreach(var diao in properties)
                        {
                            if(!diao.VisualizationItem.IsLocked)
                            {
                                Canvas.SetTop(diao, Canvas.GetTop(diao) - upDript);
                            }
                        }
                    },
                    lst, "Cangelt"));
            }
        }
        catch(Exception)
        {
        }
        finally
        {
            _move = 0;
        }
    }

    /// <summary>
    /// A per-instance step count shared by OnKeyDown and OnKeyUp, and also shared across arrow
    /// directions until the next key release.
    /// </summary>
    private double _move;

    /// <summary>
    /// Records whether this item was selected before the base handler runs. Dragging is allowed
    /// only when the item was already selected and still is afterwards, and OnPreviewMouseUp sets
    /// PreventItemDrag back to true.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        try
        {
            var isAlreadySelected = false;

            if(ParentCanvas.SelectionService.CurrentSelection.Contains(this))
            {
                isAlreadySelected = true;
            }

            base.OnPreviewMouseDown(e);

            if(ParentCanvas.SelectionService.CurrentSelection.Contains(this) & isAlreadySelected)
            {
                DesignerGlobals.PreventItemDrag = false;
            }

            // From serialize version 3 on, the dynamic-control property browsing is enabled only
            // for the two icon button types, and LinkButton content refreshes its system settings.
            if((int)Globals.CurrentSchema.SerializeVersion >= 3)
            {
                if(ContentType == GraficsContentTypes.IconButton || ContentType == GraficsContentTypes.ManufactureIconButton)
                {
                    VisualDesignerView.SetDynamicControlBrowsable(true);
                }
                else
                {
                    VisualDesignerView.SetDynamicControlBrowsable(false);
                }

                if(ContentType == GraficsContentTypes.LinkButton)
                {
                    if(Content is LinkButton lb)
                    {
                        lb.ActivateDeactivateSystemSettings();
                    }
                }
            }

            // This is the second step of hover linking. When SetHoverItem_Executed has armed a
            // pending list, the item clicked now becomes the hover item of every pending item, and
            // the list and cursors are reset. Without pending items, the click shows the content
            // in the property grid.
            if(HoverSetItems.Count > 0)
            {
                foreach(var hoverTargetItem in HoverSetItems)
                {
                    hoverTargetItem.HoverItemID = ID;
                }

                HoverSetItems.Clear();
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
                ItemCursor = Cursors.SizeAll;
            }
            else
            {
                DesignerGlobals.PropertyGrid.SelectedObject = Content;
            }
        }
        catch(Exception ex)
        {
            Log.Error(Globals.GetResourceValue("OnPreviewMouseDownError"), ex);
        }
    }

    /// <summary>
    /// Every mouse release blocks dragging again until OnPreviewMouseDown allows it.
    /// </summary>
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
        DesignerGlobals.PreventItemDrag = true;
        base.OnPreviewMouseUp(e);
    }

    protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseDoubleClick(e);
    }

    /// <summary>
    /// Adds the shared StatusInfo element to a named Grid of the panel. The Contains check matters
    /// because WPF throws when an element that already has a parent is added again. Failures are
    /// ignored, and the event is always marked handled.
    /// </summary>
    protected override void OnDragEnter(DragEventArgs e)
    {
        base.OnDragEnter(e);

        try
        {
            var cnv = (Grid)DesignerGlobals.CurrentDesignerPanel.FindName(LookupTables.dn(1055387603));
            if(cnv != null)
            {
                if(!cnv.Children.Contains(VisualDesignerView.StatusInfo))
                {
                    cnv.Children.Add(VisualDesignerView.StatusInfo);
                }
            }
        }
        catch(Exception)
        {
        }

        e.Handled = true;
    }

    /// <summary>
    /// Removes the status element again when the drag leaves, with the same Contains guard.
    /// </summary>
    protected override void OnDragLeave(DragEventArgs e)
    {
        base.OnDragLeave(e);

        try
        {
            var cnv = (Grid)DesignerGlobals.CurrentDesignerPanel.FindName(LookupTables.dn(1055387603));
            if(cnv != null)
            {
                if(cnv.Children.Contains(VisualDesignerView.StatusInfo))
                {
                    cnv.Children.Remove(VisualDesignerView.StatusInfo);
                }
            }
        }
        catch(Exception)
        {
        }

        e.Handled = true;
    }

    /// <summary>
    /// The status element is removed first. A dropped port takes precedence, and a function block
    /// is looked up only when no port is present. With LeftShift held, the drop goes to every
    /// selected item and the results are OR-ed together; otherwise only this item handles it.
    /// </summary>
    protected override void OnDrop(DragEventArgs e)
    {
        try
        {
            var cnv = (Grid)DesignerGlobals.CurrentDesignerPanel.FindName(LookupTables.dn(1055387603));
            if(cnv != null)
            {
                if(cnv.Children.Contains(VisualDesignerView.StatusInfo))
                {
                    cnv.Children.Remove(VisualDesignerView.StatusInfo);
                }
            }
        }
        catch(Exception)
        {
        }

        base.OnDrop(e);
        var port = DragAndDropHelper.GetPort(e);
        FunctionBlockRss fb = null;
        if(port == null)
        {
            fb = DragAndDropHelper.GetFunctionblock(e);
        }

        if(Keyboard.IsKeyDown(Key.LeftShift))
        {
            var lstItems = ParentCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>().ToList();
            var ret = false;
            foreach(var diao in lstItems)
            {
                ret = DragDropHandler(diao, fb, port) | ret;
            }

            if(ret)
            {
                e.Handled = true;
            }

            return;
        }

        if(DragDropHandler(this, fb, port))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Returns true when something was assigned. A port counts only if ProcessDataDrop accepts it,
    /// and then the label uses the first connector and the model is saved. A function block is
    /// always saved and reported as true. Highlighting is refreshed for any dynamic content, and
    /// other content returns false.
    /// </summary>
    private bool DragDropHandler(RssDesignerItem diao, FunctionBlockRss fb, PortBase port)
    {
        var ret = false;

        if(diao.Content is DynamicControl dc)
        {
            if(port != null)
            {
                if(dc.ProcessDataDrop(port, false))
                {
                    byte conni = 0;
                    if(dc.AssignedConnectors.Count > 0)
                    {
                        conni = dc.AssignedConnectors[0];
                    }

                    diao.UpdateItemLabel(port, conni);

                    diao.SaveToVisualizationItem();
                    ret = true;
                }
            }
            else if(fb != null)
            {
                dc.ProcessDataDrop(fb);
                diao.SaveToVisualizationItem();
                ret = true;
            }

            diao.UpdateHighlighting();
        }

        return ret;
    }

    #endregion DragAndDrop

    #region Methods

    /// <summary>
    /// Unsubscribes from the dynamic control before disposing it and clears an Image's source.
    /// Content is then set to null and the Loaded handler removed, so the item no longer holds its
    /// content.
    /// </summary>
    public void Dispose()
    {
        if(Content is DynamicControl dynamic)
        {
            dynamic.PropertyChanged -= DynamicControlPropertyChanged;
        }

        if(Content is Image image)
        {
            image.Source = null;
        }

        if(Content is DynamicControl control)
        {
            control.Dispose();
        }

        if(Content is TextControl textControl)
        {
            textControl.Dispose();
        }

        Content = null;
        Loaded -= RssDesignerItem_Loaded;
    }

    #endregion

    #region ContextMenue Commands

    /// <summary>
    /// Flips the lock on each selected item separately. For example, a selection with one locked
    /// and one unlocked item ends up with their states swapped.
    /// </summary>
    private void LockItem_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            foreach(var diao in DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>())
            {
                diao.VisualizationItem.IsLocked = !diao.VisualizationItem.IsLocked;
                diao.UpdateLocked(diao.VisualizationItem.IsLocked);
            }
        }
        catch(Exception ex)
        {
            Log.Error("LockItem_Executed: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Locking disables hit-testing on the content grid and enables the overlay canvas. The overlay
    /// is shown with an unlock click handler only for items without a parent group. The menu check
    /// is updated and move-thumb dragging is switched off, and unlocking reverses each step. The
    /// thumb part has the same name as the drag thumb in DesignerItem_Loaded but is cast to
    /// MoveThumb here, so when it is not one, the dragging state is left as it is.
    /// </summary>
    private void UpdateLocked(bool locked)
    {
        var mt = Template.FindName(LookupTables.dn(1055387640), this) as MoveThumb;
        var mi = Template.FindName(LookupTables.dn(1055387505), this) as MenuItem;
        var contentGrid = Template.FindName(LookupTables.dn(1055387495), this) as Grid;
        var canvas = Template.FindName(LookupTables.dn(1055387480), this) as Canvas;
        if(contentGrid != null)
        {
            contentGrid.IsHitTestVisible = !locked;
        }

        if(canvas != null)
        {
            // This is equivalent to assigning locked itself.
            canvas.IsHitTestVisible = locked != false;
            if(locked && ParentID == Guid.Empty)
            {
                canvas.Visibility = Visibility.Visible;
                var contentPlaceholder = Template.FindName(LookupTables.dn(1055386802), this);

                if(canvas != null)
                {
                    canvas.MouseLeftButtonDown += Lock_MouseLeftButtonDown;
                }
            }
            else
            {
                canvas.Visibility = Visibility.Hidden;
                var contentPlaceholder = Template.FindName(LookupTables.dn(1055386802), this);

                if(canvas != null)
                {
                    canvas.MouseLeftButtonDown -= Lock_MouseLeftButtonDown;
                }
            }
        }

        if(mt != null)
        {
            if(locked)
            {
                if(mi != null)
                {
                    mi.IsChecked = true;
                }

                mt.DeactivateDragging();
            }
            else

            {
                if(mi != null)
                {
                    mi.IsChecked = false;
                }

                mt.ActivateDragging();
            }
        }
    }

    /// <summary>
    /// After setting the port label, the module text and color are taken from BasicPortBase ports.
    /// Red means the port sits on the schema's NoModule and green means any other module. For other
    /// ports and for null, the module text is cleared but the color stays as it was.
    /// </summary>
    private void UpdateItemLabel(PortBase port, byte conni)
    {
        SetItemLabel(port, conni);

        if(port is BasicPortBase pb)
        {
            if(pb.Modul == Globals.CurrentSchema.NoModule)
            {
                DetailInfoModulAssignmentColor = Brushes.Red;
            }
            else
            {
                DetailInfoModulAssignmentColor = Brushes.Green;
            }

            DetailInfoModulAssignment = pb.DisplayModulAssignment;
        }
        else
        {
            DetailInfoModulAssignment = string.Empty;
        }
    }

    /// <summary>
    /// Connector 0 means no connector, so only the port name is shown. For example, conni 2 appends
    /// GetConnectorLabel(2) between two LookupTables strings, and a null port clears the label.
    /// </summary>
    private void SetItemLabel(PortBase port, byte conni)
    {
        if(port != null)
        {
            DetailInfoPortName = port.DisplayCustomPortNameFB;
            if(conni > 0)
            {
                DetailInfoPortName = DetailInfoPortName + LookupTables.dn(1055387575) + port.GetConnectorLabel(conni) + LookupTables.dn(1055387582);
            }
        }
        else
        {
            DetailInfoPortName = string.Empty;
        }
    }

    /// <summary>
    /// A click on the lock overlay unlocks every selected item, not just the one that was clicked.
    /// </summary>
    private void Lock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            foreach(var diao in DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>())
            {
                diao.VisualizationItem.IsLocked = false;
                diao.UpdateLocked(diao.VisualizationItem.IsLocked);
            }
        }
        catch(Exception ex)
        {
            Log.Error("Lock_MouseLeftButtonDown: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// These commands are always available.
    /// </summary>
    private void Item_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    /// <summary>
    /// Adds the chosen view to each selected VisualizationControl, where Standard means VisiblePC,
    /// Controller means VisibleTouch and Mobil means VisibleMobil. All sets those four flags but
    /// not VisibleExpert. The canvas then reapplies visibility for the view currently shown.
    /// </summary>
    private void SetViewVisibility_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            var dlg = new SelectOptionsDialog(new Dictionary<int, string>
            {
                { (int)ViewTypes.All, Globals.GetResourceValue("SetViewVisibility_AllViews") },
                { (int)ViewTypes.Standard, Globals.GetResourceValue("SetViewVisibility_Standard") },
                { (int)ViewTypes.Web, Globals.GetResourceValue("SetViewVisibility_Web") },
                { (int)ViewTypes.Controller, Globals.GetResourceValue("SetViewVisibility_Controller") },
                { (int)ViewTypes.Mobil, Globals.GetResourceValue("SetViewVisibility_Mobil") }
            });
            if(dlg.ShowDialog() == true)
            {
                var selectedView = (ViewTypes)dlg.SelectedItem.Key;

                foreach(var diao in DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>())
                {
                    if(diao.Content is VisualizationControl visu)
                    {
                        switch(selectedView)
                        {
                            case ViewTypes.All:
                                visu.VisibleWeb = true;
                                visu.VisibleTouch = true;
                                visu.VisiblePC = true;
                                visu.VisibleMobil = true;
                                break;
                            case ViewTypes.Standard:
                                visu.VisiblePC = true;
                                break;
                            case ViewTypes.Web:
                                visu.VisibleWeb = true;
                                break;
                            case ViewTypes.Controller:
                                visu.VisibleTouch = true;
                                break;
                            case ViewTypes.Mobil:
                                visu.VisibleMobil = true;
                                break;
                        }
                    }
                }

                ParentCanvas.SetVisibility(DesignerGlobals.CurrentViewType);
            }
        }
        catch(Exception ex)
        {
            Log.Error(LookupTables.dn(1055387595) + ex.Message, ex);
        }
    }

    /// <summary>
    /// The mirror of SetViewVisibility_Executed: the same dialog, but it clears flags instead of
    /// setting them.
    /// </summary>
    private void RemoveViewVisibility_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            var dlg = new SelectOptionsDialog(new Dictionary<int, string>
            {
                { (int)ViewTypes.All, Globals.GetResourceValue("SetViewVisibility_AllViews") },
                { (int)ViewTypes.Standard, Globals.GetResourceValue("SetViewVisibility_Standard") },
                { (int)ViewTypes.Web, Globals.GetResourceValue("SetViewVisibility_Web") },
                { (int)ViewTypes.Controller, Globals.GetResourceValue("SetViewVisibility_Controller") },
                { (int)ViewTypes.Mobil, Globals.GetResourceValue("SetViewVisibility_Mobil") }
            });
            if(dlg.ShowDialog() == true)
            {
                var selectedView = (ViewTypes)dlg.SelectedItem.Key;

                foreach(var diao in DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>())
                {
                    if(diao.Content is VisualizationControl visu)
                    {
                        switch(selectedView)
                        {
                            case ViewTypes.All:
                                visu.VisibleWeb = false;
                                visu.VisibleTouch = false;
                                visu.VisiblePC = false;
                                visu.VisibleMobil = false;
                                break;
                            case ViewTypes.Standard:
                                visu.VisiblePC = false;
                                break;
                            case ViewTypes.Web:
                                visu.VisibleWeb = false;
                                break;
                            case ViewTypes.Controller:
                                visu.VisibleTouch = false;
                                break;
                            case ViewTypes.Mobil:
                                visu.VisibleMobil = false;
                                break;
                        }
                    }
                }

                ParentCanvas.SetVisibility(DesignerGlobals.CurrentViewType);
            }
        }
        catch(Exception ex)
        {
            Log.Error(LookupTables.dn(1055387595) + ex.Message, ex);
        }
    }

    private void RemovePorts_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            RemovePortAssignments(DesignerGlobals.CurrentDesignerPanel.DesignerCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>());
        }
        catch(Exception ex)
        {
            Log.Error(LookupTables.dn(1055387008), ex);
        }
    }

    /// <summary>
    /// The order matters here. The control's assignments are removed first, and then the model's
    /// objects are copied before SaveToVisualizationItem rebuilds that list from the now-empty
    /// control. Without the copy, ReleasePortUsage would get no ports to release. Finally the label
    /// is cleared.
    /// </summary>
    private static void RemovePortAssignments(IEnumerable<RssDesignerItem> items)
    {
        foreach(var diao in items)
        {
            if(diao.Content is DynamicControl dc)
            {
                dc.RemoveAssignments(true);
                var ao = new ObjectIdentification[diao.VisualizationItem.AssignedObjects.Count];
                diao.VisualizationItem.AssignedObjects.CopyTo(ao);

                diao.SaveToVisualizationItem();
                diao.ReleasePortUsage(ao.ToList());
                diao.UpdateItemLabel(null, 0);
            }
        }
    }

    /// <summary>
    /// Evaluated for this item only, even though the bound handlers act on the whole selection. It
    /// allows a command only for dynamic content with at least one assigned object.
    /// </summary>
    private void IsItemPortAble_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        var dc = Content as DynamicControl;
        if(dc != null)
        {
            if(dc.AssignedObjects.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        else
        {
            e.CanExecute = false;
        }
    }

    /// <summary>
    /// Hands the control's current port to Globals.SelectPortInLD, and does nothing when there is
    /// no port.
    /// </summary>
    private void ShowPort_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var dc = Content as DynamicControl;
        if(dc != null)
        {
            var port = dc.GetPort();
            if(port != null)
            {
                Globals.SelectPortInLD(port);
            }
        }
    }

    /// <summary>
    /// The help page is chosen by the content type's number. The window opens modeless, and
    /// failures are ignored.
    /// </summary>
    private void ShowHelp_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            if(Content is VisualizationControl visu)
            {
                var dlg = new HelpWindow(Globals.GetPortPage((int)GraficsContentFactory.GetContentType(visu)));
                dlg.Show();
            }
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// Nothing happens when serializing the selection returns null. The symbol folder is created
    /// under Config.FilePath, and the XML is written to the chosen file. A companion text file is
    /// written only if it does not exist yet, and then a preview image of the selection's bounding
    /// box is drawn. The symbol list is reloaded even when the extra files fail.
    /// </summary>
    private void SaveAsOwnSymbol_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            var items = ParentCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>();
            var symbol = VisualDesignerViewModel.SerializeSelection(new SerializeMfc(false), items);
            if(symbol != null)
            {
                var folder = Path.Combine(Config.FilePath, LookupTables.dn(1055386763));
                if(!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var dlg = new SaveFileDialog
                {
                    Filter = LookupTables.dn(1055386869),
                    InitialDirectory = folder,
                    AddExtension = true,
                    DefaultExt = LookupTables.dn(1055386833),
                    FileName = string.Empty
                };
                if(dlg.ShowDialog() == true)
                {
                    using(var stream = new FileStream(dlg.FileName, FileMode.Create))
                    {
                        var doc = new XDocument();
                        doc.Add(symbol);
                        doc.Save(stream);
                    }

                    try
                    {
                        try
                        {
                            // The companion paths come from replacing text in the full chosen
                            // path, so every occurrence of that text in the path is replaced.
                            var textFile = dlg.FileName.Replace(LookupTables.dn(1055386847), LookupTables.dn(1055386820));
                            if(!File.Exists(textFile))
                            {
                                File.WriteAllText(textFile, Globals.GetResourceValue(LookupTables.dn(1055386673)));
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.Error(LookupTables.dn(1055386671), ex);
                        }

                        var imageFile = dlg.FileName.Replace(LookupTables.dn(1055386847), LookupTables.dn(1055386738));
                        // Each coordinate is truncated to int. Example: items at (10,20) sized
                        // 30x40 and at (50,5) sized 20x10 give left 10, top 5, width
                        // max(40,70)-10=60 and height max(60,15)-5=55.
                        var left = items.Min(s => (int)Canvas.GetLeft(s));
                        var top = items.Min(s => (int)Canvas.GetTop(s));
                        var width = items.Max(s => (int)(Canvas.GetLeft(s) + s.ActualWidth)) - left;
                        var height = items.Max(s => (int)(Canvas.GetTop(s) + s.ActualHeight)) - top;
                        ParentCanvas.DrawToImage(width, height, left, top, imageFile);
                    }
                    catch(Exception ex)
                    {
                        Log.Error(LookupTables.dn(1055386671), ex);
                    }
                    finally
                    {
                        DesignerGlobals.VisualDesignerViewModel.LoadCustomSymbols();
                    }
                }
            }
        }
        catch(Exception ex)
        {
            Log.Error(LookupTables.dn(1055386751), ex);
        }
    }

    /// <summary>
    /// Opens the options window for the models of all selected items. On OK, each item raises
    /// "OptionFlag" and recomputes its state color.
    /// </summary>
    private void AssignOptions_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        try
        {
            var items = ParentCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>();
            // The LINQ query is never null, so the Count() check is what matters; the selection is
            // read again each time items is enumerated.
            if(items != null && items.Count() > 0)
            {
                var vizis = items.Select(s => s.VisualizationItem).ToList();
                var optWnd = new FunctionOptionsWindow(null, null, vizis);

                var isOk = optWnd.ShowDialog();

                if(isOk.HasValue && isOk.Value)
                {
                    foreach(var diao in items)
                    {
                        diao.OnPropertyChanged("OptionFlag");
                        diao.UpdateItemStateColor();
                    }
                }
            }
        }
        catch(Exception ex)
        {
            Log.Error(LookupTables.dn(1055387070), ex);
        }
    }

    /// <summary>
    /// A port is marked as unused only when no visualization block still uses it, and the search
    /// stops at the first block that does. Objects whose port can no longer be found are skipped.
    /// </summary>
    internal void ReleasePortUsage(List<ObjectIdentification> badObjectids)
    {
        foreach(var not in badObjectids)
        {
            var fb = Globals.CurrentSchema.FunctionBlock.FindPortRecursive(not.FBAddress, not.FunctionBlockGuid);
            if(fb != null)
            {
                bool found = false;
                foreach(var visublock in Globals.CurrentSchema.FunctionBlock.VisualizationBlocks)
                {
                    found = visublock.UsesPort(not.FunctionBlockGuid, not.FBAddress);
                    if(found)
                    {
                        // no need to search further
                        break;
                    }
                }

                if(!found)
                {
                    fb.IsUsedOnVisualization = false;
                }
            }
        }

        UpdateHighlighting();
    }

    /// <summary>
    /// Rebuilds the control's assigned objects from the model, writing the port's current display
    /// name back into the model whenever it differs. Connectors are copied without duplicates. The
    /// state color is recomputed for every content type.
    /// </summary>
    internal void ReloadAssignedObjects()
    {
        var dc = Content as DynamicControl;
        if(dc != null)
        {
            dc.AssignedObjects.Clear();

            foreach(var ao in VisualizationItem.AssignedObjects)
            {
                var port = Globals.CurrentSchema.FunctionBlock.FindPortRecursive(ao.FBAddress, ao.FunctionBlockGuid);
                if(port != null)
                {
                    // string.Compare without options compares using the current culture.
                    if(string.Compare(port.DisplayCustomPortNameFB, ao.DisplayName) != 0)
                    {
                        ao.DisplayName = port.DisplayCustomPortNameFB;
                    }
                }

                var rssao = new Objectidentification();
                SchemaRss.ConvertObjectIdentification(rssao, ao);

                dc.AssignedObjects.Add(rssao);
            }

            dc.AssignedConnectors.Clear();
            foreach(var conni in VisualizationItem.AssignedConnectors)
            {
                if(!dc.AssignedConnectors.Contains(conni))
                {
                    dc.AssignedConnectors.Add(conni);
                }
            }

            UpdateHighlighting();
        }

        UpdateItemStateColor();
    }

    /// <summary>
    /// Dynamic content glows orange when the model has no assigned objects, except ValueArea and
    /// ValuePolygon, which never glow. The cast requires such content to be a UserControl.
    /// </summary>
    public void UpdateHighlighting()
    {
        if(Content is DynamicControl control)
        {
            if(VisualizationItem.AssignedObjects.Count > 0 || control is ValueArea || control is ValuePolygon)
            {
                ((UserControl)Content).Effect = null;
            }
            else
            {
                ((UserControl)Content).Effect = _notAssignedEffect;
            }
        }
    }

    /// <summary>
    /// Remove is offered only while a hover link exists, and Set only while none exists.
    /// </summary>
    private void CanExecuteHoverCommand(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = HoverItemID != Guid.Empty;
    }

    private void CanSetHoverItem(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = HoverItemID == Guid.Empty;
    }

    /// <summary>
    /// Static and shared by every item, it holds the items that wait for a hover target between
    /// SetHoverItem_Executed and the next OnPreviewMouseDown on any item.
    /// </summary>
    private static readonly List<RssDesignerItem> HoverSetItems = new();

    /// <summary>
    /// Arms hover linking: the current selection becomes the pending list, and both cursors switch
    /// to Cross until a target is clicked.
    /// </summary>
    private void SetHoverItem_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        HoverSetItems.Clear();
        HoverSetItems.AddRange(ParentCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>());

        Application.Current.MainWindow.Cursor = Cursors.Cross;
        ItemCursor = Cursors.Cross;
    }

    /// <summary>
    /// Unlinks the hover item of every selected item, which also resets their state color through
    /// the setter.
    /// </summary>
    private void RemoveHoverItem_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        foreach(var diao in ParentCanvas.SelectionService.CurrentSelection.OfType<RssDesignerItem>())
        {
            diao.HoverItemID = Guid.Empty;
        }
    }

    #endregion ContextMenu Commands

    /// <summary>
    /// Uses the visual parent, unlike ParentCanvas, and looks up the group item by ParentID. It
    /// returns null when the parent is not an RssDesignerCanvas.
    /// </summary>
    internal RssDesignerItem GetParent()
    {
        if(VisualTreeHelper.GetParent(this) is RssDesignerCanvas cn)
        {
            return cn.GetItemByID(ParentID);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Both helpers forward to VisualizationControl content and do nothing for other content.
    /// </summary>
    internal void RefreshControlPosition()
    {
        if(Content is VisualizationControl gc)
        {
            gc.UpdatePosition();
        }
    }

    internal void ResizeControl()
    {
        if(Content is VisualizationControl gc)
        {
            gc.UpdateSize();
        }
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
