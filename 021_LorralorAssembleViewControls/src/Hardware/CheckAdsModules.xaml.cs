/*
 * A WPF window that lists the RSS-series modules already present in a schema and runs a hardware
 * check on a selected RSS interface. The window is its own DataContext. Setting InterfaceRss
 * re-raises the filtered interface list and then calls CheckHardware on the new selection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Modules.Assignment;

namespace Lorralor.Assemble.View.Controls.Hardware
{
    /// <summary>
    /// Interaction logic for CheckAdsModules.xaml
    /// </summary>
    public partial class CheckAdsModules : AdvWindow, INotifyPropertyChanged
    {
        private ObservableCollection<ModulDummy> modules = new ObservableCollection<ModulDummy>();
        private ObservableCollection<ModulDummy> existingModules = new ObservableCollection<ModulDummy>();
        private SchemaRss schema;
        private CommunicationInterfaceRSS interfaceRss;

        public CheckAdsModules(SchemaRss schema)
        {
            Icon = Application.Current.MainWindow.Icon;
            InitializeComponent();
            Globals.AddResource(Resources, "Lorralor.Assemble.View;component/Controls/Hardware/CheckAdsModules.xaml");
            Globals.AddResource(Resources, "Lorralor.Assemble.View;component/Controls/Hardware/CheckAdsModulesDevComp.xaml");

            this.schema = schema;

            // Only modules whose HWSerie is RssSeries are kept; any other series returned for the
            // schema is skipped.
            foreach (ModulDummy modDum in HWSeriesManager.GetExistingModules(schema))
            {
                if (modDum.HWSerie == HWSeries.RssSeries)
                    ExistingModules.Add(modDum);
            }

            // Set after ExistingModules is filled, so XAML bindings resolve against this window's
            // properties.
            DataContext = this;
        }

        public ObservableCollection<ModulDummy> Modules
        {
            get { return modules; }
        }

        public ObservableCollection<ModulDummy> ExistingModules
        {
            get { return existingModules; }
        }

        public ObservableCollection<CommunicationInterfaceRSS> InterfacesRss
        {
            // Each get builds a new collection of the schema's interfaces that have both IsIpAlive
            // and isConnected set. Bindings re-read it only when an InterfacesRss change is
            // raised.
            get { return new ObservableCollection<CommunicationInterfaceRSS>(schema.InterfacesRss.Where(i => i.IsIpAlive && i.isConnected)); }
        }

        public CommunicationInterfaceRSS InterfaceRss
        {
            get { return interfaceRss; }
            set
            {
                interfaceRss = value;
                // The notice is raised for InterfacesRss, not InterfaceRss, so the interface list
                // is rebuilt with the current live and connected state.
                OnPropertyChanged("InterfacesRss");
                CheckModule();
            }
        }

        private void CheckModule()
        {
            // A null selection skips the check.
            InterfaceRss?.CheckHardware();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
