/*
 * Shows one connector of a module as a row with its name, its current value and an optional marker
 * for expert features. The constructor formats the first value and then reformats it on each
 * ValueChanged event until the control is unloaded. Every value change also flashes the value
 * button from orange to light gray. The extras marker and the mouse handler use the same
 * conditions: expert mode, a port, and a non-empty virtual connection group. When these hold, a
 * click opens a VirtualConnectionWindow for the connector.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Visualization.Core;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Visualization.UI.View;

namespace Lorralor.Assemble.Visualization.UI.Display.ModuleAssignment
{
    /// <summary>
    /// Interaktionslogik für ModulConnectorItem.xaml
    /// </summary>
    public partial class ModulConnectorItem : UserControl, INotifyPropertyChanged
    {
        public Lorralor.Assemble.ViewModel.Visualization.Connector Connector { get; set; }

        public ModulConnectorItem(Lorralor.Assemble.ViewModel.Visualization.Connector connector)
        {
            this.Connector = connector;
            // InitializeComponent runs before SetValue so that valueButton exists when the queued
            // flash animation runs.
            InitializeComponent();
            SetValue();
            SetExtraMarker();
            this.Connector.ValueChanged += Connector_ValueChanged;
            this.DataContext = this;
            // ValueChanged is unsubscribed on Unloaded, so a control that is loaded again keeps
            // showing its last value.
            this.Unloaded += new RoutedEventHandler(ModulConnectorItem_Unloaded);
        }

        void ModulConnectorItem_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Connector.ValueChanged -= Connector_ValueChanged;
        }

        /// <summary>
        /// Digital pins show the localized On text for values above zero and Off for zero or below.
        /// Other types show the number's ToString, for example 12.5 gives "12.5". A missing value
        /// shows "-".
        /// </summary>
        private void SetValue()
        {
            if (Connector.NewValue.HasValue)
            {
                if (Connector.ValueType == PinTypes.Digital)
                {
                    if (Connector.NewValue.Value > 0)
                    {
                        Value = Globals.GetResourceValue("Lorralor.Assemble.Buttons.On");
                    }
                    else
                    {
                        Value = Globals.GetResourceValue("Lorralor.Assemble.Buttons.Off");
                    }
                }
                else
                {
                    Value = Connector.NewValue.ToString();
                }
            }
            else
            {
                Value = "-";
            }
        }

        void Connector_ValueChanged(object sender, EventArgs e)
        {
            SetValue();
        }

        /// <summary>
        /// The "?" default is never seen in practice, because the constructor calls SetValue at
        /// once.
        /// </summary>
        private string _value = "?";

        public string Value
        {
            get
            {
                return _value;
            }
            // Every assignment raises PropertyChanged and flashes the button, even if the text is
            // unchanged. The animation is queued with BeginInvoke rather than run at once.
            set
            {
                _value = value;
                this.OnPropertyChanged("Value");
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var c = new System.Windows.Media.Animation.ColorAnimation();
                    c.From = Colors.Orange;
                    c.To = Colors.LightGray;
                    c.Duration = TimeSpan.FromSeconds(1.0);
                    valueButton.Background.BeginAnimation(SolidColorBrush.ColorProperty, c);
                }));
            }
        }

        /// <summary>
        /// Worked out only once, in the constructor, so a later switch into or out of expert mode
        /// does not change the marker. The click handler checks the conditions again on each click.
        /// </summary>
        private void SetExtraMarker()
        {

            ExtrasVisibility = System.Windows.Visibility.Collapsed;
            if (DisplayGlobals.IsExpertMode)
            {
                if ((Connector != null) && (Connector.Port != null))
                {
                    if (!string.IsNullOrEmpty(Connector.VirtualConnectionGroup))
                    {
                        ExtrasVisibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }


        /// <summary>
        /// Read fresh on each access but never announced through PropertyChanged, so bindings pick
        /// it up only when first bound.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Connector != null)
                {
                    return Connector.GetConnectorName();
                }
                else
                {
                    return "-";
                }
            }
        }



        /// <summary>
        /// Opens a new non-modal window on every qualifying click, so repeated clicks open several
        /// windows.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DisplayGlobals.IsExpertMode)
            {
                if ((Connector != null) && (Connector.Port != null))
                {
                    if (!string.IsNullOrEmpty(Connector.VirtualConnectionGroup))
                    {
                        var windowVirtualConnection = new VirtualConnectionWindow(Connector);
                        windowVirtualConnection.Show();
                    }
                }
            }
        }

        private System.Windows.Visibility _extraVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility ExtrasVisibility
        {
            get
            {
                return _extraVisibility;
            }
            set
            {
                _extraVisibility = value;
                OnPropertyChanged("ExtrasVisibility");
            }
        }

        #region INotifi...

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
