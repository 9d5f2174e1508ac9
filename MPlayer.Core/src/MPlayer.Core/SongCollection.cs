/*
 * Holds the library's songs in a sorted list keyed by file name, so enumeration and ids follow key
 * order. Add accepts only names ending in .mp3, .ogg or .flac and ignores duplicates. Each new
 * Song is stamped with the current time.
 */
#region References

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MPlayer.Common;

#endregion

namespace MPlayer.Core.Database
{
	[Serializable]
	internal class SongCollection : IEnumerable<ISong>
	{
		#region Constants

		private static readonly string[] MusicFileExtensions = new[] {".mp3", ".ogg", ".flac"};

		#endregion

		#region Constructors

		public SongCollection()
		{
		}

		public SongCollection(MusicDatabase database)
		{
			_database = database;
		}

		#endregion

		#region Private Fields

		private MusicDatabase _database;

		private readonly SortedList<string, ISong> _list = new SortedList<string, ISong>();

		#endregion

		#region Public Methods

		public bool Contains(string name)
		{
			return _list.ContainsKey(name);
		}

		public ISong this[string name]
		{
			// Throws KeyNotFoundException for an unknown name, so check Contains first.
			get { return _list[name]; }
		}

		public void Remove(string name)
		{
			_list.Remove(name);
		}

		#endregion

		#region IEnumerable<ISong> Members

		public IEnumerator<ISong> GetEnumerator()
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

		#region Internal Methods

		public int GetSongId(ISong song)
		{
			// The id is the file name's position in sorted key order, so adding or removing a song
			// shifts the ids after it. -1 means not found or no file name.
			if (song.FileName != null)
				return _list.Keys.IndexOf(song.FileName);

			return -1;
		}

		public void Add(string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (IsMusicFile(fileName) && !_list.ContainsKey(fileName))
			{
				_list.Add(fileName, new Song {FileName = fileName, DateAdded = DateTime.Now});
				var message = string.Format("File '{0}' added into database.", fileName);
				Def.Log.Logger.Debug(message);
			}
		}

		#endregion

		#region Private Static Methods

		private static bool IsMusicFile(string fileName)
		{
			foreach (var ext in MusicFileExtensions)
			{
				// The extension test is case-sensitive, so "song.MP3" does not count as music.
				if (fileName.EndsWith(ext))
					return true;
			}

			return false;
		}

		#endregion
	}
}
