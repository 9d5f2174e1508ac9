/*
 * A settable snapshot of player status; the constructor starts Song at the null song, so it is not
 * null unless set to null.
 */
using System;

namespace MPlayer.Common
{
	public sealed class MPlayerStatus : IPlayerStatus
	{
		public IAudioInfo AudioInfo { get; set; }

		public ISong Song { get; set; }

		public TimeSpan ElapsedTime { get; set; }

		public bool Shuffle { get; set; }

		public bool Repeat { get; set; }

		public int Volume { get; set; }

		public int CrossFade { get; set; }

		public MPlayerStatus()
		{
			Song = NullSong.Instance;
		}
	}
}
