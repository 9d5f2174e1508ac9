/*
 * Shows the music plugin's player: the song labels, play controls, a position bar and a left/right
 * spectrum. The constructor subscribes to the player's song, time, state and current-player
 * events, passing each through InvokedCall to the matching handler here. A DispatcherTimer runs
 * only while the page is visible. Every 50 ms it polls spectrum data and maps 256 points onto 20
 * bars per channel on a logarithmic scale, with gradual fall-off. Clicks are forwarded to the
 * player for play/pause, previous, next and seek, or navigate to the playlist or back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using FrontDisplay;
using FrontDisplay.Controls;
using MPlayer.Common;

namespace FrontDisplay.Music
{
    public partial class MusicPage
    {
        /// <summary>
        /// Bars drop by at most SpectrumFallStep per 50 ms tick. A full 156-high bar with no new
        /// signal takes 16 ticks, about 0.8 s, to reach zero: after 15 steps it is at 6, and then
        /// it snaps to the value.
        /// </summary>
        private const int BarCount = 20;
        private const int SpectrumDataSize = 256;
        private const int SpectrumTimerUpdateInterval = 50;
        private const int SpectrumFallStep = 10;

        private readonly List<Border> _barsL = new List<Border>();
        private readonly List<Border> _barsR = new List<Border>();

        private readonly DispatcherTimer _spectrumTimer;

        public MusicPlugin Music { get; private set; }

        public MusicPage(MusicPlugin music)
        {
            Music = music;

            InitializeComponent();

            PositionBar.PositionBarBottom.Visibility = Visibility.Collapsed;
            // The song labels are filled from the current state before any event arrives. The bars
            // must exist before CurrentPlayerChanged runs below, because it resets their heights.
            SongChanged(Music.Player.CurrentSong);

            for (int i = 0; i < BarCount; i++)
            {
                _barsL.Add(CreateSpectrumBar(SpectrumL));
                _barsR.Add(CreateSpectrumBar(SpectrumR));
            }

            Music.Player.SongChanged +=
                (sender, param) => this.InvokedCall<ISong>(SongChanged, param.Song);

            Music.Player.TimeChanged +=
                (sender, param) => this.InvokedCall<TimeSpan>(TimeChanged, param.Time);

            Music.Player.StateChanged +=
                (sender, param) => this.InvokedCall<PlayerState>(StateChanged, param.State);

            Music.Player.CurrentPlayerChanged +=
                (param) => this.InvokedCall<IMusicPlayer>(CurrentPlayerChanged, param);

            CurrentPlayerChanged(Music.Player);

            _spectrumTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(SpectrumTimerUpdateInterval),
            };
            _spectrumTimer.Tick += SpectrumTimerTick;

            IsVisibleChanged += MusicPageIsVisibleChanged;
        }

        private void SpectrumTimerTick(object sender, EventArgs e)
        {
            // A null result skips the tick, so the bars keep their heights.
            var info = Music.Player.GetSpectrumInfo(SpectrumDataSize);
            if (info != null)
            {
                UpdateSpectrum(info.Left, info.Right);
            }
        }

        private void MusicPageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Polling runs only while the page is shown.
            if ((bool)e.NewValue)
            {
                _spectrumTimer.Start();
            }
            else
            {
                _spectrumTimer.Stop();
            }
        }

        private void CurrentPlayerChanged(IMusicPlayer player)
        {
            PlayerName.Text = player.Name;
            // Clears the bars so data from the previous player does not linger.
            _barsL.ForEach(rectangle => rectangle.Height = 0.0);
            _barsR.ForEach(rectangle => rectangle.Height = 0.0);
        }

        private Border CreateSpectrumBar(StackPanel spectrum)
        {
            var isLeft = spectrum == SpectrumL;
            var border = new Border
            {
                Background = Music.SpectrumBrush,
                VerticalAlignment = VerticalAlignment.Bottom,
                Opacity = isLeft ? 0.7 : 0.5,
                Width = 26.2,
                Height = 0,
                Margin = new Thickness(1, 0, 0, 0)
            };
            spectrum.Children.Add(border);
            return border;
        }

        private void StateChanged(PlayerState state)
        {
            if (state == PlayerState.Playing)
            {
                PlayButton.Template = (ControlTemplate)FindResource("PauseButtonTemplate");
                Music.IdleTimer.Stop();

                // Jumps to this page when playback starts, but only if the info page is first in
                // the main panel and the auto-show option is on.
                if (Global.MainPanel.Children[0] == InfoPage.Instance)
                {
                    if (((Configuration)Music.Config).IsAutoShowOnPlaying)
                    {
                        Navigation.Navigate(this);
                    }
                }
            }
            else
            {
                if (((Configuration)Music.Config).IsCloseOnIdle)
                {
                    Music.IdleTimer.Start();
                }

                PlayButton.Template = (ControlTemplate)FindResource("PlayButtonTemplate");
            }
        }

        private void TimeChanged(TimeSpan timeSpan)
        {
            // A song with no length clears the position display instead of moving it.
            if (Music.Player.CurrentSong.Time.TotalSeconds > 0)
            {
                PositionBar.Position = timeSpan.TotalSeconds;
            }
            else
            {
                PositionBar.ClearTime();
            }
        }

        private void UpdateSpectrum(float[] dataL, float[] dataR)
        {
            // If the right channel is all zeros, left data is used for both channels.
            if (dataR.Max() == 0)
            {
                dataR = dataL;
            }

            UpdateSpectrumBars(dataL, _barsL);
            UpdateSpectrumBars(dataR, _barsR);
        }

        /// <summary>
        /// Bar i ends at floor(2^(8i/19)) and sums data[index+1] over its range, so widths grow
        /// along the bars. Bar 0 sums data[1]. Bar 1 computes 1, which is widened to 2. Bar 18 ends
        /// at 191. Bar 19 computes 256, clamped to 255, and sums data[192..255], which are 64
        /// values.
        /// </summary>
        private static void UpdateSpectrumBars(float[] data, IList<Border> bars)
        {
            int index = 0;
            for (int i = 0; i < BarCount; i++)
            {
                double sum = 0;

                int peakIndex = (int)Math.Pow(2, i * 8.0 / (BarCount - 1));
                if (peakIndex <= index)
                {
                    peakIndex = index + 1;
                }

                if (peakIndex >= SpectrumDataSize)
                {
                    peakIndex = SpectrumDataSize - 1;
                }

                // Wider ranges get a larger divisor: 11 for one value and 74 for 64 values. This
                // damps the taller sums of wide bars. For example, a sum of 0.01 with divisor 11
                // gives sqrt(0.01/1.041) × 1.7 × 156 − 4 ≈ 21.
                int divisor = SpectrumFallStep + peakIndex - index;
                for (; index < peakIndex; index++)
                {
                    sum += data[index + 1];
                }

                int value = (int)(Math.Sqrt(sum / Math.Log10(divisor)) * 1.7 * 156 - 4);
                value = value > 156 ? 156 : value < 0 ? 0 : value;

                // A lower value only pulls the bar down by 10, e.g. 100 becomes 90. A higher
                // value, or any value while the bar is 10 or less, is applied at once.
                if (bars[i].Height > value && (bars[i].Height > SpectrumFallStep))
                {
                    bars[i].Height -= SpectrumFallStep;
                }
                else
                {
                    bars[i].Height = value;
                }
            }
        }

        private void SongChanged(ISong song)
        {
            // An empty song text clears both labels, but the duration is still set below.
            if (string.IsNullOrEmpty(song.ToString()))
            {
                SongLabel.Text = null;
                SongLabel2.Text = null;
            }
            else
            {
                SongLabel.Text = song.ToString();
                if (!string.IsNullOrEmpty(song.Artist))
                {
                    // Uses the first label's measured width with the full text, against 800 minus
                    // both side paddings. If it fits, one line is shown. Otherwise the artist goes
                    // on the first line and the title on the second, left-aligned if the title
                    // itself is too wide and right-aligned if not.
                    if (SongLabel.Size.Width <= 800 - SongLabel.Padding.Left * 2)
                    {
                        SongLabel.Text = song.ToString();
                        SongLabel2.Text = null;
                    }
                    else
                    {
                        SongLabel.Text = song.Artist;
                        SongLabel2.Text = song.Title;

                        if (SongLabel2.Size.Width > 800 - SongLabel2.Padding.Left * 2)
                        {
                            SongLabel2.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        else
                        {
                            SongLabel2.HorizontalAlignment = HorizontalAlignment.Right;
                        }
                    }
                }
                else
                {
                    SongLabel2.Text = null;
                }
            }
            PositionBar.Duration = song.Time.TotalSeconds;
        }

        private void PlayButtonClick(object sender, RoutedEventArgs e)
        {
            if (Music.Player.State == PlayerState.Playing)
            {
                Music.Player.Pause();
            }
            else
            {
                Music.Player.Play();
            }
        }

        private void PrevButtonClick(object sender, RoutedEventArgs e)
        {
            Music.Player.Previous();
        }

        private void NextButtonClick(object sender, RoutedEventArgs e)
        {
            Music.Player.Next();
        }

        private void LabelMouseDown(object sender, MouseButtonEventArgs e)
        {
            Navigation.Navigate(Music.PlaylistPage, Animation.MoveDown);
            // Refreshes the playlist's player info after the move-down navigation starts.
            Music.PlaylistPage.UpdatePlayerInfo();
        }

        private void PositionBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(PositionBar);
            // Seeks to the clicked fraction of the song, truncated to whole seconds. A click at
            // x=200 on an 800-wide bar of a 240 s song seeks to 60 s.
            Music.Player.Seek((int)(Music.Player.CurrentSong.Time.TotalSeconds * (position.X / PositionBar.ActualWidth)));
        }

        private void BackButtonClick(object sender, RoutedEventArgs e)
        {
            Navigation.NavigateBack(this);
        }
    }
}
