/*
 * Supplies the query side of a music library on top of an abstract song collection, leaving
 * storage, playlists and directories to subclasses. Song searches filter Songs by a predicate or a
 * SearchInfo and sort by file name. Tag searches project each matching song to one tag value, drop
 * duplicates and sort the values. Subclasses call OnDatabaseUpdated after changing their data so
 * DatabaseUpdated listeners hear of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MPlayer.Common
{
	public abstract class BaseMusicLibrary : IMusicLibrary
	{
		public abstract ICollection<ISong> Songs { get; }

		public event EventHandler DatabaseUpdated;

        /// <summary>
        /// Returns a lazy query: the predicate runs against Songs each time the result is
        /// enumerated, not when this method returns.
        /// </summary>
        public virtual IEnumerable<ISong> Search(Func<ISong, bool> predicate)
		{
			return Songs.Where(predicate)
				.OrderBy(song => song.FileName);
		}

		public virtual IEnumerable<ISong> Search(SearchInfo search)
		{
			var result = this.Songs
				.Where(song => search.Match(song))
				.OrderBy(song => song.FileName);
			// ToArray evaluates at call time, so later changes to Songs don't show in the returned
			// sequence, unlike the predicate overload.
			return result.ToArray();
		}

		public virtual IEnumerable<string> SearchTags(TagItem tag, SearchInfo search)
		{
			IEnumerable<ISong> songs = Songs;

			// An empty SearchInfo skips the filter; its Match would return true for every song
			// anyway.
			if (!search.IsEmpty)
				songs = songs
					.Where(search.Match);

			IEnumerable<string> res = songs
					.Select(song => song.GetSongTag(tag))
					.Distinct();
			// Filtering after Distinct still yields each non-empty value once; e.g. tags "Rock",
			// "", "Rock" give "Rock" with the flag set and "", "Rock" without it.
			if (search.ExcludeEmptyStrings)
				res = res.Where(str => !string.IsNullOrEmpty(str));

			return res.OrderBy(tagValue => tagValue).ToArray();
		}

        public virtual IEnumerable<string> SearchTags(TagItem tag, Func<ISong, bool> predicate)
        {
            // A null predicate means no filter, so the tag value of every song is included.
            if (predicate == null)
                return this.Songs
                    .Select(song => song.GetSongTag(tag))
                    .Distinct()
                    .OrderBy(tagValue => tagValue)
                    .ToArray();

            return this.Songs
                .Where(predicate)
                .Select(song => song.GetSongTag(tag))
                .Distinct()
                .OrderBy(tagValue => tagValue)
                .ToArray();
        }

		/// <summary>
		/// Subclasses call this once their underlying data has changed.
		/// </summary>
		protected void OnDatabaseUpdated()
		{
			DatabaseUpdated.Fire(this);
		}

		public abstract void SetActivePlaylist(IPlaylist playlist);

		public abstract ICollection<string> Directories { get; }

		public abstract int GetSongId(ISong song);

		public abstract IPlaylist CreatePlaylist(string playlistName);

		public abstract void DeletePlaylist(string playlistName);

		public abstract void SetActivePlaylist(string playlistName);

		public abstract IPlaylistCollection Playlists { get; }
	}
}
