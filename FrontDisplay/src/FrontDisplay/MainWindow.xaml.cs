/*
 * Runs the main display window. The constructor applies the window mode and cursor settings from
 * Global.Config. On Loaded, it discovers and creates every plugin, upgrades saved settings, scales
 * the display, starts the plugins, then sets up the menu page, tray icon, hotkey, mouse hook,
 * message hook and theme timer. Plugin Activated and Deactivated events move each plugin's top and
 * bottom controls onto InfoPage. On close, the hooks are removed, the plugins stopped and the
 * settings saved. The plugin list is static, so Plugins, GetPlugin and ThemeChanged need
 * InitializePlugins to have run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Def.Log;
using FrontDisplay.Properties;
using Microsoft.Win32;
using Application = System.Windows.Application;

namespace FrontDisplay
{
    public partial class MainWindow
    {
        /// <summary>
        /// Timer to autochange the theme.
        /// </summary>
        public DispatcherTimer ChangeThemeTimer
        {
            get
            {
                return _changeThemeTimer;
            }
        }

        private NotifyIcon _notifyIcon;

        private ParametersWindow _parametersWindow;

        //  plugins
        private static List<IPlugin> _plugins;

        public static IEnumerable<IPlugin> Plugins
        {
            get
            {
                // _plugins is null until InitializePlugins runs during MainWindowLoaded, so this
                // may only be read after the window has loaded.
                return _plugins.AsReadOnly();
            }
        }

        public static T GetPlugin<T>() where T:class, IPlugin
        {
            foreach(IPlugin p in Plugins)
            {
                // Matches the exact runtime type, so a plugin whose type only derives from T is
                // not returned; the first match in list order wins, and null means no match.
                if (p.GetType() == typeof(T))
                {
                    return (T)p;
                }
            }
            return null;
        }

        //  helper properties
        private DispatcherTimer _changeThemeTimer;

        private readonly HotkeyCollection _hotkeys;

        private Hotkey _changeThemeHotkey;

        public MainWindow()
        {
            _hotkeys = new HotkeyCollection();

            Logger.Debug("MainWindow constructor begin");

            InitializeComponent();
            Loaded += MainWindowLoaded;
            Closed += MainWindowClosed;
            Deactivated += MainWindowDeactivated;

            // In full-screen mode, position and size are set later by UpdateWindowPosition, which
            // is why no startup location or size is given here.
            WindowStartupLocation = WindowStartupLocation.Manual;

            AllowsTransparency = false;
            Topmost = Global.Config.IsTopmost;
            if (Global.Config.IsFullScreen)
            {
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
            }
            else
            {
                WindowStyle = WindowStyle.ToolWindow;
                Width = 400;
                Height = 250;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            Cursor = Global.Config.IsShowMouseCursor ? System.Windows.Input.Cursors.Arrow : System.Windows.Input.Cursors.None;

            ShowInTaskbar = true;

            // Any resize reruns the scaling, so MainPanel always fills the window.
            SizeChanged += delegate { UpdateWindowPosition(); };

            Logger.Debug("MainWindow constructor end");
        }

        private void MainWindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.Debug("MainWindow loaded");

            //  WS_EX_TOOLWINDOW
            Utility.AddExWindowStyle(this, 0x80);

            SystemEvents.DisplaySettingsChanged += SystemEventsDisplaySettingsChanged;

            // Plugins must exist before UpgradeConfig, StartPlugins and the menu page, because all
            // three walk _plugins.
            InitializePlugins();

            UpgradeConfig();

            UpdateWindowPosition();

            StartPlugins();

            ContextMenu.Items.Insert(0, new Separator());

            //  menu page
            MenuPage.Instance.Initialize(_plugins, ContextMenu);

            _notifyIcon = new NotifyIcon
            {
                Icon = Properties.Resources.Application,
                Text = "Front display",
                Visible = true
            };
            _notifyIcon.MouseClick += NotifyIconMouseClick;
            _notifyIcon.DoubleClick += NotifyIconDoubleClick;

            // InfoPage is put on the panel and then painted with the current theme's background
            // and foreground.
            Global.MainPanel.Children.Add(InfoPage.Instance);
            ThemeManager.UpdateControlBackground(InfoPage.Instance);
            ThemeManager.UpdateControlForeground(InfoPage.Instance);

            RegisterHotkeys();

            if (Global.Config.InterceptMouse)
            {
                InterceptMouse.SetMouseHook();
            }

            //  get the hwnd of the window 
            var interopHelper = new WindowInteropHelper(this);
            // The handle already exists by the time Loaded fires, so the message hook can be
            // attached here.
            var hwnd = interopHelper.Handle;

            //  get the hwnd source 
            var hwndSource = HwndSource.FromHwnd(hwnd);

            if (hwndSource != null) hwndSource.AddHook(WindowProc);

            //  initialize theme timer
            _changeThemeTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(Global.Config.ChangeThemeInterval)};
            _changeThemeTimer.Tick += delegate { ThemeManager.SelectNext(); };
            if (Global.Config.IsAutoChangeTheme)
            {
                _changeThemeTimer.Start();
            }
        }

        private static void UpgradeConfig()
        {
            // Runs only when the CallUpgrade flag is set; clearing and saving it straight away
            // means the upgrade happens once, then theme, language and every plugin that has a
            // Config are brought up to date.
            if (Global.Config.CallUpgrade)
            {
                Global.Config.Upgrade();
                Global.Config.CallUpgrade = false;
                Global.Config.Save();

                ThemeManager.UpdateBackground();
                ThemeManager.UpdateColors();
                ThemeManager.UpdateThemeColors();

                Def.Localization.CurrentCulture = new System.Globalization.CultureInfo(Global.Config.Language);

                foreach (IPlugin p in _plugins)
                {
                    if (p.Config != null)
                    {
                        p.Config.Upgrade();
                        p.Config.Save();
                    }
                }
            }
        }

        private void RegisterHotkeys()
        {
            // Guards against registering the theme hotkey twice.
            if (_changeThemeHotkey != null) return;

            _changeThemeHotkey = new Hotkey(Global.Config.ChangeThemeHotkey, ThemeManager.SelectNext);
            _changeThemeHotkey.Register(Application.Current.MainWindow);
        }

        private static void StartPlugins()
        {
            foreach (IPlugin p in _plugins)
            {
                try
                {
                    // A plugin whose Start throws is logged and skipped; since its events are
                    // attached only after Start succeeds, it never shows controls on InfoPage.
                    p.Start();
                    Logger.Debug("Plugin '" + p.GetType() + "' started");
                    p.Activated += PluginActivated;
                    p.Deactivated += PluginDeactivated;
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
        }

        private static void InitializePlugins()
        {
            // Runs once; InfoPage.Instance goes first in the list, followed by one instance of
            // each concrete IPlugin class in this assembly, each built with its parameterless
            // constructor.
            if (_plugins != null) return;

            _plugins = new List<IPlugin> { InfoPage.Instance };
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            IEnumerable<Type> types = from t in currentAssembly.GetTypes()
                                      where t.IsClass &&
                                      !t.IsAbstract &&
                                      typeof(IPlugin).IsAssignableFrom(t)
                                      select t;

            foreach (Type type in types)
            {
                //  skip InfoPage
                if (type == typeof(InfoPage)) continue;

                _plugins.Add((IPlugin)Activator.CreateInstance(type));
                Logger.Debug(String.Format("{0} created", type));
            }

            Logger.Debug("Plugins created");
        }

        /// <summary>
        /// Set main window position and size according to screen resolution.
        /// </summary>
        public void UpdateWindowPosition()
        {
            double width;
            double height;
            if (Global.Config.IsFullScreen)
            {
                // DefaultMonitor indexes Screen.AllScreens; the window covers that monitor's
                // bounds in full.
                Rectangle bounds = Screen.AllScreens[Global.Config.DefaultMonitor].Bounds;
                Left = bounds.Left;
                Top = bounds.Top;
                Width = bounds.Width;
                Height = bounds.Height;

                // The panel is laid out for 800 x 500 units; a 1600 x 1000 screen gives a scale of
                // 2 on both axes.
                MainPanel.RenderTransform = new ScaleTransform(Width / 800.0, Height / 500.0);

            }
            else
            {
                width = Width;
                height = Height;

                // The window's first visual child gives the client area size, which leaves out the
                // frame counted in Width and Height.
                var p = VisualTreeHelper.GetChild(this, 0) as System.Windows.FrameworkElement;
                if (p != null)
                {
                    width = p.ActualWidth;
                    height = p.ActualHeight;
                }

                MainPanel.RenderTransform = new ScaleTransform(width / 800.0, height / 500.0);
            }
        }

        private void NotifyIconDoubleClick(object sender, EventArgs e)
        {
            ParametersMenuItemClick(sender, null);
        }

        private void NotifyIconMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the right button opens the context menu; Activate gives the window focus, so
            // MainWindowDeactivated can close the menu later.
            if ((e.Button & MouseButtons.Right) == MouseButtons.Right)
            {
                ContextMenu.IsOpen = true;
                Activate();
            }
        }

        private void MainWindowDeactivated(object sender, EventArgs e)
        {
            ContextMenu.IsOpen = false;
        }

        internal static void ThemeChanged()
        {
            foreach (IPlugin p in _plugins)
            {
                // Every plugin is told about a theme change, in list order.
                p.ThemeChanged();
            }
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            const int WM_USER_MOUSE = 0x0464;

            if (msg == WM_USER_MOUSE)
            {
                // The shift left then arithmetic shift right sign-extends the low 16 bits, and
                // shifting right by 16 gives the signed high word: lparam 0x00C80064 gives x = 100
                // and y = 200, and a low word of 0xFFF6 gives x = -10.
                int x = (int)lparam;
                x <<= 16;
                x >>= 16;
                double mouseX = x;

                int y = (int)lparam;
                y >>= 16;
                double mouseY = y;


                // The coordinates are hit-tested only so the control under them can be logged.
                IInputElement o = InputHitTest(new System.Windows.Point(mouseX, mouseY));
                if (o != null)
                {
                    Logger.Info(String.Format("Control {0}", o));
                }

                Logger.Info(String.Format("Message {0} wparam {1} lparam {2}x{3}", msg, wparam, mouseX, mouseY));
            }

            // handled is left false and zero is returned, so the message still goes on to normal
            // processing.
            return IntPtr.Zero;
        }

        private void MainWindowClosed(object sender, EventArgs e)
        {
            if (Global.Config.InterceptMouse)
            {
                InterceptMouse.RemoveMouseHook();
            }

            // Stop is called on every plugin in the list, including any whose Start failed.
            foreach (IPlugin p in _plugins)
            {
                p.Stop();
                Logger.Debug("Plugin '" + p.GetType() + "' stopped");
            }

            // SystemEvents is static, so this handler would keep the window referenced if it were
            // not removed.
            SystemEvents.DisplaySettingsChanged -= SystemEventsDisplaySettingsChanged;

            // Hiding the icon takes it out of the notification area as the application closes.
            _notifyIcon.Visible = false;

            //  unregister hotkeys

            if (_changeThemeHotkey != null) _changeThemeHotkey.Unregister();

            Global.Config.Save();
        }

        private static void PluginActivated(IPlugin plugin)
        {
            // The activated plugin's controls are put into InfoPage's top and bottom slots.
            InfoPage.Instance.ShowTopInfo(plugin.TopControl);
            InfoPage.Instance.ShowBottomInfo(plugin.BottomControl);
        }

        private static void PluginDeactivated(IPlugin plugin)
        {
            DeactivatePlugin(plugin, p => p.TopControl);
            DeactivatePlugin(plugin, p => p.BottomControl);
        }

        /// <summary>
        /// getControl selects the top or bottom slot. The leaving plugin's control is collapsed,
        /// then the first other active plugin in list order that has a control for that slot is
        /// made visible; if there is none, the slot stays empty.
        /// </summary>
        private static void DeactivatePlugin(IPlugin plugin, Func<IPlugin, System.Windows.UIElement> getControl)
        {
            if (getControl(plugin) != null)
            {
                getControl(plugin).Visibility = Visibility.Collapsed;
            }
            foreach (IPlugin p in _plugins)
            {
                if (p == plugin) continue;
                if (!p.IsActive) continue;

                if (getControl(p) != null)
                {
                    getControl(p).Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        private void ExitMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ParametersMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new window is created only when none exists yet or the previous one is no longer
            // loaded, as after it has been closed; otherwise the open one is brought to the front.
            if (_parametersWindow == null || !_parametersWindow.IsLoaded)
            {
               _parametersWindow = new ParametersWindow();
            }
            _parametersWindow.Show();
            _parametersWindow.Activate();
        }

        private void SystemEventsDisplaySettingsChanged(object sender, EventArgs e)
        {
            // After display settings change, the window is rescaled to the new monitor bounds; the
            // minimize and restore pair leaves it in the Normal state.
            UpdateWindowPosition();
            var mainWindow = Application.Current.MainWindow;
            mainWindow.WindowState = WindowState.Minimized;
            mainWindow.WindowState = WindowState.Normal;
        }
    }
}
