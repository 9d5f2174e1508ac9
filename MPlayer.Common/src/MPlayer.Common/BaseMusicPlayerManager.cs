/*
 * Acts as a music player that forwards every command and property to one swappable IMusicPlayer
 * held in _player, and re-raises that player's events through BaseMusicPlayer's On... methods.
 * SetPlayer replaces the backend in a fixed order: unsubscribe, disconnect and dispose the old
 * one, then subscribe to and connect the new one, then push a snapshot of its state to listeners.
 * Each event handler drops events whose sender is not the current _player, so events still
 * arriving from a replaced player are ignored. The field starts as NullMusicPlayer.Instance rather
 * than null, so members called before any SetPlayer reach that object instead of a null reference.
 */
using System;

namespace MPlayer.Common
{
    public class BaseMusicPlayerManager : BaseMusicPlayer
    {
        /// <summary>
        /// This event is invoked when the current player is changed.
        /// For example, after SetPlayer executed.
        /// </summary>
        public event Action<IMusicPlayer> CurrentPlayerChanged;

        /// <summary>
        /// Volatile, so a thread reading the field sees the latest assignment from SetPlayer; the
        /// handlers compare each event's sender against it.
        /// </summary>
        protected volatile IMusicPlayer _player = NullMusicPlayer.Instance;

        /// <summary>
        /// A null argument is ignored and the current player stays. The replaced player is disposed
        /// here, so callers must not use it again afterwards.
        /// </summary>
        public void SetPlayer(IMusicPlayer player)
        {
            if (player == null)
            {
                return;
            }

            // Unsubscribing before Disconnect and Dispose keeps any events the old player raises
            // while shutting down from reaching the handlers.
            UninitializePlayer(_player);
            _player.Disconnect();
            _player.Dispose();

            _player = player;

            // Subscribing before Connect lets events raised while the new player connects be
            // forwarded.
            InitializePlayer(_player);
            _player.Connect();

            // Listeners get the new player and a fresh snapshot only after it is connected.
            OnCurrentPlayerChanged();
        }

        /// <summary>
        /// Attaches the same ten handlers that UninitializePlayer detaches; the two lists must stay
        /// in step, or a replaced player keeps calling into this object.
        /// </summary>
        protected void InitializePlayer(IMusicPlayer player)
        {
            player.BitrateChanged += PlayerBitrateChanged;
            player.ErrorRaised += PlayerErrorRaised;
            player.PlaylistChanged += PlayerPlaylistChanged;
            player.RandomChanged += PlayerRandomChanged;
            player.RepeatChanged += PlayerRepeatChanged;
            player.SongChanged += PlayerSongChanged;
            player.StateChanged += PlayerStateChanged;
            player.TimeChanged += PlayerTimeChanged;
            player.VolumeChanged += PlayerVolumeChanged;
            player.CrossFadeChanged += PlayerCrossFadeChanged;
        }

        protected void UninitializePlayer(IMusicPlayer player)
        {
            player.BitrateChanged -= PlayerBitrateChanged;
            player.ErrorRaised -= PlayerErrorRaised;
            player.PlaylistChanged -= PlayerPlaylistChanged;
            player.RandomChanged -= PlayerRandomChanged;
            player.RepeatChanged -= PlayerRepeatChanged;
            player.SongChanged -= PlayerSongChanged;
            player.StateChanged -= PlayerStateChanged;
            player.TimeChanged -= PlayerTimeChanged;
            player.VolumeChanged -= PlayerVolumeChanged;
            player.CrossFadeChanged -= PlayerCrossFadeChanged;
        }

        /// <summary>
        /// The sender check drops events from a player that is no longer current, for example one
        /// raised on another thread just after SetPlayer swapped players.
        /// </summary>
        private void PlayerBitrateChanged(object sender, ValueEventArgs<int> e)
        {
            if (sender != _player)
            {
                return;
            }

            OnBitrateChanged(e.Value);
        }

        private void PlayerErrorRaised(object sender, PlayerErrorEventArgs e)
        {
            if (sender != _player)
            {
                return;
            }

            OnErrorRaised(e.Error);
        }

        private void PlayerPlaylistChanged(object sender, EventArgs e)
        {
            if (sender != _player)
            {
                return;
            }

            OnPlaylistChanged();
        }

        private void PlayerRandomChanged(object sender, ValueEventArgs<bool> e)
        {
            if (sender != _player)
            {
                return;
            }

            OnRandomChanged(e.Value);
        }

        private void PlayerRepeatChanged(object sender, ValueEventArgs<bool> e)
        {
            if (sender != _player)
            {
                return;
            }

            OnRepeatChanged(e.Value);
        }

        private void PlayerSongChanged(object sender, SongEventArgs e)
        {
            if (sender != _player)
            {
                return;
            }

            OnSongChanged(e.Song, e.Position);
        }

        private void PlayerTimeChanged(object sender, TimeChangedEventArgs e)
        {
            if (sender != _player)
            {
                return;
            }

            OnTimeChanged(e.Time);
        }

        private void PlayerVolumeChanged(object sender, ValueEventArgs<int> e)
        {
            if (sender != _player)
            {
                return;
            }

            OnVolumeChanged(e.Value);
        }

        private void PlayerCrossFadeChanged(object sender, ValueEventArgs<int> e)
        {
            if (sender != _player)
            {
                return;
            }

            OnCrossFadeChanged(e.Value);
        }

        /// <summary>
        /// Virtual so subclasses can react to state changes; an override should keep the sender
        /// check or call this base version.
        /// </summary>
        protected virtual void PlayerStateChanged(object sender, PlayerStateEventArgs e)
        {
            if (sender != _player)
            {
                return;
            }

            OnStateChanged(e.State);
        }

        /// <summary>
        /// Fires CurrentPlayerChanged, then re-raises song, time, state and playlist from the
        /// current player so listeners can refresh. Position is in seconds, so a Position of 125
        /// arrives as a TimeSpan of 2:05. Bitrate, volume, random, repeat and crossfade are not
        /// re-raised here.
        /// </summary>
        protected void OnCurrentPlayerChanged()
        {
            CurrentPlayerChanged.Fire(_player);
            OnSongChanged(_player.CurrentSong, _player.CurrentSongPos);
            OnTimeChanged(TimeSpan.FromSeconds(_player.Position));
            OnStateChanged(_player.State);
            OnPlaylistChanged();
        }

        #region Overrides (BaseMusicPlayer)

        /// <summary>
        /// Every member in this region reads from or writes to the current _player, so values
        /// change as soon as SetPlayer swaps players.
        /// </summary>
        public override int CrossFade
        {
            get
            {
                return _player.CrossFade;
            }

            set
            {
                _player.CrossFade = value;
            }
        }

        public override IMusicLibrary Library
        {
            get
            {
                return _player.Library;
            }
        }

        public override int Volume
        {
            get
            {
                return _player.Volume;
            }

            set
            {
                _player.Volume = value;
            }
        }

        public override bool Random
        {
            get
            {
                return _player.Random;
            }

            set
            {
                _player.Random = value;
            }
        }

        public override bool Repeat
        {
            get
            {
                return _player.Repeat;
            }

            set
            {
                _player.Repeat = value;
            }
        }

        public override void SelectOutput(int outputId)
        {
            _player.SelectOutput(outputId);
        }

        public override int Position
        {
            get
            {
                return _player.Position;
            }

            set
            {
                _player.Position = value;
            }
        }

        public override PlayerState State
        {
            get
            {
                return _player.State;
            }
        }

        /// <summary>
        /// The protected setters that BaseMusicPlayer uses write straight through to the current
        /// player's properties.
        /// </summary>
        protected override void SetCrossFade(int value)
        {
            _player.CrossFade = value;
        }

        public override int CurrentSongPos
        {
            get
            {
                return _player.CurrentSongPos;
            }
        }

        public override string Name
        {
            get
            {
                return _player.Name;
            }
        }

        /// <summary>
        /// Connects only the current player; SetPlayer already connects each new player it
        /// receives.
        /// </summary>
        public override void Connect()
        {
            _player.Connect();
        }

        public override void Disconnect()
        {
            _player.Disconnect();
        }

        public override ISong CurrentSong
        {
            get
            {
                return _player.CurrentSong;
            }

            // Setting the song through this setter has no effect; the getter always returns the
            // current player's song.
            protected set
            {
                // Do nothing.
            }
        }

        public override IPlaylist Playlist
        {
            get
            {
                return _player.Playlist;
            }
        }

        public override void Play()
        {
            _player.Play();
        }

        public override void Pause()
        {
            _player.Pause();
        }

        public override void Pause(bool state)
        {
            _player.Pause(state);
        }

        public override void Stop()
        {
            _player.Stop();
        }

        public override void Next()
        {
            _player.Next();
        }

        public override void Previous()
        {
            _player.Previous();
        }

        public override void Seek(int time)
        {
            _player.Seek(time);
        }

        public override void Seek(int id, int time)
        {
            _player.Seek(id, time);
        }

        protected override void SetVolume(int volume)
        {
            _player.Volume = volume;
        }

        protected override void SetRepeat(bool repeat)
        {
            _player.Repeat = repeat;
        }

        protected override void SetRandom(bool random)
        {
            _player.Random = random;
        }

        // Not necessary.
        protected override void SetState(PlayerState state)
        {
        }

        /// <summary>
        /// Disposes only the current player and leaves the event handlers attached to it.
        /// </summary>
        public override void Dispose()
        {
            _player.Dispose();
        }

        public override Output CurrentOutput
        {
            get
            {
                return _player.CurrentOutput;
            }

            set
            {
                _player.CurrentOutput = value;
            }
        }

        public override System.Collections.Generic.IEnumerable<Output> Outputs
        {
            get
            {
                return _player.Outputs;
            }
        }

        public override SpectrumInfo GetSpectrumInfo(int specLen)
        {
            return _player.GetSpectrumInfo(specLen);
        }
        #endregion
    }
}
