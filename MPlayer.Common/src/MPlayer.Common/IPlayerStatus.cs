/*
 * Settable snapshot of a player's status: audio info, current song, elapsed time, shuffle, repeat,
 * volume and crossfade.
 */
using System;

namespace MPlayer.Common
{
    public interface IPlayerStatus
    {
        IAudioInfo AudioInfo { get; set; }
        ISong Song { get; set; }
        TimeSpan ElapsedTime { get; set; }
        bool Shuffle { get; set; }
        bool Repeat { get; set; }
        int Volume { get; set; }
        int CrossFade { get; set; }
    }
}
