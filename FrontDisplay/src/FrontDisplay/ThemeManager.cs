using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FrontDisplay.Backgrounds;
using FrontDisplay.Controls;

namespace FrontDisplay
{
    /// <summary>
    /// Color themes (Themes/*.xml beside the program) and backgrounds of the display.
    /// The brushes are shared by all controls, so a theme change repaints them all.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Absolute folder path ending in '/'.
        /// </summary>
        public static readonly string ThemesDir = Utility.MapPath("Themes");

        /// <summary>
        /// These brush instances are never replaced, only recolored, so every control holding one
        /// repaints on a theme change.
        /// </summary>
        public static readonly SolidColorBrush TextBrush = new SolidColorBrush();
        public static readonly SolidColorBrush ShadowBrush = new SolidColorBrush();
        public static readonly SolidColorBrush Background = new SolidColorBrush();
        public static readonly SolidColorBrush BackgroundTop = new SolidColorBrush();
        public static readonly SolidColorBrush BackgroundBottom = new SolidColorBrush();

        private static ColorTheme _current;
        private static IBackground[] _backgrounds;
        private static IBackground _background;

        static ThemeManager()
        {
            // Runs on first use of ThemeManager, so the brushes hold the configured colors before
            // any control reads them.
            _current = ColorTheme.ReadFromFile(Global.Config.Theme);
            SetBrushColors();
        }

        public static ColorTheme Current
        {
            get { return _current; }
        }

        public static IEnumerable<ColorTheme> ColorThemes
        {
            get
            {
                // A missing folder gives no themes instead of an exception.
                if (!Directory.Exists(ThemesDir)) return new ColorTheme[0];
                // Reads every theme file on each access. ReadFromFile takes the name without
                // folder or extension.
                return Directory.GetFiles(ThemesDir, "*.xml")
                    .Select(file => ColorTheme.ReadFromFile(Path.GetFileNameWithoutExtension(file)))
                    .OrderBy(theme => theme.Name)
                    .ToList();
            }
        }

        public static IEnumerable<IBackground> Backgrounds
        {
            get
            {
                // Created once, so Start and Stop always act on the same background instances.
                return _backgrounds ?? (_backgrounds = new IBackground[] { new Gradient(), new Fire(), new Wind() });
            }
        }

        public static ColorTheme GetThemeByName(string name)
        {
            // Returns null when no theme has that name.
            return ColorThemes.FirstOrDefault(theme => theme.Name == name);
        }

        /// <summary>
        /// Takes the configured theme.
        /// </summary>
        public static void UpdateColors()
        {
            _current = ColorTheme.ReadFromFile(Global.Config.Theme);
            UpdateThemeColors();
        }

        /// <summary>
        /// Paints the brushes, the background and the plug-ins with the current theme.
        /// </summary>
        public static void UpdateThemeColors()
        {
            // Brushes first, so backgrounds and plug-ins see the new colors when they repaint.
            SetBrushColors();
            foreach (var background in Backgrounds)
            {
                background.UpdateColors();
            }
            MainWindow.ThemeChanged();
        }

        private static void SetBrushColors()
        {
            TextBrush.Color = Current.TextForeground;
            ShadowBrush.Color = Current.TextShadow;
            Background.Color = Current.Background;
            BackgroundTop.Color = Current.BackgroundTop;
            BackgroundBottom.Color = Current.BackgroundBottom;
        }

        /// <summary>
        /// Takes the configured background and puts it behind the pages.
        /// </summary>
        public static void UpdateBackground()
        {
            // Stops the old animated background so only one animation runs after the switch.
            var animated = _background as IAnimatedBackground;
            if (animated != null) animated.Stop();

            // An unknown configured name falls back to the first background, Gradient.
            _background = Backgrounds.FirstOrDefault(b => b.Name == Global.Config.Background) ?? Backgrounds.First();
            animated = _background as IAnimatedBackground;
            if (animated != null) animated.Start();

            Global.MainPanel.Background = _background.Brush;
        }

        /// <summary>
        /// Fits a page to the display, over the background.
        /// </summary>
        public static void UpdateControlBackground(Control control)
        {
            // Makes sure a background is behind the main panel before the first page is fitted.
            if (_background == null) UpdateBackground();
            control.Width = Global.MainPanel.Width;
            control.Height = Global.MainPanel.Height;
            control.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Gives the theme's text colors to the control and everything in it.
        /// </summary>
        public static void UpdateControlForeground(DependencyObject element)
        {
            var control = element as Control;
            if (control != null) control.Foreground = TextBrush;

            var textBlock = element as TextBlock;
            if (textBlock != null) textBlock.Foreground = TextBrush;

            var outline = element as OutlineTextBlock;
            if (outline != null)
            {
                outline.Foreground = TextBrush;
                outline.Stroke = ShadowBrush;
            }

            // Walks only the logical tree. Elements that exist only in templates keep their own
            // colors.
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                UpdateControlForeground(child);
            }
        }

        /// <summary>
        /// Goes on to the next theme.
        /// </summary>
        public static void SelectNext()
        {
            var themes = ColorThemes.ToList();
            if (themes.Count == 0) return;
            // An index of -1, when the current theme's file is gone, makes the next index 0, the
            // first theme. At the last of 3 themes, (2 + 1) % 3 wraps to 0.
            var index = themes.FindIndex(theme => theme.Name == Current.Name);
            // Only changes the setting. UpdateColors reads it and applies it.
            Global.Config.Theme = themes[(index + 1) % themes.Count].Name;
        }
    }
}
