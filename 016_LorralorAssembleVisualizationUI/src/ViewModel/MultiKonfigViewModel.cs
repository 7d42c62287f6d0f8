/*
 * Edits and stores a set of visualization configurations, each item carrying an IP address.
 * LoadConfig replaces the whole Configuration with what Loader returns. SaveConfig checks every
 * item's IP before passing the configuration to Saver and reporting success.
 */
using System.Net;
using System.Windows;
using Lorralor.Assemble.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Visualization.UI.Classes.ImportExport;

namespace Lorralor.Assemble.Visualization.UI.ViewModel
{
    public class MultiKonfigViewModel : ViewModelBase
    {
        private MultiVisualizationConfig _configuration = new MultiVisualizationConfig();
        public MultiVisualizationConfig Configuration
        {
            get { return _configuration; }
            set
            {
                _configuration = value;
                OnPropertyChanged(nameof(Configuration));
            }
        }
        public MultiKonfigViewModel()
        {
            
        }

        internal void SaveConfig()
        {
            IPAddress ip;
            foreach (MultiVisualizationConfigItem configItem in Configuration.Visualizations)
            {
                if (!IPAddress.TryParse(configItem.IP, out ip))
                {
                    MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.InvalidIP"), Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }

            Saver.SaveMultiVisualization(_configuration);
            MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.SaveSucceed"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveSucceed"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        internal void LoadConfig()
        {
            object config = Loader.OpenMultiVisualization();
            // Any other result, null included, leaves the current Configuration as it was. A match
            // goes through the setter, so bindings are notified.
            if (config is MultiVisualizationConfig)
            {
                Configuration = (MultiVisualizationConfig)config;
            }
        }
    }
}
