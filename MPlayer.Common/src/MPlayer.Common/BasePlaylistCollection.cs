/*
 * Keeps named playlists in a SortedList, so enumeration and Names come out ordered by name. Lookup
 * and removal by an unknown name are quiet: the indexer returns null and Remove does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MPlayer.Common
{
    [Serializable]
	public class BasePlaylistCollection : IPlaylistCollection
	{
		#region IEnumerable<IPlaylist> Members

		public IEnumerator<IPlaylist> GetEnumerator()
		{
			return _list.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IPlaylistCollection Members

		public virtual IPlaylist this[string playlistName]
		{
			get
			{
				if (!_list.ContainsKey(playlistName))
				{
					return null;
				}
				return _list[playlistName];
			}
		}

		private readonly SortedList<string, IPlaylist> _list = new SortedList<string, IPlaylist>();

		/// <summary>
		/// SortedList.Add throws ArgumentException when the name is already present and
		/// ArgumentNullException for a null name.
		/// </summary>
		public virtual void Add(string name, IPlaylist playlist)
		{
			_list.Add(name, playlist);
		}

		public virtual IEnumerable<string> Names
		{
			get { return _list.Keys; }
		}

		public virtual void RemoveSong(ISong song)
		{
			// Removes every occurrence of the song from each playlist, through that playlist's own
			// Remove.
			foreach (var pl in _list.Values)
			{
				pl.Remove(song);
			}
		}

		public virtual void Remove(string playlistName)
		{
			if (_list.ContainsKey(playlistName))
			{
				_list.Remove(playlistName);
			}
		}

		#endregion
	}
}
