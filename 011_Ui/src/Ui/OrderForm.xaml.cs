/*
 * Code-behind for an order form that gathers address, delivery and attachment details for a
 * Configuration and sends the order through an OrderServiceClient. LoadConfiguration must supply
 * the Configuration and AppConfig before the control loads, because OnLoaded binds its lists to
 * the configuration and rebuilds the main window's output schema with one communication interface.
 * The browse and type handlers fill a single pending SelectedAttachment, which the add handler
 * then moves into Configuration.Attachments. OnOrderClick checks the shared license, asks for
 * confirmation in a dialog, encrypts the order with OrderBL and reports the outcome in a message
 * dialog.
 */
using LANRERO.Generator.Model.Classes;
using LANRERO.Generator.Model.Entities;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LANRERO.Generator.Model.BusinessLogic;
using Zallavo.OrderService;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Licensing.AnlagenGenerator;

namespace Ui
{
    public sealed partial class OrderForm : UserControl, INotifyPropertyChanged
    {
		private AppConfig appConfig;
		private Configuration configuration;
        /// <summary>
        /// Stays null until the delivery lookup started in LoadConfiguration completes, and is
        /// passed to the ExpiryDialog when ordering.
        /// </summary>
        private DateTime? earliestDeliveryDate;
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The entry at index 0 is a placeholder that OnAttachmentTypeChanged treats as no type
		/// chosen.
		/// </summary>
		private ObservableCollection<string> attachmentTypes = new ObservableCollection<string>();
		/// <summary>
		/// Starts as an empty instance so the browse and type handlers can write to it before
		/// anything has been added.
		/// </summary>
		private Attachment selectedAttachment = new Attachment();
		/// <summary>
		/// Filled with ids 0, 1 and 2 in that order, so each entry's position equals its Id, which
		/// OnLoaded relies on.
		/// </summary>
		private ObservableCollection<AddressType> addressTypes = new ObservableCollection<AddressType>();
		
		public OrderForm()
		{
            // Index 0 is the placeholder, and indexes 1 to 4 hold the enum names that are copied
            // into an attachment's type.
            AttachmentTypes.Add("Sonstiges");
            AttachmentTypes.Add(AttachmentType.Schema.ToString());
            AttachmentTypes.Add(AttachmentType.Buskomponenten.ToString());
            AttachmentTypes.Add(AttachmentType.Anschlussplan.ToString());
            AttachmentTypes.Add(AttachmentType.Sonstige.ToString());
            AddressTypes.Add(new AddressType(0));
            AddressTypes.Add(new AddressType(1));
            AddressTypes.Add(new AddressType(2));
            // The collections are filled and DataContext is set to the control itself before
            // InitializeComponent, so the XAML bindings find populated lists from the start.
            DataContext = this;
			InitializeComponent();
		}
		
		public AppConfig AppConfig
		{
			get
			{
                return appConfig;
			}
			set
			{
                appConfig = value;
				RaisePropertyChanged("AppConfig");
			}
		}
		
		public Configuration Configuration
		{
			get
			{
                return configuration;
			}
			set
			{
                configuration = value;
				RaisePropertyChanged("Configuration");
			}
		}
		
		public DateTime? EarliestDeliveryDate
		{
			get
			{
                return earliestDeliveryDate;
			}
			set
			{
                earliestDeliveryDate = value;
				RaisePropertyChanged("EarliestDeliveryDate");
			}
		}
		
		public ObservableCollection<string> AttachmentTypes
		{
			get
			{
                return attachmentTypes;
			}
			set
			{
                attachmentTypes = value;
			}
		}
		
		public Attachment SelectedAttachment
		{
			get
			{
                return selectedAttachment;
			}
			set
			{
                selectedAttachment = value;
				RaisePropertyChanged("SelectedAttachment");
			}
		}
		
		public ObservableCollection<AddressType> AddressTypes
		{
			get
			{
                return addressTypes;
			}
			set
			{
                addressTypes = value;
			}
		}
		
        private void OnLoaded(object sender, RoutedEventArgs e)
		{
            // Dereferences Configuration directly, so the control must not load before
            // LoadConfiguration or the Configuration setter has run.
            functionsList.ItemsSource = Configuration.SelectedFunctions;
            attachmentList.ItemsSource = Configuration.Attachments;
            attachmentTypeBox.SelectedIndex = 0;
            // Selecting by index works only because each AddressTypes entry sits at the position
            // equal to its Id.
            addressList.SelectedIndex = Configuration.SelectedAdress.Id;
            
            // The schema-file notice is shown while the configuration still lacks a required
            // schema file, and hidden once it has one.
            if (!Configuration.HasSchemaFileIfNeeded)
            {
                schemaFileBorder.Visibility = Visibility.Visible;
            }
            else
            {
                schemaFileBorder.Visibility = Visibility.Collapsed;
            }
            
            try
            {
                // If the main window is not a MainWindow2, the as-cast yields null and the
                // resulting exception lands in the catch below, which only logs it.
                var schema = (Application.Current.MainWindow as MainWindow2).outputPage.Schema;
                if (schema != null)
                { 
                    // Both interface lists are cleared so that the single interface added below is
                    // the only one left.
                    schema.InterfacesRss.Clear();
                    schema.Interfaces.Clear();
                    // A system cost type with Id 0 selects the LTE series, and any other Id
                    // selects the Internet series. HWSerie must be set first, because
                    // getCommunicationInterface chooses its settings by switching on it.
                    if (Configuration.Costs.SelectedSystemCostType.Id == 0)
                    {
                        schema.HWSerie = HWSeries.LTEsmartComm;
                        schema.AddInterface(getCommunicationInterface(schema));
                    }
                    else
                    {
                        schema.HWSerie = HWSeries.InternetD21SI;
                        schema.AddInterface(getCommunicationInterface(schema));
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Schema", ex);
            }
		}
		
		public void LoadConfiguration(Configuration configuration, AppConfig appConfig)
		{
            this.AppConfig = appConfig;
            this.Configuration = configuration;
			try
			{
                using (var proxy = new OrderServiceClient())
                {
                    // The lookup runs asynchronously, so this method returns before
                    // EarliestDeliveryDate is known, and the continuation sets it later.
                    proxy.GetDeliveryDataAsync().ContinueWith(c => 
                    {
                        c.Wait();
                        var result = c.Result;
                        if (result != null)
                        {
                            // The later of the two dates wins. With a 10-day duration and a
                            // service date 5 days out, now plus 10 days is used; with a service
                            // date 20 days out, that date is used.
                            if (DateTime.Now.AddDays(result.DeliveryDurationDays) < result.EarliestDeliveryDate)
                            {
                                EarliestDeliveryDate = result.EarliestDeliveryDate;
                            }
                            else
                            {
                                EarliestDeliveryDate = DateTime.Now.AddDays(result.DeliveryDurationDays);
                            }
                        }
                    });
                }
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Builds an interface whose type and settings follow schema.HWSerie and wraps it in the
        /// RSS type that schema.AddInterface takes.
        /// </summary>
        private CommunicationInterfaceRSS getCommunicationInterface(SchemaRss schema)
        {
            CommunicationInterface iface = new CommunicationInterface(schema);
            switch (schema.HWSerie)
            {
                case HWSeries.LTEsmartComm:
                    iface.Type = CommunicationInterfaceTypes.LTEsmartComm;
                    // Every LTE setting is a fixed string, stored under its InterfaceSettingIndex
                    // key.
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.LTECom_Port, "USB");
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.LTECom_BaudRate, "1200");
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.LTECom_APNName, "telrora");
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.LTECom_APNUsername, "lanrero");
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.LTECom_APNPassword, "lanrero");
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.UTC, "1");
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.DSTMonth, "3");
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.TransmissionMode, "3");
                    break;
                case HWSeries.InternetD21SI:
                    iface.AddOrUpdateSetting(InterfaceSettingIndex.EthernetStaticIPAddress, "169.254.100.100");
                    iface.Type = CommunicationInterfaceTypes.Ethernet;
                    break;
                // Any other series gets an interface with no type and no settings set here.
                default:
                    break;
            }
            return new CommunicationInterfaceRSS(iface);
        }
		
        public void ShowImagePreview(object sender, MouseEventArgs e)
		{
			if (sender.GetType() == typeof(Image))
			{
				// The exact type comparison excludes subclasses of Image. For any other sender the
				// grid is still shown, but with whatever image it held before.
				previewImage.Source = (BitmapImage)new Base64ToImageConverter().Convert(((Image)sender).Tag, null, null, null);
			}
			imagePreviewGrid.Visibility = Visibility.Visible;
		}
		
        public void HideImagePreview(object sender, MouseEventArgs e)
		{
			imagePreviewGrid.Visibility = Visibility.Collapsed;
		}

        /// <summary>
        /// Tells the main window that the configuration changed and re-raises Configuration so
        /// bindings to it refresh.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
            (Application.Current.MainWindow as MainWindow2).RaiseConfigurationChanged();
            RaisePropertyChanged("Configuration");
		}
		
        private void OnAddressTypeChanged(object sender, SelectionChangedEventArgs e)
		{
            // SelectedItem is null when the selection is cleared, and in that case the field
            // visibility is left unchanged.
            if (((ListView)sender).SelectedItem != null)
            {
                Configuration.SelectedAdress = (AddressType)((ListView)sender).SelectedItem;
                // All twelve fields are hidden first, so the switch below only has to make the
                // chosen type's fields visible.
                addressField1.Visibility = Visibility.Collapsed;
                addressField2.Visibility = Visibility.Collapsed;
                addressField3.Visibility = Visibility.Collapsed;
                addressField4.Visibility = Visibility.Collapsed;
                addressField5.Visibility = Visibility.Collapsed;
                addressField6.Visibility = Visibility.Collapsed;
                addressField7.Visibility = Visibility.Collapsed;
                addressField8.Visibility = Visibility.Collapsed;
                addressField9.Visibility = Visibility.Collapsed;
                addressField10.Visibility = Visibility.Collapsed;
                addressField11.Visibility = Visibility.Collapsed;
                addressField12.Visibility = Visibility.Collapsed;
                // Field n is shown when (n − 1) mod 3 equals the Id. For example, Id 1 shows
                // fields 2, 5, 8 and 11.
                switch (Configuration.SelectedAdress.Id)
                {
                    case 0:
                        addressField1.Visibility = Visibility.Visible;
                        addressField4.Visibility = Visibility.Visible;
                        addressField7.Visibility = Visibility.Visible;
                        addressField10.Visibility = Visibility.Visible;
                        break;
                    case 1:
                        addressField2.Visibility = Visibility.Visible;
                        addressField5.Visibility = Visibility.Visible;
                        addressField8.Visibility = Visibility.Visible;
                        addressField11.Visibility = Visibility.Visible;
                        break;
                    case 2:
                        addressField3.Visibility = Visibility.Visible;
                        addressField6.Visibility = Visibility.Visible;
                        addressField9.Visibility = Visibility.Visible;
                        addressField12.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }                    
			}
		}

        /// <summary>
        /// Orders only with an unlocked shared license, then shows one message dialog chosen by
        /// success, by whether an order string was built, and by direct versus request ordering.
        /// </summary>
        private void OnOrderClick(object sender, RoutedEventArgs e)
		{
			if (Validator.GetInstance().SharedLicense.IsUnlocked)
			{
                // The order counts as direct only when the configuration has neither more than 45
                // data points per case nor any wishes.
                bool isDirectOrder = !Configuration.HasMoreThan45DataPointsPerCase && !Configuration.HasWishes;
				ExpiryDialog dlg = new ExpiryDialog(EarliestDeliveryDate, isDirectOrder);
				var result = dlg.ShowDialog();
				var order = string.Empty;
				var isSuccess = false;
				// Ordering proceeds only when ShowDialog returns true. A false or null result
				// skips straight to the outcome messages.
				if (result.HasValue && result.Value)
				{
					try
					{
                        var schema = (Application.Current.MainWindow as MainWindow2).outputPage.Schema;
                        // The encrypted string is assigned to order before the service call, so a
                        // later failure can be told apart from a failure during encryption.
                        order = OrderBL.EncryptOrder(Configuration, schema, isDirectOrder, DateTime.Now, AppConfig);
						using (var proxy = new OrderServiceClient())
						{
							isSuccess = proxy.OrderSystem(order);
						}
						isSuccess = true;
                        
                    }
					catch (Exception ex)
					{
						// The exception is reported through a second client, and any failure while
						// reporting is discarded so the outcome message is still shown.
						try
						{
							using (var proxy = new OrderServiceClient())
							{
								proxy.LogErrorAsync(ex.Message, ex.StackTrace);
							}
						}
						catch (Exception)
						{
						}
					}
				}

				if (!isSuccess)
				{
					// An empty order means no order string was built and gives the connection
					// message. A built order that still failed gives the optimization message.
					if (string.IsNullOrEmpty(order))
					{
                        new MessageDialog(Globals.GetResourceValue("AcceptOrder_Connection_Title", "Common"), Globals.GetResourceValue("AcceptOrder_Connection_Message", "Common")).Show();
                    }
					else
					{
						new MessageDialog(Globals.GetResourceValue("AcceptOrder_Optimization_Title", "Common"), Globals.GetResourceValue("AcceptOrder_Optimization_Message", "Common")).Show();
					}
				}
                else if (isDirectOrder)
				{
                    // On success, a direct order gets the accepted message and any other order
                    // gets the request message.
                    new MessageDialog(Globals.GetResourceValue("AcceptOrder_Accepted_Title", "Common"), Globals.GetResourceValue("AcceptOrder_Accepted_Message", "Common")).Show();
				}
				else
				{
                    new MessageDialog(Globals.GetResourceValue("AcceptOrder_Request_Title", "Common"), Globals.GetResourceValue("AcceptOrder_Request_AcceptOrder_Request_Message", "Common")).Show();
                }
            }
			else
			{
				// Shown instead of the order dialog whenever the shared license is locked.
				new MessageDialog(Globals.GetResourceValue("AcceptOrder_Error_Title", "Common"), Globals.GetResourceValue("AcceptOrder_Error_Message", "Common")).Show();
            }
		}

        private void OnAddAttachmentClick(object sender, RoutedEventArgs e)
		{
            // The pending object itself goes into the list, so it is replaced right after to keep
            // later browse or type edits from changing the added attachment.
            Configuration.Attachments.Add(SelectedAttachment);
			SelectedAttachment = new Attachment();
            attachmentTypeBox.SelectedIndex = 0;
            // The order button and the schema notice both follow HasSchemaFileIfNeeded, so adding
            // a schema file can unlock ordering.
            orderButton.IsEnabled = Configuration.HasSchemaFileIfNeeded;
            if (Configuration.HasSchemaFileIfNeeded)
            {
                schemaFileBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                schemaFileBorder.Visibility = Visibility.Visible;
            }
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
		{
            var fDialogTitle = "Anlagenschema auswählen";
            Microsoft.Win32.OpenFileDialog fDialog = new Microsoft.Win32.OpenFileDialog();
            fDialog.Title = fDialogTitle;
            fDialog.ShowDialog();
            // A cancelled dialog leaves FileName empty, and the pending attachment is then left
            // unchanged.
            if (fDialog.FileName != string.Empty)
            {
                // Only the file name without its directory is kept. The whole file content is read
                // into memory and stored as Base64.
                SelectedAttachment.FileName = Path.GetFileName(fDialog.FileName);
                byte[] fileContent = File.ReadAllBytes(fDialog.FileName);
                SelectedAttachment.Base64String = Convert.ToBase64String(fileContent);
            }
            // Adding stays disabled until the pending attachment has both a type and a file name.
            addAttachmentButton.IsEnabled = !string.IsNullOrEmpty(SelectedAttachment.AttachmentType) 
                && !string.IsNullOrEmpty(SelectedAttachment.FileName);
        }
		
        private void OnAttachmentTypeChanged(object sender, SelectionChangedEventArgs e)
		{
            // For example, index 3 stores "Anschlussplan". Index 0, the placeholder, clears the
            // type to null.
            if (((ComboBox)sender).SelectedIndex != 0)
            {
                SelectedAttachment.AttachmentType = AttachmentTypes[((ComboBox)sender).SelectedIndex];
            }
            else
            {
                SelectedAttachment.AttachmentType = null;
            }
            addAttachmentButton.IsEnabled = !string.IsNullOrEmpty(SelectedAttachment.AttachmentType)
                && !string.IsNullOrEmpty(SelectedAttachment.FileName);
		}
		
        public void OnRemoveAttachmentClick(object sender, RoutedEventArgs e)
		{
            // The button's Tag carries the attachment it removes. Ordering and the schema notice
            // are then re-evaluated as in OnAddAttachmentClick.
            Configuration.Attachments.Remove((Attachment)((Button)sender).Tag);
            orderButton.IsEnabled = Configuration.HasSchemaFileIfNeeded;
            if (Configuration.HasSchemaFileIfNeeded)
            {
                schemaFileBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                schemaFileBorder.Visibility = Visibility.Visible;
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {            
        }

		/// <summary>
		/// Subscribers are checked first, because raising an event with no handlers would
		/// dereference null.
		/// </summary>
		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
