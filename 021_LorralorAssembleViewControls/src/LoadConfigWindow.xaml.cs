/*
 * Loads a configuration from a device or another source into a grid, lets the user choose entries,
 * and writes the chosen ones into the schema. The constructor wires four background workers and
 * two communication clients. When the window loads, DownloadConfiguration picks one path from the
 * connection type: a TCP client, a serial-port client, a file the user selects, or the upload web
 * service. A successful load goes through LoadConfig(ConfigPack), which checks the control-system
 * GUID and sets the static loadConfig. LoadConfig(CommClientQuaveTix) then selects every item and
 * rebinds the grid on the UI thread, and Apply saves the selection through
 * loadConfig.SaveToSchema.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using DevComponents.WPF.Controls;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Services;
using Lorralor.Assemble.ViewModel.UploadService;
using Lorralor.Core.Encryption;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.View.Controls
{
	public partial class LoadConfigWindow : AdvWindow, INotifyPropertyChanged
	{
		#region Member Variables

		/// <summary>
		/// Set once by the caller. It chooses the title suffix here and, in DownloadConfiguration,
		/// which download path runs.
		/// </summary>
		private ConnectionTypes connection;
		private SchemaRss schema;

		/// <summary>
		/// Defaults to an empty string. TCP and File windows bind it to a property of
		/// Globals.CurrentSchema; FTP and USB windows leave it unbound.
		/// </summary>
		public static readonly DependencyProperty CurrentConnectionProperty =
			DependencyProperty.Register("CurrentConnection", typeof(string),
			typeof(LoadConfigWindow), new UIPropertyMetadata(string.Empty));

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

		private SerializeMfc serialize = new SerializeMfc(false);
		private SerializeMfc serializeE = new SerializeMfc(true);

		/// <summary>
		/// Static, so every instance of this window shares it. DownloadConfiguration clears it
		/// before each download, and LoadConfig(ConfigPack) sets it only when the load is allowed.
		/// </summary>
		internal static LoadConfigPack loadConfig = null;

		BackgroundWorker workerTcp = new BackgroundWorker();
		BackgroundWorker workerUsb = new BackgroundWorker();
		BackgroundWorker workerFile = new BackgroundWorker();
		BackgroundWorker workerFTP = new BackgroundWorker();

		/// <summary>
		/// True only when the OS version is below 6.1. AfterCompleted then binds loadConfig.Items
		/// directly instead of a VirtualizingDataProvider.
		/// </summary>
		bool isSupportVirtualizingSkined;

		CommClientVMTCP client;
		CommClientVMUSB clientusb;
		string[] ports;

		private bool complete;
		/// <summary>
		/// ClientConnected sets this. The serial-port loop and its completion handler read it to
		/// learn whether any port connected.
		/// </summary>
		private bool stepsCompleted;
		private UploadServiceClient uploadClient;

		#endregion

		#region Constructor

		/// <summary>
        /// Initializes a new instance of the <see cref="LoadConfigWindow"/> class.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public LoadConfigWindow(ConnectionTypes connection, SchemaRss schema)
		{
            Icon = System.Windows.Application.Current.MainWindow.Icon;
			this.connection = connection;
			this.schema = schema;
			InitializeComponent();
			Globals.AddResource(Resources, "ExportColor_0");
			Globals.AddResource(Resources, "ExportColor_3");
			// Example: version 6.1 or 10.0 takes the OnDemand branch, while 6.0 or 5.1 takes the
			// None branch.
			if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 1))
			{
				advGrid.VirtualizingMode = VirtualizingMode.OnDemand;
				isSupportVirtualizingSkined = false;
			}
			else
			{
				advGrid.VirtualizingMode = VirtualizingMode.None;
				isSupportVirtualizingSkined = true;
			}

			// Chooses the upload service client before WorkerUploadDoWork can run.
			RenewClient(schema);
			// The suffixes are TCP to con_TCP, FTP to con_Usb, USB to con_pbc and File to
			// con_File.
			switch (connection)
			{
				case ConnectionTypes.TCP:
					{
						Title = Title + " " + Globals.GetResourceValue("con_TCP");
						Binding myBinding = new Binding("CurrentConnection");
						myBinding.Source = Globals.CurrentSchema;
						SetBinding(CurrentConnectionProperty, myBinding);
					}
					break;
				case ConnectionTypes.FTP:
					{
						Title = Title + " " + Globals.GetResourceValue("con_Usb");
					}
					break;
				case ConnectionTypes.USB:
					{
						Title = Title + " " + Globals.GetResourceValue("con_pbc");
					}
					break;
				case ConnectionTypes.File:
					{
						Title = Title + " " + Globals.GetResourceValue("con_File");
						Binding myBinding = new Binding("CurrentFileConnection");
						myBinding.Source = Globals.CurrentSchema;
						SetBinding(CurrentConnectionProperty, myBinding);
					}
					break;
			}

			// The TCP worker has no completion handler. Its result arrives through the client
			// events wired below, not when the worker ends.
			workerTcp.DoWork += new DoWorkEventHandler(WorkerTcpDoWork);
			workerFTP.DoWork += new DoWorkEventHandler(WorkerUploadDoWork);
			workerFTP.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUploadRunWorkerCompleted);
			workerFile.DoWork += new DoWorkEventHandler(WorkerFileDoWork);
			workerFile.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerFileRunWorkerCompleted);
			workerUsb.DoWork += new DoWorkEventHandler(WorkerUsbDoWork);
			workerUsb.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUsbRunWorkerCompleted);


			// The link key byte and its position, the pair the live-debug client passes.
			const string pass = "21";
			const string user = "3";
			// Both clients get the same two bytes and share the handlers below, so each handler
			// works on whichever client raised it, passed in as sender.
			client = new CommClientVMTCP(Convert.ToByte(pass), Convert.ToByte(user));
			clientusb = new CommClientVMUSB(Convert.ToByte(pass), Convert.ToByte(user));

			client.Connected += new EventHandler<EventArgs>(ClientConnected);
			client.ErrorReceived += new EventHandler<Model.Communication.EventArgs.ErrorMessageEventArgs>(ClientErrorReceived);
			client.FullConfigReceived += new EventHandler<Model.Communication.EventArgs.FullConfigEventArgs>(ClientFullConfigReceived);
			client.SchemaNotAvailable += new EventHandler<EventArgs>(ClientSchemaNotAvailable);
			client.Disconnected += new EventHandler<EventArgs>(ClientDisconnected);
			client.RemoteSideDisconnected += new EventHandler<EventArgs>(ClientRemoteSideDisconnected);

			clientusb.Connected += new EventHandler<EventArgs>(ClientConnected);
			clientusb.ErrorReceived += new EventHandler<Model.Communication.EventArgs.ErrorMessageEventArgs>(ClientErrorReceived);
			clientusb.FullConfigReceived += new EventHandler<Model.Communication.EventArgs.FullConfigEventArgs>(ClientFullConfigReceived);
			clientusb.SchemaNotAvailable += new EventHandler<EventArgs>(ClientSchemaNotAvailable);
			clientusb.Disconnected += new EventHandler<EventArgs>(ClientDisconnected);

			Closing += new CancelEventHandler(AdvWindowClosing);
			Loaded += new RoutedEventHandler(AdvWindowLoaded);

			switch (Globals.Layout)
			{
				case CorporateDesign.TwoTabsWithTitlePage:
				case CorporateDesign.ClassicLeftTwoTabsWithTitlePage:
					advGrid.VisualStyle = DevComponents.WPF.Controls.VisualStyle.Office2013White;
					break;
			}

			// With any corporate layout, the import and export buttons load their icons from
			// Globals.ImageUrl.
			if (Globals.Layout != CorporateDesign.None)
			{
				((System.Windows.Controls.Image)btnImport.Image).Source = ImageLoader.LoadImage(Project.VLV1, Globals.ImageUrl + "\\download.png");
				((System.Windows.Controls.Image)btnExport.Image).Source = ImageLoader.LoadImage(Project.VLV1, Globals.ImageUrl + "\\upload.png");
			}
		}

		#endregion

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region Worker

		#region DownloadConfiguration

		/// <summary>
		/// A download starts each time the window loads. DataContext is the window itself, so XAML
		/// bindings resolve against its own properties.
		/// </summary>
		private void AdvWindowLoaded(object sender, RoutedEventArgs e)
		{
			DownloadConfiguration();
			DataContext = this;
		}

		/// <summary>
		/// Failures are swallowed so that closing always goes ahead. Each client is disconnected
		/// before it is disposed.
		/// </summary>
		private void AdvWindowClosing(object sender, CancelEventArgs e)
		{
			try
			{
				workerTcp.Dispose();
				workerUsb.Dispose();
				workerFTP.Dispose();
				workerFile.Dispose();
			}
			catch (Exception) { }
			try
			{
				if (client.IsConnected)
				{
					client.Disconnect();
				}
				client.Dispose();
				if (clientusb.IsConnected)
				{
					clientusb.Disconnect();
				}
				clientusb.Dispose();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Runs once the port loop has ended. If no port raised Connected, including when no ports
		/// exist, the error box and the finishing step run.
		/// </summary>
		private void WorkerUsbRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (!stepsCompleted)
			{
				ShowMessageBox(sender);
			}
		}

		/// <summary>
		/// The branches route FTP to DownloadFromUsb, USB to DownloadFromFile and File to
		/// DownloadFromFTP. An exception thrown while starting, such as a FormatException from
		/// IPAddress.Parse, is only logged.
		/// </summary>
		private void DownloadConfiguration()
		{
			try
			{
				loadConfig = null;
				pbNoConfig.Visibility = Visibility.Visible;
				switch (connection)
				{
					case ConnectionTypes.TCP:
						DownloadFromTcp();
						break;
					case ConnectionTypes.FTP:
						DownloadFromUsb();
						break;
					case ConnectionTypes.USB:
						DownloadFromFile();
						break;
					case ConnectionTypes.File:
						DownloadFromFTP();
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Error("DownloadConfiguration", ex);
			}
		}

		/// <summary>
		/// Called from worker threads and client callbacks.
		/// </summary>
		private void LoadConfig(ConfigPack pack)
		{
			bool loadAllowed = false;
			// A pack from a different control system loads only if the user confirms.
			// Dispatcher.Invoke blocks until the UI thread has shown the box, so loadAllowed is
			// set before the check below.
			if (schema.ControlSystemGuid != pack.ControlSystemGuid)
			{
				Dispatcher.Invoke((Action)(() =>
				{
					loadAllowed = System.Windows.MessageBox.Show(Globals.GetResourceValue("MessageBox_neq_ControlSystem"),
						Globals.GetResourceValue("MSg_header_Info"), MessageBoxButton.OKCancel) == MessageBoxResult.OK;
				}));
			}
			else
			{
				loadAllowed = true;
			}

			if (loadAllowed)
			{
				LoadConfigPack packet = new LoadConfigPack(schema, this);
				packet.Load(pack);
				loadConfig = packet;
			}
		}

		/// <summary>
		/// The shared finishing step for every path. It disconnects the client if one was given,
		/// preselects every loaded item and refreshes the grid on the UI thread.
		/// </summary>
		private void LoadConfig(CommClientQuaveTix client)
		{
			if (client != null)
			{
				client.Disconnect();
			}
			if (loadConfig != null)
			{
				foreach (LoadConfigItem item in loadConfig.Items)
				{
					item.LoadConfig = true;
				}

			}
			base.Dispatcher.Invoke((Action)AfterCompleted);
			if (loadConfig != null)
			{
				complete = true;
			}
		}

		/// <summary>
		/// Shows the error without waiting, then always runs the finishing step. A sender that is
		/// not a CommClientQuaveTix becomes null.
		/// </summary>
		private void ShowMessageBox(object sender, string message = "err_Connecting")
		{
			try
			{
				MessageBoxHelper.ShowThreadSafeAsync(this, Globals.GetResourceValue(message), Globals.GetResourceValue("MSg_Header"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch (Exception) { }
			LoadConfig(sender as CommClientQuaveTix);
		}

		private void ClientRemoteSideDisconnected(object sender, EventArgs e)
		{
			ShowMessageBox(sender);
		}

		private void ClientErrorReceived(object sender, Model.Communication.EventArgs.ErrorMessageEventArgs e)
		{
			ShowMessageBox(sender);
		}

		private void ClientDisconnected(object sender, EventArgs e)
		{
		}

		private void ClientSchemaNotAvailable(object sender, EventArgs e)
		{
			ShowMessageBox(sender, "cc_no_config_available");
		}

		/// <summary>
		/// The flag is set first so the serial-port loop stops trying further ports. An empty
		/// schema query is sent, and ReceiveAsync waits for the reply that the handlers wired in
		/// the constructor react to.
		/// </summary>
		private void ClientConnected(object sender, EventArgs e)
		{
			try
			{
				stepsCompleted = true;
				CommClientQuaveTix comm = (CommClientQuaveTix)sender;

				comm.Send(MessageType.SchemaQueryMessage, new byte[0]);
				comm.ReceiveAsync();
			}
			catch (Exception ex)
			{
				Log.Error(Globals.GetResourceValue("err_Connecting"), ex);
				ShowMessageBox(sender);
			}
		}

		/// <summary>
		/// The finally block runs the finishing step even after the return, so it runs once on
		/// success, when the item is null and after an error.
		/// </summary>
		private void ClientFullConfigReceived(object sender, Model.Communication.EventArgs.FullConfigEventArgs e)
		{
			try
			{
				if (e.Item != null)
				{
					LoadConfig(e.Item);
				}
				return;
			}
			catch (Exception ex)
			{
				Log.Error(Globals.GetResourceValue("err_Connecting"), ex);
				MessageBoxHelper.ShowThreadSafeAsync(this, Globals.GetResourceValue("err_Connecting"), Globals.GetResourceValue("MSg_Header"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				LoadConfig((CommClientQuaveTix)sender);
			}
		}

		/// <summary>
		/// Any existing connection is dropped before the address and port are changed.
		/// </summary>
		private void DownloadFromTcp()
		{
			if (ConnectionCheck.IsConfigured(connection, schema))
			{
				if (client != null)
				{
					if (client.IsConnected)
					{
						client.Disconnect();
					}
				}

				client.IpAddress = IPAddress.Parse(schema.ActiveIP);
				client.Port = schema.ControlSystemPort;
				client.RefreshInterval = 0;
				workerTcp.RunWorkerAsync(client);
			}
			else
			{
				ShowMessageBox(null);
			}
		}

		/// <summary>
		/// Connect blocks, so it runs on the worker thread and not on the UI thread.
		/// </summary>
		private void WorkerTcpDoWork(object sender, DoWorkEventArgs e)
		{
			Thread.CurrentThread.Name = "DoUploadConfig";
			(e.Argument as CommClientQuaveTix).Connect();
		}

		private void DownloadFromUsb()
		{
			if (ConnectionCheck.IsConfigured(connection, schema))
			{
				workerUsb.RunWorkerAsync(clientusb);
			}
			else
			{
				ShowMessageBox(null);
			}
		}

		/// <summary>
		/// Tries ports from the end of the list backwards and stops once ClientConnected sets
		/// stepsCompleted. Example: for ports A, B and C it tries C, then B, then A. Exceptions end
		/// the loop silently, and WorkerUsbRunWorkerCompleted decides whether to report an error.
		/// </summary>
		private void WorkerUsbDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				ports = CurrentComPort.GetPhysicalPorts();
				stepsCompleted = false;

				for (Int32 i = ports.Length - 1; i > -1; i--)
				{
					if (stepsCompleted)
					{
						break;
					}

					string p = ports[i];
					clientusb.ComPort = p;
					clientusb.Connect();
				}
			}
			catch (Exception)
			{
			}
		}

		private void DownloadFromFile()
		{
			if (ConnectionCheck.IsConfigured(connection, schema))
			{
				// If the dialog returns nothing or the file is missing, the finishing step runs
				// with no pack and no worker starts.
				string configPath = Globals.OpenFileDialog("ConfigurationSave", Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
				if (!String.IsNullOrEmpty(configPath) && File.Exists(configPath))
				{
					workerFile.RunWorkerAsync(configPath);
				}
				else
				{
					LoadConfig((CommClientQuaveTix)null);
				}
			}
			else
			{
				ShowMessageBox(null);
			}
		}

		/// <summary>
		/// The file is read with serializeE, the serializer constructed with true. The GUID check
		/// and the UI prompt happen inside LoadConfig.
		/// </summary>
		private void WorkerFileDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				using (FileStream fs = new FileStream(e.Argument.ToString(), FileMode.Open))
				{
					ConfigPack configuration = new ConfigPack(null, ((SchemaMfc)schema).ControlSystemGuid);
					configuration.DeSerialize(serializeE, fs);
					if (configuration != null)
					{
						LoadConfig(configuration);
					}
				}
			}
			catch (Exception)
			{
				ShowMessageBox(null);
			}
		}

		/// <summary>
		/// Runs the finishing step on the UI thread after the file worker ends, whatever the
		/// outcome.
		/// </summary>
		private void WorkerFileRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			LoadConfig((CommClientQuaveTix)null);
		}

		private void DownloadFromFTP()
		{
			if (ConnectionCheck.IsConfigured(connection, schema))
			{
				workerFTP.RunWorkerAsync();
			}
			else
			{
				ShowMessageBox(null);
			}
		}

		#endregion DownloadConfiguration

		#region UploadConfiguration

		/// <summary>
		/// An empty service URL falls back to the shared default upload client; otherwise a client
		/// for that URL is created.
		/// </summary>
		public void RenewClient(SchemaRss schema)
		{
			string serviceURL = schema.ActiveCustomerServiceUrl;
			if (String.IsNullOrEmpty(serviceURL))
			{
				uploadClient = WebServices.GetInstance().UploadService;
			}
			else
			{
				uploadClient = WebServices.GetInstance().GetNewUploadServiceClient(serviceURL);
			}
		}

		/// <summary>
		/// The password is encrypted with EncryptTripleDes before the request. The GUID string must
		/// parse, or the resulting exception shows the error box.
		/// </summary>
		private void WorkerUploadDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				byte[] data = uploadClient.DownloadSystemConfig(schema.ActiveCustomerServiceUser,
					Encrypt.EncryptTripleDes(schema.ActiveCustomerServicePassword), Config.PrivateConfig.CustomerID, new Guid(((SchemaMfc)schema).ControlSystemGuid));
				// A null or empty reply loads nothing, and the completion handler then runs the
				// finishing step without a pack.
				if (data != null && data.Length != 0)
				{
					ConfigPack configuration = new ConfigPack();
					using (MemoryStream serializedStream = new MemoryStream(data))
					{
						configuration.DeSerialize(serializeE, serializedStream);
					}
					LoadConfig(configuration);
				}
			}
			catch (Exception)
			{
				ShowMessageBox(null);
			}
		}

		/// <summary>
		/// Runs the finishing step after the upload worker ends, whatever the outcome.
		/// </summary>
		private void WorkerUploadRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			LoadConfig((CommClientQuaveTix)null);
		}

		#endregion UploadConfiguration

		#endregion Worker

		#region Eventhandler

		private void BtnImportClick(object sender, RoutedEventArgs e)
		{
			DownloadConfiguration();
		}

		/// <summary>
		/// Opens the connection settings for Globals.CurrentSchema as a modal window, 600 wide with
		/// height fitted to its content. Errors are swallowed.
		/// </summary>
		private void BtnExportClick(object sender, RoutedEventArgs e)
		{
			try
			{
				ConnectionSettings settings = new ConnectionSettings();
				settings.Schema = Globals.CurrentSchema;
				Window window = Helper.GetApplicationWindow(Globals.GetResourceValue("ConnectionSettings"));
				window.SizeToContent = SizeToContent.Height;
				window.Width = 600;
				window.Content = settings;
				window.ShowDialog();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Does nothing until a configuration has been loaded.
		/// </summary>
		private void BtnSelectAllClick(object sender, RoutedEventArgs e)
		{
			if (loadConfig != null)
			{
				foreach (LoadConfigItem item in loadConfig.Items)
				{
					item.LoadConfig = true;
				}
			}
		}

		private void BtnDeselectAllClick(object sender, RoutedEventArgs e)
		{
			if (loadConfig != null)
			{
				foreach (LoadConfigItem item in loadConfig.Items)
				{
					item.LoadConfig = false;
				}
			}
		}

		/// <summary>
		/// MsgMfc.LogActive stays off only while SaveToSchema runs; the finally block turns it back
		/// on after success, failure or an exception. A successful save sets
		/// HasConfigLoadBeforeExport and closes the window.
		/// </summary>
		private void BtnApplyClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (loadConfig != null)
				{
					MsgMfc.LogActive = false;
					if (loadConfig.SaveToSchema())
					{
						Log.Info(Globals.GetResourceValue("ConfigurationLoaded"));
						Globals.HasConfigLoadBeforeExport = true;
						Close();
					}
					else
					{
						System.Windows.MessageBox.Show(this, Globals.GetResourceValue("err_Connecting"), Globals.GetResourceValue("MSg_Header"), MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
			catch (Exception)
			{
				System.Windows.MessageBox.Show(this, Globals.GetResourceValue("err_Connecting"), Globals.GetResourceValue("MSg_Header"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				MsgMfc.LogActive = true;
			}
		}

		/// <summary>
		/// Setting ItemsSource to null first forces the grid to rebind even if it was given the
		/// same collection before. The progress indicator is hidden once the grid has its source.
		/// </summary>
		private void AfterCompleted()
		{
			if (isSupportVirtualizingSkined)
			{
				advGrid.ItemsSource = null;
				advGrid.ItemsSource = loadConfig.Items;
			}
			else
			{
				VirtualizingDataProvider provider = new VirtualizingDataProvider();
				advGrid.ItemsSource = null;
				advGrid.ItemsSource = provider.ItemsSource;
			}
			pbNoConfig.Visibility = Visibility.Hidden;
		}

		#endregion
	}
}
