/*
 * WPF user control with no code-behind logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Controls
{
    public partial class ProcessEllipse : UserControl
    {
        public ProcessEllipse()
        {
            // Builds the XAML-defined content; must run before it is used.
            InitializeComponent();
        }
    }
}
