/*
 * Holds per-tag search text and decides whether a song matches all of it. Each tag maps to at most
 * one pattern; setting null removes it, so IsEmpty means no criteria at all. Match requires every
 * stored tag to match, with TagItem.Any accepting a hit on any tag. IsCompleteMatch switches from
 * case-insensitive substring search to case-insensitive equality.
 */
using System;
using System.Collections.Generic;

namespace MPlayer.Common
{
    public class SearchInfo
    {
        private readonly Dictionary<TagItem, string> _data = new Dictionary<TagItem, string>();

        public string this[TagItem index]
        {
            get
            {
                // A tag with no pattern reads as null.
                if (!_data.ContainsKey(index))
                    return null;
                return _data[index];
            }
            set
            {
                // Null clears the tag instead of storing it; an empty string is kept and counts as
                // a criterion.
                if (value == null)
                {
                    _data.Remove(index);
                    return;
                }
                _data[index] = value;
            }
        }

        public IEnumerable<KeyValuePair<TagItem, string>> Data
        {
            get
            {
                // Yields the pairs lazily from the live dictionary, so changing the search during
                // enumeration throws InvalidOperationException.
                foreach (var kvp in _data)
                {
                    yield return kvp;
                }
            }
        }

        public string Artist
        {
            get { return this[TagItem.Artist]; }
            set { this[TagItem.Artist] = value; }
        }
        public string Title
        {
            get { return this[TagItem.Title]; }
            set { this[TagItem.Title] = value; }
        }
        public string Album
        {
            get { return this[TagItem.Album]; }
            set { this[TagItem.Album] = value; }
        }
        public string Genre
        {
            get { return this[TagItem.Genre]; }
            set { this[TagItem.Genre] = value; }
        }
        public string Date
        {
            get { return this[TagItem.Date]; }
            set { this[TagItem.Date] = value; }
        }
        public string Composer
        {
            get { return this[TagItem.Composer]; }
            set { this[TagItem.Composer] = value; }
        }
        public string FileName
        {
            get { return this[TagItem.FileName]; }
            set { this[TagItem.FileName] = value; }
        }
        public string Track
        {
            get { return this[TagItem.Track]; }
            set { this[TagItem.Track] = value; }
        }

        public bool IsCompleteMatch { get; set; }

        public bool ExcludeEmptyStrings { get; set; }

        public bool IsEmpty
        {
            get { return _data.Count == 0; }
        }

        private bool IsContains(string source, string searchPattern)
        {
            if (searchPattern == null)
                return true;

            if (!IsCompleteMatch)
            {
                // In substring mode an empty pattern matches every song, even one whose tag is
                // null.
                if (string.IsNullOrEmpty(searchPattern))
                    return true;

                if (source == null)
                    return false;

                // ToLower uses the current culture; e.g. pattern "beat" matches "The Beatles".
                return source.ToLower().Contains(searchPattern.ToLower());
            }
            // In complete mode a missing tag counts as empty: pattern "" matches only a null or
            // empty tag, and "abba" matches "ABBA" but not "ABBA Gold".
            if (source == null)
            {
                source = string.Empty;
            }
            return source.Equals(searchPattern,
                                                 StringComparison.OrdinalIgnoreCase);
        }

        public bool Match(ISong song)
        {
            bool match = true;

            foreach (var pair in _data)
            {
                if (pair.Key == TagItem.Any)
                {
                    bool found = false;
                    // Passes each TagItem value, Any included, to GetSongTag and succeeds if any
                    // one of them contains the pattern.
                    foreach (TagItem tag in Enum.GetValues(typeof(TagItem)))
                    {
                        // found || short-circuits, so tags after the first hit are not examined.
                        found = found || IsContains(song.GetSongTag(tag), pair.Value);
                    }
                    match = match && found;
                    continue;
                }
                // Once match is false, && skips further IsContains calls, but the loop still runs
                // to the end.
                match = match &&
                    IsContains(song.GetSongTag(pair.Key), pair.Value);
            }
            return match;
        }

        /// <summary>
        /// One shared instance whose indexer and flags stay settable, so a change to it affects
        /// every user of Empty.
        /// </summary>
        public static readonly SearchInfo Empty = new SearchInfo();
    }
}
