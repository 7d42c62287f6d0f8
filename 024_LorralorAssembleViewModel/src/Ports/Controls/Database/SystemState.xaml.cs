/*
 * PortControl-derived WPF control whose code-behind only loads its XAML layout in the constructor,
 * leaving all other behaviour to the base class and markup.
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
    /// <summary>
    /// Interaction logic for SystemState.xaml
    /// </summary>
    public partial class SystemState : PortControl
    {
        public SystemState()
        {
            // Creates the visual tree and assigns named element fields from the markup; before
            // this runs those fields are null, and without it the control stays empty.
            this.InitializeComponent();
        }
    }
}
