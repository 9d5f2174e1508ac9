/*
 * Extends the common song with library bookkeeping: added, modified and played dates, a play count
 * and a rating, each settable only within this assembly.
 */
#region Usings

using System;
using MPlayer.Common;

#endregion

namespace MPlayer.Core.Database
{
	[Serializable]
	public class Song : MPlayer.Common.Song
	{
		public DateTime DateAdded { get; internal set; }

		public DateTime DateModified { get; internal set; }

		public DateTime DatePlayed { get; internal set; }

		public int PlayedCount { get; internal set; }

		public int Rating { get; internal set; }
	}
}
