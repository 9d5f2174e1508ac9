/*
 * Exposes the server's music database and stored playlists through the client. Queries are sent as
 * raw commands, and their replies are parsed with KeyValue and MpdSong. Playlist edits go through
 * SendCommand or SendCommandList, so failures become error events and the status is refreshed.
 * Nothing is cached: each access to Songs, Directories or Playlists is a new server round trip.
 */
namespace Mpd
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using MPlayer.Common;

    public class MpdLibrary : BaseMusicLibrary
    {
        private MpdClient _mpdClient;

        public MpdLibrary(MpdClient client)
        {
            this._mpdClient = client;
        }

        public override IEnumerable<ISong> Search(SearchInfo search)
        {
            var sb = new StringBuilder();
            sb.Append("search");
            // Search data of artist "Foo" and an empty album gives the command: search artist
            // "Foo". Tags with empty values are skipped.
            sb.Append(SearchArguments(search));

            var response = _mpdClient.Mpd.SendCommandWithLongResponse(sb.ToString());

            return MpdSong.GetSongListFromServerResponse(response);
        }

        public override IEnumerable<string> SearchTags(TagItem tag, SearchInfo search)
        {
            var tagList = new List<string>();

            // The tag name is lowercased for the command and matched case-insensitively in the
            // reply. For example, tag Artist sends "list artist" and collects the value of each
            // "Artist: X" line.
            var response = _mpdClient.Mpd.SendCommandWithLongResponse("list " + tag.ToString().ToLowerInvariant() + SearchArguments(search));

            foreach (var line in response.Split('\n'))
            {
                var kv = new KeyValue(line);
                if ((string.Compare(kv.Key, tag.ToString(), StringComparison.OrdinalIgnoreCase) == 0))
                {
                    tagList.Add(kv.Value);
                }
            }

            return tagList;
        }

        public override IPlaylistCollection Playlists
        {
            get
            {
                var playlists = new BasePlaylistCollection();
                // Keeps only the values of "playlist" lines, so other lines in the listplaylists
                // reply are dropped. Each name becomes a stored-playlist wrapper.
                foreach (var name in GetValues("listplaylists", "playlist"))
                {
                    playlists.Add(name, new MpdPlaylist(_mpdClient) { Name = name });
                }
                return playlists;
            }
        }

        public override IPlaylist CreatePlaylist(string playlistName)
        {
            var name = MpdClient.EscapeArgument(playlistName);
            // "save" stores the current queue under the name, and "playlistclear" then empties
            // that stored copy, leaving an empty stored playlist. Both go in one command list.
            _mpdClient.SendCommandList(new[] { string.Format("save \"{0}\"", name), string.Format("playlistclear \"{0}\"", name) });
            return new MpdPlaylist(_mpdClient) { Name = playlistName };
        }

        public override void DeletePlaylist(string playlistName)
        {
            _mpdClient.SendCommand(string.Format("rm \"{0}\"", MpdClient.EscapeArgument(playlistName)));
        }

        public override void SetActivePlaylist(string playlistName)
        {
            // Clears the current queue and then loads the stored playlist into it, as one command
            // list.
            _mpdClient.SendCommandList(new[] { "clear", string.Format("load \"{0}\"", MpdClient.EscapeArgument(playlistName)) });
        }

        public override void SetActivePlaylist(IPlaylist playlist)
        {
            // The songs are read into a list before Clear, because enumerating an MpdPlaylist
            // queries the server. If the argument is the current queue, reading it after Clear
            // would return nothing.
            var songs = playlist.ToList();
            _mpdClient.Playlist.Clear();
            _mpdClient.Playlist.AddRange(songs);
        }

        public override int GetSongId(ISong song)
        {
            // Returns the index of the file name in the full library listing, or -1 when it is
            // absent. The whole library is downloaded on each call.
            return Songs.Select(s => s.FileName).ToList().IndexOf(song.FileName);
        }

        public override ICollection<ISong> Songs
        {
            get { return MpdSong.GetSongListFromServerResponse(_mpdClient.SendCommandWithResponse("listallinfo")).ToList(); }
        }

        public override ICollection<string> Directories
        {
            get { return GetValues("listall", "directory").ToList(); }
        }

        // The tag/value pairs of a search as MPD arguments.
        private static string SearchArguments(SearchInfo search)
        {
            var sb = new StringBuilder();
            foreach (var data in search.Data)
            {
                if (!string.IsNullOrEmpty(data.Value))
                    sb.Append(string.Format(" {0} \"{1}\"", data.Key, MpdClient.EscapeArgument(data.Value)));
            }
            return sb.ToString();
        }

        private IEnumerable<string> GetValues(string command, string key)
        {
            // Keeps the values of lines whose key matches exactly, with case, e.g. the "directory"
            // lines of listall.
            return _mpdClient.SendCommandWithResponse(command).Split('\n')
                .Select(line => new KeyValue(line))
                .Where(kv => kv.Key == key)
                .Select(kv => kv.Value);
        }
    }
}
