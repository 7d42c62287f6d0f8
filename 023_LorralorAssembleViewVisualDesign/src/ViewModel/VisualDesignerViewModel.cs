/*
 * Drives the visual designer: it turns the current schema's visualization blocks into designer
 * panels whose canvases hold designer items, and it writes the item state back into the model
 * before saving. All panels live in _panels, while the active one is kept in the shared
 * DesignerGlobals.CurrentDesignerPanel, so nearly every command works on the selection of whatever
 * GetCurrentPanel returns. Initialize must run once to attach the routed command bindings to the
 * main window and to the view. The handlers then add, delete, copy, paste, group, align,
 * distribute, reorder and rotate items, and most of them push undo entries. OpenSchema and
 * ResetDesigner bracket their work with isSchemaLoading, and RefreshItems picks up blocks or items
 * that the schema model has flagged as new.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Win32;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.View.Common.Printing;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.VisualDesigner.Designer;
using Lorralor.Assemble.View.Visualization.Grafics;
using Lorralor.Assemble.View.Visualization.Grafics.Dynamic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Serializer;
using Lorralor.Assemble.ViewModel.UndoRedo;
using Lorralor.Core.Designer;
using Lorralor.Core.Logging;
using DesignerItem = Lorralor.Assemble.View.VisualDesigner.Designer.RssDesignerItem;

namespace Lorralor.Assemble.View.VisualDesigner.ViewModel
{
    /// <summary>
    /// Holds the designer's per-schema state: the list of views, the open panels and the clipboard
    /// serializer. The static commands and settings below are shared by every instance.
    /// </summary>
    public class VisualDesignerViewModel : Assemble.ViewModel.ViewModelBase, IInitialized
    {
        /// <summary>
        /// These defaults give the 1024 x 600 size used for Overview schemas and for the 10-inch
        /// command. They are also the starting values that GetDefaultResolution may adjust in
        /// AddDefaultPanel.
        /// </summary>
        public const int DefaultFBHeight = 600;
        public const int DefaultFBWidht = 1024;

        /// <summary>
        /// Mirrors the schema's VisualizationBlocks for binding. Blocks are added here in Position
        /// order when a schema loads, and again when they are created or detected as new.
        /// </summary>
        private readonly ObservableCollection<VisualizationBlock> _visualizationViews = new ObservableCollection<VisualizationBlock>();
        /// <summary>
        /// Holds one DesignerPanel for each block that has been opened. LoadVisualizationBlocks
        /// only creates the first one, and callers create others through SetPanel.
        /// </summary>
        private readonly ObservableCollection<DesignerPanel> _panels = new ObservableCollection<DesignerPanel>();
        /// <summary>
        /// Is used both to serialize the selection onto the clipboard and to deserialize pasted
        /// items, so copy and paste share one configuration.
        /// </summary>
        private readonly SerializeMfc _serializer = new SerializeMfc(false);
        private readonly UserControl _view;
        /// <summary>
        /// Is created on first read of AddHeatingCircuitView instead of at type load.
        /// </summary>
        private static RoutedUICommand _addHeatingCircuitView;
        private Visibility _visibility;
        private bool _isInitialized;
        /// <summary>
        /// Is true while OpenSchema or ResetDesigner runs, so other designer code can tell a schema
        /// change apart from user edits.
        /// </summary>
        internal bool isSchemaLoading;

        /// <summary>
        /// Command bindings are not attached here but in Initialize, because they need the
        /// application's main window. The subscription makes every change of the current panel
        /// raise a notification for Schema.
        /// </summary>
        public VisualDesignerViewModel(Assemble.ViewModel.IImport loader, Assemble.ViewModel.IExport saver, UserControl view)
        {
            _view = view;
            Loader = loader;
            Saver = saver;
            DesignerGlobals.CurrentPanelChanged += DataLoader_ProgressChanged;
        }

        /// <summary>
        /// The View* commands set DesignerGlobals.CurrentViewType and apply that view filter to the
        /// current canvas. Their CanExecute only needs a loaded schema.
        /// </summary>
        public static RoutedCommand ViewAll = new RoutedCommand();
        public static RoutedCommand ViewStandard = new RoutedCommand();
        public static RoutedCommand ViewWeb = new RoutedCommand();
        public static RoutedCommand ViewController = new RoutedCommand();
        public static RoutedCommand ViewMobil = new RoutedCommand();
        /// <summary>
        /// Each numbered command adds a block with a fixed size: 7 gives 800x480, 10 gives
        /// 1024x600, 5 gives 1280x800, 17 gives 1280x1024 and 2 gives 480x320. X asks the user for
        /// a size, and Dynamic adds a block with no resolution.
        /// </summary>
        public static RoutedCommand AddHeatingCircuitView7 = new RoutedCommand();
        public static RoutedCommand AddHeatingCircuitView10 = new RoutedCommand();
        public static RoutedCommand AddHeatingCircuitView2 = new RoutedCommand();
        public static RoutedCommand AddHeatingCircuitView5 = new RoutedCommand();
        public static RoutedCommand AddHeatingCircuitView17 = new RoutedCommand();
        public static RoutedCommand AddHeatingCircuitViewX = new RoutedCommand();
        public static RoutedCommand AddHeatingCircuitViewDynamic = new RoutedCommand();
        public static RoutedCommand AddOverviewPlaceholderView = new RoutedCommand();

        /// <summary>
        /// Writes the base64 ImageData of a selected Image item to a file the user chooses.
        /// </summary>
        public static RoutedCommand ExportImage = new RoutedCommand();
        public static RoutedCommand DeleteView = new RoutedCommand();
        /// <summary>
        /// These are bound on the view and reuse the Copy CanExecute, so they are enabled whenever
        /// something is selected.
        /// </summary>
        public static RoutedCommand RotateRight = new RoutedCommand();
        public static RoutedCommand RotateLeft = new RoutedCommand();

        /// <summary>
        /// These are enabled only from schema SerializeVersion 3 for images and from version 9 for
        /// vector graphics.
        /// </summary>
        public static RoutedCommand ManageImages = new RoutedCommand();
        public static RoutedCommand ManageVectorGraphics = new RoutedCommand();

        public static RoutedCommand QuickReplace = new RoutedCommand();
        /// <summary>
        /// Opens ColorReplaceWindow with the colors found in the selected visualization controls.
        /// </summary>
        public static RoutedCommand ReplaceColor = new RoutedCommand();

        /// <summary>
        /// Defines whether changes influence all selected objects or not
        /// </summary>
        public static bool ChangeAll = false;

        /// <summary>
        /// Grid spacing in WPF units, shared by all panels. AddDesignerPanel applies it to each new
        /// panel's grid brush, and SetGridLineDistance changes it for panels that already exist.
        /// </summary>
        public static ushort GridDistance = 15;

        public SerializeMfc Serializer => _serializer;

        /// <summary>
        /// Raises PropertyChanged for Schema whenever the shared current panel changes, so bindings
        /// read it again.
        /// </summary>
        private void DataLoader_ProgressChanged(object obj)
        {
            OnPropertyChanged(nameof(Schema));
        }

        /// <summary>
        /// Reads the process-wide current panel, so every instance and every command sees the same
        /// active panel.
        /// </summary>
        internal DesignerPanel GetCurrentPanel()
        {
            return DesignerGlobals.CurrentDesignerPanel;
        }

        /// <summary>
        /// Writing null is allowed and is what happens when the last panel is deleted.
        /// </summary>
        internal void SetCurrentPanel(DesignerPanel value)
        {
            DesignerGlobals.CurrentDesignerPanel = value;
        }

        public ObservableCollection<VisualizationBlock> VisualizationViews => _visualizationViews;

        public ObservableCollection<DesignerPanel> DesignerPanels => _panels;

        /// <summary>
        /// Must be set by the view before LoadCustomSymbols runs. If it is null, that method ends
        /// in its catch block and only logs.
        /// </summary>
        public StackPanel CustomSymbolsParent { get; set; }

        /// <summary>
        /// Rebuilds the custom symbol toolbox from the "assemble\custom" folder under
        /// Config.FilePath. Expanders tagged "customsymbol" are removed first, so calling this
        /// again replaces them rather than duplicating them. Files in the root folder go into one
        /// expander with a default name, and each direct subfolder that holds svg or png files gets
        /// its own expander named after the folder. Folders below that level are not scanned. Any
        /// exception is logged and leaves the toolbox as far as it got.
        /// </summary>
        internal void LoadCustomSymbols()
        {
            try
            {
                var dir = Path.Combine(Config.FilePath, @"assemble\custom");
                if (Directory.Exists(dir))
                {
                    // Only expanders carrying the tag set in AddExpander are matched, so expanders
                    // the view defines itself are kept.
                    var expanders = CustomSymbolsParent.Children.OfType<Expander>().Where(e => e.Tag as string == "customsymbol").ToList();
                    RemoveExpanders(CustomSymbolsParent, expanders);

                    // This check counts any file, while AddToolboxItems keeps only svg and png
                    // files, so root files of other kinds still create the expander.
                    if (Directory.GetFiles(dir).Count() > 0)
                    {
                        var box = AddExpander(CustomSymbolsParent, Globals.GetResourceValue("UI.VisualDesignerView.Designer.RssToolboxEx.UserControl.DefaultContent"));
                        AddToolboxItems(dir, box);
                    }

                    foreach (string directory in Directory.GetDirectories(dir))
                    {
                        // A subfolder needs at least one name ending in "svg" or "png". The test
                        // is case-sensitive and does not require a dot.
                        if (Directory.GetFiles(directory).Where(f => f.EndsWith("svg") || f.EndsWith("png")).Count() > 0)
                        {
                            var box = AddExpander(CustomSymbolsParent, Path.GetFileName(directory));
                            AddToolboxItems(directory, box);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(@"Failed loading custom symbols", ex);
            }
        }

        /// <summary>
        /// Creates a toolbox with 60x60 item slots inside an expanded expander and appends it to
        /// the parent. The tag is what RemoveExpanders finds on the next reload. The Visibility
        /// binding to SystemVisibility hides custom symbols in the same schemas that hide other
        /// system parts.
        /// </summary>
        private RssToolbox AddExpander(StackPanel parent, string name)
        {
            RssToolbox toolbox = new RssToolbox();
            toolbox.ItemSize = new Size(60, 60);
            Expander expander = new Expander();
            expander.Tag = "customsymbol";
            expander.Header = name;
            expander.SetBinding(Expander.VisibilityProperty, "SystemVisibility");
            expander.Content = toolbox;
            expander.IsExpanded = true;
            expander.SetValue(DockPanel.DockProperty, Dock.Top);
            parent.Children.Add(expander);
            return toolbox;
        }

        /// <summary>
        /// Items are cleared before the expander is detached. The cast relies on the content being
        /// the RssToolbox that AddExpander put there.
        /// </summary>
        private void RemoveExpanders(StackPanel parent, List<Expander> expanders)
        {
            foreach (var expander in expanders)
            {
                var toolbox = (RssToolbox)expander.Content;
                toolbox.Items.Clear();
                parent.Children.Remove(expander);
            }

        }

        /// <summary>
        /// Adds one toolbox item per svg or png file. The icon and the description file are found
        /// by replacing "svg" in the path, so "C:\s\pump.svg" gives the icon "C:\s\pump.png" and
        /// the description "C:\s\pump.info".
        /// </summary>
        private void AddToolboxItems(string directory, RssToolbox toolbox)
        {
            foreach (string file in Directory.GetFiles(directory).Where(f => f.EndsWith("svg") || f.EndsWith("png")))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                string info = file.Replace("svg", "info");
                string png = file.Replace("svg", "png");

                Image img = new Image();

                try
                {
                    // The icon bytes are base64-encoded and handed to GetImageSource. If reading
                    // fails, the exception is swallowed and the item is still added with an empty
                    // image.
                    byte[] iconBytes = File.ReadAllBytes(png);
                    img.Source = Common.LocalAppFolderUtility.GetImageSource(Convert.ToBase64String(iconBytes));

                }
                catch (Exception)
                {
                }

                // This resource tooltip is the fallback, and it is replaced by the text of the
                // description file when that file exists and can be read.
                string description = Globals.GetResourceValue("UI.VisualDesignerView.Designer.RssToolboxItem.ToolTip");
                try
                {
                    if (File.Exists(info))
                    {
                        description = File.ReadAllText(info);
                    }
                }
                catch (Exception)
                {
                }

                RssToolboxItem item = new RssToolboxItem();
                item.Width = 180d;
                item.Content = img;
                item.Title = name;
                item.Description = description;
                item.IsCustomSymbol = true;
                // The full symbol path is kept on the item together with the IsCustomSymbol flag.
                item.CustomSymbolFile = file;

                toolbox.Items.Add(item);
            }

        }

        /// <summary>
        /// Removes the block from the schema model and from the view list. If a panel is given, it
        /// also deletes each of the panel's items through DeleteDesignerItem, which releases their
        /// port assignments, then disposes the panel and removes it. If that panel was current, the
        /// first remaining panel becomes current, or null when none is left. An exception part-way
        /// is logged, and the steps already done are not rolled back.
        /// </summary>
        public void DeleteVisualizationBlock(DesignerPanel panel, VisualizationBlock block)
        {
            try
            {
                Globals.CurrentSchema.FunctionBlock.VisualizationBlocks.Remove(block);

                VisualizationViews.Remove(block);

                if (panel != null)
                {
                    // ToList takes a snapshot because DeleteDesignerItem removes each item from
                    // Children during the loop.
                    foreach (DesignerItem item in panel.DesignerCanvas.Children.OfType<DesignerItem>().ToList())
                    {
                        DeleteDesignerItem(item, panel);
                    }
                    panel.Dispose();
                    _panels.Remove(panel);

                    // This comparison runs after the removal, so FirstOrDefault can no longer
                    // return the deleted panel.
                    if (panel == GetCurrentPanel())
                    {
                        SetCurrentPanel(_panels.FirstOrDefault());
                    }
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.DeleteVisualizationBlock.Error"));
            }
        }

        /// <summary>
        /// Looks up the open panel by block ID. If the block was never opened, panel is null and
        /// only the model and the view list are changed.
        /// </summary>
        public void DeleteVisualizationBlock(VisualizationBlock block)
        {
            try
            {
                DesignerPanel panel = _panels.FirstOrDefault(p => p.DesignerCanvas.VisualizationBlock.ID == block.ID);
                DeleteVisualizationBlock(panel, block);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.DeleteVisualizationBlock.Error"));
            }
        }

        /// <summary>
        /// Pushes every item's on-screen state into its VisualizationItem, panel by panel. It has
        /// to run before the schema is serialized, or position and size changes made since the last
        /// save would be lost.
        /// </summary>
        public void SaveVisualizationBlocks()
        {
            foreach (DesignerPanel panel in _panels)
            {
                if (panel != null)
                {
                    SaveVisualizationBlock(panel);
                }
            }
        }

        /// <summary>
        /// Items that CheckDesignerItemDelete rejects are deleted instead of saved. The ToList
        /// snapshot is needed because a delete removes children during the loop.
        /// </summary>
        private void SaveVisualizationBlock(DesignerPanel panel)
        {
            foreach (DesignerItem item in panel.DesignerCanvas.Children.OfType<DesignerItem>().ToList())
            {
                if (!CheckDesignerItemDelete(item, panel))
                {
                    SaveDesignerItem(panel.DesignerCanvas.VisualizationBlock, item);
                }
            }
        }

        /// <summary>
        /// The error is logged and then rethrown, so one failing item stops the save of all later
        /// items and reaches the caller of SaveVisualizationBlocks.
        /// </summary>
        private void SaveDesignerItem(VisualizationBlock visualizationBlock, DesignerItem item)
        {
            try
            {
                item.SaveToVisualizationItem();
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.SaveDesignerItem"));
                throw;
            }
        }

        /// <summary>
        /// Loads the current schema into the designer. It resets the view filter to All, builds the
        /// views and the first panel, sets SystemVisibility and property browsability by schema
        /// type, and then registers the schema in the function block tree. The progress values 98
        /// and 100 bracket that last step.
        /// </summary>
        public void OpenSchema()
        {
            isSchemaLoading = true;
            DesignerGlobals.CurrentViewType = ViewTypes.All;
            LoadVisualizationBlocks();
            if (Globals.CurrentSchema.SchemaType == Assemble.ViewModel.Connect.SchemaTypes.IT_Measurement)
            {
                // Collapsing SystemVisibility also makes OverviewVisibility Visible, because that
                // property is its inverse.
                SystemVisibility = Visibility.Collapsed;
                // For IT_Measurement schemas, the VArea1, VBox3 and Modus properties of
                // DynamicControl are marked browsable. In every other schema type they are marked
                // not browsable, so property grids hide them.
                SetNameForAllWithSameType(typeof(DynamicControl), "VArea1", true);
                SetNameForAllWithSameType(typeof(DynamicControl), "VBox3", true);
                SetNameForAllWithSameType(typeof(DynamicControl), "Modus", true);
            }
            else
            {
                SystemVisibility = Visibility.Visible;
                SetNameForAllWithSameType(typeof(DynamicControl), "VArea1", false);
                SetNameForAllWithSameType(typeof(DynamicControl), "VBox3", false);
                SetNameForAllWithSameType(typeof(DynamicControl), "Modus", false);
            }
            Globals.BackgroundLoader.Percentage = 98;
            DesignerGlobals.FunctionblockTreeView.AddSchema(Globals.CurrentSchema);
            Globals.BackgroundLoader.Percentage = 100;
            isSchemaLoading = false;
        }

        /// <summary>
        /// Reads the BrowsableAttribute that TypeDescriptor reports for the named property of the
        /// type, and writes the attribute's private "browsable" field through reflection. The
        /// change is made on that attribute object rather than on an item, so it applies to the
        /// type as reported by the type descriptor. The parameter check becomes the new Browsable
        /// value.
        /// </summary>
        private void SetNameForAllWithSameType(Type type, string name, bool check)
        {
            BrowsableAttribute attr = (BrowsableAttribute)System.ComponentModel.TypeDescriptor.GetProperties(type)[name].Attributes[typeof(BrowsableAttribute)];
            System.Reflection.FieldInfo browsable = attr.GetType().GetField("browsable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            browsable.SetValue(attr, check);
        }

        /// <summary>
        /// Empties the designer before another schema is shown. Panels are disposed before the
        /// collection is cleared, the property grid drops its object, and the shared current panel
        /// is disposed and set to null.
        /// </summary>
        public void ResetDesigner()
        {
            isSchemaLoading = true;
            VisualizationViews.Clear();
            foreach (var panel in _panels)
            {
                panel.Dispose();
            }
            _panels.Clear();
            DesignerGlobals.PropertyGrid.SelectedObject = null;
            if (DesignerGlobals.CurrentDesignerPanel != null)
            {
                DesignerGlobals.CurrentDesignerPanel.Dispose();
            }
            DesignerGlobals.CurrentDesignerPanel = null;
            isSchemaLoading = false;
        }

        /// <summary>
        /// Releases the port assignments of dynamic controls whose VisualizationItem has
        /// KeepVisualizationAssignmentAtDelete greater than zero, calling RemoveAssignments(false).
        /// The items themselves stay on their canvases.
        /// </summary>
        public void FreeAssignments()
        {
            foreach (DesignerPanel panel in _panels)
            {
                foreach (DesignerItem item in panel.DesignerCanvas.Children.OfType<DesignerItem>())
                {
                    if (item.VisualizationItem.KeepVisualizationAssignmentAtDelete > 0)
                    {
                        DynamicControl dynamic = item.Content as DynamicControl;
                        if (dynamic != null)
                        {
                            dynamic.RemoveAssignments(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings panels up to date with the model. New blocks and items are added first so they
        /// are included, then each item rebuilds its control from data, dynamic controls refresh,
        /// and with reAssign they also re-bind. Finally the schema is marked as having an
        /// up-to-date visualization.
        /// </summary>
        public void RefreshItems(bool reAssign)
        {
            AddNewVisualizationBlocks();
            foreach (DesignerPanel panel in _panels)
            {
                foreach (DesignerItem item in panel.DesignerCanvas.Children.OfType<DesignerItem>())
                {
                    // Content is read after GenerateControlFromData, so the cast sees whatever
                    // control that call produced.
                    item.GenerateControlFromData();
                    DynamicControl dynamic = item.Content as DynamicControl;
                    if (dynamic != null)
                    {
                        dynamic.Refresh();
                        if (reAssign)
                        {
                            dynamic.ReAssign();
                        }
                    }
                }
            }
            Globals.CurrentSchema.IsVisualizationUpToDate = true;
        }

        /// <summary>
        /// Unlike RefreshItems, this only asks dynamic controls to reload their images and leaves
        /// IsVisualizationUpToDate unchanged.
        /// </summary>
        public void RefreshImageItems()
        {
            AddNewVisualizationBlocks();
            foreach (DesignerPanel panel in _panels)
            {
                foreach (DesignerItem item in panel.DesignerCanvas.Children.OfType<DesignerItem>())
                {
                    DynamicControl dynamic = item.Content as DynamicControl;
                    if (dynamic != null)
                    {
                        dynamic.RefreshImage();
                    }
                }
            }
        }

        /// <summary>
        /// Syncs flagged blocks from the model. A block marked IsNew gets added to the views with
        /// its own panel. A block with HasNewItems only gets its new items added to an open panel.
        /// Both flags are cleared even when no panel is open, and that is harmless because a panel
        /// opened later is filled with all items.
        /// </summary>
        private void AddNewVisualizationBlocks()
        {
            foreach (var block in Globals.CurrentSchema.FunctionBlock.VisualizationBlocks)
            {
                if (block.IsNew)
                {
                    VisualizationViews.Add(block);
                    SetPanel(block);
                    block.IsNew = false;
                }
                else if (block.HasNewItems)
                {
                    block.HasNewItems = false;
                    var panel = _panels.FirstOrDefault(p => p.DesignerCanvas.VisualizationBlock.ID == block.ID);
                    if (panel != null)
                    {
                        // onlyNew true keeps items already on the canvas from being added a second
                        // time.
                        FillCanvas(panel.DesignerCanvas, block, true);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection first so selection adorners are not printed. It needs a current
        /// panel and uses the block name as the print job title.
        /// </summary>
        public void Print()
        {
            GetCurrentPanel().DesignerCanvas.SelectionService.ClearSelection();
            Printer.Print(GetCurrentPanel().DesignerCanvas, GetCurrentPanel().DesignerCanvas.VisualizationBlock.Name);
        }

        /// <summary>
        /// Treats a UserControl item with both Width and Height NaN as unusable, deletes it and
        /// returns true. This matches the rule in FillCanvas. Any exception is swallowed and
        /// returns false, so such an item is saved normally.
        /// </summary>
        private bool CheckDesignerItemDelete(DesignerItem item, DesignerPanel panel)
        {
            try
            {
                if (item.VisualizationItem.ContentType == Model.Visualization.GraficsContentTypes.UserControl)
                {
                    if (double.IsNaN(item.Width) && double.IsNaN(item.Height))
                    {
                        DeleteDesignerItem(item, panel);
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Adds all blocks to the view list in ascending Position, but builds a panel only for the
        /// first one. If the schema has no blocks, AddDefaultPanel creates one, and it also adds
        /// that block to the schema and to the views. Panel 0 then becomes current.
        /// </summary>
        private void LoadVisualizationBlocks()
        {
            bool isFirst = true;
            foreach (VisualizationBlock block in Globals.CurrentSchema.FunctionBlock.VisualizationBlocks.OrderBy(b => b.Position))
            {
                block.ViewName = string.Format("UI.VisualDesignerView.ExportPrj.Visible.Custom", DesignerGlobals.GetViewTypeDisplayName());
                VisualizationViews.Add(block);
                if (isFirst)
                {
                    SetPanel(block);
                    isFirst = false;
                }
            }
            if (_panels.Count == 0)
            {
                AddDefaultPanel();
            }
            SetCurrentPanel(_panels[0]);
        }

        /// <summary>
        /// Takes object, for callers that hold an untyped block. Anything other than a
        /// VisualizationBlock throws InvalidCastException. The returned panel has already been
        /// added to _panels.
        /// </summary>
        public DesignerPanel SetPanel(object block)
        {
            return AddDesignerPanel((VisualizationBlock)block);
        }

        /// <summary>
        /// Always creates a heating circuit block. A null width or height means the canvas gets no
        /// fixed size.
        /// </summary>
        internal DesignerPanel AddVisualizationPanel(int? width, int? height, bool fixedResolution)
        {
            return AddVisualizationPanelOfType(width, height, fixedResolution, VisualizationBlockTypes.HeatingCircuit);
        }

        /// <summary>
        /// Creates a block of the given type, with HeatingCircuitBlock as the fallback for unlisted
        /// types. It stores the resolution and the owning function block's Guid, makes the block
        /// visible on all four targets, and names and positions it. It then adds the block to the
        /// schema, opens a panel, shows the block in the property grid, lists it in the views and
        /// makes the panel current.
        /// </summary>
        internal DesignerPanel AddVisualizationPanelOfType(int? width, int? height, bool fixedResolution, VisualizationBlockTypes type)
        {
            VisualizationBlock block = null;
            switch (type)
            {
                case VisualizationBlockTypes.HeatingCircuit:
                    block = new HeatingCircuitBlock(Globals.CurrentSchema.FunctionBlock);
                    break;
                case VisualizationBlockTypes.OverviewPlaceholder:
                    block = new OverviewPlaceholderBlock(Globals.CurrentSchema.FunctionBlock);
                    break;
                default:
                    block = new HeatingCircuitBlock(Globals.CurrentSchema.FunctionBlock);
                    break;
            }
            block.ResolutionHeight = height;
            block.ResolutionWidth = width;
            // The cast requires the current function block to be a FunctionBlockMfc, or it throws.
            block.OriginalFBID = ((FunctionBlockMfc)Globals.CurrentSchema.FunctionBlock).Guid;
            block.VisiblePC = true;
            block.VisibleWeb = true;
            block.VisibleTouch = true;
            block.VisibleMobil = true;
            if (type == VisualizationBlockTypes.OverviewPlaceholder)
            {
                block.Name = Globals.GetResourceValue("UI.VisualDesignerView.Designer.OverviewPlaceholderView.Name");
                // Position 99 places the overview placeholder after the usual views when blocks
                // are sorted in LoadVisualizationBlocks.
                block.Position = 99;
            }
            else if (Globals.CurrentSchema.FunctionBlock.VisualizationBlocks.Count > 0)
            {
                block.Name = Globals.GetResourceValue("UI.VisualDesignerView.Designer.NewView.Name");
                // The maximum is taken before Add, so existing positions 0, 1 and 4 give the new
                // block position 5. Gaps are not filled.
                block.Position = Globals.CurrentSchema.FunctionBlock.VisualizationBlocks.Max(b => b.Position) + 1;
            }
            else if (Globals.CurrentSchema.SchemaType == Assemble.ViewModel.Connect.SchemaTypes.Overview)
            {
                // This branch only applies to an Overview schema that has no blocks yet, and it
                // fixes the name and position 10.
                block.Name = "Overview";
                block.Position = 10;
            }
            else
            {
                block.Name = Globals.GetResourceValue("UI.VisualDesignerView.Designer.DefaultView.Name");
                block.Position = 0;
            }
            Globals.CurrentSchema.FunctionBlock.VisualizationBlocks.Add(block);
            DesignerPanel panel = SetPanel(block);
            DesignerGlobals.PropertyGrid.SelectedObject = block;
            VisualizationViews.Add(block);
            DesignerGlobals.CurrentDesignerPanel = panel;
            return panel;
        }

        /// <summary>
        /// Picks the first view's size by schema type. Standard and Controller schemas get no
        /// resolution under the Neutral layout, and otherwise start from 1024 x 600 for the schema
        /// to adjust. Overview schemas get 1024 x 600, and all other types get no resolution.
        /// </summary>
        private void AddDefaultPanel()
        {
            Assemble.ViewModel.Connect.SchemaTypes schemaType = Globals.CurrentSchema.SchemaType;
            switch (schemaType)
            {
                case Assemble.ViewModel.Connect.SchemaTypes.Standard:
                case Assemble.ViewModel.Connect.SchemaTypes.Controller:
                    if (Globals.Layout == CorporateDesign.Neutral)
                    {
                        AddVisualizationPanel(null, null, true);
                        return;
                    }
                    int height = DefaultFBHeight;
                    int width = DefaultFBWidht;
                    // The ref arguments are in height, width order, while AddVisualizationPanel
                    // takes width first. Keep this in mind when changing either call.
                    Globals.CurrentSchema.GetDefaultResolution(ref height, ref width);
                    AddVisualizationPanel(width, height, true);
                    return;
                case Assemble.ViewModel.Connect.SchemaTypes.Overview:
                    AddVisualizationPanel(DefaultFBWidht, DefaultFBHeight, true);
                    return;
            }
            AddVisualizationPanel(null, null, false);
        }

        /// <summary>
        /// The current GridDistance is applied here, so a panel opened after SetGridLineDistance
        /// shows the same spacing as the others.
        /// </summary>
        private DesignerPanel AddDesignerPanel(VisualizationBlock block)
        {
            DesignerPanel panel = CreateFilledDesignerPanel(block);
            panel.gridBrush.Viewport = new Rect(0, 0, GridDistance, GridDistance);
            _panels.Add(panel);
            return panel;
        }

        /// <summary>
        /// The canvas is filled with the block's items before the panel is added to _panels.
        /// </summary>
        private DesignerPanel CreateFilledDesignerPanel(VisualizationBlock block)
        {
            DesignerPanel panel = CreateDesignerPanel(block);
            FillCanvas(panel.DesignerCanvas, block, false);
            return panel;
        }

        /// <summary>
        /// Fixes the canvas size only when the block is a HeatingCircuitBlock with both resolution
        /// values. Height and MaxHeight, and Width and MaxWidth, are set alike so the canvas cannot
        /// grow past the target screen. For example 1280 x 800 gives Width 1280 and Height 800.
        /// Other blocks keep DesignerPanel's own sizing.
        /// </summary>
        private DesignerPanel CreateDesignerPanel(VisualizationBlock block)
        {
            DesignerPanel panel = new DesignerPanel(block);
            HeatingCircuitBlock heatingCircuit = block as HeatingCircuitBlock;
            if (heatingCircuit != null && heatingCircuit.ResolutionHeight.HasValue && heatingCircuit.ResolutionWidth.HasValue)
            {
                panel.DesignerCanvas.Height = heatingCircuit.ResolutionHeight.Value;
                panel.DesignerCanvas.Width = heatingCircuit.ResolutionWidth.Value;
                panel.DesignerCanvas.MaxHeight = heatingCircuit.ResolutionHeight.Value;
                panel.DesignerCanvas.MaxWidth = heatingCircuit.ResolutionWidth.Value;
            }
            return panel;
        }

        /// <summary>
        /// Creates a designer item for each block item and adds it to the canvas, clearing IsNew on
        /// each. With onlyNew, only items flagged IsNew are taken. UserControl items with NaN Width
        /// and Height are dropped from the block instead of being shown.
        /// </summary>
        public void FillCanvas(RssDesignerCanvas canvas, VisualizationBlock block, bool onlyNew)
        {
            List<VisualizationItem> itemsToRemove = new List<VisualizationItem>();
            List<VisualizationItem> items = null;
            if (onlyNew)
            {
                items = block.VisualizationItems.Where(i => i.IsNew).ToList();
            }
            else
            {
                // This is the block's own list and not a copy, which is why removals are collected
                // and done after the loop.
                items = block.VisualizationItems;
            }
            foreach (VisualizationItem item in items)
            {
                item.IsNew = false;
                if (item.ContentType == Model.Visualization.GraficsContentTypes.UserControl && double.IsNaN(item.Width) && double.IsNaN(item.Height))
                {
                    itemsToRemove.Add(item);
                }
                else
                {
                    UIElement element = CreateDesignerItem(block, item);
                    canvas.Children.Add(element);
                }
            }
            // Removing only after the loop avoids changing the list while it is being enumerated.
            foreach (VisualizationItem item in itemsToRemove)
            {
                block.VisualizationItems.Remove(item);
            }
        }

        /// <summary>
        /// A dynamic control immediately reads its port's current value, so the item shows live
        /// data as soon as it is placed.
        /// </summary>
        private UIElement CreateDesignerItem(VisualizationBlock block, VisualizationItem visualizationItem)
        {
            DesignerItem item = new DesignerItem(block, visualizationItem);
            DynamicControl control = item.Content as DynamicControl;
            if (control != null)
            {
                control.GetValueFromPort();
            }
            return item;
        }

        /// <summary>
        /// Gives a pasted item a fresh Guid and records old-to-new pairs in guidHelper, so the
        /// ParentID and HoverItemID links between pasted items can be remapped later. If the same
        /// old ID appears again, the recorded new ID is reused. For example, old A gets new B, and
        /// a second item with ID A also becomes B.
        /// </summary>
        private UIElement CreateDesignerItemWithNewId(VisualizationBlock block, VisualizationItem visualizationItem, Dictionary<Guid, Guid> guidHelper)
        {
            if (guidHelper.ContainsKey(visualizationItem.ID))
            {
                visualizationItem.ID = guidHelper[visualizationItem.ID];
            }
            else
            {
                Guid newId = Guid.NewGuid();
                guidHelper.Add(visualizationItem.ID, newId);
                visualizationItem.ID = newId;
            }
            return new DesignerItem(block, visualizationItem);
        }

        #region Commands

        /// <summary>
        /// Bindings on the main window let the schema-level commands run from anywhere in the
        /// application. Item-editing commands are bound on the designer view, so they only act when
        /// routed through it. ViewAll to ViewMobil and QuickReplace reuse the add-view CanExecute,
        /// so they are enabled whenever a schema is loaded.
        /// </summary>
        private void AddCommandBindings()
        {
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitView, CommandBinding_AddHeatingCircuitView, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitView7, CommandBinding_AddHeatingCircuitView7, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitView10, CommandBinding_AddHeatingCircuitView10, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitView5, CommandBinding_AddHeatingCircuitView5, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitView17, CommandBinding_AddHeatingCircuitView17, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitView2, CommandBinding_AddHeatingCircuitView2, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitViewX, CommandBinding_AddHeatingCircuitViewX, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddHeatingCircuitViewDynamic, CommandBinding_AddHeatingCircuitViewDynamic, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(AddOverviewPlaceholderView, CommandBinding_AddOverviewPlaceholderView, CommandBinding_AddOverviewPlaceholderView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ExportImage, CommandBinding_ExportImage, CommandBinding_ExportImage_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(DeleteView, CommandBinding_DeleteView, CommandBinding_DeleteView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ViewAll, CommandBinding_ViewAll, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ViewStandard, CommandBinding_ViewStandard, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ViewWeb, CommandBinding_ViewWeb, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ViewController, CommandBinding_ViewController, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ViewMobil, CommandBinding_ViewMobil, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ManageImages, CommandBinding_ManageImages, CommandBinding_ManageImages_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ManageVectorGraphics, CommandBinding_ManageVectorGraphics, CommandBinding_ManageVectorGraphics_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(QuickReplace, CommandBinding_QuickReplace, CommandBinding_AddHeatingCircuitView_CanExecute));
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ReplaceColor, CommandBinding_ReplaceColor, CommandBinding_ReplaceColor_CanExecute));
            AddDesignerItemCommandBindings();
        }

        /// <summary>
        /// These bindings sit on _view, so clipboard, arrange, align and rotate commands are
        /// handled only for command targets inside the designer view.
        /// </summary>
        private void AddDesignerItemCommandBindings()
        {
            _view.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CommandBinding_Cut, CommandBinding_Cut_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CommandBinding_Copy, CommandBinding_Copy_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, CommandBinding_Paste, CommandBinding_Paste_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, CommandBinding_Delete, CommandBinding_Delete_CanExecute));

            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.Group, CommandBinding_Group, CommandBinding_Group_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.Ungroup, CommandBinding_Ungroup, CommandBinding_Ungroup_CanExecute));

            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.BringForward, CommandBinding_BringForward, CommandBinding_Arrange_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.BringToFront, CommandBinding_BringToFront, CommandBinding_Arrange_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.SendBackward, CommandBinding_SendBackward, CommandBinding_Arrange_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.SendToBack, CommandBinding_SendToBack, CommandBinding_Arrange_CanExecute));

            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignTop, CommandBinding_AlignTop, CommandBinding_Align_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignVerticalCenters, CommandBinding_AlignHorizontalCenters, CommandBinding_Align_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignBottom, CommandBinding_AlignBottom, CommandBinding_Align_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignLeft, CommandBinding_AlignLeft, CommandBinding_Align_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignHorizontalCenters, CommandBinding_AlignVerticalCenters, CommandBinding_Align_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.AlignRight, CommandBinding_AlignRight, CommandBinding_Align_CanExecute));

            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.DistributeHorizontal, CommandBinding_DistributeHorizontal, CommandBinding_Distribute_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.DistributeVertical, CommandBinding_DistributeVertical, CommandBinding_Distribute_CanExecute));

            _view.CommandBindings.Add(new CommandBinding(DesignerCanvas.SelectAll, CommandBinding_SelectAll, CommandBinding_Arrange_CanExecute));

            _view.CommandBindings.Add(new CommandBinding(RotateLeft, CommandBinding_Rotate_Left, CommandBinding_Copy_CanExecute));
            _view.CommandBindings.Add(new CommandBinding(RotateRight, CommandBinding_Rotate_Right, CommandBinding_Copy_CanExecute));
        }

        /// <summary>
        /// Creates the command on first read, so every binding and command source uses the same
        /// instance.
        /// </summary>
        public static RoutedUICommand AddHeatingCircuitView
        {
            get
            {
                if (_addHeatingCircuitView == null)
                {
                    InitializeAddHeatingCircuitView();
                }
                return _addHeatingCircuitView;
            }
            private set
            {
                _addHeatingCircuitView = value;
            }
        }

        private static void InitializeAddHeatingCircuitView()
        {
            _addHeatingCircuitView = new RoutedUICommand();
        }

        /// <summary>
        /// Shared by the add-view, view-filter and quick-replace commands. They only need a loaded
        /// schema.
        /// </summary>
        private void CommandBinding_AddHeatingCircuitView_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Globals.CurrentSchema != null;
        }

        /// <summary>
        /// The overview placeholder can only be added to Overview schemas.
        /// </summary>
        private void CommandBinding_AddOverviewPlaceholderView_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Globals.CurrentSchema != null && Globals.CurrentSchema.SchemaType == Assemble.ViewModel.Connect.SchemaTypes.Overview;
        }

        /// <summary>
        /// SerializeVersion is compared as a byte, so the schema's serialization version decides
        /// which commands are available.
        /// </summary>
        private void CommandBinding_ManageImages_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.CurrentSchema == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = (Byte)Globals.CurrentSchema.SerializeVersion >= 3;
        }

        private void CommandBinding_ManageVectorGraphics_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Globals.CurrentSchema == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = (Byte)Globals.CurrentSchema.SerializeVersion >= 9;
        }

        /// <summary>
        /// Deleting a view only needs an active panel. The handler still asks for confirmation.
        /// </summary>
        private void CommandBinding_DeleteView_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        /// <summary>
        /// Enabled when at least one designer item is selected on the current canvas and a schema
        /// is loaded. Whether it holds colors is only checked when the command runs.
        /// </summary>
        private void CommandBinding_ReplaceColor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

            if (GetCurrentPanel() == null || GetCurrentPanel().DesignerCanvas == null || GetCurrentPanel().DesignerCanvas.SelectionService == null)
            {
                e.CanExecute = false;
                return;
            }
            List<DesignerItem> selectedItems = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().ToList();
            e.CanExecute = Globals.CurrentSchema != null && selectedItems.Count >= 1;
        }

        /// <summary>
        /// Requires exactly one selected designer item whose content type is Dynamic.
        /// </summary>
        private void CommandBinding_ExportImage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null || GetCurrentPanel().DesignerCanvas == null || GetCurrentPanel().DesignerCanvas.SelectionService == null)
            {
                e.CanExecute = false;
                return;
            }
            List<DesignerItem> selectedItems = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => i.ContentType == GraficsContentTypes.Dynamic).ToList();
            e.CanExecute = Globals.CurrentSchema != null && selectedItems.Count == 1;
        }

        /// <summary>
        /// Lets AddDefaultPanel choose the size from schema type and layout. Failures are logged,
        /// not shown.
        /// </summary>
        private void CommandBinding_AddHeatingCircuitView(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddDefaultPanel();
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }

        private void CommandBinding_AddHeatingCircuitView7(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddVisualizationPanel(800, 480, true);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }

        private void CommandBinding_AddHeatingCircuitView10(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddVisualizationPanel(DefaultFBWidht, DefaultFBHeight, true);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }

        private void CommandBinding_AddHeatingCircuitView5(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddVisualizationPanel(1280, 800, true);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }
        private void CommandBinding_AddHeatingCircuitView17(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddVisualizationPanel(1280, 1024, true);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }
        private void CommandBinding_AddHeatingCircuitView2(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddVisualizationPanel(480, 320, true);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }
        private void CommandBinding_AddHeatingCircuitViewDynamic(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                AddVisualizationPanel(null, null, true);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }

        /// <summary>
        /// The resolution dialog decides the size. Only a true result from ShowDialog adds a block,
        /// so Cancel or closing the window adds nothing.
        /// </summary>
        private void CommandBinding_AddHeatingCircuitViewX(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ViewResolutionWindow window = new ViewResolutionWindow();
                if (window.ShowDialog() == true)
                {
                    AddVisualizationPanel(window.SelectedWidth, window.SelectedHeight, false);
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }

        private void CommandBinding_AddOverviewPlaceholderView(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Adds an overview placeholder at the 1024 x 600 default size.
                AddVisualizationPanelOfType(DefaultFBWidht, DefaultFBHeight, true, VisualizationBlockTypes.OverviewPlaceholder);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.AddVisualizationView.Error"));
            }
        }

        /// <summary>
        /// Asks with Yes, No and Cancel. Only Yes deletes, and the block of the current panel is
        /// deleted with it.
        /// </summary>
        private void CommandBinding_DeleteView(object sender, ExecutedRoutedEventArgs e)
        {
            if (GetCurrentPanel() != null && MessageBox.Show(Globals.GetResourceValue("UI.Designer.ButtonDeleteView.Question"), Globals.GetResourceValue("UI.VisualDesignerView.Designer.Delete.Question.Header"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DeleteVisualizationBlock(GetCurrentPanel(), GetCurrentPanel().DesignerCanvas.VisualizationBlock);
            }
        }

        /// <summary>
        /// The view commands set the global view type, write ViewName on the current block and
        /// filter the current canvas. Other panels are filtered again only when ShowPopUps,
        /// HidePopUps or these commands run while those panels are current.
        /// </summary>
        private void CommandBinding_ViewAll(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerGlobals.CurrentViewType = ViewTypes.All;
            if (GetCurrentPanel() != null)
            {
                GetCurrentPanel().DesignerCanvas.VisualizationBlock.ViewName = string.Format("UI.VisualDesignerView.ExportPrj.Visible.Custom", DesignerGlobals.GetViewTypeDisplayName());
                GetCurrentPanel().DesignerCanvas.SetVisibility(ViewTypes.All);
            }
        }

        private void CommandBinding_ViewStandard(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerGlobals.CurrentViewType = ViewTypes.Standard;
            if (GetCurrentPanel() != null)
            {
                GetCurrentPanel().DesignerCanvas.VisualizationBlock.ViewName = string.Format("UI.VisualDesignerView.ExportPrj.Visible.Custom", DesignerGlobals.GetViewTypeDisplayName());
                GetCurrentPanel().DesignerCanvas.SetVisibility(ViewTypes.Standard);
            }
        }

        private void CommandBinding_ViewWeb(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerGlobals.CurrentViewType = ViewTypes.Web;
            if (GetCurrentPanel() != null)
            {
                GetCurrentPanel().DesignerCanvas.VisualizationBlock.ViewName = string.Format("UI.VisualDesignerView.ExportPrj.Visible.Custom", DesignerGlobals.GetViewTypeDisplayName());
                GetCurrentPanel().DesignerCanvas.SetVisibility(ViewTypes.Web);
            }
        }

        private void CommandBinding_ViewController(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerGlobals.CurrentViewType = ViewTypes.Controller;
            if (GetCurrentPanel() != null)
            {
                GetCurrentPanel().DesignerCanvas.VisualizationBlock.ViewName = string.Format("UI.VisualDesignerView.ExportPrj.Visible.Custom", DesignerGlobals.GetViewTypeDisplayName());
                GetCurrentPanel().DesignerCanvas.SetVisibility(ViewTypes.Controller);
            }
        }

        private void CommandBinding_ViewMobil(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerGlobals.CurrentViewType = ViewTypes.Mobil;
            if (GetCurrentPanel() != null)
            {
                GetCurrentPanel().DesignerCanvas.VisualizationBlock.ViewName = string.Format("UI.VisualDesignerView.ExportPrj.Visible.Custom", DesignerGlobals.GetViewTypeDisplayName());
                GetCurrentPanel().DesignerCanvas.SetVisibility(ViewTypes.Mobil);
            }
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        private void CommandBinding_QuickReplace(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Collects the brushes of every selected VisualizationControl, keeps one per Color value
        /// and sorts by red, then green, then blue. For example, pure green (R 0) comes before pure
        /// red (R 255). If the dialog returns true, w.Colors is applied to the same controls. The
        /// selection query runs again at that point, which sees the same items because the dialog
        /// is modal.
        /// </summary>
        private void CommandBinding_ReplaceColor(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var colors = new List<SolidColorBrush>();
                var selection = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>();
                foreach (var item in selection)
                {
                    if (item.Content is VisualizationControl visualization)
                    {
                        colors.AddRange(visualization.GetColors());
                    }
                }
                var w = new ColorReplaceWindow(
                    colors.Distinct(c => c.Color).OrderBy(c => c.Color.R).ThenBy(c => c.Color.G).ThenBy(c => c.Color.B).ToList());
                var result = w.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    foreach (var item in selection)
                    {

                        if (item.Content is VisualizationControl visualization)
                        {
                            visualization.ReplaceColors(w.Colors);
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.ReplaceColor.Error"));
            }
        }

        /// <summary>
        /// Opens the vector graphics manager. Only when it returns true, Continue is set and an
        /// image is chosen, it adds an SvgPresenter of 100 x 100 at half the canvas Width and
        /// Height.
        /// </summary>
        private void CommandBinding_ManageVectorGraphics(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SvgManagement.CreateWindow();
                bool? result = SvgManagement.Window.ShowDialog();
                if (result.HasValue && result.Value && SvgManagement.Window.Continue && SvgManagement.Window.SelectedImage != null)
                {
                    SvgPresenter presenter = new SvgPresenter();
                    presenter.DefaultImage = SvgManagement.Window.SelectedImage;
                    GetCurrentPanel().DesignerCanvas.AddDesignerItem(presenter, new Point(GetCurrentPanel().DesignerCanvas.Width / 2, GetCurrentPanel().DesignerCanvas.Height / 2), new Size(100, 100));
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.ChangeImage.Error"));
            }
        }

        /// <summary>
        /// Works like the vector graphics command, but uses ImageManagement and an ImagePresenter
        /// for raster images.
        /// </summary>
        private void CommandBinding_ManageImages(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ImageManagement.CreateWindow();
                bool? result = ImageManagement.Window.ShowDialog();
                if (result.HasValue && result.Value && ImageManagement.Window.Continue && ImageManagement.Window.SelectedImage != null)
                {
                    ImagePresenter presenter = new ImagePresenter();
                    presenter.DefaultImage = ImageManagement.Window.SelectedImage;
                    GetCurrentPanel().DesignerCanvas.AddDesignerItem(presenter, new Point(GetCurrentPanel().DesignerCanvas.Width / 2, GetCurrentPanel().DesignerCanvas.Height / 2), new Size(100, 100));
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.ChangeImage.Error"));
            }
        }

        /// <summary>
        /// Takes the first selected item with Image content and writes its decoded ImageData to the
        /// chosen file. A cancelled dialog leaves FileName empty and nothing is written. If no
        /// selected item has Image content, item is null, and the resulting exception is caught and
        /// logged.
        /// </summary>
        private void CommandBinding_ExportImage(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                DesignerItem item = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().FirstOrDefault(i => i.ContentType == GraficsContentTypes.Image);
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = Globals.GetResourceValue("UI.VisualDesignerView.ExportImage.DialogHeader");
                dialog.Filter = Globals.GetResourceValue("UI.VisualDesignerView.ExportImage.DialogFilter");
                dialog.FilterIndex = 1;
                dialog.ShowDialog();
                if (!string.IsNullOrEmpty(dialog.FileName))
                {
                    File.WriteAllBytes(dialog.FileName, Convert.FromBase64String(item.VisualizationItem.ImageData));
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.ChangeImage.Error"));
            }
        }

        /// <summary>
        /// Pastes serialized items into a given panel rather than the current one. It expects the
        /// shape SerializeSelection builds: OffsetX and OffsetY attributes and a RssDesignerItems
        /// child. It works in three passes: first create all items with new IDs, then remap
        /// parents, unlock items, add them to the canvas and block and mark their ports used, then
        /// select the top-level items. Unlike PasteItemsFromClipboard, it records no undo, embeds
        /// no image files, does not touch HoverItemID and does not write the clipboard.
        /// </summary>
        internal void PasteItemsIntoPanel(XElement documentRoot, DesignerPanel panel)
        {
            try
            {
                if (documentRoot == null)
                {
                    return;
                }
                List<DesignerItem> list = new List<DesignerItem>();
                IEnumerable<XElement> items = documentRoot.Elements("RssDesignerItems").Elements();

                // The offsets are parsed with the invariant culture, because they are written into
                // the XML as plain numbers.
                double offsetX = double.Parse(documentRoot.Attribute(@"OffsetX").Value, CultureInfo.InvariantCulture);
                double offsetY = double.Parse(documentRoot.Attribute(@"OffsetY").Value, CultureInfo.InvariantCulture);

                Dictionary<Guid, Guid> guidHelper = new Dictionary<Guid, Guid>();

                foreach (XElement xItem in items)
                {
                    VisualizationItem bItem = new VisualizationItem();
                    XmlSerializeRss.DeserializeElement(_serializer, xItem, bItem);
                    if (bItem != null)
                    {
                        // Block is null here, and the item is attached to a canvas and block only
                        // in the next loop.
                        DesignerItem item = (DesignerItem)CreateDesignerItemWithNewId(null, bItem, guidHelper);
                        if (item != null)
                        {
                            list.Add(item);
                        }
                    }
                }
                foreach (DesignerItem item in list)
                {
                    // This lookup needs the group parent to be among the pasted items. Otherwise
                    // the missing key throws, the catch logs, and the paste stops with the earlier
                    // items already added.
                    if (item.ParentID != Guid.Empty)
                    {
                        item.ParentID = guidHelper[item.ParentID];
                    }
                    // Pasted copies are always unlocked, even if their source was locked.
                    item.VisualizationItem.IsLocked = false;
                    panel.DesignerCanvas.Children.Add(item);
                    panel.DesignerCanvas.VisualizationBlock.VisualizationItems.Add(item.VisualizationItem);
                    foreach (ObjectIdentification identification in item.VisualizationItem.AssignedObjects)
                    {
                        // Each assignment's port is looked up again in the current schema. Ports
                        // not found there are skipped, so the item keeps the assignment entry but
                        // shows no value.
                        PortBase port = Globals.CurrentSchema.FunctionBlock.FindPortRecursive(identification.FBAddress, identification.FunctionBlockGuid);
                        if (port != null)
                        {
                            port.IsUsedOnVisualization = true;
                            DynamicControl control = item.Content as DynamicControl;
                            if (control != null)
                            {
                                control.GetValueFromPort();
                            }
                        }
                    }
                }
                // Only top-level items are selected, and group members are reached through their
                // group.
                foreach (DesignerItem item in list)
                {
                    if (item.ParentID == Guid.Empty)
                    {
                        panel.DesignerCanvas.SelectionService.AddToSelection(item);
                    }
                }
                // BringToFront is raised on the canvas, so it routes to the handler bound in
                // AddDesignerItemCommandBindings when the canvas lies inside the view.
                DesignerCanvas.BringToFront.Execute(null, panel.DesignerCanvas);
                // Each paste of the same element raises both offsets by 10, so the first paste
                // leaves 20 and the next leaves 30.
                documentRoot.Attribute(@"OffsetX").Value = (offsetX + 10).ToString();
                documentRoot.Attribute(@"OffsetY").Value = (offsetY + 10).ToString();

            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.ReadToDesigner.Error"));
            }
        }

        /// <summary>
        /// Reads the clipboard through the Loader. A null element means there is nothing to paste,
        /// and PasteItemsFromClipboard returns.
        /// </summary>
        private void CommandBinding_Paste(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                XElement documentRoot = Loader.OpenFromClipboard();
                PasteItemsFromClipboard(documentRoot, false);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.ReadToDesigner.Error"));
            }
        }

        /// <summary>
        /// Pastes clipboard items into the current panel, giving them new IDs so copies never
        /// collide with their sources. Image and vector files referenced by pasted presenters are
        /// embedded into the schema. Parent links are remapped, and hover links are remapped only
        /// when their target was pasted too. With reAssign, dynamic controls drop all port
        /// assignments. Otherwise, found ports are marked used and their values are loaded later.
        /// Each item gets an undo entry, the top-level items are selected and raised, and the
        /// element with bumped offsets goes back on the clipboard.
        /// </summary>
        internal void PasteItemsFromClipboard(XElement documentRoot, bool reAssign)
        {
            if (documentRoot == null)
            {
                return;
            }
            List<DesignerItem> list = new List<DesignerItem>();
            IEnumerable<XElement> items = documentRoot.Elements("RssDesignerItems").Elements();

            double offsetX = double.Parse(documentRoot.Attribute(@"OffsetX").Value, CultureInfo.InvariantCulture);
            double offsetY = double.Parse(documentRoot.Attribute(@"OffsetY").Value, CultureInfo.InvariantCulture);

            Dictionary<Guid, Guid> guidHelper = new Dictionary<Guid, Guid>();

            foreach (XElement xItem in items)
            {
                VisualizationItem bItem = new VisualizationItem();
                XmlSerializeRss.DeserializeElement(_serializer, xItem, bItem);

                if (bItem != null)
                {
                    DesignerItem item = (DesignerItem)CreateDesignerItemWithNewId(null, bItem, guidHelper);
                    if (item != null)
                    {

                        list.Add(item);
                    }
                }
            }
            // The existing selection is cleared first so that only the pasted items end up
            // selected.
            GetCurrentPanel().DesignerCanvas.SelectionService.ClearSelection();
            foreach (DesignerItem item in list)
            {
                // Image and vector presenters name files in the custom folder. Copying those files
                // into the schema keeps the pasted items working when the schema is opened
                // elsewhere.
                if (item.ContentType == GraficsContentTypes.Image)
                {
                    ImagePresenter presenter = item.Content as ImagePresenter;
                    AddToSchemaImages(presenter.DefaultImage);
                    foreach (ValueToText image in presenter.CustomImages)
                    {
                        AddToSchemaImages(image.Text);
                    }
                }
                else if (item.ContentType == GraficsContentTypes.Vector)
                {
                    SvgPresenter presenter = item.Content as SvgPresenter;
                    AddToSchemaSvg(presenter.DefaultImage);
                    foreach (ValueToText image in presenter.CustomImages)
                    {
                        AddToSchemaSvg(image.Text);
                    }
                }

                if (item.ParentID != Guid.Empty)
                {
                    item.ParentID = guidHelper[item.ParentID];
                }
                // A hover target outside the pasted set keeps its old ID, so it still points to
                // the original item.
                if (item.HoverItemID != Guid.Empty && guidHelper.ContainsKey(item.HoverItemID))
                {
                    item.HoverItemID = guidHelper[item.HoverItemID];
                }
                item.VisualizationItem.IsLocked = false;
                GetCurrentPanel().DesignerCanvas.Children.Add(item);
                GetCurrentPanel().DesignerCanvas.VisualizationBlock.VisualizationItems.Add(item.VisualizationItem);
                if (reAssign)
                {
                    DynamicControl dynamic = item.Content as DynamicControl;
                    if (dynamic != null)
                    {
                        // With reAssign, the control releases its assignments and the list is
                        // emptied, so the copy starts unbound.
                        dynamic.RemoveAssignments(true);
                        item.VisualizationItem.AssignedObjects.Clear();
                    }
                }
                else
                {
                    foreach (ObjectIdentification identification in item.VisualizationItem.AssignedObjects)
                    {
                        PortBase port = Globals.CurrentSchema.FunctionBlock.FindPortRecursive(identification.FBAddress, identification.FunctionBlockGuid);
                        if (port != null)
                        {
                            port.IsUsedOnVisualization = true;
                            DynamicControl control = item.Content as DynamicControl;
                            if (control != null)
                            {
                                // BeginInvoke delays reading the port value until the dispatcher
                                // is free, after the item has been added to the canvas.
                                item.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    control.GetValueFromPort();
                                }));
                            }
                        }
                    }
                }
                // One undo entry is pushed per pasted item, with AddDesignerItemToCurrentPanel as
                // its action and the paste message as its label.
                UndoRedoManager.Instance().Push((i) => AddDesignerItemToCurrentPanel(i), item, "Undo.Message.Paste");
            }
            foreach (DesignerItem item in list)
            {
                if (item.ParentID == Guid.Empty)
                {
                    GetCurrentPanel().DesignerCanvas.SelectionService.AddToSelection(item);
                }
            }
            DesignerCanvas.BringToFront.Execute(null, GetCurrentPanel().DesignerCanvas);
            documentRoot.Attribute(@"OffsetX").Value = (offsetX + 10).ToString();
            documentRoot.Attribute(@"OffsetY").Value = (offsetY + 10).ToString();

            // The updated element is put back under the Xaml format, which is the format
            // CommandBinding_Paste_CanExecute checks, so the next paste sees the raised offsets.
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Xaml, documentRoot);
        }

        /// <summary>
        /// Embeds a file from the custom folder, path relative to that folder, into the schema's
        /// Images as base64. It does nothing if the key is already present or the file is missing.
        /// The entry is stored under the bare file name, and errors are logged.
        /// </summary>
        private void AddToSchemaImages(string name)
        {
            try
            {
                if (Globals.CurrentSchema != null && !Globals.CurrentSchema.Images.ContainsKey(name))
                {
                    string filepath = Path.Combine(Config.FilePath, @"assemble\custom\" + name);
                    if (File.Exists(filepath))
                    {
                        string data = Convert.ToBase64String(File.ReadAllBytes(filepath));
                        Globals.CurrentSchema.Images.Add(Path.GetFileName(filepath), data);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(@"Unable to write custom image into schema", e);
            }
        }

        /// <summary>
        /// Does the same as AddToSchemaImages for the schema's VectorGraphics dictionary.
        /// </summary>
        private void AddToSchemaSvg(string name)
        {
            try
            {
                if (Globals.CurrentSchema != null && !Globals.CurrentSchema.VectorGraphics.ContainsKey(name))
                {
                    string filepath = Path.Combine(Config.FilePath, @"assemble\custom\" + name);
                    if (File.Exists(filepath))
                    {
                        string data = Convert.ToBase64String(File.ReadAllBytes(filepath));
                        Globals.CurrentSchema.VectorGraphics.Add(Path.GetFileName(filepath), data);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(@"Unable to write custom image into schema", e);
            }
        }

        /// <summary>
        /// Enabled when a panel is active and the clipboard holds data in the Xaml format that
        /// PasteItemsFromClipboard writes.
        /// </summary>
        private void CommandBinding_Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = Clipboard.ContainsData(DataFormats.Xaml);
        }

        /// <summary>
        /// SerializeSelection returns null after logging a failure, and in that case the clipboard
        /// is left untouched.
        /// </summary>
        private void CommandBinding_Copy(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> selectedItems = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>();
            var view = SerializeSelection(_serializer, selectedItems);
            if (view != null)
            {
                Saver.SaveToClipboard(view);
            }
        }

        private void CommandBinding_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null || GetCurrentPanel().DesignerCanvas == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.Count() > 0;
        }

        /// <summary>
        /// Builds the clipboard document. The root is named XmlSerializeRss.TypeTagName, it holds a
        /// RssDesignerItems element with one child per item, and OffsetX and OffsetY start at 10.
        /// Both paste methods read exactly this shape. Any exception is logged and yields null.
        /// </summary>
        internal static XElement SerializeSelection(Model.Serializer.SerializeMfc serializer, IEnumerable<DesignerItem> selectedItems)
        {
            try
            {
                XElement items = SerializeItems(serializer, selectedItems);
                var view = new XElement(XmlSerializeRss.TypeTagName);
                view.Add(items);
                view.Add(new XAttribute("OffsetX", (int)10));
                view.Add(new XAttribute("OffsetY", (int)10));
                return view;
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.Designer.Clibboard.Overwrite.Error"));
                return null;
            }
        }

        private static XElement SerializeItems(Model.Serializer.SerializeMfc serializer, IEnumerable<DesignerItem> selectedRssDesignerItems)
        {
            XElement typedView = new XElement("RssDesignerItems");
            foreach (DesignerItem item in selectedRssDesignerItems)
            {
                typedView.Add(SerializeItem(serializer, item));
            }
            return typedView;
        }

        /// <summary>
        /// SaveToVisualizationItem runs first so the serialized data matches the item's current
        /// position, size and settings on screen.
        /// </summary>
        private static XElement SerializeItem(SerializeMfc serializer, DesignerItem item)
        {
            item.SaveToVisualizationItem();
            return XmlSerializeRss.SerializeTypenamedElement(serializer, item.VisualizationItem);
        }

        private void CommandBinding_Delete(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteSelectedItems();
        }

        /// <summary>
        /// Delete, Cut and Copy are enabled when the current canvas has any selection. Copy's check
        /// also serves the rotate commands.
        /// </summary>
        private void CommandBinding_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null || GetCurrentPanel().DesignerCanvas == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.Count() > 0;
        }

        /// <summary>
        /// Deletes the selected items with undo, then clears the selection and asks the canvas to
        /// update z-indexes, since the removed items leave gaps. Errors are logged.
        /// </summary>
        private void DeleteSelectedItems()
        {
            try
            {
                DeleteItems(GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection);
                GetCurrentPanel().DesignerCanvas.SelectionService.ClearSelection();
                GetCurrentPanel().DesignerCanvas.UpdateZIndex();
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.Designer.DeleteVisualizationItem.Error"));
            }
        }

        private void DeleteItems(List<ISelectable> list)
        {
            foreach (DesignerItem item in list.OfType<DesignerItem>())
            {
                DeleteDesignerItem(item);
            }
        }

        /// <summary>
        /// Removes an item without recording undo. The assignment list is read before the
        /// VisualizationItem leaves the block, and is then released through the item before the
        /// item is disposed. Items without a VisualizationItem are only detached and disposed.
        /// </summary>
        public void DeleteDesignerItem(DesignerItem item, DesignerPanel panel)
        {
            panel.DesignerCanvas.Children.Remove(item);
            if (item.VisualizationItem != null)
            {
                var identifications = item.VisualizationItem.AssignedObjects;
                panel.DesignerCanvas.VisualizationBlock.VisualizationItems.Remove(item.VisualizationItem);
                item.RemoveAssignments(identifications);
            }
            item.Dispose();
        }

        /// <summary>
        /// Saves the item's state first, so the undo entry holds its latest position and size. The
        /// undo action re-adds the item to whichever panel is current when the undo runs.
        /// </summary>
        public void DeleteDesignerItem(DesignerItem item)
        {
            item.SaveToVisualizationItem();
            UndoRedoManager.Instance().Push((i) => AddDesignerItemToCurrentPanel(i), item, "Undo.Message.Delete");
            DeleteDesignerItem(item, GetCurrentPanel());
        }

        /// <summary>
        /// Cut is copy followed by delete, and the delete only happens if serialization succeeded.
        /// The sender and args of the delete call are null, which that handler ignores.
        /// </summary>
        private void CommandBinding_Cut(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> selectedItems = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>();
            var view = SerializeSelection(_serializer, selectedItems);
            if (view != null)
            {
                Saver.SaveToClipboard(view);
                CommandBinding_Delete(null, null);
            }
        }

        private void CommandBinding_Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null || GetCurrentPanel().DesignerCanvas == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.Count() > 0;
        }

        #region Alignment

        /// <summary>
        /// Groups the unlocked selected items under a new group item that covers their bounding
        /// rectangle. The group cannot rotate, holds an empty Canvas and gets z-index -10 so it is
        /// drawn behind its members. Its VisualizationItem uses the group's ID, and that ID becomes
        /// each member's ParentID, so the link survives serialization. The group alone is then
        /// selected.
        /// </summary>
        private void CommandBinding_Group(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => i.VisualizationItem.IsLocked == false);
                var rect = RssDesignerCanvas.GetBoundingRectangle(items);

                DesignerItem groupItem = new DesignerItem();
                groupItem.DisableRotate = true;
                groupItem.IsGroup = true;
                groupItem.Width = rect.Width;
                groupItem.Height = rect.Height;
                Canvas.SetLeft(groupItem, rect.Left);
                Canvas.SetTop(groupItem, rect.Top);
                Canvas canvas = new Canvas();
                groupItem.Content = canvas;
                Panel.SetZIndex(groupItem, -10);
                GetCurrentPanel().DesignerCanvas.Children.Add(groupItem);
                groupItem.VisualizationItem = new VisualizationItem(groupItem.ID);
                // The group's bounds are saved into its model item right away, so it serializes
                // correctly even if it is never moved.
                groupItem.SaveToVisualizationItem();
                GetCurrentPanel().DesignerCanvas.VisualizationBlock.VisualizationItems.Add(groupItem.VisualizationItem);

                foreach (DesignerItem item in items)
                {
                    item.ParentID = groupItem.ID;
                }
                GetCurrentPanel().DesignerCanvas.SelectionService.SelectItem(groupItem);
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.GroupItems.Error"));
            }
        }

        /// <summary>
        /// Needs at least two selected items that are not groups. Locked items count here but are
        /// left out when grouping.
        /// </summary>
        private void CommandBinding_Group_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null)
            {
                e.CanExecute = false;
                return;
            }
            int count = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => i.IsGroup == false).Count();
            e.CanExecute = count > 1;
        }

        /// <summary>
        /// For each selected group, it clears ParentID on the selected items that point to that
        /// group. It then removes the group's model item, drops the group from the selection and
        /// from the canvas, and updates z-indexes. The groups are read into an array first, because
        /// the selection changes inside the loop.
        /// </summary>
        private void CommandBinding_Ungroup(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                DesignerItem[] groups = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => i.IsGroup).ToArray();
                for (int i = 0; i < groups.Length; i++)
                {
                    var group = groups[i];
                    foreach (DesignerItem item in GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(d => d.ParentID == group.ID))
                    {
                        item.ParentID = Guid.Empty;
                    }
                    GetCurrentPanel().DesignerCanvas.VisualizationBlock.VisualizationItems.Remove(group.VisualizationItem);
                    GetCurrentPanel().DesignerCanvas.SelectionService.RemoveFromSelection(group);
                    GetCurrentPanel().DesignerCanvas.Children.Remove(group);
                    GetCurrentPanel().DesignerCanvas.UpdateZIndex();
                }
            }
            catch (Exception)
            {
                Log.Error(Globals.GetResourceValue("UI.VisualDesignerView.UngroupItems.Error"));
            }
        }

        private void CommandBinding_Ungroup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null)
            {
                e.CanExecute = false;
                return;
            }
            IEnumerable<DesignerItem> selection = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => i.IsGroup);
            e.CanExecute = selection.Count() > 0;
        }

        /// <summary>
        /// Moves each selected element up by one z-index, starting with the highest, and swaps it
        /// with the element that held the target index. The cap of count - 1 - index keeps
        /// already-top elements in place. For example, with four children and selected z 3 and 1, z
        /// 3 stays at 3, and z 1 moves to 2 while the element at 2 drops to 1.
        /// </summary>
        private void CommandBinding_BringForward(object sender, ExecutedRoutedEventArgs e)
        {
            List<UIElement> selectedElementList = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OrderByDescending(i => i.ZIndex).Select(i => (UIElement)i).ToList();
            int canvasChildCount = GetCurrentPanel().DesignerCanvas.Children.Count;
            for (int index = 0; index < selectedElementList.Count; index++)
            {
                int oldIndex = Panel.GetZIndex(selectedElementList[index]);
                int newIndex = Math.Min(canvasChildCount - 1 - index, oldIndex + 1);

                if (oldIndex != newIndex)
                {
                    Panel.SetZIndex(selectedElementList[index], newIndex);

                    foreach (UIElement item in GetCurrentPanel().DesignerCanvas.Children.OfType<UIElement>().Where(i => Panel.GetZIndex(i) == newIndex))
                    {
                        if (item == selectedElementList[index])
                        {
                            continue;
                        }
                        Panel.SetZIndex(item, oldIndex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reorder commands and SelectAll only need an active panel. An empty selection simply
        /// leaves nothing to do.
        /// </summary>
        private void CommandBinding_Arrange_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        /// <summary>
        /// Renumbers all children in their current z order. Unselected children get 0, 1, 2 and so
        /// on, and selected ones fill the top slots from count minus selection size. For example,
        /// with five children and two selected, the unselected ones get 0 to 2 and the selected
        /// ones get 3 and 4, keeping their relative order.
        /// </summary>
        private void CommandBinding_BringToFront(object sender, ExecutedRoutedEventArgs e)
        {
            List<UIElement> selectedElementList = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OrderBy(i => i.ZIndex).Select(i => (UIElement)i).ToList();
            List<UIElement> otherElementList = GetCurrentPanel().DesignerCanvas.Children.Cast<UIElement>().OrderBy(i => Panel.GetZIndex(i)).Select(i => (UIElement)i).ToList();
            int offsetZIndex = 0;
            int selectedZIndex = 0;
            foreach (UIElement item in otherElementList)
            {
                if (selectedElementList.Contains(item))
                {
                    int currentIndex = Panel.GetZIndex(item);
                    Panel.SetZIndex(item, (otherElementList.Count - selectedElementList.Count) + (selectedZIndex++));
                }
                else
                {
                    Panel.SetZIndex(item, offsetZIndex++);
                }
            }
        }

        /// <summary>
        /// Mirrors BringForward from the bottom. Selected elements are processed in ascending z
        /// order, and each drops one index but never below its rank in the selection. For example,
        /// selected z 0 and 2 give 0 unchanged, and 2 moves to 1 while the element at 1 rises to 2.
        /// </summary>
        private void CommandBinding_SendBackward(object sender, ExecutedRoutedEventArgs e)
        {
            List<UIElement> selectedElementList = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OrderBy(i => i.ZIndex).Select(i => (UIElement)i).ToList();
            int canvasChildCount = GetCurrentPanel().DesignerCanvas.Children.Count;
            for (int index = 0; index < selectedElementList.Count; index++)
            {
                int oldIndex = Panel.GetZIndex(selectedElementList[index]);
                int newIndex = Math.Max(index, oldIndex - 1);

                if (oldIndex != newIndex)
                {
                    Panel.SetZIndex(selectedElementList[index], newIndex);

                    foreach (UIElement item in GetCurrentPanel().DesignerCanvas.Children.OfType<UIElement>().Where(i => Panel.GetZIndex(i) == newIndex))
                    {
                        if (item == selectedElementList[index])
                        {
                            continue;
                        }
                        Panel.SetZIndex(item, oldIndex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers children so selected ones take 0 to k - 1 in their old order and the rest
        /// follow from k. Every canvas child is cast to DesignerItem here.
        /// </summary>
        private void CommandBinding_SendToBack(object sender, ExecutedRoutedEventArgs e)
        {
            List<UIElement> selectedElementList = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OrderBy(i => i.ZIndex).Select(i => (UIElement)i).ToList();
            List<DesignerItem> otherElementList = GetCurrentPanel().DesignerCanvas.Children.Cast<UIElement>().OrderBy(i => Panel.GetZIndex(i)).Select(i => (DesignerItem)i).ToList();
            int rightOffsetZIndex = 0;
            int offsetZIndex = 0;
            foreach (var item in otherElementList)
            {
                if (selectedElementList.Contains(item))
                {
                    Panel.SetZIndex(item, offsetZIndex++);
                }
                else
                {
                    Panel.SetZIndex(item, selectedElementList.Count + rightOffsetZIndex++);
                }
            }
        }

        /// <summary>
        /// Alignment and distribution only need an active panel. The handlers themselves require at
        /// least two items that are not groups.
        /// </summary>
        private void CommandBinding_Align_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        /// <summary>
        /// Aligns left edges to the first item in selection order, not to the leftmost item. For
        /// example, a first left of 40 and an item left of 100 give a shift of -60, applied to
        /// every member GetGroupMembers returns for that item. Each undo entry captures the
        /// original left, while its top is read when the undo runs.
        /// </summary>
        private void CommandBinding_AlignLeft(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup);
            if (items.Count() > 1)
            {
                double firstLeft = Canvas.GetLeft(items.First());
                foreach (var item in items)
                {
                    var diff = firstLeft - Canvas.GetLeft(item);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        double originalLeft = Canvas.GetLeft(child);
                        UndoRedoManager.Instance().Push((i) => DesignerGlobals.MoveItemWithUndo(i, originalLeft, Canvas.GetTop(child)), child, "Undo.Message.Move");
                        Canvas.SetLeft(child, Canvas.GetLeft(child) + diff);
                    }
                }
            }
        }

        /// <summary>
        /// Centers use ActualWidth. For example, a first item at left 0 and width 100 has center
        /// 50, and an item at left 200 and width 40 has center 220, so it moves by -170 to left 30.
        /// </summary>
        private void CommandBinding_AlignHorizontalCenters(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup);
            if (items.Count() > 1)
            {
                double firstCenter = Canvas.GetLeft(items.First()) + (items.First().ActualWidth / 2);
                foreach (var item in items)
                {
                    var diff = firstCenter - (Canvas.GetLeft(item) + item.ActualWidth / 2);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        double originalLeft = Canvas.GetLeft(child);
                        UndoRedoManager.Instance().Push((i) => DesignerGlobals.MoveItemWithUndo(i, originalLeft, Canvas.GetTop(child)), child, "Undo.Message.Move");
                        Canvas.SetLeft(child, Canvas.GetLeft(child) + diff);
                    }
                }
            }
        }

        /// <summary>
        /// Aligns right edges: left plus ActualWidth, matched to the first selected item.
        /// </summary>
        private void CommandBinding_AlignRight(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup);
            if (items.Count() > 1)
            {
                double firstRight = Canvas.GetLeft(items.First()) + items.First().ActualWidth;
                foreach (var item in items)
                {
                    var diff = firstRight - (Canvas.GetLeft(item) + item.ActualWidth);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        double originalLeft = Canvas.GetLeft(child);
                        UndoRedoManager.Instance().Push((i) => DesignerGlobals.MoveItemWithUndo(i, originalLeft, Canvas.GetTop(child)), child, "Undo.Message.Move");
                        Canvas.SetLeft(child, Canvas.GetLeft(child) + diff);
                    }
                }
            }
        }

        private void CommandBinding_Distribute_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetCurrentPanel() == null)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        /// <summary>
        /// Sorts items by left edge and spaces them evenly between the leftmost left and the
        /// rightmost right. The gap is the free width divided by (n - 1) and clamped at 0, so
        /// overlapping items are packed edge to edge. For example, lefts 0, 50 and 200 with widths
        /// 20, 20 and 40 give a span of 240, widths of 80 and a gap of 80, which places them at 0,
        /// 100 and 200. No undo entries are recorded.
        /// </summary>
        private void CommandBinding_DistributeHorizontal(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup).Select(i => new { Item = i, X = Canvas.GetLeft(i) }).OrderBy(i => i.X).Select(i => i.Item);
            if (items.Count() > 1)
            {
                double xMin = double.MaxValue;
                double xMax = double.MinValue;
                double widthSum = 0;
                foreach (DesignerItem item in items)
                {
                    xMin = Math.Min(xMin, Canvas.GetLeft(item));
                    xMax = Math.Max(xMax, Canvas.GetLeft(item) + item.ActualWidth);
                    widthSum += item.ActualWidth;
                }
                double space = Math.Max(0, (xMax - xMin - widthSum) / (items.Count() - 1));
                double nextX = Canvas.GetLeft(items.First());

                foreach (var item in items)
                {
                    double diff = nextX - Canvas.GetLeft(item);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        Canvas.SetLeft(child, Canvas.GetLeft(child) + diff);
                    }
                    nextX += item.ActualWidth + space;
                }
            }
        }

        /// <summary>
        /// Aligns bottom edges: top plus ActualHeight, matched to the first selected item. Undo
        /// keeps the original top.
        /// </summary>
        private void CommandBinding_AlignBottom(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup);
            if (items.Count() > 1)
            {
                double firstBottom = Canvas.GetTop(items.First()) + items.First().ActualHeight;
                foreach (var item in items)
                {
                    var diff = firstBottom - (Canvas.GetTop(item) + item.ActualHeight);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        double originalTop = Canvas.GetTop(child);
                        UndoRedoManager.Instance().Push((i) => DesignerGlobals.MoveItemWithUndo(i, Canvas.GetLeft(child), originalTop), child, "Undo.Message.Move");
                        Canvas.SetTop(child, Canvas.GetTop(child) + diff);
                    }
                }
            }
        }

        /// <summary>
        /// Aligns the vertical midpoints, top plus half of ActualHeight, with those of the first
        /// selected item.
        /// </summary>
        private void CommandBinding_AlignVerticalCenters(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup);
            if (items.Count() > 1)
            {
                double firstCenter = Canvas.GetTop((items.First())) + (items.First().ActualHeight / 2);
                foreach (var item in items)
                {
                    var diff = firstCenter - (Canvas.GetTop(item) + item.ActualHeight / 2);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        double originalTop = Canvas.GetTop(child);
                        UndoRedoManager.Instance().Push((i) => DesignerGlobals.MoveItemWithUndo(i, Canvas.GetLeft(child), originalTop), child, "Undo.Message.Move");
                        Canvas.SetTop(child, Canvas.GetTop(child) + diff);
                    }
                }
            }
        }

        /// <summary>
        /// Aligns top edges with the first selected item. Its undo entries capture the original top
        /// and read left when the undo runs.
        /// </summary>
        private void CommandBinding_AlignTop(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup);
            if (items.Count() > 1)
            {
                double firstTop = Canvas.GetTop(items.First());
                foreach (var item in items)
                {
                    var diff = firstTop - Canvas.GetTop(item);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        double originalTop = Canvas.GetTop(child);
                        UndoRedoManager.Instance().Push((i) => DesignerGlobals.MoveItemWithUndo(i, Canvas.GetLeft(child), originalTop), child, "Undo.Message.Move");
                        Canvas.SetTop(child, Canvas.GetTop(child) + diff);
                    }
                }
            }
        }

        /// <summary>
        /// Does the vertical version of DistributeHorizontal: it sorts by top and spaces the items
        /// evenly between the highest top and the lowest bottom, with the gap clamped at 0.
        /// </summary>
        private void CommandBinding_DistributeVertical(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<DesignerItem> items = GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>().Where(i => !i.IsGroup).Select(i => new { Item = i, Y = Canvas.GetTop(i) }).OrderBy(i => i.Y).Select(i => i.Item);
            if (items.Count() > 1)
            {
                double yMin = double.MaxValue;
                double yMax = double.MinValue;
                double heightSum = 0;
                foreach (DesignerItem item in items)
                {
                    yMin = Math.Min(yMin, Canvas.GetTop(item));
                    yMax = Math.Max(yMax, Canvas.GetTop(item) + item.ActualHeight);
                    heightSum += item.ActualHeight;
                }
                double space = Math.Max(0, (yMax - yMin - heightSum) / (items.Count() - 1));
                double nextY = Canvas.GetTop(items.First());

                foreach (var item in items)
                {
                    double diff = nextY - Canvas.GetTop(item);
                    foreach (DesignerItem child in GetCurrentPanel().DesignerCanvas.SelectionService.GetGroupMembers(item))
                    {
                        Canvas.SetTop(child, Canvas.GetTop(child) + diff);
                    }
                    nextY += item.ActualHeight + space;
                }
            }
        }

        private void CommandBinding_Rotate_Left(object sender, ExecutedRoutedEventArgs e)
        {
            Rotation(-90);
        }

        private void CommandBinding_Rotate_Right(object sender, ExecutedRoutedEventArgs e)
        {
            Rotation(+90);
        }

        /// <summary>
        /// Adds the angle to each unlocked, rotatable selected item's stored angle, with no
        /// wrapping, so 270 plus 90 gives 360. Non-dynamic content and the listed value controls
        /// rotate the whole item around its center. Other dynamic controls rotate their inner
        /// PART_GRID when they have one, so the item frame stays unrotated. The new total is stored
        /// and measure is invalidated so layout picks up the new bounds.
        /// </summary>
        private void Rotation(double angle)
        {
            // The filter uses the core DesignerItem type, and the foreach then casts each entry to
            // RssDesignerItem.
            foreach (DesignerItem item in GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<Lorralor.Core.Designer.DesignerItem>())
            {
                if (!item.VisualizationItem.IsLocked && !item.DisableRotate)
                {
                    // The angle is computed before a missing transform resets RotateInitialAngle
                    // to 0, so that reset does not change the result.
                    var changedAngle = item.RotateInitialAngle + Math.Round(angle, 0);

                    DynamicControl control = item.Content as DynamicControl;

                    if (control == null
                        || control is ValueArea
                        || control is SensorValueBoxV3 || control is Modus
                        || control is ValueButton
                        || control is ValuePolygon
                        || control is ValueDisplay)
                    {
                        RotateTransform rotation = item.RenderTransform as RotateTransform;
                        if (rotation == null)
                        {
                            item.RenderTransform = new RotateTransform(0);
                            item.RotateInitialAngle = 0;
                            item.RenderTransformOrigin = new Point(0.5, 0.5);
                            rotation = item.RenderTransform as RotateTransform;
                        }

                        rotation.Angle = changedAngle;
                    }
                    else
                    {
                        Grid grid = control.FindName("PART_GRID") as Grid;
                        if (grid == null)
                        {
                            RotateTransform rotation = item.RenderTransform as RotateTransform;
                            if (rotation == null)
                            {
                                item.RenderTransform = new RotateTransform(0);
                                item.RotateInitialAngle = 0;
                                item.RenderTransformOrigin = new Point(0.5, 0.5);
                                rotation = item.RenderTransform as RotateTransform;
                            }

                            rotation.Angle = changedAngle;
                        }
                        else
                        {
                            RotateTransform rotation = grid.RenderTransform as RotateTransform;
                            if (rotation == null)
                            {
                                grid.RenderTransform = new RotateTransform(0);
                                grid.RenderTransformOrigin = new Point(0.5, 0.5);
                                item.RotateInitialAngle = 0;
                                rotation = grid.RenderTransform as RotateTransform;
                            }

                            rotation.Angle = changedAngle;
                        }
                    }

                    item.RotateInitialAngle = changedAngle;

                    item.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Also reached by Ctrl+A, the gesture Initialize adds to the SelectAll command.
        /// </summary>
        private void CommandBinding_SelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            this.GetCurrentPanel().DesignerCanvas.SelectionService.SelectAll();
        }

        #endregion Alignment

        #endregion Commands

        /// <summary>
        /// Returns the current panel's selected items of type T only when ChangeAll or the argument
        /// is set. Otherwise it returns null, not an empty list. It goes through
        /// DesignerGlobals.VisualDesignerViewModel, not through this instance.
        /// </summary>
        internal static List<T> GetSelectedItemsOfType<T>(bool all)
        {
            if (ChangeAll || all)
            {
                return Designer.DesignerGlobals.VisualDesignerViewModel.GetCurrentPanel().DesignerCanvas.SelectionService.CurrentSelection.OfType<T>().ToList();
            }
            return null;
        }

        /// <summary>
        /// Raises both notifications because OverviewVisibility is computed from the same field.
        /// </summary>
        public Visibility SystemVisibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged(nameof(SystemVisibility));
                OnPropertyChanged(nameof(OverviewVisibility));
            }
        }

        /// <summary>
        /// Is the inverse of SystemVisibility: Visible gives Collapsed, and Hidden or Collapsed
        /// gives Visible.
        /// </summary>
        public Visibility OverviewVisibility
        {
            get
            {
                if (_visibility == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads only the first panel's leftGuideLine and reports false when no panel is open.
        /// </summary>
        public bool IsGridVisible
        {
            get
            {
                if (_panels.Count < 1)
                {
                    return false;
                }
                return _panels[0].leftGuideLine.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Stores the spacing statically, so later panels use it too, and resizes the tile of every
        /// open grid brush. For example, 20 gives a 20 x 20 viewport.
        /// </summary>
        public void SetGridLineDistance(ushort distance)
        {
            GridDistance = distance;

            foreach (DesignerPanel panel in _panels)
            {
                panel.gridBrush.Viewport = new Rect(0, 0, GridDistance, GridDistance);
            }
        }

        /// <summary>
        /// Shows the ruler grid and both boundary lines on every open panel.
        /// </summary>
        public void ShowGridLines()
        {
            foreach (DesignerPanel panel in _panels)
            {
                panel.rulerGrid.Visibility = Visibility.Visible;
                panel.leftBoundaryLine.Visibility = Visibility.Visible;
                panel.rightBoundaryLine.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hidden keeps the elements' layout space, unlike Collapsed, so the panel does not shift
        /// when they disappear.
        /// </summary>
        public void HideGridLines()
        {
            foreach (DesignerPanel panel in _panels)
            {
                panel.rulerGrid.Visibility = Visibility.Hidden;
                panel.leftBoundaryLine.Visibility = Visibility.Hidden;
                panel.rightBoundaryLine.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The global flag is set before the loop, so each item's UpdateContextMenuPopupVisibility
        /// reads the new value.
        /// </summary>
        public void ShowDetailInfo()
        {
            DesignerGlobals.IsDetailsInfoVisible = true;
            foreach (DesignerPanel panel in _panels)
            {
                if (panel != null)
                {
                    foreach (DesignerItem item in panel.DesignerCanvas.Children.OfType<DesignerItem>())
                    {
                        item.UpdateContextMenuPopupVisibility();
                    }
                }
            }
        }

        public void HideDetailInfo()
        {
            DesignerGlobals.IsDetailsInfoVisible = false;
            foreach (DesignerPanel panel in _panels)
            {
                if (panel != null)
                {
                    foreach (DesignerItem item in panel.DesignerCanvas.Children.OfType<DesignerItem>())
                    {
                        item.HideContextMenuPopup();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the global flag and then applies the current view filter to the active panel again
        /// so popups follow it. Other panels are updated when they next get a filter.
        /// </summary>
        public void ShowPopUps()
        {
            DesignerGlobals.HidePopups = false;
            if (GetCurrentPanel() != null)
            {
                GetCurrentPanel().DesignerCanvas.SetVisibility(DesignerGlobals.CurrentViewType);
            }
        }

        public void HidePopUps()
        {
            DesignerGlobals.HidePopups = true;
            if (GetCurrentPanel() != null)
            {
                GetCurrentPanel().DesignerCanvas.SetVisibility(DesignerGlobals.CurrentViewType);
            }
        }

        /// <summary>
        /// Target of the paste and delete undo entries. It adds the item to the panel that is
        /// current when the undo runs.
        /// </summary>
        private void AddDesignerItemToCurrentPanel(DesignerItem e)
        {
            GetCurrentPanel().DesignerCanvas.AddDesignerItem(e);
        }

        public bool IsInitialized { get => _isInitialized; }

        /// <summary>
        /// Runs once per instance. In design mode no bindings are added, because the main window is
        /// not there. Ctrl+A is added to the static SelectAll command, so all instances share that
        /// gesture.
        /// </summary>
        public void Initialize()
        {
            if (!IsInitialized)
            {
                if (!Globals.IsDesignMode)
                {
                    AddCommandBindings();
                    DesignerCanvas.SelectAll.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Control));
                }
                _isInitialized = true;
            }
        }

        public void Dispose()
        {

        }
    }
}
