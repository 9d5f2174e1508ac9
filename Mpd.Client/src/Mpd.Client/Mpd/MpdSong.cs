/*
 * Turns MPD's "key: value" song listings into song objects. The constructor parses one single-song
 * reply such as "currentsong", including queue position and id. GetSongListFromServerResponse
 * splits a multi-song reply into plain Song objects, starting a new one at each "file" line. Keys
 * not named in the switches are ignored.
 */
namespace Mpd
{
    using System;
    using System.Collections.Generic;

    using MPlayer.Common;

    public class MpdSong : Song
    {
        public int Id { get; set; }

        public int Pos { get; set; }

        public new ISong Song
        {
            get { return null;}
        }

        internal MpdSong(string responseString)
        {
            if (responseString == null)
            {
                throw new ArgumentNullException("responseString");
            }

            var lines = responseString.Split('\n');

            foreach (var line in lines)
            {
                var kv = new KeyValue(line);

                // Keys match case-sensitively, so "time" would not set Time. Missing keys leave
                // the defaults; an empty reply gives Pos 0 and Id 0. "Time: 245" becomes 4:05, and
                // a non-numeric number makes Convert.ToInt32 throw.
                switch (kv.Key)
                {
                    case "file":
                        FileName = kv.Value;
                        break;
                    case "Time":
                        Time = TimeSpan.FromSeconds(Convert.ToInt32(kv.Value));
                        break;

                    case "Date":
                        Date = kv.Value;
                        break;
                    case "Album":
                        Album = kv.Value;
                        break;
                    case "Artist":
                        Artist = kv.Value;
                        break;
                    case "Title":
                        Title = kv.Value;
                        break;
                    case "Track":
                        Track = kv.Value;
                        break;
                    case "Genre":
                        Genre = kv.Value;
                        break;
                    case "Composer":
                        Composer = kv.Value;
                        break;
                    case "Pos":
                        Pos = Convert.ToInt32(kv.Value);
                        break;
                    case "Id":
                        Id = Convert.ToInt32(kv.Value);
                        break;

                }
            }
        }

        public static IEnumerable<ISong> GetSongListFromServerResponse(string responseString)
        {
            var songList = new List<ISong>();

            var lines = responseString.Split('\n');

            // This placeholder absorbs tag lines that come before the first "file" line and is
            // never added to the result. For example, "file: a.mp3\nTitle: A\nfile: b.mp3\nOK\n"
            // yields two songs, the first titled A. The OK line is ignored.
            Song song = new Song();
            foreach(var line in lines)
            {
                var kv = new KeyValue(line);

                switch(kv.Key)
                {
                    case "file":
                        song = new Song();
                        songList.Add(song);
                        song.FileName = kv.Value;
                        break;

                    case "Time":
                        song.Time = TimeSpan.FromSeconds(Convert.ToInt32(kv.Value));
                        break;

                    case "Date":
                        song.Date = kv.Value;
                        break;
                    case "Album":
                        song.Album = kv.Value;
                        break;
                    case "Artist":
                        song.Artist = kv.Value;
                        break;
                    case "Title":
                        song.Title = kv.Value;
                        break;
                    case "Track":
                        song.Track = kv.Value;
                        break;
                    case "Genre":
                        song.Genre = kv.Value;
                        break;
                    case "Composer":
                        song.Composer = kv.Value;
                        break;

                    // Position and id lines are recognised but not kept here; only the single-song
                    // constructor stores them.
                    case "Pos":
                        break;

                    case "Id":
                        break;
                }
            }

            return songList;
        }
    }
}
