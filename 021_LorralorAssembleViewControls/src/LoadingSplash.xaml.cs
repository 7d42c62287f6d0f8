/*
 * WPF user control whose constructor only loads the content declared in its XAML.
 */
namespace Lorralor.Assemble.View.Controls {
    
    
    /// <summary>
    /// LoadingSplash
    /// </summary>
    public partial class LoadingSplash : System.Windows.Controls.UserControl {
        
        public LoadingSplash() {
            // Without this call, none of the XAML-declared elements are created.
            InitializeComponent();
        }
    }
}
