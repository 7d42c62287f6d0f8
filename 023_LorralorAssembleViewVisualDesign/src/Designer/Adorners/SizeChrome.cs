/*
 * Control with no logic of its own; its default style is resolved by its own type.
 */
using System.Windows;
using System.Windows.Controls;
namespace Lorralor.Assemble.View.VisualDesigner.Designer.Adorners;

public class SizeChrome : Control
{
	static SizeChrome()
	{
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeChrome), new FrameworkPropertyMetadata(typeof(SizeChrome)));
	}
}
