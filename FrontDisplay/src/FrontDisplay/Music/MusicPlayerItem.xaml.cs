using System.Windows.Controls;

namespace FrontDisplay.Music
{
    /// <summary>
    /// Interaction logic for MusicPlayerItem.xaml
    /// </summary>
    public partial class MusicPlayerItem : UserControl
    {
        public MusicPlayerItem()
        {
            // Named elements from the XAML are null until this has run.
            InitializeComponent();
        }
    }
}
