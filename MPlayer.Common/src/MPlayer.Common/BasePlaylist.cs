/*
 * Keeps a playlist's songs in an in-memory list and, after each mutation, stamps ModifiedDate and
 * raises PlaylistChanged. Subclasses supply only GetSongsToAdd, which turns a uri into songs; the
 * uri Add methods route through it. Range operations change the list in bulk and fire once at the
 * end rather than per item. The event field is excluded from serialization, so a deserialized
 * playlist starts with no subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MPlayer.Common
{
	[Serializable]
	public abstract class BasePlaylist : IPlaylist
	{
		#region IEnumerable<ISong> Members

		public virtual ISong this[int index]
		{
			get { return _list[index]; }
		}

		public IEnumerator<ISong> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IPlaylist Members

		/// <summary>
		/// Duplicates are allowed; the same song can appear at several positions.
		/// </summary>
		private readonly List<ISong> _list = new List<ISong>();

		public string Name { get; set; }

		public DateTime ModifiedDate { get; protected set; }

		/// <summary>
		/// A public delegate field rather than an event, so outside code can also assign or invoke
		/// it directly.
		/// </summary>
		[NonSerialized]
		public EventHandler PlaylistChanged;

		public int Count
		{
			get { return _list.Count; }
		}

		public void Add(ISong song)
		{
			_list.Add(song);
			ChangedEventFire();
		}

		public void Add(string uri)
		{
			// Fires the change event once, after adding every song the uri yields.
			Add(uri, true);
		}

		public void AddRange(IEnumerable<ISong> songs)
		{
			InternalAddRange(songs);
			ChangedEventFire();
		}

		private void InternalAddRange(IEnumerable<ISong> songs)
		{
			foreach (var song in songs)
			{
				_list.Add(song);
			}
		}

		public void AddRange(IEnumerable<string> uris)
		{
			foreach (var uri in uris)
			{
				// Passing false defers the event so a list of uris gives one notification; it
				// fires even if no uri yielded a song.
				Add(uri, false);
			}
			ChangedEventFire();
		}

		private void Add(string uri, bool isFireOnChangedEvent)
		{
			InternalAddRange(GetSongsToAdd(uri));
			if (isFireOnChangedEvent)
				ChangedEventFire();
		}

		public bool Remove(ISong song)
		{
			bool result = false;
			// Loops because List.Remove drops only the first match; every occurrence is removed,
			// and the event fires once if any was.
			while (_list.Remove(song))
			{
				result = true;
				ModifiedDate = DateTime.Now;
			}
			if (result)
				ChangedEventFire();
			return result;
		}

		public void RemoveAt(int index)
		{
			// Out-of-range indexes are ignored, with no exception and no event.
			if (index >= 0 && index < Count)
			{
				_list.RemoveAt(index);
				ChangedEventFire();
			}
		}

		public void RemoveRange(IEnumerable<int> positions)
		{
			// Removing from the highest index down keeps lower indexes valid; e.g. positions 1 and
			// 3 of [a,b,c,d] remove d then b, leaving [a,c]. Out-of-range positions are skipped,
			// and the event fires even when nothing was removed.
			foreach (var index in positions.OrderByDescending(i => i))
			{
				if (index >= 0 && index < _list.Count)
				{
					_list.RemoveAt(index);
				}
			}
			ChangedEventFire();
		}

		public void Clear()
		{
			_list.Clear();
			ChangedEventFire();
		}

		public bool Contains(ISong item)
		{
			return _list.Contains(item);
		}

		/// <summary>
		/// Every mutation path ends here, so ModifiedDate and listeners stay in step.
		/// </summary>
		private void ChangedEventFire()
		{
			ModifiedDate = DateTime.Now;
			PlaylistChanged.Fire(this);
		}

		public int IndexOf(ISong song)
		{
			return _list.IndexOf(song);
		}

		#endregion

		public abstract IEnumerable<ISong> GetSongsToAdd(string uri);
	}
}
