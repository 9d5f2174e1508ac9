namespace Mpd
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using MPlayer.Common;

    public class MpdLibrary : IMusicLibrary
    {
        private MpdClient _mpdClient;

        public MpdLibrary(MpdClient client)
        {
            this._mpdClient = client;
        }

        public IEnumerable<ISong> Search(SearchInfo search)
        {
            var sb = new StringBuilder();
            sb.Append("search");
            foreach (var data in search.Data)
            {
                if (!string.IsNullOrEmpty(data.Value))
                    sb.Append(string.Format(" {0} \"{1}\"", data.Key, MpdClient.EscapeArgument(data.Value)));
            }

            var response = _mpdClient.Mpd.SendCommandWithLongResponse(sb.ToString());

            return MpdSong.GetSongListFromServerResponse(response);
        }


        public IEnumerable<ISong> Search(Func<ISong, bool> predicate)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<string> SearchTags(TagItem tag, SearchInfo search)
        {
            var tagList = new List<string>();

            var response = _mpdClient.Mpd.SendCommandWithLongResponse("list " + tag.ToString().ToLowerInvariant());

            foreach (var song in response.Split('\n'))
            {
                var kv = new KeyValue(song);
                if ((string.Compare(kv.Key, tag.ToString(), StringComparison.OrdinalIgnoreCase) == 0))
                {
                    tagList.Add(kv.Value);
                }
            }

            return tagList;
        }

        public IEnumerable<string> SearchTags(TagItem tag, Func<ISong, bool> predicate)
        {
            throw new NotImplementedException();
        }

        public event EventHandler DatabaseUpdated;


        public IPlaylistCollection Playlists
        {
            get { throw new NotImplementedException(); }
        }

        public IPlaylist CreatePlaylist(string playlistName)
        {
            throw new NotImplementedException();
        }

        public void DeletePlaylist(string playlistName)
        {
            throw new NotImplementedException();
        }

        public void SetActivePlaylist(string playlistName)
        {
            throw new NotImplementedException();
        }

        public void SetActivePlaylist(IPlaylist playlist)
        {
            throw new NotImplementedException();
        }

        public int GetSongId(ISong song)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.ICollection<ISong> Songs
        {
            get { throw new NotImplementedException(); }
        }

        public System.Collections.Generic.ICollection<string> Directories
        {
            get { throw new NotImplementedException(); }
        }
    }
}
