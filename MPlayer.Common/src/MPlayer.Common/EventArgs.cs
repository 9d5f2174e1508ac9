/*
 * Event argument types for IMusicPlayer events: player state, a song with its position, elapsed
 * time, an error, and a generic single value used for volume, bitrate, crossfade, repeat and
 * random.
 */
using System;

namespace MPlayer.Common
{
    public class PlayerStateEventArgs : EventArgs
    {
        public PlayerState State { get; set; }
    }

    public class SongEventArgs : EventArgs
    {
        public ISong Song { get; set; }
        /// <summary>
        /// The manager forwards this value to OnSongChanged in the same place where its snapshot
        /// passes CurrentSongPos.
        /// </summary>
        public int Position { get; set; }
    }

    public class TimeChangedEventArgs : EventArgs
    {
        public TimeSpan Time { get; set; }
    }

    public class PlayerErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }

    public class ValueEventArgs<T> : EventArgs
    {
        public T Value { get; set; }

        /// <summary>
        /// ValueEventArgs takes its value in the constructor, while the other argument types are
        /// filled through their property setters.
        /// </summary>
        public ValueEventArgs(T value)
        {
            Value = value;
        }
    }
}
