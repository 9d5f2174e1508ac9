/*
 * A player that does nothing, shared through Instance: transport, seek and backend hooks are
 * empty, Playlist is the null playlist and CurrentSong is always the null song. Because the Set
 * hooks are empty and no On... method is called, the base-class public setters leave every cached
 * value at its default.
 */
using System;

namespace MPlayer.Common
{
	public sealed class NullMusicPlayer : BaseMusicPlayer
	{
		private static readonly NullMusicPlayer _instance = new NullMusicPlayer();

		private NullMusicPlayer()
		{
		}

		public static NullMusicPlayer Instance
		{
			get { return _instance; }
		}

		public override string Name
		{
			get { return String.Empty; }
		}

		public override void Connect()
		{

		}

		public override void Disconnect()
		{

		}

		/// <summary>
		/// Always false; this member is not part of the base class.
		/// </summary>
		public bool IsConnected
		{
			get { return false; }
		}

		public override ISong CurrentSong
		{
			get
			{
				return NullSong.Instance;
			}
			// The setter ignores the value, so OnSongChanged cannot change what CurrentSong
			// returns.
			protected set
			{
			}
		}

		public override IPlaylist Playlist
		{
			get { return NullPlaylist.Instance; }
		}

		public override void Play()
		{
		}

		public override void Pause()
		{
		}

		public override void Pause(bool state)
		{
		}

		public override void Stop()
		{
		}

		public override void Next()
		{
		}

		public override void Previous()
		{
		}

		public override void Seek(int time)
		{
		}

		public override void Seek(int id, int time)
		{

		}

		public override void Dispose()
		{
		}

		protected override void SetRepeat(bool state)
		{
		}

		protected override void SetRandom(bool state)
		{
		}

		protected override void SetState(PlayerState state)
		{
		}

		protected override void SetCrossFade(int value)
		{
		}

		protected override void SetVolume(int value)
		{
		}
	}
}
