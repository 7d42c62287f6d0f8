// Stand-in for DevComponents.WpfEditors.DoubleInput (a commercial WPF control suite, not served):
// a text box for a number, with the members the project's panels call.
using System.Globalization;
using System.Windows.Controls;

namespace DevComponents.WpfEditors
{
    public class DoubleInput : TextBox
    {
        public double MinValue { get; set; } = double.MinValue;

        public double MaxValue { get; set; } = double.MaxValue;

        /// <summary>The text shown while there is no value (as the tooltip of the empty box).</summary>
        public string WatermarkText
        {
            get { return ToolTip as string; }
            set { ToolTip = value; }
        }

        /// <summary>The number typed in, or null while the box is empty or holds no number.</summary>
        public double? Value
        {
            get
            {
                double value;
                return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ? value : (double?)null;
            }
            set { Text = value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty; }
        }
    }
}
