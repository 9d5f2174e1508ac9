/*
 * Holds the single MenuPage instance, which adds one MenuPageButton to its ControlPanel for each
 * plugin, in list order, and passes each button the shared context menu.
 */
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
        /// <summary>
        /// Created when the type is first used and shared through Instance.
        /// </summary>
        private static readonly MenuPage _instance = new MenuPage();

        public static MenuPage Instance
        {
            get { return _instance; }
        }

        public MenuPage()
        {
            InitializeComponent();
        }

        public void Initialize(List<IPlugin> plugins, ContextMenu contextMenu)
        {
            // Calling this more than once adds a further set of buttons.
            foreach (IPlugin p in plugins)
            {
                ControlPanel.Add(new MenuPageButton(p, contextMenu));
            }
        }
        
        private void AddMenuItem(ContextMenu contextMenu, MenuItem item, int position)
        {
            // position is an index into the existing items; items at and after it move down by
            // one.
            contextMenu.Items.Insert(position, item);
        }
    }
}
