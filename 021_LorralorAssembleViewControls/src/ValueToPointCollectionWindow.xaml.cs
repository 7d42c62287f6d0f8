/*
 * A dialog that edits up to sixteen rows, each pairing a number with a point-collection text.
 * Initialize first builds the parallel row lists from the named controls, then blanks every row
 * and fills rows from the incoming list in order. ok_Click rebuilds Values from the rows that have
 * both a non-empty text and a number, parsing the text with PointCollectionConverter. The calling
 * editor reads Values only when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevComponents.WpfEditors;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ValueToPointCollectionWindow.xaml
    /// </summary>
    public partial class ValueToPointCollectionWindow : AdvWindow
    {

        /// <summary>
        /// Result read by the caller after OK; ok_Click replaces it with a new list rather than
        /// editing the one passed to Initialize.
        /// </summary>
        private List<ValueToPointCollection> _values;

        public ValueToPointCollectionWindow()
        {
            InitializeComponent();

            Globals.AddResource(Resources, Globals.Common);
            Globals.AddResource(Resources, Globals.Default);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += OnLoaded;
            DataContext = this;
        }

        /// <summary>
        /// points[i] and values[i] form row i; both lists are filled in the same order, so the
        /// shared index pairs the text box with its number input.
        /// </summary>
        List<TextBox> points = new List<TextBox>();
        List<DoubleInput> values = new List<DoubleInput>();

        /// <summary>
        /// The list may hold at most sixteen entries, because entry i is written into row i of the
        /// fixed control lists.
        /// </summary>
        public void Initialize(List<ValueToPointCollection> list)
        {
            //集合初始化
            OnLoaded();
            // Clearing after the lists are built blanks all sixteen rows, so rows beyond
            // list.Count stay empty.
            ClearValues();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    SetValueBox(list[i],points[i],values[i]);
                }
            }
        }

        private void OnLoaded()
        {
            // Clearing first keeps each list at sixteen controls if Initialize runs more than
            // once.
            points.Clear();
            values.Clear();
            points.Add(pointByValue1);
            points.Add(pointByValue2);
            points.Add(pointByValue3);
            points.Add(pointByValue4);
            points.Add(pointByValue5);
            points.Add(pointByValue6);
            points.Add(pointByValue7);
            points.Add(pointByValue8);
            points.Add(pointByValue9);
            points.Add(pointByValue10);
            points.Add(pointByValue11);
            points.Add(pointByValue12);
            points.Add(pointByValue13);
            points.Add(pointByValue14);
            points.Add(pointByValue15);
            points.Add(pointByValue16);


            values.Add(value1);
            values.Add(value2);
            values.Add(value3);
            values.Add(value4);
            values.Add(value5);
            values.Add(value6);
            values.Add(value7);
            values.Add(value8);
            values.Add(value9);
            values.Add(value10);
            values.Add(value11);
            values.Add(value12);
            values.Add(value13);
            values.Add(value14);
            values.Add(value15);
            values.Add(value16);
        }

        private void SetValueBox(ValueToPointCollection value, TextBox point, DoubleInput value1)
        {
            // Invariant culture matches the ConvertFromInvariantString call in ok_Click, so the
            // text parses back the same way regardless of the user's locale.
            point.Text = value.Points.ToString(CultureInfo.InvariantCulture);
            value1.Value = value.Value;
        }

        private void ClearValues()
        {
            foreach (var t in points)
            {
                t.Text = string.Empty;
            }

            foreach (var doubleInput in values)
            {
                doubleInput.Value = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Icon = Application.Current.MainWindow.Icon;
        }

        void ok_Click(object sender, RoutedEventArgs e)
        {
            // Rows are kept in order with blank rows skipped, so filled rows 1 and 3 become
            // entries 0 and 1, and reopening shows them in rows 1 and 2.
            Values = new List<ValueToPointCollection>();
            for (int i = 0; i < points.Count; i++)
            {
                if (!string.IsNullOrEmpty(points[i].Text))
                {
                    if (values[i].Value.HasValue)
                    {
                        // A text that fails to parse drops only that row; the other rows are still
                        // collected.
                        try
                        {
                            var c = new PointCollectionConverter();
                            var p = (PointCollection)c.ConvertFromInvariantString(points[i].Text);
                            Values.Add(new ValueToPointCollection() { Value = values[i].Value.Value, Points = p });
                        }
                        catch (Exception)
                        {
                        }
                    }


                }
            }

            DialogResult = true;
            Close();
        }

        public List<ValueToPointCollection> Values
        {
            get { return _values; }
            set { _values = value; }
        }


    }

}
