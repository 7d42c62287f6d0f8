/*
 * WPF PortControl subclass with no members beyond a constructor, which builds the user interface
 * described in the matching XAML markup file.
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
    /// Interaction logic for Vehicle.xaml
    /// </summary>
    public partial class Vehicle : PortControl
    {
        public Vehicle()
        {
            // Loads the XAML-declared elements into this control; code that reads named elements
            // must run after this call, otherwise it finds them still unset.
            this.InitializeComponent();
        }
    }

}
