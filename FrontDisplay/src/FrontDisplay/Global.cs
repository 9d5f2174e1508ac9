/*
 * Holds process-wide values: the application name, a per-user local application-data folder path
 * ending in '/', the main window's canvas, and one shared Configuration created when the class
 * initializes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace FrontDisplay
{
    static class Global
    {
        internal static string ApplicationName = "FrontDisplay";
        internal static string ApplicationDataFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
            Path.AltDirectorySeparatorChar + ApplicationName + Path.AltDirectorySeparatorChar;

        public static Canvas MainPanel
        {
            // The cast assumes the application's main window is a MainWindow.
            get { return ((MainWindow)Application.Current.MainWindow).MainPanel; }
        }

        public static Configuration Config
        {
            get { return _config; }
        }

        private static Configuration _config = new Configuration();
    }
}
