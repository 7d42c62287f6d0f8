/*
 * Shows the devices found by a NetworkScanner in a list and narrows them by IP text, host name and
 * ports. StartSearch starts the scanner and a one-second DispatcherTimer whose ticks refresh the
 * list's default collection view, and StopSearch stops both. Unloading the control stops only the
 * scanner. When the control loads, it binds the scanner's NetworkDevices collection to the list
 * and installs DeviceFilter on its view. Every change to the filter text boxes or the port check
 * boxes then refreshes that view, so the filter runs again for each item.
 */
using log4net;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using LANRERO.ControllerInitialization.Model.Classes;
using System.Threading;
using Lorralor.Assemble.View.Common;
using Lorralor.Core;

namespace ControllerInitialization.Controls
{
    /// <summary>
    /// Interaction logic for NetworkSelection.xaml
    /// </summary>
    public partial class NetworkSelection : UserControl
    {
        /// <summary>
        /// Backing store for ParentWindow. It defaults to null, so ConvertedParentWindow returns
        /// null until a window is assigned.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(NetworkSelection), new PropertyMetadata(null));
        private LANRERO.ControllerInitialization.Model.Classes.Configuration _configuration;

        public LANRERO.ControllerInitialization.Model.Classes.Configuration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                _configuration = value;
            }
        }

        /// <summary>
        /// Casts ParentWindow to MainWindow. The direct cast throws InvalidCastException if some
        /// other kind of Window was set.
        /// </summary>
        public MainWindow ConvertedParentWindow
        {
            get
            {
                if (ParentWindow != null)
                    return (MainWindow)ParentWindow;
                else
                    return null;
            }
        }

        public Window ParentWindow
        {
            get
            {
                return (Window)GetValue(ParentWindowProperty);
            }
            set
            {
                SetValue(ParentWindowProperty, value);
            }
        }

        /// <summary>
        /// Timer to force to refresh item view
        /// </summary>
        public System.Windows.Threading.DispatcherTimer AutoRefresh;

        /// <summary>
        /// Created as a field initializer, before the constructor body runs, so the filter handlers
        /// can fall back to its NetworkDevices at any time, even before Loaded.
        /// </summary>
        public Lorralor.Assemble.View.Common.NetworkScanner Helper = new Lorralor.Assemble.View.Common.NetworkScanner(1000);

        /// <summary>
        /// Main constructor
        /// </summary>
        public NetworkSelection()
        {
            // Makes bindings in the control's XAML resolve against the control's own properties,
            // such as ParentWindow.
            this.DataContext = this;

            // The timer is only prepared here; it does not tick until StartSearch is called.
            AutoRefresh = new System.Windows.Threading.DispatcherTimer();
            AutoRefresh.Interval = TimeSpan.FromSeconds(1);
            AutoRefresh.Tick += new EventHandler(AutoRefresh_Tick);

            InitializeComponent();

            // On unload only the scanner is stopped; StopSearch is the method that also stops the
            // timer.
            this.Unloaded += NetworkSelection_Unloaded;
        }

        private void NetworkSelection_Unloaded(object sender, RoutedEventArgs e)
        {
            Helper.StopIpCheck();
        }

        public void StartSearch()
        {
            Helper.StartIpCheck();

            AutoRefresh.Start();
        }

        public void StopSearch()
        {
            Helper.StopIpCheck();

            AutoRefresh.Stop();
        }

        private void AutoRefresh_Tick(object sender, EventArgs e)
        {
            // Runs DeviceFilter again over the scanner's collection, so devices whose address,
            // name or port flags changed since the last tick are shown or hidden.
            CollectionViewSource.GetDefaultView(networkDevices.ItemsSource).Refresh();
        }


        #region DeviceFilter

        private void NetworkSelection_Loaded(object sender, RoutedEventArgs e)
        {
            // The default view is shared for each source collection, so the filter set here is the
            // same one the timer and the filter handlers refresh. Until this runs, no filter is
            // installed and every device is shown.
            networkDevices.ItemsSource = Helper.NetworkDevices;

            (CollectionViewSource.GetDefaultView(networkDevices.ItemsSource) as CollectionView).Filter = DeviceFilter;
        }

        /// <summary>
        /// Keeps a device only when all three tests pass: IP, host name and ports. An empty text
        /// box, or no port selected at all, makes its test pass.
        /// </summary>
        private bool DeviceFilter(object item)
        {
            Lorralor.Assemble.View.Common.Device deviceItem = item as Lorralor.Assemble.View.Common.Device;

            bool isIpMatch = false;
            bool isHostNameMatch = false;
            bool isPortMatch = false;

            // Check requested Ip
            if (!string.IsNullOrEmpty(filterIp.Text))
            {
                // Case-sensitive substring test, so a partial address keeps every device whose
                // address contains it.
                if (deviceItem.IpAddress.Contains(filterIp.Text)) isIpMatch = true;
            }
            else
            {
                isIpMatch = true;
            }

            // Check requested Host Name
            if (!string.IsNullOrEmpty(filterHostName.Text))
            {
                // Case-insensitive substring test. A device with a null or empty host name is
                // hidden whenever a host name filter is set.
                if (!string.IsNullOrEmpty(deviceItem.HostName) && deviceItem.HostName.ToLower().Contains(filterHostName.Text.ToLower())) isHostNameMatch = true;
            }
            else
            {
                isHostNameMatch = true;
            }

            // Check requested port
            string portCombination = "";
            // A check box whose IsChecked is null counts as unchecked, both here and in the checks
            // below.
            if (!string.IsNullOrEmpty(filterPort.Text) || (RuntimeCheckbox.IsChecked.HasValue && RuntimeCheckbox.IsChecked.Value) ||
                (SSHCheckbox.IsChecked.HasValue && SSHCheckbox.IsChecked.Value) || (HTTPCheckbox.IsChecked.HasValue && HTTPCheckbox.IsChecked.Value) ||
                (ModbusCheckbox.IsChecked.HasValue && ModbusCheckbox.IsChecked.Value) || (BacmetCheckbox.IsChecked.HasValue && BacmetCheckbox.IsChecked.Value) ||
                (KnxCheckbox.IsChecked.HasValue && KnxCheckbox.IsChecked.Value))
            {
                // The free text and the checked boxes are joined into one space-separated list.
                // For example, text 500 with SSH checked gives "500 22".
                if (!string.IsNullOrEmpty(filterPort.Text))
                    portCombination = filterPort.Text;

                if (RuntimeCheckbox.IsChecked.HasValue)
                {
                    if (RuntimeCheckbox.IsChecked.Value) portCombination += " 50000";
                }
                if (SSHCheckbox.IsChecked.HasValue)
                {
                    if (SSHCheckbox.IsChecked.Value) portCombination += " 22";
                }
                if (HTTPCheckbox.IsChecked.HasValue)
                {
                    if (HTTPCheckbox.IsChecked.Value) portCombination += " 80";
                }
                if (ModbusCheckbox.IsChecked.HasValue)
                {
                    if (ModbusCheckbox.IsChecked.Value) portCombination += " 502";
                }
                if (BacmetCheckbox.IsChecked.HasValue)
                {
                    if (BacmetCheckbox.IsChecked.Value) portCombination += " 47808";
                }
                if (KnxCheckbox.IsChecked.HasValue)
                {
                    if (KnxCheckbox.IsChecked.Value) portCombination += " 3671";
                }

                // Ports are OR'ed: any listed port the device reports as open sets the match. When
                // the text box is empty, the list starts with a space, so the first token is empty
                // and falls through to default.
                foreach (string singlePort in portCombination.Split(' '))
                {
                    // Only these eleven port numbers are recognised. Any other token, such as
                    // "22,80" typed as one word, is ignored, and if every token is ignored the
                    // device is hidden.
                    switch (singlePort)
                    {
                        case "50000":
                            // A port counts only when its flag has a value and that value is true;
                            // a null flag does not match.
                            if (deviceItem.Port50000.HasValue && deviceItem.Port50000.Value) isPortMatch = true;
                            break;
                        case "22":
                            if (deviceItem.Port22.HasValue && deviceItem.Port22.Value) isPortMatch = true;
                            break;
                        case "80":
                            if (deviceItem.Port80.HasValue && deviceItem.Port80.Value) isPortMatch = true;
                            break;
                        case "502":
                            if (deviceItem.Port502.HasValue && deviceItem.Port502.Value) isPortMatch = true;
                            break;
                        case "47808":
                            if (deviceItem.Port47808.HasValue && deviceItem.Port47808.Value) isPortMatch = true;
                            break;
                        case "3671":
                            if (deviceItem.Port3671.HasValue && deviceItem.Port3671.Value) isPortMatch = true;
                            break;
                        case "500":
                            if (deviceItem.Port500.HasValue && deviceItem.Port500.Value) isPortMatch = true;
                            break;
                        case "801":
                            if (deviceItem.Port801.HasValue && deviceItem.Port801.Value) isPortMatch = true;
                            break;
                        case "300":
                            if (deviceItem.Port300.HasValue && deviceItem.Port300.Value) isPortMatch = true;
                            break;
                        case "48898":
                            if (deviceItem.Port48898.HasValue && deviceItem.Port48898.Value) isPortMatch = true;
                            break;
                        case "41100":
                            if (deviceItem.Port41100.HasValue && deviceItem.Port41100.Value) isPortMatch = true;
                            break;
                        default:
                            // Ignore other requested port,wrong port which has been requested.
                            break;
                    }
                }
            }
            else
            {
                // NO PORT Selected hence show all
                isPortMatch = true;
            }

            // For example, a device that matches the IP text but has none of the selected ports
            // open is rejected.
            if (isIpMatch && isHostNameMatch && isPortMatch) return true;
            else return false;
        }

        private void filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Binds the list first if the text changes before Loaded has run, so GetDefaultView
            // has a collection to work on.
            if (networkDevices.ItemsSource == null) networkDevices.ItemsSource = Helper.NetworkDevices;
            CollectionViewSource.GetDefaultView(networkDevices.ItemsSource).Refresh();
        }

        private void PortFilterCheckBoxes_CheckedChange(object sender, RoutedEventArgs e)
        {
            // Same handling as filter_TextChanged, for the port check boxes.
            if (networkDevices.ItemsSource == null) networkDevices.ItemsSource = Helper.NetworkDevices;
            CollectionViewSource.GetDefaultView(networkDevices.ItemsSource).Refresh();
        }

        #endregion

    }
}
