/*
 * Adorner that lays a ResizeRotateChrome over a designer item. The chrome takes the item as its
 * DataContext, is the only visual child, and is stretched over the whole adorned area on each
 * arrange pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
namespace Lorralor.Assemble.View.VisualDesigner.Designer.Adorners;

public class ResizeRotateAdorner : Adorner
{
	private VisualCollection visibleChildren;

	private ResizeRotateChrome sizeChrome;

	public ResizeRotateAdorner(ContentControl designerItem)
		: base(designerItem)
	{
		SnapsToDevicePixels = true;
		sizeChrome = new ResizeRotateChrome();
		sizeChrome.DataContext = designerItem;
		// The VisualCollection parents the chrome to this adorner, and the two overrides below
		// expose it so WPF renders and hit-tests it.
		visibleChildren = new VisualCollection(this);
		visibleChildren.Add(sizeChrome);
	}

	protected override int VisualChildrenCount => visibleChildren.Count;

	protected override Size ArrangeOverride(Size arrangeBounds)
	{
		sizeChrome.Arrange(new Rect(arrangeBounds));
		return arrangeBounds;
	}

	protected override Visual GetVisualChild(int index)
	{
		return visibleChildren[index];
	}
}
