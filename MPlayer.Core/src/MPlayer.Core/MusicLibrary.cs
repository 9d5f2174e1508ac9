#region References

using System;
using System.Collections.Generic;
using MPlayer.Common;
using MPlayer.Core.Database;

#endregion

namespace MPlayer.Core
{
	/// <summary>
	///   Music database holding informatin about songs, playlists etc.
	/// </summary>
	[Serializable]
	public class MusicLibrary : BaseMusicLibrary, IDisposable
	{
		#region Private Fields

		private readonly MusicDatabase _database;
		private bool _isDisposed;

		#endregion

		/// <summary>
		///   Initializes a new instance of the <see cref="MusicLibrary" /> class.
		/// </summary>
		/// <param name="rootDirectory">The root directory of the music library.</param>
		/// <param name="databaseFile">the database information about the</param>
		public MusicLibrary(string rootDirectory, string databaseFile)
		{
			if (rootDirectory == null)
				throw new ArgumentNullException("rootDirectory");

			// The path is normalized before the database gets it, so that root-relative prefix
			// checks match.
			rootDirectory = rootDirectory.NormalizePath();
			_database = MusicDatabase.Create(rootDirectory, databaseFile);

			// Subscribe before UpdateSongInfo so that updates raised during that call already
			// reach OnDatabaseUpdated.
			_database.DatabaseUpdated += DatabaseUpdatedHandler;
			_database.UpdateSongInfo();
		}

		#region Event Handlers

		private void DatabaseUpdatedHandler(object sender, EventArgs e)
		{
			OnDatabaseUpdated();
		}

		#endregion

		#region IContentLibrary Members

		#region Public Properties

		public override ICollection<ISong> Songs
		{
			get { return _database.Songs; }
		}

		#endregion

		public override void SetActivePlaylist(string playlistName)
		{
			_database.SetActivePlaylist(playlistName);
		}

		#region Public Properties

		/// <summary>
		/// Copies the songs into the active playlist. The argument object itself is not kept.
		/// </summary>
		public override void SetActivePlaylist(IPlaylist playlist)
		{
			Playlist.Clear();
			Playlist.AddRange(playlist);
		}

		public override ICollection<string> Directories
		{
			get { return _database.Directories; }
		}

		#endregion

		public override int GetSongId(ISong song)
		{
			return _database.GetSongId(song);
		}

		public override IPlaylistCollection Playlists
		{
			get { return _database.Playlists; }
		}

		public override IPlaylist CreatePlaylist(string playlistName)
		{
			// The playlist is registered in the database under its name.
			IPlaylist playlist = new Playlist(_database) {Name = playlistName};
			_database.Playlists.Add(playlistName, playlist);

			return playlist;
		}

		public ISong GetSong(string filename)
		{
			return _database.GetSong(filename);
		}

		public IPlaylist Playlist
		{
			get { return _database.Playlist; }
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		///   Disposes all bas components.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		///   Called when [dispose].
		/// </summary>
		/// <param name="isDisposing">if set to <c>true</c> [is disposing].</param>
		private void Dispose(bool isDisposing)
		{
			if (_isDisposed)
				return;

			// Dispose does not suppress finalization, so the finalizer runs later as well. The
			// flag makes sure Save happens only once.
			_database.Save();
			_isDisposed = true;
		}

		/// <summary>
		/// This finalizer gets called when an object of this type is garbage collected
		/// </summary>
		~MusicLibrary()
		{
			Dispose(false);
		}

		#endregion

		public override void DeletePlaylist(string playlistName)
		{
			_database.DeletePlaylist(playlistName);
		}
	}
}
