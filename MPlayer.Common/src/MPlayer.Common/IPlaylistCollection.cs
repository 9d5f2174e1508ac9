/*
 * Playlists kept by name: enumerable, looked up and removed by name, added with a name, plus a
 * RemoveSong method taking a song.
 */
using System.Collections.Generic;

namespace MPlayer.Common
{
    public interface IPlaylistCollection : IEnumerable<IPlaylist>
    {
        IEnumerable<string> Names { get; }
        IPlaylist this[string playlistName] { get; }

        void Add(string name, IPlaylist playlist);

        void RemoveSong(ISong song);

        void Remove(string playlistName);
    }
}
