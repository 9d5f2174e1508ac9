/*
 * A playlist tied to a MusicDatabase. It resolves a path to the database songs at or below it and
 * returns NullSong.Instance for out-of-range indexes. It also loads and saves extended M3U files.
 * Without a database it finds and loads no songs.
 */
#region References

using System;
using System.Collections.Generic;
using System.IO;
using MPlayer.Common;
using System.Linq;

#endregion

namespace MPlayer.Core.Database
{
	[Serializable]
	public class Playlist : BasePlaylist
	{
		#region Constructors


		public Playlist()
		{
		}

		public Playlist(MusicDatabase database)
		{
			_database = database;
		}

		#endregion

		#region Fields

		private readonly MusicDatabase _database;

		#endregion

		#region IPlaylist Members

		public override IEnumerable<ISong> GetSongsToAdd(string uri)
		{
			string addPattern;
			if (_database != null)
				if (!uri.StartsWith(_database.RootDirectory))
				{
					// A uri that does not begin with the root is taken as relative to it and
					// joined to it with '/'.
					addPattern = string.Concat(_database.RootDirectory, Path.AltDirectorySeparatorChar, uri.NormalizePath());
				}
				else
				{
					addPattern = uri.NormalizePath();
				}
			else
			{
				return new ISong[0];
			}

			// Appending the separator keeps a sibling such as "Rock2" from matching under "Rock".
			// The pattern itself still matches a single file exactly.
			string below = addPattern.NormalizePath() + Path.AltDirectorySeparatorChar;
			return _database.Songs.Where(song => song.FileName == addPattern || song.FileName.StartsWith(below));
		}

		#endregion

		#region IList<ISong> Members

		public override ISong this[int index]
		{
			get
			{
				if (index < 0 || index >= Count)
					return NullSong.Instance;
				return base[index];
			}
		}

		#endregion

		/// <summary>
		///   Loads from file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void LoadFromFile(string fileName)
		{
			if (!File.Exists(fileName))
				return;

			// The list is cleared only after the file is found to exist, so a missing file leaves
			// the current songs in place.
			Clear();
			try
			{
				using (var stream = new StreamReader(fileName))
				{
					while (!stream.EndOfStream)
					{
						string readLine = stream.ReadLine();
						// Lines starting with '#' are M3U directives, like the #EXTINF lines
						// SaveToFile writes. Other lines are looked up as database file names, and
						// names the database does not know are skipped.
						if (!readLine.StartsWith("#"))
						{
							var song = _database != null ? _database.GetSong(readLine) : null;
							if (song != null)
								Add(song);
						}
					}
				}
			}
			catch (FileNotFoundException)
			{
			}
			catch (DirectoryNotFoundException)
			{
			}
		}

		/// <summary>
		///   Saves to file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void SaveToFile(string fileName)
		{
			using (var stream = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
			{
				stream.WriteLine("#EXTM3U");
				foreach (var song in this)
				{
					stream.WriteLine(string.Format("#EXTINF:{0},{1}", (int)song.Time.TotalSeconds, song));
					stream.WriteLine(song.FileName);
				}
			}
		}
	}
}
