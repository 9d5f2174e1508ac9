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

            var buttonControl = plugin.PageControl;
            PreviewMouseLeftButtonDown += (d, e) => Navigation.Navigate(buttonControl);

            _menuItem = new MenuItem()
                {
                    Header = plugin.Title
                };
            var control = plugin.PageControl;
            _menuItem.Click += (d, e) => Navigation.Navigate(control);
            contextMenu.Items.Insert(0, _menuItem);
        }

        internal void Update()
        {
            _menuItem.Header = _plugin.Title;
            TitleText.Text = _plugin.Title;
        }
    }
}
