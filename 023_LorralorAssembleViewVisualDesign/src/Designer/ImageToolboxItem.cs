/*
 * Represents an image entry in an ImageToolbox that, once loaded, answers the standard Delete
 * command by removing itself from that toolbox's items and deleting the file named by Filename.
 * The owning toolbox is fixed at construction. Filename is passed straight to File.Delete, so it
 * should be set first.
 */
using Microsoft.Web.WebView2.Wpf;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Authentication;
using Lorralor.Assemble.View.VisualDesigner.BizComponents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorralor.Assemble.Common;
using System.Xml.Linq;

namespace Lorralor.Assemble.View.VisualDesigner.Designer
{
    public class ImageToolboxItem : RssToolboxItem
    {
        private ImageToolbox toolbox;
        private string filename;


        public ImageToolboxItem(ImageToolbox container)
        {
            toolbox = container;
            Loaded += OnLoaded;
        }


        public static RoutedCommand DeleteImage = new RoutedCommand();

        /// <summary>
        /// The item leaves the toolbox before the file is deleted, so if File.Delete throws, the
        /// entry is already gone and the event stays unhandled.
        /// </summary>
        private void OnDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            toolbox.Items.Remove(this);
            File.Delete(Filename);
            e.Handled = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a single Delete binding even when Loaded fires again on reload,
            // but it also discards any bindings added earlier.
            CommandBindings.Clear();
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDeleteExecuted));
        }


        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }
    }
}
