/*
 * BasePlaylist type that InitializePlaylist fills with songs built from iTunes tracks.
 */
using System;
using System.Collections.Generic;
using MPlayer.Common;

namespace iTunesClient
{
    class iTunesPlaylist : BasePlaylist
    {
        public override IEnumerable<ISong> GetSongsToAdd(string uri)
        {
            throw new NotImplementedException();
        }
    }
}
