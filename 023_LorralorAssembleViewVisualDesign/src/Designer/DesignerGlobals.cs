/*
 * Static state shared across the visual designer. Initialize must run before any member that reads
 * HostPanel, PropertyGrid or DesignerPanels, because it stores the host panel, tree view, property
 * grid, panel list, view model and current panel. ResetGlobals drops these references again.
 * Setting CurrentDesignerPanel raises CurrentPanelChanged and focuses the new panel. The move
 * helpers shift items on their Canvas and push undo steps onto the shared UndoRedoManager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.VisualDesigner.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.UndoRedo;
using Lorralor.Core.PropertyGrid;
namespace Lorralor.Assemble.View.VisualDesigner.Designer;

public static class DesignerGlobals
{
	private static DesignerPanel currentDesignerPanel;

	public static bool PreventItemDrag { get; set; }

	public static bool HidePopups { get; set; }

	public static ViewTypes CurrentViewType { get; set; }

	public static bool IsDetailsInfoVisible { get; set; }

	public static VisualDesignerViewModel VisualDesignerViewModel { get; private set; }

	public static Panel HostPanel { get; private set; }

	public static ListView ViewHostPanel { get; private set; }

	public static FunctionblockTreeview FunctionblockTreeView { get; private set; }

	public static PropertyGrid PropertyGrid { get; private set; }

	public static List<ItemSizes> ItemSizes { get; private set; }

	public static DesignerPanel CurrentDesignerPanel
	{
		get
		{
			return currentDesignerPanel;
		}
		// Handlers run before focus moves, and they receive null as the argument; a null panel is
		// stored and announced but not focused.
		set
		{
			currentDesignerPanel = value;
			CurrentPanelChanged?.Invoke(null);
			if (currentDesignerPanel != null)
			{
				currentDesignerPanel.Focus();
			}
		}
	}

	public static ObservableCollection<DesignerPanel> DesignerPanels { get; private set; }

	public static event RssEventHandler CurrentPanelChanged;

	public static void ClearHostPanels()
	{
		HostPanel.Children.Clear();
	}

	public static void Initialize(Panel hostPanel, FunctionblockTreeview functionblockTreeView, PropertyGrid propertyGrid, DesignerPanel currentDesignerPanel, ObservableCollection<DesignerPanel> designerPanels, VisualDesignerViewModel viewmodel, ListView viewHostPanel)
	{
		IsDetailsInfoVisible = false;
		ItemSizes = new List<ItemSizes>();
		HostPanel = hostPanel;
		FunctionblockTreeView = functionblockTreeView;
		PropertyGrid = propertyGrid;
		// The grid is switched to split-panel display on every Initialize call.
		PropertyGrid.PropertyDisplaySchema = new PropertyDisplaySchema(DisplaySchemaModes.SplitPanel);
		DesignerPanels = designerPanels;
		// Assigned through the property, so CurrentPanelChanged fires and focus moves while
		// VisualDesignerViewModel and ViewHostPanel still hold their previous values.
		CurrentDesignerPanel = currentDesignerPanel;
		VisualDesignerViewModel = viewmodel;
		ViewHostPanel = viewHostPanel;
	}

	internal static void ClearHostChildren()
	{
		HostPanel.Children.Clear();
	}

	internal static void MoveItemWithUndo(RssDesignerItem designerItem, double left, double top)
	{
		// Old Left and Top are captured before the move, so undo restores absolute positions
		// rather than applying an offset.
		double val = Canvas.GetLeft(designerItem);
		double val2 = Canvas.GetTop(designerItem);
		// The undo step is pushed first and the item is moved afterwards.
		UndoRedoManager.Instance().Push(new UndoRedoOperation<RssDesignerItem>((RssDesignerItem item) =>
		{
			Canvas.SetLeft(item, val);
			Canvas.SetTop(item, val2);
		}), designerItem, string.Empty);
		Canvas.SetTop(designerItem, top);
		Canvas.SetLeft(designerItem, left);
	}

	internal static void MoveItemsWithUndo(List<RssDesignerItem> selectedItems, double addX, double addY)
	{
		// Locked items are skipped, so they neither move nor take part in the undo.
		foreach (RssDesignerItem selectedItem in selectedItems)
		{
			if (!selectedItem.VisualizationItem.IsLocked)
			{
				double val = Canvas.GetLeft(selectedItem);
				double val2 = Canvas.GetTop(selectedItem);
				Canvas.SetTop(selectedItem, val2 + addY);
				Canvas.SetLeft(selectedItem, val + addX);
			}
		}
		// Undo subtracts the same deltas rather than restoring saved positions, and it checks the
		// lock again when undo runs. For example, a move by (10, -5) is undone by shifting each
		// unlocked item by (-10, +5).
		UndoRedoManager.Instance().Push(new UndoRedoOperation<List<RssDesignerItem>>((List<RssDesignerItem> items) =>
		{
			foreach (RssDesignerItem item in items)
			{
				if (!item.VisualizationItem.IsLocked)
				{
					Canvas.SetTop(item, Canvas.GetTop(item) - addY);
					Canvas.SetLeft(item, Canvas.GetLeft(item) - addX);
				}
			}
		}), selectedItems, string.Empty);
	}

	internal static void ResetGlobals()
	{
		VisualDesignerViewModel = null;
		HostPanel = null;
		// The panel collection is cleared in place rather than set to null, so observers see a
		// Reset. It throws if Initialize never ran. CurrentDesignerPanel, ItemSizes and the flags
		// keep their values.
		DesignerPanels.Clear();
		FunctionblockTreeView = null;
		PropertyGrid = null;
		ViewHostPanel = null;
	}

	internal static string GetViewTypeDisplayName()
	{
		// Maps the current view type to a localized label from the resource table; any other value
		// gives an empty string.
		return CurrentViewType switch
		{
			ViewTypes.All => Globals.GetResourceValue(3), 
			ViewTypes.Standard => Globals.GetResourceValue(2), 
			ViewTypes.Web => Globals.GetResourceValue(1), 
			ViewTypes.Controller => Globals.GetResourceValue(10), 
			ViewTypes.Mobil => Globals.GetResourceValue(15), 
			_ => string.Empty, 
		};
	}
}
