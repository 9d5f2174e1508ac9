/*
 * Keeps a set of directory paths and hands them out sorted. Paths are normalized on entry, so
 * duplicates collapse. GetDirectories lists the immediate children of a directory, and Update
 * drops entries whose directories no longer exist on disk.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MPlayer.Common;

#endregion

namespace MPlayer.Core.Database
{
	[Serializable]
	public class DirectoryCollection : IEnumerable<string>
	{
		#region Private Fields

		private readonly HashSet<string> _list = new HashSet<string>();

		#endregion

		#region Public Methods

		public void Add(string directory)
		{
			directory = directory.NormalizePath();
			if (_list.Contains(directory) == false)
			{
				_list.Add(directory);
			}
		}

		public static string GetParentDir(string directory)
		{
			return Path.GetDirectoryName(directory).NormalizePath();
		}

		public IEnumerable<string> GetDirectories(string parentDir)
		{
			// Only direct children match, because each entry's normalized parent must equal the
			// normalized argument exactly.
			return _list.Where(item => GetParentDir(item) == parentDir.NormalizePath()).OrderBy(item => item);
		}

		#endregion

		#region IEnumerable<string> Members

		public IEnumerator<string> GetEnumerator()
		{
			return _list.OrderBy(item => item).GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		public void Update()
		{
			// Copying to an array first lets entries be removed from the set while it is looped
			// over.
			string[] dirs = _list.ToArray();
			foreach (string dir in dirs)
			{
				if (Directory.Exists(dir) == false)
				{
					_list.Remove(dir);
				}
			}
		}
	}
}
