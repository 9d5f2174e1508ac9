/*
 * A song library: all songs and directories, searches by SearchInfo or by predicate that return
 * songs or tag strings, playlist creation, deletion and activation by name or instance, song ids,
 * and a DatabaseUpdated event.
 */
using System;
using System.Collections.Generic;

namespace MPlayer.Common
{
    public interface IMusicLibrary
    {
        ICollection<ISong> Songs { get; }

        IEnumerable<ISong> Search(SearchInfo search);

        IEnumerable<ISong> Search(Func<ISong, bool> predicate);

        /// <summary>
        /// Unlike Search, these overloads return strings for the given TagItem rather than songs.
        /// </summary>
        IEnumerable<string> SearchTags(TagItem tag, SearchInfo search);

        IEnumerable<string> SearchTags(TagItem tag, Func<ISong, bool> predicate);

        IPlaylistCollection Playlists { get; }

        IPlaylist CreatePlaylist(string playlistName);

        void DeletePlaylist(string playlistName);

        void SetActivePlaylist(string playlistName);

        void SetActivePlaylist(IPlaylist playlist);

        ICollection<string> Directories { get; }

        int GetSongId(ISong song);

        event EventHandler DatabaseUpdated;
    }
}
