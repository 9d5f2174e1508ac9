/*
 * Places a plugin's parameters page in a TabItem headed with the plugin's title, so that a
 * settings window can show it as a tab.
 */
namespace FrontDisplay
{
    using System.Windows;
    using System.Windows.Controls;

    internal sealed class PluginParameters
    {
        private IPlugin _plugin;
        private UIElement _parametersPage;

        public TabItem TabItem { get; private set; }

        public PluginParameters(IPlugin plugin, UIElement parametersPage)
        {
            _plugin = plugin;
            _parametersPage = parametersPage;

            TabItem = new TabItem
            {
                Header = plugin.Title,
                Content = parametersPage
            };
        }

        internal void UpdateTitle()
        {
            // Reads the title again, so the header follows any later changes to it.
            TabItem.Header = _plugin.Title;
        }

        public void SaveConfig()
        {
            // Passes the same page object back, so the plugin reads its settings from the controls
            // it supplied.
            _plugin.SaveConfig(_parametersPage);
        }
    }
}
