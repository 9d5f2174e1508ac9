/*
 * An always-empty playlist collection shared through Instance: it enumerates nothing, has no
 * names, returns null for any name and ignores additions and removals.
 */
using System.Collections;
using System.Collections.Generic;

namespace MPlayer.Common
{
	public sealed class NullPlaylistCollection : IPlaylistCollection
	{
		private NullPlaylistCollection()
		{}

		public static NullPlaylistCollection Instance
		{
			get { return _instance; }
		}

		private static readonly NullPlaylistCollection _instance = new NullPlaylistCollection();

		public IEnumerator<IPlaylist> GetEnumerator()
		{
			return new List<IPlaylist>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerable<string> Names
		{
			get { return new string[] {}; }
		}

		public IPlaylist this[string playlistName]
		{
			get { return null; }
		}

		/// <summary>
		/// The playlist passed in is dropped, so a later lookup by that name still returns null.
		/// </summary>
		public void Add(string name, IPlaylist playlist)
		{
		}

		public void RemoveSong(ISong song)
		{
		}

		public void Remove(string playlistName)
		{
		}
	}
}
