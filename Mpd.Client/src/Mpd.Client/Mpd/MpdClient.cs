/*
 * Implements the player abstraction over an Mpd connection. Connect opens the connection, starts a
 * polling timer, sends the password if one is set, and reads the status and current song. Each
 * timer tick fetches "status", compares it with the previous snapshot and raises one event per
 * changed field. SendCommand reports failures through OnErrorRaised instead of throwing, and
 * refreshes the status right after the command, so events follow without waiting for the next
 * tick. MpdLibrary and MpdPlaylist hold this client and send their commands through it.
 */
namespace Mpd
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;

    using MPlayer.Common;

    using Def.Log;

    public class MpdClient : BaseMusicPlayer
    {
        #region PRIVATE FIELDS

        private Mpd _mpd;
        /// <summary>
        /// The last status snapshot. It starts as the default struct, so the first UpdateStatus
        /// raises events for the fields whose parsed values differ from the defaults.
        /// </summary>
        private MpdStatus _status;
        /// <summary>
        /// Milliseconds from the end of one poll to the next; a new value takes effect when the
        /// timer is next re-armed.
        /// </summary>
        private int _updateTimerPeriod = 500;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Keeps TimerTick from re-arming the timer while Disconnect or Dispose is disposing it.
        /// </summary>
        private readonly object _timerLock = new object();
        private ISong _currentSong = NullSong.Instance;
        private IMusicLibrary _library;
        private IPlaylist _playList;

        private Configuration _config = new Configuration();

        #endregion

        #region Properties

        internal Mpd Mpd
        {
            get
            {
                return _mpd;
            }
        }

        public int UpdateTimerPeriod 
        {
            get
            {
                return _updateTimerPeriod;
            }
            set
            {
                _updateTimerPeriod = value;
            }
        }

        #endregion

        #region Constructor / initialize

        /// <summary>
        /// The values from the "MpdClient" configuration section are used when it is present;
        /// otherwise the Configuration defaults and stored user values remain.
        /// </summary>
        public MpdClient()
        {
            Initialize();

            _config = new Configuration();

            var config = AppConfiguration.GetConfig();
            if (config != null)
            {
                _config.IpAddress = config.IpAddress;
                _config.Port = config.Port;
                _config.Password = config.Password;
            }
        }

        /// <summary>
        /// Password is left at its stored setting value.
        /// </summary>
        public MpdClient(string server, int port)
        {
            Initialize();

            _config.IpAddress = server;
            _config.Port = port;
        }

        private void Initialize()
        {
            _library = new MpdLibrary(this);
            _playList = new MpdPlaylist(this);
        }

        #endregion

        #region connection

        public override string Name
        {
            get
            {
                return "MPD";
            }
        }

        public override IMusicLibrary Library
        {
            get
            {
                return _library;
            }
        }

        public override void Connect()
        {
            // IsConnected is set only at the end of Connect. If any step throws, the flag stays
            // false and a later Connect tries again.
            if (IsConnected)
                return;

            _mpd = new Mpd(_config.IpAddress, _config.Port);

            _timer = new System.Threading.Timer(this.TimerTick);
            // One-shot schedule: due after the period, with no repeat. TimerTick re-arms it after
            // each poll, so timer polls never overlap even when a reply is slow.
            _timer.Change(_updateTimerPeriod, Timeout.Infinite);

            // The password command is sent only for a non-empty password, and it goes before the
            // first status and current-song reads.
            if (!string.IsNullOrEmpty(_config.Password))
            {
                this.SetPassword(_config.Password);
            }

            this.UpdateStatus();
            this.UpdateCurrentSong();

            IsConnected = true;
        }

        private void TimerTick(object state)
        {
            UpdateStatus();

            // Re-arms only while the timer still exists, under the same lock Disconnect and
            // Dispose use to clear it.
            lock (_timerLock)
            {
                if(_timer != null)
                {
                    _timer.Change(_updateTimerPeriod, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// An equal snapshot returns early; otherwise each field is compared separately. A time
        /// change raises the elapsed seconds as a TimeSpan, e.g. 83 becomes 1:23. The new snapshot
        /// is stored only after all events. If the server or a handler throws first, the store is
        /// skipped and the same changes are detected again on the next poll.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                var status = new MpdStatus(_mpd.SendShortCommand("status"));
                if (this._status.Equals(status))
                {
                    return;
                }

                if (this._status.State != status.State)
                {
                    this.OnStateChanged(status.State);
                }

                // The snapshot holds only the song position, so a change triggers a separate
                // "currentsong" query for the details.
                if (this._status.Song != status.Song)
                {
                    UpdateCurrentSong();
                }
                
                if (!this._status.Time.Equals(status.Time))
                {
                    this.OnTimeChanged(TimeSpan.FromSeconds(status.Time.Elapsed));
                }

                if (this._status.Random != status.Random)
                {
                    this.OnRandomChanged(status.Random);
                }

                if (this._status.Repeat != status.Repeat)
                {
                    this.OnRepeatChanged(status.Repeat);
                }

                if (this._status.Volume != status.Volume)
                {
                    this.OnVolumeChanged(status.Volume);
                }

                if (this._status.Playlist != status.Playlist)
                {
                    this.OnPlaylistChanged();
                }

                if (this._status.Bitrate != status.Bitrate)
                {
                    this.OnBitrateChanged(status.Bitrate);
                }

                // Raises only for a non-empty message that differs from the previous one, so an
                // error repeated in later polls stays silent.
                if (this._status.Error != status.Error && !string.IsNullOrEmpty(status.Error))
                {
                    this.OnErrorRaised(new MpdException(status.Error));
                }

                this._status = status;
            }
            catch(Exception ex)
            {
                // Every failure in the poll goes to OnErrorRaised, so nothing is thrown on the
                // timer thread.
                OnErrorRaised(ex);
            }
        }

        private void UpdateCurrentSong()
        {
            var result = _mpd.SendShortCommand("currentsong");
            CurrentSong = new MpdSong(result);
        }

        public override void Disconnect()
        {
            // The timer is disposed under its lock before the connection closes, so no new poll is
            // scheduled after this point.
            IsConnected = false;

            lock (_timerLock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            if (_mpd != null)
            {
                _mpd.Close();
            }
        }

        public bool IsConnected { get; private set; }

        public override void Dispose()
        {
            lock (_timerLock)
            {
                if(_timer != null)
                {
                    // Stops the timer before disposing it; Disconnect then finds it null and only
                    // closes the connection.
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _timer.Dispose();
                    _timer = null;
                }
            }

            Disconnect();
        }

        #endregion

        #region Commands

        public override void Next()
        {
            this.SendCommand("next");
        }

        public override void Pause()
        {
            this.SendCommand("pause");
        }

        public override void Pause(bool state)
        {
            this.SendCommand("pause " + (state ? "1" : "0"));
        }

        public override ISong CurrentSong
        {
            get
            {
                return _currentSong;
            }
            protected set
            {
                // This is a reference comparison. UpdateCurrentSong builds a new MpdSong each
                // time, so each call raises OnSongChanged. The position passed is Pos for an
                // MpdSong and 0 otherwise.
                if (_currentSong == value)
                {
                    return;
                }

                _currentSong = value;

                int position = 0;
                if (_currentSong is MpdSong)
                {
                    position = ((MpdSong)_currentSong).Pos;
                }

                this.OnSongChanged(_currentSong, position);
            }
        }

        public override IPlaylist Playlist
        {
            get
            {
                return _playList;
            }
        }

        public override void Play()
        {
            this.SendCommand("play");
        }

        public void Play(int song)
        {
            this.SendCommand("play " + song);
        }

        public override void Previous()
        {
            this.SendCommand("previous");
        }
        
        protected override void SetRandom(bool state)
        {
            this.SendCommand("random " + (state ? "1" : "0"));
        }

        protected override void SetState(PlayerState state)
        {
        }

        /// <summary>
        /// The reply text, even an ACK line, is discarded. Only exceptions, such as a lost
        /// connection, reach OnErrorRaised. The status is re-read right after the command.
        /// </summary>
        internal void SendCommand(string command)
        {
            try
            {
                _mpd.SendShortCommand(command);
                this.UpdateStatus();
            }
            catch (Exception ex)
            {
                OnErrorRaised(ex);
            }
        }

        /// <summary>
        /// Unlike SendCommand, this lets exceptions reach the caller and does not refresh the
        /// status.
        /// </summary>
        internal string SendCommandWithResponse(string command)
        {
            return _mpd.SendCommandWithLongResponse(command);
        }

        /// <summary>
        /// Sends the commands as one multi-line request between command_list_begin and
        /// command_list_end. The server answers the whole list with a single OK or ACK line, so one
        /// read loop handles the reply. An empty sequence sends just the two markers.
        /// </summary>
        internal void SendCommandList(IEnumerable<string> commands)
        {
            var sb = new StringBuilder();

            sb.AppendLine("command_list_begin");

            foreach(var command in commands)
            {
                sb.AppendLine(command);
            }

            sb.Append("command_list_end");

            SendCommand(sb.ToString());
        }

        protected override void SetCrossFade(int value)
        {
            this.SendCommand("crossfade " + value);
        }

        protected override void SetRepeat(bool state)
        {
            this.SendCommand("repeat " + (state ? "1" : "0"));
        }

        public override void Seek(int time)
        {
            // Seeks within the current song, using its position from the last snapshot. When Song
            // is -1 (no current song), nothing is sent.
            if (_status.Song >= 0)
            {
                this.SendCommand("seek " + _status.Song + " " + time);
            }
        }

        public override void Seek(int id, int time)
        {
            // id is sent as the first argument of MPD's seek command, unchanged.
            this.SendCommand("seek " + id + " " + time);
        }

        protected override void SetVolume(int value)
        {
            this.SendCommand("setvol " + value);
        }

        public override void Stop()
        {
            this.SendCommand("stop");
        }
        
        public void SetPassword(string password)
        {
            // The escaped password is wrapped in double quotes, so spaces and quotes inside it
            // stay one argument.
            this.SendCommand(string.Format("password \"{0}\"", EscapeArgument(password)));
        }

        /// <summary>
        /// Escapes backslashes first, then quotes: a"b\c becomes a\"b\\c. In the reverse order, the
        /// backslashes added for quotes would be doubled again. Null returns null, which
        /// string.Format renders as nothing.
        /// </summary>
        internal static string EscapeArgument(string value)
        {
            if (value == null)
            {
                return null;
            }

            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        #endregion
    }
}
