/*
 * Music plugin. The constructor builds the settings, the menu button, the idle timer and a
 * vertical spectrum brush tinted from the theme. Start then creates the player manager and pages,
 * wires player events to the top song label, registers a Win+Shift+M hotkey that shows the music
 * page, and connects last. Player events are forwarded through InvokedCall so the label is updated
 * on its own dispatcher thread. Stop disconnects the player and unregisters the hotkey, and the
 * idle timer, once started, leaves the music page for the info page after IdleTimeout seconds.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using FrontDisplay.Controls;
using FrontDisplay.Properties;
using MPlayer.Common;
using Label = System.Windows.Controls.Label;

namespace FrontDisplay.Music
{
    public class MusicPlugin : PluginBase
    {
        public MusicClientManager Player;
        public MusicPage MusicPage;
        public PlaylistPage PlaylistPage;
        private Label _songPanel;
        private readonly Label _menuButton;
        private DispatcherTimer _idleTimer = new DispatcherTimer();
        private readonly HotkeyCollection _hotkeys = new HotkeyCollection();
        private Configuration _config;

        public MusicPlugin()
        {
            _config = new Configuration();
            _menuButton = new Label
              {
                  Content = new Image { Source = Utility.LoadBitmap(Resources.Music) },
                  Padding = new Thickness(40, 0, 40, 0)
              };

            // IdleTimeout is read as whole seconds; e.g. 30 gives a 30-second interval.
            _idleTimer.Interval = new TimeSpan(0, 0, _config.IdleTimeout);
            _idleTimer.Tick += IdleTimerTick;

            // Absolute mapping makes the gradient run from y = 0 to y = 100 in the painted
            // element's own units, whatever its height.
            _spectrumBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 100),
                MappingMode = BrushMappingMode.Absolute
            };
            _spectrumBrush.GradientStops.Add(new GradientStop { Offset = 0});
            _spectrumBrush.GradientStops.Add(new GradientStop { Offset = 0.5 });
            _spectrumBrush.GradientStops.Add(new GradientStop { Offset = 1 });
            // Colors are filled in only after the three stops exist, since ChangeSpectrumColor
            // indexes them 0 to 2.
            ChangeSpectrumColor();
        }

        public DispatcherTimer IdleTimer
        {
            get { return _idleTimer; }
        }

        private void IdleTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each started interval fire once. Navigation happens only when
            // the music page is the panel's first child.
            _idleTimer.Stop();
            if (Global.MainPanel.Children[0] == MusicPage)
            {
                Navigation.Navigate(InfoPage.Instance);
            }
        }

        private LinearGradientBrush _spectrumBrush;
        internal Brush SpectrumBrush
        {
            get { return _spectrumBrush; }
        }

        public override void ThemeChanged()
        {
            ChangeSpectrumColor();
        }

        private void ChangeSpectrumColor()
        {
            // The existing stops are recolored in place, so anything already painting with
            // SpectrumBrush follows theme changes. The middle stop is the text color lightened
            // twice; e.g. a channel of 100 becomes 150, then 225.
            var color = ThemeManager.TextBrush.Color;
            _spectrumBrush.GradientStops[0].Color = color;
            _spectrumBrush.GradientStops[1].Color = color.Lighter().Lighter();
            _spectrumBrush.GradientStops[2].Color = ThemeManager.Background.Color.Lighter();
        }

        private void SongPanelMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Navigation.Navigate(MusicPage, Animation.MoveDown);
        }

        private void PlayerSongChanged(ISong song)
        {
            ((OutlineTextBlock)_songPanel.Content).Text = song.ToString();
        }

        private void PlayerStatusChanged(PlayerState state)
        {
            // IsActive is true only while the state is Playing; every other state clears it.
            IsActive = state == PlayerState.Playing;
        }

        public override void Start()
        {
            Player = new MusicClientManager();
            MusicPage = new MusicPage(this);
            PlaylistPage = new PlaylistPage(this);

            // The label and its text block exist before the current song is shown and before
            // player events are subscribed. Connect comes last, so the handlers find the label in
            // place once the player starts reporting.
            _songPanel = new Label { Content = new OutlineTextBlock { FontSize = 40 }, HorizontalAlignment = HorizontalAlignment.Center };
            _songPanel.MouseLeftButtonDown += SongPanelMouseLeftButtonDown;
            PlayerSongChanged(Player.CurrentSong);

            Player.StateChanged += OnPlayerStateChanged;
            Player.SongChanged += OnPlayerSongChanged;

            _hotkeys.Add(new HotkeyInfo { Win = true, Shift = true, Key = System.Windows.Input.Key.M }, ShowPage);
            _hotkeys.Register(Application.Current.MainWindow);

            Player.Connect();
        }

        public override void Stop()
        {
            // Player is null if Start has not run, so the disconnect is guarded.
            if (Player != null)
            {
                Player.Disconnect();
            }
            _hotkeys.Unregister();
        }

        public override Control PageControl
        {
            get { return MusicPage; }
        }

        public override UIElement TopControl
        {
            get { return _songPanel; }
        }

        public override UIElement BottomControl
        {
            get { return null; }
        }

        public override UIElement ParametersControl
        {
            get
            {
                // A fresh page filled from the current settings is built on each access;
                // SaveConfig reads the values back from such a page.
                return new ParametersPage
                {
                    AutoShowOnPlayingCheckBox = { IsChecked = _config.IsAutoShowOnPlaying },
                    CloseOnIdleCheckBox = { IsChecked = _config.IsCloseOnIdle },
                    IdleDelayTextBox = { Text = _config.IdleTimeout.ToString() }
                };
            }
        }

        public override void SaveConfig(UIElement element)
        {
            var page = element as ParametersPage;
            if (page == null) return;
            _config.IsAutoShowOnPlaying = page.AutoShowOnPlayingCheckBox.IsChecked.Value;
            _config.IsCloseOnIdle = page.CloseOnIdleCheckBox.IsChecked.Value;
            int idleTimeout;
            // Only non-negative whole numbers update the timeout and the timer interval. Text such
            // as "abc" or "-5" leaves both as they were, while the checkbox values are still
            // saved.
            if (int.TryParse(page.IdleDelayTextBox.Text, out idleTimeout) && idleTimeout >= 0)
            {
                _config.IdleTimeout = idleTimeout;
                _idleTimer.Interval = new TimeSpan(0, 0, idleTimeout);
            }
            _config.Save();
        }

        public override string Title
        {
            get { return Def.Localization.GetString("Music.Music"); }
        }

        public override UIElement MenuButton
        {
            get { return _menuButton; }
        }

        public override ApplicationSettingsBase Config
        {
            get { return _config; }
        }

        private void OnPlayerStateChanged(object sender, PlayerStateEventArgs e)
        {
            // InvokedCall runs the update directly when already on the label's dispatcher thread,
            // and otherwise waits for it to run there.
            _songPanel.InvokedCall<PlayerState>(PlayerStatusChanged, e.State);
        }

        private void OnPlayerSongChanged(object sender, SongEventArgs e)
        {
            _songPanel.InvokedCall<ISong>(PlayerSongChanged, e.Song);
        }

        private void ShowPage()
        {
            Navigation.Navigate(PageControl);
        }
    }
}
