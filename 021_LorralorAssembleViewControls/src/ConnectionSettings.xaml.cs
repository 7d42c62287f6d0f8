/*
 * A settings panel that edits a SchemaRss connection schema, with itself as DataContext and a
 * server combo fed from the shared server list. Setting Schema decrypts the stored custom-user
 * password into the password box. Each non-empty edit of that box encrypts the text with TripleDES
 * and writes it back to the schema. The search button opens the controller network-search window
 * and copies the chosen controller's address into either LanIP or ControlSystemIP. Schema must be
 * assigned before the user edits the password or searches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Utils;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ConnectionSettings.xaml
    /// </summary>
    public partial class ConnectionSettings : UserControl
    {
        private SchemaRss schema;

        public ConnectionSettings()
        {
            InitializeComponent();
            Globals.AddResource(this.Resources, "BaseStyle");
            Globals.AddResource(this.Resources, "GlobalPropertyGridStyle");

            this.DataContext = this;
            cmbServers.ItemsSource = ViewModel.Server.Servers.GetInstance.Items;
        }

        public SchemaRss Schema
        {
            get { return schema; }
            // The password box is refreshed on every assignment, so a new schema never shows the
            // previous schema's password.
            set { schema = value; BindPasswords(); }
        }

        /// <summary>
        /// Any failure is swallowed, including a value that cannot be decrypted or a null schema,
        /// and the box then keeps its current text.
        /// </summary>
        private void BindPasswords()
        {
            try
            {
                if (!string.IsNullOrEmpty(Schema.CustomUserPassword))
                {
                    txtCustomUserPassword.Password = Lorralor.Core.Encryption.Encrypt.DecryptTripleDes(Schema.CustomUserPassword);
                }
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Errors thrown while the dialog runs are logged rather than raised. The result is still
        /// read afterwards, so a failed search simply changes nothing unless a controller with an
        /// IP address was selected.
        /// </summary>
        private void btnSearchControllerNetwork_Click(object sender, RoutedEventArgs e)
        {
            ControllerInitialization.MainWindow wnd = new ControllerInitialization.MainWindow(LANRERO.ControllerInitialization.Model.Classes.StartUpOption.NetworkSearch);
            wnd.Title = Globals.GetResourceValue("controller_network_search_title");

            try
            {
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Lorralor.Core.Logging.Log.Error("External Network Search Error", ex);
            }

            if (wnd.Configuration != null && wnd.Configuration.SelectedController != null && !string.IsNullOrEmpty(wnd.Configuration.SelectedController.IpAddress))
            {
                // The live-network flag decides which of the two schema addresses gets the found
                // controller.
                if (Schema.UseLiveNetwork)
                {
                    Schema.LanIP = MFHelper.GetIPAddress(wnd.Configuration.SelectedController.IpAddress);
                }
                else
                {
                    Schema.ControlSystemIP = MFHelper.GetIPAddress(wnd.Configuration.SelectedController.IpAddress);
                }
            }
        }

        /// <summary>
        /// An emptied box writes nothing, so the schema keeps its previously stored encrypted
        /// password.
        /// </summary>
        private void cpPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomUserPassword.Password))
            {
                string encryptedPassword = Lorralor.Core.Encryption.Encrypt.EncryptTripleDes(txtCustomUserPassword.Password);
                Schema.CustomUserPassword = encryptedPassword;
            }
        }
    }
}
