using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Images the projects and designer folders keep as Base64 text.
    /// </summary>
    public static class LocalAppFolderUtility
    {
        /// <summary>
        /// The image whose file content base64 holds (png, jpg, bmp, gif).
        /// </summary>
        public static ImageSource GetImageSource(string base64)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(Convert.FromBase64String(base64));
            image.EndInit();
            if (image.CanFreeze)
                image.Freeze();
            return image;
        }
    }
}
