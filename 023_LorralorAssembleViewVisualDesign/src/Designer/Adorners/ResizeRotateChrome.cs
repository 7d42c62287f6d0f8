/*
 * Control with no logic of its own; its look comes from the default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;
namespace Lorralor.Assemble.View.VisualDesigner.Designer.Adorners;

public class ResizeRotateChrome : Control
{
	static ResizeRotateChrome()
	{
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeRotateChrome), new FrameworkPropertyMetadata(typeof(ResizeRotateChrome)));
	}
}
