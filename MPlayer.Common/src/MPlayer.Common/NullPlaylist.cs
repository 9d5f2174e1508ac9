/*
 * An always-empty playlist shared through Instance: adds and removes are ignored, Count is 0,
 * Contains and Remove return false and enumeration yields nothing. Name is null and ModifiedDate
 * is DateTime.MinValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MPlayer.Common
{
	public sealed class NullPlaylist : IPlaylist
	{
		private NullPlaylist()
		{}

		private static readonly NullPlaylist _instance = new NullPlaylist();
		public static NullPlaylist Instance
		{
			get
			{
				return _instance;
			}
		}
		#region IPlaylist Members

		public string Name
		{
			get { return null; }
		}

		public DateTime ModifiedDate
		{
			get { return DateTime.MinValue; }
		}

		public void Add(string uri)
		{}

		public void Add(ISong song)
		{}

		public void AddRange(IEnumerable<string> uris)
		{}

		public void AddRange(IEnumerable<ISong> songs)
		{}

		public void Clear()
		{}

		public bool Contains(ISong item)
		{
			return false;
		}

		public int Count
		{
			get { return 0; }
		}

		public bool Remove(ISong song)
		{
			return false;
		}

		public void RemoveAt(int index)
		{}

		public void RemoveRange(IEnumerable<int> positions)
		{}

		/// <summary>
		/// Any index, even a negative one, returns the null song instead of throwing, although
		/// Count stays 0.
		/// </summary>
		public ISong this[int index]
		{
			get { return NullSong.Instance; }
		}

		public IEnumerator<ISong> GetEnumerator()
		{
			return new List<ISong>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
