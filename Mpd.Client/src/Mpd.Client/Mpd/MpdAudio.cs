/*
 * Parses the "audio" field of the status reply, a "rate:bits:channels" triple, into an IAudioInfo
 * value. Equality and hashing use sample rate, bits and channels. Bitrate is not assigned here and
 * stays 0.
 */
namespace Mpd
{
    using System;
    using MPlayer.Common;

    public struct MpdAudio : IAudioInfo
    {
        public int Bitrate
        {
            get;
            private set;
        }

        public int SampleRate
        {
            get;
            private set;
        }

        public int Bits
        {
            get;
            private set;
        }

        public int Channels
        {
            get;
            private set;
        }

        public MpdAudio(string inputValue)
            : this()
        {
            SampleRate = 0;
            Bits = 0;
            Channels = 0;

            // "44100:16:2" gives SampleRate 44100, Bits 16 and Channels 2. Any other number of
            // parts leaves all three at 0, and a non-numeric part makes Convert.ToInt32 throw.
            var split = inputValue.Split(':');

            if (split.Length == 3)
            {
                SampleRate = Convert.ToInt32(split[0]);
                Bits = Convert.ToInt32(split[1]);
                Channels = Convert.ToInt32(split[2]);
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MpdAudio))
                return false;

            MpdAudio a = (MpdAudio)obj;

            return a.Bits == Bits && a.Channels == Channels && a.SampleRate == SampleRate;
        }

        public override int GetHashCode()
        {
            return SampleRate ^ Bits ^ Channels;
        }
    }
}
