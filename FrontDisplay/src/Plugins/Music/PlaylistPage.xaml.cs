/*
 * Shows the current music player's playlist and keeps it in step with the player. Playlist and
 * player change events from Music.Player are routed through InvokedCall to handlers that act only
 * while the page is visible. Selecting a row seeks the player to that track, and UpdatePlayerInfo
 * rebinds the list, shows the player's name and selects the playing track.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FrontDisplay.Music
{
    /// <summary>
    /// Interaction logic for PlaylistPage.xaml
    /// </summary>
    public partial class PlaylistPage
    {
        private MusicPlugin _music;
        public MusicPlugin Music
        {
            get { return _music; }
            private set { _music = value; }
        }

        public PlaylistPage(MusicPlugin music)
        {
            Music = music;
            InitializeComponent();

            Playlist.ItemsSource = Music.Player.Playlist;
            Music.Player.PlaylistChanged += delegate
            {
                this.InvokedCall(PlaylistChanged);
            };

            Music.Player.CurrentPlayerChanged += delegate(MPlayer.Common.IMusicPlayer sender)
            {
                this.InvokedCall(PlayerChanged, sender);
            };
            PlaylistChanged();
            Playlist.SelectionChanged += PlaylistSelectionChanged;
        }

        void PlayerChanged(MPlayer.Common.IMusicPlayer player)
        {
            // A hidden page skips these updates, so it can be stale until UpdatePlayerInfo runs.
            if (!IsVisible)
                return;
            UpdatePlayerInfo();
        }

        private void PlaylistChanged()
        {
            if (!IsVisible)
                return;
            Playlist.Items.Refresh();
        }

        void PlaylistSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for instance after ItemsSource is
            // replaced.
            if (Playlist.SelectedIndex < 0)
                return;
            // This check stops SelectActiveSong's own selection from seeking again. Selecting row
            // 3 while track 3 plays changes nothing, while selecting row 5 seeks to track 5 at
            // offset 0.
            if (Playlist.SelectedIndex != Music.Player.CurrentSongPos)
            {
                Music.Player.Seek(Playlist.SelectedIndex, 0);
            }
        }

        public void UpdatePlayerInfo()
        {
            // The list is rebound because a different player can expose a different playlist
            // collection.
            Playlist.ItemsSource = Music.Player.Playlist;
            Playlist.Items.Refresh();
            PlayerName.Text = Music.Player.Name;
            SelectActiveSong();
        }

        /// <summary>
        /// Устанавливает выделение на активном треке в плейлисте
        /// </summary>
        private void SelectActiveSong()
        {
            int playlistPos = Music.Player.CurrentSongPos;

            if (playlistPos < 0)
                return;

            // Guards against a playing position past the rows shown, such as position 10 in a
            // 10-row list.
            if (Playlist.Items.Count > playlistPos)
            {
                Playlist.SelectedItem = Playlist.Items[playlistPos];
                Playlist.ScrollIntoView(Playlist.SelectedItem);
            }
        }

        private void PlaylistItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigateBack(Animation.Fadeout);
        }

        private void BackButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigateBack(Animation.MoveRight);
        }
    }
}
