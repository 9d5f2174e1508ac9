/*
 * Helpers that format a TimeSpan as clock-style text, build a song's display name from its tags,
 * and read one tag of a song chosen by TagItem.
 */
using System;
using System.Text;

namespace MPlayer.Common
{
    public static class Extensions
    {
        /// <summary>
        /// With isFull set, the text grows with the length of the span: 1 day 2h 3m 4s gives "1 day
        /// 2:03:04", 2h 3m 4s gives "2:03:04", and 3m 4s gives "3:04". Without it, the shorter form
        /// below is used.
        /// </summary>
        public static string Formatted(this TimeSpan time, bool isFull)
        {
            if (!isFull)
            {
                return Formatted(time);
            }

            if (time.Days > 0)
            {
                string dayOrDays = time.Days > 1 ? "days" : "day";
                // A DateTime built from the ticks has the span's hours, minutes and seconds as its
                // time of day, and the format shows only that time, so the days appear only
                // through the leading number.
                return string.Format("{0} {1} {2:H:mm:ss}", time.Days, dayOrDays, new DateTime(time.Ticks));
            }

            if (time.Hours > 0)
            {
                return string.Format("{0:H:mm:ss}", new DateTime(time.Ticks));
            }

            return string.Format("{0:m:ss}", new DateTime(time.Ticks));
        }

        /// <summary>
        /// Shows total whole minutes, not wrapped at the hour, and seconds padded to two digits: 75
        /// minutes 5 seconds gives "75:05". A negative span gives "0:00".
        /// </summary>
        public static string Formatted(this TimeSpan time)
        {
            if (time.Ticks < 0)
            {
                return "0:00";
            }

            var sb = new StringBuilder();
            sb.Append((int) time.TotalMinutes);
            sb.Append(":");

            if (time.Seconds < 10)
            {
                sb.Append("0");
            }

            sb.Append(time.Seconds);

            return sb.ToString();
        }

        /// <summary>
        /// A null song gives an empty string. If both Artist and Title are empty, the FileName is
        /// returned. If only one is empty, the other is returned alone, since an empty or null
        /// string formats as nothing. Otherwise the result is "Artist - Title".
        /// </summary>
        public static string FullName(this ISong song)
            {
                if (song == null)
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(song.Artist) && 
                    string.IsNullOrEmpty(song.Title))
                {
                    return song.FileName;
                }

                if (string.IsNullOrEmpty(song.Artist) || 
                    string.IsNullOrEmpty(song.Title))
                {
                    return string.Format("{0}{1}", song.Artist, song.Title);
                }
                else
                {
                    return string.Format("{0} - {1}", song.Artist, song.Title);
                }
            }

        /// <summary>
        /// TagItem.Any, and any value without a case, returns null.
        /// </summary>
        public static string GetSongTag(this ISong song, TagItem tag)
        {
            switch (tag)
            {
                case TagItem.Album:
                    return song.Album;

                case TagItem.Artist:
                    return song.Artist;

                case TagItem.FileName:
                    return song.FileName;

                case TagItem.Genre:
                    return song.Genre;

                case TagItem.Title:
                    return song.Title;

                case TagItem.Date:
                    return song.Date;

                case TagItem.Composer:
                    return song.Composer;

                case TagItem.Track:
                    return song.Track;

                default:
                    return null;
            }
        }
    }
}
