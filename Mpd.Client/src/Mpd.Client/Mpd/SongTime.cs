/*
 * Parses the status "time" field, elapsed and total seconds separated by a colon. "83:240" gives
 * Elapsed 83 and Total 240; any other number of parts leaves both at 0, and non-numeric text
 * throws. Equality and hashing use both numbers, and MpdClient raises its time event from Elapsed
 * only.
 */
namespace Mpd
{
    using System;

    public struct SongTime
    {
        public int Elapsed { get; private set; }

        public int Total { get; private set; }

        public SongTime(string inputValue)
            : this()
        {
            var split = inputValue.Split(':');

            if (split.Length == 2)
            {
                Elapsed = Convert.ToInt32(split[0]);
                Total = Convert.ToInt32(split[1]);
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SongTime))
            {
                return false;
            }

            var t = (SongTime)obj;
            return t.Elapsed == this.Elapsed && t.Total == this.Total;
        }

        public override int GetHashCode()
        {
            return this.Elapsed.GetHashCode() ^ this.Total.GetHashCode();
        }
    }
}
