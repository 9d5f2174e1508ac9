/*
 * A serializable ISong whose properties are all settable. Its Name and ToString both use the
 * FullName extension, and Initialize copies all ten metadata fields from another ISong and marks
 * the copy as initialized.
 */
using System;

namespace MPlayer.Common
{
    [Serializable]
    public class Song : ISong
    {
        public TimeSpan Time { get; set; }
        public string Artist { get; set; }
        public string Composer { get; set; }
        public string Title { get; set; }
        public string Album { get; set; }
        public string Date { get; set; }
        public string Genre { get; set; }
        public string Comment { get; set; }
        public string Track { get; set; }
        public string FileName { get; set; }

        public bool IsNull
        { 
            get
            {
                return false;
            }
        }

        /// <summary>
        /// For example, an Artist of "A" and a Title of "B" give "A - B"; with both empty, the
        /// FileName is used.
        /// </summary>
        public string Name
        {
            get { return this.FullName(); }
        }

        public override string ToString()
        {
            return this.FullName();
        }

        public bool Initialized { get; set; }

        /// <summary>
        /// The source must not be null. Initialized is set only here or through its setter, so it
        /// shows whether metadata has been copied in.
        /// </summary>
        public void Initialize(ISong song)
        {
            Time = song.Time;
            Artist = song.Artist;
            Composer = song.Composer;
            Title = song.Title;
            Album = song.Album;
            Date = song.Date;
            Genre = song.Genre;
            Comment = song.Comment;
            Track = song.Track;
            FileName = song.FileName;
            Initialized = true;
        }
    }
}
