/*
 * Shows a toolbox of images that the user can pick from. On the first Loaded event it loads the
 * locally stored images, and the import command adds image files chosen from disk. Each image
 * becomes an ImageToolboxItem that holds an Image and its file path. The container overrides make
 * the list use these items as they are, instead of wrapping them in a new container.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.View.ViewControl;
using W = Lorralor.Assemble.ViewModel.Common.Globals;
using System.Windows.Input;

#endregion

namespace Lorralor.Assemble.View.VisualDesigner.Designer
{
    public class ImageToolbox : RssToolbox
    {
        /// <summary>
        /// Loaded can fire more than once, so this flag keeps the local images from being added
        /// twice.
        /// </summary>
        private bool isLocalImagesLoaded;

        public ImageToolbox()
        {
            Loaded += OnLoaded;
        }

        public static RoutedCommand ImportImage = new RoutedCommand();
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Clearing first stops a repeated Loaded event from adding the same bindings again.
            CommandBindings.Clear();
            CommandBindings.Add(new CommandBinding(ImportImage, ImportImageExecuted));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete));           

            if (!this.isLocalImagesLoaded)
            {
                LoadLocalImages();
                this.isLocalImagesLoaded = true;
            }
        }

        /// <summary>
        /// Delete is marked handled but nothing is removed, so the command stops here.
        /// </summary>
        void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }       

        #region Base Class Overrides

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ImageToolboxItem(this);
        }

        /// <summary>
        /// Items from AddImageToToolbox are already ImageToolboxItem and are shown directly; any
        /// other item gets one from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(Object item)
        {
            return (item is ImageToolboxItem);
        }

        #endregion // Base Class Overrides

        #region Private Helpers

        private void LoadLocalImages()
        {
            Dictionary<string, BitmapSource> dicImages = LocalAppFolderUtility.LoadAllImages();

            foreach (KeyValuePair<string, BitmapSource> img in dicImages)
            {
                AddImageToToolbox(img.Value, img.Key);
            }
        }

        private void ImportImageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Multiselect = true;
            op.Title = W.GetResourceValue("ImageFileDialogBoxTitle");
            op.CheckFileExists = true;
            op.Filter = W.GetResourceValue("ImageFileDialogBoxExtensions");
            op.FilterIndex = 1;
            op.ShowDialog();

            // If the dialog is cancelled, FileNames is empty and nothing is added.
            if (op.FileNames.Length > 0)
            {
                foreach (var filename in op.FileNames)
                {
                    var bi = new BitmapImage();
                    using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        bi.BeginInit();
                        bi.StreamSource = stream;
                        // OnLoad decodes the whole stream during EndInit, so the bitmap still
                        // works after the using block closes the file.
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.EndInit();
                        bi.Freeze();
                    }
                    AddImageToToolbox(bi, filename);
                }
            }

            e.Handled = true;
        }

        private void AddImageToToolbox(ImageSource imgSource, string filename)
        {
            Image img = new Image();
            img.Source = imgSource;

            ImageToolboxItem item = new ImageToolboxItem(this);
            item.Content = img;
            item.Filename = filename;

            this.Items.Add(item);
        }

        #endregion // Private Helpers
    }
}
