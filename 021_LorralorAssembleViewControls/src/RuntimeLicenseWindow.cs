/*
 * A modal dialog that supplies a runtime license file path, read by the caller from Text. The user
 * can type or browse a path. If the box is left empty on confirm, the window asks the activation
 * web service for a license using the shared license's serial number and the given cid. It writes
 * the returned bytes to a temporary file and puts that path in the box. OnTextChanged keeps Text
 * equal to the box, so every path source ends up in Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using DevComponents.WpfRibbon;
using Lorralor.Core.Encryption;
using Lorralor.Assemble.Licensing.AnlagenGenerator;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
	/// <summary>
	/// Interaction logic for RuntimeLicenseWindow.xaml
	/// </summary>
	public partial class RuntimeLicenseWindow : AdvWindow
	{
		private bool isTouch;

		private string text;
		/// <summary>
		/// An empty cid makes an empty-box confirm skip the online request.
		/// </summary>
		private string cid = string.Empty;

		public RuntimeLicenseWindow(bool isTouch, string cid, string systemname)
		{
			this.cid = cid;
			this.isTouch = isTouch;
			InitializeComponent();
			this.DataContext = this;
			// This runs after InitializeComponent because textBox only exists from then on.
			SetFocus();
			
			this.runtimeLicenseButton.IsDefault = true; // allow [Enter] to close window		
			this.textBlockCID.Text = "Swap" + cid;
			this.textBoxSystemName.Text = systemname;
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

		private void Button_Click(object e, RoutedEventArgs x)
		{
			bool valid = false;

			// A non-empty box is accepted as is, without checking that the file exists.
			if (string.IsNullOrEmpty(textBox.Text))
			{
				try
				{
					// If any condition fails, no request is made and no message is shown. The
					// window simply stays open.
					if (Validator.GetInstance().SharedLicense.IsActivated && !string.IsNullOrEmpty(cid) && !string.IsNullOrEmpty(Validator.GetInstance().SharedLicense.SerialNumber))
					{
						// The cid and serial number are joined and encrypted, then sent with the
						// system name from its text box.
						string encryptedNumber = Encrypt.EncryptTripleDes(cid + Validator.GetInstance().SharedLicense.SerialNumber);
						byte[] license = Lorralor.Assemble.ViewModel.Services.WebServices.GetInstance().ActivationService.ActivateRuntimeByAssemble2(encryptedNumber, textBoxSystemName.Text);

						// A response of zero or one byte counts as invalid. A null response throws
						// on Length and ends in the catch below.
						if (license.Length > 1)
						{
							string licenseFile = System.IO.Path.GetTempFileName();
							System.IO.File.WriteAllBytes(licenseFile, license);
							// Writing the path into the box fires OnTextChanged, so Text holds the
							// temporary file path when the dialog closes.
							textBox.Text = licenseFile;
							valid = true;
						}
						else
						{
							MessageBox.Show(Globals.GetResourceValue("RuntimeLicenseWindow_NotValidErrorMessage"),
								Globals.GetResourceValue("RuntimeLicenseWindow_ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Stop);
						}
					}
				}
				catch (Exception f)
				{
					// Any failure, such as a network or file error, shows the error text with the
					// exception message appended, and the window stays open.
					MessageBox.Show(Globals.GetResourceValue("RuntimeLicenseWindow_NotValidErrorMessage") + "_linebreak_" + f.Message, Globals.GetResourceValue("RuntimeLicenseWindow_ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Stop);
				}
			}
			else
			{
				valid = true;
			}

			if (valid)
			{
				this.DialogResult = true;
				this.Close();
			}
		}

		private void OnTextChanged(object e, TextChangedEventArgs x)
		{
			this.Text = textBox.Text;
		}

		private void OnKeyDown(object e, KeyEventArgs x)
		{
			// Return closes with true directly, without the online request Button_Click makes for
			// an empty box.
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

		/// <summary>
		/// Any error from the dialog or assignment is swallowed, leaving the current path
		/// unchanged.
		/// </summary>
		private void OnBrowseButtonClick(object e, RoutedEventArgs x)
		{
			try
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Multiselect = false;
				dialog.Title = Globals.GetResourceValue("RuntimeLicenseWindow_Title");
				dialog.CheckFileExists = true;
				var result = dialog.ShowDialog();
				if (result.HasValue && result.Value == true)
				{
					try
					{
						this.textBox.Text = dialog.FileName;
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
			}

		}
	}
}
