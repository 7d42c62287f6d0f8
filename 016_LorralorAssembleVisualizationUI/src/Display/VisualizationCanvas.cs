/*
 * WPF canvas that builds its children from a Visualizationblock and can show or hide items marked
 * for expert mode. LoadFromVisualizationBlock filters items by target, builds each through
 * FillDesignerItem and then sizes the canvas. When the block has no resolution, the size comes
 * from the extents that FillDesignerItem records in _maxTop and _maxWidth, so those must be
 * gathered before sizing. ShowHideExpertItems re-applies DisplayGlobals.IsExpertMode to the stored
 * expert items after a mode change. Dispose disposes the canvas items and the Visualization and
 * clears the Visualization reference, which leaves the canvas unusable for loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorralor.Assemble.View.Visualization.Grafics;
using Lorralor.Assemble.View.Visualization.Grafics.Dynamic;
using Lorralor.Assemble.Visualization.UI.Properties;
using Lorralor.Assemble.Visualization.UI.Utilities;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Visualization.UI.Display
{
    /// <summary>
    /// Canvas whose children are VisualizationCanvasItem controls placed with Canvas Left, Top and
    /// ZIndex taken from the model items.
    /// </summary>
    public class VisualizationCanvas : Canvas, IDisposable
    {
        #region variables

        /// <summary>
        /// expert userfilter items
        /// </summary>
        public List<ContentControl> ExpertItems = new List<ContentControl>();

        /// <summary>
        /// expert userfilter items are visble
        /// </summary>
        List<VisualizationCanvasItem> ExpertItemsVisible = new List<VisualizationCanvasItem>();

        #endregion

        public VisualizationCanvas()
        {

        }

        #region public interface

        /// <summary>
        /// Visualization
        /// </summary>
        public Visualizationblock Visualization { get; set; }

        #endregion

        #region method

        /// <summary>
        /// show or hide expert items 'bout mode changes
        /// </summary>
        public void ShowHideExpertItems()
        {
            // Reads the global expert flag once per item, so every stored expert item ends up
            // visible or collapsed together.
            foreach (ContentControl item in ExpertItems)
            {
                if(DisplayGlobals.IsExpertMode)
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }              
            }
        }

        /// <summary>
        /// Load canvas content from GraficsFunctionblock
        /// </summary>
        public int LoadFromVisualizationBlock()
        {
            // Previous children are removed before the rebuild, and the return value counts only
            // the items added in this call.
            Children.Clear();
            var count = 0;

            foreach (var item in Visualization.VisualizationItems)
            {
                // The controller visualization setting chooses the flag that must be set:
                // VisibleTouch for the controller display, VisiblePC otherwise.
                if((Settings.Default.IsControllerVisu && item.VisibleTouch) || (!Settings.Default.IsControllerVisu && item.VisiblePC))
                {
                    var elem = FillDesignerItem(item);

                    if(item.VisibleExpert)
                    {
                        // Expert items are remembered so ShowHideExpertItems can toggle them
                        // later, and they start collapsed outside expert mode.
                        ExpertItems.Add(elem);

                        if(!DisplayGlobals.IsExpertMode)
                        {                            
                            elem.Visibility = Visibility.Collapsed;
                        }
                    }

                    Children.Add(elem);

                    ++count;
                }
            }

            // Both resolution values must be present; a resolution of 1024 by 768 yields a canvas
            // 1018 wide and 760 high.
            if (Visualization.ResolutionHeight != null && Visualization.ResolutionWidth != null)
            {
                Height = Visualization.ResolutionHeight.Value - 8;
                Width = Visualization.ResolutionWidth.Value - 6;

            }
            else
            {
                // Without a resolution, the size is the largest item extent plus 20, e.g. an item
                // at Top 100 with Height 50 gives Height 170.
                Height = _maxTop + 20;
                Width = _maxWidth + 20;
            }

            return count;
        }

        double _maxTop;
        double _maxWidth;

        /// <summary>
        /// Fill designer item
        /// </summary>
        public ContentControl FillDesignerItem(Visualizationitem visualizationItem)
        {
            // Builds one canvas item from a model item; on any failure it shows an error naming
            // the content type and still returns the item as far as it was filled.
            var item = new VisualizationCanvasItem();

            try
            {
                // Negative sizes are skipped, leaving the item's width or height unset.
                if(visualizationItem.Width >= 0)
                    item.Width = visualizationItem.Width;

                if(visualizationItem.Height >= 0)
                    item.Height = visualizationItem.Height;

                SetLeft(item, visualizationItem.Left);
                SetTop(item, visualizationItem.Top);
                SetZIndex(item, visualizationItem.ZIndex);
                item.VisualizationItem = visualizationItem;

                // Bottom and right edges are tracked for the fallback canvas size in
                // LoadFromVisualizationBlock.
                if (visualizationItem.Top + visualizationItem.Height > _maxTop)
                {
                    _maxTop = visualizationItem.Top + visualizationItem.Height;
                }

                if (visualizationItem.Left + visualizationItem.Width > _maxWidth)
                {
                    _maxWidth = visualizationItem.Left + visualizationItem.Width;
                }

                // Group items get no content from the factory; other items get content created
                // from their numeric content type.
                if(!visualizationItem.IsGroup)
                {
                    item.Content = GraficsContentFactory.CreateContent((GraficsContentTypes)visualizationItem.ContentType);
                }

                var dyCont = item.Content as DynamicControl;
                if (dyCont != null)
                {
                    dyCont.SetSchema(item.VisualizationItem.Visualizationblock.Schema);
                    dyCont.ModusIndex = visualizationItem.ModusIndex;
                    dyCont.ModusIndexierung = visualizationItem.ModusIndexierung;
                    dyCont.AssignedObjects.Clear();

                    foreach (var id in visualizationItem.AssignedObjects)
                    {
                        // An id with a control system GUID sets CSID, FBID and PortAddress, so
                        // with several such ids the last one wins; ids without it go into
                        // AssignedObjects.
                        if (!string.IsNullOrEmpty(id.ControlSystemGuid))
                        {
                            dyCont.CSID = id.ControlSystemGuid;
                            dyCont.FBID = id.FunctionBlockGuid;
                            dyCont.PortAddress = (int)id.FBAddress;
                        }
                        else
                        {
                            dyCont.AssignedObjects.Add(id);
                        }
                    }

                    dyCont.AssignedConnectors.Clear();
                    foreach (var con in visualizationItem.AssignedConnectors)
                    {
                        // Connectors are added only once, even if the model lists one twice.
                        if (!dyCont.AssignedConnectors.Contains(con))
                        {
                            dyCont.AssignedConnectors.Add(con);
                        }
                    }

                    RotateTransform rot = null;
                    // These control types rotate as a whole canvas item around its center; other
                    // dynamic controls rotate only their inner "graficGrid", and stay unrotated if
                    // it is missing.
                    if (dyCont is ValueArea || dyCont is SensorValueBoxV3 || dyCont is Modus || dyCont is ValueButton || dyCont is ValuePolygon)
                    {
                        rot = item.RenderTransform as RotateTransform;
                        item.RenderTransformOrigin = new Point(0.5, 0.5);
                        if (rot == null)
                        {
                            item.RenderTransform = new RotateTransform();
                            rot = item.RenderTransform as RotateTransform;
                        }

                        rot.Angle = visualizationItem.Rotation;
                    }
                    else
                    { 
                        var grid = (Grid)dyCont.FindName("graficGrid");
                        if (grid != null)
                        {
                            grid.RenderTransformOrigin = new Point(0.5, 0.5);
                            rot = grid.RenderTransform as RotateTransform;
                            if (rot == null)
                            {
                                grid.RenderTransform = new RotateTransform();
                                rot = grid.RenderTransform as RotateTransform;
                            }

                            rot.Angle = visualizationItem.Rotation;
                        }
                    }
                }
                else
                {
                    // Content that is not dynamic is rotated as a whole item around its center.
                    var rot = item.RenderTransform as RotateTransform;
                    item.RenderTransformOrigin = new Point(0.5, 0.5);
                    if (rot == null)
                    {
                        item.RenderTransform = new RotateTransform();
                        rot = item.RenderTransform as RotateTransform;
                    }

                    rot.Angle = visualizationItem.Rotation;
                }

                //Neuen Bildinhalt prüfen
                if (!string.IsNullOrEmpty(visualizationItem.ImageData))
                {
                    // Base64 image data assumes the content is an Image; any other content throws
                    // and ends in the error message below.
                    var img = (Image) item.Content;
                    using (var strm = new MemoryStream(Convert.FromBase64String(visualizationItem.ImageData)))
                    {
                        img.Source = LocalAppFolderUtility.CreateBitmapImageFromStream(strm);
                    }
                }

                // benutzerdefinierte Objekte
                var customObjects = item.Content as ICustomObjects;
                if (customObjects != null)
                {
                    try
                    {
                        var bytes = visualizationItem.CustomObjectsBytes.Clone();

                        // Schemas with Version above 14 are deserialized with the flag set, e.g.
                        // version 15 gives true and version 14 gives false.
                        var isiOsVersion = Visualization.Schema.Version > 14;
                        customObjects.DeserializeObjects(isiOsVersion, bytes);
                    }
                    catch (Exception)
                    {
                        // A failure here only logs a warning, so the item is still returned
                        // without its custom objects.
                        Log.Warn(Globals.GetResourceValue("Lorralor.Assemble.Messages.CustomObjectsLoadFailed"));
                    }

                }
            }
            catch (Exception)
            {
                MessageBox.Show(
                    string.Format(Globals.GetResourceValue("Lorralor.Assemble.Visualization.UI.Error1"),
                        ((GraficsContentTypes)visualizationItem.ContentType)), Globals.GetResourceValue("Lorralor.Assemble.Visualization.UI.ErrorTitleDisplay"), MessageBoxButton.OK);
            }

            return item;
        }

        #endregion

        /// <summary>
        /// After Dispose, Visualization is null, so LoadFromVisualizationBlock cannot run again
        /// until a new block is assigned.
        /// </summary>
        public void Dispose()
        {
            ExpertItems.Clear();
            
            // ToList takes a snapshot before each item is disposed, and Children.Clear removes
            // them afterwards.
            foreach (var canvasItem in Children.OfType<VisualizationCanvasItem>().ToList())
            {
                canvasItem.Dispose();
            }

            Children.Clear();
            Visualization.Dispose();
            Visualization = null;
        }
    }
}
