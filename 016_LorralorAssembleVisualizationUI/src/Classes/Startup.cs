/*
 * Holds process-wide startup state in static members: a splash screen built from SplashScreen.gif
 * and the file name to open.
 */
using System;
using System.Windows;

namespace Lorralor.Assemble.Visualization.UI.Classes
{
    public class Startup
    {
        public Startup() { }
        public static SplashScreen SplashStart = new SplashScreen("SplashScreen.gif");

        #region Properties

        private static String fileName;
        public static string StartFileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        #endregion

    }
}
