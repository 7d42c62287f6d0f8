using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using LANRERO.Generator.Model.Classes;

namespace Ui
{
    public sealed class FunctionDetailView : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        private Function _function;
        internal ScrollViewer Scroller;
        internal ListView PrimaryList;
        internal ListView SecondaryList;
        private bool _contentLoaded;

        public FunctionDetailView(Function function)
        {
            Function = function;
            this.DataContext = this;
            InitializeComponent();
        }

        public Function Function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
                OnPropertyChanged(StringDecoder.Resolve(-973173499));
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox checkBox in VisualTreeHelpers.Descendants<CheckBox>(Scroller))
            {
                if (checkBox.Name.Equals(StringDecoder.Resolve(-973175224)))
                {
                    checkBox.Checked += new RoutedEventHandler(OnExpandCheckBoxChanged);
                    checkBox.Unchecked += new RoutedEventHandler(OnExpandCheckBoxChanged);
                }
            }
            foreach (ComboBox comboBox in VisualTreeHelpers.Descendants<ComboBox>(Scroller))
            {
                if (comboBox.Name.Equals(StringDecoder.Resolve(-973175187)))
                {
                    comboBox.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
                }
            }
            foreach (Expander expander in VisualTreeHelpers.Descendants<Expander>(this))
            {
                foreach (ListView listView in VisualTreeHelpers.Descendants<ListView>(expander))
                {
                    if (listView.Name == StringDecoder.Resolve(-973175293))
                    {
                        ComboBox selector = VisualTreeHelpers.Descendants<ComboBox>(expander).FirstOrDefault();
                        if (selector != null && expander.IsExpanded)
                        {
                            if (listView.Tag.ToString() == selector.SelectedValue.ToString())
                            {
                                listView.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                listView.Visibility = Visibility.Collapsed;
                            }
                        }
                        else if (expander.IsExpanded)
                        {
                            listView.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            listView.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        private void OnDetailsClick(object sender, RoutedEventArgs e)
        {
            FunctionDetailWindow window = new FunctionDetailWindow((Function)((Button)sender).Tag);
            window.Show();
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Scroller.ScrollToVerticalOffset(Scroller.VerticalOffset - e.Delta);
        }

        private void OnExpandCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            Expander expander = VisualTreeHelpers.FindAncestor<Expander>(checkBox);
            IEnumerable<WrapPanel> panels = VisualTreeHelpers.Descendants<WrapPanel>(expander);
            if (panels.Count() > 0 && panels.ToList()[0].Children.Count > 0)
            {
                expander.IsExpanded = checkBox.IsChecked.Value;
                foreach (ListView listView in VisualTreeHelpers.Descendants<ListView>(expander))
                {
                    if (listView.Name == StringDecoder.Resolve(-973175293))
                    {
                        if (expander.IsExpanded)
                        {
                            listView.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            listView.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            Expander expander = VisualTreeHelpers.FindAncestor<Expander>(comboBox);
            uint? selectedValue = comboBox.SelectedValue as uint?;
            expander.IsExpanded = selectedValue != 0u;
            foreach (ListView listView in VisualTreeHelpers.Descendants<ListView>(expander))
            {
                if (listView.Name == StringDecoder.Resolve(-973175293))
                {
                    if (listView.Tag.ToString() == comboBox.SelectedValue.ToString())
                    {
                        listView.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        listView.Visibility = Visibility.Collapsed;
                    }
                }
            }
            expander.BringIntoView();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri(StringDecoder.Resolve(-973175278), UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((FunctionDetailView)target).Loaded += new RoutedEventHandler(OnLoaded);
                    return;
                case 2:
                    ((Button)target).Click += new RoutedEventHandler(OnDetailsClick);
                    return;
                case 3:
                    Scroller = (ScrollViewer)target;
                    return;
                case 4:
                    PrimaryList = (ListView)target;
                    PrimaryList.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);
                    return;
                case 5:
                    SecondaryList = (ListView)target;
                    SecondaryList.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);
                    return;
                default:
                    _contentLoaded = true;
                    return;
            }
        }
    }
}
