/*
 * Shows a fixed grid of sixteen text boxes paired with sixteen number inputs, lets the user edit
 * value and text pairs in them, and returns the result as a new list. Initialize must run before
 * the dialog is shown: it gathers the paired controls into two parallel lists, blanks every row,
 * then copies the incoming entries into rows by position. The confirm button reads the same
 * parallel lists back into Values.
 */
using DevComponents.WpfEditors;
using DevComponents.WpfRibbon;

using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ValueToTextWindow.xaml
    /// </summary>
    public partial class ValueToTextWindow : AdvWindow
    {
        /// <summary>
        /// These are parallel lists: index i of textBoxes and index i of valueInputs form one row,
        /// and ValueToTextWindow_Loaded fills both in the same order.
        /// </summary>
        List<TextBox> textBoxes = new List<TextBox>();
        List<DoubleInput> valueInputs = new List<DoubleInput>();

        public ValueToTextWindow()
        {
            InitializeComponent();
            ViewModel.Common.Globals.AddResource(base.Resources, "ViewItemDefaultCommonStyles.xaml");
            ViewModel.Common.Globals.AddResource(base.Resources, "ViewModelResourceGlobal.xaml");
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // This handler only copies the main window's icon; the row lists are built by
            // Initialize, not by the Loaded event.
            this.Loaded += ViewResolutionWindow_Loaded;
            this.DataContext = this;
        }

        public void Initialize(List<ValueToText> list)
        {
            // Called directly so the control lists exist before rows are filled. It clears both
            // lists first, so repeated calls do not add duplicate controls.
            ValueToTextWindow_Loaded();
            ClearItems();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    EditItem(list[i], textBoxes[i], valueInputs[i]);
                }
            }
        }

        private void ValueToTextWindow_Loaded()
        {
            textBoxes.Clear();
            valueInputs.Clear();

            textBoxes.Add(txt1);
            textBoxes.Add(txt2);
            textBoxes.Add(txt3);
            textBoxes.Add(txt4);
            textBoxes.Add(txt5);
            textBoxes.Add(txt6);
            textBoxes.Add(txt7);
            textBoxes.Add(txt8);
            textBoxes.Add(txt9);
            textBoxes.Add(txt10);
            textBoxes.Add(txt11);
            textBoxes.Add(txt12);
            textBoxes.Add(txt13);
            textBoxes.Add(txt14);
            textBoxes.Add(txt15);
            textBoxes.Add(txt16);

            valueInputs.Add(val1);
            valueInputs.Add(val2);
            valueInputs.Add(val3);
            valueInputs.Add(val4);
            valueInputs.Add(val5);
            valueInputs.Add(val6);
            valueInputs.Add(val7);
            valueInputs.Add(val8);
            valueInputs.Add(val9);
            valueInputs.Add(val10);
            valueInputs.Add(val11);
            valueInputs.Add(val12);
            valueInputs.Add(val13);
            valueInputs.Add(val14);
            valueInputs.Add(val15);
            valueInputs.Add(val16);
        }


        private void EditItem(ValueToText valueToText, TextBox txt, DoubleInput val)
        {
            txt.Text = valueToText.Text;
            val.Value = valueToText.Value;
        }

        private void ClearItems()
        {
            foreach (var item in textBoxes)
            {
                item.Text = string.Empty;
            }

            foreach (var item in valueInputs)
            {
                // Null leaves the number input empty, and Btn_Click treats a row with an empty
                // number as unfinished.
                item.Value = null;
            }
        }

        private void ViewResolutionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            base.Icon = Application.Current.MainWindow.Icon;
        }
        /// <summary>
        /// Stays null until the confirm button is clicked, so callers read it only after ShowDialog
        /// returns true.
        /// </summary>
        List<ValueToText> _Values;
        public List<ValueToText> Values
        {
            get { return _Values; }
            set { _Values = value; }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            Values = new List<ValueToText>();
            for (int i = 0; i < textBoxes.Count; i++)
            {
                // A row is kept only when it has both non-empty text and a number. For example,
                // text "Low" with value 0 is kept, while a number with blank text is dropped. Kept
                // rows stay in their on-screen order.
                if (!string.IsNullOrEmpty(textBoxes[i].Text))
                {
                    if (valueInputs[i].Value.HasValue)
                    {
                        Values.Add(new ValueToText() { Value = valueInputs[i].Value.Value, Text = textBoxes[i].Text });
                    }
                }
            }

            DialogResult = true;
            Close();
        }
    }
}
