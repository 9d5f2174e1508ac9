/*
 * Controls a running Winamp instance through the player abstraction by sending window messages to
 * its main window and polling its state. WinampClient forwards playback calls to the static
 * WinampApi. After Connect, a one-shot timer runs UpdateStatus 250 ms after the previous poll
 * finishes. Each poll builds a WinampStatus snapshot, compares it with the last one and raises the
 * base change events for the fields that differ. Playlist titles are read from Winamp's process
 * memory at construction and again when the state leaves Unknown. WinampApi keeps one shared
 * window handle; commands sent while that handle is zero are dropped.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Text;
using MPlayer.Common;
using Def.Log;

namespace WinampClient
{
    /// <summary>
    /// Winamp's list is only mirrored from the running player, so adding songs by URI throws
    /// NotSupportedException.
    /// </summary>
    class WinampPlaylist : BasePlaylist
    {
        public override System.Collections.Generic.IEnumerable<ISong> GetSongsToAdd(string uri)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Snapshot of one poll. WinampApi.GetStatus fills only State, SongId, ElapsedTime, Volume and
    /// Bitrate; the other fields keep their defaults, so AudioInfo stays null and compares equal
    /// across snapshots.
    /// </summary>
    public struct WinampStatus
    {
        public IAudioInfo AudioInfo { get; set; }

        public PlayerState State { get; set; }

        public int SongId { get; set; }

        public int ElapsedTime { get; set; }

        public bool Shuffle { get; set; }

        public bool Repeat { get; set; }

        public int Volume { get; set; }

        public int CrossFade { get; set; }

        public bool Random { get; set; }

        public int Bitrate { get; set; }

        /// <summary>
        /// Field-by-field comparison; UpdateStatus uses it to skip all event work when nothing
        /// changed since the last poll.
        /// </summary>
        public bool Equals(WinampStatus other)
        {
            return Equals(other.AudioInfo, AudioInfo) && Equals(other.State, State) && other.SongId == SongId && other.ElapsedTime == ElapsedTime && other.Shuffle.Equals(Shuffle) && other.Repeat.Equals(Repeat) && other.Volume == Volume && other.CrossFade == CrossFade && other.Random.Equals(Random) && other.Bitrate == Bitrate;
        }

        public override bool Equals(object obj)
        {
            // Null or any other type returns false, so a boxed snapshot only ever equals another
            // WinampStatus.
            if (!(obj is WinampStatus))
            {
                return false;
            }
            var winampStatus = (WinampStatus)obj;
            return Equals(winampStatus);
        }

        public override int GetHashCode()
        {
            // Multiply-by-397-and-xor combining; unchecked lets the multiplications wrap on
            // overflow instead of throwing.
            unchecked
            {
                var hashCode = (AudioInfo != null ? AudioInfo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ State.GetHashCode();
                hashCode = (hashCode * 397) ^ SongId;
                hashCode = (hashCode * 397) ^ ElapsedTime;
                hashCode = (hashCode * 397) ^ Shuffle.GetHashCode();
                hashCode = (hashCode * 397) ^ Repeat.GetHashCode();
                hashCode = (hashCode * 397) ^ Volume;
                hashCode = (hashCode * 397) ^ CrossFade;
                hashCode = (hashCode * 397) ^ Random.GetHashCode();
                hashCode = (hashCode * 397) ^ Bitrate;
                return hashCode;
            }
        }
    }

    public class WinampClient : BaseMusicPlayer
    {
        #region Privates

        /// <summary>
        /// One-shot timer, re-armed after each tick; access is guarded by _timerLock because ticks
        /// run on thread-pool threads while Connect, Disconnect and Dispose run on the caller's
        /// thread.
        /// </summary>
        private Timer _timer;

        private readonly object _timerLock = new object();

        /// <summary>
        /// Last snapshot seen; starts as the default struct, so the first successful poll differs
        /// from it and raises events for every non-default field.
        /// </summary>
        private WinampStatus _status;

        /// <summary>
        /// Delay in milliseconds between the end of one poll and the start of the next.
        /// </summary>
        private int _updateTimerPeriod = 250;

        private ISong _currentSong = NullSong.Instance;

        private IPlaylist _playlist = new WinampPlaylist();

        #endregion

        #region Constructors

        /// <summary>
        /// Construction already queries Winamp, and if no Winamp window exists the playlist stays
        /// empty.
        /// </summary>
        public WinampClient()
        {
            UpdatePlaylist();
        }

        #endregion

        /// <summary>
        /// Rebuilds the mirror from scratch: each title from WinampApi.GetPlaylist becomes a Song
        /// holding only its Title, then listeners are notified once.
        /// </summary>
        private void UpdatePlaylist()
        {
            _playlist.Clear();
            foreach (var song in WinampApi.GetPlaylist())
            {
                _playlist.Add(new Song {Title = song});
            }
            OnPlaylistChanged();
        }

        #region BaseMusicPlayer implementation

        public override ISong CurrentSong
        {
            get { return _currentSong; }
            // Assignments are ignored; the value comes only from _currentSong, which
            // UpdateCurrentSong replaces.
            protected set { }
        }

        public override IPlaylist Playlist
        {
            get { return _playlist; }
        }

        public override void Play()
        {
            WinampApi.Play();
        }

        public override void Pause()
        {
            WinampApi.Pause();
        }

        /// <summary>
        /// Winamp's pause command toggles, so the current State is checked first: Playing with true
        /// pauses, Paused with false resumes, and every other combination does nothing.
        /// </summary>
        public override void Pause(bool state)
        {
            switch (State)
            {
                case PlayerState.Playing: if (state) Pause();
                return;
                case PlayerState.Paused: if (!state) Play();
                return;
            }
        }

        public override void Stop()
        {
            WinampApi.Stop();
        }

        public override void Next()
        {
            WinampApi.NextTrack();
        }

        public override void Previous()
        {
            WinampApi.PreviousTrack();
        }

        protected override void SetRepeat(bool state)
        {
        }

        protected override void SetRandom(bool state)
        {
        }

        /// <summary>
        /// Leaving Unknown means a Winamp window was found, so the playlist is reloaded then;
        /// entering Playing while the current song's text is null or empty fetches the song name.
        /// </summary>
        protected override void SetState(PlayerState state)
        {
            if (State.Equals(PlayerState.Unknown) && !state.Equals(PlayerState.Unknown))
            {
                UpdatePlaylist();
            }
            if (state == PlayerState.Playing && String.IsNullOrEmpty(_currentSong.ToString()))
            {
                UpdateCurrentSong();
            }
        }

        protected override void SetCrossFade(int value)
        {
            throw new NotSupportedException();
        }

        protected override void SetVolume(int value)
        {
            // Maps a 0-100 percentage onto Winamp's 0-255 range with integer division, e.g. 50
            // becomes 12750 / 255 = 50? no: 50 * 255 = 12750, / 100 = 127.
            WinampApi.SetVolume((byte)((value * 255) / 100));
        }

        public override void Seek(int time)
        {
            // Seconds are converted to milliseconds, e.g. 90 becomes 90000.
            WinampApi.JumpToTime(time * 1000); // in milliseconds
        }

        public override void Seek(int id, int time)
        {
            // SetPlaylistPos also starts playback, so the seek lands in the newly selected song.
            WinampApi.SetPlaylistPos(id);
            Seek(time);
        }

        public override void Dispose()
        {
            // Stops and releases the timer under the lock so a tick in flight cannot re-arm it;
            // Disconnect then finds it already null.
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _timer.Dispose();
                    _timer = null;
                }
            }
            Disconnect();
        }

        #endregion

        #region IServer implementation

        public override string Name
        {
            get { return "Winamp"; }
        }

        public override void Connect()
        {
            lock (_timerLock)
            {
                // A repeated Connect replaces the old timer rather than running two polling loops.
                if (_timer != null) _timer.Dispose();
                _timer = new Timer(TimerTick);
                // Due time 250 ms with Infinite period makes a single tick; TimerTick schedules
                // the next one.
                _timer.Change(_updateTimerPeriod, Timeout.Infinite);
            }
            IsConnected = true;
        }

        public override void Disconnect()
        {
            // Cleared before the timer goes away; once _timer is null, a tick still running will
            // not re-arm it.
            IsConnected = false;
            lock (_timerLock)
            {
                if (_timer != null) _timer.Dispose();
                _timer = null;
            }
        }

        #endregion

        #region Logic

        public bool IsConnected { get; private set; }

        #endregion

        #region Timer

        /// <summary>
        /// Re-arming only after UpdateStatus returns means polls never overlap, however slow Winamp
        /// is to answer.
        /// </summary>
        private void TimerTick(Object state)
        {
            UpdateStatus();
            lock (_timerLock)
            {
                if (_timer != null) _timer.Change(_updateTimerPeriod, Timeout.Infinite);
            }
        }

        #endregion

        #region Update status

        /// <summary>
        /// Any exception from the Winamp calls or event handlers is logged and forwarded through
        /// OnErrorRaised instead of escaping the timer thread, so polling keeps going.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                var status = WinampApi.GetStatus();

                if (!_status.Equals(status))
                {
                    // The song is refreshed before the state change is published, so handlers
                    // reacting to State see the new current song.
                    if (_status.SongId != status.SongId)
                    {
                        UpdateCurrentSong();
                    }
                    if (_status.State != status.State)
                    {
                        State = status.State;
                    }
                    if (!_status.ElapsedTime.Equals(status.ElapsedTime))
                    {
                        OnTimeChanged(TimeSpan.FromMilliseconds(status.ElapsedTime));
                    }
                    if (_status.Random != status.Random)
                    {
                        OnRandomChanged(status.Random);
                    }
                    if (_status.Repeat != status.Repeat)
                    {
                        OnRepeatChanged(status.Repeat);
                    }
                    if (_status.Volume != status.Volume)
                    {
                        OnVolumeChanged(status.Volume);
                    }
                    if (_status.Bitrate != status.Bitrate)
                    {
                        OnBitrateChanged(status.Bitrate);
                    }

                    // Stored only after all events fired, so the next poll diffs against this
                    // snapshot.
                    _status = status;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                OnErrorRaised(ex);
            }
        }

        /// <summary>
        /// Compares by title only; a new Song is built only when the window title text changed. The
        /// length goes through TimeSpan.FromSeconds, and the 1-based position becomes 0-based, e.g.
        /// playlist position 3 gives id 2.
        /// </summary>
        private void UpdateCurrentSong()
        {
            var songName = WinampApi.GetCurrentSongName();
            if (_currentSong.ToString() != songName)
            {
                _currentSong = new Song {Title = songName, Time = TimeSpan.FromSeconds(WinampApi.GetSongLength())};
                int id = WinampApi.GetPlaylistPosition() - 1;
                OnSongChanged(_currentSong, id);
            }
        }
        #endregion
    }

    public static class WinampApi
    {
        /// <summary>
        /// Window class name passed to FindWindow to locate the Winamp main window.
        /// </summary>
        private const string WinampWindowName = "Winamp v1.x";
        #region Messages

        // O dificultate pe windows o reprezinta mesajele. Care e definit, care nu e si care e valoarea 

        // Send generic command to winamp
        private const int WM_COMMAND = 0x111;

        // Send extended command to winamp
        private const int WM_WA_IPC = 0x400;
        #endregion
    #region Commands
    // Before messing with the following windows mesages 
    // don't forget the the Winamp Engine has 2 main structures 
    //    - the Main Engine 
    //    - the Playlist Editor
    // so if you trigger (for example) WA_STOP that means the Main Engine 
    // (not the playlist editor) will be put to a Stop state.


    // for play know commands consider the playlist editor.
    // All play know comands have a sister with the _SHIFT appended.
    // That's the same thing except the Playlist Editor will scroll to 
    // show the selected song 

    // Main UI
    private const int WA_NOTHING = 0;          // no command

    // backward handling
    private const int WA_PREVTRACK = 40044;    // play previous song  
    private const int WA_PLAY = 40045;         // play current song
    private const int WA_PAUSE = 40046;        // pause/unpause the song
    private const int WA_STOP = 40047;         // stop the current song
    private const int WA_NEXTTRACK = 40048;    // play next song

    // volume
    private const int WA_VOLUMEUP = 40058;     // turn the volume up
    private const int WA_VOLUMEDOWN = 40059;   // turn the volume down

    // 5 sec jumping - backward
    private const int WINAMP_BUTTON1_SHIFT = 40144;
    private const int WINAMP_BUTTON4_SHIFT = 40147;
    private const int WINAMP_BUTTON5_SHIFT = 40148;

    // play the first song - start of the playlist
    private const int WINAMP_BUTTON1_CTRL = 40154;
    #endregion

    #region IPCMessages

    // Send these messages to the winamp window with SendMessage()

    private const int IPC_ISPLAYING = 104;		// return 1 if playing, 3 if paused, 0 if not playing
    /// <summary>
    /// GetVersion keeps only the bits above the low 12, e.g. 0x2932 &gt;&gt; 12 gives "2".
    /// </summary>
    private const int IPC_GETVERSION = 0;		// returns Winamp version (ie 0x2932)

    private const int IPC_DELETE = 101;			// deletes current playlist

    private const int IPC_GETOUTPUTTIME = 105;		// returns song position in ms, returns -1 if invalid

    private const int IPC_JUMPTOTIME = 106;		// jumps to specified position in song (specified in ms!)
    // length is specified by IPC_GETOUTPUTTIME too

    private const int IPC_SETPLAYLISTPOS = 121;	// sets playlist position to (position)

    // use -666 to query the volume

    private const int IPC_SETVOLUME = 122;		// sets volume (0-255)
    private const int IPC_GETLISTLENGTH = 124;		// returns length of playlist
    private const int IPC_GETLISTPOS = 125;		// returns playlist position
    // Gets the sample rate info (IPC_GETINFO with special data objects,
    //  these are 0 = sample rate, 1 = bitrate, 2 = channels)
    private const int IPC_GETINFO = 126;		// 0/1 for sr/bitrate,  2 for nch
    private const int IPC_GETPLAYLISTTITLE = 212;	// gets index->title for specified playlist item

    #endregion

    /// <summary>
    /// Shared Winamp window handle; refreshed only by the static constructor and by every
    /// GetStatus, so a Winamp started later is found on the next poll.
    /// </summary>
    private static IntPtr _handle;

    static WinampApi()
    {
        _handle = IntPtr.Zero;
        UpdateHandle();
    }

    private static void SendCommand(int command)
    {
        if (_handle != IntPtr.Zero)
        {
            NativeMethods.SendMessageA(_handle, WM_COMMAND, command, 0);
        }
    }

    /// <summary>
    /// Returns -1 without sending when no window is known; the getters below read -1 as not
    /// available.
    /// </summary>
    private static int SendIpcCommand(int param1, uint param2)
    {
        return _handle != IntPtr.Zero ? NativeMethods.SendMessageA(_handle, WM_WA_IPC, param1, param2) : -1;
    }

    public static void Play()
    {
        SendCommand(WA_PLAY);
    }

    public static void Stop()
    {
        SendCommand(WA_STOP);
    }

    public static void Pause()
    {
        SendCommand(WA_PAUSE);
    }

    public static void NextTrack()
    {
        SendCommand(WA_NEXTTRACK);
    }

    public static void PreviousTrack()
    {
        SendCommand(WA_PREVTRACK);
    }

    public static void Forward5Seconds()
    {
        SendCommand(WINAMP_BUTTON5_SHIFT);
    }

    public static void Back5Seconds()
    {
        SendCommand(WINAMP_BUTTON1_SHIFT);
    }

    public static void StartOfPlaylist()
    {
        SendCommand(WINAMP_BUTTON1_CTRL);
    }

    public static void VolumeUp()
    {
        SendCommand(WA_VOLUMEUP);
    }

    public static void VolumeDown()
    {
        SendCommand(WA_VOLUMEDOWN);
    }

    public static void FadeOutStop()
    {
        SendCommand(WINAMP_BUTTON4_SHIFT);
    }

    /// <summary>
    /// Parses the main window caption, e.g. "3. A - B - Winamp": "- Winamp" is at index 9, cutting
    /// before the preceding space leaves "3. A - B", and dropping through the ". " plus Trim gives
    /// "A - B". A caption without "- Winamp" after its start yields an empty string. It searches
    /// for the window itself rather than using _handle.
    /// </summary>
    public static string GetCurrentSongName()
    {
        string songTitle = string.Empty;
        IntPtr handle = NativeMethods.FindWindow(WinampWindowName, null);

        if (handle != IntPtr.Zero)
        {
            int length = NativeMethods.GetWindowTextLength(handle);
            var builder = new StringBuilder(length + 1);
            NativeMethods.GetWindowText(handle, builder, builder.Capacity);

            songTitle = builder.ToString();
            int pos = songTitle.LastIndexOf("- Winamp");

            if (pos > 0)
            {
                songTitle = songTitle.Substring(0, pos - 1);
                pos = songTitle.IndexOf(". ");
                if (pos > 0)
                {
                    songTitle = songTitle.Substring(pos + 1);
                }
            }
            else
            {
                songTitle = string.Empty;
            }
        }

        return songTitle.Trim();
    }

    /// <summary>
    /// Reads a fixed 256-byte block at an address inside Winamp's process, decodes it with the
    /// system default code page and cuts at the first NUL. A failed read gives an empty string; no
    /// NUL keeps the whole decoded block.
    /// </summary>
    private static string ReadStringFromWinampMemory(int winampMemoryAddress, IntPtr handle)
    {
        string value = String.Empty;
        var bytes = new byte[0x100];
        uint bytesread = 0;
        var winampAddress = new IntPtr(winampMemoryAddress);
        if (NativeMethods.ReadProcessMemory(handle, winampAddress, bytes, 0x100, ref bytesread))
        {
            value = Encoding.Default.GetString(bytes);
            int position = value.IndexOf('\0');
            if (position >= 0)
            {
                return value.Substring(0, position);
            }
        }
        return value;
    }

    /// <summary>
    /// Each IPC_GETPLAYLISTTITLE reply is an address in Winamp's own memory, so the titles are read
    /// through a process handle rather than returned by the message. Only the first process named
    /// Winamp is used, and a missing window or process gives an empty array.
    /// </summary>
    public static string[] GetPlaylist()
    {
        // Get the Winamp Playlist Class
        IntPtr hWndWinamp = NativeMethods.FindWindow(WinampWindowName, null);
        if (hWndWinamp == IntPtr.Zero)
        {
            // Handle null pointer
            return new string[0];
        }

        // Get the Winamp Process
        Process winampProcess;
        try
        {
            var processes = Process.GetProcessesByName("Winamp");
            if (processes.Length > 0)
            {
                winampProcess = processes[0];
            }
            else
            {
                return new string[0];
            }
        }
        catch (InvalidOperationException)
        {
            return new string[0];
        }

        // Open it up for reading
        IntPtr hWinampMemoryHandle = NativeMethods.OpenProcess(0x10, false, (uint)winampProcess.Id);

        // Read the songs!
        int playlistLength = NativeMethods.SendMessage(hWndWinamp, WM_WA_IPC, 0, IPC_GETLISTLENGTH);
        var winampPlaylist = new string[playlistLength];
        for (int i = 0; i < playlistLength; i++)
        {
            // The item index goes in as the message data and the IPC code as the second parameter,
            // matching SendIpcCommand's order.
            winampPlaylist[i] = ReadStringFromWinampMemory(NativeMethods.SendMessage(hWndWinamp, WM_WA_IPC, i, IPC_GETPLAYLISTTITLE), hWinampMemoryHandle);
        }
        NativeMethods.CloseHandle(hWinampMemoryHandle);
        winampProcess.Dispose();

        // done!
        return winampPlaylist;
    }

    public static PlayerState GetState()
    {
        // Any reply other than 0, 1 or 3, including -1 when no window is known, maps to Unknown.
        int state = SendIpcCommand(0, IPC_ISPLAYING);
        switch (state)
        {
            case 0: return PlayerState.Stopped;
            case 1: return PlayerState.Playing;
            case 3: return PlayerState.Paused;
            default: return PlayerState.Unknown;
        }
    }

    public static int GetSongPosition()
    {
        int position = SendIpcCommand(0, IPC_GETOUTPUTTIME);
        // -1 or any other non-positive reply becomes 0.
        return position > 0 ? position : 0;
    }

    public static int GetSongLength()
    {
        // Same IPC code as the position; data value 1 asks for the song length, which
        // UpdateCurrentSong treats as seconds.
        return SendIpcCommand(1, IPC_GETOUTPUTTIME);
    }

    public static int GetSongSampleRate()
    {
        return SendIpcCommand(0, IPC_GETINFO);
    }

    public static int GetSongBitRate()
    {
        return SendIpcCommand(1, IPC_GETINFO);
    }

    public static int GetSongChannels()
    {
        return SendIpcCommand(2, IPC_GETINFO);
    }

    public static int GetPlaylistPosition()
    {
        int position = SendIpcCommand(0, IPC_GETLISTPOS);
        // Winamp's position is made 1-based only when the playlist has items, e.g. raw 2 in a
        // 5-item list gives 3; an empty list returns the raw value.
        return GetPlaylistLength() < 1 ? position : position + 1;
    }

    public static int GetPlaylistLength()
    {
        return SendIpcCommand(0, IPC_GETLISTLENGTH);
    }

    public static void SetVolume(byte volume)
    {
        SendIpcCommand(volume, IPC_SETVOLUME);
    }

    public static int GetVolume()
    {
        // Data value -666 on the set-volume code queries the current 0-255 volume instead of
        // changing it.
        return SendIpcCommand(-666, IPC_SETVOLUME);
    }

    public static void JumpToTime(int time)
    {
        SendIpcCommand(time, IPC_JUMPTOTIME);
    }

    /// <summary>
    /// Selects the item and then sends Play, so Seek(id, time) always starts playback.
    /// </summary>
    public static void SetPlaylistPos(int id)
    {
        SendIpcCommand(id, IPC_SETPLAYLISTPOS);
        Play();
    }

    public static void ClearPlaylist()
    {
        SendIpcCommand(0, IPC_DELETE);
    }

    public static string GetVersion()
    {
        int version = SendIpcCommand(0, IPC_GETVERSION);
        return String.Format("{0}", version >> 12);
    }

    public static WinampStatus GetStatus()
    {
        var status = new WinampStatus();
        // The handle is looked up again on every poll, so Winamp closing or restarting is noticed;
        // without a window the snapshot is Unknown with zeroed fields.
        UpdateHandle();

        if (_handle != IntPtr.Zero)
        {
            status.ElapsedTime = GetSongPosition();
            status.State = GetState();
            status.SongId = GetPlaylistPosition();
            // Converts 0-255 back to a percentage with integer division, e.g. 127 gives 12700 /
            // 255 = 49.
            status.Volume = (byte)((GetVolume() * 100) / 255);
            status.Bitrate = GetSongBitRate();
        }
        else
        {
            status.State = PlayerState.Unknown;
        }
        return status;
    }

    public static void UpdateHandle()
    {
        _handle = NativeMethods.FindWindow(WinampWindowName, null);
    }
}
}
