/*
 * Plugin for the power menu. It provides an image button for the menu and a PowerPage created on
 * first use and then reused. Start registers a Win+Shift+P hotkey that shows that page and
 * activates the main window, and Stop removes the hotkey. The plugin supplies no top, bottom or
 * parameters control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrontDisplay.Properties;
using Def;
using Localization = Def.Localization;

namespace FrontDisplay.Power
{
    public class PowerPlugin : PluginBase
    {
        private PowerPage _powerPage;
        private readonly Label _menuButton;
        private Hotkey _hotkey;

        public PowerPlugin()
        {
            _menuButton = new Label()
            {
                Content = new Image() { Source = Utility.LoadBitmap(Resources.Power) },
                Padding = new Thickness(30, 0, 30, 0)
            };
        }

        public override string Title
        {
            get { return Localization.GetString("Power.Power"); }
        }

        public override void Start()
        {
            _hotkey = new Hotkey(new HotkeyInfo() { Win = true, Shift = true, Key = Key.P })
            {
                Action = () =>
                {
                    Navigation.Navigate(PageControl);
                    Application.Current.MainWindow.Activate();
                }
            };
            // Registration is tied to the main window, so Start needs
            // Application.Current.MainWindow to exist.
            _hotkey.Register(Application.Current.MainWindow);

        }

        public override void Stop()
        {
            // The null check makes Stop harmless when Start never ran.
            if(_hotkey != null)
            _hotkey.Unregister();
        }

        public override UIElement MenuButton { get { return _menuButton; } }

        public override Control PageControl
        {
            get
            {
                if (_powerPage == null)
                {
                    _powerPage = new PowerPage();
                }
                return _powerPage;
            }
        }

        public override UIElement TopControl { get { return null; } }

        public override UIElement BottomControl { get { return null; } }

        /// <summary>
        /// Returning null keeps this plugin out of the settings tabs built by
        /// PluginParametersCollection.
        /// </summary>
        public override UIElement ParametersControl { get { return null; } }
    }
}
