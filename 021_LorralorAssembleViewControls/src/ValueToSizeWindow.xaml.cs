/*
 * A dialog that edits the four bounds of a ValueToSize. Initialize copies the bounds into the
 * inputs, with the two height bounds cast to int?. ok_Click always builds a new ValueToSize that
 * has either all four bounds or none, so IsActive on the result is true exactly when every input
 * was filled.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ValueToSizeWindow.xaml
    /// </summary>
    public partial class ValueToSizeWindow : AdvWindow
    {
        private ValueToSize _values;

        public ValueToSizeWindow()
        {
            InitializeComponent();
            Globals.AddResource(Resources, Globals.Common);
            Globals.AddResource(Resources, Globals.Default);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += OnLoaded;
            DataContext = this;
        }

        /// <summary>
        /// Height bounds are cast to int?, so a fractional height such as 12.7 is shown and saved
        /// as 12.
        /// </summary>
        public void Initialize(ValueToSize items)
        {
            // Until OK replaces it, Values still refers to the object passed in; the editor reads
            // it only after a true result.
            Values = items;
            valueMin.Value = Values.MinValueHeight;
            valueMax.Value = Values.MaxValueHeight;
            if (Values.MinToHeight.HasValue)
                minH.Value = (int?)Values.MinToHeight.Value;
            else
                minH.Value = null;

            if (Values.MaxToHeight.HasValue)
                maxS.Value = (int?)Values.MaxToHeight.Value;
            else
                maxS.Value = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Icon = Application.Current.MainWindow.Icon;
        }

        public ValueToSize Values
        {
            get { return _values; }
            set { _values = value; }
        }


        private void ok_Click(object sender, RoutedEventArgs e)
        {
            this.Values = new ValueToSize();
            // All four inputs must be filled; if even one is empty, every bound is cleared, which
            // turns the mapping off rather than leaving a partial range.
            if (valueMin.Value != null && valueMax.Value != null && minH.Value != null && maxS.Value != null)
            {
                this.Values.MinToHeight = minH.Value;
                this.Values.MaxToHeight = maxS.Value;
                this.Values.MinValueHeight = valueMin.Value;
                this.Values.MaxValueHeight = valueMax.Value;
            }
            else
            {
                this.Values.MinToHeight = null;
                this.Values.MaxToHeight = null;
                this.Values.MinValueHeight = null;
                this.Values.MaxValueHeight = null;
            }

            DialogResult = true;
            Close();
        }
    }
}
