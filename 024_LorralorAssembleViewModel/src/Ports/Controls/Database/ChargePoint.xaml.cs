/*
 * WPF code-behind for a PortControl subclass whose only behaviour is building, at construction,
 * the visual content described in its matching XAML file.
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
    public partial class ChargePoint : PortControl
    {
        public ChargePoint()
        {
            // InitializeComponent must run before any code touches named elements from the markup,
            // since it is what creates and assigns them.
            this.InitializeComponent();
        }
    }
}
