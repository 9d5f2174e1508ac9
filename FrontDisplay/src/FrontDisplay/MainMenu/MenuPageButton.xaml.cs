/*
 * Menu tile for one plug-in that shows its title and optional custom content and navigates to the
 * plug-in's page when pressed. It also adds a matching entry to a shared context menu that
 * navigates to the same page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FrontDisplay
{
    /// <summary>
    /// Interaction logic for MenuPageButton.xaml
    /// </summary>
    public partial class MenuPageButton : UserControl
    {
        private IPlugin _plugin;
        private MenuItem _menuItem;

        public MenuPageButton()
        {
            InitializeComponent();
        }

        public MenuPageButton(IPlugin plugin, ContextMenu contextMenu)
        {
            InitializeComponent();

            _plugin = plugin;

            TitleText.Text = plugin.Title;

            if (plugin.MenuButton != null)
            {
                ContentLabel.Content = plugin.MenuButton;
            }

            // The page control is read once here and captured by both handlers, so a later change
            // to plugin.PageControl does not affect where they navigate.
            var pageControl = plugin.PageControl;
            PreviewMouseLeftButtonDown += (d, e) => Navigation.Navigate(pageControl);

            _menuItem = new MenuItem()
                {
                    Header = plugin.Title
                };
            _menuItem.Click += (d, e) => Navigation.Navigate(pageControl);
            // Inserting at index 0 puts each newly created tile's entry above those added earlier.
            contextMenu.Items.Insert(0, _menuItem);
        }

        /// <summary>
        /// Refreshes only the title, on both the tile and its context menu entry; it relies on the
        /// plug-in constructor having set both fields, which the parameterless constructor leaves
        /// null.
        /// </summary>
        internal void Update()
        {
            _menuItem.Header = _plugin.Title;
            TitleText.Text = _plugin.Title;
        }
    }
}
