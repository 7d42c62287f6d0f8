/*
 * Creates small fixed-size property windows as DevComponents AdvWindow instances in the Office
 * 2016 white ribbon style. They stay on top, open centered on the screen and use the main window's
 * icon.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;

namespace Lorralor.Assemble.ViewModel.Common.Designer
{
    public class PropertyWindowFactory
    {
        public static Window CreateWindow()
        {
            // The default window has no title and measures 200 by 200.
            return CreateWindow(string.Empty, 200, 200);
        }

        public static Window CreateWindow(string title, double width, double height)
        {
            // Application.Current.MainWindow must already exist, because its Icon is read here.
            Window win = new AdvWindow
            {
                VisualStyle = eRibbonVisualStyle.Office2016White,
                Width = width,
                Height = height,
                Title = title,
                Topmost = true,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Icon = Application.Current.MainWindow.Icon
            };

            return win;
        }
    }
}
