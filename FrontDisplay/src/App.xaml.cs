using System.Globalization;
using System.Windows;
using Def.Log;

namespace FrontDisplay
{
    /// <summary>
    /// Front Display's start: logging, the configured language, the main window.
    /// </summary>
    public partial class App
    {
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            Logger.Listeners.Add(new ConsoleLogListener());
            // Debug is still capped by Logger.Level, which stays Error when the Def/Log section is
            // missing.
            Logger.Listeners.Add(new FileLogListener(LogLevel.Debug, "Logs", FileLogListener.FileNaming.ClassName));

            Def.Localization.CurrentCulture = new CultureInfo(Global.Config.Language);

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
