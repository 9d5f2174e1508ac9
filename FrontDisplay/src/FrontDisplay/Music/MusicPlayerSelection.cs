/*
 * Shows one text line per player known to the given MusicClientManager, each holding the player's
 * runtime type name; the parameterless constructor leaves the panel empty.
 */
using System.Windows.Controls;
using MPlayer.Common;

namespace FrontDisplay.Music
{
    /// <summary>
    /// Interaction logic for MusicPlayerSelection.xaml
    /// </summary>
    public partial class MusicPlayerSelection : UserControl
    {
        public MusicPlayerSelection()
        {
            InitializeComponent();
        }

        public MusicPlayerSelection(MusicClientManager manager)
        {
            InitializeComponent();
            foreach (var mplayer in manager.Players)
            {
                MainPanel.Add(new TextBlock{Text = mplayer.GetType().ToString()});
            }
        }
    }
}
