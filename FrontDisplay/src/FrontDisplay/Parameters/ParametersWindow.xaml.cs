/*
 * A settings window that edits Global.Config. The constructor fills the theme, background, monitor
 * and language lists, preselecting the entries that match the current settings, and builds the
 * plugin parameter tabs. Window-level handlers catch any edit inside the window, including in
 * plugin tabs, and enable Apply. ApplyParameters writes every value back, saves the plugin
 * configs, then saves Global.Config. OK applies and closes, and Cancel closes without applying.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Def;
using Localization = Def.Localization;
using FrontDisplay.Controls;

namespace FrontDisplay
{
    public partial class ParametersWindow : Window
    {
        public ParametersWindow()
        {
            InitializeComponent();

            // Takes the main window's icon and topmost state, so this window is not hidden behind
            // a topmost main window.
            Icon = Application.Current.MainWindow.Icon;
            Topmost = Application.Current.MainWindow.Topmost;

            // Registering on the window catches these bubbling events from every descendant
            // control, so any selection, text or check change marks the window as edited.
            this.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(EditsChanged));
            this.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(EditsChanged));
            this.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(EditsChanged));
            this.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(EditsChanged));

            ComboBoxItem item;

            foreach (var theme in ThemeManager.ColorThemes)
            {
                item = new ComboBoxItem { Content = theme };
                // The item's content is the ColorTheme object itself, not its name.
                // ThemeComboBoxSelectionChanged casts it back, and Apply stores its ToString text.
                if (theme.Name == Global.Config.Theme)
                {
                    item.IsSelected = true;
                }
                ThemeComboBox.Items.Add(item);
            }

            foreach (var background in ThemeManager.Backgrounds)
            {
                item = new ComboBoxItem { Content = background.Name };
                if (background.Name == Global.Config.Background)
                {
                    item.IsSelected = true;
                }
                BackgroundComboBox.Items.Add(item);
            }

            // The stored index is zero-based, while the label is one-based with the resolution,
            // e.g. "2: 1920x1080" for index 1. If DefaultMonitor is out of range, no item is
            // selected.
            int monitorIndex = 0;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                item = new ComboBoxItem
                {
                    Content = String.Format("{0}: {1}x{2}", monitorIndex + 1, screen.Bounds.Width, screen.Bounds.Height)
                };
                if (monitorIndex == Global.Config.DefaultMonitor)
                {
                    item.IsSelected = true;
                }
                MonitorComboBox.Items.Add(item);
                monitorIndex++;
            }
            
            foreach (var culture in Localization.AvailableLanguages)
            {
                item = new ComboBoxItem()
                {
                    Content = culture
                };

                // Matched by two-letter code such as "en". The CultureInfo is kept as content, and
                // ApplyParameters reads the code from it.
                if (culture.TwoLetterISOLanguageName == Global.Config.Language)
                {
                    item.IsSelected = true;
                }
                LanguageComboBox.Items.Add(item);
            }

            InterceptMouseCheckBox.IsChecked = Global.Config.InterceptMouse;
            IsAutoChangeThemeCheckBox.IsChecked = Global.Config.IsAutoChangeTheme;
            ChangeThemeIntervalTextBox.Text = Global.Config.ChangeThemeInterval.ToString();

            // Setting the initial values above raises the edit handlers, which enable Apply.
            // Loaded turns it off again, so Apply starts disabled.
            Loaded += ParametersWindowLoaded;

            _pluginsParameterControls = new PluginParametersCollection(MainWindow.Plugins, TabControl);
        }

        private void ParametersWindowLoaded(object sender, RoutedEventArgs e)
        {
            ApplyButton.IsEnabled = false;
        }

        private PluginParametersCollection _pluginsParameterControls;

        /// <summary>
        /// Runs on every edit in the window and normalises the interval text. A non-number becomes
        /// "1", anything below 1 is raised to 1, and "007" becomes "7". Rewriting the text raises
        /// TextChanged once more, but by then the text is already in normal form, so it stops. This
        /// keeps Convert.ToInt32 in ApplyParameters on parsable input.
        /// </summary>
        private void EditsChanged(object sender, RoutedEventArgs e)
        {
            int value;
            if (int.TryParse(ChangeThemeIntervalTextBox.Text, out value))
            {
                if (value < 1)
                {
                    value = 1;
                }
                ChangeThemeIntervalTextBox.Text = value.ToString();
            }
            else
            {
                ChangeThemeIntervalTextBox.Text = "1";
            }

            ApplyButton.IsEnabled = true;
        }

        private void ApplyParameters()
        {
            if (BackgroundComboBox.SelectedItem != null)
            {
                Global.Config.Background = ((ComboBoxItem)BackgroundComboBox.SelectedItem).Content.ToString();
            }
            // Repositions the main window only when the chosen monitor actually differs.
            if (Global.Config.DefaultMonitor != MonitorComboBox.SelectedIndex)
            {
                Global.Config.DefaultMonitor = MonitorComboBox.SelectedIndex;
                ((MainWindow)Application.Current.MainWindow).UpdateWindowPosition();
            }
            // An indeterminate checkbox (null) is saved as false.
            Global.Config.InterceptMouse = InterceptMouseCheckBox.IsChecked.HasValue ? (bool)InterceptMouseCheckBox.IsChecked : false;
            Global.Config.ChangeThemeInterval = Convert.ToInt32(ChangeThemeIntervalTextBox.Text);
            Global.Config.IsAutoChangeTheme = IsAutoChangeThemeCheckBox.IsChecked.HasValue ? (bool)IsAutoChangeThemeCheckBox.IsChecked : false;
            if (LanguageComboBox.SelectedItem != null)
            {
                Global.Config.Language = ((CultureInfo)((ComboBoxItem)LanguageComboBox.SelectedItem).Content).TwoLetterISOLanguageName;
            }
            // With the theme editor expanded, its fields define the theme. An existing theme with
            // the trimmed name is overwritten, or a new one is created. It is then saved to file
            // and made current, and the combo box choice is ignored.
            if (themeExpander.IsExpanded)
            {
                string name = themeNameTextbox.Text.Trim();
                var theme = ThemeManager.GetThemeByName(name) ?? new ColorTheme();
                theme.Name = name;
                theme.TextForeground = textColor.SelectedColor;
                theme.TextShadow = shadowColor.SelectedColor;
                theme.BackgroundTop = backTopColor.SelectedColor;
                theme.Background = backColor.SelectedColor;
                theme.BackgroundBottom = backBottomColor.SelectedColor;
                theme.SaveToFile();
                Global.Config.Theme = theme.Name;
            }
            else
            {
                if (ThemeComboBox.SelectedItem != null)
                {
                    Global.Config.Theme = ((ComboBoxItem)ThemeComboBox.SelectedItem).Content.ToString();
                }
            }
            // Plugin settings are saved before the global save, so both are written on each apply.
            _pluginsParameterControls.SaveConfig();
            Global.Config.Save();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            ApplyParameters();
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            ApplyParameters();
            // Apply stays disabled until the next edit is caught.
            ApplyButton.IsEnabled = false;
        }

        /// <summary>
        /// Copies the chosen theme's name and five colours into the editor fields, so editing
        /// starts from that theme.
        /// </summary>
        private void ThemeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ThemeComboBox.SelectedItem == null) return;
            var theme = (ColorTheme)((ComboBoxItem)ThemeComboBox.SelectedItem).Content;
            themeNameTextbox.Text = theme.Name;
            textColor.SelectedColor = theme.TextForeground;
            shadowColor.SelectedColor = theme.TextShadow;
            backTopColor.SelectedColor = theme.BackgroundTop;
            backColor.SelectedColor = theme.Background;
            backBottomColor.SelectedColor = theme.BackgroundBottom;
        }
    }
}
