/*
 * A window that shows a flow document in its viewer after passing it through Printer.PrintPreview.
 */
using Lorralor.Assemble.View.Common.Printing;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevComponents.WpfRibbon;

namespace Lorralor.Assemble.View.Controls
{
	/// <summary>
	/// Interaction logic for PrintPreview.xaml
	/// </summary>
	public partial class PrintPreview : AdvWindow
	{

        public PrintPreview(System.Windows.Documents.FlowDocument document)
		{
			this.InitializeComponent();
			// Application.Current.MainWindow must already exist when this window is constructed.
			this.Icon = Application.Current.MainWindow.Icon;
            this.documentViewer.Document = Printer.PrintPreview(document);
		}
	}
}
