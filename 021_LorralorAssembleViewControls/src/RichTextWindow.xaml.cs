/*
 * A modal rich-text editor. The constructor loads a formatted description into the box. On
 * confirm, the plain and formatted texts are saved into Text and FormattedText and the dialog
 * closes with true. Callers read those properties after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
	/// <summary>
	/// Interaction logic for RichTextWindow.xaml
	/// </summary>
	public partial class RichTextWindow : AdvWindow
	{
		private string text;
		private string formattedText;
		public RichTextWindow()
			: this(string.Empty, string.Empty)
		{

		}
		public RichTextWindow(string descriptionFormatted, string title)
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			this.Loaded += RichTextWindow_Loaded;


			richTextBox.Document.LineHeight = 2;//Prevent superscript and subscript from disturbing other lines
			// A null or empty description leaves the editor's default empty document.
			if (!string.IsNullOrEmpty(descriptionFormatted))
			{
				richTextBox.Load(descriptionFormatted);
			}
		}

		private void RichTextWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.Icon = Application.Current.MainWindow.Icon;
			// When the clipboard holds no plain text it is emptied, so content held only in other
			// formats cannot be pasted into the editor.
			if (!Clipboard.ContainsText(TextDataFormat.Text))
			{
				Clipboard.Clear();
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public string FormattedText
		{
			get
			{
				return formattedText;
			}
			set
			{
				formattedText = value;
			}
		}

		private void OnClick(object e, RoutedEventArgs x)
		{
			this.Text = richTextBox.Save();
			// Both saves run before DialogResult is set, so the properties are filled by the time
			// the caller sees true.
			this.FormattedText = richTextBox.SaveFormatted();
			this.DialogResult = true;
			this.Close();
		}
	}
}
