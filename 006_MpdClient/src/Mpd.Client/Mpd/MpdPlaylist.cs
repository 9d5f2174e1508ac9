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

        private List<ISong> _list = new List<ISong>();
        private DateTime _modifiedDate;
        private MpdClient _mpd;

        #endregion

        public MpdPlaylist(MpdClient mpdClient)
        {
            this._mpd = mpdClient;
        }

        #region IPlaylist Members

        public IEnumerator<ISong> GetEnumerator()
        {
            var result = _mpd.SendCommandWithResponse("playlistinfo");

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
            get { return _list.Count; }
        }

        public void Add(ISong song)
        {
            _mpd.SendCommand(string.Format("add \"{0}\"", MpdClient.EscapeArgument(song.FileName)));
        }

        public void Add(string uri)
        {
            _mpd.SendCommand(string.Format("add \"{0}\"", MpdClient.EscapeArgument(uri)));
        }

        public void AddRange(IEnumerable<ISong> songs)
        {
            if (songs == null)
                return;

            _mpd.SendCommandList(songs.Select(song => string.Format("add \"{0}\"", MpdClient.EscapeArgument(song.FileName))));
        }

        public void AddRange(IEnumerable<string> uris)
        {
            _mpd.SendCommandList(uris.Select(uri => string.Format("add \"{0}\"", MpdClient.EscapeArgument(uri))));
        }

        public bool Remove(ISong song)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        public void RemoveRange(IEnumerable<int> positions)
        {
            int fix = 0;
            var list = new List<int>();
            foreach (var i in positions.OrderBy(i => i))
            {
                list.Add(i - fix);
                fix++;
            }

            _mpd.SendCommandList(list.Select(id => "delete " + id));
        }

        public void Clear()
        {
            _mpd.SendCommand("clear");
        }

        public bool Contains(ISong item)
        {
            throw new NotImplementedException();
        }

        public ISong this[int index]
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
