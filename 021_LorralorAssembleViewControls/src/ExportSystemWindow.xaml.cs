/*
 * Collects export choices for a schema in a WPF dialog and hands them to
 * WorkerTasks.RunExportSystem as an ExportOptions object. The constructor registers a Loaded
 * handler with pre-export checks, then shows, hides and presets the option checkboxes for the
 * chosen connection type and for template or quick-export mode. The Loaded handler reads the
 * connection and schema fields, which the constructor assigns only after registering it; this
 * works because Loaded fires after construction. Any Loaded check can close the window before the
 * user acts. The export button turns checkbox states into options, and two other buttons open
 * modal settings and list windows on the same schema.
 */
namespace Lorralor.Assemble.View.Controls
{
    using DevComponents.Wpf.Windows;
    using DevComponents.WpfRibbon;
    using System.Windows;
    using System.IO;
    using Lorralor.Assemble.View.Common;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.View.Controls.Lists;
    using Lorralor.Assemble.ViewModel.Connect;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Core.Logging;
    using Lorralor.Assemble.Model.Plan;
    using System.Linq;
    using Lorralor.Assemble.Model.Points;
    using Lorralor.Assemble.Model.RuntimeTasks;
    using System;
    using System.Windows.Controls;
    using System.Net.NetworkInformation;
    using System.Net;
    using Lorralor.Assemble.ViewModel.Files;
    using Lorralor.Core;
    using System.Security.Cryptography;
    using Lorralor.Assemble.Model.Common;
    using System.Windows.Data;
    using System.Windows.Media.Animation;
    using LANRERO.RTC.Model.AssemblePoints;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.ViewModel.Ports;
    using static Lorralor.Assemble.ViewModel.Common.Globals;
    using System.Net.Sockets;

    public partial class ExportSystemWindow : AdvWindow
    {
        /// <summary>
        /// True when a template ID is given or quick export is requested; it forces fixed checkbox
        /// states, skips the import-before-export prompt and keeps ExportToServer false.
        /// </summary>
        bool singleCreation;
        ConnectionTypes connection;
        SchemaRss schema;
        /// <summary>
        /// Passed unchanged into ExportOptions.TemplateID on both export paths.
        /// </summary>
        string templateID = string.Empty;

        /// <summary>
        /// Delegates with an empty template ID and isQuickExport false, so singleCreation ends up
        /// false for this overload.
        /// </summary>
        public ExportSystemWindow(ConnectionTypes connection, SchemaRss schema) : this(connection, schema, string.Empty, false)
        {
        }

        /// <summary>
        /// Holds the connection label shown in the window; Controller, Mfc and NetworkDrive bind it
        /// to a schema property, while FileSystem assigns it directly.
        /// </summary>
        public static readonly DependencyProperty CurrentConnectionProperty =
             DependencyProperty.Register("CurrentConnection", typeof(string), typeof(ExportSystemWindow),
             new UIPropertyMetadata(string.Empty));

        public string CurrentConnection
        {
            get
            {
                return (string)GetValue(CurrentConnectionProperty);
            }
            set
            {
                SetValue(CurrentConnectionProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportSystemWindow" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="schema">The schema.</param>
        public ExportSystemWindow(ConnectionTypes connection, SchemaRss schema, string templateID, bool isQuickExport)
        {
            this.templateID = templateID;
            // Example: templateID "" with isQuickExport true gives true; templateID "T1" with
            // isQuickExport false also gives true.
            this.singleCreation = !string.IsNullOrEmpty(templateID) | isQuickExport;

            // Checks run in order: duplicate module-light IDs, Mfc offline, host name match, then
            // config import; only the last two can close the window.
            Loaded += new RoutedEventHandler(
           (e, x) =>
           {
               // Groups ModuleLight ports by the pair RtcValue and ModuleId; two ports sharing
               // both values trigger the warning, but loading continues.
               if (this.schema.GetPorts(PortTypes.ModuleLight).GroupBy(PortBase => new { PortBase.RtcValue, PortBase.ModuleId }).Any(d => d.Count() > 1))
               {
                   MessageBox.Show(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.ContainsDuplicateModuleLightIds), Globals.GetResourceValue(Lorralor_Assemble.View.Resources.Attention), MessageBoxButton.OK, MessageBoxImage.Warning);
               }
               // Only warns; the window stays open even though an Mfc export needs the schema
               // online.
               if (this.connection == ConnectionTypes.Mfc && !this.schema.IsOnline)
               {
                   MessageBox.Show(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.MfcConnectionError), Globals.GetResourceValue(Lorralor_Assemble.View.Resources.Attention), MessageBoxButton.OK, MessageBoxImage.Warning);
               }
               if (this.schema.IsOnline)
               {
                   // Starts as the full URL so the catch block can still show something if domain
                   // extraction throws.
                   string hostaddress = this.schema.ActiveCustomerServiceUrl;
                   try
                   {
                       hostaddress = NetworkHelper.ExtractDomainNameFromURL(this.schema.ActiveCustomerServiceUrl);
                       // Takes the first IPv4 address of the service host; if there is none, ip is
                       // null and serverName keeps the configured hostname, so no mismatch is
                       // reported.
                       var ip = Dns.GetHostEntry(hostaddress).AddressList.Where(address =>
                        address.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork)).FirstOrDefault();
                       var serverName = this.schema.ActiveServerHostname;
                       if (ip != null)
                       {
                           serverName = ip.ToString().Trim();
                       }
                       // A loopback result is not compared directly: a configured "::1" is kept as
                       // is, otherwise the first IPv4 address of this machine replaces it so it
                       // can match a configured LAN address.
                       if (serverName == "127.0.0.1" || serverName == "::1")
                       {
                           if (this.schema.ActiveServerHostname.Trim().Equals("::1"))
                           {
                               serverName = "::1";
                           }
                           else { 
                               ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(address =>
                                address.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork)).FirstOrDefault();
                               if (ip != null)
                               {
                                   serverName = ip.ToString();
                               }
                           }
                       }
                       if (!serverName.Trim().Equals(this.schema.ActiveServerHostname.Trim()))
                       {
                           var result = MessageBox.Show(string.Format(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.ConnectionWarning), hostaddress, this.schema.ActiveServerHostname, serverName), Globals.GetResourceValue(Lorralor_Assemble.View.Resources.ErrorTitle), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                           if (result != MessageBoxResult.Yes)
                           {
                               this.Close();
                               return;
                           }
                       }
                   }
                   catch (Exception ex)
                   {
                       // Any resolution or parsing failure only warns and logs; the window stays
                       // open and the import check still runs.
                       MessageBox.Show(string.Format(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.ConnectionUrlWarning), hostaddress), Globals.GetResourceValue(Lorralor_Assemble.View.Resources.ErrorTitle), MessageBoxButton.OK, MessageBoxImage.Warning);
                       Log.Debug("Controller Hostname resolved error: " + ex.Message);
                   }
               }
               // Asked only when no configuration has been loaded yet and this is a normal export;
               // Cancel closes, Yes opens the load dialog modally, and No continues straight to
               // the export window.
               if (!Globals.HasConfigLoadBeforeExport && !singleCreation)
               {
                   MessageBoxResult result = MessageBox.Show(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.ExportWithOutImport), Globals.GetResourceValue(Lorralor_Assemble.View.Resources.Attention), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                   if (result == MessageBoxResult.Cancel)
                   {
                       this.Close();
                       return;
                   }
                   if (result == MessageBoxResult.Yes)
                   {
                       try
                       {
                           LoadConfigWindow loadConfigWindow = new LoadConfigWindow(this.connection, this.schema);
                           loadConfigWindow.ShowDialog();
                       }
                       catch (Exception ex)
                       {
                           Log.Error("Error on loading config-file: ", ex);
                       }
                   }
               }
           }
       );

            // Takes the icon from the application's main window, so a main window must already
            // exist.
            Icon = Application.Current.MainWindow.Icon; // setting icon for export configuration window

            // Must run before any named control (uvHmiConfig, comboBox1 and so on) is touched
            // below.
            InitializeComponent();

            // Adds the two control resource dictionaries to this window's resources.
            Globals.AddResource(Resources, "Lorralor.Assemble.View.ControlResources.xaml");
            Globals.AddResource(Resources, "Lorralor.Assemble.View.ControlResources2.xaml");

            // Assigned after the Loaded handler was registered; the handler reads them only when
            // the window loads.
            this.connection = connection;
            this.schema = schema;

            // FileSystemAsCfg changes only the title, and connection values not listed here keep
            // the XAML defaults.
            switch (this.connection)
            {
                case ConnectionTypes.Controller:
                    this.Title += " - " + Globals.GetResourceValue(Lorralor_Assemble.View.Resources.Controller);
                    // The label follows the schema's IsProductionImage property and updates as
                    // soon as it changes.
                    var cb = new Binding(nameof(SchemaRss.IsProductionImage)) { Source = this.schema, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    this.SetBinding(CurrentConnectionProperty, cb);
                    uvHmiConfig.Visibility = Visibility.Hidden;
                    SharedData.Visibility = Visibility.Hidden;
                    WebVisuSupport.Visibility = Visibility.Hidden;
                    ImpFreigabe.Visibility = Visibility.Visible;
                    ImpFreigabe.IsChecked = true;
                    break;
                case ConnectionTypes.FileSystem:
                    this.Title += " - " + Globals.GetResourceValue(Lorralor_Assemble.View.Resources.FileSystem);
                    CurrentConnection = Lorralor_Assemble.View.Resources.TargetDrive;
                    tbCurrentConnection.Visibility = Visibility.Collapsed;
                    // FileSystem replaces the label text block with a drive selector.
                    comboBox1.Visibility = Visibility.Visible;
                    DriveInfo drv;
                    // Every ready drive is added and selected in turn, so the last ready drive
                    // ends up selected; with none ready, the selection stays null and the export
                    // click does nothing.
                    foreach (var drive in Environment.GetLogicalDrives())
                    {
                        drv = new DriveInfo(drive);
                        if (drv.IsReady)
                        {
                            comboBox1.Items.Add(drv);
                            comboBox1.SelectedItem = drv;
                        }
                    }
                    uvHmiConfig.Visibility = Visibility.Hidden;
                    SharedData.Visibility = Visibility.Hidden;
                    WebVisuSupport.Visibility = Visibility.Hidden;
                    ImpFreigabe.Visibility = Visibility.Visible;
                    ImpFreigabe.IsChecked = true;
                    break;
                case ConnectionTypes.Mfc:
                    this.Title += " - " + Globals.GetResourceValue(Lorralor_Assemble.View.Resources.Cockpit);
                    var binding = new Binding("IsRealProductionSystem");
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    binding.Source = this.schema;
                    SetBinding(CurrentConnectionProperty, binding);
                    // HMI config is forced on and locked but hidden, so it is always exported for
                    // Mfc; the release option is likewise checked and locked.
                    uvHmiConfig.IsEnabled = false;
                    WebVisuSupport.IsEnabled = false;
                    uvHmiConfig.IsChecked = true;
                    WebVisuSupport.IsChecked = true;
                    SharedData.IsChecked = false;
                    uvHmiConfig.Visibility = Visibility.Hidden;
                    WebVisuSupport.Visibility = Visibility.Visible;
                    ImpFreigabe.Visibility = Visibility.Visible;
                    ImpFreigabe.IsChecked = true;
                    ImpFreigabe.IsEnabled = false;
                    break;
                // All option checkboxes are collapsed because the network-drive export path
                // ignores them and uses fixed options.
                case ConnectionTypes.NetworkDrive:
                    this.Title += " - " + Globals.GetResourceValue(Lorralor_Assemble.View.Resources.NetworkDrive);
                    var binding2 = new Binding(nameof(SchemaRss.IsProductionImage));
                    binding2.Source = this.schema;
                    binding2.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    SetBinding(CurrentConnectionProperty, binding2);
                    uvHmiConfig.Visibility = Visibility.Collapsed;
                    ImpFreigabe.Visibility = Visibility.Collapsed;
                    WebVisuSupport.Visibility = Visibility.Collapsed;
                    SharedData.Visibility = Visibility.Collapsed;
                    ResetValues.Visibility = Visibility.Collapsed;
                    break;
                case ConnectionTypes.FileSystemAsCfg:
                    this.Title += " - " + Globals.GetResourceValue(Lorralor_Assemble.View.Resources.SaveAsFile);
                    break;
            }

            // Runs after the switch and overrides its choices, e.g. for Controller it makes the
            // hidden WebVisuSupport and SharedData visible and checked.
            if (singleCreation)
            {
                //Hiding the n/a controls in QuickExport mode
                uvHmiConfig.IsChecked = false;
                WebVisuSupport.IsChecked = true;
                SharedData.IsChecked = true;

                uvHmiConfig.Visibility = Visibility.Collapsed;
                WebVisuSupport.Visibility = Visibility.Visible;
                SharedData.Visibility = Visibility.Visible;
                ImpFreigabe.Visibility = Visibility.Visible;

                ImpFreigabe.IsChecked = true;
            }

            // Subscribed after the initial IsChecked values are set, so those settings do not run
            // the handlers; SharedData is only enabled or cleared on later toggles.
            this.WebVisuSupport.Checked += WebVisuSupport_Checked;
            this.WebVisuSupport.Unchecked += WebVisuSupport_Unchecked;

            // A non-empty result shows the message with the port count; otherwise the first inner
            // grid row is collapsed and the window shrinks to height 400.
            var grp = this.schema.GetPortsWithoutFreigabe(this.schema.FunctionBlock);

            if (grp.Count > 0)
            {
                gridRtcFreigabeConfig.Visibility = Visibility.Visible;
                tbRtcFreigabeConfigMessage.Text = string.Format(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.NotAllFreigabePorts), grp.Count);
            }
            else
            {
                grdInner.RowDefinitions[0].Height = new GridLength(0);
                Height = 400;
            }
            gridSearch.Visibility = Visibility.Hidden;

            // Lets XAML bindings resolve against this window, e.g. against CurrentConnection.
            this.DataContext = this;
            // Outside the Vision layout the settings button image is replaced; this cast requires
            // the button's Image to be an Image control.
            if (Globals.Layout != CorporateDesign.Vision)
            {
                ((System.Windows.Controls.Image)btnSettings.Image).Source = ImageLoader.LoadImage(Project.AssembleForLANRERO, Globals.ImageUrl + "settings.png");
            }
        }

        /// <summary>
        /// Keeps message configs from being exported without web visualisation, since
        /// ExportMessageConfigs reads SharedData.
        /// </summary>
        void WebVisuSupport_Unchecked(object sender, RoutedEventArgs e)
        {
            SharedData.IsEnabled = false;
            SharedData.IsChecked = false;
        }

        /// <summary>
        /// Only re-enables SharedData; the user has to check it again.
        /// </summary>
        void WebVisuSupport_Checked(object sender, RoutedEventArgs e)
        {
            SharedData.IsEnabled = true;
        }

        private void ExportDataButton_Click(object sender, RoutedEventArgs e)
        {
            // Network-drive export ignores all checkboxes and sends the live schema with only
            // ExportVisuByNetwork set.
            if (this.connection == ConnectionTypes.NetworkDrive)
            {
                WorkerTasks.RunExportSystem(new ExportOptions
                {
                    Schema = this.schema,
                    ExportToServer = false,
                    ExportVisu = false,
                    ExportVisuWithLogic = false,
                    ExportVisuByWeb = false,
                    ExportWebvisu = false,
                    ExportMessageConfigs = false,
                    ExportVisuByNetwork = true,
                    ConnectionType = this.connection,
                    ExportWindow = this,
                    TemplateID = this.templateID,
                    CloseWindow = true
                });
                return;
            }
            if (this.connection == ConnectionTypes.FileSystem)
            {
                // Returns silently when no drive is available or selected.
                if (comboBox1.SelectedItem == null)
                {
                    return;
                }
            }

            ExportOptions options = new ExportOptions()
            {
                ExportToServer = WebVisuSupport.IsChecked.Value && !this.singleCreation,
                ExportVisuWithLogic = ImpFreigabe.IsChecked.Value,
                ExportVisu = false,
                ExportVisuByWeb = WebVisuSupport.IsChecked.Value,
                ExportWebvisu = WebVisuSupport.IsChecked.Value,
                ExportMessageConfigs = SharedData.IsChecked.Value,
                ResetValues = ResetValues.IsChecked.Value,
                ConnectionType = this.connection,
                ExportVisuByNetwork = false,
                ExportWindow = this,
                TemplateID = this.templateID,
                CloseWindow = true
            };

            if (this.connection == ConnectionTypes.FileSystem)
            {
                options.Drive = comboBox1.SelectedItem as DriveInfo;
            }
            // When SaveExport is true the export works on a clone, so changes made during export
            // do not reach the schema edited in the UI.
            if (SaveExport)
            {
                options.Schema = this.schema.Clone();
            }
            else
                options.Schema = this.schema;

            WorkerTasks.RunExportSystem(options);
        }

        /// <summary>
        /// Opens the connection settings modally on the same schema; any exception just ends the
        /// handler.
        /// </summary>
        private void ConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectionSettings control = new ConnectionSettings();
                control.Schema = this.schema;

                Window window = Helper.GetApplicationWindow(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.GeneralSettingsTitle));
                window.SizeToContent = SizeToContent.Height;
                window.Width = 610;
                window.Content = control;
                window.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (this.schema != null)
                {
                    // Runs even after an exception, raising a change notification for
                    // IsProductionImage so the bound connection label refreshes after settings are
                    // edited.
                    this.schema.OnPropertyChanged(nameof(SchemaMfc.IsProductionImage));
                }
            }
        }

        /// <summary>
        /// Opens the HmiFormat constant list for this schema in a resizable modal window;
        /// exceptions are swallowed.
        /// </summary>
        private void ListButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ListConstantValues lst = new ListConstantValues();
                lst.ListType = ConstantTypes.HmiFormat;
                lst.Schema = this.schema;
                Window window = Helper.GetApplicationWindow(Globals.GetResourceValue(Lorralor_Assemble.View.Resources.ColorListTitle));
                window.ResizeMode = ResizeMode.CanResizeWithGrip;
                window.SizeToContent = SizeToContent.Manual;
                window.MinHeight = 650;
                window.MinWidth = 600;
                window.Content = lst;
                window.ShowDialog();
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
