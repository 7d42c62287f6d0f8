/*
 * Builds layout rows for property editors. A row pairs a Label with an editor control, lines up
 * one or two controls with a gap, or is simply empty. Each row is a fresh instance of the
 * requested Panel type, and a StackPanel is laid out horizontally unless an orientation is given.
 * Other panel types keep their own layout.
 */
using System.Windows.Controls;

using System.Windows;

namespace Lorralor.Assemble.ViewModel.Common.Designer
{
    public class PropertyRowFactory
    {
        public static T GetRow<T>(string name, FrameworkElement propertyControl) where T : Panel, new()
        {
            // The label text comes from Globals.GetPropertyLabel for the property name.
            return GetRow<T>(name, propertyControl, Globals.GetPropertyLabel(name), string.Empty);
        }
     
        public static T GetRow<T>(string name, FrameworkElement propertyControl, string label) where T : Panel, new()
        {
            return GetRow<T>(name, propertyControl, label, string.Empty);
        }

        public static T GetRow<T>(string name, FrameworkElement propertyControl, string label, string labelExtension) where T : Panel, new()
        {
            var row = new T();
            if (row is StackPanel)
            {
                (row as StackPanel).Orientation = Orientation.Horizontal;
            }

            Label propertyLabel;

            // A null or empty label falls back to the property name, so the label always shows
            // some text.
            if (string.IsNullOrEmpty(label))
            {
                // The label control is named "PropertyLabel" plus the property name, for example
                // "PropertyLabelSpeed".
                propertyLabel = PropertyControlFactory.GetControl<Label>(string.Format("PropertyLabel{0}", name), name, 113);
            }
            else
            {
                propertyLabel = PropertyControlFactory.GetControl<Label>(string.Format("PropertyLabel{0}", name), label, 113);
            }

            
            if (!string.IsNullOrEmpty(labelExtension))
            {
                // The extension is placed in front of the label with a space, so label "Speed" and
                // extension "Max" give "Max Speed".
                propertyLabel.Content = labelExtension + " " + propertyLabel.Content?.ToString();
            }

            // The tooltip repeats the final label text, extension included.
            propertyLabel.ToolTip = propertyLabel.Content;
            // The label is added before the editor, so it sits to the left in a horizontal row.
            row.Children.Add(propertyLabel);
            row.Children.Add(propertyControl);
            return row;
        }

        public static T GetRow<T>(FrameworkElement propertyControl, int controlDistance) where T : Panel, new()
        {
            return GetRow<T>(propertyControl, null, controlDistance);
        }
        public static T GetRow<T>(FrameworkElement propertyControl, FrameworkElement propertyControl2, int controlDistance) where T : Panel, new()
        {
            var row = new T();
            // Only a right margin is set, so controlDistance is the gap after the first control;
            // any margin it already had is replaced.
            var margin = new Thickness(0, 0, controlDistance, 0);
            propertyControl.Margin = margin;
            if (row is StackPanel)
            {
                (row as StackPanel).Orientation = Orientation.Horizontal;
            }
            row.Children.Add(propertyControl);

            // The second control is optional and keeps its own margin.
            if (propertyControl2 != null)
            {
                row.Children.Add(propertyControl2);
            }

            return row;
        }

        public static T GetRow<T>() where T : Panel, new()
        {
            return GetRow<T>(Orientation.Horizontal);
        }

        public static T GetRow<T>(Orientation orientation) where T : Panel, new()
        {
            var row = new T();
            if (row is StackPanel)
            {
                (row as StackPanel).Orientation = orientation;
            }
            return row;
        }
    }
}
