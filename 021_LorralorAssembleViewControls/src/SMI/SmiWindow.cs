/*
 * A modal dialog for editing a text and a numeric PIN, both seeded by the constructor. OK and
 * Return close with true, leaving Pin as given and ChangePin false. The caller then reads Text.
 * The set-secret button instead copies the PIN input into Pin, sets ChangePin and closes with
 * true. ChangePin is therefore how the caller tells a PIN change from a plain confirm.
 */
using System.Windows;
using DevComponents.WpfRibbon;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Cryptography;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common.SMI;
using Lorralor.Core;
using Lorralor.Core.Encryption;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls.SMI
{
	/// <summary>
	/// Interaction logic for SmiWindow.xaml
	/// </summary>
	public partial class SmiWindow : AdvWindow
	{
		private bool isTouch = false;
		public SmiWindow(bool isTouch, string currentText, uint currentPin)
		{
			this.isTouch = isTouch;
			InitializeComponent();
			this.DataContext = this;
			textBox.Text = currentText;
			this.Pin = currentPin;
			SetFocus();
			// Enter triggers the cancel button, per the remark, not the confirm button.
			buttonDialogCancel.IsDefault = true; // allow [Enter] to close window			
			buttonSecretpin.Content = Globals.GetResourceValue("Switch_SetSecret") + "_linebreak_" + Globals.GetResourceValue("Alert_DemoOnly");
		}
		
		public uint Pin { get; set; }
		public bool ChangePin { get; set; }

		public string Text { get; set; }

		private void Button_Click(object e, RoutedEventArgs x)
		{
			this.DialogResult = true;
			this.Close();
		}

		private void OnTextChanged(object e, TextChangedEventArgs x)
		{
			this.Text = textBox.Text;
		}

		private void OnKeyDown(object e, KeyEventArgs x)
		{
			if (x.Key == Key.Return)
			{
				this.DialogResult = true;
				this.Close();
			}
		}

		public void SetFocus()
		{
			textBox.Focus();
			textBox.SelectAll();
		}

		private void OnGotFocus(object e, RoutedEventArgs x)
		{
			if (isTouch)
			{
				TouchKeyboard.OpenTouchKeyboard();
			}
		}

		private void OnLostFocus(object e, RoutedEventArgs x)
		{
			if (isTouch)
			{
				TouchKeyboard.CloseTouchKeyboard();
			}
		}

		private void PinGotFocus(object e, RoutedEventArgs x)
		{
			if (isTouch)
			{
				TouchKeyboard.OpenTouchKeyboard();
			}
		}

		private void PinLostFocus(object e, RoutedEventArgs x)
		{
			if (isTouch)
			{
				TouchKeyboard.CloseTouchKeyboard();
			}
		}

		private void OnSetSecretClick(object sender, RoutedEventArgs e)
		{
			// Value.Value throws when the input is empty. The byte cast keeps Pin within 0 to 255
			// whatever the control allows.
			Pin = (byte)integerPin.Value.Value;
			ChangePin = true;
			this.DialogResult = true;
			this.Close();
		}
	}
}
