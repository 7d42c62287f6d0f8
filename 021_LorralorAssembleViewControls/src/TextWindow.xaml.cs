/*
 * Shows a single-line text entry dialog. The dialog closes with a true result when OK or Return is
 * pressed. The Text property is assigned only from the box's TextChanged handler, so it follows
 * each edit. When isTouch is set, the on-screen keyboard opens while the box has focus and closes
 * when focus leaves.
 */
namespace Lorralor.Assemble.View.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Lorralor.Assemble.View.Common;
	using DevComponents.WpfRibbon;
    using Lorralor.Assemble.ViewModel.Common;
    using ControllerInitialization;

    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : AdvWindow { 
	    bool isTouch = false;
        string textValue;

	    public TextWindow(bool isTouch, string currentText)
        {
		    // isTouch is stored before InitializeComponent so the focus handlers can already see
		    // it.
		    init(isTouch, currentText);
	    }

	    public TextWindow(bool isTouch, string currentText, string infoText, string buttonText) {
		    init(isTouch, currentText);
		    // These assignments rely on init having run InitializeComponent first, so the named
		    // controls exist.
		    this.m_info.Text = infoText;
		    this.m_btn_ok.Content = buttonText;
	    }

	    void init(bool isTouch, string currentText)
        {
            this.isTouch = isTouch;

            InitializeComponent();
			this.DataContext = this;

			this.textBox.Text = currentText;
			// Selecting all of the starting text lets the first keystroke replace it.
			this.SetFocus();
			this.m_btn_ok.IsDefault = true;
	    }

        public string Text {
            get { return textValue; }
            set { textValue = value; }
        }

        private void TextDirect_Okay_Click(object sender, RoutedEventArgs e)
        {
    	    this.DialogResult = true;
    	    this.Close();
        }

        private void TextDirect_TextChanged(object sender, TextChangedEventArgs e)
        {
			this.Text = textBox.Text;
        }

        private void TextDirect_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        	// Handled in the preview phase, so Return confirms the dialog before the text box sees
        	// the key.
        	if(e.Key == Key.Return)
            {
				this.DialogResult = true;
				this.Close();
            }
        }

		public void SetFocus()
        {
			this.textBox.Focus();
			this.textBox.SelectAll();
        }

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
			if (isTouch)
            {
				TouchKeyboard.OpenTouchKeyboard();
            }
        }

		private void textBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (isTouch)
			{
				TouchKeyboard.CloseTouchKeyboard();
			}
		}
	}
}
