using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FrontDisplay
{
    /// <summary>
    /// Interaction logic for MenuPage.xaml
    /// </summary>
    public partial class MenuPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        public void Initialize(List<IPlugin> plugins, ContextMenu contextMenu)
        {
            foreach (IPlugin p in plugins)
            {
                foreach (var b in p.MenuButtons)
                {
                    ControlPanel.Add(b);
                }
                foreach (var m in p.MenuItems)
                {
                    AddMenuItem(contextMenu, m, 0);
                }
            }
        }
        
        private void AddMenuItem(ContextMenu contextMenu, MenuItem item, int position)
        {
            contextMenu.Items.Insert(position, item);
        }
    }
}
