/*
 * WPF PortControl subclass whose constructor only loads its XAML-defined appearance; the class
 * itself carries no fields, properties or event handlers.
 */
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Classes;
using Lorralor.Assemble.Forms;
using Lorralor.Assemble.Forms.Formtools;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.ViewModel.Forms;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Models.Resource;

namespace Lorralor.Assemble.ViewModel.Ports.Controls.Database
{
    public partial class EnergyData : PortControl
    {
        public EnergyData()
        {
            // Instantiates the markup's element tree; removing the call yields a blank control,
            // because nothing else here creates content.
            this.InitializeComponent();
        }
    }

}
