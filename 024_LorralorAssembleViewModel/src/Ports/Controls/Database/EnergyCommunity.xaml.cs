/*
 * Code-behind for a PortControl-derived WPF control, adding nothing but the constructor that loads
 * the layout written in its XAML companion.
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
    public partial class EnergyCommunity : PortControl
    {
        public EnergyCommunity()
        {
            // Parses and attaches the XAML-declared content; named elements from the markup are
            // null until this call has returned.
            this.InitializeComponent();
        }
    }
}
