/*
 * A single shared placeholder song whose text members and ToString are all empty strings and whose
 * Time is zero. IsNull returns true, so callers can tell it apart from real songs without
 * comparing against Instance.
 */
using System;

namespace MPlayer.Common
{
	public class NullSong : ISong
	{
		private NullSong()
		{
		}

		#region Singleton

		private static readonly NullSong _instance = new NullSong();

		public static NullSong Instance
		{
			get { return _instance; }
		}

		#endregion

		#region ISong Members

		public ISong Song
		{
			// Refers back to this same shared instance.
			get { return Instance; }
		}

		public TimeSpan Time
		{
            get { return default(TimeSpan); }
		}

		public string Artist
		{
			get { return String.Empty; }
		}

		public string Composer
		{
			get { return String.Empty; }
		}

		public string Title
		{
			get { return String.Empty; }
		}

		public string Album
		{
			get { return String.Empty; }
		}

		public string Date
		{
			get { return String.Empty; }
		}

		public string Genre
		{
			get { return String.Empty; }
		}

		public string Comment
		{
			get { return String.Empty; }
		}

		public string Track
		{
			get { return String.Empty; }
		}

		public string FileName
		{
			get { return String.Empty; }
		}

		public string Directory
		{
			get { return String.Empty; }
		}

		public bool IsNull
		{
			get { return true; }
		}

		public string Name
		{
			get { return string.Empty; }
		}

		#endregion

		public override string ToString()
		{
			return String.Empty;
		}
	}
}
