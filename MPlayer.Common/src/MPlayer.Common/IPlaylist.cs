/*
 * A named, ordered list of songs that can be enumerated, indexed and counted, with a modification
 * date. Songs are added as ISong objects or URI strings and removed by song, index or a set of
 * positions.
 */
using System;
using System.Collections.Generic;

namespace MPlayer.Common
{
    public interface IPlaylist : IEnumerable<ISong>
    {
        string Name { get; }
        DateTime ModifiedDate { get; }

        int Count { get; }

        void Add(ISong song);

        void Add(string uri);

        void AddRange(IEnumerable<ISong> songs);

        void AddRange(IEnumerable<string> uris);

        bool Remove(ISong song);

        void RemoveAt(int index);

        void RemoveRange(IEnumerable<int> positions);

        void Clear();

        bool Contains(ISong item);

        ISong this[int index] { get; }
    }
}
