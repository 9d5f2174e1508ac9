/*
 * A playlist view that is either the server's current queue (Name null) or a stored playlist (Name
 * set). Every read re-fetches the list from the server. Edits send add, delete or clear commands
 * chosen by Command, which adds the quoted name for a stored playlist.
 */
namespace Mpd
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using MPlayer.Common;

    class MpdPlaylist : IPlaylist
    {
        #region PRIVATE FIELDS

        /// <summary>
        /// Refilled on every enumeration; it holds only the last fetched result.
        /// </summary>
        private List<ISong> _list = new List<ISong>();
        private DateTime _modifiedDate;
        private MpdClient _mpdClient;

        #endregion

        public MpdPlaylist(MpdClient mpdClient)
        {
            this._mpdClient = mpdClient;
        }

        #region IPlaylist Members

        public IEnumerator<ISong> GetEnumerator()
        {
            // Sends "playlistinfo" for the current queue, or "listplaylistinfo" with the quoted
            // name for a stored playlist.
            var result = _mpdClient.SendCommandWithResponse(Command("playlistinfo", "listplaylistinfo"));

            _list.Clear();
            _list.AddRange(MpdSong.GetSongListFromServerResponse(result));
            
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public string Name
        {
            get;
            set;
        }

        public DateTime ModifiedDate
        {
            get { return _modifiedDate; }
        }

        public int Count
        {
            // Counts by enumerating, which is a full server query each time.
            get { return Enumerable.Count(this); }
        }

        // A stored playlist (with a Name) is edited with the playlist* commands, the current one without.
        private string Command(string current, string stored)
        {
            return Name == null ? current : string.Format("{0} \"{1}\"", stored, MpdClient.EscapeArgument(Name));
        }

        private string AddCommand(string uri)
        {
            // With Name "mix" and uri "a/b.mp3", this gives: playlistadd "mix" "a/b.mp3". With
            // Name null, it gives: add "a/b.mp3".
            return string.Format("{0} \"{1}\"", Command("add", "playlistadd"), MpdClient.EscapeArgument(uri));
        }

        public void Add(ISong song)
        {
            _mpdClient.SendCommand(AddCommand(song.FileName));
        }

        public void Add(string uri)
        {
            _mpdClient.SendCommand(AddCommand(uri));
        }

        public void AddRange(IEnumerable<ISong> songs)
        {
            // A null sequence sends no command.
            if (songs == null)
                return;

            _mpdClient.SendCommandList(songs.Select(song => AddCommand(song.FileName)));
        }

        public void AddRange(IEnumerable<string> uris)
        {
            _mpdClient.SendCommandList(uris.Select(AddCommand));
        }

        public bool Remove(ISong song)
        {
            // Collects the position of every entry with the same file name, so every duplicate is
            // removed in one request.
            var positions = this.Select((s, i) => s.FileName == song.FileName ? i : -1).Where(i => i >= 0).ToList();
            if (positions.Count > 0)
            {
                RemoveRange(positions);
            }
            return positions.Count > 0;
        }

        public void RemoveAt(int index)
        {
            RemoveRange(new[] { index });
        }

        public void RemoveRange(IEnumerable<int> positions)
        {
            // Within one command list, each delete shifts the later entries down by one. So each
            // sorted position is reduced by the number of deletes before it: {7, 2, 5} sorts to 2,
            // 5, 7 and is sent as 2, 4, 5.
            int fix = 0;
            var list = new List<int>();
            foreach (var i in positions.OrderBy(i => i))
            {
                list.Add(i - fix);
                fix++;
            }

            _mpdClient.SendCommandList(list.Select(id => Command("delete", "playlistdelete") + " " + id));
        }

        public void Clear()
        {
            _mpdClient.SendCommand(Command("clear", "playlistclear"));
        }

        public bool Contains(ISong item)
        {
            return this.Any(song => song.FileName == item.FileName);
        }

        public ISong this[int index]
        {
            // An out-of-range index, including a negative one, yields NullSong.Instance instead of
            // throwing. Each access re-fetches the list.
            get { return this.ElementAtOrDefault(index) ?? NullSong.Instance; }
        }

        #endregion
    }
}
