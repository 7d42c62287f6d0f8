/*
 * Code-behind for a PortControl subclass; construction loads the elements declared in the paired
 * XAML file, and no further behaviour is defined here.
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
    public partial class Invoice : PortControl
    {
        public Invoice()
        {
            // Builds the content from the XAML markup; any later constructor logic touching named
            // elements must follow this call.
            this.InitializeComponent();
        }
    }

}
