/*
 * Shows up to sixteen colour slots, each pairing a BrushControl with a DoubleInput that shows the
 * slot's 1-based number, and hands back the chosen colours as System.Drawing colours. A caller
 * runs Initialize with a colour array, which collects the XAML controls into two parallel lists,
 * clears every slot and then fills one slot per array entry. When OK is clicked, each brush
 * control's ActiveColor is read back into Values in slot order and the dialog closes with a true
 * result. Values stays null until OK has been clicked.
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
    /// Interaction logic for ColorListWindow.xaml
    /// </summary>
    public partial class ColorListWindow : AdvWindow
    {
        /// <summary>
        /// Parallel to DoubleInputs: index i in both lists is the same slot. Both lists are empty
        /// until BuildControlsCollection runs.
        /// </summary>
        private List<BrushControl> ColorControls = new List<BrushControl>();
        private List<DoubleInput> DoubleInputs = new List<DoubleInput>();
        /// <summary>
        /// Backing store for Values. It is only filled by btnOk_Click.
        /// </summary>
        private System.Drawing.Color[] values;

        #region Constructor
        public ColorListWindow()
        {
            this.InitializeComponent();
            Globals.AddResource(this.Resources, "BaseStyle");
            Globals.AddResource(this.Resources, "GlobalPropertyGridStyle");
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += new RoutedEventHandler(ColorPicker_Loaded);
            this.DataContext = this;
        }


        /// <summary>
        /// The list may have at most sixteen entries, because entry i goes to the i-th control in
        /// lists of sixteen. A null list leaves every slot cleared. Example: a list of two colours
        /// fills slots 00 and 01, which show 1 and 2, and slots 02 to 15 stay empty.
        /// </summary>
        public void Initialize(System.Drawing.Color[] list)
        {
            // The lists are cleared before they are refilled, so calling Initialize again never
            // duplicates the controls.
            BuildControlsCollection();

            ClearValues();

            if (list != null)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    SetValue(i + 1, list[i], ColorControls[i], DoubleInputs[i]);
                }
            }
        }

        /// <summary>
        /// The order of these calls fixes the slot order: brushNN and dinNN share index NN.
        /// </summary>
        private void BuildControlsCollection()
        {
            ColorControls.Clear();
            DoubleInputs.Clear();

            ColorControls.Add(this.brush00);
            ColorControls.Add(this.brush01);
            ColorControls.Add(this.brush02);
            ColorControls.Add(this.brush03);
            ColorControls.Add(this.brush04);
            ColorControls.Add(this.brush05);
            ColorControls.Add(this.brush06);
            ColorControls.Add(this.brush07);
            ColorControls.Add(this.brush08);
            ColorControls.Add(this.brush09);
            ColorControls.Add(this.brush10);
            ColorControls.Add(this.brush11);
            ColorControls.Add(this.brush12);
            ColorControls.Add(this.brush13);
            ColorControls.Add(this.brush14);
            ColorControls.Add(this.brush15);

            DoubleInputs.Add(this.din00);
            DoubleInputs.Add(this.din01);
            DoubleInputs.Add(this.din02);
            DoubleInputs.Add(this.din03);
            DoubleInputs.Add(this.din04);
            DoubleInputs.Add(this.din05);
            DoubleInputs.Add(this.din06);
            DoubleInputs.Add(this.din07);
            DoubleInputs.Add(this.din08);
            DoubleInputs.Add(this.din09);
            DoubleInputs.Add(this.din10);
            DoubleInputs.Add(this.din11);
            DoubleInputs.Add(this.din12);
            DoubleInputs.Add(this.din13);
            DoubleInputs.Add(this.din14);
            DoubleInputs.Add(this.din15);
        }

        /// <summary>
        /// The Drawing colour is copied channel by channel into a WPF colour, so alpha is kept. For
        /// example, ARGB (255, 10, 20, 30) becomes the same four values in the media colour.
        /// </summary>
        private void SetValue(int id, System.Drawing.Color color, BrushControl brush, DoubleInput number)
        {
            brush.Brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            number.Value = id;
        }

        /// <summary>
        /// Runs before the fill, so slots with no matching list entry show no brush and no number.
        /// </summary>
        private void ClearValues()
        {
            foreach (BrushControl brush in ColorControls)
            {
                brush.Brush = null;
            }

            foreach (DoubleInput number in DoubleInputs)
            {
                number.Value = null;
            }
        }
        #endregion

        #region Events
        private void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
        }

        public System.Drawing.Color[] Values
        {
            get { return values; }
            set { values = value; }
        }

        /// <summary>
        /// One colour is produced per control, not per entry passed to Initialize, so a two-colour
        /// input still yields sixteen values. If Initialize never ran, the lists are empty and
        /// Values becomes a zero-length array.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Values = new System.Drawing.Color[ColorControls.Count];
            for (int i = 0; i < ColorControls.Count; i++)
            {
                Values[i] = System.Drawing.Color.FromArgb(ColorControls[i].ActiveColor.A, ColorControls[i].ActiveColor.R, ColorControls[i].ActiveColor.G, ColorControls[i].ActiveColor.B);
            }

            this.DialogResult = true;
            this.Close();
        }

        #endregion
    }
}
