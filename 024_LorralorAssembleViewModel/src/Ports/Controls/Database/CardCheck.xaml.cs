/*
 * WPF code-behind for a PortControl subclass that adds no logic of its own; its constructor only
 * builds the layout declared in the paired XAML markup.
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
    public partial class CardCheck : PortControl
    {
        public CardCheck()
        {
            // Loads the element tree from the XAML markup; without this call the control shows
            // nothing and its named elements stay null.
            this.InitializeComponent();
        }
    }
}
