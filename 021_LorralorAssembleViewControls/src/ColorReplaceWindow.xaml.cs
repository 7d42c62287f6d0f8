/*
 * Lets the user pick a replacement for each brush in a given list. The constructor wraps every
 * incoming SolidColorBrush in a ColorConvert, setting both its current and new brush to that same
 * brush, so an untouched entry maps a colour to itself. The window is its own DataContext, which
 * lets the XAML reach Colors. OK only closes the dialog with a true result; the replacements are
 * read from Colors.
 */
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using DevComponents.WpfEditors;
using DevComponents.WpfRibbon;
using System.Windows.Controls;
using DevComponents.WPF.Controls;
using System.Windows.Media;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ColorReplaceWindow.xaml
    /// </summary>
    public partial class ColorReplaceWindow : AdvWindow
    {
        private List<ColorConvert> colors;


        #region Constructor
        public ColorReplaceWindow(List<SolidColorBrush> brushes)
        {
            this.InitializeComponent();
            // This runs right after InitializeComponent and before DataContext is assigned, so
            // Colors is already filled when bindings first resolve.
            BuildColorsCollection(brushes);
            Globals.AddResource(this.Resources, "BaseStyle");
            Globals.AddResource(this.Resources, "GlobalPropertyGridStyle");
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += new RoutedEventHandler(ColorPicker_Loaded);
            this.DataContext = this;
        }

        public List<ColorConvert> Colors
        {
            get { return colors; }
            set { colors = value; }
        }

        /// <summary>
        /// The list keeps the input order, one entry per brush, duplicates included. A null brushes
        /// list throws here, in the constructor.
        /// </summary>
        private void BuildColorsCollection(List<SolidColorBrush> brushes)
        {
            Colors = new List<ColorConvert>();

            foreach (SolidColorBrush brush in brushes)
            {
                Colors.Add(new ColorConvert() { ActualBrush = brush, NewBrush = brush});   
            }
        }
        #endregion

        #region Events
        private void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        #endregion
    }
}
