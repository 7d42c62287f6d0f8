/*
 * Code-behind pairing a PortControl subclass with its XAML layout; construction just loads that
 * markup, and any behaviour beyond the base class must come from elsewhere.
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
    public partial class ChargingStation : PortControl
    {
        public ChargingStation()
        {
            // Builds the visual tree declared in the XAML file; skipping it leaves an empty
            // control with unset named fields.
            this.InitializeComponent();
        }
    }
}
