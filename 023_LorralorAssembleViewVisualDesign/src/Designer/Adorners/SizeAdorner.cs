/*
 * Adorner that lays a SizeChrome over a designer item, with the item as the chrome's DataContext
 * and the chrome as the only visual child.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
namespace Lorralor.Assemble.View.VisualDesigner.Designer.Adorners;

public class SizeAdorner : Adorner
{
	private SizeChrome sizeChrome;

	private VisualCollection visibleChildren;

	private ContentControl _designerItem;

	public SizeAdorner(ContentControl designerItem)
		: base(designerItem)
	{
		SnapsToDevicePixels = true;
		_designerItem = designerItem;
		sizeChrome = new SizeChrome();
		sizeChrome.DataContext = designerItem;
		visibleChildren = new VisualCollection(this);
		visibleChildren.Add(sizeChrome);
	}

	protected override int VisualChildrenCount => visibleChildren.Count;

	protected override Visual GetVisualChild(int index)
	{
		return visibleChildren[index];
	}

	protected override Size ArrangeOverride(Size arrangeBounds)
	{
		// Arranged from the origin at the full adorner size, so a 100×40 item gets a 100×40
		// chrome.
		sizeChrome.Arrange(new Rect(new Point(0.0, 0.0), arrangeBounds));
		return arrangeBounds;
	}
}
