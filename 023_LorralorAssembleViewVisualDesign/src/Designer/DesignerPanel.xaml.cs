/*
 * Code-behind for a panel that hosts DesignerCanvas inside a zoomable scroll viewer. The block
 * constructor binds the canvas to a visualization block and swaps the zoom button images when the
 * layout is not the default. ApplyResolutionGuides adds two faint vertical guides for a 480×320
 * resolution. Ctrl plus the mouse wheel zooms around the view's centre. Dispose detaches the block
 * and disposes the canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
namespace Lorralor.Assemble.View.VisualDesigner.Designer;

public partial class DesignerPanel : UserControl, IDisposable
{
	/// <summary>
	/// Red at alpha 55 of 255 makes the guides faint; only ApplyResolutionGuides places them.
	/// </summary>
	internal Line leftBoundaryLine = new Line
	{
		Fill = new SolidColorBrush(Color.FromArgb(55, byte.MaxValue, 0, 0)),
		Stroke = new SolidColorBrush(Color.FromArgb(55, byte.MaxValue, 0, 0)),
		StrokeThickness = 1.5
	};

	internal Line rightBoundaryLine = new Line
	{
		Fill = new SolidColorBrush(Color.FromArgb(55, byte.MaxValue, 0, 0)),
		Stroke = new SolidColorBrush(Color.FromArgb(55, byte.MaxValue, 0, 0)),
		StrokeThickness = 1.5
	};

	public DesignerPanel()
	{
		InitializeComponent();
		Globals.AddResource(base.Resources, "DesignerCanvasBackgroundBrush");
		Globals.AddResource(base.Resources, "ForecastCanvasBackgroundBrush");
		Globals.AddResource(base.Resources, "EntryCanvasBackgroundBrush");
	}

	public DesignerPanel(VisualizationBlock block)
		: this()
	{
		DesignerCanvas.VisualizationBlock = block;
		if (Globals.Layout != CorporateDesign.Default)
		{
			decreaseImage.Source = ImageLoader.LoadImage(Project.Assemble, Globals.ImageUrl + "/Corporate/plus.png");
			increaseImage.Source = ImageLoader.LoadImage(Project.Assemble, Globals.ImageUrl + "/Corporate/minus.png");
		}
	}

	internal void ApplyResolutionGuides()
	{
		// Guides are added only when both values are set and the resolution is exactly 480 wide by
		// 320 high. The lines sit at x = 75 and x = 390 and span the full 320 height, and ZIndex
		// -10 keeps them behind items. Call this at most once per panel, because the same Line
		// instances cannot be added to the canvas twice.
		if (DesignerCanvas.VisualizationBlock.ResolutionHeight.HasValue && DesignerCanvas.VisualizationBlock.ResolutionWidth.HasValue && DesignerCanvas.VisualizationBlock.ResolutionHeight.Value == 320 && DesignerCanvas.VisualizationBlock.ResolutionWidth.Value == 480)
		{
			leftBoundaryLine.X1 = 75.0;
			leftBoundaryLine.X2 = 75.0;
			leftBoundaryLine.Y1 = 0.0;
			leftBoundaryLine.Y2 = DesignerCanvas.VisualizationBlock.ResolutionHeight.Value;
			rightBoundaryLine.X1 = 390.0;
			rightBoundaryLine.X2 = 390.0;
			rightBoundaryLine.Y1 = 0.0;
			rightBoundaryLine.Y2 = DesignerCanvas.VisualizationBlock.ResolutionHeight.Value;
			leftBoundaryLine.SetValue(Panel.ZIndexProperty, -10);
			rightBoundaryLine.SetValue(Panel.ZIndexProperty, -10);
			DesignerCanvas.Children.Add(leftBoundaryLine);
			DesignerCanvas.Children.Add(rightBoundaryLine);
		}
	}

	public void Dispose()
	{
		if (DesignerCanvas != null)
		{
			// The block is detached before the canvas is disposed, and the field is then nulled,
			// so a second Dispose only reassigns null.
			DesignerCanvas.VisualizationBlock = null;
			DesignerCanvas.Dispose();
		}
		DesignerCanvas = null;
	}

	private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
	{
		// Only the left Ctrl key enables wheel zoom; other wheel events are left unhandled so the
		// viewer scrolls normally.
		if (Keyboard.IsKeyDown(Key.LeftCtrl))
		{
			// The anchor is half the viewer size plus 20 on each axis, read as a screen point. It
			// is mapped into zoomed canvas space before and after the slider changes, and the
			// scroll offsets are shifted by the difference so that point stays put. A standard
			// notch with Delta 120 raises the slider by 12 through integer division, and -120
			// lowers it by 12.
			Point p = new Point((canvasScrollViewer.ActualWidth + 20.0) / 2.0, (canvasScrollViewer.ActualHeight + 20.0) / 2.0);
			Point point = zoomTransform.Transform(DesignerCanvas.PointFromScreen(p));
			zoomSlider.Value += e.Delta / 10;
			Vector vector = zoomTransform.Transform(DesignerCanvas.PointFromScreen(p)) - point;
			canvasScrollViewer.ScrollToVerticalOffset(canvasScrollViewer.VerticalOffset + vector.Y);
			canvasScrollViewer.ScrollToHorizontalOffset(canvasScrollViewer.HorizontalOffset + vector.X);
			e.Handled = true;
		}
	}

	private void ProjectViewSliderZoomOut(object sender, MouseButtonEventArgs e)
	{
		try
		{
			// Steps the zoom by one; any exception from the change is swallowed, so the zoom is
			// left as it was.
			zoomSlider.Value -= 1.0;
		}
		catch (Exception)
		{
		}
	}

	private void ProjectViewSliderZoomIn(object sender, MouseButtonEventArgs e)
	{
		try
		{
			zoomSlider.Value += 1.0;
		}
		catch (Exception)
		{
		}
	}
}
