/*
 * Code-behind for a modal dialog that edits a single text value and returns one of three outcomes
 * to its caller. Every closing path sets DialogResult to true, so callers tell the outcomes apart
 * by reading TeachIn and TeachOut afterwards; a plain confirm leaves both false. Text is copied
 * from the text box on each change. When built for touch use, focusing the text box opens the
 * on-screen keyboard and losing focus closes it.
 */
using System.Windows;
using System.Windows.Input;
using Lorralor.Assemble.View.Common;

namespace Lorralor.Assemble.View.Controls.Enocean
{
    /// <summary>
    /// Interaktionslogik für SmackWindow.xaml
    /// </summary>
    public partial class SmackWindow
    {
        private bool _isSmack;
        private readonly bool _isTouch;
        private bool _teachIn;
        private bool _teachOut;
        private string _text;

        /// <summary>
        /// InitializeComponent must run before tb and bOk are touched, because those controls only
        /// exist after it. Binding DataContext to the window lets the markup bind straight to these
        /// properties.
        /// </summary>
        public SmackWindow(bool isTouch, string currentText, bool isSmack)
        {
            IsSmack = isSmack;
            _isTouch = isTouch;
            InitializeComponent();
            DataContext = this;
            tb.Text = currentText;
            // Selecting all the preset text means the first keystroke replaces it rather than
            // appending to it.
            SetFocus();
            bOk.IsDefault = true;
            Loaded += OnLoaded;
        }

        public bool IsSmack
        {
            get { return _isSmack; }
            set { _isSmack = value; }
        }

        public bool TeachIn
        {
            get { return _teachIn; }
            set { _teachIn = value; }
        }

        public bool TeachOut
        {
            get { return _teachOut; }
            set { _teachOut = value; }
        }

        /// <summary>
        /// Visibility is set on Loaded, so IsSmack can still be changed after construction and
        /// before the window is shown.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (IsSmack)
            {
                bUnlern.Visibility = Visibility.Visible;
            }
            else
            {
                bUnlern.Visibility = Visibility.Collapsed;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        private void OnbOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        protected void OnTextChanged(object sender, RoutedEventArgs e)
        {
            Text = tb.Text;
        }

        /// <summary>
        /// Return closes the dialog the same way the OK button does, even though bOk is already the
        /// default button.
        /// </summary>
        protected void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DialogResult = true;
                Close();
            }
        }

        public void SetFocus()
        {
            tb.Focus();
            tb.SelectAll();
        }

        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_isTouch)
            {
                TouchKeyboard.OpenTouchKeyboard();
            }
        }

        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_isTouch)
            {
                TouchKeyboard.CloseTouchKeyboard();
            }
        }

        /// <summary>
        /// Only TeachIn is raised here, so the caller sees TeachIn true and TeachOut false.
        /// </summary>
        private void OnbLernClick(object sender, RoutedEventArgs e)
        {
            TeachIn = true;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// This button can only be clicked when IsSmack was true on load, since it is collapsed
        /// otherwise.
        /// </summary>
        private void OnbUnlernClick(object sender, RoutedEventArgs e)
        {
            TeachOut = true;
            DialogResult = true;
            Close();
        }
    }
}
