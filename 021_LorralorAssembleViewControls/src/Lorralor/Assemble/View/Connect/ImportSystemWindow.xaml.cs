/*
 * Dialog for one connection operation chosen at construction: import, export, create or update.
 * The type adds a suffix to the title, and for import and update it binds CurrentConnection to a
 * property of the current schema. OK packs the schema, type and window into ImportOptions for
 * WorkerTasks.RunImportSystem. The settings button shows a ConnectionSettings panel in a separate
 * modal window.
 */
using DevComponents.WpfRibbon;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common;
using System;
using System.Windows;
using System.Windows.Data;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.View.Connect
{
    /// <summary>
    /// Interaction logic for ImportSystemWindow.xaml
    /// </summary>
    public partial class ImportSystemWindow : AdvWindow
    {
        private ConnectionTypes _connectionType;
        private SchemaRss _schema;
        public static readonly DependencyProperty CurrentConnectionProperty = DependencyProperty.Register("CurrentConnection", typeof(string), typeof(ImportSystemWindow), new UIPropertyMetadata(string.Empty));

        public ImportSystemWindow(ConnectionTypes connection,SchemaRss schema)
        {
            Icon = Application.Current.MainWindow.Icon;
            InitializeComponent();
            Globals.AddResource(Resources,"ConnectionRssResource");
            Globals.AddResource(Resources,"CommonResources");
            _connectionType = connection;
            _schema = schema;

            // Export and Create set no binding, so CurrentConnection keeps its empty-string
            // default. The bindings use the schema object current at construction and do not
            // follow a later change of Globals.CurrentSchema.
            switch (_connectionType)
            {
                case ConnectionTypes.Import:
                    Title += " - " + Globals.GetResourceValue("LabelImport");
                    Binding myBinding1 = new Binding("CurrentType");
                    myBinding1.Source = Globals.CurrentSchema;
                    SetBinding(ImportSystemWindow.CurrentConnectionProperty, myBinding1);
                    break;
                case ConnectionTypes.Export:
                    Title += " - " + Globals.GetResourceValue("LabelExport");
                    break;
                case ConnectionTypes.Create:
                    Title += " - " + Globals.GetResourceValue("LabelCreate");
                    break;
                case ConnectionTypes.Update:
                    Title += " - " + Globals.GetResourceValue("LabelUpdate");
                    Binding myBinding4 = new Binding("SystemRssRecord");
                    myBinding4.Source = Globals.CurrentSchema;
                    SetBinding(ImportSystemWindow.CurrentConnectionProperty, myBinding4);
                    break;
            }

            grdImport.Visibility = Visibility.Hidden;

            DataContext = this;

            // Outside the Corporate layout, the settings button gets ConnectSettings.png from
            // Globals.ImageUrl. The cast expects the button's Image to be an Image element and
            // throws otherwise.
            if(Globals.Layout != CorporateDesign.Corporate)
            {
                ((System.Windows.Controls.Image)btnSettings.Image).Source = ImageLoader.LoadImage(ViewModel.Common.Project.Meridiano, (Globals.ImageUrl + "ConnectSettings.png"));
            }
        }

        public string CurrentConnection
        {
            get { return (string)GetValue(CurrentConnectionProperty); }
            set { SetValue(CurrentConnectionProperty, value); }
        }

        /// <summary>
        /// The window is not closed here; it travels in ImportOptions as ExportWindow.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ImportOptions option = new ImportOptions();
            option.Schema = _schema;
            option.ConnectionType = _connectionType;
            option.ExportWindow = this;

            WorkerTasks.RunImportSystem(option);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
          try
            {
                ConnectionSettings cn = new ConnectionSettings();                
                // Uses Globals.CurrentSchema, not the schema given to the constructor.
                cn.Schema = Globals.CurrentSchema;
                Window wdSetting = Helper.GetApplicationWindow(Globals.GetResourceValue("LabelConnectionSetting"));
                wdSetting.SizeToContent = SizeToContent.Height;
                wdSetting.Width = 600;
                wdSetting.Content = cn;
                // The settings window is 600 wide, with its height fitted to the content. Any
                // exception while building or showing it is caught and dropped with no message.
                wdSetting.ShowDialog();

            }
            catch(Exception)
            {

            }

        }
    }
}
