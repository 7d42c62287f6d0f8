/*
 * Shows a dialog of sixteen image slots, each paired with a numeric input, for editing a list of
 * ValueToText pairs. Initialize has to be called before the dialog is shown: it binds the named
 * XAML controls into two parallel lists, clears them, and fills slot i from entry i of the list.
 * Each image is stored by name, and SetImage looks that name up in the current schema as base64
 * image data. The image's Tag keeps the name. When the dialog is confirmed, SplashScreenDone reads
 * those Tags and the input values back into a new Values list. openClick replaces the image of one
 * slot through whichever image picker the schema version selects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ValueToImageWindow.xaml
    /// </summary>
    public partial class ValueToImageWindow : DevComponents.WpfRibbon.AdvWindow
    {
        /// <summary>
        /// The slot's image controls, in slot order; index i is paired with _inputs[i] and both
        /// lists are filled by InstantiateControls.
        /// </summary>
        List<Image> _images = new List<Image>();
        List<DevComponents.WpfEditors.DoubleInput> _inputs = new List<DevComponents.WpfEditors.DoubleInput>();

        /// <summary>
        /// Holds the result built on confirmation; it stays null until SplashScreenDone runs or a
        /// caller assigns Values.
        /// </summary>
        List<ValueToText> _values;

        public ValueToImageWindow()
        {
            InitializeComponent();
            Globals.AddResource(this.Resources, "VLV6;component/Themes/VLV6/DevComponents.escaped.xaml");
            Globals.AddResource(this.Resources, "VLV6;component/Themes/VLV6/DevComponents.xaml");

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The icon is copied once the window has loaded, not in the constructor.
            Loaded += new RoutedEventHandler(WaitWindow_Loaded);
            DataContext = this;
        }

        public void Initialize(List<ValueToText> list)
        {
            // Both lists must be rebuilt before ClearImages and the loop, because both index into
            // them; slots past the end of the list stay cleared.
            InstantiateControls();
            ClearImages();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    this.InitialiseImage(list[i], _images[i], _inputs[i]);
                }
            }
        }

        private void InstantiateControls()
        {
            // Clearing first lets Initialize be called again without the lists growing beyond
            // sixteen entries.
            this._images.Clear();
            this._inputs.Clear();
            // images
            this._images.Add(this.Image_0);
            this._images.Add(this.Image_1);
            this._images.Add(this.Image_2);
            this._images.Add(this.Image_3);
            this._images.Add(this.Image_4);
            this._images.Add(this.Image_5);
            this._images.Add(this.Image_6);
            this._images.Add(this.Image_7);
            this._images.Add(this.Image_8);
            this._images.Add(this.Image_9);
            this._images.Add(this.Image_10);
            this._images.Add(this.Image_11);
            this._images.Add(this.Image_12);
            this._images.Add(this.Image_13);
            this._images.Add(this.Image_14);
            this._images.Add(this.Image_15);

            // input boxes
            this._inputs.Add(this.ImageInput_0);
            this._inputs.Add(this.ImageInput_1);
            this._inputs.Add(this.ImageInput_2);
            this._inputs.Add(this.ImageInput_3);
            this._inputs.Add(this.ImageInput_4);
            this._inputs.Add(this.ImageInput_5);
            this._inputs.Add(this.ImageInput_6);
            this._inputs.Add(this.ImageInput_7);
            this._inputs.Add(this.ImageInput_8);
            this._inputs.Add(this.ImageInput_9);
            this._inputs.Add(this.ImageInput_10);
            this._inputs.Add(this.ImageInput_11);
            this._inputs.Add(this.ImageInput_12);
            this._inputs.Add(this.ImageInput_13);
            this._inputs.Add(this.ImageInput_14);
            this._inputs.Add(this.ImageInput_15);
        }


        private void InitialiseImage(ValueToText vt, Image image,
           DevComponents.WpfEditors.DoubleInput input)
        {
            // The pair's Text is an image name, not image data; SetImage turns it into a bitmap.
            SetImage(vt.Text, image);
            input.Value = vt.Value;
        }

       
        private static void SetImage(string name, Image image)
        {
            if (!string.IsNullOrEmpty(name))
            {
                string tempString = name;
                // The name is replaced by the schema's base64 string for it, which is decoded into
                // the bytes of the bitmap.
                tempString = Globals.CurrentSchema.GetImageString(name);
                if (!string.IsNullOrEmpty(tempString))
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(tempString)))
                    {
                        image.Source = LocalAppFolderUtility.CreateBitmapImageFromStream(stream);
                        // The Tag keeps the name so that SplashScreenDone can write it back as
                        // ValueToText.Text.
                        image.Tag = name;
                    }
                }
                else
                {
                    // A name the schema cannot resolve gives an empty bitmap and a null Tag, so
                    // the slot is skipped on confirmation.
                    image.Source = new BitmapImage();
                    image.Tag = null;
                }
            }
            else
            {
                image.Source = new BitmapImage();
                image.Tag = null;
            }
        }

        private void ClearImages()
        {
            foreach (Image image in this._images)
            {
                // ClearImages sets a null Source, while SetImage uses an empty BitmapImage; both
                // leave Tag null, and that is what marks a slot as empty.
                image.Source = null;
                image.Tag = null;
            }
            foreach (DevComponents.WpfEditors.DoubleInput input in this._inputs)
            {
                input.Value = null;
            }
        }

        #region Event Handler
        void WaitWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = Application.Current.MainWindow.Icon;
        }

        public List<ValueToText> Values
        {
            get { return this._values; }
            set
            {
                this._values = value;
            }
        }

        /// <summary>
        /// Confirm handler: it rebuilds Values in slot order and keeps only slots that have both an
        /// image name and a value. For example, slot 3 with image "a" and value 2.5 yields {Value =
        /// 2.5, Text = "a"}, and a slot with an image but no value is dropped.
        /// </summary>
        void SplashScreenDone(object sender, RoutedEventArgs e)
        {
            this.Values = new List<ValueToText>();
            for (int i = 0; i < this._images.Count; i++)
            {
                if (this._images[i].Tag != null)
                {
                    if (this._inputs[i].Value != null)
                    {
                        this.Values.Add(new ValueToText() { Value = this._inputs[i].Value.Value, Text = this._images[i].Tag.ToString() });
                    }
                }
            }

            // A true DialogResult is what the caller of ShowDialog checks before reading Values.
            this.DialogResult = true;
            this.Close();
        }

        void openClick(object sender, RoutedEventArgs e)
        {
            Image image;
            string t;

            // The button's Tag carries the index of the slot it edits.
            int num = Convert.ToInt32(((Button)sender).Tag);
            image = this._images[num];
            // t is the slot's current image name, or empty if it has none; only the older
            // ImageWindow receives it.
            t = string.Empty;
            if (image.Tag != null)
            {
                t = image.Tag.ToString();
            }
            // Schemas at version 20 or above use the shared ImageManagement window; older ones use
            // ImageWindow.
            if (Globals.CurrentSchema.CurrentVersion >= 20)
            {
                ImageManagement.CreateWindow();
                var res = ImageManagement.Window.ShowDialog();
                // The slot changes only if the dialog returned true, Continue is set and an image
                // was selected; otherwise it is left as it was.
                if (res.HasValue && res.Value == true && ImageManagement.Window.Continue)
                {
                    if (ImageManagement.Window.SelectedImage != null)
                    {
                        SetImage(ImageManagement.Window.SelectedImage, image);
                    }
                }
            }
            else
            {
                ImageWindow window = new ImageWindow(t);
                window.ShowDialog();
                // The image is replaced only when the window reports a new image and accepted
                // changes.
                if (window.HasNewImage && window.AcceptChanges)
                {
                    SetImage(window.Image, image);
                }
            }
        }

        #endregion
    }
}
