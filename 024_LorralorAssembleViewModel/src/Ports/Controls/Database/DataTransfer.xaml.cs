/*
 * WPF PortControl subclass whose code-behind holds only a constructor, which instantiates the user
 * interface defined in the accompanying XAML document.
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
    public partial class DataTransfer : PortControl
    {
        public DataTransfer()
        {
            // Creates the elements and bindings written in the markup; code added to this
            // constructor that uses them belongs after this call.
            this.InitializeComponent();
        }
    }
}
