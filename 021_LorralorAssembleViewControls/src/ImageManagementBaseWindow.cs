/*
 * ImageManagement is a static meeting point. CreateWindow raises CreateNewWindow with a null
 * argument, and callers read Window right after it, so a handler has to assign Window during that
 * event. The window then reports the outcome through Continue and SelectedImage.
 */
using DevComponents.WpfRibbon;

namespace Lorralor.Assemble.View.Controls
{
    public static class ImageManagement
    {
        public static event Model.Common.RssEventHandler CreateNewWindow;

        private static void OnCreateNewWindow()
        {
            if (CreateNewWindow != null)
            {
                CreateNewWindow(null);
            }
        }

        private static ImageManagementBaseWindow _window;
        public static ImageManagementBaseWindow Window { get => _window; set => _window = value; }

        public static void CreateWindow()
        {
            OnCreateNewWindow();
        }
    }



    public abstract class ImageManagementBaseWindow:AdvWindow
    {
        private bool continued;

        public bool Continue { get => continued; set => continued = value; }

        private string selectedImage;

        public string SelectedImage { get => selectedImage; set => selectedImage = value; }

    }
}
