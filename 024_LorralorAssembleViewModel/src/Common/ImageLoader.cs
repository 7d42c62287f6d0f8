/*
 * Caches frozen WPF bitmap images under a path built from a project value and an image name,
 * loading each one on first request from a URI relative to the application's startup URI.
 * LoadImage and UnLoadImage build the same key, so removing an entry makes the next load read the
 * image again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Common
{
    public static class ImageLoader
    {
        /// <summary>
        /// A plain dictionary with no locking, shared by every caller of both methods.
        /// </summary>
        private static Dictionary<string, ImageSource> _imageList = new Dictionary<string, ImageSource>();

        public static ImageSource LoadImage(Project sourceProject, string imageName)
        {
            if (string.IsNullOrEmpty(imageName)) return null;

            string projectName = string.Empty;

            // Only casts 0 through 7 map to a folder, e.g. any of them with "a.png" gives
            // "images/F2/a.png"; other values return null.
            if ((int)sourceProject >= 0 && (int)sourceProject <= 7)
            {
                projectName = "F2";
            }

            if (string.IsNullOrEmpty(projectName))
                return null;

            imageName = $"images/{projectName}/{imageName}";

            if (_imageList.ContainsKey(imageName))
            {
                return _imageList[imageName];
            }

            BitmapFrame source = null;

            try
            {
                source = BitmapFrame.Create(new Uri(Application.Current.StartupUri, imageName));
                // A frozen image is read-only and can be used from any thread.
                if (source.CanFreeze) source.Freeze();

                _imageList.Add(imageName, source);
            }
            catch (Exception ex)
            {
                // Failed loads are not cached and return null, so a later call tries again.
                Log.Error("Exception while loading image!", ex);
            }

            return source;
        }

        public static void UnLoadImage(Project sourceProject, string imageName)
        {
            if (string.IsNullOrEmpty(imageName)) return;

            string projectName = string.Empty;

            if ((int)sourceProject >= 0 && (int)sourceProject <= 7)
            {
                projectName = "F2";
            }

            if (string.IsNullOrEmpty(projectName)) return;

            imageName = $"images/{projectName}/{imageName}";

            if (_imageList.ContainsKey(imageName))
            {
                _imageList.Remove(imageName);
            }
        }
    }
}
