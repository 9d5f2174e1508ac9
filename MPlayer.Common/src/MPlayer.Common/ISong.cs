/*
 * Read-only song metadata: duration, tag strings and file name, plus IsNull, which Song always
 * reports as false.
 */
using System;

namespace MPlayer.Common
{
    public interface ISong
    {
        TimeSpan Time { get; }
        string Artist { get; }
        string Composer { get; }
        string Title { get; }
        string Album { get; }
        string Date { get; }
        string Genre { get; }
        string Comment { get; }
        string Track { get; }
        string FileName { get; }

        bool IsNull { get; }
    }
}
