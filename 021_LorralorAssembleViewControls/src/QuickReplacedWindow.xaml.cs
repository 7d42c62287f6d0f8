/*
 * A window with no logic beyond setup.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.View.Controls
{
	/// <summary>
	/// Interaction logic for QuickReplacedWindow.xaml
	/// </summary>
	public partial class QuickReplacedWindow : AdvWindow
	{
		private SchemaRss sr;

		public QuickReplacedWindow()
		{
			InitializeComponent();
			// XAML bindings resolve against the window itself, so its own members are the binding
			// source.
			this.DataContext = this;
		}
		private void OnClick(object e, RoutedEventArgs x)
		{
		}
	}
}
