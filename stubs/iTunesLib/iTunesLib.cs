// Stand-in for the iTunes application's COM interface (iTunesLib), only what iTunesClient calls.
// Its one playlist is a file of the user's that the environment variable ITUNES_PLAYLIST names:
// a music file a line (lines starting with '#' are left out), whose tags TagLibSharp reads.
// Like iTunes itself it is one application for all its clients; play state and position run on a clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace iTunesLib
{
    public enum ITPlayerState
    {
        ITPlayerStateStopped,
        ITPlayerStatePlaying,
        ITPlayerStateFastForward,
        ITPlayerStateRewind
    }

    public delegate void _IiTunesEvents_OnPlayerPlayEventEventHandler(object iTrack);

    public delegate void _IiTunesEvents_OnPlayerStopEventEventHandler(object iTrack);

    public delegate void _IiTunesEvents_OnSoundVolumeChangedEventEventHandler(int newVolume);

    public interface IITTrack
    {
        string Name { get; }
        string Artist { get; }
        string Album { get; }
        string Comment { get; }
        string Genre { get; }
        int Duration { get; }
        int TrackNumber { get; }
        int Year { get; }
        int PlayOrderIndex { get; }
        void Play();
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        IITTrack this[int index] { get; }
    }

    public interface IITPlaylist
    {
        string Name { get; }
        IITTrackCollection Tracks { get; }
    }

    /// <summary>
    /// Unlike iTunes, which plays audio and moves to the next track by itself, this class plays
    /// nothing. Tracks advance only when a member calls Update, so OnPlayerPlayEvent for a
    /// following track is raised late, on whatever call comes next, and possibly several tracks at
    /// once.
    /// </summary>
    public class iTunesAppClass
    {
        private static readonly object Lock = new object();
        private static string _loaded;
        private static Playlist _playlist = new Playlist(new List<Track>());
        private static int _current;
        private static bool _playing;
        private static int _volume = 100;
        private static readonly Stopwatch Clock = new Stopwatch();
        private static int _startSeconds;
        private static _IiTunesEvents_OnPlayerPlayEventEventHandler _play;
        private static _IiTunesEvents_OnPlayerStopEventEventHandler _stop;
        private static _IiTunesEvents_OnSoundVolumeChangedEventEventHandler _volumeChanged;

        public event _IiTunesEvents_OnPlayerPlayEventEventHandler OnPlayerPlayEvent
        {
            add { lock (Lock) _play += value; }
            remove { lock (Lock) _play -= value; }
        }

        public event _IiTunesEvents_OnPlayerStopEventEventHandler OnPlayerStopEvent
        {
            add { lock (Lock) _stop += value; }
            remove { lock (Lock) _stop -= value; }
        }

        public event _IiTunesEvents_OnSoundVolumeChangedEventEventHandler OnSoundVolumeChangedEvent
        {
            add { lock (Lock) _volumeChanged += value; }
            remove { lock (Lock) _volumeChanged -= value; }
        }

        public ITPlayerState PlayerState
        {
            // Only Playing or Stopped is ever reported, whereas iTunes also reports FastForward
            // and Rewind while seeking.
            get { lock (Lock) return Update() && _playing ? ITPlayerState.ITPlayerStatePlaying : ITPlayerState.ITPlayerStateStopped; }
        }

        /// <summary>Position in the current track, in seconds.</summary>
        public int PlayerPosition
        {
            get { lock (Lock) return Update() ? Position : 0; }
            set { lock (Lock) if (Update()) Jump(Math.Max(0, Math.Min(value, _playlist.Items[_current].Duration))); }
        }

        public int SoundVolume
        {
            get { return _volume; }
            set
            {
                _volume = Math.Max(0, Math.Min(100, value));
                _volumeChanged?.Invoke(_volume);
            }
        }

        public IITPlaylist CurrentPlaylist
        {
            get { lock (Lock) return Update() ? _playlist : null; }
        }

        public IITTrack CurrentTrack
        {
            get { lock (Lock) return Update() ? _playlist.Items[_current] : null; }
        }

        public void Play()
        {
            lock (Lock) if (Update() && !_playing) Start(_current, Position);
        }

        public void PlayPause()
        {
            lock (Lock)
            {
                if (!Update()) return;
                if (_playing) Pause(Position);
                else Start(_current, Position);
            }
        }

        public void Stop()
        {
            lock (Lock) if (Update()) Pause(0);
        }

        public void NextTrack()
        {
            lock (Lock) if (Update()) Change(_current + 1 < _playlist.Items.Count ? _current + 1 : 0);
        }

        public void PreviousTrack()
        {
            lock (Lock) if (Update()) Change(_current > 0 ? _current - 1 : 0);
        }

        private static int Position
        {
            get { return _startSeconds + (int)Clock.Elapsed.TotalSeconds; }
        }

        private static void Jump(int seconds)
        {
            _startSeconds = seconds;
            Clock.Restart();
            if (!_playing) Clock.Stop();
        }

        internal static void Start(int index, int seconds)
        {
            _current = index;
            _playing = true;
            Jump(seconds);
            var track = _playlist.Items[index];
            _play?.Invoke(track);
        }

        private static void Pause(int seconds)
        {
            _playing = false;
            Jump(seconds);
            var track = _playlist.Items[_current];
            _stop?.Invoke(track);
        }

        private static void Change(int index)
        {
            if (_playing) Start(index, 0);
            else { _current = index; Jump(0); }
        }

        /// <summary>Reads the playlist when its file changes and runs the clock: true while there is one.</summary>
        private static bool Update()
        {
            var file = Environment.GetEnvironmentVariable("ITUNES_PLAYLIST");
            if (file != _loaded)
            {
                _loaded = file;
                _playlist = new Playlist(file != null && File.Exists(file) ? Read(file) : new List<Track>());
                _current = 0;
                _playing = false;
                Jump(0);
            }

            while (_playing && _playlist.Items.Count > 0 && Position >= _playlist.Items[_current].Duration)
            {
                if (_current + 1 < _playlist.Items.Count) Start(_current + 1, 0);
                else Pause(0);
            }

            return _playlist.Items.Count > 0;
        }

        private static List<Track> Read(string file)
        {
            return File.ReadAllLines(file)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#") && File.Exists(line))
                .Select((path, index) => new Track(path, index + 1))
                .ToList();
        }

        private class Playlist : IITPlaylist, IITTrackCollection
        {
            internal readonly List<Track> Items;

            internal Playlist(List<Track> items)
            {
                Items = items;
            }

            /// <summary>
            /// This is a fixed name, where iTunes gives the playlist's own name.
            /// </summary>
            public string Name { get { return "Library"; } }
            public IITTrackCollection Tracks { get { return this; } }
            public int Count { get { return Items.Count; } }
            public IITTrack this[int index] { get { return Items[index - 1]; } }
            public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
        }

        private class Track : IITTrack
        {
            internal Track(string path, int playOrderIndex)
            {
                PlayOrderIndex = playOrderIndex;
                using (var file = TagLib.File.Create(path))
                {
                    Name = file.Tag.Title ?? Path.GetFileNameWithoutExtension(path);
                    Artist = file.Tag.FirstPerformer;
                    Album = file.Tag.Album;
                    Comment = file.Tag.Comment;
                    Genre = file.Tag.FirstGenre;
                    Duration = (int)file.Properties.Duration.TotalSeconds;
                    TrackNumber = (int)file.Tag.Track;
                    Year = (int)file.Tag.Year;
                }
            }

            public string Name { get; private set; }
            public string Artist { get; private set; }
            public string Album { get; private set; }
            public string Comment { get; private set; }
            public string Genre { get; private set; }
            public int Duration { get; private set; }
            public int TrackNumber { get; private set; }
            public int Year { get; private set; }
            public int PlayOrderIndex { get; private set; }

            public void Play()
            {
                lock (Lock) Start(PlayOrderIndex - 1, 0);
            }
        }
    }
}
