/*
 * A do-nothing library for places with no real one: every query returns an empty result, playlist
 * creation returns the null playlist, Playlists is the null collection, and the change methods do
 * nothing. The one shared instance is reached through Instance, and the private constructor stops
 * others being made.
 */
using System;
using System.Collections.Generic;

namespace MPlayer.Common
{
	public sealed class NullMusicLibrary : IMusicLibrary
	{
		private NullMusicLibrary()
		{ }

		/// <summary>
		/// Never raised by this class.
		/// </summary>
		public event EventHandler DatabaseUpdated;

		public ICollection<ISong> Songs
		{
			// A new empty array each time; arrays are fixed-size, so adding to the returned
			// collection throws.
			get { return new ISong[] {}; }
		}


		public static NullMusicLibrary Instance
		{
			get { return _instance; }
		}

		private static readonly NullMusicLibrary _instance = new NullMusicLibrary();

		public IEnumerable<ISong> Search(SearchInfo search)
		{
			return new ISong[] { };
		}

        public IEnumerable<ISong> Search(Func<ISong, bool> predicate)
		{
			return new ISong[] {};
		}

		public IEnumerable<string> SearchTags(TagItem tag, SearchInfo search)
		{
			return new string[] { };
		}

        public IEnumerable<string> SearchTags(TagItem tag, Func<ISong, bool> predicate)
        {
            return new string[] { };
        }

		public IPlaylistCollection Playlists
		{
			get { return NullPlaylistCollection.Instance; }
		}

		public void SavePlaylist(string playlistName)
		{}

		public IPlaylist CreatePlaylist(string playlistName)
		{
			return NullPlaylist.Instance;
		}

		public void DeletePlaylist(string playlistName)
		{}

		public void SetActivePlaylist(string playlistName)
		{}

		public void SetActivePlaylist(IPlaylist playlist)
		{}

		public void LoadPlaylist(string playlistName)
		{}

		public int GetSongId(ISong song)
		{
			// Returns 0 for every song.
			return 0;
		}

		public ICollection<string> Directories
		{
			get { return new string[] {}; }
		}
	}
}
