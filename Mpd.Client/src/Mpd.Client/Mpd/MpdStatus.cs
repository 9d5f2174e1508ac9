/*
 * A snapshot of the "status" reply. The constructor sets defaults, then overwrites each field
 * whose key appears, so absent keys keep their defaults. Equals compares every parsed field, which
 * lets MpdClient skip unchanged polls and pick the events to raise.
 */
namespace Mpd
{
    using System;
    using MPlayer.Common;

    public struct MpdStatus
    {
        public int Volume { get; private set; }

        public bool Repeat { get; private set; }

        public bool Random { get; private set; }

        public int Playlist { get; private set; }

        public int PlaylistLength { get; private set; }

        public int CrossFade { get; private set; }

        public PlayerState State { get; private set; }

        /// <summary>
        /// Queue position of the current song; -1 when the reply has no "song" key.
        /// </summary>
        public int Song { get; private set; }

        public int SongId { get; private set; }

        public SongTime Time { get; private set; }

        public int Bitrate { get; private set; }

        public MpdAudio Audio { get; private set; }

        public int UpdatingDB { get; private set; }

        /// <summary>
        /// An empty string when the reply has no "error" key; the default struct, before any parse,
        /// holds null instead.
        /// </summary>
        public string Error { get; private set; }

        public MpdStatus(string responseValue)
            : this()
        {
            if (responseValue == null)
            {
                throw new ArgumentNullException("responseValue");
            }

            Volume = 0;
            Repeat = false;
            Random = false;
            Playlist = 0;
            PlaylistLength = 0;
            CrossFade = 0;
            State = PlayerState.Stopped;
            // -1 marks "no current song"; MpdClient.Seek checks for it before seeking.
            Song = -1;
            SongId = -1;
            // When the reply has no time field, e.g. while stopped, Elapsed and Total stay 0.
            Time = new SongTime();
            Bitrate = 0;
            Audio = new MpdAudio();
            UpdatingDB = 0;
            Error = string.Empty;

            var lines = responseValue.Split('\n');
            foreach(var line in lines)
            {
                var kv = new KeyValue(line);
                switch(kv.Key)
                {
                    case "volume":
                        Volume = Convert.ToInt32(kv.Value);
                        break;
                        
                    case "repeat":
                        // "1" maps to true and "0" to false; any other integer is true, and
                        // non-numeric text throws.
                        Repeat = Convert.ToBoolean(Convert.ToInt32(kv.Value));
                        break;

                    case "random":
                        Random = Convert.ToBoolean(Convert.ToInt32(kv.Value));
                        break;

                    case "playlist":
                        Playlist = Convert.ToInt32(kv.Value);
                        break;

                    case "playlistlength":
                        PlaylistLength = Convert.ToInt32(kv.Value);
                        break;

                    case "xfade":
                        CrossFade = Convert.ToInt32(kv.Value);
                        break;

                    case "state":
                        State = GetPlayerState(kv.Value);
                        break;

                    case "song":
                        Song = Convert.ToInt32(kv.Value);
                        break;

                    case "songid":
                        SongId = Convert.ToInt32(kv.Value);
                        break;

                    // "time: 83:240" gives Elapsed 83 and Total 240.
                    case "time":
                        Time = new SongTime(kv.Value);
                        break;

                    case "bitrate":
                        Bitrate = Convert.ToInt32(kv.Value);
                        break;

                    case "audio":
                        Audio = new MpdAudio(kv.Value);
                        break;

                    case "updating_db":
                        UpdatingDB = Convert.ToInt32(kv.Value);
                        break;
                    case "error":
                        Error = kv.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// An unrecognised state string maps to PlayerState.Unknown instead of throwing.
        /// </summary>
        private static PlayerState GetPlayerState(string status)
        {
            switch(status)
            {
                case "play":
                    return PlayerState.Playing;

                case "pause":
                    return PlayerState.Paused;

                case "stop":
                    return PlayerState.Stopped;

                default:
                    return PlayerState.Unknown;
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MpdStatus))
            {
                return false;
            }

            var status = (MpdStatus)obj;

            // Every field takes part, so a one-second change in elapsed time is enough to make two
            // polls unequal and trigger the per-field comparison.
            var result = 
                status.Time.Equals(this.Time) && 
                status.Song == Song &&
                status.SongId == SongId &&
                status.State == State &&
                status.Audio.Equals(Audio) &&
                status.Bitrate == Bitrate &&
                status.CrossFade == CrossFade &&
                status.Random == Random &&
                status.Repeat == Repeat &&
                status.Volume == Volume &&
                status.Playlist == Playlist &&
                status.PlaylistLength == PlaylistLength &&
                status.Error == Error &&
                status.UpdatingDB == UpdatingDB;

            return result;
        }

        public override int GetHashCode()
        {
            return Time.GetHashCode() ^ Audio.GetHashCode() ^ Song ^ SongId ^ (int)State ^ Bitrate ^ CrossFade + Convert.ToInt32(Random) + Convert.ToInt32(Repeat) ^ Volume ^ Playlist ^ PlaylistLength ^ UpdatingDB;
        }
    }
}
