/*
 * Holds library and playlist counts that are recalculated in full each time Update is called with
 * the player.
 */
using System;
using System.Linq;
using MPlayer.Common;

namespace Mpd
{
    public class MpdStats
    {
        public int Artists { get; private set; }
        public int Albums { get; private set; }
        public int Songs { get; private set; }
        public int Uptime { get; private set; }
        public long PlayTime { get; private set; }
        public long DBPlayTime { get; private set; }
        public long DBUpdate { get; private set; }

        public void Update(IMusicPlayer musicPlayer)
        {
            // Artists and albums are counted from the tag search results with empty tag values
            // excluded.
            Artists = musicPlayer.Library.SearchTags(TagItem.Artist, new SearchInfo { ExcludeEmptyStrings = true }).Count();
            Albums = musicPlayer.Library.SearchTags(TagItem.Album, new SearchInfo { ExcludeEmptyStrings = true }).Count();
            Songs = musicPlayer.Library.Songs.Count();
            // Durations are summed as fractional seconds and then truncated, so 200.6 s plus 100.7
            // s gives 301.
            PlayTime = (int)musicPlayer.Playlist.Sum(song => song.Time.TotalSeconds);
            DBPlayTime = (int)musicPlayer.Library.Songs.Sum(song => song.Time.TotalSeconds);
            // Records the time of the update as whole seconds since 1970-01-01 UTC.
            DBUpdate = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
