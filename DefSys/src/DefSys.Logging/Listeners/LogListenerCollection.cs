using System.Collections;
using System.Collections.Generic;

namespace Def.Log
{
	/// <summary>
	/// Representuje kolekci poslouchačů logování.
	/// </summary>
	public class LogListenerCollection : IEnumerable<LogListener>
	{
		private readonly List<LogListener> _list = new List<LogListener>();

		/// <summary>
		/// Vkládá do kolekce naslouchače.
		/// </summary>
		/// <param name="listener">Naslouchač.</param>
		public void Add(LogListener listener)
		{
			// A listener without its own level takes Logger.Level as read at this moment. A level
			// set later is not copied.
			InitializeListener(listener);
			_list.Add(listener);
		}

		private static void InitializeListener(LogListener listener)
		{
			if (listener.LogLevel == null)
			{
				listener.LogLevel = Logger.Level;
			}
		}

		/// <summary>
		/// Odstraní z kolekce naslouchače.
		/// </summary>
		/// <param name="listener">Naslouchač.</param>
		public void Remove(LogListener listener)
		{
			// Removing a listener that is not in the list does nothing.
			_list.Remove(listener);
		}

		/// <summary>
		/// Vyprázdní kolekci.
		/// </summary>
		public void Clear()
		{
			_list.Clear();
		}

		/// <summary>
		/// Počet naslouchačů v kolekci.
		/// </summary>
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public IEnumerator<LogListener> GetEnumerator()
		{
			// Enumerates the live list, so adding or removing during enumeration throws
			// InvalidOperationException.
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
