/*
 * Builds the containers of a property designer. One method finds a named panel in a host panel, or
 * creates a StackPanel for it, wrapped in a titled Expander. The other builds a designer canvas
 * whose scale follows the "Value" property of a zoom object. Lookups go by name through the
 * logical tree, so a later call with the same panel name returns the existing panel instead of
 * adding another.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Lorralor.Core.Designer;
using Lorralor.Assemble.View.Common;

namespace Lorralor.Assemble.ViewModel.Common.Designer
{
    public class PropertyPanelFactory
    {
        public static Panel GetOrCreatePanel(Panel hostpanel, string panelName, string groupHeader)
        {
            // The expander's name is derived from the panel name, so "General" is looked up and
            // created as "General_container".
            var name = string.Format("{0}_container", panelName);

            var panel = LogicalTreeHelper.FindLogicalNode(hostpanel, panelName) as Panel;
            var expander = LogicalTreeHelper.FindLogicalNode(hostpanel, name) as Expander;

            // A new expander starts expanded and docks to the top, which takes effect when the
            // host is a DockPanel.
            if (expander == null)
            {
                expander = new Expander();
                expander.Name = name;
                expander.Header = groupHeader;
                expander.IsExpanded = true;
                expander.SetValue(DockPanel.DockProperty, Dock.Top);
            }
            else
            {
                // A found expander may have been hidden earlier, so it is made visible again
                // before it is reused.
                expander.Visibility = Visibility.Visible;
            }

            // A new panel is placed inside the expander, and the expander is added to the host's
            // children here.
            if (panel == null)
            {
                panel = new StackPanel();
                panel.Name = panelName;
                expander.Content = panel;
                hostpanel.Children.Add(expander);
            }

            return panel;
        }

        public static T GetOrCreatePanel<T>(string name, object zoomObject) where T : DesignerCanvas, new()
        {
            // One ScaleTransform is bound on both axes to the same "Value" with converter
            // parameter "100", so zooming keeps the aspect ratio.
            var binding = new System.Windows.Media.ScaleTransform();
            BindingFactory.Bind("Value", zoomObject, binding, System.Windows.Media.ScaleTransform.ScaleXProperty, new Lorralor.Assemble.View.Common.Converter.DivideValueConverter(), "100");
            BindingFactory.Bind("Value", zoomObject, binding, System.Windows.Media.ScaleTransform.ScaleYProperty, new Lorralor.Assemble.View.Common.Converter.DivideValueConverter(), "100");
            T rootCanvas = new T();
            rootCanvas.Focusable = true;
            rootCanvas.Name = name;
            rootCanvas.Margin = new Thickness(10);
            rootCanvas.FocusVisualStyle = null;
            // As a resource reference, the context menu is looked up by key at run time and
            // follows later changes to that resource.
            rootCanvas.SetResourceReference(DesignerCanvas.ContextMenuProperty, "CanvasContextMenu");
            rootCanvas.LayoutTransform = binding;
            return rootCanvas;
        }
    }
}
