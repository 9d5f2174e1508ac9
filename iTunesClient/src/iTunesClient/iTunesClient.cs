/*
 * Adapts a running iTunes instance, reached through its COM library, to the BaseMusicPlayer
 * contract. A one-shot threading timer polls every 250 ms and re-arms itself after each tick.
 * While iTunes is playing, each poll reports whole-second position changes through OnTimeChanged.
 * Otherwise the poll looks for an iTunes window and calls InitializeITunes. Handlers turn play,
 * stop and volume notifications into State, CurrentSong and base-class events, and transport
 * commands forward to _iTunes and return early while it is null.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Def.Log;
using iTunesLib;
using MPlayer.Common;

namespace iTunesClient
{
    public partial class iTunesClient : BaseMusicPlayer
    {
        iTunesAppClass _iTunes;
        Timer _timer;
        /// <summary>
        /// Last reported position in seconds, so OnTimeChanged fires once per change: four 250 ms
        /// polls that all read 12 raise a single event.
        /// </summary>
        int _position;
        /// <summary>
        /// Poll interval in milliseconds, used both for the first arming and for every re-arm.
        /// </summary>
        int _updateTimerPeriod = 250;
        IPlaylist _playlist;

        
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow([MarshalAs(UnmanagedType.LPTStr)]string lpClassName,
            [MarshalAs(UnmanagedType.LPTStr)] string lpWindowName);

        
        public iTunesClient()
        {
            _timer = new Timer(TimerTick);
            // Armed with an infinite period, so it fires once and TimerTick must re-arm it;
            // callbacks therefore never overlap.
            _timer.Change(_updateTimerPeriod, Timeout.Infinite);
        }

        void TimerTick(object state)
        {
            try
            {
                UpdateStatus();
                if (_timer != null)
                {
                    // Re-arming only after UpdateStatus returns means a slow COM call delays the
                    // next poll instead of queuing another one.
                    _timer.Change(_updateTimerPeriod, Timeout.Infinite);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        void UpdateStatus()
        {
            try
            {
                if (_iTunes != null && _iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
                {
                    var position = _iTunes.PlayerPosition;
                    if (_position != position)
                    {
                        _position = position;
                        OnTimeChanged(TimeSpan.FromSeconds(_position));
                    }
                }
                else
                {
                    // This branch also runs when _iTunes is set but paused or stopped, so
                    // InitializeITunes is called on every such poll while a window of class
                    // "iTunes" exists.
                    var ptr = FindWindow("iTunes", null);
                    if (ptr != IntPtr.Zero)
                    {
                        InitializeITunes();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// A null playlist keeps the previous _playlist and raises no event; otherwise the list is
        /// rebuilt from scratch.
        /// </summary>
        void InitializePlaylist(IITPlaylist playlist)
        {
            if(playlist == null)
            {
                return;
            }
            _playlist = new iTunesPlaylist();
            foreach (var track in playlist.Tracks)
            {
                // Tracks enumerates as object, hence the cast; a null item becomes
                // NullSong.Instance.
                _playlist.Add(CreateSongFromTrack((IITTrack) track));
            }
            OnPlaylistChanged();
        }

        static ISong CreateSongFromTrack(IITTrack track)
        {
            if (track == null)
            {
                return NullSong.Instance;
            }
            var song = new Song();
            song.Album = track.Album;
            song.Artist = track.Artist;
            song.Title = track.Name;
            // Duration is in seconds, e.g. 245 gives 00:04:05; the track number and year below are
            // stored as text.
            song.Time = TimeSpan.FromSeconds(track.Duration);
            song.Comment = track.Comment;
            song.Genre = track.Genre;
            song.Track = track.TrackNumber.ToString();
            song.Date = track.Year.ToString();
            return song;
        }
        
        void iTunesOnSoundVolumeChanged(int newVolume)
        {
            // A reported volume equal to the current Volume raises nothing.
            if (Volume != newVolume)
            {
                OnVolumeChanged(newVolume);
            }
        }

        void iTunesOnPlayerStop(object iTrack)
        {
            // A stop at a nonzero position is reported as Paused; only position 0 counts as
            // Stopped.
            State = _iTunes.PlayerPosition != 0 ? PlayerState.Paused : PlayerState.Stopped;
        }

        void iTunesOnPlayerPlayEvent(object iTrack)
        {
            var track = iTrack as IITTrack;
            // A notification without an IITTrack leaves State and CurrentSong unchanged.
            if(track == null)
            {
                return;
            }
            State = PlayerState.Playing;
            _currentSong = CreateSongFromTrack(track);
            // The index passed is PlayOrderIndex minus one, so 3 gives 2; Seek(id, time) adds the
            // one back.
            OnSongChanged(_currentSong, track.PlayOrderIndex - 1);
        }

       
        ISong _currentSong = NullSong.Instance;
        public override ISong CurrentSong
        {
            get { return _currentSong; }
            protected set { _currentSong = value; }
        }

        public override IPlaylist Playlist
        {
            get { return _playlist; }
        }

        public override void Play()
        {
            if(_iTunes == null)
            {
                return;
            }
            _iTunes.Play();
        }

        public override void Pause()
        {
            if (_iTunes == null)
            {
                return;
            }
            _iTunes.PlayPause();
        }

        /// <summary>
        /// PlayPause toggles, so the current state is checked first: true pauses only while
        /// playing, and false starts play only when not playing.
        /// </summary>
        public override void Pause(bool state)
        {
            if (_iTunes == null)
            {
                return;
            }

            if(_iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
            {
                if (state)
                    Pause();
            }
            else if (!state)
            {
                Play();    
            }
            
        }

        public override void Stop()
        {
            if (_iTunes == null)
            {
                return;
            }
            _iTunes.Stop();
        }

        public override void Next()
        {
            if (_iTunes == null)
            {
                return;
            }
            _iTunes.NextTrack();
        }

        public override void Previous()
        {
            if (_iTunes == null)
            {
                return;
            }
            _iTunes.PreviousTrack();
        }

        protected override void SetRepeat(bool state)
        {
            
        }

        protected override void SetRandom(bool state)
        {
            
        }

        protected override void SetState(PlayerState state)
        {
            
        }

        protected override void SetCrossFade(int value)
        {
            throw new NotImplementedException();
        }

        
        protected override void SetVolume(int value)
        {
            if(_iTunes == null)
            {
                return;
            }
            _iTunes.SoundVolume = value;
        }

        public override void Seek(int time)
        {
            if (_iTunes == null)
            {
                return;
            }
            // Position is in seconds, matching the FromSeconds conversion in UpdateStatus.
            _iTunes.PlayerPosition = time;
        }

        public override void Seek(int id, int time)
        {
            if (_iTunes == null)
            {
                return;
            }
            // id uses the same zero-based index as OnSongChanged, e.g. 2 plays Tracks[3]; the
            // track is started before the position is set.
            _iTunes.CurrentPlaylist.Tracks[id + 1].Play();
            _iTunes.PlayerPosition = time;
        }
        
        public override void Dispose()
        {
            UninitializeITunes();
        }

        public override string Name
        {
            get { return "iTunes"; }
        }

        public override void Connect()
        {
            
        }

        public override void Disconnect()
        {
            
        }

        public bool IsConnected
        {
            get
            {
                return true;
            }
        }
    }
}
