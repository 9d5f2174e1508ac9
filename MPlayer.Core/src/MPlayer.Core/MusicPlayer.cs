/*
 * Ties the music library, an FmodPlayer and an optional MPD server into one player. The
 * constructor loads the library, subscribes to changes of its main playlist and to the
 * FmodPlayer's events. A track ending drives Next, and FmodPlayer state and position changes are
 * forwarded through the base class notifications. The current song is tracked both as an object
 * and as a playlist index. Connect restores song, volume, position and playback state from
 * PlayerConfig, and Dispose writes them back.
 */
using System;
using System.Collections.Generic;

namespace MPlayer.Core
{
    using Common;
    using Database;
    using FMOD;

    using Mpd;

    using Def.Log;

    public class MusicPlayer : BaseMusicPlayer
    {
        /// <summary>
        /// Index of CurrentSong in the playlist, kept in step by the CurrentSong setter and
        /// MainPlaylistChanged, and saved on Dispose.
        /// </summary>
        private int _currentSongNum;
        private PlayerConfig _playerConfig;

        private MpdServer _mpdServer;

        private readonly Configuration _config;
        private FmodPlayer _fmodPlayer;
        private MusicLibrary _library;
        private readonly DateTime _startTime;
        private bool _isConnected;

        public override IMusicLibrary Library
        {
            get { return _library; }
        }

        public int CurrentSongId
        {
            get { return _library.GetSongId(_currentSong); }
        }

        public TimeSpan Uptime
        {
            get { return DateTime.Now - _startTime; }
        }

        protected override void SetState(PlayerState state)
        {
        }

        protected override void SetCrossFade(int value)
        {
            OnCrossFadeChanged(value);
        }

        public override int CurrentSongPos
        {
            get { return _currentSongNum; }
        }

        private ISong _currentSong = NullSong.Instance;

        public override ISong CurrentSong
        {
            get { return _currentSong; }
            // Assigning the same song does nothing; otherwise its index is looked up in the
            // playlist and the change is announced.
            protected set
            {
                if (_currentSong == value)
                    return;

                _currentSong = value;
                _currentSongNum = ((Playlist)_library.Playlist).IndexOf(_currentSong);

                OnSongChanged(_currentSong, _currentSongNum);
            }
        }

        public override IPlaylist Playlist
        {
            get { return _library.Playlist; }
        }

        public override SpectrumInfo GetSpectrumInfo(int specLen)
        {
            // Spectra are produced only while playing, null otherwise; channel 0 fills Left and
            // channel 1 fills Right, both with a Blackman window.
            if (State == PlayerState.Playing)
                return new SpectrumInfo
                {
                    Left = _fmodPlayer.GetSpectrum(specLen, 0, DSP_FFT_WINDOW.BLACKMAN),
                    Right = _fmodPlayer.GetSpectrum(specLen, 1, DSP_FFT_WINDOW.BLACKMAN)
                };

            return null;
        }

        public MusicPlayer()
        {
            _startTime = DateTime.Now;
            _config = Configuration.GetConfig();
            _playerConfig = new PlayerConfig();

            // The library comes first because the playlist subscription needs it; FmodPlayer then
            // starts with the saved driver and volume, and the MPD server exists only when
            // configured.
            _library = new MusicLibrary(_config.RootDirectory, _config.DatabaseFile);
            ((Playlist)_library.Playlist).PlaylistChanged += MainPlaylistChanged;

            _fmodPlayer = new FmodPlayer(_playerConfig.DriverId) { Volume = _playerConfig.Volume };
            _fmodPlayer.PositionChanged += FmodPlayerPositionChanged;
            _fmodPlayer.StateChanged += FmodPlayerStateChanged;
            _fmodPlayer.PlayingEnded += FmodPlayerPlayingEnded;

            if (_config.ActAsMpd)
                _mpdServer = new MpdServer(this, _config.MpdAddress, _config.MpdPort);
        }

        void FmodPlayerPlayingEnded(object sender, EventArgs e)
        {
            // Raised from FmodPlayer's timer thread while it holds its sound lock; Next then calls
            // OpenFile on that same thread, and Monitor locks are reentrant, so this does not
            // block.
            Next();
        }

        void FmodPlayerStateChanged(object sender, PlayerStateEventArgs e)
        {
            State = e.State;
        }

        void FmodPlayerPositionChanged(object sender, ValueEventArgs<int> e)
        {
            OnTimeChanged(TimeSpan.FromSeconds(e.Value));
        }

        /// <summary>
        /// Only changes to the main playlist count. An empty playlist unloads the sound by opening
        /// the empty string and stops. With no current song, the first entry is loaded without
        /// playing. Otherwise only the index is refreshed, since the song may have moved.
        /// </summary>
        void MainPlaylistChanged(object sender, EventArgs e)
        {
            if (sender == Playlist)
            {
                if (Playlist.Count == 0)
                {
                    _fmodPlayer.OpenFile(string.Empty);

                    CurrentSong = NullSong.Instance;
                    Stop();
                }
                else if (CurrentSong.IsNull)
                {
                    _fmodPlayer.OpenFile(Playlist[0].FileName);
                    CurrentSong = Playlist[0];
                }
                else
                    _currentSongNum = ((Playlist)_library.Playlist).IndexOf(_currentSong);

                OnPlaylistChanged();
            }
        }

        public override void Play()
        {
            if (Playlist.Count == 0)
                return;

            _fmodPlayer.Play();
        }

        public override void Pause()
        {
            if (Playlist.Count == 0)
                return;

            _fmodPlayer.Pause();
        }

        public override void Pause(bool state)
        {
            if (Playlist.Count == 0)
                return;

            _fmodPlayer.Pause(state);
        }

        public override void Stop()
        {
            _fmodPlayer.Stop();
        }

        public override void Next()
        {
            if (Playlist.Count == 0)
                return;

            // Wraps around: with 3 songs, index 2 goes to 3 and back to 0. The file is started
            // before CurrentSong is updated.
            _currentSongNum++;

            if (_currentSongNum >= Playlist.Count)
                _currentSongNum = 0;

            _fmodPlayer.Play(Playlist[_currentSongNum].FileName);
            CurrentSong = Playlist[_currentSongNum];

            Logger.Info(string.Format("Current song: {0}", this.CurrentSong));
        }

        public override void Previous()
        {
            if (Playlist.Count == 0)
                return;

            // From index 0 this goes to -1 and wraps to the last song.
            _currentSongNum--;

            if (_currentSongNum < 0)
            {
                _currentSongNum = Playlist.Count - 1;

                if (_currentSongNum < 0)
                    _currentSongNum = 0;
            }

            _fmodPlayer.Play(Playlist[_currentSongNum].FileName);
            CurrentSong = Playlist[_currentSongNum];
        }

        protected override void SetRepeat(bool state)
        {
            OnRepeatChanged(state);
        }

        protected override void SetRandom(bool state)
        {
            OnRandomChanged(state);
        }

        protected override void SetVolume(int value)
        {
            _fmodPlayer.Volume = value;

            OnVolumeChanged(value);
        }

        public override void Seek(int time)
        {
            _fmodPlayer.Seek(time);
        }

        public override void Seek(int id, int time)
        {
            // Ids outside the playlist are ignored; a valid one is opened without being started,
            // then seeked.
            if (id < 0 || id >= Playlist.Count)
                return;

            _fmodPlayer.OpenFile(Playlist[id].FileName);
            CurrentSong = Playlist[id];
            
            Seek(time);
        }

        #region IDisposable Members

        private bool _isDisposed;

        public override void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Playback state, song index, position in seconds and volume are saved on both paths; the
        /// MPD server, FmodPlayer and library are disposed only on an explicit Dispose.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_isDisposed)
                return;

            if (_playerConfig != null)
            {
                _playerConfig.State = State;
                _playerConfig.CurrentSong = _currentSongNum;

                if (_fmodPlayer != null)
                    _playerConfig.CurrentPos = _fmodPlayer.Position;

                _playerConfig.Volume = Volume;

                _playerConfig.Save();
                _playerConfig = null;
            }

            if (isDisposing)
            {
                if (_mpdServer != null)
                {
                    _mpdServer.Dispose();
                    _mpdServer = null;
                }

                if (_fmodPlayer != null)
                {
                    _fmodPlayer.Dispose();
                    _fmodPlayer = null;
                }

                if (_library != null)
                {
                    _library.Dispose();
                    _library = null;
                }
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Destructor for finalizer
        /// </summary>
        ~MusicPlayer()
        {
            Dispose(false);
        }

        #endregion

        #region IMusicPlayer Members

        public override string Name
        {
            get { return "Music player"; }
        }

        /// <summary>
        /// A disposed player throws and a connected one returns. A saved index out of range falls
        /// back to 0, so 7 with 5 songs gives 0. Playback resumes only if it was playing when
        /// saved, seeking first when the saved second lies within the song. An FmodException is
        /// logged and leaves the player unconnected, so Connect can be called again.
        /// </summary>
        public override void Connect()
        {
            if (_isConnected)
                return;

            if (_isDisposed)
                throw new ObjectDisposedException(this.Name);

            try
            {
                int index = _playerConfig.CurrentSong;
                SetVolume(_playerConfig.Volume);

                if (index >= Playlist.Count || index < 0)
                    index = 0;

                if (Playlist.Count > 0)
                {
                    _fmodPlayer.OpenFile(Playlist[index].FileName);
                    CurrentSong = Playlist[index];

                    if (_playerConfig.State == PlayerState.Playing)
                    {
                        if (_playerConfig.CurrentPos < (int)_currentSong.Time.TotalSeconds)
                            Seek(_playerConfig.CurrentPos);

                        Play();
                    }
                    else
                        State = PlayerState.Stopped;
                }

                _isConnected = true;
            }
            catch (FmodException exception)
            {
                Logger.Error(exception);
            }
        }

        public override void Disconnect()
        {
            if (!_isConnected)
                return;

            _isConnected = false;
        }

        #endregion

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public override Output CurrentOutput
        {
            get { return _fmodPlayer.Output; }
        }

        public override void SelectOutput(int outputId)
        {
            _fmodPlayer.SelectOutputDevice(outputId);
            // Stores the id actually in use, which is -1 when driver selection failed.
            _playerConfig.DriverId = _fmodPlayer.Output.Id;
        }

        public override IEnumerable<Output> Outputs
        {
            get
            {
                return FmodHelper.Outputs;
            }
        }
    }
}
