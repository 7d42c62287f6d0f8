/*
 * Dialog that previews one image and lets the user pick a file or clear the image; the caller
 * reads Image, HasNewImage and AcceptChanges after ShowDialog returns. Image holds the image as
 * text, and the constructor turns it into the bound ImageSource preview through
 * LocalAppFolderUtility. Browsing instead stores the picked file's bytes as base64.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lorralor.Assemble.View.Common;
using DevComponents.WpfRibbon;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ImageWindow.xaml
    /// </summary>
    public partial class ImageWindow : AdvWindow
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageWindow), new UIPropertyMetadata());
        public ImageWindow(string image)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Icon = Application.Current.MainWindow.Icon;

            InitializeComponent();
            Image = image;
            LoadMedia();

            // DataContext is set last, so the XAML bindings read the ImageSource that LoadMedia
            // has already produced.
            DataContext = this;
        }
        private void LoadMedia()
        {
            ImageSource = LocalAppFolderUtility.GetImageSource(Image, true);
        }

        private bool hasNewImage;
        private bool acceptChanges;

        public bool HasNewImage { get => hasNewImage; set => hasNewImage = value; }
        public bool AcceptChanges { get => acceptChanges; set => acceptChanges = value; }

        private string image;

        public string Image { get => image; set => image = value; }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

        /// <summary>
        /// OK is the only path that sets AcceptChanges. Closing the window any other way leaves it
        /// false, so the caller discards the result.
        /// </summary>
        private void OnOK_Click(object sender, RoutedEventArgs e)
        {
            AcceptChanges = true;
            Close();
        }

        /// <summary>
        /// Clears rather than closes: the image becomes an empty string marked as new, so a later
        /// OK makes the caller store that empty string.
        /// </summary>
        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            Image = string.Empty;
            HasNewImage = true;
            ImageSource = null;
        }

        private void OnSearch_Click(object sender, RoutedEventArgs e)
        {
            SelectImage();
        }

        private void SelectImage()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Title = ViewModel.Common.Globals.GetResourceValue("FormSelectImage");
            dialog.CheckFileExists = true;
            dialog.Filter = ViewModel.Common.Globals.GetResourceValue("ImageFilter");
            dialog.FilterIndex = 1;
            // A cancelled dialog leaves FileName empty, and the test below catches that case
            // instead of using the dialog's return value.
            dialog.ShowDialog();

            if(!string.IsNullOrEmpty(dialog.FileName))
            {
                BitmapImage bitmapImage = new BitmapImage();

                using (System.IO.FileStream stream = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    // OnLoad decodes the whole stream during EndInit, so the bitmap stays usable
                    // after the using block closes the file. Freeze then makes it immutable.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();

                    // The file is read a second time in full, and the stored value is its raw
                    // bytes in base64, not the decoded bitmap; a 3-byte file gives 4 characters.
                    string base64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(dialog.FileName));
                    Image= base64;
                    HasNewImage = true;
                    ImageSource = bitmapImage;
                }
            }
        }




    }
}
