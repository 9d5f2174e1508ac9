/*
 * A playlist collection that can keep a reference to its owning MusicDatabase; everything else
 * comes from BasePlaylistCollection.
 */
#region References

using System;
using MPlayer.Common;

#endregion

namespace MPlayer.Core.Database
{
	[Serializable]
	internal class PlaylistCollection : BasePlaylistCollection
	{
		#region Fields

		private MusicDatabase _database;

		#endregion

		public PlaylistCollection()
		{
		}

		public PlaylistCollection(MusicDatabase database)
		{
			_database = database;
		}
	}
}
