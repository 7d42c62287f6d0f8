namespace ControllerInitialization.Controls
{
    using dotNetDiskImager.DiskAccess;
    using LANRERO.ControllerInitialization.Model.BusinessLogic;
    using LANRERO.ControllerInitialization.Model.Classes;
    using LANRERO.ControllerInitialization.Model.Phoenix;
    using LANRERO.Infrastructure;
    using Renci.SshNet;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using Lorralor.Core.Logging;
    using Controller = LANRERO.Infrastructure.Controller;
    
    
    /// <summary>
    /// ExecuteControl
    /// </summary>
    public partial class ExecuteControl : System.Windows.Controls.UserControl
    {
        
        public static readonly System.Windows.DependencyProperty ParentWindowProperty = System.Windows.DependencyProperty.Register("ParentWindow", typeof(System.Windows.Window), typeof(ExecuteControl), new System.Windows.PropertyMetadata());
        
        private static string ApplicationDataDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\";
        
        private string LicenseFileName = ApplicationDataDirectory + "Assemble\\Firmware\\LicenseKey";
        
        private string NetworkConfigFileName = ApplicationDataDirectory + "Assemble\\Network\\config";
        
        private string DNSFileName = ApplicationDataDirectory + "Assemble\\Network\\dns";
        
        private string SchemaDirectory = ApplicationDataDirectory + "Assemble\\Schema\\";
        
        private string ConfigDirectory = ApplicationDataDirectory + "Assemble\\Config\\";
        
        private string VisualizationFileName = ApplicationDataDirectory + "Assemble\\Visualization\\visualization.vvs";
        
        private string VisualizationConfigFileName = ApplicationDataDirectory + "Assemble\\Visualization\\config.xml";
        
        private bool formatSD;
        
        private bool imageDownload;
        
        private bool imageInstalled;
        
        private bool imageVerified;
        
        private bool updateExists;
        
        private bool firmwareDownload;
        
        private dotNetDiskImager.DiskAccess.Disk _disk;
        
        private int _previousProzess;
        
        private ulong RuntimeSize;
        
        private LANRERO.ControllerInitialization.Model.Classes.Configuration _Configuration;
        
        public LANRERO.ControllerInitialization.Model.Classes.Configuration Configuration
        {
            get
            {
                return this._Configuration;
            }
            set
            {
                this._Configuration = value;
            }
        }
        
        private dotNetDiskImager.DiskAccess.Disk disk
        {
            get
            {
                return this._disk;
            }
            set
            {
                this._disk = value;
            }
        }
        
        public MainWindow ConvertedParentWindow
        {
            get
            {
                if ((this.ParentWindow != null))
                {
                    return ((MainWindow)(this.ParentWindow));
                }
                else
                {
                    return null;
                }
            }
        }
        
        public System.Windows.Window ParentWindow
        {
            get
            {
                return ((System.Windows.Window)(GetValue(ParentWindowProperty)));
            }
            set
            {
                SetValue(ParentWindowProperty, value);
            }
        }
        
        public ExecuteControl()
        {
            InitializeComponent();
        }
        
        private void ExecuteControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
        public void Install()
        {
            ResetUI();
            switch (Configuration.Action)
            {
                case LANREROAction.Initialize:
                    switch (Configuration.Controller)
                    {
                        case Controller.WindowsPC:
                        case Controller.WindowsPanel:
                        case Controller.WindowsBox:
                            DownloadImage();
                            break;
                        case Controller.PhoenixAxcF2152:
                        case Controller.PhoenixAxcF1152:
                        case Controller.PhoenixAxcF3152:
                        case Controller.PhoenixEpc1502:
                        case Controller.PhoenixEpc1522:
                            loggingText.Text = "";
                            DownloadFirmware();
                            DownloadVersion();
                            break;
                        case Controller.RaspberryPiZero:
                            new Task(() => { WipeAndFormatCard(); }, CancellationToken.None, TaskCreationOptions.LongRunning).Start();
                            DownloadImage();
                            break;
                        default:
                            BackupSettings();
                            new Task(() => { WipeAndFormatCard(); }, CancellationToken.None, TaskCreationOptions.LongRunning).Start();
                            DownloadImage();
                            DownloadVersion();
                            break;
                    }
                    break;
                case LANREROAction.Update:
                    imageInstalled = true;
                    imageVerified = true;
                    loggingText.Text = "";
                    DownloadVersion();
                    break;
            }
        }
        
        private void ResetUI()
        {
            formatSD = false;
            imageDownload = false;
            imageInstalled = false;
            imageVerified = false;
            updateExists = false;
            
            if (string.IsNullOrEmpty(Configuration.SelectedVersion))
            {
                InitGrid.Margin = new Thickness(10d);
                UpdateGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                InitGrid.Margin = new Thickness(10d, 10d, 10d, 0d);
                UpdateGrid.Visibility = Visibility.Visible;
            }
            
            downloadRuntime.Value = 0d;
            downloadRuntime.Visibility = Visibility.Collapsed;
            downloadRuntimeOpen.Visibility = Visibility.Collapsed;
            downloadRuntimeDesc.Visibility = Visibility.Collapsed;
            downloadRuntimeProg.Visibility = Visibility.Collapsed;
            downloadRuntimeDone.Visibility = Visibility.Collapsed;
            downloadRuntimeFail.Visibility = Visibility.Collapsed;
            
            initializeController.Value = 0d;
            initializeControllerDone.Visibility = Visibility.Collapsed;
            initializeControllerFail.Visibility = Visibility.Collapsed;
            
            verifyController.Value = 0d;
            verifyController.Visibility = Visibility.Collapsed;
            verifyControllerOpen.Visibility = Visibility.Collapsed;
            verifyControllerDesc.Visibility = Visibility.Collapsed;
            verifyControllerProg.Visibility = Visibility.Collapsed;
            verifyControllerDone.Visibility = Visibility.Collapsed;
            verifyControllerFail.Visibility = Visibility.Collapsed;
            
            downloadVersion.Value = 0d;
            downloadVersion.Visibility = Visibility.Collapsed;
            downloadVersionOpen.Visibility = Visibility.Collapsed;
            downloadVersionDesc.Visibility = Visibility.Collapsed;
            downloadVersionProg.Visibility = Visibility.Collapsed;
            downloadVersionDone.Visibility = Visibility.Collapsed;
            downloadVersionFail.Visibility = Visibility.Collapsed;
            
            installVersion.Value = 0d;
            installVersion.Visibility = Visibility.Collapsed;
            installVersionOpen.Visibility = Visibility.Collapsed;
            installVersionDesc.Visibility = Visibility.Collapsed;
            installVersionProg.Visibility = Visibility.Collapsed;
            installVersionDone.Visibility = Visibility.Collapsed;
            installVersionFail.Visibility = Visibility.Collapsed;
            
            if (Configuration.Action == LANREROAction.Initialize)
            {
                downloadRuntime.Visibility = Visibility.Visible;
                downloadRuntimeOpen.Visibility = Visibility.Visible;
                downloadRuntimeDesc.Visibility = Visibility.Visible;
                downloadRuntimeProg.Visibility = Visibility.Visible;
                
                initializeController.Visibility = Visibility.Visible;
                initializeControllerOpen.Visibility = Visibility.Visible;
                initializeControllerDesc.Visibility = Visibility.Visible;
                initializeControllerProg.Visibility = Visibility.Visible;
                
                bool isWindowsController = Configuration.Controller == Controller.WindowsPC
                    || Configuration.Controller == Controller.WindowsPanel
                    || Configuration.Controller == Controller.WindowsBox;
                
                if (!isWindowsController)
                {
                    verifyController.Visibility = Visibility.Visible;
                    verifyControllerOpen.Visibility = Visibility.Visible;
                    verifyControllerDesc.Visibility = Visibility.Visible;
                    verifyControllerProg.Visibility = Visibility.Visible;
                    
                    if (Configuration.Controller != Controller.RaspberryPiZero)
                    {
                        downloadVersion.Visibility = Visibility.Visible;
                        downloadVersionOpen.Visibility = Visibility.Visible;
                        downloadVersionDesc.Visibility = Visibility.Visible;
                        downloadVersionProg.Visibility = Visibility.Visible;
                        
                        installVersion.Visibility = Visibility.Visible;
                        installVersionOpen.Visibility = Visibility.Visible;
                        installVersionDesc.Visibility = Visibility.Visible;
                        installVersionProg.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                initializeController.Visibility = Visibility.Collapsed;
                initializeControllerOpen.Visibility = Visibility.Collapsed;
                initializeControllerDesc.Visibility = Visibility.Collapsed;
                initializeControllerProg.Visibility = Visibility.Collapsed;
                
                downloadVersionOpen.Visibility = Visibility.Visible;
                downloadVersionDesc.Visibility = Visibility.Visible;
                downloadVersionProg.Visibility = Visibility.Visible;
                
                installVersionOpen.Visibility = Visibility.Visible;
                installVersionDesc.Visibility = Visibility.Visible;
                installVersionProg.Visibility = Visibility.Visible;
            }
        }
        
        private void BackupSettings()
        {
            string driveRoot = Configuration.SelectedSDCard.DriveLetter + ":\\";
            string sourceFile;
            
            if (!Directory.Exists(Path.GetDirectoryName(LicenseFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LicenseFileName));
            }
            if (File.Exists(LicenseFileName))
            {
                File.Delete(LicenseFileName);
            }
            sourceFile = Path.Combine(driveRoot, "Assemble\\Firmware", "LicenseKey");
            if (File.Exists(sourceFile))
            {
                File.Copy(sourceFile, LicenseFileName);
            }
            
            if (Configuration.SaveNetworkSettings)
            {
                if (!Directory.Exists(Path.GetDirectoryName(NetworkConfigFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(NetworkConfigFileName));
                }
                if (File.Exists(NetworkConfigFileName))
                {
                    File.Delete(NetworkConfigFileName);
                }
                sourceFile = Path.Combine(driveRoot, "Assemble\\Network", "config");
                if (File.Exists(sourceFile))
                {
                    File.Copy(sourceFile, NetworkConfigFileName);
                }
                
                if (File.Exists(DNSFileName))
                {
                    File.Delete(DNSFileName);
                }
                sourceFile = Path.Combine(driveRoot, "Assemble\\Network", "dns");
                if (File.Exists(sourceFile))
                {
                    File.Copy(sourceFile, DNSFileName);
                }
            }
            
            if (Configuration.SaveSchemaSettings)
            {
                if (Directory.Exists(SchemaDirectory))
                {
                    Directory.Delete(SchemaDirectory, true);
                }
                string schemaSource = Path.Combine(driveRoot, "Assemble\\Schema");
                if (Directory.Exists(schemaSource))
                {
                    CopyFilesRecursively(new DirectoryInfo(schemaSource), new DirectoryInfo(SchemaDirectory));
                }
            }
            
            if (Configuration.SaveConfigSettings)
            {
                if (Directory.Exists(ConfigDirectory))
                {
                    Directory.Delete(ConfigDirectory, true);
                }
                string configSource = Path.Combine(driveRoot, "Assemble\\Config");
                if (Directory.Exists(configSource))
                {
                    CopyFilesRecursively(new DirectoryInfo(configSource), new DirectoryInfo(ConfigDirectory));
                }
            }
            
            if (Configuration.SaveVisualisationSettings)
            {
                if (!Directory.Exists(Path.GetDirectoryName(VisualizationFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(VisualizationFileName));
                }
                if (File.Exists(VisualizationFileName))
                {
                    File.Delete(VisualizationFileName);
                }
                sourceFile = Path.Combine(driveRoot, "Assemble\\Visualization", "visualization.vvs");
                if (File.Exists(sourceFile))
                {
                    File.Copy(sourceFile, VisualizationFileName);
                }
                
                if (File.Exists(VisualizationConfigFileName))
                {
                    File.Delete(VisualizationConfigFileName);
                }
                sourceFile = Path.Combine(driveRoot, "Assemble\\Visualization", "config.xml");
                if (File.Exists(sourceFile))
                {
                    File.Copy(sourceFile, VisualizationConfigFileName);
                }
            }
        }
        
        private void RestoreSettings()
        {
            string driveRoot = Configuration.SelectedSDCard.DriveLetter + ":\\";
            string targetFile;
            
            targetFile = Path.Combine(driveRoot, "Assemble\\Firmware", "LicenseKey");
            if (File.Exists(LicenseFileName))
            {
                File.Copy(LicenseFileName, targetFile, true);
                File.Delete(LicenseFileName);
            }
            
            if (Configuration.SaveNetworkSettings)
            {
                targetFile = Path.Combine(driveRoot, "Assemble\\Network", "config");
                if (File.Exists(NetworkConfigFileName))
                {
                    File.Copy(NetworkConfigFileName, targetFile, true);
                    File.Delete(NetworkConfigFileName);
                }
                targetFile = Path.Combine(driveRoot, "Assemble\\Network", "dns");
                if (File.Exists(DNSFileName))
                {
                    File.Copy(DNSFileName, targetFile, true);
                    File.Delete(DNSFileName);
                }
            }
            
            if (Configuration.SaveSchemaSettings)
            {
                string schemaTarget = Path.Combine(driveRoot, "Assemble\\Schema");
                if (Directory.Exists(SchemaDirectory))
                {
                    CopyFilesRecursively(new DirectoryInfo(SchemaDirectory), new DirectoryInfo(schemaTarget));
                    Directory.Delete(SchemaDirectory, true);
                }
            }
            
            if (Configuration.SaveConfigSettings)
            {
                string configTarget = Path.Combine(driveRoot, "Assemble\\Config");
                if (Directory.Exists(ConfigDirectory))
                {
                    CopyFilesRecursively(new DirectoryInfo(ConfigDirectory), new DirectoryInfo(configTarget));
                    Directory.Delete(ConfigDirectory, true);
                }
            }
            
            if (Configuration.SaveVisualisationSettings)
            {
                targetFile = Path.Combine(driveRoot, "Assemble\\Visualization", "visualization.vvs");
                if (File.Exists(VisualizationFileName))
                {
                    File.Copy(VisualizationFileName, targetFile, true);
                    File.Delete(VisualizationFileName);
                }
                targetFile = Path.Combine(driveRoot, "Assemble\\Visualization", "config.xml");
                if (File.Exists(VisualizationConfigFileName))
                {
                    File.Copy(VisualizationConfigFileName, targetFile, true);
                    File.Delete(VisualizationConfigFileName);
                }
            }
        }
        
        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            if (!target.Exists)
            {
                target.Create();
            }
            foreach (DirectoryInfo directory in source.GetDirectories())
            {
                CopyFilesRecursively(directory, target.CreateSubdirectory(directory.Name));
            }
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }
        }
        
        private void DownloadFirmware()
        {
            string[] firmwareFiles = ControllerBL.GetFirmwareFileNames(Configuration.Controller.Value);
            string firmwareLocation = "https://downloads.example/Images/";
            
            if (Configuration.IsSshOnly)
            {
                Console.SetOut(new RedirectConsole(InstallPhoenix_Progress));
            }
            
            try
            {
                if (!Directory.Exists("Images"))
                {
                    Directory.CreateDirectory("Images");
                }
                
                Console.WriteLine("Starte Download der benötigten Firmware:");
                Console.Write("Prozess: ");
                _previousProzess = -1;
                
                Downloader downloader = new Downloader();
                downloader.ProgressChanged += imageClient_DownloadProgressChanged;
                downloader.Completed += imageClient_DownloadFirmwareCompleted;
                new Task(() => downloader.DownloadFiles(firmwareFiles, firmwareLocation, "Images"), CancellationToken.None, TaskCreationOptions.LongRunning).Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(GetExcMessages("Beim Runterladen der Image Datei ist ein unerwarteter Fehler aufgetreten", ex));
                downloadRuntimeOpen.Visibility = Visibility.Collapsed;
                downloadRuntimeDone.Visibility = Visibility.Collapsed;
                downloadRuntimeFail.Visibility = Visibility.Visible;
                RemoveFilesSafe(firmwareFiles);
                ConvertedParentWindow.buttonBack.IsEnabled = true;
            }
        }
        
        private static void RemoveFileSafe(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch
            {
            }
        }
        
        private static void RemoveFilesSafe(string[] fileNames)
        {
            foreach (string fileName in fileNames)
            {
                RemoveFileSafe(Path.Combine("Images", fileName));
            }
        }
        
        private void imageClient_DownloadFirmwareCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string[] firmwareFiles = ControllerBL.GetFirmwareFileNames(Configuration.Controller.Value);
                
                if (e.Cancelled)
                {
                    MessageBox.Show(GetExcMessages("Das Runterladen der Firmware Datei wurde unerwartet abgebrochen", e.Error));
                    downloadRuntimeOpen.Visibility = Visibility.Collapsed;
                    downloadRuntimeDone.Visibility = Visibility.Collapsed;
                    downloadRuntimeFail.Visibility = Visibility.Visible;
                    RemoveFilesSafe(firmwareFiles);
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                    return;
                }
                
                if (e.Error != null)
                {
                    MessageBox.Show(GetExcMessages("Beim Runterladen der Firmware Datei ist ein unerwarteter Fehler aufgetreten", e.Error));
                    downloadRuntimeOpen.Visibility = Visibility.Collapsed;
                    downloadRuntimeDone.Visibility = Visibility.Collapsed;
                    downloadRuntimeFail.Visibility = Visibility.Visible;
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                    return;
                }
                
                firmwareDownload = true;
                if (Configuration.IsSshOnly)
                {
                    DownloadImage();
                }
            }));
        }
        
        private void DownloadImage()
        {
            string imageFile = ControllerBL.GetImageFileName(Configuration.Controller.Value) + ".zip";
            string imageLocation = "https://downloads.example/Images/" + imageFile;
            string imageFileFull = Path.Combine("Images", imageFile);
            
            if (Configuration.IsSshOnly)
            {
                Console.SetOut(new RedirectConsole(InstallPhoenix_Progress));
            }
            
            try
            {
                if (!Directory.Exists("Images"))
                {
                    Directory.CreateDirectory("Images");
                }
                
                foreach (Process locker in LockTools.FindLockers(imageFileFull))
                {
                    locker.Kill();
                }
                
                Console.WriteLine("Starte Download der benötigten Dateien:");
                Console.Write("Prozess: ");
                _previousProzess = -1;
                
                Downloader downloader = new Downloader();
                downloader.ProgressChanged += imageClient_DownloadProgressChanged;
                downloader.Completed += imageClient_DownloadFileCompleted;
                new Task(() => downloader.DownloadFile(imageLocation, imageFileFull), CancellationToken.None, TaskCreationOptions.LongRunning).Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(GetExcMessages("Beim Runterladen der Image Datei ist ein unerwarteter Fehler aufgetreten", ex));
                downloadRuntimeOpen.Visibility = Visibility.Collapsed;
                downloadRuntimeDone.Visibility = Visibility.Collapsed;
                downloadRuntimeFail.Visibility = Visibility.Visible;
                RemoveFileSafe(imageFileFull);
                ConvertedParentWindow.buttonBack.IsEnabled = true;
            }
        }
        
        private void imageClient_DownloadProgressChanged(object sender, DownloadHelperProgressChangedEventArgs e)
        {
            double bytesReceived = double.Parse(e.BytesReceived.ToString());
            double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
            double percentage = bytesReceived / totalBytes * 100d;
            
            this.Dispatcher.Invoke(new Action(() =>
            {
                int progress = int.Parse(Math.Truncate(percentage).ToString());
                downloadRuntime.Value = progress;
                
                if (progress % 10 == 0 && _previousProzess < progress)
                {
                    _previousProzess = progress;
                    Console.Write(_previousProzess.ToString() + "% ");
                    if (_previousProzess == 100)
                    {
                        Console.WriteLine("Download abgeschlossen");
                        Console.WriteLine("");
                    }
                }
            }));
        }
        
        private void imageClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string imageFile = ControllerBL.GetImageFileName(Configuration.Controller.Value) + ".zip";
                string imageFileFull = Path.Combine("Images", imageFile);
                
                if (e.Cancelled)
                {
                    MessageBox.Show(GetExcMessages("Das Runterladen der Image Datei wurde unerwartet abgebrochen", e.Error));
                    downloadRuntimeOpen.Visibility = Visibility.Collapsed;
                    downloadRuntimeDone.Visibility = Visibility.Collapsed;
                    downloadRuntimeFail.Visibility = Visibility.Visible;
                    RemoveFileSafe(imageFileFull);
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                    return;
                }
                
                if (e.Error != null)
                {
                    MessageBox.Show(GetExcMessages("Beim Runterladen der Image Datei ist ein unerwarteter Fehler aufgetreten", e.Error));
                    downloadRuntimeOpen.Visibility = Visibility.Collapsed;
                    downloadRuntimeDone.Visibility = Visibility.Collapsed;
                    downloadRuntimeFail.Visibility = Visibility.Visible;
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                    return;
                }
                
                imageDownload = true;
                downloadRuntime.Value = 100d;
                downloadRuntimeOpen.Visibility = Visibility.Collapsed;
                downloadRuntimeDone.Visibility = Visibility.Visible;
                
                switch (Configuration.Controller)
                {
                    case Controller.WindowsPC:
                    case Controller.WindowsPanel:
                    case Controller.WindowsBox:
                    case Controller.WindowsIoT:
                        CreateAutostartDevice();
                        break;
                    case Controller.PhoenixAxcF2152:
                    case Controller.PhoenixAxcF1152:
                    case Controller.PhoenixAxcF3152:
                    case Controller.PhoenixEpc1502:
                    case Controller.PhoenixEpc1522:
                        new Task(() => InstallPhoenix(), CancellationToken.None, TaskCreationOptions.LongRunning).Start();
                        break;
                    default:
                        InstallImage();
                        break;
                }
            }));
        }
        
        private void DownloadVersion()
        {
            if (string.IsNullOrEmpty(Configuration.SelectedVersion))
            {
                updateExists = true;
                return;
            }
            
            string runtimeFile = Common.GetUpdatePrefix(Configuration.Controller.Value) + "." + Configuration.SelectedVersion + ".zip";
            string runtimeLocation = "https://update.example/runtimes/" + Configuration.SelectedVersion.Substring(0, 3) + "/" + runtimeFile;
            string runtimeFileFull = Path.Combine("Updates", runtimeFile);
            
            try
            {
                if (!Directory.Exists("Updates"))
                {
                    Directory.CreateDirectory("Updates");
                }
                
                foreach (Process locker in LockTools.FindLockers(runtimeFileFull))
                {
                    locker.Kill();
                }
                
                Downloader downloader = new Downloader();
                downloader.ProgressChanged += updateClient_DownloadProgressChanged;
                downloader.Completed += updateClient_DownloadFileCompleted;
                new Task(() => downloader.DownloadFile(runtimeLocation, runtimeFileFull), CancellationToken.None, TaskCreationOptions.LongRunning).Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(GetExcMessages("Beim Runterladen der Versions Datei ist ein unerwarteter Fehler aufgetreten", ex));
                downloadVersionOpen.Visibility = Visibility.Collapsed;
                downloadVersionDone.Visibility = Visibility.Collapsed;
                downloadVersionFail.Visibility = Visibility.Visible;
                ConvertedParentWindow.buttonBack.IsEnabled = true;
                RemoveFileSafe(runtimeFileFull);
            }
        }
        
        private void updateClient_DownloadProgressChanged(object sender, DownloadHelperProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                double bytesReceived = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesReceived / totalBytes * 100d;
                downloadVersion.Value = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }
        
        private static string GetExcMessages(string label, Exception ex)
        {
            StringBuilder builder = new StringBuilder(label);
            if (ex != null)
            {
                AppendExcMessages(builder, 0, ex);
            }
            return builder.ToString();
        }
        
        private static void AppendExcMessages(StringBuilder sb, int level, Exception ex)
        {
            level++;
            sb.Append(":\n[");
            sb.Append(level);
            sb.Append("] ");
            sb.Append(ex.Message);
            if (ex.InnerException != null)
            {
                AppendExcMessages(sb, level, ex.InnerException);
            }
        }
        
        private void updateClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                downloadVersion.Value = 100d;
                string runtimeFile = Common.GetUpdatePrefix(Configuration.Controller.Value) + "." + Configuration.SelectedVersion + ".zip";
                string runtimeFileFull = Path.Combine("Updates", runtimeFile);
                
                if (e.Cancelled)
                {
                    MessageBox.Show(GetExcMessages("Das Runterladen der Versions Datei wurde unerwartet abgebrochen", e.Error));
                    downloadVersionOpen.Visibility = Visibility.Collapsed;
                    downloadVersionDone.Visibility = Visibility.Collapsed;
                    downloadVersionFail.Visibility = Visibility.Visible;
                    RemoveFileSafe(runtimeFileFull);
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                    return;
                }
                
                if (e.Error != null)
                {
                    MessageBox.Show(GetExcMessages("Beim Runterladen der Versions Datei ist ein unerwarteter Fehler aufgetreten", e.Error));
                    downloadVersionOpen.Visibility = Visibility.Collapsed;
                    downloadVersionDone.Visibility = Visibility.Collapsed;
                    downloadVersionFail.Visibility = Visibility.Visible;
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                    return;
                }
                
                downloadVersionOpen.Visibility = Visibility.Collapsed;
                downloadVersionDone.Visibility = Visibility.Visible;
                downloadVersionFail.Visibility = Visibility.Collapsed;
                updateExists = true;
                
                switch (Configuration.Controller)
                {
                    case Controller.RaspberryPi2:
                    case Controller.RaspberryPi3:
                    case Controller.RaspberryPi3Plus:
                    case Controller.RaspberryPi4:
                    case Controller.PhoenixAxcF2152:
                    case Controller.PhoenixAxcF1152:
                    case Controller.RaspberryPiCm3:
                    case Controller.RaspberryPiCm4:
                    case Controller.RaspberryPi5:
                    case Controller.RevolutionPiCore:
                    case Controller.RevolutionPiConnect:
                    case Controller.RevolutionPiCompact:
                    case Controller.RevolutionPiFlat:
                    case Controller.BeagleBone:
                    case Controller.PhoenixAxcF3152:
                    case Controller.PhoenixEpc1502:
                    case Controller.PhoenixEpc1522:
                        InstallUpdate();
                        break;
                }
            }));
        }
        
        private async Task WipeAndFormatCard()
        {
            try
            {
                char driveLetter = Configuration.SelectedSDCard.DriveLetter;
                if (Disk.IsDriveReadOnly(string.Format("{0}:\\", driveLetter)))
                {
                    MessageBox.Show(string.Format("Die SD Karte [{0}:\\ - {1}] ist schreibgeschützt. Der Bereinigungsvorgang wurde abgebrochen.", driveLetter, Disk.GetModelFromDrive(driveLetter)), "SD Karte schreibgeschützt", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                disk = new DiskRaw(new char[] { driveLetter });
                await disk.WipeFileSystemAndPartitions();
                FormatDrive_CommandLine(driveLetter, "", "FAT32", true, false, null);
                formatSD = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}", ex.Message), "Bereinigung fehlgeschlagen");
                ConvertedParentWindow.buttonBack.IsEnabled = true;
            }
            InstallImage();
        }
        
        private bool FormatDrive_CommandLine(char driveLetter, string label = "", string fileSystem = "NTFS", bool quickFormat = true, bool enableCompression = false, int? clusterSize = null)
        {
            string drive = driveLetter + ":";
            new DriveInfo(drive);
            
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "format.com";
            startInfo.WorkingDirectory = Environment.SystemDirectory;
            startInfo.Arguments = "/FS:" + fileSystem
                + " /Y /V:" + label
                + (quickFormat ? " /Q" : "")
                + (fileSystem == "NTFS" && enableCompression ? " /C" : "")
                + (clusterSize.HasValue ? " /A:" + clusterSize.Value.ToString() : "")
                + " " + drive;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardInput = true;
            
            Process formatProcess = Process.Start(startInfo);
            formatProcess.StandardInput.WriteLine();
            formatProcess.WaitForExit();
            return true;
        }
        
        public void InstallImage()
        {
            if (!formatSD || !imageDownload)
            {
                return;
            }
            
            InitOperationResult initResult = null;
            string imageFile = ControllerBL.GetImageFileName(Configuration.Controller.Value) + ".zip";
            string imageFileFull = Path.Combine("Images", imageFile);
            
            try
            {
                disk = new DiskZip(new char[] { Configuration.SelectedSDCard.DriveLetter });
            }
            catch (Exception)
            {
                SDCard sdCard = Configuration.LoadSDCardsInThread()
                    .Where(sd => sd.DeviceID == Configuration.SelectedSDCard.DeviceID)
                    .FirstOrDefault();
                if (sdCard != null)
                {
                    Configuration.SelectedSDCard = sdCard;
                }
            }
            
            char driveLetter = Configuration.SelectedSDCard.DriveLetter;
            if (Disk.IsDriveReadOnly(string.Format("{0}:\\", driveLetter)))
            {
                MessageBox.Show(string.Format("Das Schreiben auf die SDCard ist nicht möglich. SDCard [{0}:\\ - {1}] ist schreibgeschützt.", driveLetter, Disk.GetModelFromDrive(driveLetter)));
            }
            
            try
            {
                disk = new DiskZip(new char[] { driveLetter });
                initResult = disk.InitWriteImageToDevice(imageFileFull);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Initierung des Schreibvorgangs ist nicht möglich:\n{0}", ex.Message));
                disk?.Dispose();
                disk = null;
                ConvertedParentWindow.buttonBack.IsEnabled = true;
                return;
            }
            
            try
            {
                if (initResult.Result)
                {
                    disk.OperationProgressChanged += Disk_OperationProgressChanged;
                    disk.OperationFinished += Disk_OperationFinished;
                    disk.BeginWriteImageToDevice(true, false);
                }
            }
            catch (Exception ex)
            {
                if (imageInstalled)
                {
                    MessageBox.Show(string.Format("Beim verifizieren des Images ist ein Fehler aufgetreten:\n{0}", ex.Message));
                }
                else
                {
                    MessageBox.Show(string.Format("Beim schreiben auf die SDCard ist ein Fehler aufgetreten:\n{0}", ex.Message));
                }
                disk?.Dispose();
                disk = null;
                ConvertedParentWindow.buttonBack.IsEnabled = true;
            }
        }
        
        private void Disk_OperationProgressChanged(object sender, OperationProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (e.DiskOperation != DiskOperation.Verify)
                {
                    initializeController.Value = e.Progress;
                }
                else
                {
                    verifyController.Value = e.Progress;
                }
            }));
        }
        
        private void Disk_OperationFinished(object sender, OperationFinishedEventArgs e)
        {
            try
            {
                if (e.Exception != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (imageInstalled)
                        {
                            verifyControllerOpen.Visibility = Visibility.Collapsed;
                            verifyControllerDone.Visibility = Visibility.Collapsed;
                            verifyControllerFail.Visibility = Visibility.Visible;
                            MessageBox.Show(string.Format("Beim verifizieren des Images ist ein Fehler aufgetreten:\n{0}", e.Exception.Message));
                        }
                        else
                        {
                            initializeControllerOpen.Visibility = Visibility.Collapsed;
                            initializeControllerDone.Visibility = Visibility.Collapsed;
                            initializeControllerFail.Visibility = Visibility.Visible;
                            MessageBox.Show(string.Format("Beim schreiben auf die SDCard ist ein Fehler aufgetreten:\n{0}", e.Exception.Message));
                        }
                        disk.Dispose();
                        disk = null;
                    }));
                }
                else if (e.Done)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        verifyController.Value = 100d;
                        verifyControllerOpen.Visibility = Visibility.Collapsed;
                        verifyControllerDone.Visibility = Visibility.Visible;
                        disk.Dispose();
                        disk = null;
                        imageVerified = true;
                        InstallUpdate();
                    }));
                }
                else if ((e.DiskOperation & DiskOperation.Verify) != 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        initializeController.Value = 100d;
                        initializeControllerOpen.Visibility = Visibility.Collapsed;
                        initializeControllerDone.Visibility = Visibility.Visible;
                        initializeControllerFail.Visibility = Visibility.Collapsed;
                        imageInstalled = true;
                    }));
                }
            }
            catch
            {
                ConvertedParentWindow.buttonBack.IsEnabled = true;
            }
        }
        
        public void CreateAutostartDevice()
        {
            string imageFile = ControllerBL.GetImageFileName(Configuration.Controller.Value);
            string imageFileFull = Path.Combine("Images", imageFile + ".zip");
            string setupFile = Path.Combine("Images", "SetupRuntimeWindows.exe");
            string driveRoot = Configuration.SelectedSDCard.DriveLetter + ":\\";
            string targetFile = Path.Combine(driveRoot, "SetupRuntimeWindows.exe");
            
            foreach (DirectoryInfo directory in new DirectoryInfo(driveRoot).GetDirectories())
            {
                directory.Delete(true);
            }
            foreach (FileInfo file in new DirectoryInfo(driveRoot).GetFiles())
            {
                file.Delete();
            }
            
            if (!File.Exists(setupFile))
            {
                using (ZipArchive archive = ZipFile.OpenRead(imageFileFull))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        entry.ExtractToFile(setupFile);
                    }
                }
            }
            
            FileAsyncCopy fileCopy = new FileAsyncCopy(setupFile, targetFile);
            fileCopy.Completed += CopyEXEFinished;
            fileCopy.ProgressChanged += CopyEXEProgressChanged;
            fileCopy.StartAsync();
        }
        
        private void CopyEXEFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();
            
            string autorun = "[AutoRun]" + Environment.NewLine
                + "OPEN=SetupRuntimeWindows.EXE" + Environment.NewLine
                + "ICON=SetupRuntimeWindows.EXE" + Environment.NewLine
                + "LABEL=RuntimeInstaller";
            File.WriteAllText(Path.Combine(Configuration.SelectedSDCard.DriveLetter + ":\\", "Autorun.inf"), autorun);
            
            initializeControllerOpen.Visibility = Visibility.Collapsed;
            initializeControllerDone.Visibility = Visibility.Visible;
            initializeControllerFail.Visibility = Visibility.Collapsed;
            ConvertedParentWindow.buttonBack.IsEnabled = true;
        }
        
        private void CopyEXEProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            initializeController.Value = e.ProgressPercentage;
        }
        
        private async void InstallPhoenix()
        {
            try
            {
                SSH_RuntimeInstaller installer = new SSH_RuntimeInstaller();
                string imageFile = ControllerBL.GetImageFileName(Configuration.Controller.Value) + ".zip";
                string imageFileFull = Path.Combine("Images", imageFile);
                installer.Trace = Configuration.DetailedLogging;
                installer.RuntimeInstallation(imageFileFull, Configuration.Password, Configuration.SelectedController.IpAddress, Configuration.Controller.Value, new Action<string>(InstallPhoenix_Progress));
                imageInstalled = true;
                imageVerified = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ein unerwarteter Fehler ist aufgetreten:");
                Console.WriteLine(ex.ToString());
            }
            
            await Task.Delay(1);
            
            this.Dispatcher.Invoke(new Action(() =>
            {
                ConvertedParentWindow.buttonBack.IsEnabled = true;
                InstallUpdate();
            }));
        }
        
        private void InstallPhoenix_Progress(string log)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                loggingText.Text += log;
                loggingText.ScrollToEnd();
            }));
        }
        
        private void InstallUpdate()
        {
            try
            {
                if (!updateExists || !imageInstalled || !imageVerified)
                {
                    return;
                }
                
                if (!string.IsNullOrEmpty(Configuration.SelectedVersion))
                {
                    _previousProzess = 0;
                    string runtimeFile = Common.GetUpdatePrefix(Configuration.Controller.Value) + "." + Configuration.SelectedVersion + ".zip";
                    string runtimePath = Path.Combine("Updates", runtimeFile);
                    
                    bool updateOverSsh = Configuration.Action == LANREROAction.Update
                        || (Configuration.Action == LANREROAction.Initialize && Configuration.IsSshOnly);
                    
                    if (updateOverSsh)
                    {
                        SSHHelper runtimeInstaller = new SSHHelper();
                        ConnectionInfo rootConnectInfo = runtimeInstaller.GetRootConnectInfo(Configuration.SelectedController.IpAddress, "assemble", true);
                        if (rootConnectInfo == null)
                        {
                            MessageBox.Show(string.Format("Es konnte keine Verbindung zu {0} aufgebaut werden.", Configuration.SelectedController.IpAddress), "Keine Verbindung");
                            return;
                        }
                        
                        RuntimeSize = (ulong)new FileInfo(runtimePath).Length;
                        Task.Run(() => runtimeInstaller.UpdateInstallation(runtimePath, rootConnectInfo, new Action<SSHResult>(CopyUpdateSSHProgressComplete), new Action<ulong>(CopyUpdateSSHProgressChanged)));
                    }
                    else if (Configuration.Action == LANREROAction.Initialize)
                    {
                        string updateFile = Path.Combine(Configuration.SelectedSDCard.DriveLetter + ":\\", "Assemble\\Update", "update.zip");
                        Log.Debug("Start FileAsyncCopy: " + updateFile);
                        
                        FileAsyncCopy fileCopy = new FileAsyncCopy(runtimePath, updateFile);
                        fileCopy.Completed += CopyUpdateCompleted;
                        fileCopy.ProgressChanged += CopyUpdateProgressChanged;
                        fileCopy.StartAsync();
                    }
                    return;
                }
                
                if (!Configuration.IsSshOnly)
                {
                    RestoreSettings();
                }
                ConvertedParentWindow.buttonBack.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                MessageBox.Show("Es ist ein Fehler bei der Installation des Updates aufgetreten. Bitte starten Sie das den Update Vorgang erneut.", "Updaten fehlgeschlagen");
            }
        }
        
        private void CopyUpdateSSHProgressComplete(SSHResult result)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (result == SSHResult.Success)
                {
                    installVersion.Value = 100d;
                    installVersionOpen.Visibility = Visibility.Collapsed;
                    installVersionDone.Visibility = Visibility.Visible;
                    installVersionFail.Visibility = Visibility.Collapsed;
                    loggingText.Text += "Update erfolgreich abgeschlossen.";
                    loggingText.ScrollToEnd();
                }
                else
                {
                    installVersionOpen.Visibility = Visibility.Collapsed;
                    installVersionDone.Visibility = Visibility.Collapsed;
                    installVersionFail.Visibility = Visibility.Visible;
                    MessageBox.Show("Beim upload des Updates ist ein Fehler aufgetreten.");
                }
                ConvertedParentWindow.buttonBack.IsEnabled = true;
            }));
        }
        
        private void CopyUpdateSSHProgressChanged(ulong progress)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                double percentage = progress * 100ul / RuntimeSize;
                if (percentage < 100d)
                {
                    installVersion.Value = percentage;
                }
                
                int percent = int.Parse(Math.Truncate(percentage).ToString());
                if (percent % 10 == 0 && _previousProzess < percent)
                {
                    _previousProzess = percent;
                    Console.Write(_previousProzess.ToString() + "% ");
                    if (_previousProzess == 100)
                    {
                        Console.WriteLine("Upload abgeschlossen - Update gestartet, bitte warten.");
                        Console.WriteLine("");
                    }
                }
            }));
        }
        
        private void CopyUpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Log.Debug("Copy Update completed.");
                (sender as BackgroundWorker).Dispose();
                
                string runtimeFile = Common.GetUpdatePrefix(Configuration.Controller.Value) + "." + Configuration.SelectedVersion + ".zip";
                string runtimePath = Path.Combine("Updates", runtimeFile);
                char driveLetter = Configuration.SelectedSDCard.DriveLetter;
                int retries = 10;
                
                Log.Debug("Start looking for right Drive: " + Path.Combine(driveLetter + ":\\", "Assemble"));
                while (!Directory.Exists(Path.Combine(driveLetter + ":\\", "Assemble")) && retries > 0)
                {
                    try
                    {
                        foreach (char logicalDrive in Disk.GetLogicalDrives())
                        {
                            if (Directory.Exists(Path.Combine(logicalDrive + ":\\", "Assemble")))
                            {
                                Log.Debug("Right Drive found: " + Path.Combine(driveLetter + ":\\", "Assemble"));
                                driveLetter = logicalDrive;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                    }
                    finally
                    {
                        retries--;
                        Thread.Sleep(1000);
                    }
                }
                
                Configuration.SelectedSDCard.DriveLetter = driveLetter;
                string updateFile = Path.Combine(driveLetter + ":\\", "Assemble\\Update", "update.zip");
                
                if (!File.Exists(updateFile) || new FileInfo(runtimePath).Length != new FileInfo(updateFile).Length)
                {
                    Log.Error("File not exists or to small: " + updateFile);
                    installVersionOpen.Visibility = Visibility.Collapsed;
                    installVersionDone.Visibility = Visibility.Collapsed;
                    installVersionFail.Visibility = Visibility.Visible;
                    MessageBox.Show("Es ist ein Fehler bei der Installation des Updates aufgetreten. Bitte starten Sie das den Update Vorgang erneut.", "Updaten Installation fehlgeschlagen");
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                }
                else
                {
                    Log.Debug("Create Ready file: " + updateFile);
                    string readyFile = Path.Combine(driveLetter + ":\\", "Assemble\\Update", "Ready");
                    File.Create(readyFile).Dispose();
                    RestoreSettings();
                    installVersionOpen.Visibility = Visibility.Collapsed;
                    installVersionDone.Visibility = Visibility.Visible;
                    installVersionFail.Visibility = Visibility.Collapsed;
                    ConvertedParentWindow.buttonBack.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                MessageBox.Show("Es ist ein Fehler bei der Installation des Updates aufgetreten. Bitte starten Sie das den Update Vorgang erneut. " + ex.ToString(), "Updaten fehlgeschlagen");
            }
        }
        
        private void CopyUpdateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            installVersion.Value = e.ProgressPercentage;
        }
    }
}
