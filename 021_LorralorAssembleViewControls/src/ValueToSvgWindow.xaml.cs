/*
 * A dialog that edits up to sixteen rows, each pairing a number with a vector graphic chosen by a
 * text key. Each row's SVGImage shows the graphic, and its Tag holds the key; ok_Click reads the
 * Tag, not the image. Initialize builds the parallel row lists, blanks them, and fills rows in
 * list order. A row's button opens the shared SvgManagement picker and applies the chosen key to
 * that row. OK keeps only the rows that have both a key and a number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevComponents.WpfEditors;
using DevComponents.WpfRibbon;
using SVGImage.SVG;
using Lorralor.Assemble.Model;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ValueToSvgWindow.xaml
    /// </summary>
    public partial class ValueToSvgWindow : AdvWindow
    {
        private List<ValueToText> _values;

        public ValueToSvgWindow()
        {
            InitializeComponent();

            Globals.AddResource(Resources, Globals.Common);
            Globals.AddResource(Resources, Globals.Default);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Loaded += window_Loaded;
            DataContext = this;

           
           
        }

        /// <summary>
        /// Points[i] and values[i] form row i; btn_Click and ok_Click both rely on this shared
        /// zero-based index.
        /// </summary>
        List<SVGImage.SVG.SVGImage> Points = new List<SVGImage.SVG.SVGImage>();
        List<DoubleInput> values = new List<DoubleInput>();

        /// <summary>
        /// The list may hold at most sixteen entries, because entry i is written into row i.
        /// </summary>
        public void Initialize(List<ValueToText> list)
        {
           // This parameterless overload fills the row lists and must run before any indexing; the
           // event-handler overload only sets the icon.
           window_Loaded();
            ClearValues();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    SetValueBox(list[i], Points[i], values[i]);
                }
            }
        }

        private void window_Loaded()
        {
            Points.Clear();
            values.Clear();
            Points.Add(point1);
            Points.Add(point2);
            Points.Add(point3);
            Points.Add(point4);
            Points.Add(point5);
            Points.Add(point6);
            Points.Add(point7);
            Points.Add(point8);
            Points.Add(point9);
            Points.Add(point10);
            Points.Add(point11);
            Points.Add(point12);
            Points.Add(point13);
            Points.Add(point14);
            Points.Add(point15);
            Points.Add(point16);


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

        private void SetValueBox(ValueToText value, SVGImage.SVG.SVGImage point, DoubleInput value1)
        {
            SetValueByString(value.Text, point);
            value1.Value = value.Value;
           
        }

        /// <summary>
        /// The key is resolved through the current schema. A key that resolves to a non-empty
        /// graphic string is rendered and stored in Tag. An empty key, or one the schema cannot
        /// resolve, shows an empty DrawingGroup and clears Tag, so ok_Click then drops that row.
        /// </summary>
        private static void SetValueByString(string text, SVGImage.SVG.SVGImage svgImage)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var code = text;
                code = Globals.CurrentSchema.GetVectorGraphicString(text);
                if (!string.IsNullOrEmpty(code))
                {
                    svgImage.ImageSource = LocalAppFolderUtility.GetSVGSource(code);
                    svgImage.Tag = text;
                }
                else
                {
                    svgImage.ImageSource = new DrawingGroup();
                    svgImage.Tag = null;
                }
            }
            else
            {
                svgImage.ImageSource = new DrawingGroup();
                svgImage.Tag = null;

            }
        }

        /// <summary>
        /// Resets Source and Tag; a null Tag marks the row as empty for ok_Click.
        /// </summary>
        private void ClearValues()
        {
           
            foreach (var t in Points)
            {
                t.Source = null;
                t.Tag = null;
            }

            foreach (var doubleInput in values)
            {
                doubleInput.Value = null;
            }
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = Application.Current.MainWindow.Icon;
        }

        public List<ValueToText> Values
        {
            get { return _values; }
            set { _values = value; }
        }
        /// <summary>
        /// Rows without a Tag or without a number are skipped, and the kept rows are packed in
        /// order. For example, rows 2 and 5 filled yield a two-entry list that reloads into rows 1
        /// and 2.
        /// </summary>
        void ok_Click(object sender, RoutedEventArgs e)
        {
            Values = new List<ValueToText>();
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].Tag != null)
                {
                   
                    if (values[i].Value.HasValue)
                    {
                        Values.Add(new ValueToText() { Value = values[i].Value.Value, Text = Points[i].Tag.ToString() });
                    }
                }
            }

            DialogResult = true;
            Close();
        }

       
        /// <summary>
        /// The button's Tag holds the zero-based row index; a Tag of 3 selects Points[3], the
        /// fourth row.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
       
            var index = Convert.ToInt32(((Button)sender).Tag);
            var image = Points[index];
            // CreateWindow sets SvgManagement.Window, which the following lines then read.
            SvgManagement.CreateWindow();
           
            var ok = SvgManagement.Window.ShowDialog();
            // The selection is applied only when the picker returns true, its Continue flag is set
            // and an image is selected; otherwise the row keeps its current graphic and key.
            if (ok != null && (bool) ok && SvgManagement.Window.Continue && SvgManagement.Window.SelectedImage != null)
            {
                SetValueByString(SvgManagement.Window.SelectedImage,image);
            }

        }

    }

}
